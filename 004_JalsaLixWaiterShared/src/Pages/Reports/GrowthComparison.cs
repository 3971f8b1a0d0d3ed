using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Growth Comparison: the period chosen against the one just before it, of the same length, store
/// by store. The service answers both spans in one reply; averages and percents are worked out
/// here (GrowthRowDto.Recalculate), the totals from the summed figures.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/growth-comparison")]
public sealed class GrowthComparison : ReportPage
{
    private static readonly TimeSpan OneMinute = TimeSpan.FromMinutes(1);

    protected override string Kind => ReportKinds.GrowthComparison;
    protected override string Title => "Growth Comparison";

    /// <summary>The span as long as the chosen one, ending the minute before it starts.</summary>
    private (DateTime From, DateTime To) Before => (Start - (End - Start) - OneMinute, Start - OneMinute);

    protected override string PeriodText =>
        $"{ReportKinds.RangeText(Start, End)} against {ReportKinds.RangeText(Before.From, Before.To)}";

    /// <summary>The earlier span first: the service reads range 1 as the one grown from.</summary>
    protected override Task<ApiResult<CustomReportResponse>> FetchAsync(JalsaLixApi api, ReportJobOptions job)
        => api.GetDateRangeReportAsync(ReportName, ReportType, [Before, (Start, End)], job: job);

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        var header = report.SectionObject<GrowthHeaderDto>("GrowthHeader");
        var rows = report.Section<GrowthRowDto>("GrowthItemSums").OrderBy(x => x.SiteName).ToList();
        rows.ForEach(x => x.Recalculate());
        var figure = string.IsNullOrWhiteSpace(header?.FigureName) ? "Sales" : header.FigureName;
        RenderFrame(builder, report, site, rows.Count == 0 ? "No sales in either period." : null, content =>
        {
            var total = GrowthRowDto.TotalOf(rows);
            content.AddContent(0, Tiles([
                (figure + " before", total.Figure1.ToString("N2")),
                (figure + " now", total.Figure2.ToString("N2")),
                ("Growth", Pct(total.FigurePct)),
            ]));
            content.AddContent(1, Table($"{figure} by Store ({rows.Count})", rows, Columns(header)));
        });
    }

    /// <summary>Each figure before, now and its growth; a percent total is worked out from the
    /// summed figures, never summed itself.</summary>
    private static SectionColumn<GrowthRowDto>[] Columns(GrowthHeaderDto? h)
    {
        var before = string.IsNullOrWhiteSpace(h?.Range1Text) ? "Before" : h.Range1Text;
        var now = string.IsNullOrWhiteSpace(h?.Range2Text) ? "Now" : h.Range2Text;
        return
        [
            SectionColumn<GrowthRowDto>.Text("Store", x => x.SiteName),
            SectionColumn<GrowthRowDto>.Num(before, x => x.Figure1, total: true),
            SectionColumn<GrowthRowDto>.Num(now, x => x.Figure2, total: true),
            Growth("Growth %", x => x.FigurePct),
            SectionColumn<GrowthRowDto>.Int("Checks before", x => x.Checks1, total: true),
            SectionColumn<GrowthRowDto>.Int("Checks now", x => x.Checks2, total: true),
            Growth("Checks %", x => x.ChecksPct),
            SectionColumn<GrowthRowDto>.Num("Avg check before", x => x.AvgCheck1).WithTotal(r => GrowthRowDto.TotalOf(r).AvgCheck1.ToString("N2")),
            SectionColumn<GrowthRowDto>.Num("Avg check now", x => x.AvgCheck2).WithTotal(r => GrowthRowDto.TotalOf(r).AvgCheck2.ToString("N2")),
            Growth("Avg check %", x => x.AvgCheckPct),
            SectionColumn<GrowthRowDto>.Int("Guests before", x => x.Heads1, total: true),
            SectionColumn<GrowthRowDto>.Int("Guests now", x => x.Heads2, total: true),
            Growth("Guests %", x => x.HeadsPct),
            SectionColumn<GrowthRowDto>.Num("Avg guest before", x => x.AvgHead1).WithTotal(r => GrowthRowDto.TotalOf(r).AvgHead1.ToString("N2")),
            SectionColumn<GrowthRowDto>.Num("Avg guest now", x => x.AvgHead2).WithTotal(r => GrowthRowDto.TotalOf(r).AvgHead2.ToString("N2")),
            Growth("Avg guest %", x => x.AvgHeadPct),
        ];
    }

    private static SectionColumn<GrowthRowDto> Growth(string label, Func<GrowthRowDto, decimal?> get)
        => SectionColumn<GrowthRowDto>.Num(label, get, "0.0").WithTotal(r => get(GrowthRowDto.TotalOf(r))?.ToString("0.0") ?? "");

    /// <summary>No percent when the earlier figure was zero: there is nothing to grow from.</summary>
    private static string Pct(decimal? pct) => pct is { } p ? $"{p:0.0}%" : "—";
}
