/*
 * Renders a set of key/value line blocks twice from the same data: once as a flat, header-less
 * ReportExportTable holding every line in order, and once inside a CollapsibleCard where each
 * block becomes its own dense MudSimpleTable, wrapped side by side. Rows in the card carry
 * data-rs-row ids numbered continuously across blocks, so id lN names the same line as item N of
 * the flattened export list.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

public partial class SalesSummaryWebView : ComponentBase
{
    /// <summary>
    /// Each inner list is one block; the find list goes unchanged to the card's FindLines. With no
    /// blocks, the export table gets an empty list and the card an empty flex div.
    /// </summary>
    private RenderFragment RenderKvBlocks(string title, List<List<KvLine>> lists, List<string> find) => builder =>
    {
        builder.OpenComponent(262, typeof(ReportExportTable<KvLine>));
        builder.AddComponentParameter(263, nameof(ReportExportTable<KvLine>.Title), title);
        // Flattening keeps block order, which the running row numbering below relies on.
        builder.AddComponentParameter(264, nameof(ReportExportTable<KvLine>.Items), lists.SelectMany(static b => b).ToList());
        builder.AddComponentParameter(265, nameof(ReportExportTable<KvLine>.Columns), _kvCols);
        builder.AddComponentParameter(266, nameof(ReportExportTable<KvLine>.Header), false);
        builder.AddComponentParameter(267, nameof(ReportExportTable<KvLine>.Strong), _kvStrong);
        builder.CloseComponent();
        builder.AddMarkupContent(268, "\r\n        ");
        builder.OpenComponent(269, typeof(CollapsibleCard));
        builder.AddComponentParameter(270, nameof(CollapsibleCard.Title), title);
        builder.AddComponentParameter(271, nameof(CollapsibleCard.FindLines), find);
        builder.AddAttribute(272, nameof(CollapsibleCard.ChildContent), (RenderFragment)(content =>
        {
            content.OpenElement(273, "div");
            content.AddAttribute(274, "class", "d-flex flex-wrap");
            content.AddAttribute(275, "style", "gap:8px 32px;");
            // Running offset of lines already emitted; blocks of 3 and 2 lines give ids l0–l2,
            // then l3–l4.
            var first = 0;
            foreach (var block in lists)
            {
                // Copied per iteration because the table fragment runs later, when first has
                // already advanced.
                var blockFirst = first;
                first += block.Count;
                content.OpenComponent(276, typeof(MudBlazor.MudSimpleTable));
                content.AddComponentParameter(277, nameof(MudBlazor.MudSimpleTable.Dense), true);
                content.AddComponentParameter(278, nameof(MudBlazor.MudSimpleTable.Elevation), 0);
                content.AddComponentParameter(279, nameof(MudBlazor.MudSimpleTable.Style), "min-width:240px; max-width:400px; flex:1 1 240px;");
                content.AddAttribute(280, nameof(MudBlazor.MudSimpleTable.ChildContent), (RenderFragment)(tableContent =>
                {
                    tableContent.OpenElement(281, "tbody");
                    for (var i = 0; i < block.Count; i++)
                    {
                        var line = block[i];
                        tableContent.OpenElement(282, "tr");
                        tableContent.AddAttribute(283, "data-rs-row", $"l{blockFirst + i}");
                        // Only strong lines after the first in a block get kv-total; a strong
                        // first line is just bold.
                        tableContent.AddAttribute(284, "class", line.Strong && i > 0 ? "kv-total" : null);
                        tableContent.OpenElement(285, "td");
                        tableContent.AddAttribute(286, "style", line.Strong ? "font-weight:600;" : null);
                        tableContent.AddContent(287, line.Label);
                        tableContent.CloseElement(); // td
                        tableContent.AddMarkupContent(288, "\r\n                                    ");
                        tableContent.OpenElement(289, "td");
                        // Concatenating null leaves only the base style for non-strong lines.
                        tableContent.AddAttribute(290, "style", "text-align:right; white-space:nowrap; " + (line.Strong ? "font-weight:600;" : null));
                        // N2 gives two decimals with culture-dependent grouping.
                        tableContent.AddContent(291, line.Value.ToString("N2"));
                        tableContent.CloseElement(); // td
                        tableContent.CloseElement(); // tr
                    }
                    tableContent.CloseElement(); // tbody
                }));
                content.CloseComponent(); // MudSimpleTable
            }
            content.CloseElement(); // div
        }));
        builder.CloseComponent(); // CollapsibleCard
    };
}
