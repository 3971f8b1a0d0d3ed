/*
 * Renders an attendance report from the Report parameter. When a different report arrives, its log
 * section is grouped per user into break, clock in/out and worked totals, and those totals feed a
 * bar chart. Rendering shows a header, then either an info alert when there are no logs, or a
 * frame with summary tiles, a totals table with the chart above it, and a scrollable history
 * table. The lists are rebuilt only in OnParametersSet, so each render reads the cached results.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components;

public class AttendanceWebView : ComponentBase
{
    /// <summary>
    /// One row per user: Name is shown in the table, ChartName labels the chart bar.
    /// </summary>
    private sealed record EmployeeTotals(string Name, string ChartName, TimeSpan Break, TimeSpan ClockInOut, TimeSpan Worked);

    private List<AttendanceLogDto> _logs = new();

    private List<EmployeeTotals> _employees = new();

    private List<ReportCharts.BarData> _charts = new();

    private static readonly SectionColumn<EmployeeTotals>[] _totalCols =
    [
        SectionColumn<EmployeeTotals>.Text("Employee", x=>x.Name),
        SectionColumn<EmployeeTotals>.Duration("Total Break", x=>x.Break),
        SectionColumn<EmployeeTotals>.Duration("Total Clock In/Out", x=>x.ClockInOut),
        SectionColumn<EmployeeTotals>.Duration("Total", x=>x.Worked)
    ];

    private static readonly SectionColumn<AttendanceLogDto>[] _logCols =
    [
        SectionColumn<AttendanceLogDto>.Text("Employee", x=>x.User),
        SectionColumn<AttendanceLogDto>.Text("Job", x=>x.Job),
        SectionColumn<AttendanceLogDto>.Text("Type", x=>x.Type),
        SectionColumn<AttendanceLogDto>.Date("Start", x=>x.Started.DateTime),
        SectionColumn<AttendanceLogDto>.Date("End", x=>x.Ended?.DateTime),
        SectionColumn<AttendanceLogDto>.Duration("Duration", x=>x.Total)
    ];

    /// <summary>
    /// The last report passed to Build, kept so a repeated parameter set does not regroup the logs.
    /// </summary>
    private CustomReportResponse? _built;

    [Parameter]
    [EditorRequired]
    public CustomReportResponse? Report { get; set; } = default;

    [Parameter]
    public string Site { get; set; } = default!;

    private RenderFragment ChartGrid => __builder2 =>
    {
        // Used as the totals table's Above slot, so the chart is drawn above that table.
        __builder2.OpenComponent<ReportChartGrid>(28);
        __builder2.AddComponentParameter(29, "Charts", (IReadOnlyList<ReportCharts.BarData>)_charts);
        __builder2.CloseComponent();
    };

    protected override void OnParametersSet()
    {
        // Returns early when the report equals the one already built, keeping the cached lists. A
        // null report clears _built but leaves the old lists, which BuildRenderTree then skips
        // because Report is null.
        if (Report == _built) return;
        _built = Report;
        if (Report != null) Build(Report);
    }

    private void Build(CustomReportResponse r)
    {
        // Only the section named "LogSums" is read.
        _logs = r.Section<AttendanceLogDto>("LogSums").ToList();
        // Each user's name comes from their first row. For example, two rows for one user with 1h
        // and 30m worked give Worked = 1:30.
        var totals = _logs
            .GroupBy(x => x.UserId)
            .Select(g => new EmployeeTotals(
                g.First().User,
                g.First().UserName,
                Sum(g, x => x.BreakTime),
                Sum(g, x => x.ClockInOutTime),
                Sum(g, x => x.Worked)))
            .ToList();
        // The table gets the totals sorted by name, while the chart gets them in grouping order.
        _employees = totals.OrderBy(x => x.Name).ToList();

        // Ranked's result is nullable, and OfType drops a null, so _charts can be empty. Hours are
        // rounded to two decimals: 90 minutes becomes 1.5.
        _charts = new ReportCharts.BarData?[]
        {
            ReportCharts.Ranked("Top 10: Employees", "Hours", totals.Select(x => (x.ChartName, (decimal)Math.Round(x.Worked.TotalHours, 2))))
        }
        .OfType<ReportCharts.BarData>()
        .ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Report != null)
        {
            __builder.OpenComponent<ReportHeader>(0);
            __builder.AddComponentParameter(1, "Report", Report);
            __builder.AddComponentParameter(2, "Site", Site);
            __builder.CloseComponent();
            // With no logs, an alert replaces the tiles and both tables.
            if (_logs.Count == 0)
            {
                __builder.OpenComponent<MudAlert>(3);
                __builder.AddComponentParameter(4, "Severity", Severity.Info);
                __builder.AddComponentParameter(5, "Variant", Variant.Filled);
                __builder.AddComponentParameter(6, "Class", "mt-3");
                __builder.AddAttribute(7, "ChildContent", (RenderFragment)(alert => alert.AddContent(8, "No attendance for this period.")));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<ReportFrame>(9);
                __builder.AddComponentParameter(10, "Report", Report);
                __builder.AddAttribute(11, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenComponent<ReportTiles>(12);
                    __builder2.AddComponentParameter(13, "Items", Tiles());
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(14, "\r\n            ");
                    __builder2.OpenComponent<SectionTable<EmployeeTotals>>(15);
                    // The title shows the employee count and the sum of all worked time.
                    __builder2.AddComponentParameter(16, "Title", $"Duration Totals ({_employees.Count}) · {Hm(Sum(_employees, x => x.Worked))}");
                    __builder2.AddComponentParameter(17, "Items", (IReadOnlyList<EmployeeTotals>)_employees);
                    __builder2.AddComponentParameter(18, "Columns", (IReadOnlyList<SectionColumn<EmployeeTotals>>)_totalCols);
                    __builder2.AddComponentParameter(19, "Above", ChartGrid);
                    __builder2.AddComponentParameter(20, "IndexBy", new Func<EmployeeTotals, string>(x => x.Name));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(21, "\r\n            ");
                    __builder2.OpenComponent<SectionTable<AttendanceLogDto>>(22);
                    __builder2.AddComponentParameter(23, "Title", $"Clock In/Out and Breaks History ({_logs.Count})");
                    __builder2.AddComponentParameter(24, "Items", (IReadOnlyList<AttendanceLogDto>)_logs);
                    __builder2.AddComponentParameter(25, "Columns", (IReadOnlyList<SectionColumn<AttendanceLogDto>>)_logCols);
                    // The history table can be long, so it is virtualized and capped at 70% of the
                    // viewport height.
                    __builder2.AddComponentParameter(26, "Virtualize", true);
                    __builder2.AddComponentParameter(27, "MaxHeight", "70vh");
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// Adds up ticks as a long and returns TimeSpan.Zero for no rows. Enumerable.Sum on long is
    /// checked, so an overflowing total throws instead of wrapping.
    /// </summary>
    private static TimeSpan Sum<TRow>(IEnumerable<TRow> rows, Func<TRow, TimeSpan> get)
        => new(rows.Sum(x => get(x).Ticks));

    private static string Hm(TimeSpan t) => SectionFormat.HoursMinutes(t);

    /// <summary>
    /// A lazy sequence, rebuilt on each render. Rows with IsClockInOut count as clock-ins and every
    /// other row counts as a break, so the two counts always add up to _logs.Count.
    /// </summary>
    private IEnumerable<(string Label, string Value)> Tiles()
    {
        yield return ("Employees", _employees.Count.ToString());
        yield return ("Clock-ins", _logs.Count(x => x.IsClockInOut).ToString());
        yield return ("Breaks", _logs.Count(x => !x.IsClockInOut).ToString());
        yield return ("Clock In/Out", Hm(Sum(_employees, x => x.ClockInOut)));
        yield return ("Break", Hm(Sum(_employees, x => x.Break)));
        yield return ("Total", Hm(Sum(_employees, x => x.Worked)));
    }
}
