namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One suggestion of a report's find bar: the key of the row it leads to (handed back to
/// <see cref="IReportFindable.PrepareRowJumpAsync"/>) and the text the suggestion shows.
/// </summary>
public sealed record FindRow(string RowKey, string Text);
