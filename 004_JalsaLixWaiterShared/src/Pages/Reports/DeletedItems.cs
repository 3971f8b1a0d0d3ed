/*
 * Turns the report's DeletedItemSums section into one row of tiles and a single table, oldest void
 * first. The shared frame gets the empty-period message only when no row came back.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>Deleted Items: every voided item and check over the dates or EODs chosen, with who
/// voided it, who allowed it and why.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/deleted-items")]
public sealed class DeletedItems : ReportPage
{
    /// <summary>
    /// Column order here is the table's column order. Qty and Amount are the two flagged for
    /// totals, and they are the same fields the tiles add up.
    /// </summary>
    private static readonly SectionColumn<DeletedItemSumDto>[] Columns =
    [
        SectionColumn<DeletedItemSumDto>.Date("Date", x => x.Voided.DateTime, "g"),
        SectionColumn<DeletedItemSumDto>.Text("Order #", x => x.Receipt),
        SectionColumn<DeletedItemSumDto>.Text("Item", x => x.Item),
        SectionColumn<DeletedItemSumDto>.Int("Qty", x => x.Qty, total: true),
        SectionColumn<DeletedItemSumDto>.Num("Amount", x => x.Amount, total: true),
        SectionColumn<DeletedItemSumDto>.Text("Type", x => x.Type),
        SectionColumn<DeletedItemSumDto>.Text("Employee", x => x.User),
        SectionColumn<DeletedItemSumDto>.Text("Allowed by", x => x.ExeUser),
        SectionColumn<DeletedItemSumDto>.Text("Reason", x => x.Reason),
    ];

    protected override string Kind => ReportKinds.DeletedItems;
    protected override string Title => "Deleted Items";

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        var rows = report.Section<DeletedItemSumDto>("DeletedItemSums").OrderBy(x => x.Voided).ToList();
        // The message is passed only for a zero row count; with any rows it is null.
        RenderFrame(builder, report, site, rows.Count == 0 ? "Nothing was deleted in this period." : null, content =>
        {
            // Deleted counts rows while Qty adds quantities, so two voids of 3 each read Deleted
            // 2, Qty 6. Amount uses N2, so 12.5 plus 3 reads 15.50.
            content.AddContent(0, Tiles([
                ("Deleted", rows.Count.ToString()),
                ("Qty", rows.Sum(x => x.Qty).ToString()),
                ("Amount", rows.Sum(x => x.Amount).ToString("N2")),
            ]));
            content.AddContent(1, Table($"Deleted Items ({rows.Count})", rows, Columns));
        });
    }
}
