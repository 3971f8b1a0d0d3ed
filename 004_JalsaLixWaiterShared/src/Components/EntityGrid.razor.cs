using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The table of a back-office list page. Items are one page of the server's sorted result; a
/// header click asks the page for another sort through <see cref="SortChanged"/> (the page
/// reloads from the server), so the grid never sorts or pages by itself.
/// </summary>
public partial class EntityGrid<T>
{
    /// <summary>The rows to show, in the order the server returned them.</summary>
    [Parameter] public IReadOnlyList<T> Items { get; set; } = Array.Empty<T>();

    /// <summary>The visible columns, already filtered by the page's column layout.</summary>
    [Parameter] public IReadOnlyList<EntityColumn<T>> Columns { get; set; } = Array.Empty<EntityColumn<T>>();

    /// <summary>The sort the items were loaded with; its column shows an arrow.</summary>
    [Parameter] public GridSort? Sort { get; set; }

    [Parameter] public EventCallback<GridSort> SortChanged { get; set; }

    [Parameter] public EventCallback<T> RowClick { get; set; }

    /// <summary>False turns row clicks off (read-only sessions) while keeping the callback set.</summary>
    [Parameter] public bool RowClickEnabled { get; set; } = true;

    /// <summary>The buttons of one row (edit, delete…), rendered in a last, unlabelled column.</summary>
    [Parameter] public RenderFragment<T>? RowActions { get; set; }

    [Parameter] public bool ShowRowActions { get; set; } = true;

    /// <summary>Render only the rows in view; for long pages (100+ rows).</summary>
    [Parameter] public bool Virtualize { get; set; }

    // Virtualize takes an ICollection, which a read-only list need not be.
    private ICollection<T> _rows = Array.Empty<T>();

    private bool ClickableRows => RowClickEnabled && RowClick.HasDelegate;

    private bool ActionsShown => ShowRowActions && RowActions is not null;

    protected override void OnParametersSet() =>
        _rows = Items as ICollection<T> ?? Items?.ToList() ?? (ICollection<T>)Array.Empty<T>();

    /// <summary>The field a header click sorts by; null for a column that can't be sorted.</summary>
    private static string? SortKey(EntityColumn<T> col) => col.SortField ?? col.SortTag;

    /// <summary>
    /// The first click on a column sorts it ascending; a click on the sorted column turns the
    /// direction round.
    /// </summary>
    private Task SortByAsync(EntityColumn<T> col)
    {
        var key = SortKey(col)!;
        var desc = Sort?.Field == key && !Sort.Desc;
        return SortChanged.InvokeAsync(new GridSort(key, desc, col.SortTag));
    }

    private Task ClickAsync(T item) => ClickableRows ? RowClick.InvokeAsync(item) : Task.CompletedTask;

    /// <summary>
    /// The column's own style plus what pinning and clipping need: a frozen column sticks to the
    /// left edge over a solid background, a clipped one cuts off its overflow at the right.
    /// </summary>
    private static string? Style(string? own, EntityColumn<T> col)
    {
        var parts = new List<string>(3);
        if (own is not null) parts.Add(own);
        if (col.Frozen) parts.Add("position:sticky; left:0; z-index:1; background:var(--mud-palette-surface)");
        if (col.Clip) parts.Add("overflow:hidden; text-overflow:ellipsis; text-align:left");
        return parts.Count == 0 ? null : string.Join("; ", parts);
    }
}
