namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// How a waiter action waits on the spooler's answer, and how it survives one that doesn't.
/// A FIRST send waits the full <see cref="FirstSendCap"/>; each RESEND waits the shorter
/// <see cref="RetrySendCap"/>, spaced <see cref="RetryDelay"/> apart, at most
/// <see cref="MaxRetries"/> times.
/// </summary>
public sealed class PosSendPolicy
{
    /// <summary>The caller's wait on the FIRST send.</summary>
    public TimeSpan FirstSendCap { get; init; } = TimeSpan.FromSeconds(15);
    /// <summary>The caller's wait on every RESEND: shorter, so a dead spooler shows at 8 s, not 15.</summary>
    public TimeSpan RetrySendCap { get; init; } = TimeSpan.FromSeconds(8);
    /// <summary>
    /// The gap between one missed attempt and its resend.
    /// </summary>
    public TimeSpan RetryDelay { get; init; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Resends after the first send. With the defaults, the worst case is 15 + 10 + 8 + 10 + 8 = 51
    /// s.
    /// </summary>
    public int MaxRetries { get; init; } = 2;
    /// <summary>No answer within this: a dim "sending…" note, never an overlay.</summary>
    public TimeSpan SlowAfter { get; init; } = TimeSpan.FromSeconds(2);

    /// <summary>Raised before each RETRY wait: attempt #number and the countdown until it.</summary>
    public Action<int, TimeSpan>? Waiting { get; init; }
    /// <summary>Raised after every completed attempt (client diagnostics).</summary>
    public Action<int, bool, int?, long>? Sent { get; init; }
    /// <summary>No answer within <see cref="SlowAfter"/> (true), and false when that attempt
    /// ends after the note rose.</summary>
    public Action<bool>? Slow { get; init; }

    /// <summary>The call carries an operation id the server dedups on.</summary>
    public bool ReplaySafe { get; init; }

    /// <summary>
    /// StopWaiting may come from another thread than the waiting send, so the flag is read fresh
    /// each time.
    /// </summary>
    private volatile bool _stopRequested;
    private TaskCompletionSource? _stop;

    /// <summary>
    /// With no listener or no delay there is nothing to time, so a shared no-op instance is
    /// returned.
    /// </summary>
    internal IDisposable WatchSlowSend() =>
        Slow is null || SlowAfter <= TimeSpan.Zero ? NoWatch.Instance : new SlowWatch(this);

    /// <summary>The HTTP timeout for the next send, when set.</summary>
    internal TimeSpan? SendCap { get; set; }
    /// <summary>The POST's attempts, FIRST included (a retry is only an attempt the first missed).</summary>
    public int Sends { get; private set; }
    /// <summary>True once a retry wait ran out and a RESEND is due.</summary>
    public bool Resent { get; private set; }

    /// <summary>
    /// Cut the retry wait short: the current and every later retry wait ends without a resend.
    /// </summary>
    public void StopWaiting()
    {
        _stopRequested = true;
        // When no wait is running, the flag alone makes the next wait return false.
        _stop?.TrySetResult();
    }

    /// <summary>True when the outcome is genuinely unknown — the case only an idempotency key makes
    /// safe to repeat: a caller TIMEOUT (408 or no answer) and 5xx, spooler down; never a client STOP (499).</summary>
    public static bool IsUnknownOutcome(bool success, int? httpStatus) =>
        !success && httpStatus != CancelledStatus &&
        (httpStatus is null or TimedOutStatus or >= 500);

    /// <summary>The client's timeout/cancel status codes (both deliberate, never refusals).</summary>
    public const int TimedOutStatus = 408;
    public const int CancelledStatus = 499;

    internal void NoteSent(int attempt, bool success, int? status, long ms)
    {
        Sends++;
        Sent?.Invoke(attempt, success, status, ms);
    }

    /// <summary>
    /// Sleeps until the next retry, announcing the wait.
    /// Returns false when it is stopped or cancelled first.
    /// </summary>
    internal async Task<bool> WaitBeforeResendAsync(int resendNr, CancellationToken ct)
    {
        // Checked before Waiting fires, so a stopped policy never announces a countdown.
        if (_stopRequested || ct.IsCancellationRequested) return false;
        Waiting?.Invoke(resendNr, RetryDelay);
        // Asynchronous continuations keep StopWaiting's TrySetResult from running the waiter
        // inline on the caller's thread.
        _stop = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // Catches a stop that arrived before _stop existed, when the `?.` in StopWaiting found
        // nothing to complete.
        if (_stopRequested) return false;
        var delay = Task.Delay(RetryDelay, ct);
        // WhenAny does not throw when the delay is cancelled by ct. The cancelled delay is caught
        // by IsCanceled below.
        var first = await Task.WhenAny(delay, _stop.Task);
        _stop = null;
        // Every check must pass before a resend is allowed: the delay finished first, without a
        // cancel or a stop.
        if (first != delay || delay.IsCanceled || _stopRequested || ct.IsCancellationRequested)
            return false;
        Resent = true;
        return true;
    }

    /// <summary>Fires <see cref="Slow"/>(true) after <see cref="SlowAfter"/> unless disposed first.</summary>
    private sealed class SlowWatch : IDisposable
    {
        private readonly PosSendPolicy _policy;
        private readonly CancellationTokenSource _cts = new();
        private int _raised;

        public SlowWatch(PosSendPolicy policy) { _policy = policy; _ = RunAsync(); }

        private async Task RunAsync()
        {
            try { await Task.Delay(_policy.SlowAfter, _cts.Token); }
            catch (OperationCanceledException) { return; }
            // Guards a cancel that lands just as the delay completes.
            if (_cts.IsCancellationRequested) return;
            // The flag records that true was raised, so Dispose lowers the note exactly once.
            Interlocked.Exchange(ref _raised, 1);
            // A throwing handler must not fault this fire-and-forget task.
            try { _policy.Slow?.Invoke(true); } catch { }
        }

        /// <summary>
        /// Cancels, then falls the signal back IF it already rose — a screen must never
        /// keep a "slow" note after its send completes.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            // Exchange to 0 lets only one caller see the 1, so false is never raised twice, and
            // never raised without a preceding true.
            if (Interlocked.Exchange(ref _raised, 0) == 1)
                try { _policy.Slow?.Invoke(false); } catch { }
            _cts.Dispose();
        }
    }

    private sealed class NoWatch : IDisposable
    {
        public static readonly NoWatch Instance = new();
        public void Dispose() { }
    }
}
