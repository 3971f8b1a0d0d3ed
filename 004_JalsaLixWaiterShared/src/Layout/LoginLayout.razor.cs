/*
 * Lays out the sign-in and account pages and adapts them to the device: till, paired tablet or
 * ordinary browser. On tills and tablet-capable devices it listens for operator changes and sends
 * the device back to the point-of-sale screen when the operator signs off. Each parameter update
 * may force a full reload; otherwise it clears the point-of-sale flags and sends any pending crash
 * note. The event subscription made at start-up is removed in Dispose under the same device check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.Shared.Theme;

namespace JalsaLix.Waiter.Shared.Layout;

public partial class LoginLayout : LayoutComponentBase, IDisposable
{
    protected override void OnInitialized()
    {
        if (Till.IsTill || Tablet.CanPair || Tablet.InternetOnly)
            Session.OperatorChanged += OnOperatorChanged;
        ClientLog.FollowPage(Nav);
    }

    protected override void OnParametersSet()
    {
        // A forced load replaces the whole app, so the return skips the flag updates below.
        if (TabletGate.ReloadsAccountPage(Tablet, DirSession, Nav.ToBaseRelativePath(Nav.Uri)))
        {
            Nav.NavigateTo(Nav.Uri, forceLoad: true);
            return;
        }

        // Runs on every parameter update, so these flags are cleared whenever this layout is
        // shown.
        Look.OnPosScreen = false;
        ClientLog.OnPosScreen = false;
        ClientLog.SendPendingCrashNote();
    }

    // True while on a back-office page, in-site; the page lives in the rail's content.
    private bool Shell => IsBackOfficePage && Session.Current is not null && Session.CanEnterBackOffice;
    private bool IsBackOfficePage => BackOfficeNav.IsBackOfficePath(
        BackOfficeNav.PathOf(Nav.ToBaseRelativePath(Nav.Uri)));

    // The till's familiar KDS screen marks the provider wrapper with `till-familiar`.
    private string? ProviderClass =>
        Till.Familiar &&
        BackOfficeNav.PathOf(Nav.ToBaseRelativePath(Nav.Uri))
            .Equals("kds", StringComparison.OrdinalIgnoreCase)
            ? "till-familiar"
            : null;

    private void GoHome()
    {
        var site = SiteStore.GetSelected();
        // A selected site with Id 7 leads to "mode?siteId=7"; with no selected site, it leads to
        // "sites".
        Nav.NavigateTo(site is not null ? $"mode?siteId={site.Id}" : "sites");
    }

    /// <summary>
    /// The event may be raised outside the renderer's context, so the work is sent through
    /// InvokeAsync and the returned task is discarded.
    /// </summary>
    private void OnOperatorChanged() => _ = InvokeAsync(() =>
    {
        if (Till.IsKitchenScreen) return;
        if (!Till.IsTill && !Session.IsTablet) return;
        // Kitchen screens, and devices that are neither till nor tablet, never reach this check.
        if (Session.Operator is null
            && !Nav.ToBaseRelativePath(Nav.Uri).StartsWith("pos/", StringComparison.OrdinalIgnoreCase))
            Nav.NavigateTo("pos/restaurant");
    });

    public void Dispose()
    {
        if (Till.IsTill || Tablet.CanPair || Tablet.InternetOnly)
            Session.OperatorChanged -= OnOperatorChanged;
    }

    private async Task HandleSignOut()
    {
        // Tills and tablets do a local sign-out only; every other device also signs out of the
        // cloud account.
        if (Till.IsTill || Session.IsTablet)
        {
            TillSignOut.Run(Nav, Session);
            return;
        }

        await AccountSignOut.RunAsync(Nav, Session, DirSession, DirSites, Switch,
            Local.IsActive, signOutCloud: true);
    }

    /// <summary>
    /// Opens the connection dialog. A paired till or tablet only reports the host it is paired with.
    /// </summary>
    private async Task OpenConnection()
    {
        if (Till.IsTill)
        {
            Snackbar.Add($"This till is paired with {Till.ServiceBase}.", Severity.Info);
            return;
        }
        if (Session.IsTablet)
        {
            Snackbar.Add($"This tablet is paired with {Tablet.ServiceBase}.", Severity.Info);
            return;
        }
        var dialog = await DialogService.ShowAsync<LanModeDialog>("Connection",
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        // Waits until the dialog closes, then re-renders so any connection change shows.
        await dialog.Result;
        StateHasChanged();
    }
}
