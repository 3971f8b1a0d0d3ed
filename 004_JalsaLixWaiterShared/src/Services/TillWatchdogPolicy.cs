using System;
using System.Collections.Generic;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Keeps a till copy alive. It does three things:
/// <list type="bullet">
/// <item>decides what an exit code means;</item>
/// <item>counts missed watchdog beats to spot a hung copy;</item>
/// <item>backs off when starts pile up.</item>
/// </list>
/// Whether a copy should start at all is <see cref="TillCopiesPolicy"/>'s business, not this class's.
/// <para>
/// A copy counts as hung only after it has beaten once and then missed <see cref="MissesBeforeHung"/> ticks in a row.
/// Before its first beat the copy is still starting up.
/// </para>
/// <para>
/// <b>Backoff:</b> once <see cref="StartsBeforeBackoff"/> starts fall inside <see cref="StreakWindow"/>, a start
/// waits. The wait begins at <see cref="FirstBackoff"/> and doubles each time, up to <see cref="MaxBackoff"/>.
/// </para>
/// </summary>
public sealed class TillWatchdogPolicy
{
    /// <summary>
    /// What to do after a copy has exited; OnExit picks one from the exit code.
    /// </summary>
    public enum Ended
    {
        /// <summary>Somebody asked this copy to close - restarting would be undoing them.</summary>
        Stop,

        /// <summary>Starts fresh, waits first if starts have been piling up.</summary>
        Restart,

        /// <summary>Another copy of this service was still running (exit code 4): wait, then restart.</summary>
        WaitThenRestart,
    }

    /// <summary>
    /// At one Tick of 2 seconds, 30 missed ticks in a row is about 60 seconds without a beat.
    /// </summary>
    public const int MissesBeforeHung = 30;
    /// <summary>
    /// Five starts inside StreakWindow are still allowed without waiting; the sixth waits
    /// FirstBackoff.
    /// </summary>
    public const int StartsBeforeBackoff = 5;

    /// <summary>
    /// OnTick treats a gap of more than two Ticks (4 seconds) between calls as a pause and resets
    /// the miss count.
    /// </summary>
    public static readonly TimeSpan Tick         = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan StreakWindow = TimeSpan.FromMinutes(10);
    public static readonly TimeSpan FirstBackoff = TimeSpan.FromSeconds(60);
    public static readonly TimeSpan MaxBackoff   = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Start times in UTC; pruned to StreakWindow on every StartsInWindow call, so the list does
    /// not grow past one window of starts.
    /// </summary>
    private readonly List<DateTime> _starts = [];
    private bool _beatSeen;
    private int _misses;
    private DateTime? _lastTickUtc;

    // ------------------------------------------------------------------ the decision
    
    public static TillWatchdogPolicy.Ended OnExit(int exitCode) => exitCode switch
    {
        TillExitCodes.Ok or TillExitCodes.NoRestart => Ended.Stop,
        TillExitCodes.StillRunning                  => Ended.WaitThenRestart,
        _                                           => Ended.Restart,
    };

    /// <summary>
    /// An exit code as text. Codes from 0 to 65535 are shown as numbers; anything else is shown as eight hex digits.
    /// </summary>
    public static string DescribeExitCode(int code)
        => code >= 0 && code <= 65535 ? code.ToString() : $"0x{(uint)code:X8}";

    /// <summary>One watchdog tick. True when a copy that has written before has now been missing too long.</summary>
    public bool OnTick(DateTime nowUtc, bool beat)
    {
        // A tick that arrives much later than Tick apart (device asleep or paused) was not a fair look,
        // so the miss count starts again instead of counting the gap.
        if (_lastTickUtc is { } previous && nowUtc - previous > Tick + Tick)
            _misses = 0;
        // Recorded before the beat check so the next gap is measured from this tick, whether or
        // not it beat.
        _lastTickUtc = nowUtc;
        
        if (beat)
        {
            _beatSeen = true;
            _misses = 0;
            return false;
        }

        // Never saw a beat - still starting up - so we don't know "hung".
        if (!_beatSeen)
            return false;

        // Hung is reported on every tick from the 30th miss on, until a beat or NewTill resets the
        // count.
        return ++_misses >= MissesBeforeHung;
    }

    /// <summary>
    /// A new copy counts its beats from nothing rather than carrying over the old copy's count, so it is treated as
    /// still starting until it beats.
    /// </summary>
    public void NewTill()
    {
        _beatSeen = false;
        _misses = 0;
        _lastTickUtc = null;
    }

    // ------------------------------------------------------------------ backoff

    /// <summary>
    /// How many starts fall inside <see cref="StreakWindow"/>, counted after pruning the older ones.
    /// </summary>
    public int StartsInWindow(DateTime nowUtc)
    {
        // Callers must pass UTC consistently with Started, or the age comparison is off by the
        // zone offset.
        _starts.RemoveAll(t => nowUtc - t > StreakWindow);
        return _starts.Count;
    }

    public TimeSpan WaitBeforeStart(DateTime nowUtc)
    {
        // Zero at exactly StartsBeforeBackoff starts, so five starts already in the window give a
        // 60 second wait before the sixth.
        var overLimit = StartsInWindow(nowUtc) - StartsBeforeBackoff;
        if (overLimit < 0)
            return TimeSpan.Zero;

        // Doubles per extra start: 0 over gives 60s, 1 gives 120s, 2 gives 240s, 3 or more is
        // capped at 300s. The exponent is capped at 10 so the power stays small whatever the
        // count.
        return TimeSpan.FromSeconds(Math.Min(
            FirstBackoff.TotalSeconds * Math.Pow(2, Math.Min(overLimit, 10)),
            MaxBackoff.TotalSeconds));
    }

    /// <summary>
    /// Only recorded starts count toward backoff, so the caller must call this for each start it
    /// makes.
    /// </summary>
    public void Started(DateTime nowUtc) => _starts.Add(nowUtc);
}
