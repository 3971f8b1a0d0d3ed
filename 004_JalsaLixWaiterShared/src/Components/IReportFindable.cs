namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// What a report needs to offer a find bar: the suggestions for a text, and
/// the place each suggestion leads to.
/// </summary>
public interface IReportFindable
{
    /// <summary>What Find offers for this text, best first.</summary>
    IReadOnlyList<FindRow> Find(string q);

    /// <summary>Prepares the jump to the place a suggestion leads to.</summary>
    Task<RowJump> PrepareRowJumpAsync(string rowKey);

    /// <summary>The row's place, described in full.</summary>
    string Describe(string rowKey);

    /// <summary>
    /// Runs when the find results have changed.
    /// </summary>
    void FindChanged();
}
