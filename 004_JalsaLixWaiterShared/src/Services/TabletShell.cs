using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What a platform offers for pairing this device as a tablet with a service: discovery, pairing,
/// adoption of a confirmed pairing, and forgetting it again.
/// </summary>
public interface ITabletShell
{
    /// <summary>False where this app cannot pair as a tablet.</summary>
    bool CanPair { get; }
    /// <summary>Paired with a service — online or off. Implies <see cref="CanPair"/>.</summary>
    bool IsPaired { get; }
    /// <summary>The POS name the manager gave for the paired device, or null when unpaired.</summary>
    string? Title { get; }
    /// <summary>The device number this client paired with; null when unpaired.</summary>
    int? Nr { get; }
    /// <summary>The address of the paired service; null when unpaired.</summary>
    string? ServiceBase { get; }
    /// <summary>Whether the paired service is reached over the internet.</summary>
    bool ViaInternet { get; }
    /// <summary>Whether the service refused this device's identity.</summary>
    bool Refused { get; }
    /// <summary>Why the service refused this device, or null.</summary>
    string? RefusedReason { get; }
    /// <summary>A note on the service's version, or null.</summary>
    string? VersionNote { get; }
    /// <summary>Raised when the service refuses this device's identity.</summary>
    event Action? IdentityRefused;
    /// <summary>Loads the saved pairing; true when one was found.</summary>
    Task<bool> LoadAsync();
    /// <summary>Resolves the services worth asking.</summary>
    Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default);
    /// <summary>Pairs with a service at <paramref name="serviceBase"/>, redeeming the one-time code. Null on success, else the reason.</summary>
    Task<string?> PairAsync(string serviceBase, string code);
    /// <summary>Hands over a confirmed account-page pairing.</summary>
    Task<string?> AdoptPairingAsync(TabletAdoption adoption);
    /// <summary>Connects to the paired service; null on success, else the reason.</summary>
    Task<string?> StartAsync(bool manual = false);
    /// <summary>Unpairs with the manager's PIN; null on success, else the reason.</summary>
    Task<string?> ForgetAsync(string managerPin);
    /// <summary>True where this app can pair over the internet only.</summary>
    bool InternetOnly => false;
    /// <summary>Pairs over the relay at <paramref name="route"/>, redeeming <paramref name="code"/>. Null on success, else the reason.</summary>
    Task<string?> PairOverInternetAsync(PairingRoute route, string code) => Task.FromResult<string?>("This app cannot be paired over the internet.");
    /// <summary>Forgets the pairing on this device only.</summary>
    Task ForgetLocallyAsync() => Task.CompletedTask;
}

/// <summary>A platform with no pairing/config/discovery to offer.</summary>
public sealed class NullTabletShell : ITabletShell
{
    /// <summary>
    /// Every pairing query answers "unpaired": false, or null where the member is nullable.
    /// </summary>
    public bool CanPair => false;
    public bool IsPaired => false;
    public string? Title => null;
    public int? Nr => null;
    public string? ServiceBase => null;
    public bool ViaInternet => false;
    public bool Refused => false;
    public string? RefusedReason => null;
    public string? VersionNote => null;
    /// <summary>
    /// Empty accessors drop every handler, so the event never fires and subscribers are never held.
    /// </summary>
    public event Action? IdentityRefused { add { } remove { } }
    /// <summary>
    /// No saved pairing is ever found.
    /// </summary>
    public Task<bool> LoadAsync() => Task.FromResult(false);
    public Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<FoundService>>(Array.Empty<FoundService>());
    public Task<string?> PairAsync(string serviceBase, string code)
        => Task.FromResult<string?>("This app cannot be paired as a tablet.");
    public Task<string?> AdoptPairingAsync(TabletAdoption adoption)
        => Task.FromResult<string?>("This app cannot be paired as a tablet.");
    /// <summary>
    /// Starting fails too, so a caller cannot mistake this device for a connected tablet.
    /// </summary>
    public Task<string?> StartAsync(bool manual = false) => Task.FromResult<string?>("This app is not a paired tablet.");
    /// <summary>
    /// Forgetting returns null, the success value, for any PIN, because there is nothing to forget.
    /// </summary>
    public Task<string?> ForgetAsync(string managerPin) => Task.FromResult<string?>(null);
}
