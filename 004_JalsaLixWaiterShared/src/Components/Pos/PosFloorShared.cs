using System.Collections.Generic;
using System.Globalization;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>Floor-plan drawing rules: tile colour from the live order, markers, positions and RenderOptions → CSS.</summary>
public static class PosFloorShared
{
    /// <summary>
    /// Tile colours are CSS hex strings; a free table (no order) always uses Empty for fill and
    /// border.
    /// </summary>
    public const string Empty = "#008000";
    public const string Pending = "#0000ff";
    public const string Busy = "#ff0000";

    /// <summary>Tile colour: the order state's back colour (busy → red, otherwise blue), split half and half
    /// with the warn colour when that is set and differs; free → green.</summary>
    public static string TableFill(PendingOrder_Api order)
    {
        if (order == null) return Empty;
        // An explicit order-state colour wins over the busy flag; CssColor returning null falls
        // back to red for busy, blue otherwise.
        var state = MenuGridShared.CssColor(order.order_orderstate_backcolor)
            ?? (order.order_is_busy ? Busy : Pending);
        var warn = MenuGridShared.CssColor(order.order_warn_backcolor);
        // Equal warn and state colours give a plain fill, so a gradient only appears when the two
        // halves would differ.
        return warn == null || warn == state ? state : $"linear-gradient(to bottom, {state} 0 50%, {warn} 50% 100%)";
    }

    /// <summary>Tile border: the price level's back colour, else blue; free → green.</summary>
    public static string TableBorderColor(PendingOrder_Api order)
    {
        if (order == null) return Empty;
        return MenuGridShared.CssColor(order.order_pricelevel_backcolor) ?? Pending;
    }

    /// <summary>Tile border style: dashed while the order is split.</summary>
    public static string TableBorderStyle(PendingOrder_Api order)
    {
        return order != null && order.order_is_splitted ? "dashed" : "solid";
    }

    /// <summary>Tile text: contrast colour of the order state's back colour unless that is "inherit"; otherwise white.</summary>
    public static string TableText(PendingOrder_Api order)
    {
        // ContrastText returning "inherit" falls through to white, as does an order with no state
        // colour.
        if (order != null && order.order_orderstate_backcolor is int state && MenuGridShared.ContrastText(state) is var c && c != "inherit")
            return c;
        return "#fff";
    }

    /// <summary>Subline colour by order status.</summary>
    public static string TableSubText(PendingOrder_Api order)
    {
        if (order == null) return "#fff";
        // Checks run in priority order, so a new order shows pale green even when it is also paid
        // or printed.
        if (order.order_is_new) return "#98fb98";          // Color.PaleGreen — new
        if (order.order_paid_state == 2) return "#00ffff";  // Color.Aqua — fully paid
        if (order.order_is_printed) return "#ffd700";       // Color.Gold — kitchen printed
        if (order.order_is_kitchen_hold) return "#ffc0cb";  // Color.Pink — holding
        return "#fff";
    }

    /// <summary>Tile markers, space-joined: refund, not acknowledged, hold, printed, paid, split, balance, driver.
    /// Null when there's nothing to show.</summary>
    public static string TableMarkers(PendingOrder_Api order)
    {
        // Returns null rather than an empty string when nothing applies, so callers can skip the
        // marker line.
        if (order == null) return null;
        var m = new List<string>();
        if (order.order_is_refund) m.Add("REF");
        if (order.order_is_not_ack) m.Add("!ACK");
        if (order.order_is_kitchen_hold) m.Add("HOLD");
        if (order.order_is_printed) m.Add("PRN");
        // Paid state 2 and 1 are exclusive; any other value adds no payment marker.
        if (order.order_paid_state == 2) m.Add("FP");          // fully paid
        else if (order.order_paid_state == 1) m.Add("PP");     // part paid
        if (order.order_is_splitted) m.Add("SPL");
        if (order.order_is_balance) m.Add("BAL");
        // A blank or whitespace driver name adds no marker.
        if (!string.IsNullOrWhiteSpace(order.order_driver_name)) m.Add("DRV:" + order.order_driver_name);
        return m.Count > 0 ? string.Join(" ", m) : null;
    }

    /// <summary>Opened-at line: unix UTC → venue time, "HH:mm" for today, "d MMM HH:mm" otherwise.</summary>
    public static string OpenedAt(ulong unixUtc)
    {
        var t = JalsaLix.Waiter.Shared.Services.VenueTime.FromUnix(unixUtc);
        // An unconvertible timestamp yields an empty line rather than an error.
        if (t == null) return "";
        // Comparing against the venue's today, not UTC, so orders after local midnight show the
        // short form.
        return t.Value.Date == JalsaLix.Waiter.Shared.Services.VenueTime.Today ? t.Value.ToString("HH:mm") : t.Value.ToString("d MMM HH:mm");
    }

    /// <summary>The scene background's size mode as inline CSS for the canvas background-image
    /// (Stretch/Zoom/CenterImage/Normal).</summary>
    public static string SizeModeCss(string sizeMode) => sizeMode switch
    {
        "Zoom" => "background-size:contain; background-position:center;",
        "CenterImage" => "background-size:auto; background-position:center;",
        "Normal" => "background-size:auto; background-position:left top;",
        _ => "background-size:100% 100%;", // Stretch
    };

    /// <summary>Percentage of the canvas axis (value/total × 100), culture-stable.</summary>
    public static string Pct(int value, int total) => total > 0 ? (value * 100.0 / total).ToString("0.####", CultureInfo.InvariantCulture) + "%" : "0";

    /// <summary>Container width units, culture-stable.</summary>
    public static string Cqw(double designPx, int totalWidth) => totalWidth > 0 ? (designPx * 100.0 / totalWidth).ToString("0.####", CultureInfo.InvariantCulture) + "cqw" : "0";

    /// <summary>Absolute box for an element on the canvas, as percentages of the design canvas's dimensions.</summary>
    public static string Box(FloorElement_Api el, int w, int h) =>
        $"left:{Pct(el.el_x, w)}; top:{Pct(el.el_y, h)}; width:{Pct(el.el_w, w)}; height:{Pct(el.el_h, h)};";

    /// <summary>Text align helpers: alignment token of the form *Left/*Center/*Right paired with Top/Middle/Bottom.</summary>
    public static (string justify, string align) TextAlign(string contentAlignment)
    {
        // A null alignment centres on both axes; unknown tokens also centre because neither prefix
        // nor suffix matches.
        var a = contentAlignment ?? "MiddleCenter";
        var justify = a.EndsWith("Left") ? "flex-start" : a.EndsWith("Right") ? "flex-end" : "center";
        var align = a.StartsWith("Top") ? "flex-start" : a.StartsWith("Bottom") ? "flex-end" : "center";
        return (justify, align);
    }
}
