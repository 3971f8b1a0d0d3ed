using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One column in an entity grid. Pass a typed cell-render fragment and the
/// matching helper below treats right-alignment / nowrap / smaller-text presentation for you.
/// </summary>
public sealed class EntityColumn<T>
{
    /// <summary>
    /// Both styles are built once on first read and then cached. That is valid because every input
    /// property is init-only and cannot change afterwards.
    /// </summary>
    private string _headerStyle;
    private string _cellStyle;
    /// <summary>
    /// This flag, not a null check, marks the cache as filled, because null is a legitimate built
    /// result when no style applies.
    /// </summary>
    private bool _stylesBuilt;

    /// <summary>
    /// Stable identifier for this column. Must be unique within the grid and
    /// stable across releases (renaming a key orphans the user's saved
    /// visibility choices).
    /// </summary>
    public required string Key { get; init; }

    public required string Label { get; init; }
    public required RenderFragment<T> Cell { get; init; }

    /// <summary>Optional. Falls back to <see cref="SortTag"/> when unset.</summary>
    public string SortField { get; init; }

    /// <summary>
    /// Optional alternative to <see cref="SortField"/> for sortable CUSTOM columns.
    /// Only set by <see cref="Custom"/> — text/num/date/int/long/bool
    /// helpers always wire SortField directly.
    /// </summary>
    public string SortTag { get; init; }

    public bool RightAlign { get; init; }
    public bool NoWrap { get; init; }
    public bool Small { get; init; }

    /// <summary>
    /// Pin this column to the left edge, so it stays in view while the rest of
    /// the grid scrolls horizontally.
    /// </summary>
    public bool Frozen { get; init; }

    /// <summary>
    /// Left-anchor what overflows the cell instead of centring it. Only for
    /// cells that are nowrap and that an operator reads from the left edge —
    /// a name, a number, a code.
    /// </summary>
    public bool Clip { get; init; }

    /// <summary>
    /// True when the column is visible by default. The column chooser checks this
    /// when a user has no saved Columns; everything is shown unless this is false.
    /// </summary>
    public bool DefaultVisible { get; init; } = true;

    /// <summary>
    /// True for columns that should appear in the column chooser as toggleable.
    /// Set false for permanent/identity columns (actions, primary id) so the user
    /// can always see them.
    /// </summary>
    public bool Hideable { get; init; } = true;

    /// <summary>
    /// Capability tokens this column needs to be usable. Empty means always available.
    /// </summary>
    public IReadOnlyList<string> Requires { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Null here means no style attribute is needed, rather than an empty string.
    /// </summary>
    public string HeaderStyle { get { EnsureStyles(); return _headerStyle; } }
    public string CellStyle { get { EnsureStyles(); return _cellStyle; } }

    private void EnsureStyles()
    {
        if (_stylesBuilt) return;
        // The capacity of 2 covers the alignment and wrap entries, which are all the header ever
        // gets. The cell may add a third.
        var styles = new List<string>(2);
        if (RightAlign)
            styles.Add("text-align:right");
        if (NoWrap)
            styles.Add("white-space:nowrap");
        // The header string is taken before the Small entry is appended. Headers keep full size
        // and opacity while the cells shrink, and alignment still matches.
        _headerStyle = styles.Count == 0 ? null : string.Join("; ", styles);
        // This entry holds two declarations in one string, so the join still yields valid CSS. For
        // example, RightAlign plus Small gives "text-align:right; font-size:0.78rem;
        // opacity:0.75".
        if (Small)
            styles.Add("font-size:0.78rem; opacity:0.75");
        _cellStyle = styles.Count == 0 ? null : string.Join("; ", styles);
        // This is set last, so an exception part-way through leaves the cache unfilled and the
        // next read rebuilds it.
        _stylesBuilt = true;
    }

    /// <summary>
    /// String column. <paramref name="get"/> returns the value to display (null renders as blank).
    /// Pass a sortField if the value maps straight onto an entity property.
    ///
    /// <para><paramref name="clip"/> left-anchors the text when the column is
    /// narrowed, instead of centring it. Use it only for nowrap cells that an
    /// operator reads from the left edge — a name, a number, a code.</para>
    /// </summary>
    public static EntityColumn<T> Text(string key, string label, Func<T, string> get,
        string sortField = null, bool small = false, bool defaultVisible = true, bool clip = false,
        params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField,
            Small = small, DefaultVisible = defaultVisible, Clip = clip,
            Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item) ?? ""),
        };

    /// <summary>
    /// There is no small option here, unlike Long. Both helpers right-align, and a null value
    /// renders as blank.
    /// </summary>
    public static EntityColumn<T> Int(string key, string label, Func<T, int?> get,
        string sortField = null, bool defaultVisible = true, params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField, RightAlign = true,
            DefaultVisible = defaultVisible, Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item)?.ToString() ?? ""),
        };

    public static EntityColumn<T> Long(string key, string label, Func<T, long?> get,
        string sortField = null, bool small = false, bool defaultVisible = true, params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField, RightAlign = true,
            Small = small, DefaultVisible = defaultVisible, Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item)?.ToString() ?? ""),
        };

    /// <summary>
    /// Numbers are right-aligned and nowrap so the digits line up and a figure never breaks across
    /// lines. The default "N2" gives group separators and two decimals in the current culture, so
    /// 1234.5 shows as 1,234.50 under en-US.
    /// </summary>
    public static EntityColumn<T> Num(string key, string label, Func<T, decimal?> get,
        string sortField = null, string format = "N2", bool defaultVisible = true, params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField, RightAlign = true, NoWrap = true,
            DefaultVisible = defaultVisible, Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item)?.ToString(format) ?? ""),
        };

    /// <summary>
    /// Dates are always small and nowrap. The default "d" is the culture's short date pattern.
    /// </summary>
    public static EntityColumn<T> Date(string key, string label, Func<T, DateTime?> get,
        string sortField = null, string format = "d", bool defaultVisible = true, params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField, NoWrap = true, Small = true,
            DefaultVisible = defaultVisible, Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item)?.ToString(format) ?? ""),
        };

    /// <summary>
    /// The getter is non-nullable, so false and missing both render blank and only true shows a
    /// tick.
    /// </summary>
    public static EntityColumn<T> Bool(string key, string label, Func<T, bool> get,
        string sortField = null, bool defaultVisible = true, params string[] requires) =>
        new()
        {
            Key = key, Label = label, SortField = sortField,
            DefaultVisible = defaultVisible, Requires = requires,
            Cell = item => builder => builder.AddContent(0, get(item) ? "✓" : ""),
        };

    /// <summary>Escape hatch for cells with custom formatting. You construct your own RenderFragment.</summary>
    public static EntityColumn<T> Custom(
        string key, string label, RenderFragment<T> cell, string sortField = null,
        string sortTag = null, bool rightAlign = false, bool noWrap = false, bool small = false,
        bool defaultVisible = true, bool hideable = true, bool clip = false,
        params string[] requires) =>
        new()
        {
            Key = key, Label = label, Cell = cell, SortField = sortField,
            SortTag = sortTag,
            RightAlign = rightAlign, NoWrap = noWrap, Small = small,
            DefaultVisible = defaultVisible, Hideable = hideable, Clip = clip,
            Requires = requires,
        };
}
