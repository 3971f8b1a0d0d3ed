using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// Where an account lands at a site (<c>mode?siteId=…[&amp;return=…]</c>): the site becomes the one
/// the app works with, the app signs in at its service with a POS token the Directory mints for
/// it (the account's own venue user there), and then goes on to <c>?return=</c> or offers the
/// modules that sign-in opens. A venue door (local mode) signs in at the site's own sign-in
/// instead.
/// </summary>
public partial class Mode
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;
    [Inject] private DirectorySession DirSession { get; set; } = null!;
    [Inject] private DirectorySitesService DirSites { get; set; } = null!;

    [SupplyParameterFromQuery] public string? SiteId { get; set; }

    /// <summary>The page to go on to; only a page of the app's own is followed (<see cref="SignInReturn.ReturnPath"/>).</summary>
    [SupplyParameterFromQuery(Name = "return")] public string? Return { get; set; }

    private Site? _site;
    private bool _busy;
    private string? _error;

    /// <summary>One module the sign-in may open: its name, icon and landing page.</summary>
    private sealed record Module(string Title, string Icon, string Page);

    /// <summary>The modules this host serves and the site's sign-in may enter.</summary>
    private List<Module> Modules
    {
        get
        {
            var modules = new List<Module>();
            if (Session.CanEnterBackOffice && ModuleHost.AllowsModule("backoffice"))
                modules.Add(new("Back Office", Icons.Material.Filled.Settings, "backoffice"));
            if (Session.CanEnterPos && ModuleHost.AllowsModule("pos"))
                modules.Add(new("POS", Icons.Material.Filled.PointOfSale, "pos/restaurant"));
            if (Session.CanViewReports && ModuleHost.AllowsModule("reports"))
                modules.Add(new("Dashboard", Icons.Material.Filled.Assessment, "reports"));
            return modules;
        }
    }

    private string? Back => SignInReturn.ReturnPath(Return);

    protected override Task OnParametersSetAsync() => EnterAsync();

    private Task RetryAsync() => EnterAsync();

    private async Task EnterAsync()
    {
        _error = null;
        _site = string.IsNullOrEmpty(SiteId) ? null : SiteStore.GetById(SiteId);
        if (_site is null)
        {
            Nav.NavigateTo("sites" + (Back is { } b ? "?return=" + Uri.EscapeDataString(b) : ""), replace: true);
            return;
        }
        // A till or tablet is bound to its site and signed in as itself.
        if (Session.IsTill || Session.IsTablet)
        {
            Nav.NavigateTo("pos/restaurant", replace: true);
            return;
        }
        // A sign-in belongs to the service it was made at: another site starts signed out.
        if (_site.Id != SiteStore.GetSelectedId() && Session.Current is not null)
            Session.Logout();
        SiteStore.Apply(_site, Api);

        if (Session.Current is null)
        {
            if (string.IsNullOrEmpty(DirSession.UserName))
            {
                // A venue door signs in at the site; a web app whose Directory sign-in is gone (a
                // new tab or restart) signs in there again first.
                if (DirSession.IsLocalMode) SignInAtSite();
                else Nav.NavigateTo("signin" + (Back is { } b ? "?return=" + Uri.EscapeDataString(b) : ""), replace: true);
                return;
            }
            _busy = true;
            try
            {
                var token = await DirSites.GetPosTokenAsync(_site.Id);
                if (token.Status == PosTokenStatus.NotSignedIn)
                {
                    Nav.NavigateTo("signin" + (Back is { } b ? "?return=" + Uri.EscapeDataString(b) : ""), replace: true);
                    return;
                }
                if (!token.IsOk)
                {
                    _error = token.Error;
                    return;
                }
                var r = await Session.DirectorySignInAsync(token.Token!);
                if (!r.Success)
                {
                    _error = r.Error;
                    return;
                }
            }
            finally
            {
                _busy = false;
            }
        }

        // replace: Back from the page does not come back here.
        if (Back is { } page)
            Nav.NavigateTo(page, replace: true);
        else if (Modules is [var only])
            Nav.NavigateTo(only.Page, replace: true);
    }

    /// <summary>The site's own sign-in (PIN, or user name and password), back to the same place.</summary>
    private void SignInAtSite()
        => Nav.NavigateTo("login" + (Back is { } b ? "?returnUrl=" + Uri.EscapeDataString(b) : ""), replace: true);
}
