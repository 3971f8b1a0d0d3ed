namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// One user's column choices for one grid, as <see cref="Services.GridColumnLayoutService"/>
/// stores them: which columns were shown or hidden, by column key.
/// </summary>
public class ColumnLayout
{
    /// <summary>Column key → shown. A column not listed here was never toggled.</summary>
    public Dictionary<string, bool> Columns { get; set; } = new();

    /// <summary>The user's choice for the column, or its default when never toggled, so a
    /// column added in a later release starts out as its default says.</summary>
    public bool IsVisible(string key, bool defaultVisible)
        => Columns.TryGetValue(key, out var shown) ? shown : defaultVisible;
}
