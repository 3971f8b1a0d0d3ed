using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Support;

/// <summary>
/// The help page's front door - "Get help". It has two views of the same records:
/// · everyone sees the mine view - their own requests;
/// · support staff see the inbox instead, unless the URL asks for `?view=mine`,
///   and can switch between the two.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/support")]
public partial class SupportHome : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private LocalHostMode Local { get; set; } = default!;
    [Inject] private DirectorySession DirSession { get; set; } = default!;
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;

    /// <summary>"inbox" | "mine" - which of the two the URL asked for.</summary>
    [SupplyParameterFromQuery(Name = "view")]
    public string? View { get; set; }

    /// <summary>
    /// from= where Back leads; show= and type= are the inbox's filters
    /// (URL query, so a Back to that inbox keeps its place).
    /// </summary>
    [SupplyParameterFromQuery(Name = "from")]
    public string? From { get; set; }

    [SupplyParameterFromQuery(Name = "show")]
    public string? Show { get; set; }

    [SupplyParameterFromQuery(Name = "type")]
    public string? TypeFilter { get; set; }

    /// <summary>
    /// The inbox's search box - URL again, so a Back or an Enter that reloads the
    /// page keeps it.
    /// </summary>
    [SupplyParameterFromQuery(Name = "q")]
    public string? Q { get; set; }

    /// <summary>
    /// The inbox's order. In the URL for the same reason as the search.
    /// </summary>
    [SupplyParameterFromQuery(Name = "sort")]
    public string? Sort { get; set; }

    private SupportGate? _gate;
    private SupportTicketPage? _page;
    private SupportInboxList? _inbox;
    private bool _loading;
    private string? _error;

    // The drafts store - an unsent request saved on this device, offered on the
    // front door to continue or discard. Probed only once the page knows the
    // login may file at all. Null until then.
    private SupportDrafts? _drafts;
    private DraftInfo? _unsent;

    // Whether the how-it-works player under the icon is open.
    private bool _howToOpen;

    // Where the Back button leads, from the `from` parameter.
    private string? Back => SupportRequests.BackPath(From);

    // Support staff get the inbox unless the URL asks for "mine"; everyone else
    // gets their own requests.
    private string Scope
        => _gate is { Ready: true, Config: { } cfg } && cfg.SupportStaff
           && !string.Equals(View, "mine", StringComparison.OrdinalIgnoreCase) ? "inbox" : "mine";

    // The how-it-works video, shown inline on the front door to a filer who
    // isn't support staff and hasn't asked anything yet.
    private bool HowToLink =>
        _gate is { Ready: true, Config: { } cfg } && cfg.CanFile
        && !cfg.SupportStaff && _page is { Total: 0 };

    // Otherwise the icon beside the title, which opens the player on click.
    private bool HowToIcon =>
        _gate is { Ready: true, Config: { } cfg } && cfg.CanFile && !HowToLink
        && (cfg.SupportStaff || _page is not null || _error is not null);

    /// <summary>
    /// OnInitializedAsync runs once per instance, so later visits rely on OnParametersSetAsync.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        return LoadAsync();
    }

    // Returning to a page already loaded - clicking "Get help" again - loads
    // "my requests" if they aren't there yet (OnInitializedAsync runs once per
    // instance).
    protected override Task OnParametersSetAsync()
    {
        // The guards keep this from double-loading: before the gate is ready LoadAsync does the
        // listing itself, _page being set means a list is already shown, and _loading stops a
        // second call while one is in flight.
        if (_gate is { Ready: true } && Scope == "mine" && _page is null && !_loading)
            return LoadListAsync();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        // No sign-in at the standalone support host: go to its sign-in prompt.
        if (!Local.IsActive && !DirSession.IsLocalMode
            && string.IsNullOrWhiteSpace(DirSession.UserName)
            && ModuleHost.Current == ModuleHost.Support)
        {
            Nav.NavigateTo(SupportRequests.SignInPath("support"), forceLoad: false, replace: true);
            return;
        }

        // Clearing the gate first puts the spinner back and hides the page while a Retry from the
        // gate alert runs, so stale content isn't shown during the new check.
        _gate = null;
        _gate = await SupportRequests.GateAsync(DirSites, DirSession, Local.IsActive, false);

        if (_gate is { Ready: true } g)
        {
            // Only a login that may file has drafts to offer; Peek leaves the
            // draft where it is for Continue to open.
            if (g.Config.CanFile)
            {
                // Created once per page instance and reused on later loads; DisposeAsync releases
                // it.
                _drafts ??= new SupportDrafts(JS, DirSession.UserName);

                // Peek runs only when the store reports a draft; a missing draft leaves _unsent
                // null and hides the unsent card.
                if (await _drafts.CheckAsync())
                    _unsent = await _drafts.PeekAsync("new");
            }

            if (Scope == "mine")
                await LoadListAsync();
        }
    }

    // The refresh beside New request: reloads the inbox, or re-lists "my requests".
    private Task RefreshAsync()
        => Scope == "inbox" && _inbox is not null ? _inbox.ReloadAsync() : LoadListAsync();

    // The inbox asks for a sign-in again.
    private void SignInAgain()
    {
        // Called by the inbox; the sign-in gate alert's Retry runs LoadAsync again.
        _gate = new SupportGate(SupportGateKind.SignIn, null);
    }

    private async Task DiscardUnsentAsync()
    {
        // The card is cleared before the store call, so it disappears at once even if the discard
        // is slow.
        _unsent = null;

        if (_drafts is not null)
            await _drafts.DiscardAsync("new");
    }

    public async ValueTask DisposeAsync()
    {
        if (_drafts is not null)
            await _drafts.DisposeAsync();
    }

    private async Task LoadListAsync()
    {
        _loading = true;
        _error = null;

        try
        {
            // Always the first 50 of the user's own requests, newest first as the caption says;
            // when Total is above the items shown, the page says "Showing the newest 50 of N."
            var result = await DirSites.ListSupportTicketsAsync("mine", null, null, 0, 50);

            if (result.Ok)
            {
                _page = result.Value;
                SupportRequests.KeepListPath(DirSites, Nav);
                return;
            }

            // Not signed in: the page's own sign-in prompt, rather than blaming
            // the connection.
            if (result.Status == DirectoryCallStatus.NotSignedIn)
            {
                // Swapping the gate for a sign-in gate makes the page show its sign-in alert in
                // place of the list.
                _gate = new SupportGate(SupportGateKind.SignIn, null);
                return;
            }

            // Forbidden gets its own wording; any other failure is treated as a connection
            // problem.
            _error = result.Status == DirectoryCallStatus.Forbidden
                ? "This list isn't open to your account."
                : "Couldn't reach the Directory - check the connection and try again.";
        }
        finally
        {
            // Reset in finally, so a thrown call still re-enables Refresh and ends the spinner.
            _loading = false;
        }
    }

    private void SetScope(string scope)
    {
        // Picking the view already shown does nothing, so no navigation and no reload happen.
        if (string.IsNullOrEmpty(scope) || scope == Scope)
            return;

        // Dropping the page lets OnParametersSetAsync load "my requests" fresh after the URL
        // change.
        _page = null;
        // scope switches are clean URLs - the inbox's filters are dropped.
        Nav.NavigateTo(Nav.GetUriWithQueryParameters(new Dictionary<string, object?>
        {
            ["view"] = scope,
            ["show"] = null,
            ["type"] = null,
            ["q"] = null,
            ["sort"] = null,
        }), forceLoad: false, replace: true);
    }

    /// <summary>
    /// Status is matched case-insensitively and null is treated as empty, so anything unrecognised,
    /// including closed, falls to the default grey.
    /// </summary>
    internal static Color StatusColor(string? status) => (status ?? "").ToLowerInvariant() switch
    {
        "new" => Color.Info,
        "investigating" => Color.Warning,
        "waiting" => Color.Secondary,
        "answered" => Color.Success,
        _ => Color.Default, // closed - grey, like read-only things
    };
}
