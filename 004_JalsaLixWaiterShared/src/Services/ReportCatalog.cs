using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The reports directory: the built-in report pages and the venue's report
/// sets, grouped under headings, each as an icon that opens its report.</summary>
public static class ReportCatalog
{
    /// <summary>Every built-in report page the directory lists, by heading: a route, the
    /// line said under its icon, and the extra words it is searched by.</summary>
    internal static readonly (string Heading, (string Route, string Blurb, string Words)[] Pages)[] PageGroups =
    [
        ("Sales",
        [
            ("reports/sales-summary-range", "Takings for any dates", "takings turnover revenue z read date range"),
            ("reports/eods", "Each business day's takings", "eod end of day z read business day"),
            ("reports/eod-range", "Sales day by day", "day by day business days eod range"),
            ("reports/product-mix", "What sold, item by item", "items sold best sellers"),
        ]),
        ("Staff",
        [
            ("reports/attendance", "Clock-ins and hours", "staff clock in clock out timesheet hours shifts"),
        ]),
        ("Voids and control",
        [
            ("reports/deleted-items", "Voided items and checks", "voids voided cancelled deleted"),
            ("reports/audit-trail", "Who did what, and when", "audit log actions history"),
        ]),
        ("Cash and payments",
        [
            ("reports/cashups", "Drawer cash-ups",
                "cash up cashup drawer till float banking payments"),
        ]),
        ("Open orders",
        [
            ("reports/orders", "Open and parked orders right now", "open orders checks tables parked"),
        ]),
        ("Several stores",
        [
            ("reports/live-sales", "Every store's sales right now", "stores branches group live"),
            ("reports/sales-comparison", "Stores side by side", "stores branches compare"),
            ("reports/growth-comparison", "This period against the last", "stores growth compare"),
        ]),
        ("Classic lists (old app)",
        [
            ("reports/classic/employees", "Sales per employee", "old app classic staff waiters"),
            ("reports/classic/eods", "Business days, the old app's way", "old app classic eod takings"),
            ("reports/classic/voids", "Voided items", "old app classic deleted"),
            ("reports/classic/groups", "Sales per item group", "old app classic groups"),
            ("reports/classic/cashups", "Drawer cash-ups", "old app classic cash up"),
        ]),
        (MorePages,
        [
            ("backoffice/sets", "Every report your venue has set up", "report sets all reports"),
            ("reports/shared", "Report links you have shared", "share links"),
        ]),
    ];

    /// <summary>True for a built-in report page the groups above name but the application no
    /// longer has, which a link to it skips as the directory does.</summary>
    public static bool IsGone(string route) =>
        PageGroups.Any(g => g.Pages.Any(p => p.Route == route))
        && BackOfficeFnRoutes.ReportsHomePages.All(p => p.Route != route);

    /// <summary>The heading the pages a venue set up are filed under.</summary>
    public const string VenueSection = "Your venue's reports";

    /// <summary>The heading the built-in pages with no place of their own in the
    /// groups above are filed under.</summary>
    public const string MorePages = "More pages";

    /// <summary>One heading and its icons, in the order the page shows them.</summary>
    /// <param name="Venue">True for the venue's own report sets; the heading is then the
    /// set's name.</param>
    public sealed record Group(string Heading, bool Venue, IReadOnlyList<Entry> Entries);

    /// <summary>Builds the directory from the pages the application has left and the
    /// report sets the back office has configured.</summary>
    /// <remarks>Home pages the groups above do not name go under <see cref="MorePages"/>,
    /// each page is listed only once, and a route the application no longer has is
    /// skipped.</remarks>
    public static IReadOnlyList<Group> Build(IEnumerable<ReportSet_Api> sets)
    {
        // Venue sets come after every built-in heading, in the order the back office returns them.
        var groups = new List<Group>();
        // Shared across all headings, so a route named in two groups shows only under the first,
        // and the sweep under More pages picks up only what is still unlisted.
        var listed = new HashSet<string>(StringComparer.Ordinal);

        foreach (var (heading, pages) in PageGroups)
        {
            var entries = new List<Entry>();
            foreach (var (route, blurb, words) in pages)
            {
                // A route the application no longer has finds no link and is skipped, so the list
                // above can name pages that have gone.
                var link = BackOfficeFnRoutes.ReportsHomePages.FirstOrDefault(p => p.Route == route);
                // The null check comes first so a missing route is never added to the listed set.
                if (link is null || !listed.Add(route)) continue;

                entries.Add(PageEntry(link, blurb, words));
            }

            // Every page the list above has left, under the heading that admits it.
            if (heading == MorePages)
                foreach (var page in BackOfficeFnRoutes.ReportsHomePages)
                    if (listed.Add(page.Route))
                        entries.Add(PageEntry(page, null, ""));

            // A heading whose pages have all gone or were listed earlier is left out rather than
            // shown empty.
            if (entries.Count > 0) groups.Add(new Group(heading, false, entries));
        }

        // A null set list gives a directory of built-in pages only.
        foreach (var set in sets ?? Enumerable.Empty<ReportSet_Api>())
        {
            // Fresh per set: the same report may appear in two sets, but only once within one; the
            // first copy with a name wins.
            var seen = new HashSet<Guid>();
            var entries = (set.reportset_reports ?? new List<Report_Api>())
                .Where(r => !string.IsNullOrWhiteSpace(r.report_name) && seen.Add(r.report_id))
                .Select(r => new Entry(
                    r.report_name.Trim(),
                    BackOfficeFnRoutes.ReportTypeIcon(r.report_type),
                    null,
                    BackOfficeFnRoutes.ReportTypeWords(r.report_type),
                    ReportButtonFor(r)))
                .ToList();

            // An empty set has no icon to show, so it is left out.
            if (entries.Count == 0) continue;

            // Two sets with the same name give two groups with the same heading; they are not
            // merged.
            var name = string.IsNullOrWhiteSpace(set.reportset_name) ? "Reports" : set.reportset_name.Trim();
            groups.Add(new Group(name, true, entries));
        }

        return groups;
    }

    /// <summary>The directory with only the icons the current text matches — one group can
    /// become empty and is dropped from the result. Blank text matches everything.</summary>
    public static IReadOnlyList<Group> Search(IReadOnlyList<Group> groups, string? query)
    {
        // A null separator splits on any whitespace, so "  eod   z " gives the two terms "eod" and
        // "z".
        var terms = (query ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0) return groups;

        return groups
            .Select(g => g with
            {
                Entries = g.Entries.Where(e =>
                {
                    // A venue group's heading is searchable so typing a set's name finds all its
                    // reports; built-in headings are not, as "Sales" would match every icon under
                    // it.
                    var hay = $"{e.Name} {e.Hint} {e.Words} {(g.Venue ? g.Heading : "")}";
                    // Every term must appear somewhere, in any order and case; "cash old" matches
                    // the classic cash-ups page but not the newer one.
                    return terms.All(t => hay.Contains(t, StringComparison.OrdinalIgnoreCase));
                }).ToList(),
            })
            .Where(g => g.Entries.Count > 0)
            .ToList();
    }

    /// <summary>One icon: its name, its icon, the line under it, the words it is searched
    /// by, and the button that opens its report.</summary>
    public sealed record Entry(string Name, string Icon, string? Hint, string Words, ReportButton Button);

    public static ReportButton PageButton(BackOfficeFnRoutes.ReportLink page)
        => new() { Route = page.Route, ReportName = page.Title };

    public static ReportButton ReportButtonFor(Report_Api report) => new()
    {
        ReportId = report.report_id,
        ReportName = report.report_name,
        ReportType = report.report_type,
    };

    /// <summary>A built-in page, searched by its own words plus any keywords registered
    /// for its route.</summary>
    private static Entry PageEntry(BackOfficeFnRoutes.ReportLink page, string? hint, string words)
    {
        // Keywords registered for the route are appended after the catalog's own words; a route
        // with none keeps just its words, which may be empty.
        var allWords = !BackOfficeFnRoutes.SearchKeywords.TryGetValue(page.Route, out var keywords)
            ? words
            : words + " " + keywords;
        return new Entry(page.Title, page.Icon, hint, allWords, PageButton(page));
    }
}
