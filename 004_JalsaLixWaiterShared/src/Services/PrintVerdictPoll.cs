/*
 * Paces polling for a print verdict: six quick attempts 700 ms apart, then up to sixteen more a
 * second apart only while a waiting location is reported.
 */
namespace JalsaLix.Waiter.Shared.Services;

public static class PrintVerdictPoll
{
    public const int QuickPolls = 6;
    public const int QuickDelayMs = 700;
    public const int WaitingPolls = 16;
    public const int WaitingDelayMs = 1000;

    /// <summary>
    /// &amp;&amp; binds before ||, so attempts 6 to 21 continue only when waitingAt is set.
    /// </summary>
    public static bool More(int attempt, string? waitingAt)
        => attempt < QuickPolls || !string.IsNullOrWhiteSpace(waitingAt) && attempt < QuickPolls + WaitingPolls;

    public static int DelayMs(int attempt) => attempt < QuickPolls ? QuickDelayMs : WaitingDelayMs;

    public static string Queued(string what, string? waitingAt) => string.IsNullOrWhiteSpace(waitingAt)
        ? what + " queued for printing."
        : $"{what} queued at {waitingAt} - it prints when {waitingAt} picks it up.";
}
