namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A dedicated <see cref="HttpClient"/> for report/export calls with an infinite timeout, so
/// long-running reports never trip the framework's default 100 s while caller cancellation
/// still aborts the request.
/// </summary>
public sealed class ReportHttpClient : HttpClient
{
    /// <summary>Infinite timeout; caller cancellation still aborts.</summary>
    public ReportHttpClient() => Timeout = System.Threading.Timeout.InfiniteTimeSpan;

    /// <summary>Builds on the given handler; same infinite timeout.</summary>
    public ReportHttpClient(HttpMessageHandler handler) : base(handler)
        => Timeout = System.Threading.Timeout.InfiniteTimeSpan;
}
