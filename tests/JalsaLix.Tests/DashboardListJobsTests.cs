/*
 * Builds a custom Dashboard tab against the venue fixture and checks its list panels against
 * figures read from the venue through the same API client. The test first makes a closed order and
 * an open one with a voided burger, then works out the expected counts from the report endpoints
 * for the current EOD. It then drives the New tab dialog and compares the tab's KPI markup and
 * rows with those figures.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Pages.Reports;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The Dashboard's list panels (open orders, receipts, cash-ups, shifts, voids, audit trail) against the stand-in.</summary>
[Collection(VenueCollection.Name)]
public sealed class DashboardListJobsTests(VenueFixture venue)
{
    /// <summary>
    /// One long wait per step, since the dashboard loads several reports before its panels fill.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    private static readonly Guid Burger = Guid.Parse("00000000-0000-0000-0010-000000000003");

    /// <summary>
    /// Kpi gives a tile's exact markup, e.g. Kpi(3, "open orders") yields "3&lt;/span&gt; &lt;span
    /// class=\"kpi__label\"&gt;open orders&lt;/span&gt;", so any change in tile markup breaks these
    /// matches.
    /// </summary>
    private static string Kpi(object value, string label) => $"{value}</span> <span class=\"kpi__label\">{label}</span>";

    /// <summary>
    /// After a closed order and an open one with a voided burger, a new "Voids and control" tab
    /// with the other lists ticked shows what the venue holds; the newest receipt opens.
    /// </summary>
    [Fact]
    public async Task List_panels_show_the_venues_orders_voids_and_receipts_and_a_receipt_opens()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        await LogDialogJobsTests.ClosedOrderAsync(ui.Api);
        var order = await VenueFixture.OpenOrderAsync(ui.Api);
        async Task<OrderSnapshot_Api> Op(OrderOpCommand_Api cmd)
        {
            // Every command gets a fresh OpId before it is sent; a failed op stops the test with
            // the venue's message.
            cmd.OpId = Guid.NewGuid();
            var r = (await ui.Api.SendOrderOpAsync(order, cmd)).Value!;
            Assert.False(r.IsError, r.Message);
            return r.Order;
        }
        // Two burgers are added and the first line kept; after Send to kitchen one of the two is
        // voided, which the void panel shows as "1 ×".
        var line = (await Op(new() { Op = OrderOpNames.AddItems, AddItems = new() { lines = [new() { article_id = Burger, qty = 2 }] } })).order_items[0];
        await Op(new() { Op = OrderOpNames.SendToKitchen, SendToKitchen = new() });
        await Op(new() { Op = OrderOpNames.VoidItems, VoidItems = new() { item_ids = [line.item_id], qty_to_void = 1, comment = "Dropped" } });

        var eod = (await ui.Api.GetCurrentEodAsync()).Value!;
        // From and to are both the current EOD, so the expected figures cover only today.
        var open = (await ui.Api.GetEodRangeReportAsync("Sales Summary", 20, eod, eod)).Value!.Section<PendingSumDto>("PendingSums").Count;
        var voids = (await ui.Api.GetEodRangeReportAsync("Deleted Items", 0, eod, eod)).Value!.Section<DeletedItemSumDto>("DeletedItemSums");
        var onShift = (await ui.Api.GetCurrentEodAttendanceAsync()).Value!.Section<AttendanceLogDto>("LogSums")
            .Where(l => l.IsClockInOut && l.Ended is null).Select(l => l.UserId).Distinct().Count();
        // Only cash-ups of the current EOD are counted, among the newest 100.
        var cashups = (await ui.Api.GetCashupsSummaryAsync(0, 100, "cashup_nr_DESC")).Value!.Count(c => c.cashup_eod_nr == eod.eod_nr);
        var latest = (await ui.Api.GetReceiptsAsync(new() { SortBy = "receipt_finalized", SortDesc = true, PageSize = 1, FinishedOnly = true })).Value!.Items[0];

        _ = ui.Dialogs;
        var page = ui.Ctx.Render(b => { b.OpenComponent(0, typeof(Dashboard)); b.CloseComponent(); });
        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Trim() == "New tab").Click(), Wait);
        // The voids template is picked, then the four figure lists ticked, before Next and Create
        // tab.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("[data-key=voids]").Click(), Wait);
        foreach (var figure in new[] { "ActiveOrders", "RecentReceipts", "Cashups", "OnShift" })
            ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find($"[data-key='fig:{figure}']").Click(), Wait);
        ui.Click("Next");
        ui.Click("Create tab");

        page.WaitForAssertion(() =>
        {
            foreach (var text in new[] { Kpi(open, "open orders"), Kpi(voids.Count, "deleted"), Kpi(voids.Sum(v => v.Amount).ToString("N2"), "deleted value"),
                $"1 × {line.item_name}", Kpi(onShift, "on shift now"), Kpi(cashups, "cash-ups"), "risky</span>", latest.receipt_number })
                Assert.Contains(text, page.Markup);
        }, Wait);
        // The first row of the Recent receipts panel must open the newest finished receipt read
        // above.
        page.FindAll(".dashboard-panel").First(p => p.TextContent.Contains("Recent receipts")).QuerySelector("tbody tr")!.Click();
        ui.Sees($"Receipt #{latest.receipt_number}");
    }
}
