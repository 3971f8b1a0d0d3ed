namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One server-side sort a report list offers: the wire field it sorts by and the name the
/// dropdown shows.
/// </summary>
public sealed record ReportSortOption(string Field, string Label);
