/*
 * Loads the current EOD sales summary, keeps only the tax rates that have gross sales, and renders
 * them as a KPI row of tax and gross totals, an optional table and a donut chart. LoadAsync fills
 * _taxes and the two totals and then calls Ok. BuildRenderTree reads those fields on every render,
 * so they stay empty and zero until a load succeeds. The table shows at most Rows entries, while
 * the totals and the donut use the whole filtered list. AddKpi and AddAmountCell wrap their markup
 * in regions, so a caller needs only one sequence number per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Shows the tax totals per rate of the current EOD, taken from the
/// TaxSums section of the EOD sales summary.
/// </summary>
public class TaxBreakdownPanel : DashboardPanelBase
{
    /// <summary>
    /// LoadAsync replaces this list as a whole on each successful load; it is never edited in
    /// place.
    /// </summary>
    private List<TaxSumDto> _taxes = new();
    private decimal _totalTax;
    private decimal _totalGross;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>Turns a decimal rate (0.07) into a display string ("7%").</summary>
    private static string RatePct(decimal rate) =>
        (rate * 100).ToString("0.##") + "%";

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // When the fetch yields null, the method returns before Ok, and the fields keep whatever
        // they held before.
        var response = await FetchAsync(Api.GetCurrentEodSalesSummaryAsync(ct));
        if (response is null) return;
        // If ReadSection reports false for the TaxSums section, the method also returns early
        // without calling Ok.
        if (!ReadSection(response, "TaxSums", out IReadOnlyList<TaxSumDto> taxSums))
            return;
        // Rates with zero gross are dropped and the rest are sorted ascending by rate. For
        // example, rates 0.19, 0 and 0.07 with gross 100, 0 and 50 become [0.07, 0.19].
        _taxes = taxSums.Where(t => t.TotalBrutto != 0).OrderBy(t => t.Rate).ToList();
        // Both totals are summed from the filtered list, so they cover the same rates as the table
        // and the donut.
        _totalTax = _taxes.Sum(t => t.TotalTaxAmount);
        _totalGross = _taxes.Sum(t => t.TotalBrutto);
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
        builder.AddComponentParameter(6, "Noun", "tax");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "kpi-row mb-3");
            // The KPI row is built even before any data arrives, so it shows the zero totals until
            // the first successful load.
            AddKpi(content, 10, _totalTax.ToString("N2"), "tax this EOD");
            AddKpi(content, 11, _totalGross.ToString("N2"), "gross");
            content.CloseElement();

            // When Rows is zero or less, both the alert and the table are skipped, and only the
            // KPIs and the donut remain.
            if (Rows > 0)
            {
                // This case covers an empty TaxSums section as well as one whose rates all had
                // zero gross.
                if (_taxes.Count == 0)
                {
                    content.OpenComponent<MudAlert>(12);
                    content.AddComponentParameter(13, "Severity", Severity.Info);
                    content.AddComponentParameter(14, "Variant", Variant.Outlined);
                    content.AddAttribute(15, "ChildContent", (RenderFragment)(alert =>
                        alert.AddContent(16, "No tax in this EOD.")));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<MudSimpleTable>(17);
                    content.AddComponentParameter(18, "Dense", true);
                    content.AddComponentParameter(19, "Elevation", 0);
                    content.AddComponentParameter(20, "Bordered", false);
                    content.AddAttribute(21, "ChildContent", (RenderFragment)(table =>
                    {
                        // The header is static markup whose four columns line up with the rate
                        // cell and the three amount cells added per row below.
                        table.AddMarkupContent(22,
                            "<thead><tr><th>Rate</th>" +
                            "<th style=\"text-align:right;\">Net</th>" +
                            "<th style=\"text-align:right;\">Tax</th>" +
                            "<th style=\"text-align:right;\">Gross</th></tr></thead>");
                        table.OpenElement(23, "tbody");
                        // Only the first Rows rates are listed. The loop reuses the same sequence
                        // numbers on every pass, as Blazor expects for loop bodies.
                        foreach (var tax in _taxes.Take(Rows))
                        {
                            table.OpenElement(24, "tr");
                            table.OpenElement(25, "td");
                            // RatePct multiplies by 100 and trims trailing zeros, so 0.07 gives
                            // "7%" and 0.195 gives "19.5%".
                            table.AddContent(26, RatePct(tax.Rate));
                            table.CloseElement();
                            AddAmountCell(table, 27, tax.TotalNetto);
                            AddAmountCell(table, 28, tax.TotalTaxAmount);
                            AddAmountCell(table, 29, tax.TotalBrutto);
                            table.CloseElement();
                        }
                        table.CloseElement();
                    }));
                    content.CloseComponent();
                }
            }

            // The donut receives every filtered rate, not just the first Rows, labelled by
            // percentage and weighted by gross.
            content.OpenComponent<PanelDonut>(30);
            content.AddComponentParameter(31, "Show", ChartEnabled);
            content.AddComponentParameter(32, "Rows", _taxes.Select(t => (RatePct(t.Rate), t.TotalBrutto)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region restarts the inner sequence numbers at 0, so callers pass a single outer sequence
    /// per KPI. The output is a kpi div holding a value span, a space and a label span.
    /// </summary>
    internal static void AddKpi(RenderTreeBuilder builder, int sequence, string value, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kpi");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "kpi__value");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "kpi__label");
        builder.AddContent(8, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one right-aligned cell with the amount in N2 format; for example, 1234.5 appears as
    /// 1,234.50 under an en-US culture.
    /// </summary>
    internal static void AddAmountCell(RenderTreeBuilder builder, int sequence, decimal amount)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "style", "text-align:right;");
        builder.AddContent(2, amount.ToString("N2"));
        builder.CloseElement();
        builder.CloseRegion();
    }
}
