using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>The sales-trend panel's settings, read the same way wherever the panel is linked from.</summary>
public static class SalesTrendPanel
{
    /// <summary>The days a trend covers when the panel sets none.</summary>
    public const int DefaultDays = 7;

    /// <summary>How many days, today included, the panel's trend covers.</summary>
    public static int DaysOf(DashboardPanel panel) => panel.TrendDays is int d && d > 0 ? d : DefaultDays;
}
