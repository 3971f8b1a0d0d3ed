using System.Text.Json;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The venues (sites) this app knows and the one it works with. The list and the choice are kept
/// in the app's storage, so a restart opens on the same site; applying a site also points the API
/// at that site's service.
/// </summary>
public sealed class SiteStore
{
    private const string SitesKey = "waiter.sites";
    private const string SelectedKey = "waiter.sites.selected";
    private readonly IAppStorage _storage;
    private List<Site>? _sites;
    private Site? _selected;

    public SiteStore(IAppStorage storage) => _storage = storage;

    /// <summary>
    /// The site a link opened the app at, to be told once (the sign-in guard shows and clears it);
    /// null when there is nothing to tell.
    /// </summary>
    public string? LinkNote { get; set; }

    /// <summary>Every known site, in the order they were added.</summary>
    public IReadOnlyList<Site> GetAll() => Sites;

    /// <summary>The known site with this id, or null.</summary>
    public Site? GetById(string id) => Sites.FirstOrDefault(s => s.Id == id);

    /// <summary>The site the app works with, or null before one was chosen.</summary>
    public Site? GetSelected()
    {
        // Until one is applied in this run: the site chosen in an earlier run, once it is known
        // (the list may be imported after the first look).
        if (_selected is null && _storage.GetString(SelectedKey) is { Length: > 0 } id) _selected = GetById(id);
        return _selected;
    }

    /// <summary>The id of <see cref="GetSelected"/>, or null.</summary>
    public string? GetSelectedId() => GetSelected()?.Id;

    /// <summary>
    /// Adds the sites, replacing a known one with the same id (a venue's name or address may have
    /// changed), and keeps the list.
    /// </summary>
    public void Import(IEnumerable<Site> sites)
    {
        var list = Sites;
        foreach (var site in sites)
        {
            var at = list.FindIndex(s => s.Id == site.Id);
            if (at >= 0) list[at] = site;
            else list.Add(site);
            if (_selected?.Id == site.Id) _selected = site;
        }
        _storage.SetString(SitesKey, JsonSerializer.Serialize(list));
    }

    /// <summary>Forgets the site with this id and keeps the list.</summary>
    public void Remove(string id)
    {
        if (Sites.RemoveAll(s => s.Id == id) > 0) _storage.SetString(SitesKey, JsonSerializer.Serialize(Sites));
    }

    /// <summary>Works with <paramref name="site"/> from now on, in this run and the next, and
    /// points <paramref name="api"/> at its service.</summary>
    public void Apply(Site site, JalsaLixApi api)
    {
        ApplyTransient(site, api);
        _storage.SetString(SelectedKey, site.Id);
    }

    /// <summary>Works with <paramref name="site"/> for this run only: the stored choice stays as it
    /// is (a browser tablet reached over the internet, say).</summary>
    public void ApplyTransient(Site site, JalsaLixApi api)
    {
        _selected = site;
        api.UseBaseUrl(site.ReportsBaseUrl);
    }

    private List<Site> Sites
    {
        get
        {
            if (_sites is not null) return _sites;
            var json = _storage.GetString(SitesKey);
            try { _sites = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<Site>>(json); }
            catch (JsonException) { _sites = null; }   // an unreadable list is started again
            return _sites ??= new List<Site>();
        }
    }
}
