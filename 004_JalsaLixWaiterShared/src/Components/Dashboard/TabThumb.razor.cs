using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// A tab’s generic dashboard thumbnail: the same tile grid the dashboard uses,
/// built only from the layout — no live values. Each block spans the tiles its
/// panel takes, and its look follows the kind of panel: figures, bars, a table,
/// a search box, tiles, a list, or plain rows for everything else.
/// </summary>
public class TabThumb : ComponentBase
{
    /// <summary>
    /// Each kind picks the inner shapes BlockMarkup draws; a kind with no arm of its own falls to
    /// plain rows.
    /// </summary>
    public enum ThumbKind { Figures, Bars, Rows, Table, Search, Tiles, List }

    /// <summary>Enough blocks to read as a busy tab without growing without limit.</summary>
    public const int MaxBlocks = 8;

    /// <summary>
    /// The stylesheet's scope attribute, added by hand to every element and markup string so the
    /// scoped styles reach output built in code.
    /// </summary>
    private const string ScopeId = "b-peluuarjik";

    [Parameter, EditorRequired] public DashboardLayout Layout { get; set; } = null!;

    /// <summary>
    /// The small version. Nothing changes but the size the stylesheet gives it;
    /// callers wanting a standalone thumb leave it off.
    /// </summary>
    [Parameter] public bool Mini { get; set; }

    /// <summary>
    /// One entry per block to draw, in panel order: how many of the grid's 12 columns it spans and
    /// how it looks.
    /// </summary>
    private List<(int Span, ThumbKind Kind)> _blocks = new();

    /// <summary>
    /// Hidden panels are dropped before the cap, so eight visible panels always fill the thumb even
    /// when hidden ones sit among them.
    /// </summary>
    protected override void OnParametersSet()
        => _blocks = Layout.Panels.Where(p => p.Visible).Take(MaxBlocks).Select(p => (Span(p.Size), KindOf(p))).ToList();

    /// <summary>
    /// Spans out of a 12-column grid: Compact 4 is a third, Normal 6 is half, Large 12 is the full
    /// row.
    /// </summary>
    private static int Span(PanelSize size) => size switch { PanelSize.Compact => 4, PanelSize.Large => 12, _ => 6 };

    /// <summary>What a panel should look like in a thumbnail.</summary>
    public static ThumbKind KindOf(DashboardPanel panel) => panel.Type switch
    {
        DashboardPanelType.TodaySales or DashboardPanelType.LabourToday or DashboardPanelType.CurrentEod => ThumbKind.Figures,
        DashboardPanelType.SalesTrend or DashboardPanelType.SalesByHour => ThumbKind.Bars,
        DashboardPanelType.LiveSales or DashboardPanelType.PrintQueueStores => ThumbKind.Table,
        DashboardPanelType.ReportSearch => ThumbKind.Search,
        DashboardPanelType.ReportButtons => panel.ButtonsAsList == true ? ThumbKind.List : ThumbKind.Tiles,
        _ => ThumbKind.Rows,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With Mini off the class ends in a trailing space, which the browser ignores.
        builder.AddAttribute(1, "class", "tab-thumb " + (Mini ? "tab-thumb--mini" : null));
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, ScopeId);
        // A layout with no visible panels shows a single plus sign in place of an empty box.
        if (_blocks.Count == 0)
        {
            builder.AddMarkupContent(4, $"<div class=\"tt-empty\" {ScopeId}>+</div>");
        }
        else
        {
            foreach (var (span, kind) in _blocks)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tt-block");
                builder.AddAttribute(7, "style", $"grid-column: span {span};");
                builder.AddAttribute(8, "data-kind", kind);
                builder.AddAttribute(9, ScopeId);
                builder.AddMarkupContent(10, BlockMarkup(kind));
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>The inner shapes drawn for one block.</summary>
    private static string BlockMarkup(ThumbKind kind) => kind switch
    {
        ThumbKind.Figures => Markup("tt-figures", Plain(2)),
        ThumbKind.Bars => Markup("tt-bars", "height:40%", "height:70%", "height:100%", "height:60%", "height:85%", "height:35%"),
        ThumbKind.Table => Markup("tt-table", Plain(6)),
        ThumbKind.Search => Markup("tt-search"),
        ThumbKind.Tiles => Markup("tt-tiles", Plain(4)),
        ThumbKind.List => Markup("tt-list", Plain(3)),
        _ => Markup("tt-rows", "width:90%", "width:70%", "width:80%"),
    };

    /// <summary>
    /// Empty styles make Markup write bare items, so each count only sets how many shapes appear.
    /// </summary>
    private static string[] Plain(int count) => Enumerable.Repeat("", count).ToArray();

    private static string Markup(string cls, params string[] styles)
        => $"<div class=\"{cls}\" {ScopeId}>"
           + string.Concat(styles.Select(s => s.Length == 0 ? $"<i {ScopeId}></i>" : $"<i style=\"{s}\" {ScopeId}></i>"))
           + "</div>";
}
