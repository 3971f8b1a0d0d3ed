/*
 * Lets the user choose a service to connect to, either from a network search started on load or
 * from a typed address. The search and the probe of a typed address each run under their own
 * cancellation source. Starting a new one cancels the previous one, and results that arrive after
 * cancellation or disposal are dropped. Connecting resolves the target address to a service,
 * checking a typed address by its hello, and then hands that service to the start mode.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

public partial class Venue : IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private IAppStartMode StartMode { get; set; } = null!;

    private List<FoundService> _found = new();
    private string? _address;
    private string? _error;
    private bool _busy, _searching, _manual;
    private string? _selected;
    private CancellationTokenSource? _searchCts;
    private FoundService? _typed;
    private CancellationTokenSource? _probeCts;
    private bool _disposed;

    /// <summary>The address to connect to: the typed one, else the chosen found one.</summary>
    private string? Target => _manual ? TillServiceAddress.Normalize(_address) : (_found.Count == 1 ? _found[0].BaseUrl : _selected);

    /// <summary>The typed address's hello, when it's the address being connected to.</summary>
    private FoundService? TypedService => _typed is { } t && t.BaseUrl == Target ? t : null;

    protected override void OnInitialized()
    {
        // When the start mode doesn't allow venue use, no search runs and the lists stay empty.
        if (!StartMode.CanUseVenue)
            return;
        // Not awaited; SearchAsync re-renders the page itself as the search begins and ends.
        SearchAsync();
    }

    /// <summary>
    /// Confirm a typed address by asking it for its hello, so an address the search didn't find
    /// can still be verified before connecting.
    /// </summary>
    private async Task ProbeTypedAsync(string? typed)
    {
        // Cancels the older probe so a slow answer for an earlier typed value can't overwrite
        // _typed.
        _probeCts?.Cancel();
        _typed = null;
        var target = TillServiceAddress.Normalize(typed);
        if (target == null)
            return;
        var cts = _probeCts = new CancellationTokenSource();
        var hello = await Api.GetHelloAtAsync(target, cts.Token);
        // Checks the local source rather than the field, since the field may already hold a newer
        // probe's source.
        if (cts.IsCancellationRequested || _disposed)
            return;
        _typed = hello == null ? null : FoundService.From(target, hello);
        StateHasChanged();
    }

    private async Task SearchAsync()
    {
        _searchCts?.Cancel();
        var cts = _searchCts = new CancellationTokenSource();
        _searching = true;
        _error = null;
        StateHasChanged();
        try
        {
            var found = await StartMode.FindServicesAsync(cts.Token);
            if (cts.IsCancellationRequested || _disposed)
                return;
            _found = found.ToList();
            // The first result becomes the default choice; with exactly one result, Target uses it
            // regardless of _selected.
            _selected = _found.FirstOrDefault()?.BaseUrl;
            // Nothing found, or the user already typed something, stay on the manual entry.
            _manual = _found.Count == 0 || (_manual && !string.IsNullOrWhiteSpace(_address));
        }
        catch (OperationCanceledException)
        {
            // A cancelled search leaves the state to the newer search or to disposal and skips the
            // re-render.
            return;
        }
        catch (Exception ex)
        {
            _error = "Could not search the network: " + ex.Message;
            _manual = true;
        }
        finally
        {
            // Only the latest search clears the flag; an older one finishing must not hide the
            // newer one's progress.
            if (_searchCts == cts)
                _searching = false;
        }
        if (!_disposed)
            StateHasChanged();
    }

    private async Task ConnectAsync()
    {
        var target = Target;
        if (target == null)
            return;
        _busy = true;
        _error = null;
        try
        {
            // Confirm the service is reachable before switching over to it.
            var service = _manual
                ? TypedService ?? (await Api.GetHelloAtAsync(target) is { } hello ? FoundService.From(target, hello) : null)
                : _found.FirstOrDefault(f => f.BaseUrl == target);
            // Null when the typed address gave no hello, or when the chosen address isn't among
            // the found services.
            if (service == null)
            {
                _error = "No JalsaLix service answers at " + target + ".";
                _busy = false;
                return;
            }
            // On success _busy is left true.
            await StartMode.UseVenueAsync(service);
        }
        catch (Exception ex)
        {
            _error = "Could not switch: " + ex.Message;
            _busy = false;
        }
    }

    /// <summary>
    /// Goes to login when a venue service is already set, otherwise to signin, replacing this page
    /// in history.
    /// </summary>
    private void Back() => Nav.NavigateTo(StartMode.VenueService != null ? "login" : "signin", replace: true);

    public void Dispose()
    {
        // Set before cancelling so that pending awaits see it and skip StateHasChanged on a
        // disposed component.
        _disposed = true;
        _searchCts?.Cancel();
        _probeCts?.Cancel();
    }
}
