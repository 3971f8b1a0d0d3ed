namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// One dashboard tab: its panels in display order, plus the id and name it is saved under.
/// The JSON of a saved or imported tab uses these property names.
/// </summary>
public class DashboardLayout
{
    /// <summary>The layout format the tab was written in.</summary>
    public int Version { get; set; } = 1;

    /// <summary>The tab's id; built-in tabs use fixed ids ("main", "classic").</summary>
    public string Id { get; set; } = "";

    /// <summary>The tab's own name; null for a built-in tab.</summary>
    public string? Name { get; set; }

    public List<DashboardPanel> Panels { get; set; } = new();

    /// <summary>A fresh id for a new tab, unique enough that two tabs never share one.</summary>
    public static string NewId() => Guid.NewGuid().ToString("N");
}
