using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Invisible route guard. On start-up and on every navigation, a protected page that lacks the
/// needed sign-in is redirected to that sign-in page. The redirect replaces the current history
/// entry.
/// </summary>
public class SignInGuard : ComponentBase, IDisposable
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private LocalHostMode Local { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private ITabletShell Tablet { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private DirectorySession DirSession { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// The redirect decision. It needs no page, so it can be tested. Given the base-relative path
    /// of the target and the current sign-in state, it returns the sign-in page to go to instead.
    /// It returns null when the page may load.
    /// </summary>
    public static string? SignInFor(string relativePath, WaiterSession session,
        DirectorySession dir, ITillShell till, ITabletShell tablet, SiteStore sites, LocalHostMode local)
    {
        // In local host mode the site id is fixed to "local" and no existence check is passed, so
        // stored sites play no part in the decision.
        return SignInReturn.SignInFor(relativePath, session.Current is not null,
            dir.IsSignedIn,
            till.IsTill || session.IsTablet || TabletGate.OpensTablet(tablet, dir),
            local.IsActive ? "local" : sites.GetSelected()?.Id,
            local.IsActive ? null : id => sites.GetById(id) is not null);
    }

    /// <summary>
    /// Shows the pending link note once after the first render, then clears it.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // The note is cleared before it is shown, so it appears once even if the guard renders
        // again.
        if (!firstRender || SiteStore.LinkNote is not { } link) return;
        SiteStore.LinkNote = null;
        Snackbar.Add($"Opened at {link} from the link.", Severity.Info);
    }

    protected override void OnInitialized()
    {
        // Checks the URL the app started on, since no LocationChanged event fires for it.
        Redirect(Nav.Uri);
        // Subscribed here and removed in Dispose so the guard does not keep running after it
        // leaves the tree.
        Nav.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => Redirect(e.Location);

    private void Redirect(string uri)
    {
        var target = SignInFor(Nav.ToBaseRelativePath(uri), Session, DirSession, Till, Tablet, SiteStore, Local);
        if (target is not null)
            Nav.NavigateTo(target, forceLoad: false, replace: true);
    }

    public void Dispose()
    {
        Nav.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
