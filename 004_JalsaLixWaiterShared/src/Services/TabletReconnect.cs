using System;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Keeps a DISCONNECTED tablet reconnecting without a human in the middle. It nags the service on
/// a steady cadence, and slows to a quiet rhythm only once an outage has lasted long. The service
/// may be down for a while (a reboot, a power cut, being carried to another room over Wi‑Fi), and
/// the tablet should be back soon after it is reachable again. It has no clock and no random
/// source of its own except the two handed in, so one policy serves every port of the app.
/// </summary>
public sealed class TabletReconnect
{
    /// <summary>Misses in a row before a saved address is written off and the area is searched again.</summary>
    public const int MissesBeforeSearch = 2;

    /// <summary>The gap between searches while the outage is still short.</summary>
    public static readonly TimeSpan SearchEvery = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Extra delay, up to this, added to <see cref="SearchEvery"/> per search, so that tablets that
    /// lose the service at the same instant do not all search in lockstep.
    /// </summary>
    public static readonly TimeSpan SearchJitter = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Past this much outage since the first miss, searches fall back to
    /// <see cref="SearchEveryInLongOutage"/>.
    /// </summary>
    public static readonly TimeSpan LongOutage = TimeSpan.FromMinutes(10);

    /// <summary>The quiet rhythm once <see cref="LongOutage"/> has passed.</summary>
    public static readonly TimeSpan SearchEveryInLongOutage = TimeSpan.FromMinutes(5);

    /// <summary>The shortest gap between two manual searches.</summary>
    public static readonly TimeSpan ManualSearchGap = TimeSpan.FromSeconds(10);

    private readonly TimeProvider _clock;
    private readonly Random _random;
    /// <summary>
    /// Counts only misses since the last Reached; Missed has no upper bound, so a very long outage
    /// could in principle wrap the int.
    /// </summary>
    private int _misses;
    /// <summary>
    /// Set by the first miss only, so the long-outage test in Searched measures from the start of
    /// the outage, not the latest miss.
    /// </summary>
    private DateTimeOffset? _firstMiss;
    private DateTimeOffset? _lastSearch;
    /// <summary>
    /// Starts at zero, so the first automatic search after enough misses is never held back;
    /// Searched then sets the real gap.
    /// </summary>
    private TimeSpan _gap;

    public TabletReconnect(TimeProvider? clock = null, Random? random = null)
    {
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared;
    }

    /// <summary>Consecutive misses since the service was last reached.</summary>
    public int Misses => _misses;

    /// <summary>The pinged saved address did not answer.</summary>
    public void Missed()
    {
        _misses++;
        // The ??= keeps the earliest miss; later misses must not move the start of the outage
        // forward.
        _firstMiss ??= _clock.GetUtcNow();
    }

    /// <summary>The service answered — the misses and the last search are forgotten.</summary>
    public void Reached()
    {
        _misses = 0;
        _firstMiss = null;
        // Clearing the last search lets the next outage search as soon as it reaches
        // MissesBeforeSearch, with no leftover gap.
        _lastSearch = null;
    }

    /// <summary>
    /// May the reconnect broadcast now? A manual retry — the "Search again" button — only waits out
    /// <see cref="ManualSearchGap"/>. Otherwise two things must both have happened: enough straight
    /// misses, and the current nag gap having passed since the last broadcast.
    /// </summary>
    public bool MaySearch(bool manual)
    {
        var now = _clock.GetUtcNow();
        if (manual)
            return _lastSearch is not { } lastSearch || now - lastSearch >= ManualSearchGap;

        // With MissesBeforeSearch = 2, one missed ping never triggers a broadcast.
        if (_misses < MissesBeforeSearch) return false;
        return _lastSearch is not { } last || now - last >= _gap;
    }

    /// <summary>A disconnect broadcast went out — and the next gap is drawn for the stretch to come.</summary>
    public void Searched()
    {
        var now = _clock.GetUtcNow();
        _lastSearch = now;
        // Gap example: early on it is 60 s plus 0–15 s of jitter, so 60 to 75 s; once 10 minutes
        // have passed since the first miss it is a flat 5 minutes with no jitter.
        _gap = _firstMiss is { } first && now - first >= LongOutage
            ? SearchEveryInLongOutage
            : SearchEvery + TimeSpan.FromMilliseconds(_random.NextDouble() * SearchJitter.TotalMilliseconds);
    }

    /// <summary>The pause before the next retry: 10, 20 or 30 seconds as the outage grows, each give or take a fifth.</summary>
    public static TimeSpan RetryDelay(TimeSpan outage, Random random)
    {
        // Bands: under 1 minute of outage gives 10 s, under 5 minutes 20 s, anything longer 30 s.
        var baseSeconds = outage < TimeSpan.FromMinutes(1) ? 10.0
            : outage < TimeSpan.FromMinutes(5) ? 20.0 : 30.0;
        // The factor runs from 0.8 up to just under 1.2, so a 20 s base gives 16 to 24 s.
        return TimeSpan.FromSeconds(baseSeconds * (0.8 + 0.4 * random.NextDouble()));
    }
}
