using Microsoft.JSInterop;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Pure JS-interop bridge for the duration-based idle auto-logout: starts the idle countdown
/// in `idleWatch.js` and routes the idle notification into the .NET callback
/// (`<see cref="OnIdleAsync"/>`).
/// </summary>
public sealed class PosIdleWatch : IAsyncDisposable
{
    private readonly IJSRuntime _js;
    private readonly Func<Task<bool>> _onIdle;
    private IJSObjectReference? _module, _handle;
    private DotNetObjectReference<PosIdleWatch>? _self;
    private bool _disposed;

    public PosIdleWatch(IJSRuntime js, Func<Task<bool>> onIdle) { _js = js; _onIdle = onIdle; }

    /// <summary>
    /// A handle left over after dispose does not count as running.
    /// </summary>
    public bool Running => _handle != null && !_disposed;

    public async Task StartAsync(int seconds)
    {
        // Zero or negative seconds never starts a countdown, and a second start while a handle
        // exists is ignored.
        if (seconds <= 0 || _handle != null || _disposed) return;
        try
        {
            _self ??= DotNetObjectReference.Create(this);
            _module ??= await _js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/JalsaLix.Waiter.Shared/idleWatch.js");
            // Dispose can run during the module import await; stop here so no countdown is started
            // for a dead instance.
            if (_disposed) return;
            _handle = await _module.InvokeAsync<IJSObjectReference>(
                "start", _self, nameof(OnIdleAsync), seconds);
            // Disposed while starting: tear the fresh handle down.
            if (_disposed) await DisposeHandleAsync();
        }
        catch { /* no window JS / server prerender — idle logout silently off */ }
    }

    /// <summary>User activity: forwards a touch to the JS countdown.</summary>
    public async Task TouchAsync()
    {
        try { if (_handle != null && !_disposed) await _handle.InvokeVoidAsync("touch"); }
        catch { /* circuit torn down */ }
    }

    /// <summary>Fired from JS on idle. Returns the idle callback's result; true when
    /// disposed or when the callback fails.</summary>
    [JSInvokable]
    public async Task<bool> OnIdleAsync()
    {
        // Returns true without calling the callback once disposed, the same result as a failing
        // callback.
        if (_disposed) return true;
        try { return await _onIdle(); }
        catch { return true; }
    }

    private async Task DisposeHandleAsync()
    {
        // The field is cleared before the awaits so a second call finds null and never disposes
        // the handle twice.
        var h = _handle; _handle = null;
        if (h == null) return;
        try { await h.InvokeVoidAsync("dispose"); await h.DisposeAsync(); } catch { }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        // Set before the awaits so a StartAsync in progress sees it and tears down its own fresh
        // handle.
        _disposed = true;
        await DisposeHandleAsync();
        try { if (_module != null) await _module.DisposeAsync(); } catch { }
        _self?.Dispose();
    }
}
