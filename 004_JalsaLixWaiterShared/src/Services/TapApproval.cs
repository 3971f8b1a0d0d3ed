namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A manager's approval got at tap time (<see cref="PosTapGate"/>), carried to the confirm send:
/// a PIN the POS already accepted, or a request to ask for remote approval there.
/// </summary>
public sealed record TapApproval(string? Pin, bool Remote);
