using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The landing page a shared report link opens (<c>/reports/shared/{id}</c>). It resolves the link:
///
///  - the id maps to a report the user can open → navigate to that report's address;
///  - it isn't signed in → send it to sign in, remembering the link to come back to;
///  - otherwise → a plain, non-fatal explanation (no access, or the report no longer exists).
/// </summary>
public partial class SharedReport : ComponentBase
{
    /// <summary>The share id, exactly as minted server-side.</summary>
    [Parameter] public string Id { get; set; } = "";

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ReportShares Shares { get; set; } = null!;

    /// <summary>
    /// The outcome: set once the lookup returns an error to show; null while it's in flight.
    /// </summary>
    private ReportShareRoute? _route;

    /// <summary>
    /// Runs again whenever the route's Id changes while this component is reused, so each link is
    /// resolved afresh rather than only once on first render.
    /// </summary>
    protected override Task OnParametersSetAsync() => OpenAsync();

    /// <summary>(Re)opens the link — runs whenever the parameters are set and on retry.</summary>
    private async Task OpenAsync()
    {
        // Cleared first so a retry or a new Id shows the spinner again instead of the previous
        // error.
        _route = null;
        var route = await Shares.RouteAsync(Id);
        if (route.Path is { } path)
        {
            // A soft navigation that replaces this page in the history.
            Nav.NavigateTo(path, forceLoad: false, replace: true);
        }
        else if (route.SignIn)
        {
            // The sign-in address carries this Id so sign-in can return to the same link.
            Nav.NavigateTo(ReportShares.SignInPath(Id), forceLoad: false, replace: true);
        }
        else
        {
            // Only the error outcome is kept; the navigating branches leave it null, so the
            // spinner stays up until the page is replaced.
            _route = route;
        }
    }
}
