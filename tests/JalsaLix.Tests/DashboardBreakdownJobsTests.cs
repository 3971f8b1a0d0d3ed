using Bunit;
using JalsaLix.Waiter.Shared.Components.Dashboard;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The Dashboard's breakdowns of the current EOD's sales summary and its sales trend, rendered
/// with the app's services against the venue stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class DashboardBreakdownJobsTests(VenueFixture venue)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static void Sees<T>(IRenderedComponent<T> cut, params string[] texts) where T : IComponent
        => cut.WaitForAssertion(() => { foreach (var t in texts) Assert.Contains(t, cut.Markup); }, Wait);

    private static IRenderedComponent<IComponent> Page(Ui ui)
        => ui.Ctx.Render(b => { b.OpenComponent(0, typeof(Dashboard)); b.CloseComponent(); });

    /// <summary>A figure as a panel shows it, with its label.</summary>
    private static string Kpi(string value, string label) => $"{value}</span> <span class=\"kpi__label\">{label}</span>";

    private static string Cell(decimal amount) => $"<td style=\"text-align:right;\">{amount:N2}</td>";

    /// <summary>
    /// After a closed order, a new tab from the takings template with departments and discounts
    /// ticked shows the current EOD's payments, hours, departments and discounts as the venue sums them.
    /// </summary>
    [Fact]
    public async Task Breakdown_panels_show_the_current_EODs_sales_summary()
    {
        await LogDialogJobsTests.ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        var summary = (await ui.Api.GetCurrentEodSalesSummaryAsync(default, "PaymentSums", "HourSums", "DepartmentSums", "DiscountCheckSums", "DiscountItemSums")).Value!;
        var payments = summary.Section<PaymentSumDto>("PaymentSums");
        var hour = summary.Section<HourSumDto>("HourSums").MaxBy(h => h.Seq)!;
        var departments = summary.Section<DepartmentSumDto>("DepartmentSums").Where(d => d.TotalBrutto != 0).ToList();
        var discounts = summary.Section<DiscountCheckSumDto>("DiscountCheckSums").Select(d => d.Amount)
            .Concat(summary.Section<DiscountItemSumDto>("DiscountItemSums").Select(d => d.Amount)).ToList();
        _ = ui.Dialogs;
        var page = Page(ui);

        page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Trim() == "New tab").Click(), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("[data-key=today]").Click(), Wait);
        foreach (var figure in new[] { "SalesByDepartment", "Discounts" })
            ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find($"[data-key='fig:{figure}']").Click(), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Next").Click(), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Create tab").Click(), Wait);

        Sees(page, "Sales by payment", "Sales by hour", "Sales by department", "Discounts",
            Kpi(payments.Sum(p => p.AmountBrutto).ToString("N2"), "taken"), Kpi(payments.Sum(p => p.Qty).ToString("N0"), "payments"),
            $"<td>{hour.Hour:00}:00</td>" + Cell(hour.TotalBrutto),
            Kpi(departments.Sum(d => d.TotalBrutto).ToString("N2"), "net sales"), Kpi(departments.Count.ToString("N0"), "departments"),
            Kpi(discounts.Sum().ToString("N2"), "discounts given"), Kpi(discounts.Count.ToString("N0"), "discounts"));
    }

    /// <summary>
    /// After a closed order, the Reports tab's sales trend shows the week's takings and today's
    /// orders and sales as the venue's Daily Range sums them.
    /// </summary>
    [Fact]
    public async Task Sales_trend_shows_the_days_takings()
    {
        await LogDialogJobsTests.ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        var today = PanelLinks.BusinessDay(VenueTime.Now, await ui.Api.GetDayStartAsync());
        var days = (await ui.Api.GetDateRangeReportAsync("Daily Range", 0, [(today.AddDays(1 - SalesTrendPanel.DefaultDays), today)])).Value!
            .Section<DailySumDto>("DailySums");
        var now = days.Single(d => d.Day.Date == today);

        var page = Page(ui);
        Sees(page, "Sales trend", Kpi(days.Sum(d => d.Total).ToString("N2"), $"sales, last {SalesTrendPanel.DefaultDays} days"),
            $"<td>{today:ddd d MMM}</td><td style=\"text-align:right;\">{now.Receipts}</td>" + Cell(now.Total));
    }
}
