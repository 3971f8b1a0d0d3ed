namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Sort state for one column. <paramref name="Field"/> names the sorted column;
/// <paramref name="Tag"/> carries an optional custom sort tag.
/// </summary>
public sealed record GridSort(string Field, bool Desc = false, string Tag = null);
