using MudBlazor;
using MudBlazor.Charts;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The bar charts the report views draw above their tables, built from the report's own rows.
/// </summary>
public static class ReportCharts
{
    /// <summary>
    /// One chart: the categories along the x axis, the series whose values line up with them, and
    /// the chart options. <see cref="Title"/> is the caption a chart grid shows above it;
    /// <see cref="Line"/> draws lines instead of bars and wins over <see cref="Stacked"/>.
    /// </summary>
    public sealed record BarData(string[] Labels, List<ChartSeries<double>> Series, IChartOptions Options,
        string Title = "", bool Stacked = false, bool Line = false);

    /// <summary>The label of a row that has no name.</summary>
    public const string NoName = "(no name)";

    /// <summary>
    /// The <paramref name="top"/> largest values as one bar series, largest first. Rows with the
    /// same label are added together first. Null when no value is above zero, so there is nothing
    /// worth a chart. <paramref name="showValues"/> writes each value above its bar.
    /// </summary>
    public static BarData? Ranked(string title, string series, IEnumerable<(string? Label, decimal Value)> values,
        bool showValues = false, int top = 10)
    {
        var ranked = values
            .GroupBy(v => string.IsNullOrWhiteSpace(v.Label) ? NoName : v.Label!.Trim())
            .Select(g => (Label: g.Key, Value: g.Sum(v => v.Value)))
            .Where(v => v.Value > 0)
            .OrderByDescending(v => v.Value).ThenBy(v => v.Label, StringComparer.CurrentCultureIgnoreCase)
            .Take(Math.Max(top, 1))
            .ToList();
        if (ranked.Count == 0) return null;
        return new BarData(
            [.. ranked.Select(v => v.Label)],
            [new ChartSeries<double> { Name = series, Data = new ChartData<double>(ranked.Select(v => (double)v.Value).ToList()) }],
            new BarChartOptions { ShowValues = showValues, YAxisFormat = "#,##0.##", ShowLegend = false },
            title);
    }
}
