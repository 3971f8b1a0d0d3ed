using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>The alertable measurements of one dashboard panel — what
/// "Get alerted when" can watch. Each metric fixes its own direction and
/// offers a single comparison (DefaultOp).</summary>
public sealed record AlertMetric(
    string Key, string Label, AlertUnit Unit, AlertOp DefaultOp, bool RepeatOnRise);

/// <summary>
/// Maps each panel to the metrics it can alert on and to its built-in rules. A metric key must be
/// unique within its panel, because Find matches on the key alone and takes the first hit.
/// </summary>
public static class PanelAlertMetrics
{
    /// <summary>The metrics a panel offers, in display order. Empty for
    /// panels with nothing to alert on.</summary>
    public static IReadOnlyList<AlertMetric> For(DashboardPanelType type) => type switch
    {
        DashboardPanelType.DeletedToday =>
        [
            new("voids.value", "Voided value", AlertUnit.Money, AlertOp.AtLeast, true),
            new("voids.count", "Voided items", AlertUnit.Count, AlertOp.AtLeast, true),
        ],
        DashboardPanelType.Refunds =>
        [
            new("refunds.value", "Refunded value", AlertUnit.Money, AlertOp.AtLeast, true),
            new("refunds.count", "Refunds", AlertUnit.Count, AlertOp.AtLeast, true),
        ],
        DashboardPanelType.Discounts =>
        [
            new("discounts.value", "Discount value", AlertUnit.Money, AlertOp.AtLeast, true),
            new("discounts.count", "Discounts", AlertUnit.Count, AlertOp.AtLeast, true),
        ],
        DashboardPanelType.AuditTrail =>
            [new("audit.risky", "Risky events", AlertUnit.Count, AlertOp.AtLeast, true)],
        // Sales, and how long the day has been left open.
        DashboardPanelType.TodaySales =>
        [
            new("sales.total", "Sales (total)", AlertUnit.Money, AlertOp.Below, false),
            new("eod.hours", "EOD open (hours)", AlertUnit.Hours, AlertOp.AtLeast, false),
        ],
        DashboardPanelType.ActiveOrders =>
        [
            new("orders.count", "Open orders", AlertUnit.Count, AlertOp.AtLeast, false),
            new("orders.oldest", "Oldest open order (minutes)", AlertUnit.Minutes, AlertOp.AtLeast, false),
        ],
        DashboardPanelType.OnShift =>
        [
            new("staff.count", "On shift now", AlertUnit.Count, AlertOp.AtLeast, false),
            new("staff.longest", "Longest shift (hours)", AlertUnit.Hours, AlertOp.AtLeast, false),
        ],
        DashboardPanelType.PrintQueue =>
        [
            new("print.failing", "Slips failing", AlertUnit.Count, AlertOp.AtLeast, false),
            new("print.abandoned", "Slips given up", AlertUnit.Count, AlertOp.AtLeast, true),
            new("print.waiting", "Oldest waiting slip (minutes)", AlertUnit.Minutes, AlertOp.AtLeast, false),
        ],
        DashboardPanelType.PrintQueueStores =>
        [
            new("stores.failing", "Stores with failing slips", AlertUnit.Count, AlertOp.AtLeast, true),
            new("stores.abandoned", "Stores with slips given up", AlertUnit.Count, AlertOp.AtLeast, true),
            new("stores.waiting", "Longest waiting slip (minutes)", AlertUnit.Minutes, AlertOp.AtLeast, false),
        ],
        _ => [],
    };

    /// <summary>
    /// Null when the panel lacks the key, including every key on a panel with no metrics. A stored
    /// rule whose metric is no longer offered resolves to null here.
    /// </summary>
    public static AlertMetric? Find(DashboardPanelType type, string key) =>
        For(type).FirstOrDefault(m => m.Key == key);

    /// <summary>The panel's built-in alert rules; null for panels that
    /// have none.</summary>
    public static List<PanelAlert>? DefaultRules(DashboardPanelType type) => type switch
    {
        // A single failing or given-up slip is enough to alert.
        DashboardPanelType.PrintQueue =>
        [
            new() { Metric = "print.failing", Op = AlertOp.AtLeast, Threshold = 1 },
            new() { Metric = "print.abandoned", Op = AlertOp.AtLeast, Threshold = 1 },
        ],
        DashboardPanelType.PrintQueueStores =>
        [
            new() { Metric = "stores.failing", Op = AlertOp.AtLeast, Threshold = 1 },
            new() { Metric = "stores.abandoned", Op = AlertOp.AtLeast, Threshold = 1 },
        ],
        _ => null,
    };

    /// <summary>A metric value for display. Money is 2dp, counts are whole,
    /// every other unit keeps one place.</summary>
    public static string Format(AlertUnit unit, decimal value) => unit switch
    {
        AlertUnit.Money => value.ToString("N2"),
        AlertUnit.Count => value.ToString("N0"),
        _ => value.ToString("0.#"),
    };

    /// <summary>How long ago a unix-utc instant was, in fractional hours.</summary>
    public static decimal HoursSince(ulong unixUtc) =>
        (decimal)(DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeSeconds((long)unixUtc)).TotalHours;

    /// <summary>How long ago a unix-utc instant was, in fractional minutes.</summary>
    public static decimal MinutesSince(ulong unixUtc) =>
        (decimal)(DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeSeconds((long)unixUtc)).TotalMinutes;
}
