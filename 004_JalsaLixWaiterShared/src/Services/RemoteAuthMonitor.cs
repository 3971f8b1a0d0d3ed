using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The remote authorization requests waiting for a manager. While the signed-in user may authorize,
/// the service is asked every few seconds; a request not seen before is announced once.
/// </summary>
public sealed class RemoteAuthMonitor : IDisposable
{
    /// <summary>How often the waiting requests are fetched.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

    private readonly JalsaLixApi _api;
    private readonly WaiterSession _session;
    private readonly Timer _timer;
    private readonly HashSet<Guid> _announced = new();
    private int _polling;

    public RemoteAuthMonitor(JalsaLixApi api, WaiterSession session)
    {
        _api = api;
        _session = session;
        _timer = new Timer(_ => _ = PollAsync(), null, TimeSpan.Zero, Interval);
    }

    /// <summary>The waiting requests, oldest first.</summary>
    public IReadOnlyList<AuthRequestDto_Api> Pending { get; private set; } = [];

    public int PendingCount => Pending.Count;

    /// <summary>A request arrived that was not waiting before.</summary>
    public event Action<AuthRequestDto_Api>? NewRequest;

    /// <summary>The waiting list changed.</summary>
    public event Action? Changed;

    private async Task PollAsync()
    {
        // One fetch at a time: a slow service must not pile up requests.
        if (Interlocked.Exchange(ref _polling, 1) == 1) return;
        try
        {
            if (!_session.CanAuthorize || string.IsNullOrEmpty(_api.BearerToken))
            {
                Update([]);
                return;
            }
            var r = await _api.GetAuthRequestsAsync();
            // A failed fetch keeps the last list rather than flashing it empty.
            if (r.Success && r.Value is { IsError: false } answer)
                Update(answer.Pending?.Where(p => p.Status == 0).ToList() ?? []);
        }
        catch { /* the next tick asks again */ }
        finally { Interlocked.Exchange(ref _polling, 0); }
    }

    private void Update(IReadOnlyList<AuthRequestDto_Api> pending)
    {
        var changed = pending.Count != Pending.Count || pending.Where((p, i) => p.Id != Pending[i].Id).Any();
        Pending = pending;
        var fresh = pending.Where(p => _announced.Add(p.Id)).ToList();
        // Requests no longer waiting are forgotten, so the set does not grow for ever.
        _announced.IntersectWith(pending.Select(p => p.Id));
        if (changed) Changed?.Invoke();
        foreach (var request in fresh) NewRequest?.Invoke(request);
    }

    public void Dispose() => _timer.Dispose();
}
