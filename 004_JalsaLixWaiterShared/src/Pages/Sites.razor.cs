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
    [Inject] private DirectorySession DirSession { get; set; } = null!;
    [Inject] private DirectorySitesService DirSites { get; set; } = null!;

    [SupplyParameterFromQuery] public string? ReturnUrl { get; set; }

    [SupplyParameterFromQuery(Name = "return")] public string? Return { get; set; }

    /// <summary>The signed-in account's sites at the Directory; null without an account.</summary>
    private List<Site>? _accountSites;
    private Dictionary<string, SiteStatusInfo> _status = new();
    private bool _statusLoaded;

    /// <summary>The account's sites and how each last reported in, to pick which this device keeps.</summary>
    protected override async Task OnInitializedAsync()
    {
        if (!DirSession.IsSignedIn || DirSession.IsLocalMode) return;
        var r = await DirSites.GetSitesAsync();
        if (!r.Ok) return;
        _accountSites = r.Sites;
        _status = (r.SiteStatus ?? []).ToDictionary(s => s.SiteId);
        _statusLoaded = r.SiteStatus is not null;
    }

    /// <summary>The account's sites this device keeps in its list.</summary>
    private IReadOnlyCollection<string> Kept => SiteStore.GetAll().Select(s => s.Id).ToHashSet();

    /// <summary>The ticked sites of the account are kept in this device's list, the others leave it.</summary>
    private void Keep(IReadOnlyCollection<string> ids)
    {
        SiteStore.Import(_accountSites!.Where(s => ids.Contains(s.Id)));
        foreach (var site in _accountSites!.Where(s => !ids.Contains(s.Id))) SiteStore.Remove(site.Id);
    }

    /// <summary>A group picked: the device keeps that group's sites.</summary>
    private void PickGroup(string groupId)
        => Keep(_accountSites!.Where(s => s.Groups.Any(g => g.Id == groupId)).Select(s => s.Id).ToHashSet());

    private string StatusLabel(Site site) => !_status.TryGetValue(site.Id, out var s) ? "Not known"
        : s.IsOnline ? "Online" : s.LastSeenUtc is { } seen ? $"Offline, last seen {seen.LocalDateTime:g}" : "Offline";

    private string StatusDot(Site site)
        => "display:inline-block; width:10px; height:10px; border-radius:50%; background:"
           + (_status.TryGetValue(site.Id, out var s) && s.IsOnline ? "#2e7d32;" : "#9e9e9e;");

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
