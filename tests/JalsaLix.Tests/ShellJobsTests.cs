/*
 * Renders the app's shell components with bunit against the shared venue fixture and checks what
 * each does on its own. The cases cover the router's sign-in round trip, the module-host and
 * identity guards, back-office tiles by right, the till kiosk's exit checks, pairing links, the
 * shared-report clock, web update prompts, remote-approval notices, till keys and the Back button.
 * Components that render nothing are checked by polling through Until. Tests that change
 * ModuleHost or the copied till pairing undo it in a finally block.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The shell (jobs.md §1): the router and the guards and notifiers Routes mounts beside it, the back
/// office's nav, the till's kiosk and keys, and Back.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class ShellJobsTests(VenueFixture venue)
{
    [Fact]
    public async Task Router_sends_a_visitor_to_sign_in_renders_the_page_once_signed_in_and_says_not_found_otherwise()
    {
        // A navigation manager that runs on the renderer's dispatcher, so page changes reach the
        // rendered Routes.
        var nav = new WebViewNav();
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<NavigationManager>(nav));
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        // Local mode skips the Directory sign-in, so the router sends the visitor to the venue
        // login.
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false); // a chosen look: bunit's script objects can't be read
        nav.NavigateTo("backoffice/taxes");
        var cut = ui.Ctx.Render<Routes>();
        // A venue visitor signs in at the site first, and comes back to the page.
        cut.WaitForAssertion(() => Assert.EndsWith("/login?returnUrl=backoffice%2Ftaxes", nav.Uri));
        cut.WaitForAssertion(() => cut.Find("form input").Input(VenueFixture.ManagerPin));
        cut.Find("form").Submit();
        // After signing in, the router returns to the taxes page and shows its data.
        cut.WaitForAssertion(() => Assert.Contains("VAT 15%", cut.Markup), TimeSpan.FromSeconds(5));
        Assert.EndsWith("/backoffice/taxes", nav.Uri);

        // An unknown back-office path renders the not-found text rather than redirecting.
        nav.NavigateTo("backoffice/no-such-page");
        cut.WaitForAssertion(() => Assert.Contains("That page doesn't exist.", cut.Markup));
    }

    [Fact]
    public void Module_host_guard_sends_an_address_outside_the_hosts_module_to_its_landing()
    {
        // The guard reads ModuleHost.Current, so the POS host is set first and reset in finally.
        ModuleHost.Init("https://pos.venue.example/");
        try
        {
            using var ctx = new BunitContext();
            ctx.Services.AddApp(venue);
            var nav = ctx.Services.GetRequiredService<NavigationManager>();
            nav.NavigateTo("backoffice/taxes");
            ctx.Render<ModuleHostGuard>();
            // Out of the POS module, the guard replaces the address with the host's landing page.
            // my-cash stays, while reports is sent back again.
            Assert.EndsWith("/pos/restaurant", nav.Uri);
            nav.NavigateTo("my-cash");
            Assert.EndsWith("/my-cash", nav.Uri);
            nav.NavigateTo("reports");
            Assert.EndsWith("/pos/restaurant", nav.Uri);
        }
        finally { ModuleHost.Init(null); }
    }

    /// <summary>
    /// Each row: the PIN, a text that must show, and a text that must not. A waiter without the
    /// right gets only the refusal.
    /// </summary>
    [Theory]
    [InlineData(VenueFixture.ManagerPin, "Taxes", "You do not have permission")]
    [InlineData(VenueFixture.SupervisorPin, "Recipes", "Taxes")]
    [InlineData(VenueFixture.WaiterPin, "You do not have permission to access Back Office.", "Recipes")]
    public async Task Back_office_home_tiles_only_what_the_persons_rights_open(string pin, string shown, string hidden)
    {
        await using var ui = new Ui(venue);
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(pin)).Success);
        var cut = ui.Ctx.Render<JalsaLix.Waiter.Shared.Pages.BackOffice>();
        cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain(hidden, cut.Markup);
    }

    /// <summary>The till program's shell under the kiosk: its window's close and minimise are asked through <see cref="Close"/>.</summary>
    private sealed class KioskShell : ITillShell
    {
        /// <summary>
        /// init-settable so pairing tests can make the shell not a till or able to pair.
        /// </summary>
        public bool IsTill { get; init; } = true;
        public bool Familiar => true;
        public bool IsKitchenScreen => false;
        public bool HasWindow => true;
        public bool CanPair { get; init; }
        /// <summary>
        /// Counts full-screen toggles for the till-key test.
        /// </summary>
        public int FullScreens { get; private set; }
        public bool ViaInternet => false;
        public string? ServiceBase => null;
        public double? CssPxPerMm => null;
        public List<string> Lines { get; } = [];
        /// <summary>
        /// Exits the kiosk guard actually carried out. Close only raises the request, and the guard
        /// decides whether to act on it.
        /// </summary>
        public List<TillExitKind> Exits { get; } = [];
        public void Log(string line) => Lines.Add(line);
        public Task ToggleFullScreenAsync() { FullScreens++; return Task.CompletedTask; }
        public Task ExitAsync(TillExitKind kind) { Exits.Add(kind); return Task.CompletedTask; }
        public event Action<TillExitKind>? ExitRequested;
        /// <summary>
        /// Empty accessors: this shell never reports device activity.
        /// </summary>
        public event Action<string, bool>? DeviceActivity { add { } remove { } }
        public void Close(TillExitKind kind) => ExitRequested?.Invoke(kind);
    }

    [Fact]
    public async Task Kiosk_till_leaves_only_after_a_yes_and_a_managers_pin()
    {
        var shell = new KioskShell();
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin), s => s.AddSingleton<ITillShell>(shell));
        ui.Ctx.Render<TillKioskGuard>();
        // Touches the dialog host so it is rendered before any dialog is opened.
        _ = ui.Dialogs;
        // Raises the close requests on the renderer's dispatcher, as the shell's window would.
        Task Press(params TillExitKind[] kinds) => ui.Ctx.Renderer.Dispatcher.InvokeAsync(() => { foreach (var k in kinds) shell.Close(k); });

        // A second press while the first is being asked asks nothing more.
        await Press(TillExitKind.Exit, TillExitKind.Exit);
        ui.Sees("Close the till?");
        // Two presses open only one dialog.
        Assert.Single(ui.Dialogs.FindAll(".mud-dialog"));
        ui.Click("Yes");
        // The waiter may not close it alone.
        ui.Sees("close the till");
        ui.Type(VenueFixture.ManagerPin);
        ui.Click("AUTHORIZE");
        // Polls up to 5 seconds for the exit to be carried out after the manager authorises it.
        for (var i = 0; i < 100 && shell.Exits.Count == 0; i++) await Task.Delay(50);
        Assert.Equal([TillExitKind.Exit], shell.Exits);
        Assert.Contains("Kiosk: exit allowed by Mia Manager", shell.Lines);

        await Press(TillExitKind.Minimize);
        ui.Sees("Minimize the till?");
        ui.Click("No");
        ui.Dialogs.WaitForAssertion(() => Assert.Empty(ui.Dialogs.FindAll(".mud-dialog")));
        Assert.Equal([TillExitKind.Exit], shell.Exits);
    }

    /// <summary>
    /// Terminal ids used for pairing codes and looked up among the venue's terminals.
    /// </summary>
    private static readonly Guid Till1 = Guid.Parse("00000000-0000-0000-0027-000000000001");
    private static readonly Guid Tablet2 = Guid.Parse("00000000-0000-0000-0027-000000000002");

    private async Task<string> PairingCodeAsync(Guid crId)
    {
        // A pairing code is made by a manager's session for the given terminal.
        var made = await (await venue.SignedInAsync()).CreateTillPairingCodeAsync(crId);
        Assert.False(made.Value!.IsError, made.Value.Message);
        return made.Value.code;
    }

    /// <summary>The session signed in as till 1, paired afresh as the till program pairs it.</summary>
    private async Task TillSignedInAsync(Ui ui)
    {
        // A fresh secret on each pairing, which the till then signs in with.
        var secret = Guid.NewGuid().ToString("N");
        var paired = await ui.Api.PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api { code = await PairingCodeAsync(Till1), secret = secret, host_name = "test", device_kind = "till" });
        Assert.False(paired.Value!.IsError, paired.Value.Message);
        Assert.True((await ui.Get<WaiterSession>().TillSignInAsync(Till1, secret)).Success);
    }

    /// <summary>Waits for what a component that renders nothing does on its own turn (bunit's waits need a render).</summary>
    private static async Task Until(Func<bool> done)
    {
        // Up to 400 tries 50 ms apart (20 s) before the final check fails.
        for (var i = 0; i < 400 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_terminal_the_service_turns_away_is_signed_out_and_sent_back_to_its_start_page(bool tablet)
    {
        // A tablet pairing is also run inside the till program, with in-memory secrets and no
        // service discovery.
        await using var ui = new Ui(venue, platform: s =>
        {
            // The till program: a tablet pairing runs in it too.
            s.AddSingleton<ITillShell>(new KioskShell());
            if (tablet) s.AddSingleton<ITabletShell>(sp => new TabletHost(sp.GetRequiredService<JalsaLixApi>(), sp.GetRequiredService<WaiterSession>(),
                sp.GetRequiredService<DirectorySession>(), sp.GetRequiredService<SiteStore>(), new SecretTabletStore(new MemorySecrets(), () => "Test tablet"),
                new NullServiceFinder(), new LocalHostMode(new FixedNav()), sp.GetRequiredService<ConnectionMonitor>()));
        });
        if (tablet)
        {
            // Null from PairAsync and StartAsync means no error.
            Assert.Null(await ui.Get<ITabletShell>().PairAsync(venue.BaseUrl, await PairingCodeAsync(Tablet2)));
            Assert.Null(await ui.Get<ITabletShell>().StartAsync());
        }
        else await TillSignedInAsync(ui);
        // Routes mounts both; each acts for its own kind of device only.
        ui.Ctx.Render<TillIdentityGuard>();
        ui.Ctx.Render<TabletIdentityGuard>();
        var nav = ui.Get<NavigationManager>();
        nav.NavigateTo("pos/restaurant");

        // A manager deactivates this terminal so that the service turns it away.
        var manager = await venue.SignedInAsync();
        var t = (await manager.GetTerminalsAsync(new EntityListRequest_Api())).Value!.Items.Single(x => x.terminal_id == (tablet ? Tablet2 : Till1));
        t.terminal_is_active = false;
        Assert.True((await manager.UpdateTerminalAsync(t)).Success);
        try
        {
            // A stale token makes the next call fail with 401, which is what the guards react to.
            ui.Api.BearerToken = "stale";
            Assert.Equal(401, (await ui.Api.GetLanInfoAsync()).HttpStatus);
            await Until(() => nav.Uri.EndsWith(tablet ? "/tablet" : "/till"));
            Assert.Null(ui.Get<WaiterSession>().Current);
            // Only the till shows a notice on being turned away; the tablet leaves silently.
            Assert.Equal(tablet ? [] : ["The POS service no longer accepts this till. Pair it again."], ui.Snacks);
        }
        finally
        {
            // Reactivates the terminal so other tests can still pair and sign in with it.
            t.terminal_is_active = true;
            await manager.UpdateTerminalAsync(t);
        }
    }

    [Theory]
    [InlineData(false, false, false, "This app can't be paired with a venue.")]
    [InlineData(false, true, true, PairingLinkInbox.SignedInText)]
    [InlineData(true, true, false, "This device is already paired.")]
    public async Task A_pairing_link_the_device_cannot_take_now_is_dropped_with_the_reason(bool till, bool canPair, bool signedIn, string why)
    {
        // Each row sets whether this is a till, whether it can pair, and whether someone is signed
        // in, with the reason expected in the notice.
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<ITillShell>(new KioskShell { IsTill = till, CanPair = canPair }));
        if (signedIn) Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        var nav = ui.Get<NavigationManager>();
        ui.Ctx.Render<PairingLinkGuard>();
        // Offer puts the link in the inbox and returns true; the guard then takes it up on its own
        // turn.
        Assert.True(PairingLinkInbox.Offer(PairingLink.Build("123456", 0, "VENUE-PC", null, ["10.9.9.9"], 0)));
        await Until(() => ui.Snacks.Any());
        Assert.StartsWith(why, Assert.Single(ui.Snacks));
        // The refused link is cleared from the inbox, and the address stays where it was.
        Assert.Null(PairingLinkInbox.Pending);
        Assert.Equal("http://localhost/", nav.Uri);
    }

    [Fact]
    public async Task A_pairing_link_arriving_opens_the_till_page_which_pairs_at_the_venue_pc_the_link_names()
    {
        // The venue fixture's port, carried in the link's addresses.
        var port = new Uri(venue.BaseUrl).Port;
        var net = new VenueNetwork();
        net.Lan.Add("10.9.9.9");
        var nav = new WebViewNav();
        await using var ui = new Ui(venue, new JalsaLixApi(new HttpClient(net)), s =>
        {
            s.AddSingleton<NavigationManager>(nav);
            s.AddSingleton<ITillShell>(sp => new JalsaLix.Waiter.App.TillHost(sp.GetRequiredService<JalsaLixApi>(), sp.GetRequiredService<WaiterSession>(),
                sp.GetRequiredService<DirectorySession>(), sp.GetRequiredService<SiteStore>()));
        });
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false);
        // Removes any saved pairing before and after, so the till page starts unpaired and no
        // pairing is left for later tests.
        JalsaLix.Waiter.App.TillHost.DeleteCopiedPairing();
        try
        {
            nav.NavigateTo("venue");
            var cut = ui.Ctx.Render<Routes>();
            // The link names the venue PC by the machine name the service reports, along with its
            // LAN address and port.
            var machine = (await ui.Api.GetHelloAtAsync(venue.BaseUrl))!.os_machinename;
            Assert.True(PairingLinkInbox.Offer(PairingLink.Build(await PairingCodeAsync(Till1), DateTimeOffset.UtcNow.AddMinutes(10).ToUnixTimeSeconds(),
                machine, null, [$"10.9.9.9:{port}"], 0)));
            cut.WaitForAssertion(() => Assert.EndsWith("/till", nav.Uri));
            // The till page takes the link's code and the venue PC it found on the network.
            cut.WaitForAssertion(() => Assert.Contains("(10.9.9.9)", cut.Markup), TimeSpan.FromSeconds(10));
            cut.FindAll("button").Single(b => b.TextContent.Trim() == "Pair").Click();
            cut.WaitForAssertion(() => Assert.EndsWith("/pos/restaurant", nav.Uri), TimeSpan.FromSeconds(10));
            Assert.Null(PairingLinkInbox.Pending);
            // The saved service base is built from the LAN address and port the link named.
            Assert.Equal($"http://10.9.9.9:{port}/apiv1http", JalsaLix.Waiter.App.TillHost.SavedServiceBase);
        }
        finally { JalsaLix.Waiter.App.TillHost.DeleteCopiedPairing(); }
    }

    [Fact]
    public void Leaving_a_shared_report_ends_its_borrowed_venue_clock_and_a_new_query_on_it_does_not()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddApp(venue);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("reports/shared/abc");
        ctx.Render<SharedClockGuard>();
        // A venue clock borrowed from a shared report, tied to the current page number.
        var shared = new VenueZone(null, null, 345);
        VenueTime.UseShared(shared, VenueTime.Page);
        // A new query on the same shared report keeps the borrowed clock.
        nav.NavigateTo("reports/shared/abc?view=items");
        Assert.Equal(shared, VenueTime.Source);
        nav.NavigateTo("reports/eod-list");
        // Leaving the shared report ends the borrowed clock.
        Assert.NotEqual(shared, VenueTime.Source);
        // A snapshot still on its way for the page left behind is dropped.
        VenueTime.UseShared(shared, VenueTime.Page - 1);
        Assert.NotEqual(shared, VenueTime.Source);
    }

    /// <summary>
    /// Each row gives the path, whether an operator is signed in, the idle time, and whether the
    /// update applies itself. The floor page with only a query counts as the floor; 59 s idle is
    /// too little, and the editor or a signed-in operator always gets the offer instead.
    /// </summary>
    [Theory]
    [InlineData("pos/restaurant?t=1", false, 60, true)]
    [InlineData("pos/restaurant", false, 59, false)]
    [InlineData("pos/restaurant/edit", false, 600, false)]
    [InlineData("pos/restaurant", true, 600, false)]
    public async Task A_new_web_build_applies_itself_on_an_idle_floor_nobody_works_on_and_else_offers_a_reload(string path, bool operatorIn, int idleSeconds, bool applied)
    {
        await using var ui = new Ui(venue);
        if (operatorIn)
        {
            await TillSignedInAsync(ui);
            Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        }
        // The idle time the browser reports, in milliseconds.
        ui.Ctx.JSInterop.Setup<double>("pwaUpdate.idleMs").SetResult(idleSeconds * 1000);
        ui.Get<NavigationManager>().NavigateTo(path);
        var snacks = ui.Ctx.Render<MudBlazor.MudSnackbarProvider>();
        var cut = ui.Ctx.Render<AppUpdateNotifier>();
        // What the service worker calls once a new build is ready.
        await cut.Instance.OnUpdateAvailable();
        var applies = ui.Ctx.JSInterop.Invocations.Where(i => i.Identifier == "pwaUpdate.applyUpdate");
        Assert.Equal(applied ? 1 : 0, applies.Count());
        Assert.Equal(!applied, ui.Snacks.Contains("A new version is available."));
        if (applied) return;
        // Clicking Reload on the offer applies the update once.
        snacks.WaitForAssertion(() => snacks.FindAll("button").Single(b => b.TextContent.Trim() == "Reload").Click());
        Assert.Single(applies);
    }

    [Fact]
    public async Task Remote_approval_requests_pop_up_for_a_manager_until_answered_but_not_on_the_authorize_page()
    {
        await using var ui = new Ui(venue);
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.ManagerPin)).Success);
        // Requests other tests left waiting are turned down first, so the ones here are the only ones.
        foreach (var left in (await ui.Api.GetAuthRequestsAsync()).Value!.Pending.Where(p => p.Status == 0)) await venue.AnswerAsync(left.Id, approve: false);
        var snacks = ui.Ctx.Render<MudBlazor.MudSnackbarProvider>();
        ui.Ctx.Render<RemoteAuthNotifier>();
        var nav = ui.Get<NavigationManager>();
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        // Raises a remote refund request at tap time as a waiter and returns its id.
        async Task<Guid> AskAsync() => (await waiter.SendOrderOpAsync(await VenueFixture.OpenOrderAsync(waiter), new OrderOpCommand_Api
        {
            Op = OrderOpNames.SetOrderRefund, OpId = Guid.NewGuid(), SetOrderRefund = new SetOrderRefundArgs_Api { refund = true },
        }, tap: new TapApproval(null, true))).Value!.AuthRequestId!.Value;
        // Counts notices with the waiter's request text.
        int Shown() => ui.Snacks.Count(s => s == "Walt Waiter requests authorization: Make a refund");

        var (a, b) = (await AskAsync(), await AskAsync());
        await Until(() => Shown() == 2);
        // Review on a notice opens the authorize page.
        snacks.WaitForAssertion(() => snacks.FindAll("button").First(x => x.TextContent.Trim() == "Review").Click());
        Assert.EndsWith("/authorize", nav.Uri);

        // Answered, they go; one asked while the manager is on the authorize page does not pop up.
        var c = await AskAsync();
        await venue.AnswerAsync(a, approve: true);
        await venue.AnswerAsync(b, approve: false);
        // Waits until the monitor has seen request c.
        await Until(() => ui.Get<RemoteAuthMonitor>().Pending.Any(p => p.Id == c));
        // Lets the snackbar provider render before counting, so a notice for c would show up if
        // one had been raised.
        await snacks.InvokeAsync(() => { });
        Assert.Equal(0, Shown());
    }

    [Fact]
    public async Task Till_keys_reload_the_floor_and_toggle_full_screen_there_and_in_the_till_window()
    {
        var shell = new KioskShell();
        var net = new VenueNetwork();
        await using var ui = new Ui(venue, new JalsaLixApi(new HttpClient(net)), s => s.AddSingleton<ITillShell>(shell));
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        var floor = ui.Ctx.Render<JalsaLix.Waiter.Shared.Pages.Pos.PosRestaurant>();
        floor.WaitForAssertion(() => Assert.Contains(floor.FindAll("b"), b => b.TextContent == "T1"), TimeSpan.FromSeconds(5));
        // Sent is read under its lock, as the client may still be adding to it.
        int Menus() { lock (net.Sent) return net.Sent.Count(p => p == "GetPosMenu"); }
        var keys = floor.FindComponent<TillKeys>().Instance;
        var menus = Menus();
        await keys.OnTillKey("F5", false);
        // F5 reloads the floor, which fetches the menu twice.
        Assert.Equal(menus + 2, Menus());
        await keys.OnTillKey("F11", false);
        Assert.Equal(1, shell.FullScreens);

        var window = ui.Ctx.Render<TillWindowKeys>();
        // The till window keys attach through JS, and Toggle uses the same shell toggle as F11.
        ui.Ctx.JSInterop.VerifyInvoke("idealTill.window.attach");
        await window.Instance.Toggle();
        Assert.Equal(2, shell.FullScreens);
    }

    [Fact]
    public async Task Back_closes_the_open_dialog_first_then_passes_mid_order_pages_to_the_last_fair_one()
    {
        await using var ui = new Ui(venue);
        var nav = ui.Get<NavigationManager>();
        // Visits taxes, then an order page, then currencies, so there is history to go back
        // through.
        nav.NavigateTo("backoffice/taxes");
        ui.Ctx.Render<HardwareBackHost>();
        nav.NavigateTo("pos/order/5");
        nav.NavigateTo("backoffice/currencies");
        var back = ui.Ctx.Render<BackButton>();
        // Opens a message box without waiting for it to close.
        _ = ui.Run(() => ui.Get<MudBlazor.IDialogService>().ShowMessageBoxAsync("Leave?", "Unsaved changes."));
        ui.Sees("Unsaved changes.");

        // The first Back only closes the dialog, and the page stays.
        back.Find("button").Click();
        ui.Dialogs.WaitForAssertion(() => Assert.Empty(ui.Dialogs.FindAll(".mud-dialog")));
        Assert.EndsWith("/backoffice/currencies", nav.Uri);
        // The second Back skips the mid-order page and lands on taxes.
        back.Find("button").Click();
        await Until(() => nav.Uri.EndsWith("/backoffice/taxes"));
    }
}
