/*
 * Builds the Daily Range report from two sections of the same response: DailySums sorted by day
 * and EodSums sorted by EOD number. It renders a tile row plus up to two tables. Either section
 * may be empty on its own. Each table appears only when it has rows, and the empty-period message
 * is chosen only when both are empty.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>Daily Range: the takings day by day, and EOD by EOD, over the dates or EODs chosen.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/eod-range")]
public sealed class EodRange : ReportPage
{
    private static readonly SectionColumn<DailySumDto>[] DayColumns =
    [
        SectionColumn<DailySumDto>.Date("Day", x => x.Day.DateTime, "ddd d MMM yyyy"),
        SectionColumn<DailySumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<DailySumDto>.Num("Discounts", x => x.Discount, total: true),
        SectionColumn<DailySumDto>.Num("Gratuity", x => x.Gratuity, total: true),
        SectionColumn<DailySumDto>.Num("Net", x => x.Netto, total: true),
        SectionColumn<DailySumDto>.Num("VAT", x => x.Tax, total: true),
        SectionColumn<DailySumDto>.Num("Total", x => x.Total, total: true),
    ];

    private static readonly SectionColumn<EodSumDto>[] EodColumns =
    [
        SectionColumn<EodSumDto>.Int("EOD #", x => x.Nr),
        SectionColumn<EodSumDto>.Date("Started", x => x.Started.DateTime, "g"),
        SectionColumn<EodSumDto>.Date("Ended", x => x.Ended?.DateTime, "g"),
        SectionColumn<EodSumDto>.Duration("Duration", x => x.Duration),
        SectionColumn<EodSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<EodSumDto>.Num("Discounts", x => x.Discount, total: true),
        SectionColumn<EodSumDto>.Num("Gratuity", x => x.Gratuity, total: true),
        SectionColumn<EodSumDto>.Num("Net", x => x.Netto, total: true),
        SectionColumn<EodSumDto>.Num("VAT", x => x.Tax, total: true),
        SectionColumn<EodSumDto>.Num("Total", x => x.Total, total: true),
    ];

    protected override string Kind => ReportKinds.EodRange;
    protected override string Title => "Daily Range";

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        var days = report.Section<DailySumDto>("DailySums").OrderBy(x => x.Day).ToList();
        var eods = report.Section<EodSumDto>("EodSums").OrderBy(x => x.Nr).ToList();
        RenderFrame(builder, report, site, days.Count + eods.Count == 0 ? "No takings in this period." : null, content =>
        {
            // Total uses the day sum whenever any day row exists and falls back to the EOD sum
            // only when there are none, so the two are never added together. Days of 100 and 50
            // give 150.00 whatever the EODs hold; no days and EODs of 80 give 80.00.
            content.AddContent(0, Tiles([
                ("Days", days.Count.ToString()),
                ("EODs", eods.Count.ToString()),
                ("Total", (days.Count > 0 ? days.Sum(x => x.Total) : eods.Sum(x => x.Total)).ToString("N2")),
            ]));
            // Sequence numbers 1 and 2 stay fixed whichever table is skipped, so the render tree
            // keeps matching each table across updates.
            if (days.Count > 0) content.AddContent(1, Table($"Day by Day ({days.Count})", days, DayColumns));
            if (eods.Count > 0) content.AddContent(2, Table($"EOD by EOD ({eods.Count})", eods, EodColumns));
        });
    }
}
