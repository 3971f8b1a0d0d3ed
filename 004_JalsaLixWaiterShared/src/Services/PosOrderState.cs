namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A terminal's order status: none (1) is nothing open, open (2) is taken but not yet finalized, finalized (3) has been completed. Unknown until the first answer comes back.</summary>
public enum PosOrderState
{
    /// <summary>
    /// Unknown is 0, so a state never set reads as Unknown; the others keep the POS's own numbers 1
    /// to 3.
    /// </summary>
    Unknown,
    None = 1,
    Open = 2,
    Finalized = 3,
}
