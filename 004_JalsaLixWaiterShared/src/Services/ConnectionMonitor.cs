namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether the selected site's service answers. It asks the service's hello now and then, and on
/// demand; screens and the tablet's route switching follow <see cref="Changed"/>.
/// </summary>
public sealed class ConnectionMonitor : IDisposable
{
    /// <summary>How often the service is asked while the app runs.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(20);

    private readonly JalsaLixApi _api;
    private readonly Timer _timer;
    private Task? _check;

    public ConnectionMonitor(JalsaLixApi api)
    {
        _api = api;
        _timer = new Timer(_ => _ = CheckAsync(manual: false), null, Interval, Interval);
    }

    public ConnStatus Status { get; private set; } = ConnStatus.Unknown;

    /// <summary>Why the last check failed, for showing under the offline note; null when online.</summary>
    public string? Error { get; private set; }

    /// <summary>Status or Error changed; may be raised off the UI thread.</summary>
    public event Action? Changed;

    /// <summary>Asks the service now; shows Checking until the answer is in. A check already
    /// running is shared rather than doubled.</summary>
    public Task CheckNowAsync() => CheckAsync(manual: true);

    private Task CheckAsync(bool manual)
    {
        if (_check is { IsCompleted: false } running) return running;
        // The background check only runs with a site to ask; a manual one always answers.
        if (!manual && !_api.IsSiteSelected) return Task.CompletedTask;
        return _check = RunAsync(manual);
    }

    private async Task RunAsync(bool manual)
    {
        // A background check keeps the last status on screen; only a check someone asked for shows
        // that it is checking.
        if (manual) Set(ConnStatus.Checking, Error);
        var at = _api.EffectiveBaseUrl;
        if (string.IsNullOrWhiteSpace(at))
        {
            Set(ConnStatus.Offline, "No site is chosen.");
            return;
        }
        var hello = await _api.GetHelloAsync(at);
        if (hello is null)
            Set(ConnStatus.Offline, $"The service at {Host(at)} does not answer.");
        else
            Set(ConnStatus.Online, null);
    }

    private void Set(ConnStatus status, string? error)
    {
        if (status == Status && error == Error) return;
        Status = status;
        Error = error;
        Changed?.Invoke();
    }

    private static string Host(string baseUrl) => Uri.TryCreate(baseUrl, UriKind.Absolute, out var u) ? u.Authority : baseUrl;

    public void Dispose() => _timer.Dispose();
}
