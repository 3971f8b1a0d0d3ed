using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// MudTabs inside a box. Each time the active tab changes, a small script module is loaded (once) and
/// asked to reveal the box.
///
/// Pass Class to add classes to the tabs beside "report-tabs".
/// </summary>
public partial class ReportTabs : IAsyncDisposable
{
    private ElementReference _box;
    private IJSObjectReference? _module;
    private bool _disposed;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public int Elevation { get; set; }

    [Parameter] public string? Class { get; set; }

    private string TabsClass => string.IsNullOrWhiteSpace(Class) ? "report-tabs" : $"report-tabs {Class}";

    /// <summary>
    /// On a tab change, imports the script module if needed and asks it to reveal the tabs' box.
    /// Interop failures and a torn-down circuit are ignored.
    /// </summary>
    private async Task OnChangedAsync(int index)
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            // Imported on the first tab change, not at first render, then reused for every later
            // change.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/reportTabs.js");
            // Checked again after the await, since the component may be disposed while the import
            // is pending.
            if (_module is not null && !_disposed)
            {
                await _module.InvokeVoidAsync("reveal", _box);
            }
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
        { }
    }

    public async ValueTask DisposeAsync()
    {
        // Set before the await below so a tab change arriving during disposal returns without
        // touching the module.
        _disposed = true;
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
        { }
    }

    [Inject] private IJSRuntime JS { get; set; } = null!;
}
