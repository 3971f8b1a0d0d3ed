using JalsaLix.Waiter.Shared.Models;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The look of a Reports panel's button grid, by the button size chosen for the panel: smaller
/// buttons sit more to a row and drop their one-line description.
/// </summary>
public static class ReportButtonsPanel
{
    public static (int Columns, int Height, Size Size, bool Subtitle) Metrics(PanelSize buttonSize) => buttonSize switch
    {
        PanelSize.Compact => (4, 40, Size.Small, false),
        PanelSize.Large => (2, 72, Size.Large, true),
        _ => (3, 56, Size.Medium, true),
    };

    /// <summary>The grid's inline style: equal columns that may shrink below their content.</summary>
    public static string GridStyle(int columns) =>
        $"display:grid; grid-template-columns:repeat({columns}, minmax(0, 1fr)); gap:8px;";
}
