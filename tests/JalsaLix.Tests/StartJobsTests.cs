/*
 * Tests for start-up and device pairing, run against the venue service that the shared
 * VenueFixture provides. Some tests drive the client objects directly (TabletHost, JalsaLixApi,
 * PairingLink). Others render pages with bUnit and check the markup, the navigation URI or what
 * the start mode recorded. Each test asks a signed-in manager for its own pairing code, so no two
 * tests spend the same one. Only the token-refusal test changes fixture data, and it restores the
 * terminal's active flag in a finally block.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>Start-up, choosing the venue service, pairing a device and keeping its sign-in (jobs.md §2).</summary>
[Collection(VenueCollection.Name)]
public sealed class StartJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Terminal ids the fixture's venue already knows: a tablet is refused Till1's code, while
    /// Tablet2's code pairs and gives the title "Tablet #2".
    /// </summary>
    private static readonly Guid Till1 = Guid.Parse("00000000-0000-0000-0027-000000000001");
    private static readonly Guid Tablet2 = Guid.Parse("00000000-0000-0000-0027-000000000002");

    /// <summary>
    /// Mints a fresh code for the given terminal through a signed-in manager and fails at once,
    /// showing the service's message, if the call reports an error, so no test goes on with an
    /// unusable code.
    /// </summary>
    private async Task<string> PairingCodeAsync(Guid crId)
    {
        var manager = await venue.SignedInAsync();
        var made = await manager.CreateTillPairingCodeAsync(crId);
        Assert.False(made.Value!.IsError, made.Value.Message);
        return made.Value.code;
    }

    /// <summary>
    /// Builds a tablet host over in-memory storage and secrets, a finder that finds nothing and
    /// fixed navigation, so every call gives a separate device with nothing saved. Passing an
    /// HttpClient sends its requests through a fake network instead.
    /// </summary>
    private (TabletHost Host, WaiterSession Session, MemorySecrets Secrets, JalsaLixApi Api) Tablet(HttpClient? http = null)
    {
        var api = new JalsaLixApi(http ?? new HttpClient());
        var storage = new MemoryStorage();
        var session = new WaiterSession(api);
        var secrets = new MemorySecrets();
        var host = new TabletHost(api, session, new DirectorySession(storage), new SiteStore(storage),
            new SecretTabletStore(secrets, () => "Test tablet"), new NoFinder(), new LocalHostMode(new FixedNav()), new ConnectionMonitor(api));
        return (host, session, secrets, api);
    }

    /// <summary>
    /// Service search that always returns an empty list, so the host only uses addresses a test
    /// gives it.
    /// </summary>
    private sealed class NoFinder : IServiceFinder
    {
        public Task<IReadOnlyList<FoundService>> FindAsync(string? savedBase, CancellationToken ct) => Task.FromResult<IReadOnlyList<FoundService>>([]);
    }

    [Fact]
    public async Task Tablet_pairs_with_a_code_and_then_signs_in_with_its_kept_key()
    {
        var code = await PairingCodeAsync(Tablet2);
        var (host, session, secrets, api) = Tablet();
        // PairAsync returns null on success and an error text otherwise. The address has a
        // trailing slash here, yet after start-up the effective base equals the bare URL.
        Assert.Null(await host.PairAsync(venue.BaseUrl + "/", code));
        Assert.True(host.IsPaired);
        Assert.Equal("Tablet #2 · Harbour Grill", host.Title);
        Assert.Single(secrets.Values);

        // Start-up signs in with the key kept in secrets at pairing; success shows as a tablet
        // session with a bearer token.
        Assert.Null(await host.StartAsync());
        Assert.True(session.IsTablet);
        Assert.Equal(venue.BaseUrl, api.EffectiveBaseUrl);
        Assert.False(string.IsNullOrEmpty(api.BearerToken));
        // The code was spent.
        Assert.NotNull(await Tablet().Host.PairAsync(venue.BaseUrl, code));
    }

    [Fact]
    public async Task A_tills_code_does_not_pair_a_tablet_and_is_released()
    {
        var code = await PairingCodeAsync(Till1);
        var (host, _, secrets, _) = Tablet();
        // The refusal must leave nothing behind: the host stays unpaired and no secret is stored.
        var error = await host.PairAsync(venue.BaseUrl, code);
        Assert.StartsWith("This code is not a tablet's", error);
        Assert.Contains("Nothing was kept", error);
        Assert.False(host.IsPaired);
        Assert.Empty(secrets.Values);
    }

    [Fact]
    public async Task Pairing_link_reaches_the_venue_pc_that_answers_as_its_machine()
    {
        var port = new Uri(venue.BaseUrl).Port;
        var net = new VenueNetwork { FailBefore = r => r.RequestUri!.Host == "10.9.9.8" };
        net.Lan.Add("10.9.9.9");
        var api = new JalsaLixApi(new HttpClient(net));
        // The hello answer gives the machine name that the link carries, which route choice
        // compares with whoever answers.
        var hello = await api.GetHelloAtAsync(venue.BaseUrl);
        var code = await PairingCodeAsync(Tablet2);
        var url = PairingLink.Build(code, DateTimeOffset.UtcNow.AddMinutes(10).ToUnixTimeSeconds(), hello!.os_machinename, null,
            [$"10.9.9.8:{port}", $"10.9.9.9:{port}", "8.8.8.8"], 0, tablet: true);
        var link = PairingLink.TryParse(url);
        Assert.NotNull(link);
        Assert.Equal(2, link!.Lan.Count);

        var (route, detail) = await PairingLink.ChooseRouteAsync(api, link);
        Assert.Null(detail);
        Assert.Equal($"http://10.9.9.9:{port}/apiv1http", route!.At);
        Assert.True(route.Routes.LanConfirmed);

        // The link's code pairs the tablet at the address the route found.
        var (host, _, _, _) = Tablet(new HttpClient(net));
        Assert.Null(await host.PairAsync(route.At, link.Code));
        Assert.Equal(route.At, host.ServiceBase);

        var other = PairingLink.TryParse(PairingLink.Build(code, 0, "OTHER-PC", null, [$"10.9.9.9:{port}"], 0));
        var (none, why) = await PairingLink.ChooseRouteAsync(api, other!);
        Assert.Null(none);
        Assert.StartsWith("Another JalsaLix service answers", why);
    }

    [Fact]
    public async Task A_refused_terminal_token_is_renewed_by_signing_in_again_and_a_refused_identity_stops()
    {
        var code = await PairingCodeAsync(Till1);
        var api = venue.NewApi();
        var secret = Guid.NewGuid().ToString("N");
        // Pairs the till straight through the API with a random secret, then checks that this
        // secret signs it in.
        var paired = await api.PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api { code = code, secret = secret, host_name = "test", device_kind = "till" });
        Assert.False(paired.Value!.IsError, paired.Value.Message);
        Assert.False((await api.TerminalSignInAsync(Till1, secret)).Value!.IsError);

        // A stale token does not fail the call. The token afterwards differs, so the client signed
        // in again with its terminal secret.
        api.BearerToken = "stale";
        var lan = await api.GetLanInfoAsync();
        Assert.True(lan.Success, lan.Error);
        Assert.NotEqual("stale", api.BearerToken);

        var refused = 0;
        // Counts how often the client reports that the terminal's own sign-in was refused.
        api.TerminalLoginRefused += () => refused++;
        var manager = await venue.SignedInAsync();
        var t = (await manager.GetTerminalsAsync(new EntityListRequest_Api())).Value!.Items.Single(x => x.terminal_id == Till1);
        // Deactivating the terminal makes its sign-in refused, so a stale token can no longer be
        // renewed.
        t.terminal_is_active = false;
        Assert.True((await manager.UpdateTerminalAsync(t)).Success);
        try
        {
            api.BearerToken = "stale";
            // Both calls come back 401, but the refusal event fires only once across the two.
            Assert.Equal(401, (await api.GetLanInfoAsync()).HttpStatus);
            Assert.Equal(401, (await api.GetLanInfoAsync()).HttpStatus);
            Assert.Equal(1, refused);
        }
        finally
        {
            // Reactivates Till1 even if an assert failed, since other tests sharing the fixture
            // pair and sign in as it.
            t.terminal_is_active = true;
            await manager.UpdateTerminalAsync(t);
        }
    }

    [Fact]
    public async Task Venue_page_connects_to_a_typed_service_address()
    {
        using var ctx = new BunitContext();
        // Loose mode answers the page's JavaScript calls with defaults instead of failing the
        // render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddApp(venue);
        var cut = ctx.Render<Venue>();
        var start = (WebStartMode)ctx.Services.GetRequiredService<IAppStartMode>();
        cut.WaitForAssertion(() => Assert.Contains("No JalsaLix service found", cut.Markup));

        AngleSharp.Dom.IElement Connect() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Connect");
        void ClickConnect() => cut.WaitForAssertion(() => Connect().Click());
        // The typed address counts once its debounce has passed (the button comes alive).
        cut.Find("input").Input("127.0.0.1:1");
        cut.WaitForAssertion(() => Assert.False(Connect().HasAttribute("disabled")));
        ClickConnect();
        cut.WaitForAssertion(() => Assert.Contains("No JalsaLix service answers at http://127.0.0.1:1/apiv1http.", cut.Markup));
        Assert.Empty(start.Used);

        // Types the venue address without scheme or path; "Site: " appears once the service there
        // has answered.
        cut.Find("input").Input(venue.BaseUrl.Replace("http://", "").Replace("/apiv1http", ""));
        cut.WaitForAssertion(() => Assert.Contains("Site: ", cut.Markup));
        ClickConnect();
        // Connecting records exactly one used service, with the full base URL and the site's name.
        cut.WaitForAssertion(() => Assert.Single(start.Used));
        Assert.Equal(venue.BaseUrl, start.Used[0].BaseUrl);
        Assert.Equal("Harbour Grill", start.Used[0].Name);
    }

    [Fact]
    public void Start_up_goes_to_the_saved_venue_or_the_site_list()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddApp(venue);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        ctx.Render<Home>();
        // With no saved venue, Home sends the user to the site list.
        Assert.EndsWith("/sites", nav.Uri);

        ctx.Services.SeedVenue(venue);
        ctx.Render<Home>();
        // After seeding the venue, a second render of Home goes straight to the mode page for site
        // "local".
        Assert.EndsWith("/mode?siteId=local", nav.Uri);
    }

    [Fact]
    public async Task Login_page_shows_the_services_refusal_and_a_right_pin_goes_back_where_it_was_sent_from()
    {
        await using var ui = new Ui(venue);
        var nav = ui.Get<NavigationManager>();
        // Navigating first puts returnUrl in the URI that the Login page reads.
        nav.NavigateTo("login?returnUrl=backoffice%2Ftaxes");
        var cut = ui.Ctx.Render<Login>();
        cut.Find("input").Input("0000");
        cut.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("Wrong PIN.", cut.Markup));
        // A wrong PIN shows the service's refusal and leaves no signed-in user.
        Assert.Null(ui.Get<WaiterSession>().Current);

        cut.Find("input").Input(VenueFixture.ManagerPin);
        cut.Find("form").Submit();
        // The encoded returnUrl is decoded, so a right PIN lands on /backoffice/taxes.
        cut.WaitForAssertion(() => Assert.EndsWith("/backoffice/taxes", nav.Uri));
        Assert.NotNull(ui.Get<WaiterSession>().Current);
    }

    [Fact]
    public async Task Sites_page_applies_the_picked_site_and_goes_to_its_landing()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var api = ctx.Services.AddApp(venue);
        // Clears the base URL, so the later assert shows that picking a site is what sets it.
        api.UseBaseUrl(null);
        var sites = ctx.Services.GetRequiredService<SiteStore>();
        sites.Import([new Site { Id = "other", Name = "Other Place", ReportsBaseUrl = "http://10.0.0.9/apiv1http" },
            new Site { Id = "local", Name = "Harbour Grill", ReportsBaseUrl = venue.BaseUrl }]);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("sites?returnUrl=backoffice%2Ftaxes");
        var cut = ctx.Render<Sites>();
        // Picking Harbour Grill selects "local", points the API at its reports address, and keeps
        // the return target as the mode page's return parameter.
        cut.FindAll("button").Single(b => b.TextContent.Contains("Harbour Grill")).Click();
        Assert.Equal("local", sites.GetSelectedId());
        Assert.Equal(venue.BaseUrl, api.EffectiveBaseUrl);
        Assert.EndsWith("/mode?siteId=local&return=backoffice%2Ftaxes", nav.Uri);
    }

    [Fact]
    public async Task Till_page_shows_why_a_wrong_code_fails_and_pairs_and_signs_in_with_the_right_one()
    {
        // The till program keeps its pairing under its home folder: a fresh one for this test.
        Environment.SetEnvironmentVariable(JalsaLix.Waiter.App.TillHost.HomeVariable, Directory.CreateTempSubdirectory("till").FullName);
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Registers the real till host as the shell, built from the same API, session, directory
        // and site services the pages use.
        ctx.Services.AddApp(venue, platform: s => s.AddSingleton<ITillShell>(sp => new JalsaLix.Waiter.App.TillHost(
            sp.GetRequiredService<JalsaLixApi>(), sp.GetRequiredService<WaiterSession>(), sp.GetRequiredService<DirectorySession>(), sp.GetRequiredService<SiteStore>())));
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var cut = ctx.Render<TillStart>();
        // Retries until a button with exactly this label exists and takes the click, for up to 30
        // seconds.
        void Click(string label) => cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == label).Click(), TimeSpan.FromSeconds(30));
        // Nothing answers the network search here, so the page asks for the address.
        cut.WaitForAssertion(() => Assert.Contains("Site service address", cut.Markup), TimeSpan.FromSeconds(30));
        cut.FindAll("input")[0].Input(venue.BaseUrl);
        // The first input is the service address and the second is the code; "000000" is a code
        // the service does not know.
        cut.FindAll("input")[1].Input("000000");
        Click("Pair");
        cut.WaitForAssertion(() => Assert.Contains("This pairing code is unknown or has expired", cut.Markup), TimeSpan.FromSeconds(10));
        Assert.False(((ITillPairing)ctx.Services.GetRequiredService<ITillShell>()).IsPaired);

        // A real till code pairs the program, signs it in as a till and moves to the restaurant
        // POS page.
        cut.FindAll("input")[1].Input(await PairingCodeAsync(Till1));
        Click("Pair");
        cut.WaitForAssertion(() => Assert.EndsWith("/pos/restaurant", nav.Uri), TimeSpan.FromSeconds(10));
        Assert.True(ctx.Services.GetRequiredService<WaiterSession>().IsTill);
    }

    [Fact]
    public async Task Start_page_lists_the_venue_found_on_the_network_and_uses_the_one_picked()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var api = ctx.Services.AddApp(venue);
        var start = (WebStartMode)ctx.Services.GetRequiredService<IAppStartMode>();
        // Fills the found list straight from the venue's hello answer, so the page offers the
        // venue without searching the network.
        start.Found.Add(FoundService.From(venue.BaseUrl, (await api.GetHelloAtAsync(venue.BaseUrl))!));
        var cut = ctx.Render<Start>();
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Harbour Grill")).Click());
        // Picking the listed venue records exactly one used service, at the venue's base URL.
        Assert.Equal(venue.BaseUrl, Assert.Single(start.Used).BaseUrl);
    }
}
