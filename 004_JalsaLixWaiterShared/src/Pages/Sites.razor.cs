using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// The sites this app knows (<see cref="SiteStore"/>): the one picked becomes the site the app
/// works with, then the app goes back to the page that sent it here (<c>sites?returnUrl=…</c>, or
/// <c>?return=…</c> from the sign-in routing), through the site's landing (<c>mode</c>) when nobody is
/// signed in.
/// </summary>
public partial class Sites
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;
    [Inject] private IAppStartMode StartMode { get; set; } = null!;

    [SupplyParameterFromQuery] public string? ReturnUrl { get; set; }

    [SupplyParameterFromQuery(Name = "return")] public string? Return { get; set; }

    /// <summary>The host of the site's service, to tell sites of the same name apart.</summary>
    private static string? Where(Site site)
        => Uri.TryCreate(site.ReportsBaseUrl, UriKind.Absolute, out var uri) ? uri.Authority : null;

    private void Pick(Site site)
    {
        // A sign-in belongs to the service it was made at: another site starts signed out.
        if (site.Id != SiteStore.GetSelectedId() && Session.Current is not null)
            Session.Logout();
        SiteStore.Apply(site, Api);
        var back = SignInReturn.ReturnPath(ReturnUrl ?? Return);
        // Nobody signed in yet: the site's landing signs the account in with its POS token (a
        // venue door at the site's own sign-in).
        Nav.NavigateTo(Session.Current is not null ? back ?? "backoffice"
            : $"mode?siteId={Uri.EscapeDataString(site.Id)}" + (back is null ? "" : "&return=" + Uri.EscapeDataString(back)), replace: true);
    }
}
