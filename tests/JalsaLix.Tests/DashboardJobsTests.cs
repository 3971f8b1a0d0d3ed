/*
 * Each test signs in a manager (or a till) through the shared venue fixture, seeds what it needs
 * (a closed order, saved dashboard layouts, report shares or pending sign-in requests), renders a
 * page with bUnit and drives it by clicking buttons found by their trimmed text. Assertions go
 * through WaitForAssertion, which retries while the page loads and re-renders. Expected figures
 * are read from the API first and then looked for verbatim in the markup, so the pages must show
 * the same sums the venue returns.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Tests;

/// <summary>
/// The Dashboard (<c>reports</c>), the cash-ups list, the shared links and the approvals page
/// (jobs.md §5, §3), each rendered with the app's services against the stand-ins.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class DashboardJobsTests(VenueFixture venue)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Every text must be in the markup at the same moment; if any is missing the whole check
    /// retries until Wait runs out.
    /// </summary>
    private static void Sees<T>(IRenderedComponent<T> cut, params string[] texts) where T : IComponent
        => cut.WaitForAssertion(() => { foreach (var t in texts) Assert.Contains(t, cut.Markup); }, Wait);

    /// <summary>
    /// Matches the first button whose trimmed text equals the label exactly. Finding or clicking
    /// throws until that button exists, so the retry also waits for it to appear.
    /// </summary>
    private static void Press<T>(IRenderedComponent<T> cut, string label) where T : IComponent
        => cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == label).Click(), Wait);

    private static IRenderedComponent<IComponent> Page<T>(Ui ui) where T : IComponent
        => ui.Ctx.Render(b => { b.OpenComponent(0, typeof(T)); b.CloseComponent(); });

    /// <summary>
    /// Not retried itself: callers wrap it in WaitForAssertion so the disabled state can settle
    /// after input.
    /// </summary>
    private static bool Off(Ui ui, string label) => ui.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == label).HasAttribute("disabled");

    /// <summary>What the four data panels show of the venue at their compact size, read straight from it.</summary>
    private static async Task<string[]> FiguresAsync(JalsaLixApi a)
    {
        // Each figure is formatted exactly as the panels format it (N2 for money), because the
        // test matches it as a substring of the markup.
        var eod = (await a.GetCurrentEodAsync()).Value!;
        var taxes = (await a.GetCurrentEodSalesSummaryAsync()).Value!.Section<TaxSumDto>("TaxSums");
        // Staff counts distinct users with some worked time, so a user with several log rows
        // counts once and zero-time rows are ignored.
        var staff = (await a.GetCurrentEodAttendanceAsync()).Value!.Section<AttendanceLogDto>("LogSums")
            .Where(l => l.Worked > TimeSpan.Zero).Select(l => l.User).Distinct().Count();
        // Page 0 with one row, sorted by EOD number descending, gives the newest EOD, which the
        // Recent EODs panel is expected to list.
        var last = (await a.GetEodsSummaryAsync(0, 1, "eod_nr_DESC", default)).Value![0];
        return [$"EOD #{eod.eod_nr} (", eod.total_brutto.ToString("N2"), taxes.Sum(t => t.TotalTaxAmount).ToString("N2"),
            taxes.Sum(t => t.TotalBrutto).ToString("N2"), $"{staff}</span> <span class=\"kpi__label\">staff worked", $"EOD #{last.eod_nr}", last.total_brutto.ToString("N2")];
    }

    /// <summary>
    /// New tab from a template, with three more figures ticked and named after a blank name was
    /// refused: the tab shows the venue's figures and is there again on the next visit.
    /// </summary>
    [Fact]
    public async Task New_tab_from_a_template_shows_the_venues_figures_and_is_kept()
    {
        // A closed order first gives the current EOD sales, so the figures checked below come from
        // real takings.
        await LogDialogJobsTests.ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        var figures = await FiguresAsync(ui.Api);
        // Reading Dialogs before the page renders gives the page's dialogs a host to open in, as
        // in the other test files.
        _ = ui.Dialogs;
        var page = Page<Dashboard>(ui);
        Sees(page, "Reports", "Compare sites", "Sales Comparison");
        // The template's button for a report page the app no longer has is left out.
        Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent.Trim() == "Live Sales");
        // The built-in tab's list of report sets loads once and says nothing went wrong.
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading report sets", page.Markup), Wait);
        // Checked only after "Loading report sets" is gone, so an error that arrives late is not
        // missed.
        Assert.DoesNotContain("Couldn't", page.Markup);

        Press(page, "New tab");
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("[data-key=today]").Click(), Wait);
        foreach (var figure in new[] { "TaxBreakdown", "LabourToday", "RecentEods" })
            ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find($"[data-key='fig:{figure}']").Click(), Wait);
        Press(ui.Dialogs, "Next");
        // An empty name must leave Create tab disabled; only after that is seen is the real name
        // typed.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find(".att-name input").Input(""), Wait);
        ui.Dialogs.WaitForAssertion(() => Assert.True(Off(ui, "Create tab")), Wait);
        ui.Dialogs.Find(".att-name input").Input("Evening");
        Press(ui.Dialogs, "Create tab");

        // The spread adds the venue figures to the panel titles, so every one must show on the new
        // tab.
        Sees(page, ["Evening", "Today's sales", "Tax", "Hours worked", "Recent EODs", .. figures]);
        // A second, fresh render proves the tab was stored and is not just held in the first
        // page's state.
        var again = Page<Dashboard>(ui);
        Sees(again, "Evening");
    }

    /// <summary>A tab of one's own takes a report from Add, then is renamed (a blank name refused) and removed.</summary>
    [Fact]
    public async Task Own_tab_takes_a_report_is_renamed_and_removed()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // Layouts are stored per site key ("local") and signed-in user id, so the same pair is
        // used to save, read and check.
        var user = ui.Get<WaiterSession>().Current!.Id.ToString();
        var layouts = ui.Get<DashboardLayoutService>();
        var mine = new DashboardLayout { Id = DashboardLayout.NewId(), Name = "Mine" };
        layouts.Save("local", user, [mine]);
        // SetFirst makes the saved tab the one the Dashboard opens on; without it the empty-tab
        // text would not show.
        layouts.SetFirst("local", user, mine.Id);
        _ = ui.Dialogs;
        // Menu items render in the popover provider, not in the page, so they are looked for
        // there.
        var menus = ui.Ctx.Render<MudPopoverProvider>();
        var page = Page<Dashboard>(ui);
        Sees(page, "Nothing on this tab yet");

        Press(page, "Add");
        menus.WaitForAssertion(() => menus.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("A report")).Click(), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll(".ars-row").First(r => r.TextContent.Contains("Cashups Summary")).Click(), Wait);
        Press(page, "Cashups Summary");
        // The report button added to the tab must go to the cash-ups route.
        Assert.EndsWith("/reports/cashups", ui.Get<NavigationManager>().Uri);

        Press(page, "Rename");
        // A single space counts as blank, so OK must be disabled.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("input").Input(" "), Wait);
        ui.Dialogs.WaitForAssertion(() => Assert.True(Off(ui, "OK")), Wait);
        ui.Dialogs.Find("input").Input("Cash");
        Press(ui.Dialogs, "OK");
        Sees(page, "Cash");
        Assert.Equal("Cash", layouts.Load("local", user).Single().Name);

        Press(page, "Remove");
        // Remove asks for confirmation, so the dialog's own Remove is pressed too.
        Press(ui.Dialogs, "Remove");
        page.WaitForAssertion(() => Assert.Empty(layouts.Load("local", user)), Wait);
        // With the only layout gone, no first tab is left.
        Assert.Null(layouts.First("local", user));
    }

    /// <summary>A panel's alert rule breached by the venue's figures rings on the dashboard, unless its alerts are off.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_breached_alert_rule_rings_unless_the_panels_alerts_are_off(bool off)
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var user = ui.Get<WaiterSession>().Current!.Id.ToString();
        var tab = new DashboardLayout
        {
            Id = DashboardLayout.NewId(), Name = "Watch",
            Panels = [new DashboardPanel { Type = DashboardPanelType.TodaySales, AlertsOff = off,
                Alerts = [new PanelAlert { Metric = "sales.total", Op = AlertOp.Below, Threshold = 1_000_000_000 }] }],
        };
        ui.Get<DashboardLayoutService>().Save("local", user, [tab]);
        ui.Get<DashboardLayoutService>().SetFirst("local", user, tab.Id);
        var page = Page<Dashboard>(ui);
        // Waiting for the panel first keeps the "no alarm" case from passing only because nothing
        // had rendered yet.
        Sees(page, "sales (total)");
        const string Alarm = "Today's sales: Sales (total) is";
        if (off) Assert.DoesNotContain(Alarm, page.Markup);
        else Sees(page, Alarm, "(below 1,000,000,000.00)");
    }

    [Theory]
    [InlineData("reports/cashups", "reports/cashups/{0}?nr={1}")]
    [InlineData("reports/classic/cashups", "reports/classic/cashups/{0}?nr={1}")]
    public async Task Cashups_summary_opens_a_cashup_report_or_its_classic_hub(string list, string opens)
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cashup = (await ui.Api.GetCashupsSummaryAsync(0, 1, "cashup_nr_DESC")).Value![0];
        var nav = ui.Get<NavigationManager>();
        // The page reads the current address: each InlineData case expects a different target
        // route from the same card.
        nav.NavigateTo(list);
        var page = Page<CashupsSummary>(ui);
        Sees(page, $"Cash-up #{cashup.cashup_nr}");
        // The trailing space stops "#1" from also matching "#12". The click runs on the renderer's
        // dispatcher.
        page.InvokeAsync(() => page.FindAll(".report-card--tappable").First(c => c.TextContent.Contains($"Cash-up #{cashup.cashup_nr} ")).Click()).GetAwaiter().GetResult();
        Assert.Equal(nav.BaseUri + string.Format(opens, cashup.cashup_id, cashup.cashup_nr), nav.Uri);
    }

    /// <summary>The owner's two shares listed newest first; one opens its report's link, the other shows who opened it.</summary>
    [Fact]
    public async Task Shared_links_list_the_owners_shares_each_opening_its_report_and_views()
    {
        var directory = await DirectoryFixture.StartAsync(venue);
        await using var ui = new Ui(venue);
        // The app finds the directory through this storage key; the directory session then acts as
        // its signed-in owner.
        ui.Get<IAppStorage>().SetString(DirectorySitesService.BaseKey, directory);
        ui.Get<DirectorySession>().Set("owner@example.test", "harbour-owner-1");
        var dir = ui.Get<DirectorySitesService>();
        // Random suffixes keep titles unique, since shares from earlier tests in the same process
        // stay in the directory.
        var titles = new[] { "Takings " + Guid.NewGuid().ToString("N")[..6], "Voids " + Guid.NewGuid().ToString("N")[..6] };
        var ids = new List<string>();
        foreach (var title in titles)
            ids.Add((await dir.CreateReportShareAsync(new ReportShareNew(ReportKinds.ProductMix, "", title, "Last week", "Harbour Grill",
                ["d1e3fa8c4590830c311a1e03c8c5a39c"], 7, 3, "test"), [1, 2, 3])).Value.Id);
        _ = ui.Dialogs;
        var page = Page<SharedLinks>(ui);
        // [\s\S]* crosses line breaks; the second title must come before the first, so the newest
        // share is listed first.
        page.WaitForAssertion(() => Assert.Matches($"{titles[1]}[\\s\\S]*{titles[0]}", page.Markup), Wait);

        page.FindAll(".shared-link").First(c => c.TextContent.Contains(titles[1])).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Views").Click();
        Sees(ui.Dialogs, "Nobody has opened it yet.");
        page.FindAll(".shared-link").First(c => c.TextContent.Contains(titles[0])).QuerySelectorAll("button").First(b => b.TextContent.Trim() == "Open").Click();
        Assert.EndsWith($"/reports/shared/{ids[0]}", ui.Get<NavigationManager>().Uri);
    }

    /// <summary>
    /// A till asks a manager remotely to open the back office and waits: approved on the
    /// approvals page, it goes in; asked again and rejected, it is back at the PIN prompt.
    /// </summary>
    [Fact]
    public async Task Approvals_page_answers_the_waiting_till()
    {
        await using var manager = await Ui.ManagerAsync(venue);
        // Requests other tests left waiting are turned down first, so the ones here are the only ones.
        foreach (var left in (await manager.Api.GetAuthRequestsAsync()).Value!.Pending) await venue.AnswerAsync(left.Id, approve: false);
        // Each till has its own Ui signed in with the waiter's PIN, separate from the manager.
        async Task<Ui> TillAsync()
        {
            var till = new Ui(venue);
            Assert.True((await till.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
            return till;
        }
        static Task<ScreenEntryGate.Outcome> Ask(Ui till)
        {
            // The gate is started without awaiting; its task completes only once a manager answers
            // or the till cancels.
            var gate = till.Run(() => ScreenEntryGate.RunAsync(till.Api, till.Get<WaiterSession>(), till.Get<IDialogService>(), till.Get<ITillShell>(), till.Get<ISnackbar>(), ScreenEntryScreens.BackOffice));
            Press(till.Dialogs, "Ask a manager remotely");
            // Returning only after the waiting message shows means the request has been sent
            // before the manager acts.
            Sees(till.Dialogs, "Waiting for a manager to approve");
            return gate;
        }

        await using var first = await TillAsync();
        var entered = Ask(first);
        // The page is reached from the bell's menu.
        var bell = manager.Ctx.Render<RemoteAuthBell>();
        var menus = manager.Ctx.Render<MudPopoverProvider>();
        bell.WaitForAssertion(() => bell.Find("button").Click(), Wait);
        menus.WaitForAssertion(() => menus.FindAll(".mud-menu-item").First(i => i.TextContent.Contains("Open Remote Authorization")).Click(), Wait);
        Assert.EndsWith("/authorize", manager.Get<NavigationManager>().Uri);
        var page = Page<Authorize>(manager);
        Sees(page, "Walt Waiter", "Open the back office");
        Press(page, "Approve");
        // Approving lets the first till in; the longer timeout allows for the till's polling.
        Assert.Equal(ScreenEntryGate.Verdict.Granted, (await entered.WaitAsync(TimeSpan.FromSeconds(20))).Verdict);

        await using var second = await TillAsync();
        var refused = Ask(second);
        // Refresh makes the page fetch the second request, which arrived after it loaded.
        page.WaitForAssertion(() => page.Find("button[aria-label=Refresh]").Click(), Wait);
        Press(page, "Reject");
        Sees(second.Dialogs, "Authorization was denied by Mia Manager.");
        Press(second.Dialogs, "Cancel");
        // After a rejection the till stays at the prompt, and Cancel ends the gate as Cancelled.
        Assert.Equal(ScreenEntryGate.Verdict.Cancelled, (await refused.WaitAsync(Wait)).Verdict);
        // Both requests have been answered, so none are left waiting.
        Sees(page, "No requests waiting.");
    }
}
