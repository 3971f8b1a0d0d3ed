namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The till's own pairing with its venue service, offered by the till's program where this app
/// can be a till (<see cref="ITillShell.CanPair"/>): the till page pairs it once with a code from
/// Back Office and signs it in at every start. The till's shell implements it; callers ask the
/// shell for it (<c>Till as ITillPairing</c>).
/// </summary>
public interface ITillPairing
{
    /// <summary>A pairing is kept on this device.</summary>
    bool IsPaired { get; }

    /// <summary>The till's name at its service (e.g. "POS #1"); null when unpaired.</summary>
    string? Title { get; }

    /// <summary>The venue services that answer on this network, the saved one first.</summary>
    Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default);

    /// <summary>
    /// Redeems a pairing code at <paramref name="serviceBase"/>. Null when it was kept; else why not.
    /// A code made for a tablet pairs this device as a tablet, and the app starts again as one.
    /// </summary>
    Task<string?> PairAsync(string serviceBase, string code);

    /// <summary>Signs the till in at its service as its terminal; null on success, else why not.</summary>
    Task<string?> StartAsync();
}
