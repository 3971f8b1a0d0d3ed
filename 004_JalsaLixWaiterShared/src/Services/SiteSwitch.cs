namespace JalsaLix.Waiter.Shared.Services;

/// The directory-staff site switch. Shared rather than kept inside a layout,
/// so the threshold, the allowlist of kept query keys, and the destination
/// resolution each live in exactly one place.
public sealed class SiteSwitch
{
    /// Offered only to a worker signed in to the directory, outside a till or
    /// a venue door, with more than one site to choose from.
    public static bool Offered(bool till, bool venueDoor, bool directorySignedIn, int sites)
        => !till && !venueDoor && directorySignedIn && sites > 1;

    /// The switch in flight: where to return, its title, and the site it
    /// was started from.
    public PendingSwitch? Pending { get; private set; }

    public void Begin(string returnUrl, string title, string fromSiteId)
        => Pending = new PendingSwitch(returnUrl, title, fromSiteId);

    /// A landing replaces the return URL and the origin site of the switch
    /// in flight, keeping its title.
    public void Landed(string url, string siteId)
    {
        // A landing with no switch in flight is ignored.
        if (Pending is { } p) Pending = p with { ReturnUrl = url, FromSiteId = siteId };
    }

    public void Clear() => Pending = null;
    public void Reset()
    {
        // Unlike Clear, also forgets the search text and the initial folder.
        Clear();
        Search = "";
        Initial = null;
    }

    /// The switch in flight, but only when it was started from the given site.
    public PendingSwitch? PendingFrom(string selectedSiteId)
        => Pending is { } p && !string.IsNullOrEmpty(selectedSiteId) && p.FromSiteId == selectedSiteId ? p : null;

    /// A folder to open the page on when it cannot be told from the address.
    public string? Initial { get; set; }

    /// Unsaved work the switch chrome cannot see: a page with a draft in hand
    /// registers a probe, and disposes it on leave, so a dirty flag cannot
    /// outlive the page that owned it.
    public IDisposable TrackUnsaved(Func<bool> isDirty)
    {
        _unsaved.Add(isDirty);
        return new Registration(() => _unsaved.Remove(isDirty));
    }
    /// <summary>
    /// Snapshots the list first, so a probe that disposes its registration while being asked does
    /// not break the enumeration.
    /// </summary>
    public bool HasUnsaved => _unsaved.ToList().Any(d => d());
    private readonly List<Func<bool>> _unsaved = new();

    private sealed class Registration(Action dispose) : IDisposable
    {
        private Action? _dispose = dispose;
        /// <summary>
        /// Runs the removal at most once; a second Dispose does nothing.
        /// </summary>
        public void Dispose() { _dispose?.Invoke(); _dispose = null; }
    }

    public string Search { get; set; } = "";

    /// Where a return URL lands on the new site: outside Back Office it is the
    /// Back Office home; a path carrying a row id (a GUID or "new") is cut back
    /// to the page above it; a page the worker cannot open there falls back to
    /// the home with a note.
    public static Destination Resolve(string returnUrl, Func<BackOfficeCap, bool> can, string siteName)
    {
        var rel = (returnUrl ?? "").Trim().TrimStart('/');
        var path = BackOfficeNav.PathOf(rel);
        if (!BackOfficeNav.IsBackOfficePath(path)) return new Destination("backoffice", null);
        var segments = path.Split('/');
        var idAt = segments.Length <= 2
            ? -1
            : Array.FindIndex(segments, 2, s => Guid.TryParse(s, out _) || s.Equals("new", StringComparison.OrdinalIgnoreCase));
        // Example: "backoffice/menu/items/<guid>/edit" has its id at index 3 and becomes
        // "backoffice/menu/items".
        var target = idAt < 0 ? path : string.Join('/', segments.Take(idAt));
        // A path naming no known page has no gate and goes through as it stands.
        if (Gate(target, can) is { } gate && !gate.Open)
            return new Destination("backoffice", $"{gate.Title} isn't open to you at {siteName} — showing the Back Office home.");
        // A cut path drops its whole query, since the kept keys belonged to the row page that was
        // cut away.
        var query = idAt < 0 ? KeptQuery(rel) : "";
        return new Destination(target + query, null);
    }

    /// Only the allowlisted query keys survive a switch.
    private static string KeptQuery(string rel)
    {
        var q = rel.IndexOf('?');
        if (q < 0) return "";
        // A fragment after the query is dropped, and so is any fragment when nothing is kept.
        var hash = rel.IndexOf('#', q);
        var query = hash >= 0 ? rel[(q + 1)..hash] : rel[(q + 1)..];
        var kept = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => KeptQueryKeys.Contains(Uri.UnescapeDataString(p.Split('=')[0])))
            .ToList();
        return kept.Count == 0 ? "" : "?" + string.Join('&', kept);
    }

    /// The page's title and whether the worker may open it; null when the
    /// path names no known page.
    private static (string Title, bool Open)? Gate(string path, Func<BackOfficeCap, bool> can)
    {
        var (own, tile, tileCap) = Closest(path);
        var title = TitleOf(own, tile);
        if (title is null) return null;
        // With no page of its own, both the tile group's capability and the tile's own capability
        // must hold; with pages, any one of the deepest pages is enough.
        var open = own.Count > 0 ? own.Any(l => can(l.Cap)) : can(tileCap) && can(tile!.Cap);
        return (title, open);
    }

    public static string? TitleOf(string path)
    {
        var (own, tile, _) = Closest(BackOfficeNav.PathOf(path));
        return TitleOf(own, tile);
    }

    private static string? TitleOf(List<BackOfficeLink> own, SettingsTile? tile)
    {
        // The tile's title wins only when its route is strictly longer than the deepest page's, so
        // on a tie the page wins.
        if (tile is null || (own.Count != 0 && tile.Route.Length <= own[0].Route.Length))
            return own.FirstOrDefault()?.Title;
        return tile.Title;
    }

    /// The deepest pages covering the path, and the deepest settings tile
    /// covering it with the capability its tile group needs.
    private static (List<BackOfficeLink> Own, SettingsTile? Tile, BackOfficeCap TileCap) Closest(string path)
    {
        var links = BackOfficeFnRoutes.ByFnnr.Values
            .Concat(BackOfficeFnRoutes.AllPages)
            .Where(l => BackOfficeNav.Covers(l.Route, path))
            .ToList();
        // Keeps every page that ties for the longest covering route, not just the first, so Gate
        // can open when any of them is allowed.
        var own = links.Count == 0 ? links : links.Where(l => l.Route.Length == links.Max(m => m.Route.Length)).ToList();
        var tile = BackOfficeFnRoutes.StoreSettingsTiles.Select(t => (Tile: t, Cap: BackOfficeCap.StoreSettings))
            .Concat(BackOfficeFnRoutes.SupportSettingsTiles.Select(t => (Tile: t, Cap: BackOfficeCap.SupportSettings)))
            .Where(x => BackOfficeNav.Covers(x.Tile.Route, path))
            .OrderByDescending(x => x.Tile.Route.Length)
            .FirstOrDefault();
        // With no covering tile, the default tuple gives a null tile and the default capability,
        // which TitleOf and Gate treat as no tile.
        return (own, tile.Tile, tile.Cap);
    }

    private static readonly HashSet<string> KeptQueryKeys = new(StringComparer.OrdinalIgnoreCase) { "section", "s" };

    public sealed record PendingSwitch(string ReturnUrl, string Title, string FromSiteId);

    public sealed record Destination(string Url, string? Note);
}
