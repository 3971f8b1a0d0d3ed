/*
 * Rewrites the current base-relative URL into its main report route and navigates there during
 * initialisation, replacing the history entry. Map does the rewriting: it splits path from query,
 * keeps only allowed query parameters via Keep, and rebuilds the query string via Query.
 */
using JalsaLix.Waiter.Shared.Layout;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Dedicated pages for end-of-day users/orders/groups/voids and cashup users/orders/groups/voids/payments
/// were folded into the main report routes. End-of-day reports select their view via a <c>?view=</c> query
/// parameter. This page keeps those old URLs, and any bookmarks, working by redirecting them.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/eods/{Id:guid}/users")]
[Route("/reports/eods/{Id:guid}/orders")]
[Route("/reports/eods/{Id:guid}/groups")]
[Route("/reports/eods/{Id:guid}/groups/{GroupId:guid}")]
[Route("/reports/eods/{Id:guid}/voids")]
[Route("/reports/cashups/{Id:guid}/users")]
[Route("/reports/cashups/{Id:guid}/orders")]
[Route("/reports/cashups/{Id:guid}/groups")]
[Route("/reports/cashups/{Id:guid}/groups/{GroupId:guid}")]
[Route("/reports/cashups/{Id:guid}/voids")]
[Route("/reports/cashups/{Id:guid}/payments")]
public class LegacyReportRedirect : ComponentBase
{
    [Parameter] public Guid Id { get; set; }
    /// <summary>
    /// Bound by the group routes but not used by Map, so the group id is dropped from the target.
    /// </summary>
    [Parameter] public Guid GroupId { get; set; }

    [Inject] private NavigationManager Nav { get; set; }

    /// <summary>
    /// Replacing the history entry means Back skips this page instead of redirecting again.
    /// </summary>
    protected override void OnInitialized() => Nav.NavigateTo(Map(Nav.ToBaseRelativePath(Nav.Uri)), forceLoad: false, replace: true);

    public static string Map(string relativePath)
    {
        var split = relativePath.IndexOf('?'); var route = (split >= 0 ? relativePath[..split] : relativePath).Trim('/'); var query = split >= 0 ? relativePath[(split + 1)..] : "";
        // Anything shorter than four segments or not under "reports" falls back to the report
        // index.
        var segments = route.Split('/'); if (segments.Length < 4 || !Is(segments[0], "reports")) return "reports";
        if (Is(segments[1], "cashups")) return "reports/cashups/" + segments[2] + Query(Keep(query, "nr"));
        // Any second segment other than cashups is treated as end-of-day; e.g.
        // "reports/eods/X/groups/Y?started=a&nr=5" becomes
        // "reports/eods/X?nr=5&started=a&view=items".
        var keep = Keep(query, "nr", "started", "ended"); var view = segments[3].ToLowerInvariant() switch { "users" => "employees", "orders" => "orders", "groups" => "items", "voids" => "voids", _ => null }; if (view != null) keep.Add("view=" + view);
        return "reports/eods/" + segments[2] + Query(keep);
    }

    private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Names match case-insensitively, only the first pair per name is kept, and output follows the
    /// names' order, not the query's.
    /// </summary>
    private static List<string> Keep(string query, params string[] names) => names.SelectMany(n => query.Split('&', StringSplitOptions.RemoveEmptyEntries).Where(p => Is(p.Split('=')[0], n)).Take(1)).ToList();

    private static string Query(List<string> parts) => parts.Count == 0 ? "" : "?" + string.Join("&", parts);
}
