using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The till shell of a copy that is not the till: the web app (no till host at all) or a tablet on
/// a till PC, whose window and log are still the till program's (<paramref name="host"/>).
/// </summary>
public sealed class NullTillShell(Func<TillHost>? host = null) : ITillShell, ITillPairing
{
    public bool IsTill => false;

    /// <summary>A tablet on the till's PC keeps the till's look; the web app its own.</summary>
    public bool Familiar => host is not null;

    public bool IsKitchenScreen => false;

    /// <summary>A tablet on the till's PC has the program's window; the web app has none.</summary>
    public bool HasWindow => host is not null;

    public bool CanPair => false;

    public bool ViaInternet => false;

    public string? ServiceBase => null;

    public double? CssPxPerMm => null;

    /// <summary>Only the till asks to close; nothing here raises these.</summary>
    public event Action<TillExitKind>? ExitRequested { add { } remove { } }

    public event Action<string, bool>? DeviceActivity { add { } remove { } }

    public void Log(string line)
    {
        if (host is not null)
        {
            TillHost.Log(line);
        }
    }

    public Task ToggleFullScreenAsync() => host is null
        ? Task.CompletedTask
        : Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(TillWindow.ToggleFullScreen);

    public Task ExitAsync(TillExitKind kind) => host is null ? Task.CompletedTask : host().ExitAsync(kind);

    public bool IsPaired => false;

    public string? Title => null;

    public Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default)
        => Task.FromResult<IReadOnlyList<FoundService>>(Array.Empty<FoundService>());

    public Task<string?> PairAsync(string serviceBase, string code)
        => Task.FromResult<string?>("This app cannot be paired as a till.");

    public Task<string?> StartAsync() => Task.FromResult<string?>("This app is not a till.");
}
