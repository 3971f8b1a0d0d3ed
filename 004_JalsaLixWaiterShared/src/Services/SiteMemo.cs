namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Keyed read memo with a configurable age-out. A successful read with a
/// value is reused for the same key until the window passes; concurrent
/// calls for the same key share one in-flight read. Failed or empty reads
/// are not cached.
/// </summary>
internal sealed class SiteMemo<T> where T : class
{
    private readonly TimeSpan _window;
    private (string Key, T Value, DateTime At)? _hit;
    private (string Key, Task<ApiResult<T>> Task)? _inFlight;

    public SiteMemo(TimeSpan window) => _window = window;

    /// <summary>
    /// Only the cached value is dropped; a read already in flight still completes and may store a
    /// fresh hit.
    /// </summary>
    public void Clear() => _hit = null;

    public Task<ApiResult<T>> GetAsync(string key, Func<Task<ApiResult<T>>> fetch)
    {
        // Example: a 30 s window and a hit stored at 12:00:00 is reused until just before
        // 12:00:30.
        if (_hit is { } hit && hit.Key == key &&
            DateTime.UtcNow - hit.At < _window)
            return Task.FromResult(ApiResult<T>.Ok(hit.Value));
        if (_inFlight is { } inflight && inflight.Key == key)
            return inflight.Task;

        var task = RunAsync(key, fetch);
        // A synchronously completed task is not recorded, since its finally has already run and
        // would leave a stale in-flight entry.
        if (!task.IsCompleted) _inFlight = (key, task);
        return task;
    }

    private async Task<ApiResult<T>> RunAsync(string key, Func<Task<ApiResult<T>>> fetch)
    {
        try
        {
            var r = await fetch();
            if (r.Success && r.Value is not null) _hit = (key, r.Value, DateTime.UtcNow);
            return r;
        }
        finally
        {
            // Cleared on success and failure alike, so the next call after a failure fetches
            // again.
            _inFlight = null;
        }
    }
}
