using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Settlement rules shared by every head that pays: what a payment closes by, whether one
/// may carry a tip, and when cashback is allowed. Kept here so MAUI and Blazor Server cannot drift.
/// </summary>
public static class PosSettleRules
{
    /// <summary>
    /// The payments that actually settle the order: those neither voided nor parked.
    /// </summary>
    public static List<OrderPayment_Api> Live(OrderSnapshot_Api o)
        => o.order_payments?.Where(p => !p.is_voided && !p.is_parked).ToList() ?? new();

    /// <summary>
    /// Whether the register side settles this order: the live bases cover the goods plus
    /// rounding exactly, and the live tips reach the gratuity.
    /// </summary>
    public static bool DesktopSettled(OrderSnapshot_Api o)
    {
        var live = Live(o);
        // Exact decimal equality: paying more or less on the base means the order does not settle.
        if (live.Sum(p => p.base_brutto) != o.order_goods_brutto + o.order_round_brutto) return false;
        // Tips may exceed the gratuity but not fall short of it.
        return live.Sum(p => p.tip_brutto) >= o.order_gratuity_brutto;
    }

    /// <summary>The restaurant settle question itself — the one copy every head pays through:
    /// a service charge, the employee's tip and the change due. Business wording stays in one
    /// place; heads never construct or reinterpret it.</summary>
    public static string ConfirmText(OrderSnapshot_Api o)
    {
        var live = Live(o);
        var tip = live.Sum(p => p.tip_brutto);
        var change = live.Sum(p => p.cashback_brutto);
        var lines = new List<string>();
        // A null charge text falls back to the generic label.
        if (o.order_charge_brutto != 0) lines.Add($"{o.order_charge_text ?? "Service Charge"}: {o.order_charge_brutto:N2}\n");
        // The service charge is counted inside the tips. For example, tips of 12.00 against a
        // charge of 10.00 show 2.00 for the employee. A zero difference omits the line, and a
        // negative one is shown.
        if (tip - o.order_charge_brutto != 0) lines.Add($"TIP FOR EMPLOYEE: {tip - o.order_charge_brutto:N2}\n");
        // Change due is always shown, even at 0.00.
        lines.Add($"CHANGE DUE:\n{change:N2}\n");
        lines.Add($"Finalize settlement of order #{o.order_nr}?");
        return string.Join("\n", lines);
    }

    /// <summary>Tips are allowed only on receipt types 0 and 1.</summary>
    public static bool TipAllowed(OrderSnapshot_Api o) => o.order_receipt_type is 0 or 1;

    /// <summary>Cashback/excess gate for a single tender on this snapshot.
    /// Null tender means we are checking the SPLIT'S gate (gate by the parent payment about to be split),
    /// so we do not yet know the destination tender's capability.</summary>
    public static bool TenderAllowsCashback(OrderSnapshot_Api o, Payment_Api? tender)
    {
        // A split's destination tender is not known yet, so the gate stays open.
        if (tender is null) return true;
        if (!TipAllowed(o) || !tender.payment_allow_cashback) return false;
        // Only tender types 0 and 1 qualify, and never with excess mode 2.
        return tender.payment_type is 0 or 1 && tender.payment_excess_mode != 2;
    }

    /// <summary>Cashback on one ROW — flag per row, allowed when the row carries none.</summary>
    public static bool CashbackAllowed(OrderPayment_Api p) =>
        p.allow_cashback ?? true;

    /// <summary>Whether this ROW's BASE may differ from its pending: a tip is allowed on the
    /// order, or the row allows cashback.</summary>
    public static bool BaseAllowed(OrderSnapshot_Api o, OrderPayment_Api p) =>
        TipAllowed(o) || CashbackAllowed(p);
}
