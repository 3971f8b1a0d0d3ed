using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Lets the user show or hide the columns of a grid. The choice goes into <see cref="Layout"/>
/// (the page's loaded <see cref="ColumnLayout"/>), then <see cref="Changed"/> tells the page to
/// save it and rebuild its visible columns.
/// </summary>
public partial class ColumnPickerButton<T>
{
    /// <summary>Every column of the grid, shown or not.</summary>
    [Parameter] public IReadOnlyList<EntityColumn<T>> Columns { get; set; } = Array.Empty<EntityColumn<T>>();

    [Parameter] public ColumnLayout Layout { get; set; } = new();

    [Parameter] public EventCallback Changed { get; set; }

    private Task ToggleAsync(EntityColumn<T> col, bool shown)
    {
        Layout.Columns[col.Key] = shown;
        return Changed.InvokeAsync();
    }
}
