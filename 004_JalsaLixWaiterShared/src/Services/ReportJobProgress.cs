namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Where a long report job stands while it runs: the job's state as the service names it
/// (queued, running, done, error, gone) and a line a person can read, or null when there is
/// nothing to say.
/// </summary>
public sealed record ReportJobProgress(string State, string? Text);
