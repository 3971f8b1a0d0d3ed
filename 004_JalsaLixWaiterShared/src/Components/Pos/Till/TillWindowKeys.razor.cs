namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

using System;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

/// <summary>
/// Holds the Till window-level keyboard listener, which toggles the
/// shell's fullscreen mode.
/// </summary>
public class TillWindowKeys : ComponentBase, IAsyncDisposable
{
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>The .NET reference handed to JS for its DOM listeners.</summary>
    private DotNetObjectReference<TillWindowKeys>? _ref;

    /// <summary>The JS-side listener handle, for detaching.</summary>
    private int _id;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attaching needs the JS runtime, which is only usable after render; the first-render
        // check keeps repeat renders from attaching a second listener.
        if (!firstRender || !Till.IsTill || !Till.HasWindow)
        {
            return;
        }

        _ref = DotNetObjectReference.Create(this);

        try
        {
            // If this throws, _id stays 0, so disposal skips the detach call.
            _id = await JS.InvokeAsync<int>("idealTill.window.attach", _ref);
        }
        catch (JSException)
        {
            // The listener could not be attached; the shortcut stays unbound.
        }
    }

    /// <summary>
    /// Called from JS. Re-invokes onto the renderer's sync context before
    /// toggling fullscreen.
    /// </summary>
    [JSInvokable]
    public Task Toggle() => InvokeAsync(Till.ToggleFullScreenAsync);

    public async ValueTask DisposeAsync()
    {
        // Zero means no listener was attached, so there is nothing to detach.
        if (_id != 0)
        {
            try
            {
                await JS.InvokeVoidAsync("idealTill.window.detach", _id);
            }
            catch (JSDisconnectedException)
            {
                // The circuit went away mid-disposal — nothing to unbind.
            }
            catch (JSException)
            {
                // The page is gone; the listener died with it.
            }
        }

        // Released last, after detach, so JS never holds a dead reference while its listener can
        // still fire Toggle.
        _ref?.Dispose();
    }
}
