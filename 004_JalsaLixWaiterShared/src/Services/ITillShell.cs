namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What the till's own program (the Windows till host) offers the shared UI: whether this copy is
/// the till, how its window looks, and the requests it raises. Apps without a till implement it
/// with "not a till" answers; <see cref="ITabletShell"/> is the tablet counterpart.
/// </summary>
public interface ITillShell
{
    /// <summary>True when this copy runs as the venue's till.</summary>
    bool IsTill { get; }
    /// <summary>True when the till draws the familiar till look (its PIN pad, strip and sizes).</summary>
    bool Familiar { get; }
    /// <summary>True when this copy is a kitchen display screen.</summary>
    bool IsKitchenScreen { get; }
    /// <summary>True when the till owns a window of its own (it prints on its own printers).</summary>
    bool HasWindow { get; }
    /// <summary>True when this app can be paired as a till.</summary>
    bool CanPair { get; }
    /// <summary>True when the till reaches its service over the internet right now.</summary>
    bool ViaInternet { get; }
    /// <summary>The address of the service the till is paired with; null when unpaired.</summary>
    string? ServiceBase { get; }
    /// <summary>CSS pixels per millimetre of this screen, so the till can size things in real
    /// millimetres; null when unknown.</summary>
    double? CssPxPerMm { get; }

    /// <summary>Writes a line to the till's own log.</summary>
    void Log(string line);

    /// <summary>Plays the kitchen screen's chime for one new ticket, PC-side (the web view plays no
    /// sound without a user gesture); a copy without the till's program plays nothing.</summary>
    void NewTicketChime() { }

    /// <summary>Switches the till window between full screen and a window.</summary>
    Task ToggleFullScreenAsync();

    /// <summary>Closes or minimises the till once the exit was allowed (see TillExitFlow).</summary>
    Task ExitAsync(TillExitKind kind);

    /// <summary>Raised when someone asks to close or minimise the till (window button, keys).</summary>
    event Action<TillExitKind>? ExitRequested;

    /// <summary>Raised for what the till's devices report: the message and whether it went well.</summary>
    event Action<string, bool>? DeviceActivity;
}
