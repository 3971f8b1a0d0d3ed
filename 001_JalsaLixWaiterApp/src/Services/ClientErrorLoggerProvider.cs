using Microsoft.Extensions.Logging;

namespace JalsaLix.Waiter.App.Services;

/// <summary>
/// Writes the errors the app logs (a component that throws, a failed render) and the exceptions of
/// tasks nobody awaited to the copy's own log (till.log), where a PC without a console keeps them.
/// </summary>
public sealed class ClientErrorLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new ErrorLogger(categoryName);

    public void Dispose()
    {
    }

    /// <summary>Logs the exception of a task nobody observed, instead of losing it.</summary>
    public static void WatchUnobservedTasks()
    {
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            TillHost.Log("Unobserved task error: " + TillCrashLog.Describe(e.Exception));
            e.SetObserved();
        };
    }

    private sealed class ErrorLogger(string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error && logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }
            TillHost.Log($"{logLevel} in {category}: {formatter(state, exception)}"
                + (exception is null ? "" : " - " + exception.Message + " - " + TillCrashLog.Describe(exception)));
        }
    }
}
