using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>What a panel shows by default for its size, when its own settings leave it open.</summary>
public static class PanelMetrics
{
    /// <summary>A compact card has no room for a chart; bigger ones draw it unless switched off.</summary>
    public static bool DefaultChart(PanelSize size) => size != PanelSize.Compact;
}
