using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A button that opens a searchable list of items to tick. Items are told apart by
/// <see cref="ValueOf"/> and shown by <see cref="TextOf"/>; every tick hands the owner the whole
/// new selection through <see cref="SelectedValuesChanged"/>.
/// </summary>
public partial class MultiPickerMenu<TItem, TKey> : ComponentBase
{
    [Parameter] public IReadOnlyList<TItem> Items { get; set; } = [];
    [Parameter, EditorRequired] public Func<TItem, TKey> ValueOf { get; set; } = default!;
    [Parameter, EditorRequired] public Func<TItem, string> TextOf { get; set; } = default!;
    [Parameter] public IReadOnlyCollection<TKey> SelectedValues { get; set; } = [];
    [Parameter] public EventCallback<IReadOnlyCollection<TKey>> SelectedValuesChanged { get; set; }
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public string SearchPlaceholder { get; set; } = "Search";
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    /// <summary>Shown after an item's text (a status dot, say).</summary>
    [Parameter] public RenderFragment<TItem>? ItemExtra { get; set; }

    private string? _search;

    private IEnumerable<TItem> Shown => string.IsNullOrWhiteSpace(_search)
        ? Items
        : Items.Where(i => TextOf(i)?.Contains(_search.Trim(), StringComparison.CurrentCultureIgnoreCase) == true);

    /// <summary>Only selected values still among the items count.</summary>
    private int SelectedCount => Items.Count(i => SelectedValues.Contains(ValueOf(i)));

    private string ButtonText => Items.Count == 0 ? Label : $"{Label} ({SelectedCount}/{Items.Count})";

    private Task ToggleAsync(TItem item, bool on)
    {
        var set = new HashSet<TKey>(SelectedValues);
        if (on) set.Add(ValueOf(item)); else set.Remove(ValueOf(item));
        return SelectedValuesChanged.InvokeAsync(set);
    }

    /// <summary>All of the items now shown, or none of them; items hidden by the search keep their tick.</summary>
    private Task SetShownAsync(bool on)
    {
        var set = new HashSet<TKey>(SelectedValues);
        foreach (var i in Shown)
            if (on) set.Add(ValueOf(i)); else set.Remove(ValueOf(i));
        return SelectedValuesChanged.InvokeAsync(set);
    }
}
