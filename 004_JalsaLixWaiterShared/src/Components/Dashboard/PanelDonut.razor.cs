using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The donut for a breakdown panel: the split, as a share of the whole, drawn with MudBlazor's
/// <see cref="MudChart{T}"/>. <see cref="MudChart{T}"/> draws straight from a data array, so the
/// panel's rows are cut down and ordered here.
/// </summary>
public class PanelDonut : ComponentBase
{
    /// <summary>The most slices drawn for any one breakdown. The rest are folded into "Other".</summary>
    private const int MaxSlices = 6;

    /// <summary>
    /// Whether the donut is drawn. It is drawn only when there are at least two slices.
    /// </summary>
    [Parameter] public bool Show { get; set; }

    /// <summary>The breakdown's rows: a label and its value.</summary>
    [Parameter] public IEnumerable<(string Label, decimal Value)> Rows { get; set; } = [];

    /// <summary>
    /// Filled only when there are at least two slices, so the render check on its length doubles as
    /// the "enough to draw" test.
    /// </summary>
    private string[] _labels = [];
    private List<ChartSeries<double>> _series = [];

    protected override void OnParametersSet()
    {
        // Cleared first so an early return leaves no stale donut from the previous parameters.
        _labels = [];
        var rows = Rows.ToList();
        // A pie has no answer for mixed signs - the arc lengths are the shares, so a negative one
        // makes no sense - so one of them leaves the donut off.
        if (rows.Any(r => r.Value > 0) && rows.Any(r => r.Value < 0)) return;

        // Each row is drawn by its size, largest first, and the long tail past the cap is folded
        // into an "Other" slice.
        List<(string Label, decimal Value)> cut = rows
            .Select(r => (Short: Short(r.Label), Magnitude: Math.Abs(r.Value)))
            .Where(x => x.Magnitude > 0)
            .OrderByDescending(x => x.Magnitude)
            .ToList();

        if (cut.Count < 2) return;  // one slice is not a split

        var top = cut.Take(MaxSlices).ToList();
        List<string> labels = top.Select(x => x.Label).ToList();
        // Decimal to double for the chart; the shares only set arc lengths, so lost precision does
        // not matter.
        List<double> slices = top.Select(x => (double)x.Value).ToList();
        // Summed magnitudes past the six largest; with eight rows of 50, 40, 30, 20, 10, 5, 3 and
        // 2, "Other" is 5.
        decimal rest = cut.Skip(MaxSlices).Sum(x => x.Value);
        // Zero only when there are six or fewer slices, since every kept magnitude is above zero.
        if (rest > 0)
        {
            labels.Add("Other");
            slices.Add((double)rest);
        }

        _labels = labels.ToArray();
        _series =
        [
            new ChartSeries<double> { Name = "Share", Data = slices.ToArray() }
        ];
    }

    /// <summary>The legends truncate the same way the top-items have always done.</summary>
    private static string Short(string? s) => s is null ? "—" : s.Length <= 18 ? s : s[..17] + "…";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Both gates are needed: the parameter can hide the donut, and the label count covers the
        // returns that leave it empty.
        if (Show && _labels.Length > 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex justify-center flex-wrap mt-3");
            __builder.OpenComponent<MudChart<double>>(2);
            __builder.AddComponentParameter(3, "ChartType", ChartType.Donut);
            __builder.AddComponentParameter(4, "Width", "240px");
            __builder.AddComponentParameter(5, "Height", "240px");
            __builder.AddComponentParameter(6, "ChartSeries", _series);
            __builder.AddComponentParameter(7, "ChartLabels", _labels);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
