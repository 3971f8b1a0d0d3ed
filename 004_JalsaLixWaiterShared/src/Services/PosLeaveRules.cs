using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Pure decision logic for the POS leave paths: whether an order still has kitchen work
/// and whether a failed send attempt must fall through to the forced choice.
/// </summary>
public static class PosLeaveRules
{
    /// <summary>True when an order has unsent kitchen work: any non-voided item still
    /// not sent per the server's per-item flag (item_is_sent). Voided items don't count.</summary>
    public static bool NeedsKitchenSend(OrderSnapshot_Api? order)
        => order?.order_items?.Any(i => !i.item_is_voided && !i.item_is_sent) == true;

    /// <summary>Whether a "send to kitchen?" confirm attempt that did NOT land the kitchen
    /// send must fall through to the forced "kitchen not notified" choice. No-op and replayed
    /// outcomes, a RECEIPT_NOT_PENDING code or a non-pending order never do; a moved outcome
    /// does only while a non-voided item is still unsent (or the items are unknown).</summary>
    public static bool KitchenStillOwed(PosOpOutcome outcome, string? code, OrderSnapshot_Api? after)
    {
        // No-op and replayed outcomes never force the choice, whatever the code or order state.
        if (outcome is PosOpOutcome.NoOp or PosOpOutcome.Replayed) return false;
        // Only status 0 or a missing status (including a null snapshot) counts as still pending;
        // any other status returns false.
        if (code == "RECEIPT_NOT_PENDING" || after?.order_status is not (OrderStatus_Api.Open or null)) return false;
        // Non-moved outcomes always fall through. Moved falls through unless the items are known
        // and all sent or voided, so a null order or item list counts as owed.
        return outcome is not PosOpOutcome.Moved || after?.order_items?.Any(i => !i.item_is_voided && !i.item_is_sent) != false;
    }
}
