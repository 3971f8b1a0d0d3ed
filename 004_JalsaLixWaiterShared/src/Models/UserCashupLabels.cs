namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// Words for a pay-out-in-store (cash_source 1) bag — orders paid at the cash register rather
/// than through the web shop. The till hands the cash TO the employee and receives it back FROM
/// them, so the every-day words ("Float", "Drop") would read backwards.
///
/// "is 1" is the rule that only this one differs, so it is checked in one place.
/// </summary>
public static class UserCashupLabels
{
    /// <summary>Web and mobile orders settled online — the ordinary bag.</summary>
    public const int WebPayments = 0;

    /// <summary>Orders paid at the cash register — employee tabs.</summary>
    public const int OwnOrders = 1;

    /// <summary>True when the api marked this a pay-out-in-store bag. Null is the ordinary one.</summary>
    public static bool IsOwnOrders(int? cashSource) => cashSource == OwnOrders;

    /// <summary>Cash paid to the waiter: "Float" in an ordinary bag.</summary>
    public static string Float(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Paid to employee" : "Float";

    /// <summary>Cash taken from the waiter: "Drop" in an ordinary bag.</summary>
    public static string Drop(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Received from employee" : "Drop";

    /// <summary>"Float" as a column heading.</summary>
    public static string FloatTotal(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Paid to employee" : "Float received";

    /// <summary>"Drop" as a column heading.</summary>
    public static string DropTotal(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Received from employee" : "Drops handed in";

    /// <summary>Short form of <see cref="Float"/> for a narrow column.</summary>
    public static string FloatShort(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Paid" : "Float";

    /// <summary>Short form of <see cref="Drop"/>, as <see cref="FloatShort"/>.</summary>
    public static string DropShort(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Received" : "Drops";

    /// <summary>Label for the cash movements row.</summary>
    public static string Movements(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Cash received / paid" : "Float and drops";

    /// <summary>The action that pays cash to the waiter.</summary>
    public static string FloatAction(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Pay the employee" : "Issue a float";

    /// <summary>The action that takes cash from the waiter.</summary>
    public static string DropAction(int? cashSource) =>
        IsOwnOrders(cashSource) ? "Receive from the employee" : "Record a drop";

    /// <summary>What is shown while there are no staff cash-ups yet.</summary>
    public static string HowItOpens(int? cashSource) =>
        IsOwnOrders(cashSource) ? "No staff cash-ups on this End Of Day yet — open one with OPEN FOR… once the waiter has counted."
                                : "No staff cash-ups yet — a bag opens with the person's first web payment.";
}
