using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Live sales for the panel's stores (those with a <c>ReportsBaseUrl</c>). The fetch and
/// render live in <see cref="LiveSalesTable"/>; this wraps them with the panel's site resolution.
/// </summary>
public class LiveSalesPanel : ComponentBase
{
    [Inject] private SiteStore Sites { get; set; } = default!;
    [Parameter] public DashboardPanel Config { get; set; } = default!;
    [Parameter] public int RefreshTick { get; set; }

    private List<Site> _stores = new();
    private bool _anySites;

    /// <summary>
    /// Recomputed on every parameter set, so a settings change or refresh tick picks up edits to
    /// the site list.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Only sites with a reports endpoint can be shown; this filtered list is what both the
        // empty-state wording and store selection draw from.
        var all = Sites.GetAll().Where(s => !string.IsNullOrWhiteSpace(s.ReportsBaseUrl)).ToList();
        // Distinguishes "nothing configured" from "nothing available" so the alert below can tell
        // the user which one to fix.
        _anySites = all.Count > 0;
        _stores = StoresFor(Config, all);
    }

    /// <summary>
    /// The panel's stores: <c>SiteGroupId</c> takes precedence; when set, the panel shows
    /// that group's member stores; else <c>SiteIds</c> = those stores; else none.
    /// </summary>
    internal static List<Site> StoresFor(DashboardPanel config, IReadOnlyList<Site> all)
        => !string.IsNullOrEmpty(config.SiteGroupId)
            ? all.Where(s => s.Groups.Any(g => g.Id == config.SiteGroupId)).ToList()
            : config.SiteIds is { Count: > 0 } ids
                ? all.Where(s => ids.Contains(s.Id)).ToList()
                : new List<Site>();

    /// <summary>
    /// An empty selection never reaches LiveSalesTable, so the table always gets at least one site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_stores.Count == 0)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Dense", true);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert => alert.AddContent(5,
                _anySites
                    ? "Pick a group or some stores in this panel's settings."
                    : "No stores with a reports endpoint are available.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<LiveSalesTable>(6);
        builder.AddComponentParameter(7, "Sites", _stores);
        // Passed through so each tick re-triggers the table's own fetch.
        builder.AddComponentParameter(8, "RefreshTick", RefreshTick);
        builder.AddComponentParameter(9, "Detail", Config.Size);
        builder.CloseComponent();
    }
}
