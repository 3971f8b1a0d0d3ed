/*
 * Draws an order snapshot as a monospaced ticket by building the render tree by hand. The ticket
 * has a bold heading with the order number and place, then a line with staff, price level, guests
 * and customer, then one row per item styled by its state. After a rule come the non-zero
 * adjustments, the total, the payments that are not voided and the amount still owed. Every
 * two-column line goes through Row, which wraps itself in a region so its own sequence numbers
 * stay fixed however many lines are drawn. Item lines only take taps, and only show as picked,
 * when an OnLineClick handler is bound.
 */
using System.Globalization;
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// An order drawn as its ticket: who and where, the item lines (modifiers under their item,
/// voided lines struck through, lines not yet sent to the kitchen marked), the totals and the
/// payments taken. <see cref="ReadOnly"/> draws it as a view that is not worked on.
/// </summary>
public class PosReceiptPanel : ComponentBase
{
    [Parameter, EditorRequired] public OrderSnapshot_Api Order { get; set; } = null!;
    [Parameter] public bool ReadOnly { get; set; }
    /// <summary>The lines drawn as picked; a tap on a line goes to <see cref="OnLineClick"/>.</summary>
    [Parameter] public ICollection<Guid>? Selected { get; set; }
    [Parameter] public EventCallback<PendingOrderItem_Api> OnLineClick { get; set; }

    /// <summary>
    /// Puts the order's currency symbol, or nothing when there is none, before the amount formatted
    /// with two decimals in the current culture. For example, "R" and 1234.5 give "R1,234.50" under
    /// an English culture.
    /// </summary>
    private string Money(decimal v) => (Order.order_currency_symbol ?? "") + v.ToString("N2", CultureInfo.CurrentCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var o = Order;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-receipt" + (ReadOnly ? " pos-receipt--readonly" : ""));
        builder.AddAttribute(2, "style", "font-family:monospace; display:flex; flex-direction:column; gap:2px;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "font-weight:700;");
        // The desk wins over the description, and "Tab" is used only when both are blank.
        var where = !string.IsNullOrWhiteSpace(o.order_desk) ? "Table " + o.order_desk
            : !string.IsNullOrWhiteSpace(o.order_descr) ? o.order_descr : "Tab";
        builder.AddContent(5, $"#{o.order_number} · {where}");
        builder.CloseElement();
        // Null and blank parts are dropped before joining, so no separator is doubled. Guests
        // appear only when there are more than zero, for example "3 guests". The null right side
        // leaves the amount column empty.
        Row(builder, 6, string.Join(" · ", new[] { o.order_user_name, o.order_pricelevel_name,
            o.order_guests > 0 ? $"{o.order_guests} guests" : null, o.order_customer_name }
            .Where(s => !string.IsNullOrWhiteSpace(s))), null, "font-size:.85em; opacity:.8;");

        // A null item list draws no lines instead of failing.
        foreach (var i in o.order_items ?? [])
        {
            // Each item gets its own region, so the sequence numbers 0–3 inside it restart for
            // every line and the diff can match repeated items.
            builder.OpenRegion(7);
            // The three parts are joined, so several can apply at once. A voided line is struck
            // through and faded. A modifier or child line is indented and smaller. A line that is
            // neither sent nor voided is italic.
            var style = (i.item_is_voided ? "text-decoration:line-through; opacity:.6;" : "")
                + (i.item_is_modifier || i.item_parent_id != null ? " padding-left:1.5em; font-size:.9em;" : "")
                + (!i.item_is_sent && !i.item_is_voided ? " font-style:italic;" : "");
            // Modifiers show no quantity prefix. Other lines read like "2 x Burger".
            var qty = i.item_is_modifier ? "" : $"{i.item_qty} x ";
            var line = i;
            builder.OpenElement(0, "div");
            // Without a bound handler neither the class nor onclick is added, so lines cannot be
            // tapped and Selected has no effect.
            if (OnLineClick.HasDelegate)
            {
                // A null Selected counts as nothing picked, because the comparison with true fails
                // on null.
                builder.AddAttribute(1, "class", "pos-receipt-line" + (Selected?.Contains(i.item_id) == true ? " pos-receipt-line--on" : ""));
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLineClick.InvokeAsync(line)));
            }
            Row(builder, 3, qty + i.item_name + (i.item_is_kitchen_hold ? " (hold)" : ""),
                i.item_total != 0 ? Money(i.item_total) : null, style);
            builder.CloseElement();
            builder.CloseRegion();
        }

        builder.OpenElement(8, "hr");
        builder.CloseElement();
        // The discount always shows as negative, whatever sign it is stored with: 5 and -5 both
        // become -5.00.
        if (o.order_discount_brutto != 0) Row(builder, 9, "Discount", Money(-Math.Abs(o.order_discount_brutto)), null);
        if (o.order_charge_brutto != 0) Row(builder, 10, o.order_charge_text ?? "Service charge", Money(o.order_charge_brutto), null);
        if (o.order_tip_brutto != 0) Row(builder, 11, o.order_tip_text ?? "Tip", Money(o.order_tip_brutto), null);
        if (o.order_round_brutto != 0) Row(builder, 12, "Rounding", Money(o.order_round_brutto), null);
        // TOTAL is always drawn, even when it is zero.
        Row(builder, 13, "TOTAL", Money(o.order_total_due), "font-weight:700;");
        // Voided payments are left out. Each payment gets its own region, so Row can use sequence
        // 0 for every one.
        foreach (var p in (o.order_payments ?? []).Where(p => !p.is_voided))
        {
            builder.OpenRegion(14);
            Row(builder, 0, p.payment_name, Money(p.total_brutto), null);
            builder.CloseRegion();
        }
        // "Still due" appears only once some payment has been taken.
        if (o.order_paid_brutto != 0) Row(builder, 15, "Still due", Money(o.order_rest_brutto), "font-weight:600;");
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one flex line with a left span and a right span. The caller's style is added after the
    /// base style. A null right side leaves its span empty.
    /// </summary>
    private static void Row(RenderTreeBuilder builder, int sequence, string left, string? right, string? style)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex; justify-content:space-between; gap:12px;" + (style ?? ""));
        builder.OpenElement(2, "span");
        builder.AddContent(3, left);
        builder.CloseElement();
        builder.OpenElement(4, "span");
        builder.AddContent(5, right);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
