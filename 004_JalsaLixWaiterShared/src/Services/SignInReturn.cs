using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Where to send someone once signed in, and back to a page they can see, as data.
/// A return path comes from the URL (`?return=…`), so it's entered rather than chosen: it has to
/// be one of the pages itself, not just something that looks like one.
/// </summary>
public static class SignInReturn
{
    // Pages that are a single route, and areas whose routes start with a prefix.
    private static readonly string[] Pages = { "backoffice", "reports", "my-cash", "kds", "ods", "authorize", "driver" };
    /// <summary>
    /// These end in '/', so "backoffice/x" matches as an area while "backofficex" does not. The
    /// bare page names are checked for exact equality in Pages.
    /// </summary>
    private static readonly string[] Areas = { "backoffice/", "reports/", "pos/", "driver/" };

    /// <summary>
    /// Reports is the fallback module. ModuleOf and TitleOf both use it when nothing else matches.
    /// </summary>
    public enum Module { BackOffice, Reports, Pos, Kds, Ods, Authorize, Driver }

    // A safe return path is a relative page with optional parameters: letters, numbers, `_`,
    // `-` and `/` for the page, then printable non-space characters for any `?…`, so nothing
    // that breaks out the way markup or a URL is written goes through.
    private static readonly Regex Shape = new(
        @"^[A-Za-z0-9][A-Za-z0-9_\-/]*(\?[!-~]*)?\z",
        RegexOptions.CultureInvariant);

    // A multisite page takes a shared-query filter written into its own URL (`?shared=<guid>`);
    // sending someone back there could show another store's data, so it's refused.
    private static readonly Regex SharedQuery = new(
        @"[?&]shared=",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>The site id a page's `?site=` pair names, in lower case, or null when there is
    /// none, more than one, or it isn't a site id. Anything after a `#` is ignored.
    /// </summary>
    public static string? SiteOf(string? relative)
    {
        // With no '?' there is no query, so a page without parameters names no site.
        if (string.IsNullOrEmpty(relative)) return null;
        var mark = relative.IndexOf('?');
        if (mark < 0) return null;
        // The '#' is searched for only after the '?', so a '#' that comes before the query is not
        // treated as the end of it.
        var end = relative.IndexOf('#', mark);
        var query = end < 0 ? relative[(mark + 1)..] : relative[(mark + 1)..end];

        // A site key given more than once is ambiguous, so it names no site.
        string? pick = null;
        // Empty pieces from "&&" or a trailing '&' are skipped. A key with no '=' still counts as
        // a site key, so a bare "site" followed by "site=x" is a duplicate and gives null.
        foreach (var part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!IsSiteKey(KeyOf(part))) continue;
            if (pick != null) return null;
            var eq = part.IndexOf('=');
            // A key with no value yields "", which fails IsSiteId, so the result is null.
            pick = eq < 0 ? "" : Uri.UnescapeDataString(part[(eq + 1)..]).Trim();
        }
        // Lower-casing lets ids that differ only in case compare equal as strings.
        return IsSiteId(pick) ? pick!.ToLowerInvariant() : null;
    }

    /// <summary>The name the URL carries for the site a page looks at.</summary>
    public const string SiteKey = "site";

    /// <summary>A site id: 32 hex digits.</summary>
    private static readonly Regex SiteIdShape = new(@"^[0-9a-fA-F]{32}\z", RegexOptions.CultureInvariant);

    public static bool IsSiteId(string? id) => id != null && SiteIdShape.IsMatch(id);

    /// <summary>The same page, without anything after a `#`, with its site filter replaced by
    /// `siteId`, or simply without the filter when `siteId` isn't a site id. Other parameters
    /// are kept.
    /// </summary>
    public static string WithSite(string page, string? siteId)
    {
        // The fragment is cut before the query is found, so a '?' inside the fragment is ignored.
        var hash = page.IndexOf('#');
        if (hash >= 0) page = page[..hash];

        var mark = page.IndexOf('?');
        var path = mark < 0 ? page : page[..mark];
        var pairs = mark < 0
            ? new List<string>()
            : page[(mark + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !IsSiteKey(KeyOf(p))).ToList();
        // The new site pair always goes last, after the other parameters, which keep their order.
        if (IsSiteId(siteId)) pairs.Add($"{SiteKey}={siteId!.ToLowerInvariant()}");
        return pairs.Count == 0 ? path : path + "?" + string.Join('&', pairs);
    }

    private static string KeyOf(string part)
    {
        var eq = part.IndexOf('=');
        return eq < 0 ? part : part[..eq];
    }

    // `site` spelled another way (escaped, padded, any case) is the same key.
    private static bool IsSiteKey(string key) =>
        Uri.UnescapeDataString(key).Trim().Equals(SiteKey, StringComparison.OrdinalIgnoreCase);

    /// <summary>The trimmed page, without anything after a `#`, when it's a safe place to send
    /// someone back to, or null when it isn't, and the caller should use its default.
    /// </summary>
    public static string? ReturnPath(string? ret)
    {
        // Null, empty and blank input all mean the caller should use its default.
        if (string.IsNullOrWhiteSpace(ret)) return null;

        // Anything after a `#` is dropped.
        var page = ret.Trim();
        var fragment = page.IndexOf('#');
        if (fragment >= 0) page = page[..fragment];

        // The shape is checked after the fragment is cut, so a fragment's content is never tested.
        // A leading '/', "//" or a scheme with ':' fails, because the first character must be a
        // letter or digit and ':' is not allowed in the path.
        if (!Shape.IsMatch(page)) return null;

        // Shared multisite reports and shared queries are refused.
        var path = BackOfficeNav.PathOf(page);
        // The shared-query test looks at the whole page, query included, because the shared filter
        // is carried as a parameter.
        if (path.StartsWith("reports/shared", StringComparison.OrdinalIgnoreCase)
            || SharedQuery.IsMatch(Uri.UnescapeDataString(page))) return null;

        // The page must be one of the known pages or areas, or a Back Office page.
        var onSite = Pages.Any(p => path.Equals(p, StringComparison.OrdinalIgnoreCase))
                     || Areas.Any(a => path.StartsWith(a, StringComparison.OrdinalIgnoreCase))
                     || BackOfficeNav.IsBackOfficePath(path);
        // What is returned is the trimmed page without its fragment, not the original input.
        return onSite ? page : null;
    }

    /// <summary>Which module a page belongs to: the host's own module when the host serves one,
    /// otherwise the page's area, and Reports by default.
    /// </summary>
    public static Module ModuleOf(string page)
    {
        // A host that serves one module decides it, whatever the page.
        var host = ModuleHost.Current;
        // The host is checked before the page, so on a single-module host the page's own path is
        // never looked at.
        if (host == ModuleHost.Dashboard) return Module.Reports;
        if (host == ModuleHost.BackOffice) return Module.BackOffice;
        if (host == ModuleHost.Pos) return Module.Pos;
        if (host == ModuleHost.Kds) return Module.Kds;
        if (host == ModuleHost.Ods) return Module.Ods;
        if (host == ModuleHost.Manager) return Module.Authorize;

        // The Back Office test comes first, so a path that is both a Back Office path and in
        // another area counts as BackOffice.
        var path = BackOfficeNav.PathOf(page);
        if (BackOfficeNav.IsBackOfficePath(path)) return Module.BackOffice;
        // "my-cash" belongs to the POS module even though it is a separate page.
        if (Is(path, "pos") || Is(path, "my-cash")) return Module.Pos;
        if (Is(path, "kds")) return Module.Kds;
        if (Is(path, "ods")) return Module.Ods;
        if (Is(path, "authorize")) return Module.Authorize;
        if (Is(path, "driver")) return Module.Driver;
        return Module.Reports;
    }

    /// <summary>
    /// The area must be followed by '/' or be the whole path, so "posx" does not match "pos".
    /// </summary>
    private static bool Is(string path, string area)
        => path.Equals(area, StringComparison.OrdinalIgnoreCase) ||
           path.StartsWith(area + "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>What the announce card says the user is being taken to.</summary>
    public static string TitleOf(string page) => SiteSwitch.TitleOf(page) ?? ModuleOf(page) switch
    {
        Module.BackOffice => "the Back Office",
        Module.Pos => "the POS",
        Module.Kds => "the KDS",
        Module.Ods => "the ODS",
        Module.Authorize => "Remote Authorization",
        Module.Driver => "Driver",
        _ => "the Dashboard",
    };

    /// <summary>Where a page's sign-in link goes, or null for none. There is none when signed in
    /// on the POS, on a device, or for a page this host doesn't serve. A Directory account goes
    /// to its site (or the site list) with the page as return path; a support request uses its
    /// own sign-in; the host's landing page gets the plain sign-in, and any other safe page the
    /// sign-in with a return path.
    /// </summary>
    public static string? SignInFor(string relativePath, bool posSignedIn, bool directorySignedIn, bool device,
        string? siteId = null, Func<string, bool>? knownSite = null)
    {
        // The host check comes before every other branch, so a Directory account gets no link
        // either for a page this host doesn't serve.
        if (posSignedIn || device || !ModuleHost.AllowsPath(relativePath)) return null;
        if (directorySignedIn)
        {
            // The return path is validated before any site is taken from it, so only a page that
            // passes ReturnPath can pick the site.
            var path = ReturnPath(relativePath);
            if (path == null) return null;
            // A site the page names replaces the chosen one when the account knows it; an
            // unknown one clears the choice.
            if (knownSite != null && SiteOf(path) is { } linked)
                siteId = knownSite(linked) ? linked : null;

            // With a site, go straight to it; otherwise to the list of sites.
            var escaped = Uri.EscapeDataString(path);
            // The return path is escaped as a whole, so its own '?' and '&' stay inside the return
            // value.
            return string.IsNullOrEmpty(siteId)
                ? $"sites?return={escaped}"
                : $"mode?siteId={Uri.EscapeDataString(siteId)}&return={escaped}";
        }

        // A support request gets its own sign-in ahead of the landing-page and return-path cases.
        var viaStore = SupportRequests.ReturnFor(relativePath);
        if (viaStore != null) return SupportRequests.SignInPath(viaStore);

        // The host's landing page signs in with no return path.
        var host = ModuleHost.Current;
        // Slashes are trimmed, so "/landing/" matches the host's landing page.
        if (host != null && relativePath.Trim('/').Equals(host.Landing, StringComparison.OrdinalIgnoreCase))
            return "signin";

        var target = ReturnPath(relativePath);
        return target == null ? null : $"signin?return={Uri.EscapeDataString(target)}";
    }

    /// <summary>Where a Directory account goes after signing in: the site the page names when the
    /// account has it, otherwise the selected site or its only one, with the page as return
    /// path; the site list when none fits.
    /// </summary>
    public static string AfterDirectorySignIn(string page, Models.Site? selected,
        IReadOnlyList<Models.Site> sites)
    {
        // A site id on the page makes the choice, matched against the account's own sites.
        var linked = SiteOf(page);
        // When the page names a site the account does not have, chosen is null and the user goes
        // to the site list. The selected site is not used as a fallback in that case.
        var chosen = linked != null
            ? sites.FirstOrDefault(s => string.Equals(s.Id, linked, StringComparison.OrdinalIgnoreCase))
            : selected ?? (sites.Count == 1 ? sites[0] : null);

        var escaped = Uri.EscapeDataString(page);
        return chosen != null
            ? $"mode?siteId={Uri.EscapeDataString(chosen.Id)}&return={escaped}"
            : $"sites?return={escaped}";
    }
}
