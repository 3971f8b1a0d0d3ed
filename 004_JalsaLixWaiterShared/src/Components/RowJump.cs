namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Where a find suggestion leads once the report has made the row visible: the element to
/// scroll to, or null when the row is no longer in the report.
/// </summary>
public sealed record RowJump(string? ElementId);
