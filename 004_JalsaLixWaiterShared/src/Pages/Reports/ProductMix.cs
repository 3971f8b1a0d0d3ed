/*
 * Renders the product mix report on top of ReportPage. It reads an optional header object and the
 * per-item sums section from the report response, then orders the rows by group and, within a
 * group, by amount from highest to lowest. The rows go to the base page's frame, which gets an
 * empty-period message only when there are no rows. Inside the frame the content is a caption
 * note, three total tiles and the item table.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>Product Mix: what sold, item by item within its group, over the dates or EODs chosen.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/product-mix")]
public sealed class ProductMix : ReportPage
{
    /// <summary>
    /// Built once and shared by every render. Qty and Amount are the only columns flagged as
    /// totals. Qty uses the "0.###" format, so 2.5 shows as "2.5" and 3 shows as "3". A row without
    /// a PLU passes a null text to its cell.
    /// </summary>
    private static readonly SectionColumn<ProductMixRowDto>[] Columns =
    [
        SectionColumn<ProductMixRowDto>.Text("Group", x => x.Group),
        SectionColumn<ProductMixRowDto>.Text("PLU", x => x.Plu?.ToString()),
        SectionColumn<ProductMixRowDto>.Text("Item", x => x.Item),
        SectionColumn<ProductMixRowDto>.Num("Qty", x => x.Qty, "0.###", total: true),
        SectionColumn<ProductMixRowDto>.Num("Amount", x => x.Amount, total: true),
    ];

    protected override string Kind => ReportKinds.ProductMix;
    protected override string Title => "Product Mix";

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        // The header section may be missing. Every later use goes through null-conditional access,
        // so a missing header only means no caption note.
        var header = report.SectionObject<ProductMixHeaderDto>("ProductMixHeader");
        // Group by group, the best sellers of each group first.
        var rows = report.Section<ProductMixRowDto>("ProductMixSums")
            .OrderBy(x => x.Group).ThenByDescending(x => x.Amount).ToList();
        // The message is non-null only for an empty list. Otherwise it is null and the content
        // callback draws the report.
        RenderFrame(builder, report, site, rows.Count == 0 ? "Nothing was sold in this period." : null, content =>
        {
            // The range the service clamped the dates to, and what it left out, when it says.
            var note = string.Join(" · ", new[] { header?.SitesText, header?.RangeText, header?.SkippedText }
                .Where(t => !string.IsNullOrWhiteSpace(t)));
            // Blank or missing parts are dropped before the join, so a lone RangeText appears
            // without separators. When all three parts are blank, no caption is drawn at all.
            if (note.Length > 0)
            {
                content.OpenComponent<MudBlazor.MudText>(0);
                content.AddComponentParameter(1, "Typo", MudBlazor.Typo.caption);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(3, note)));
                content.CloseComponent();
            }
            // Totals are taken over the sorted rows. Qty keeps up to three decimals. Amount uses
            // "N2", so 1234.5 shows as "1,234.50" under an English culture.
            content.AddContent(4, Tiles([
                ("Items", rows.Count.ToString()),
                ("Qty", rows.Sum(x => x.Qty).ToString("0.###")),
                ("Amount", rows.Sum(x => x.Amount).ToString("N2")),
            ]));
            // The count in the title matches the Items tile, for example "Items Sold (12)".
            content.AddContent(5, Table($"Items Sold ({rows.Count})", rows, Columns));
        });
    }
}
