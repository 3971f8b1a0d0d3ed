namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What the app can say about and do for "that was blocked by your device" —
/// a hint naming where to look, and a way to open that settings screen.
/// Platforms with no such screen leave it unbound.
/// </summary>
public interface ILocalNetworkHelp
{
    /// <summary>The hint with the exact place in it to look.</summary>
    string Hint { get; }

    /// <summary>The offer to open that place.</summary>
    string OpenText { get; }

    /// <summary>Opens it.</summary>
    void OpenSettings();
}
