using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Surfaces a waiting PWA update: applies it automatically when the update
/// rule allows, otherwise shows a Reload snackbar and keeps re-checking.
/// </summary>
public class AppUpdateNotifier : ComponentBase, IDisposable
{
    [Inject] WaiterSession Session { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] IJSRuntime JS { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;

    private const string PromptKey = "app-update-available";

    private DotNetObjectReference<AppUpdateNotifier>? _ref;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // Without a browser there is nothing to register, so _ref stays null and no JS callback
        // can arrive.
        if (!OperatingSystem.IsBrowser()) return; // MAUI hybrid has no service worker
        _ref = DotNetObjectReference.Create(this);
        // A missing pwaUpdate script only disables update detection; it must not break rendering.
        try { await JS.InvokeVoidAsync("pwaUpdate.init", _ref); } catch { }
    }

    private bool _pending;
    private bool _applying;
    private System.Threading.Timer? _watch;

    /// <summary>Called from the service worker once a new build is ready. The
    /// build is applied by itself when <see cref="WebUpdateRule"/> allows it;
    /// otherwise a Reload toast is shown and the decision is re-checked every
    /// <see cref="WebUpdateRule.WatchEvery"/>, so the update still applies
    /// once the rule allows — without the toast repeating.
    /// </summary>
    [JSInvokable]
    public Task OnUpdateAvailable() => InvokeAsync(async () =>
    {
        // Set before the check so the timer callbacks see that an update is waiting.
        _pending = true;
        if (await TryApplyByItselfAsync()) return;

        Snackbar.Add("A new version is available.", Severity.Info, o =>
        {
            o.RequireInteraction = true;
            o.ShowCloseIcon = true;
            // The fixed PromptKey lets TryApplyByItselfAsync remove this toast when it applies the
            // update later.
            o.DuplicatesBehavior = SnackbarDuplicatesBehavior.Allow;
            o.Action = "Reload";
            o.ActionColor = Color.Primary;
            o.OnClick = _ => ApplyUpdateAsync();
        }, PromptKey);

        // Re-check quietly; the toast stays, and nothing happens when the
        // rule still says no.
        _watch ??= new System.Threading.Timer(
            _ => { try { _ = InvokeAsync(TryApplyByItselfAsync); } catch { } },
            null, WebUpdateRule.WatchEvery, WebUpdateRule.WatchEvery);
    });

    /// <summary>Applies the pending build when the update rule allows it for
    /// the current route, operator state and idle time. Happens at most
    /// once.</summary>
    private async Task<bool> TryApplyByItselfAsync()
    {
        // _applying makes the apply step run at most once, even when a timer tick and the toast
        // click overlap.
        if (!_pending || _applying) return false;

        double idleMs;
        // If idle time cannot be read, the rule is not consulted and the toast is left for the
        // user.
        try { idleMs = await JS.InvokeAsync<double>("pwaUpdate.idleMs"); }
        catch { return false; }

        var safe = WebUpdateRule.MayApplyNow(
            Nav.ToBaseRelativePath(Nav.Uri),
            Session.Operator != null,
            TimeSpan.FromMilliseconds(idleMs));
        if (!safe) return false;

        // Set before the awaits below so that a timer tick arriving mid-apply returns early.
        _applying = true;
        _watch?.Dispose();
        _watch = null;
        Snackbar.RemoveByKey(PromptKey);
        await ApplyUpdateAsync();
        return true;
    }

    private async Task ApplyUpdateAsync()
    {
        // A JS failure is ignored; the toast may already be gone at this point, so no retry is
        // offered.
        try { await JS.InvokeVoidAsync("pwaUpdate.applyUpdate"); } catch { }
    }

    public void Dispose()
    {
        // Stops the re-check timer, which would otherwise keep calling InvokeAsync on a disposed
        // component.
        _watch?.Dispose();
        _ref?.Dispose();
    }
}
