/*
 * Adds two private nested records to the component: a labelled decimal row and grouped bar chart
 * inputs.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public partial class SalesSummaryWebView : ComponentBase
{
	private sealed record KvLine(string Label, decimal Value, bool Strong = false);
	/// <summary>
	/// Record equality compares the array and list by reference, not by their contents.
	/// </summary>
	private sealed record BarData(string[] Labels, List<ChartSeries<double>> Series, BarChartOptions Options);
}
