using JalsaLix.Waiter.Shared.Components.Dashboard;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The dashboard's alarms: each panel's alert rules (<see cref="DashboardPanel.Alerts"/>) checked
/// against the figures it loaded last. A panel reports after every load; the dashboard shows what
/// is breached on the tab it shows and hears when that changes.
/// </summary>
public sealed class DashboardAlertService
{
    private readonly Dictionary<DashboardPanel, List<string>> _breached = new();
    private readonly object _gate = new();

    /// <summary>Some panel's alarms changed.</summary>
    public event Action? Changed;

    /// <summary>
    /// Checks <paramref name="panel"/>'s rules against <paramref name="values"/> (its metrics by
    /// key; null when it has none). A rule is breached at or over its threshold (AtLeast) or under
    /// it (Below); a rule whose metric the panel no longer offers, or that it did not measure, is
    /// passed over, and so is every rule of a panel whose alerts are off.
    /// </summary>
    public void Report(DashboardPanel panel, IReadOnlyDictionary<string, decimal>? values)
    {
        var now = new List<string>();
        if (panel.AlertsActive() && values is not null)
            foreach (var rule in panel.Alerts!)
            {
                if (PanelAlertMetrics.Find(panel.Type, rule.Metric) is not { } metric
                    || !values.TryGetValue(rule.Metric, out var value)) continue;
                var breached = rule.Op == AlertOp.AtLeast ? value >= rule.Threshold : value < rule.Threshold;
                if (breached)
                    now.Add($"{Title(panel)}: {metric.Label} is {PanelAlertMetrics.Format(metric.Unit, value)}"
                        + $" ({(rule.Op == AlertOp.AtLeast ? "at least" : "below")} {PanelAlertMetrics.Format(metric.Unit, rule.Threshold)}).");
            }
        lock (_gate)
        {
            var before = _breached.TryGetValue(panel, out var b) ? b : [];
            if (before.SequenceEqual(now)) return;
            if (now.Count == 0) _breached.Remove(panel);
            else _breached[panel] = now;
        }
        Changed?.Invoke();
    }

    /// <summary>What is breached on <paramref name="panels"/>, in their order.</summary>
    public IReadOnlyList<string> For(IEnumerable<DashboardPanel> panels)
    {
        lock (_gate)
            return [.. panels.SelectMany(p => _breached.TryGetValue(p, out var b) ? b : [])];
    }

    private static string Title(DashboardPanel panel)
        => string.IsNullOrWhiteSpace(panel.Title) ? DashboardPanelCard.DefaultTitle(panel.Type) : panel.Title.Trim();
}
