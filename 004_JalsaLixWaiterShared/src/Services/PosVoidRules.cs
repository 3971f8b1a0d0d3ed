using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Client-side helpers for voiding order lines: which lines a selection covers, and which
/// questions (quantity, confirmation, reason) the void dialog asks. The POS re-checks every void.
/// </summary>
public static class PosVoidRules
{
    /// <summary>The selected lines that may be voided - not already voided and not a modifier.</summary>
    public static List<PendingOrderItem_Api> Lines(OrderSnapshot_Api? order, ICollection<Guid> selected) =>
        (order?.order_items ?? new()).Where(i => selected.Contains(i.item_id) && !i.item_is_voided && !i.item_is_modifier).ToList();

    /// <summary>A quantity is asked when exactly one line with more than one unit is voided.</summary>
    public static bool AsksQty(IReadOnlyList<PendingOrderItem_Api> lines) => lines.Count == 1 && lines[0].item_qty > 1;

    /// <summary>The confirmation text listing the lines, or null when no confirmation is asked.</summary>
    public static string? ConfirmText(OrderSnapshot_Api? order, IReadOnlyList<PendingOrderItem_Api> lines)
    {
        // A single multi-unit line asks for a quantity instead of a confirmation. The check is
        // skipped only when the order explicitly sets false, so a null order still confirms.
        if (lines.Count == 0 || AsksQty(lines) || order?.order_confirm_items_void == false) return null;
        // Lines are grouped by name with their quantities summed. For example, two lines of 1
        // "Cola" appear as "2x Cola", and a total of exactly 1 shows the name alone.
        var names = string.Join("\n", lines.GroupBy(i => i.item_name)
            .Select(g => g.Sum(i => i.item_qty) is var q && q != 1 ? $"{q}x {g.Key}" : g.Key));
        // The count is the number of lines, not units, so two Cola lines give "Void 2 selected
        // items?".
        return $"Void {lines.Count} selected item{(lines.Count == 1 ? "" : "s")}?\n\n{names}";
    }

    /// <summary>Is any of the lines already sent or printed?</summary>
    public static bool SentOrPrinted(IReadOnlyList<PendingOrderItem_Api> lines) =>
        lines.Any(i => i.item_is_sent || i.item_is_printed);

    /// <summary>
    /// A reason is asked for a sent or printed line, or for any line when the order says
    /// <c>order_void_reason_always</c>.
    /// </summary>
    public static bool AsksReason(OrderSnapshot_Api? order, IReadOnlyList<PendingOrderItem_Api> lines) =>
        SentOrPrinted(lines) || order?.order_void_reason_always == true;
}
