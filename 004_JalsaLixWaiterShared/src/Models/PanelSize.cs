namespace JalsaLix.Waiter.Shared.Models;

/// <summary>How much room a panel is given on the tile grid: a third, half or the full width.</summary>
public enum PanelSize { Compact, Normal, Large }
