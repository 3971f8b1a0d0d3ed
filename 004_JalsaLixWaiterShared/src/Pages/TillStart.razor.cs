using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// This PC's till start: a paired till signs in and goes on to the floor; an unpaired one is
/// paired here once, with a code from Back Office, at the venue service found on the network (or
/// the one a pairing link names). The till's program does the pairing and the sign-in
/// (<see cref="ITillPairing"/>, offered by its shell); <c>TabletStart</c> is the tablet's counterpart.
/// </summary>
public partial class TillStart : IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAppStartMode StartMode { get; set; } = null!;
    [Inject] private ITillShell Till { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    private bool _ready;
    private string? _address;
    private string? _code;
    private string? _error;
    private List<FoundService> _found = new();
    private string? _selected;
    private bool _pairing, _starting, _searching, _manual;
    private CancellationTokenSource? _searchCts;
    private bool _disposed;

    /// <summary>What the till's program offers for pairing; null where this app cannot be a till.</summary>
    private ITillPairing? Pairing => Till.CanPair ? Till as ITillPairing : null;

    /// <summary>Six digits (spaces around them allowed): the Pair button waits for that.</summary>
    private bool CodeComplete => _code?.Trim() is { Length: 6 } c && c.All(char.IsAsciiDigit);

    /// <summary>The venue service to pair with: typed, the only one found, or the one chosen.</summary>
    private string? Target => _manual ? TillServiceAddress.Normalize(_address) : _found.Count == 1 ? _found[0].BaseUrl : _selected;

    protected override async Task OnInitializedAsync()
    {
        _ready = true;
        if (Pairing is not { } pairing)
            return;
        if (pairing.IsPaired)
        {
            await StartAsync();
            return;
        }
        // A pairing link that brought the app here gives the code and the service it names.
        if (PairingLinkInbox.Pending is { } link)
        {
            PairingLinkInbox.Clear(link);
            await FromLinkAsync(link);
            return;
        }
        _ = SearchAsync();
    }

    private async Task FromLinkAsync(PairingLink link)
    {
        _code = link.Code;
        if (link.ExpiredLocally(DateTimeOffset.UtcNow))
        {
            _error = "This pairing link has expired. Ask for a new code.";
            _ = SearchAsync();
            return;
        }
        _searching = true;
        var (route, detail) = await PairingLink.ChooseRouteAsync(Api, link);
        _searching = false;
        if (route is null || route.ViaInternet)
        {
            // A till pairs on the venue network only.
            _error = route is null ? detail : "The venue network does not answer here: a till pairs on the venue network.";
            _manual = true;
            return;
        }
        _found = [FoundService.From(route.At, route.Hello)];
    }

    private async Task SearchAsync()
    {
        _searchCts?.Cancel();
        var cts = _searchCts = new CancellationTokenSource();
        _searching = true;
        StateHasChanged();
        try
        {
            var found = await Pairing!.FindServicesAsync(cts.Token);
            if (cts.IsCancellationRequested || _disposed)
                return;
            _found = found.ToList();
            _selected = _found.FirstOrDefault()?.BaseUrl;
            // Nothing found: the address is typed; what was typed stays.
            _manual = _found.Count == 0 || (_manual && !string.IsNullOrWhiteSpace(_address));
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            _error = "Could not search the network: " + ex.Message;
            _manual = true;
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

    private async Task PairAsync()
    {
        if (Target is not { } target || Pairing is not { } pairing)
            return;
        _pairing = true;
        _error = null;
        try
        {
            _error = await pairing.PairAsync(target, _code!.Trim());
        }
        catch (Exception ex)
        {
            _error = "Pairing failed: " + ex.Message;
        }
        finally
        {
            _pairing = false;
        }
        // A tablet's code restarts the app as the tablet; a till's is kept and signs in.
        if (_error is null && pairing.IsPaired)
            await StartAsync();
    }

    /// <summary>Signs the till in and opens the floor; on failure the page says why and offers to try again.</summary>
    private async Task StartAsync()
    {
        _starting = true;
        _error = null;
        StateHasChanged();
        try
        {
            _error = await Pairing!.StartAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _starting = false;
        }
        if (_error is null)
        {
            // replace: Back from the floor does not come back to this start page.
            Nav.NavigateTo("pos/restaurant", replace: true);
            return;
        }
        if (!_disposed)
            StateHasChanged();
    }

    public void Dispose()
    {
        _disposed = true;
        _searchCts?.Cancel();
    }
}
