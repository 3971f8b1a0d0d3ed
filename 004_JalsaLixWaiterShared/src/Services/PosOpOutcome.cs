namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What happened to an order op the panel pushed. <see cref="Failed"/> is a
/// connection problem and a retry is worth trying, while <see cref="Refused"/>
/// means the POS was reached and said no — sending it again changes nothing.
/// </summary>
public enum PosOpOutcome
{
    /// <summary>Applied on the POS.</summary>
    Done,
    /// <summary>Recognised as already applied.</summary>
    Replayed,
    /// <summary>The POS ran the op and said no.</summary>
    Refused,
    /// <summary>Nothing was sent this time.</summary>
    NotSent,
    /// <summary>Nothing needed doing: the order already was as the op would leave it.</summary>
    NoOp,
    /// <summary>The order had moved elsewhere.</summary>
    Moved,
    /// <summary>The POS could not be reached.</summary>
    Unreachable,
    /// <summary>The POS was busy with a dialog.</summary>
    Blocked,
    /// <summary>No connection or odd reply: a retry is worth trying.</summary>
    Failed,

    /// <summary>The panel abandoned the wait but the POS may already have applied the op.</summary>
    Cancelled,
}
