/*
 * Lays out report charts in a responsive MudGrid, with one grid item per ReportCharts.BarData.
 * Each item has a centred bold title above a chart of fixed 260px height. The chart type, options,
 * series and labels come straight from the chart data, so this component only arranges them. An
 * empty list renders an empty grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class ReportChartGrid : ComponentBase
{
	/// <summary>
	/// Defaults to an empty array, which gives an empty grid when no charts are set.
	/// </summary>
	[Parameter]
	[EditorRequired]
	public IReadOnlyList<ReportCharts.BarData> Charts { get; set; } = Array.Empty<ReportCharts.BarData>();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudGrid>(0);
		builder.AddComponentParameter(1, "Spacing", 2);
		builder.AddComponentParameter(2, "Class", "mb-2");
		builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
		{
			foreach (ReportCharts.BarData chart in Charts)
			{
				grid.OpenComponent<MudItem>(4);
				grid.AddComponentParameter(5, "xs", 12);
				// On extra-small screens each chart takes the full width; from sm up a single
				// chart stays full width, and two or more sit two to a row.
				grid.AddComponentParameter(6, "sm", Charts.Count == 1 ? 12 : 6);
				grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
				{
					item.OpenComponent<MudText>(8);
					item.AddComponentParameter(9, "Typo", Typo.caption);
					item.AddComponentParameter(10, "Align", Align.Center);
					item.AddComponentParameter(11, "Style", "display:block; font-weight:600;");
					item.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, chart.Title)));
					item.CloseComponent();
					item.OpenElement(15, "div");
					// The legend class is added only when a chart has more than one series.
					item.AddAttribute(16, "class", chart.Series.Count > 1 ? "report-chart report-chart--legend report-chart-cap" : "report-chart report-chart-cap");
					item.AddAttribute(17, "style", "width:100%; height:260px;");
					item.OpenComponent<MudChart<double>>(18);
					// Line wins over Stacked; a chart with neither flag set is drawn as plain
					// bars.
					item.AddComponentParameter(19, "ChartType", chart.Line ? ChartType.Line : chart.Stacked ? ChartType.StackedBar : ChartType.Bar);
					item.AddComponentParameter(20, "MatchBoundsToSize", true);
					item.AddComponentParameter(21, "ChartOptions", chart.Options);
					item.AddComponentParameter(22, "ChartSeries", chart.Series);
					item.AddComponentParameter(23, "ChartLabels", chart.Labels);
					item.CloseComponent();
					item.CloseElement();
				}));
				grid.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}
}
