using System.Linq;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// A built-in dashboard template: a tab layout (same JSON as the import file) plus
/// a banner text (headline, blurb). Selecting a template creates
/// a fresh, editable dashboard from the JSON.
/// </summary>
public sealed record DashboardTemplate(
    string Key,
    string Name,
    string TabName,
    string Blurb,
    string Json,
    // If true, live-sales and print-queue panels are seeded with the given stores.
    bool AllStores = false,
    // If true, the preview step is skipped.
    bool SkipPreview = false,
    // If true, the tab starts with no panels at all.
    bool Empty = false)
{
    /// <summary>
    /// Parses the JSON into a fresh editable layout with a new ID + the chosen name.
    /// <paramref name="storeIds"/> are the stores the live-sales and print-queue panels are seeded to.
    /// </summary>
    public DashboardLayout Create(string name, IReadOnlyList<string> storeIds)
    {
        // Unparseable JSON yields an empty layout instead of failing, so Create always returns a
        // layout.
        var dl = JalsaLix.Waiter.Shared.Services.DashboardLayoutService.TryParse(Json) ?? new DashboardLayout();
        // A new ID per call, so two dashboards made from the same template never share an ID.
        dl.Id   = DashboardLayout.NewId();
        dl.Name = name;
        if (AllStores)
            foreach (var p in dl.Panels.Where(p => p.Visible && p.Type
                         is Models.DashboardPanelType.LiveSales or Models.DashboardPanelType.PrintQueueStores))
                p.SiteIds = storeIds.ToList();   // LIVE SALES + PRINT QUEUE each own their store list
        return dl;
    }

    /// <summary>Panels only, for the preview grid.</summary>
    public DashboardLayout Sketch() =>
        JalsaLix.Waiter.Shared.Services.DashboardLayoutService.TryParse(Json) ?? new DashboardLayout();
}
