namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What the caller of a long report wants to hear while the job runs. A report the service
/// answers at once never calls <see cref="OnProgress"/>.
/// </summary>
public sealed class ReportJobOptions
{
    /// <summary>
    /// Called with each change of the job's state. It may be called off the render thread, so a
    /// component repaints through InvokeAsync.
    /// </summary>
    public Action<ReportJobProgress>? OnProgress { get; init; }
}
