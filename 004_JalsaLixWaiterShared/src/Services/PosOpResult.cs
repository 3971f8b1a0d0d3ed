using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The outcome of one serve round-trip: the outcome category, the
/// POS's envelope and HTTP status if any, an error text, the notice
/// to show, and the operation's id.
/// </summary>
public sealed record PosOpResult(
    PosOpOutcome Outcome,
    OrderOpsResponse_Api? Envelope,
    string? Error,
    int? HttpStatus,
    PosOpNotice.Notice? Notice,
    Guid OpId)
{
    /// <summary>
    /// The POS's own verdict landed: the operation ran, or the
    /// service replayed its earlier confirmed answer.
    /// </summary>
    public bool Landed =>
        Outcome is PosOpOutcome.Done or PosOpOutcome.Replayed;

    /// <summary>
    /// THIS result is itself an answer from the POS: a landed verdict,
    /// or Refused (an HTTP answer whose body failed to parse).
    /// </summary>
    public bool Answered =>
        Outcome is PosOpOutcome.Done or PosOpOutcome.Replayed
            or PosOpOutcome.Refused;

    /// <summary>
    /// How old the answer was when this result was made; a value of
    /// TimeSpan.Zero never counts as a stale replay.
    /// </summary>
    public TimeSpan EntryAge { get; init; }

    /// <summary>
    /// A replay older than PosOpRunner.StaleBoardReplay; younger
    /// replays are quiet.
    /// </summary>
    public bool StaleReplay =>
        Outcome == PosOpOutcome.Replayed &&
            EntryAge > PosOpRunner.StaleBoardReplay;
}
