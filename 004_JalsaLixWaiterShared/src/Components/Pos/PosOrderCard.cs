using System.Globalization;
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// One open order on the restaurant board: table or tab, who has it and for how long, guests,
/// the amount due, the customer and the order's markers, in the floor plan's colours (order state,
/// price level, warn colour). An order that is <see cref="Off"/> is drawn greyed but still taps,
/// so it can be previewed.
/// </summary>
public class PosOrderCard : ComponentBase
{
    [Parameter, EditorRequired] public PendingOrder_Api Order { get; set; } = null!;
    [Parameter] public EventCallback<PendingOrder_Api> OnClick { get; set; }
    /// <summary>The till look (the board's big tiles) rather than the plain card.</summary>
    [Parameter] public bool Familiar { get; set; }
    [Parameter] public bool Off { get; set; }
    [Parameter] public bool ShowOrderNr { get; set; }
    [Parameter] public string? CurrencySymbol { get; set; }
    /// <summary>Replaces the table/tab title, e.g. for a split table shown as one card.</summary>
    [Parameter] public string? TitleOverride { get; set; }
    /// <summary>How many bills a split table holds; 0 or 1 shows no badge.</summary>
    [Parameter] public int SplitLegs { get; set; }
    /// <summary>Replaces the order's amount due, e.g. with the split legs' sum.</summary>
    [Parameter] public decimal? TotalOverride { get; set; }

    /// <summary>"T12" for a table (without its ":leg"), the tab's name, or "Tab #nr".</summary>
    public static string Title(PendingOrder_Api o) =>
        !string.IsNullOrWhiteSpace(o.order_desk) ? "T" + PosTableTile.TableOf(o.order_desk)
        : !string.IsNullOrWhiteSpace(o.order_descr) ? o.order_descr
        : $"Tab #{o.order_nr}";

    /// <summary>Whole minutes since the order was opened; never negative.</summary>
    public static int MinutesOpen(PendingOrder_Api o) =>
        (int)Math.Max(0, (DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeSeconds((long)o.order_created)).TotalMinutes);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var o = Order;
        var total = TotalOverride ?? o.order_total_due;
        var customer = o.order_delivery_customer_name;
        var markers = PosFloorShared.TableMarkers(o);

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pos-order-card" + (Familiar ? " tt-tile" : "") + (Off ? " pos-order-card--off" : ""));
        builder.AddAttribute(3, "style",
            $"background:{PosFloorShared.TableFill(o)}; color:{PosFloorShared.TableText(o)}; " +
            $"border:3px {PosFloorShared.TableBorderStyle(o)} {PosFloorShared.TableBorderColor(o)}; border-radius:6px; " +
            "width:var(--tb-w, 160px); min-height:var(--tb-h, 100px); padding:6px; text-align:left; cursor:pointer; " +
            "display:flex; flex-direction:column; gap:2px;" + (Off ? " filter:grayscale(.85); opacity:.8;" : ""));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync(o)));

        builder.OpenElement(5, "b");
        builder.AddContent(6, (ShowOrderNr && o.order_nr is { } nr ? $"#{nr} " : "") + (TitleOverride ?? Title(o)));
        builder.CloseElement();
        if (SplitLegs > 1)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "pos-order-card-legs");
            builder.AddAttribute(9, "style", "font-size:.75em;");
            builder.AddContent(10, $"{SplitLegs} bills");
            builder.CloseElement();
        }

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "style", $"font-size:.8em; color:{PosFloorShared.TableSubText(o)};");
        builder.AddContent(13, $"{o.order_user_name} · {MinutesOpen(o)} min" + (o.order_guests > 0 ? $" · {o.order_guests} guests" : ""));
        builder.CloseElement();

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "style", "font-weight:600;");
        builder.AddContent(16, (CurrencySymbol ?? "") + total.ToString("N2", CultureInfo.CurrentCulture));
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(customer))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "style", "font-size:.8em;");
            builder.AddContent(19, customer);
            builder.CloseElement();
        }
        if (markers != null)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "style", "font-size:.7em; opacity:.9;");
            builder.AddContent(22, markers);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
