using Bunit;
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The shell (jobs.md §1): the router and its guards, the back office's nav, the till's kiosk.</summary>
[Collection(VenueCollection.Name)]
public sealed class ShellJobsTests(VenueFixture venue)
{
    [Fact]
    public async Task Router_sends_a_visitor_to_sign_in_renders_the_page_once_signed_in_and_says_not_found_otherwise()
    {
        var nav = new WebViewNav();
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<NavigationManager>(nav));
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false); // a chosen look: bunit's script objects can't be read
        nav.NavigateTo("backoffice/taxes");
        var cut = ui.Ctx.Render<Routes>();
        // A venue visitor signs in at the site first, and comes back to the page.
        cut.WaitForAssertion(() => Assert.EndsWith("/login?returnUrl=backoffice%2Ftaxes", nav.Uri));
        cut.WaitForAssertion(() => cut.Find("form input").Input(VenueFixture.ManagerPin));
        cut.Find("form").Submit();
        cut.WaitForAssertion(() => Assert.Contains("VAT 15%", cut.Markup), TimeSpan.FromSeconds(5));
        Assert.EndsWith("/backoffice/taxes", nav.Uri);

        nav.NavigateTo("backoffice/no-such-page");
        cut.WaitForAssertion(() => Assert.Contains("That page doesn't exist.", cut.Markup));
    }

    [Fact]
    public void Module_host_guard_sends_an_address_outside_the_hosts_module_to_its_landing()
    {
        ModuleHost.Init("https://pos.venue.example/");
        try
        {
            using var ctx = new BunitContext();
            ctx.Services.AddApp(venue);
            var nav = ctx.Services.GetRequiredService<NavigationManager>();
            nav.NavigateTo("backoffice/taxes");
            ctx.Render<ModuleHostGuard>();
            Assert.EndsWith("/pos/restaurant", nav.Uri);
            nav.NavigateTo("my-cash");
            Assert.EndsWith("/my-cash", nav.Uri);
            nav.NavigateTo("reports");
            Assert.EndsWith("/pos/restaurant", nav.Uri);
        }
        finally { ModuleHost.Init(null); }
    }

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
        public bool IsTill => true;
        public bool Familiar => true;
        public bool IsKitchenScreen => false;
        public bool HasWindow => true;
        public bool CanPair => false;
        public bool ViaInternet => false;
        public string? ServiceBase => null;
        public double? CssPxPerMm => null;
        public List<string> Lines { get; } = [];
        public List<TillExitKind> Exits { get; } = [];
        public void Log(string line) => Lines.Add(line);
        public Task ToggleFullScreenAsync() => Task.CompletedTask;
        public Task ExitAsync(TillExitKind kind) { Exits.Add(kind); return Task.CompletedTask; }
        public event Action<TillExitKind>? ExitRequested;
        public event Action<string, bool>? DeviceActivity { add { } remove { } }
        public void Close(TillExitKind kind) => ExitRequested?.Invoke(kind);
    }

    [Fact]
    public async Task Kiosk_till_leaves_only_after_a_yes_and_a_managers_pin()
    {
        var shell = new KioskShell();
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin), s => s.AddSingleton<ITillShell>(shell));
        ui.Ctx.Render<TillKioskGuard>();
        _ = ui.Dialogs;
        Task Press(params TillExitKind[] kinds) => ui.Ctx.Renderer.Dispatcher.InvokeAsync(() => { foreach (var k in kinds) shell.Close(k); });

        // A second press while the first is being asked asks nothing more.
        await Press(TillExitKind.Exit, TillExitKind.Exit);
        ui.Sees("Close the till?");
        Assert.Single(ui.Dialogs.FindAll(".mud-dialog"));
        ui.Click("Yes");
        // The waiter may not close it alone.
        ui.Sees("close the till");
        ui.Type(VenueFixture.ManagerPin);
        ui.Click("Continue");
        for (var i = 0; i < 100 && shell.Exits.Count == 0; i++) await Task.Delay(50);
        Assert.Equal([TillExitKind.Exit], shell.Exits);
        Assert.Contains("Kiosk: exit allowed by Mia Manager", shell.Lines);

        await Press(TillExitKind.Minimize);
        ui.Sees("Minimize the till?");
        ui.Click("No");
        ui.Dialogs.WaitForAssertion(() => Assert.Empty(ui.Dialogs.FindAll(".mud-dialog")));
        Assert.Equal([TillExitKind.Exit], shell.Exits);
    }
}
