/*
 * Answers the device back button for the app. It registers a handler with HardwareBack that runs
 * OnBackAsync on this component's dispatcher. Back closes the open popover first, else the newest
 * open dialog, else runs the current page's handler, else navigates to an earlier path it
 * recorded. Open dialogs are tracked from dialog service events, and visited base-relative paths
 * from LocationChanged. Dispose removes all three subscriptions and clears the registered handler.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class HardwareBackHost : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IPopoverService Popovers { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Dialogs in the order they opened; both event handlers and OnBackAsync touch it only under a
    /// lock on the list.
    /// </summary>
    private readonly List<IDialogReference> _dialogs = new();
    /// <summary>
    /// Visited paths, oldest first, at most VisitedCap entries.
    /// </summary>
    private readonly List<string> _visited = new();
    /// <summary>
    /// Index in _visited that a back navigation is heading to; -1 when none is pending.
    /// </summary>
    private int _backTo = -1;
    private const int VisitedCap = 40;
    private Func<Task>? _answer;

    protected override void OnInitialized()
    {
        DialogService.DialogInstanceAddedAsync += OnDialogAdded;
        DialogService.OnDialogCloseRequested += OnDialogClosed;
        Nav.LocationChanged += OnLocationChanged;
        // Seeded with the current path so the first back has something to return to.
        _visited.Add(Nav.ToBaseRelativePath(Nav.Uri));

        // Kept in a field so Dispose can clear exactly this handler.
        _answer = () => InvokeAsync(OnBackAsync);
        HardwareBack.SetHost(_answer);
    }

    private Task OnDialogAdded(IDialogReference dialog)
    {
        lock (_dialogs) _dialogs.Add(dialog);
        return Task.CompletedTask;
    }

    private void OnDialogClosed(IDialogReference dialog, DialogResult _)
    {
        lock (_dialogs) _dialogs.RemoveAll(d => d.Id == dialog.Id);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        var path = Nav.ToBaseRelativePath(e.Location);
        // Read and reset at once so only the very next location change can count as the requested
        // back.
        var back = _backTo;
        _backTo = -1;
        // A requested back lands where expected:
        if (back >= 0 && back < _visited.Count && _visited[back] == path)
        {
            // Drops everything after the target; for example, [a, b, c] with a back to index 0
            // landing on a leaves [a].
            _visited.RemoveRange(back + 1, _visited.Count - back - 1);
            return;
        }
        _visited.Add(path);
        // Keeps the newest 40; for example, a 41st entry removes the oldest one.
        if (_visited.Count > VisitedCap) _visited.RemoveRange(0, _visited.Count - VisitedCap);
    }

    /// <summary>What Back means: close a popover, then a dialog, then a page's
    /// registered handler, then history.</summary>
    private async Task OnBackAsync()
    {
        // Counts as handled only if the script reports it closed a popover; otherwise back falls
        // through to dialogs.
        if (Popovers.ActivePopovers.Any(p => p.ShowContent) && await ClosePopoverAsync())
            return;

        IDialogReference? dialog;
        // Dialogs whose result has already completed are pruned first, so the newest still-open
        // one is taken.
        lock (_dialogs) { _dialogs.RemoveAll(d => d.Result.IsCompleted); dialog = _dialogs.LastOrDefault(); }
        if (dialog is not null)
        {
            // A dialog implementing IHardwareBackAware handles back itself and is not closed here.
            if (dialog.Dialog is IHardwareBackAware aware)
                await aware.OnHardwareBackAsync();
            else if (dialog.Options is { CloseOnEscapeKey: false, BackdropClick: false })
                // A dialog that ignores Escape and backdrop clicks ignores back too.
                return;
            else
                DialogService.Close(dialog, DialogResult.Cancel());
            return;
        }

        if (HardwareBack.Page is { } page) { await page(); return; }

        var target = HardwareBackRules.FallbackIndex(_visited);
        if (target < 0) return;
        // Set before NavigateTo so OnLocationChanged recognizes the arrival and trims the list
        // instead of appending.
        _backTo = target;
        Nav.NavigateTo(_visited[target]);
    }


    /// <summary>True if a popover was open and is now closed; false when nothing
    /// was open or the script can't be reached.</summary>
    private async Task<bool> ClosePopoverAsync()
    {
        // Each caught failure reads as "no popover closed", so back goes on to the dialog step.
        try { return await JS.InvokeAsync<bool>("jalsaLix.closePopover"); }
        catch (JSException) { return false; }
        catch (JSDisconnectedException) { return false; }
        catch (InvalidOperationException) { return false; }
        catch (TaskCanceledException) { return false; }
    }

    public void Dispose()
    {
        DialogService.DialogInstanceAddedAsync -= OnDialogAdded;
        DialogService.OnDialogCloseRequested -= OnDialogClosed;
        Nav.LocationChanged -= OnLocationChanged;
        // Clear only our own handler.
        if (_answer is not null) HardwareBack.ClearHost(_answer);
    }
}
