using System.Globalization;
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// A floor as designed in the back office, drawn to scale: each table in its live colours (free,
/// open, in use on a till) with the order's number, total, customer and markers as asked; walls
/// and labels as drawn. A tap on a taken table opens its order, on a free one starts an order
/// there (when this user may start one at that table); in desk mode (merge, move) every table tap
/// goes to <see cref="OnDeskModeClick"/> instead.
/// </summary>
public class PosFloorPlan : ComponentBase
{
    [Parameter, EditorRequired] public FloorLayout_Api Layout { get; set; } = null!;
    /// <summary>Image URL per element id, for elements drawn as a picture; null for none.</summary>
    [Parameter] public IReadOnlyDictionary<Guid, string>? Images { get; set; }
    /// <summary>The open orders by table number ("12"); a split table has several legs.</summary>
    [Parameter] public IReadOnlyDictionary<string, List<PendingOrder_Api>>? OrdersByDesk { get; set; }
    [Parameter] public EventCallback<PendingOrder_Api> OnTableClick { get; set; }
    [Parameter] public EventCallback<FloorElement_Api> OnEmptyTableClick { get; set; }
    [Parameter] public EventCallback<FloorElement_Api> OnDeskModeClick { get; set; }
    [Parameter] public bool ShowOrderNr { get; set; }
    [Parameter] public bool ShowCustomerName { get; set; }
    [Parameter] public bool ShowTotal { get; set; } = true;
    [Parameter] public string? MaxHeightCss { get; set; }
    /// <summary>1 fits the floor to the width; above 1 the plan grows and scrolls.</summary>
    [Parameter] public double Zoom { get; set; } = 1d;
    [Parameter] public bool CanStartAnyDesk { get; set; }
    /// <summary>The tables (by the table element's id) this user may start an order at.</summary>
    [Parameter] public IReadOnlyList<Guid>? StartDeskIds { get; set; }
    [Parameter] public bool Familiar { get; set; }
    /// <summary>Every table drawn off (nobody signed in); taken tables still tap for a preview.</summary>
    [Parameter] public bool AllOff { get; set; }
    [Parameter] public string? CurrencySymbol { get; set; }

    private bool MayStart(FloorElement_Api el) =>
        !AllOff && (CanStartAnyDesk || StartDeskIds?.Contains(el.el_id) == true);

    private Task TapTable(FloorElement_Api el, PendingOrder_Api? tile)
    {
        if (OnDeskModeClick.HasDelegate) return OnDeskModeClick.InvokeAsync(el);
        if (tile != null) return OnTableClick.InvokeAsync(tile);
        return MayStart(el) ? OnEmptyTableClick.InvokeAsync(el) : Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var w = Layout.floor_width > 0 ? Layout.floor_width : 1000;
        var h = Layout.floor_height > 0 ? Layout.floor_height : 600;
        var zoom = (Math.Max(0.25, Zoom) * 100).ToString("0.##", CultureInfo.InvariantCulture);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-floor-wrap" + (Familiar ? " till-familiar" : ""));
        builder.AddAttribute(2, "style", $"overflow:auto; max-height:{MaxHeightCss ?? "none"};");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pos-floor-canvas");
        builder.AddAttribute(5, "style",
            $"position:relative; width:{zoom}%; aspect-ratio:{w}/{h}; container-type:inline-size; " +
            $"background:{MenuGridShared.CssColor(Layout.floor_backcolor) ?? "#37474f"};");
        foreach (var el in Layout.floor_elements ?? [])
        {
            builder.OpenRegion(6);
            if (el.table_nr is { } nr) Table(builder, el, nr.ToString(CultureInfo.InvariantCulture), w, h);
            else Shape(builder, el, w, h);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void Table(RenderTreeBuilder builder, FloorElement_Api el, string table, int w, int h)
    {
        var legs = OrdersByDesk?.GetValueOrDefault(table);
        var tile = legs is { Count: > 0 } ? PosTableTile.For(legs) : null;
        var off = tile == null ? !MayStart(el) : AllOff || tile.order_can_open == false;
        builder.OpenElement(0, "button");
        builder.SetKey(el.el_id);
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pos-floor-table" + (off ? " pos-floor-table--off" : ""));
        builder.AddAttribute(3, "style",
            $"position:absolute; {PosFloorShared.Box(el, w, h)} background:{PosFloorShared.TableFill(tile!)}; " +
            $"color:{PosFloorShared.TableText(tile!)}; border:2px {PosFloorShared.TableBorderStyle(tile!)} {PosFloorShared.TableBorderColor(tile!)}; " +
            $"border-radius:6px; font-size:{PosFloorShared.Cqw(13, w)}; display:flex; flex-direction:column; " +
            "align-items:center; justify-content:center; overflow:hidden; padding:0; cursor:pointer;" +
            (off ? " filter:grayscale(.85); opacity:.8;" : ""));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TapTable(el, tile)));
        builder.OpenElement(5, "b");
        builder.AddContent(6, string.IsNullOrWhiteSpace(el.el_text) ? table : el.el_text);
        builder.CloseElement();
        if (tile != null)
        {
            if (ShowOrderNr && tile.order_nr is { } nr) Line(builder, 7, $"#{nr}", null);
            if (legs!.Count > 1) Line(builder, 8, $"{legs.Count} bills", null);
            if (ShowTotal) Line(builder, 9, (CurrencySymbol ?? "") + tile.order_total_due.ToString("N2", CultureInfo.CurrentCulture), null);
            if (ShowCustomerName && !string.IsNullOrWhiteSpace(tile.order_delivery_customer_name))
                Line(builder, 10, tile.order_delivery_customer_name, null);
            Line(builder, 11, PosFloorShared.OpenedAt(tile.order_created), PosFloorShared.TableSubText(tile));
            if (PosFloorShared.TableMarkers(tile) is { } markers) Line(builder, 12, markers, null);
        }
        builder.CloseElement();
    }

    private void Shape(RenderTreeBuilder builder, FloorElement_Api el, int w, int h)
    {
        var image = Images?.GetValueOrDefault(el.el_id);
        builder.OpenElement(0, "div");
        builder.SetKey(el.el_id);
        builder.AddAttribute(1, "class", "pos-floor-el");
        builder.AddAttribute(2, "style",
            $"position:absolute; {PosFloorShared.Box(el, w, h)} background-color:{MenuGridShared.CssColor(el.el_backcolor) ?? "transparent"}; " +
            (image != null ? $"background-image:url('{image}'); {PosFloorShared.SizeModeCss("Stretch")} " : "") +
            $"font-size:{PosFloorShared.Cqw(12, w)}; display:flex; align-items:center; justify-content:center; color:#fff; pointer-events:none;");
        builder.AddContent(3, el.el_text);
        builder.CloseElement();
    }

    private static void Line(RenderTreeBuilder builder, int sequence, string text, string? color)
    {
        // A region per line, so its inner sequence numbers stay literals.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        if (color != null) builder.AddAttribute(1, "style", $"color:{color};");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
