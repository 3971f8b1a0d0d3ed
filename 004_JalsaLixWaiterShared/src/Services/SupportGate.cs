namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether Get help can be used here, and the support settings when it can. Config is null for
/// every kind but <see cref="SupportGateKind.Ready"/>, so a page asks <see cref="Ready"/> first.
/// </summary>
public sealed record SupportGate(SupportGateKind Kind, SupportConfig? Config)
{
    /// <summary>Support answered with its settings; nothing stands in the way.</summary>
    public bool Ready => Kind == SupportGateKind.Ready && Config is not null;
}
