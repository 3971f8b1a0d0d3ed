using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// The start choice of a PC that has not been told what it is (or is asked again): this PC's till,
/// the web app (Back Office and Reports over the internet), or a venue service found on its
/// network. The choice is the device's (<see cref="IAppStartMode"/>), which restarts the app in the
/// chosen mode when it is not the one running.
/// </summary>
public partial class Start : IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAppStartMode StartMode { get; set; } = null!;

    private List<FoundService> _found = new();
    private string? _error;
    private bool _busy, _searching;
    private CancellationTokenSource? _searchCts;
    private bool _disposed;

    /// <summary>The till choice names the pairing this PC keeps, if any.</summary>
    private string TillLabel => string.IsNullOrWhiteSpace(StartMode.PairedTitle)
        ? "Start this PC as a Till…"
        : StartMode.PairedAsTablet
            ? $"Start this PC as {StartMode.PairedTitle}"
            : $"Start this PC as the till ({StartMode.PairedTitle})";

    protected override void OnInitialized()
    {
        if (StartMode.CanChoose && StartMode.CanUseVenue)
            _ = SearchAsync();
    }

    private async Task SearchAsync()
    {
        _searchCts?.Cancel();
        var cts = _searchCts = new CancellationTokenSource();
        _searching = true;
        StateHasChanged();
        try
        {
            var found = await StartMode.FindServicesAsync(cts.Token);
            if (cts.IsCancellationRequested || _disposed)
                return;
            _found = found.ToList();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            _error = "Could not search the network: " + ex.Message;
        }
        finally
        {
            // Only the newest search clears the spinner.
            if (_searchCts == cts)
                _searching = false;
        }
        if (!_disposed)
            StateHasChanged();
    }

    /// <summary>
    /// Till or web app. When this copy already runs in that mode only the choice is saved, and the
    /// page moves on: the till to its start page, the web app to its sign-in.
    /// </summary>
    private async Task SwitchAsync(bool till)
    {
        _busy = true;
        _error = null;
        try
        {
            if (!await StartMode.SwitchAsync(till))
                Nav.NavigateTo(till ? "till" : "", replace: true);
            // Otherwise the app restarts in the chosen mode; the buttons stay off meanwhile.
        }
        catch (InvalidOperationException ex)
        {
            _error = ex.Message;
            _busy = false;
        }
    }

    private async Task UseVenueAsync(FoundService venue)
    {
        _busy = true;
        _error = null;
        try
        {
            await StartMode.UseVenueAsync(venue);
        }
        catch (Exception ex)
        {
            _error = "Could not switch: " + ex.Message;
            _busy = false;
        }
    }

    public void Dispose()
    {
        _disposed = true;
        _searchCts?.Cancel();
    }
}
