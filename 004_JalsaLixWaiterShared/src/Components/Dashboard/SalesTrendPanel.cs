using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The sales of each trading day over the panel's last days, today included, off the Daily Range
/// report's DailySums as the Daily Range page (<c>reports/eod-range</c>) gets them: the total and
/// the average day, the newest days in a table and every day as a bar. Its settings are read the
/// same way wherever the panel is linked from.
/// </summary>
public class SalesTrendPanel : DashboardPanelBase
{
    /// <summary>The days a trend covers when the panel sets none.</summary>
    public const int DefaultDays = 7;

    /// <summary>How many days, today included, the panel's trend covers.</summary>
    public static int DaysOf(DashboardPanel panel) => panel.TrendDays is int d && d > 0 ? d : DefaultDays;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>Each day of the trend, oldest first; a day with no takings is there at zero.</summary>
    private List<(DateTime Day, int Orders, decimal Total)> _days = [];

    protected override object ReloadKey => DaysOf(Config);

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // Today is the venue's trading day, as the panel's links reckon it (its day start asked for
        // once); dates alone ask for whole trading days.
        var today = PanelLinks.BusinessDay(VenueTime.Now, Api.DayStart ?? await Api.GetDayStartAsync(ct));
        var first = today.AddDays(1 - DaysOf(Config));
        var report = await FetchAsync(Api.GetDateRangeReportAsync("Daily Range", 0, [(first, today)], ct: ct));
        if (report is null || !ReadSection(report, "DailySums", out IReadOnlyList<DailySumDto> sums)) return;
        _days = [.. Enumerable.Range(0, DaysOf(Config)).Select(i => first.AddDays(i)).Select(day =>
            (day, sums.Where(s => s.Day.Date == day).Sum(s => s.Receipts), sums.Where(s => s.Day.Date == day).Sum(s => s.Total)))];
        Ok();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "the sales trend");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            var total = _days.Sum(d => d.Total);
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "kpi-row mb-3");
            TaxBreakdownPanel.AddKpi(content, 10, total.ToString("N2"), $"sales, last {_days.Count} days");
            TaxBreakdownPanel.AddKpi(content, 11, (_days.Count == 0 ? 0 : total / _days.Count).ToString("N2"), "a day");
            content.CloseElement();

            if (Rows > 0)
            {
                content.OpenComponent<MudSimpleTable>(12);
                content.AddComponentParameter(13, "Dense", true);
                content.AddComponentParameter(14, "Elevation", 0);
                content.AddComponentParameter(15, "Bordered", false);
                content.AddAttribute(16, "ChildContent", (RenderFragment)(table =>
                {
                    table.AddMarkupContent(17, "<thead><tr><th>Day</th><th style=\"text-align:right;\">Orders</th>" +
                        "<th style=\"text-align:right;\">Total</th></tr></thead>");
                    table.OpenElement(18, "tbody");
                    // The newest days first: today leads.
                    foreach (var day in _days.AsEnumerable().Reverse().Take(Rows))
                    {
                        table.OpenElement(19, "tr");
                        table.OpenElement(20, "td");
                        table.AddContent(21, day.Day.ToString("ddd d MMM"));
                        table.CloseElement();
                        table.OpenElement(22, "td");
                        table.AddAttribute(23, "style", "text-align:right;");
                        table.AddContent(24, day.Orders);
                        table.CloseElement();
                        TaxBreakdownPanel.AddAmountCell(table, 25, day.Total);
                        table.CloseElement();
                    }
                    table.CloseElement();
                }));
                content.CloseComponent();
            }

            // The bars, oldest day first, as the recent-EODs panel draws its totals.
            if (ChartEnabled && _days.Any(d => d.Total != 0))
            {
                content.OpenElement(26, "div");
                content.AddAttribute(27, "style", "width:100%; height:240px;");
                content.OpenComponent<MudChart<double>>(28);
                content.AddComponentParameter(29, "ChartType", ChartType.Bar);
                content.AddComponentParameter(30, "MatchBoundsToSize", true);
                content.AddComponentParameter(31, "ChartSeries", new List<ChartSeries<double>>
                {
                    new() { Name = "Sales", Data = _days.Select(d => (double)d.Total).ToArray() },
                });
                content.AddComponentParameter(32, "ChartLabels", _days.Select(d => d.Day.ToString("ddd d")).ToArray());
                content.CloseComponent();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
