using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The built-in dashboard tab's Printing and Find a report panels, against the venue stand-in.</summary>
[Collection(VenueCollection.Name)]
public sealed class DashboardPrintSearchJobsTests(VenueFixture venue)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static void Sees<T>(IRenderedComponent<T> cut, params string[] texts) where T : IComponent
        => cut.WaitForAssertion(() => { foreach (var t in texts) Assert.Contains(t, cut.Markup); }, Wait);

    private static IRenderedComponent<IComponent> Page<T>(Ui ui) where T : IComponent
        => ui.Ctx.Render(b => { b.OpenComponent(0, typeof(T)); b.CloseComponent(); });

    /// <summary>
    /// A kitchen re-send at a switched-off till leaves its slip failing in the venue's queue: the
    /// Printing panel shows the venue's figures and its built-in rule rings on the dashboard.
    /// </summary>
    [Fact]
    public async Task Printing_panel_shows_the_venues_queue_and_rings_on_a_failing_slip()
    {
        var manager = await venue.SignedInAsync();
        Terminal_Api? off = null;
        for (var i = 0; i < 20 && off is null; i++)
            off = (await manager.CreateTerminalAsync(new Terminal_Api { terminal_nr = Random.Shared.Next(500, 999), terminal_type = 0, terminal_is_active = false })).Value?.Item;
        var (order, _) = await LogDialogJobsTests.ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        manager.ActingCrIdProvider = () => off!.terminal_id;
        Assert.True((await manager.BackOfficeReceiptPrintAsync(order, BackOfficeReceiptPrintRequest_Api.ActionKitchenResend, Guid.NewGuid(), null)).Success);

        await using var ui = await Ui.ManagerAsync(venue);
        var q = (await ui.Api.GetPrintQueueStatusAsync()).Value!;
        Assert.True(q.failing > 0);
        Sees(Page<Dashboard>(ui), [.. new[] { (q.waiting, "waiting"), (q.failing, "failing"), (q.abandoned, "given up") }
            .Select(f => $"{f.Item1:N0}</span> <span class=\"kpi__label\">{f.Item2}</span>"), $"Printing: Slips failing is {q.failing:N0} (at least 1)."]);
    }

    /// <summary>Find a report: a word matching nothing says so; "sales last week" opens the sales summary on last week.</summary>
    [Fact]
    public async Task Find_a_report_opens_a_report_on_the_period_said()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var page = Page<Dashboard>(ui);
        void Search(string text) => page.WaitForAssertion(() => page.Find(".report-search input").Input(text), Wait);
        Search("zzqx");
        Sees(page, "Nothing matches “zzqx”.");

        Search("sales last week");
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Trim() == "Sales Summary — Date Range (last week)").Click(), Wait);
        var week = PeriodPhrase.Parse("last week", VenueTime.Today)!;
        Assert.EndsWith("/reports/sales-summary-range?run=1" + BackOfficeSearchService.PeriodSuffix(week), ui.Get<NavigationManager>().Uri);
    }
}
