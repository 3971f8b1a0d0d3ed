using System;
using System.Diagnostics;

namespace JalsaLix.Waiter.Shared.Services
{
    // Tracks how long the current report has been shown for, with stop/resume semantics.
    //
    // `Begin()` starts a fresh run: it clears any restored value and restarts the clock from zero. `End()` pauses and `Resume()` continues,
    // so `TookMs` is the running total across stretches, not just the last one. `Restore()` replaces the clock with a fixed value
    // (or with nothing, when given null).
    public sealed class ReportRunClock
    {
        private readonly Stopwatch _watch = new Stopwatch();
        private bool _ran;
        private int? _restored;

        public void Begin()                     { _restored = null; _ran = true; _watch.Restart(); }
        public void Resume()                    => _watch.Start();
        public void End()                       => _watch.Stop();
        public void Restore(int? tookMs)        { _watch.Reset(); _ran = false; _restored = tookMs; }

        public int? TookMs
        {
            get
            {
                // A restored value wins over the stopwatch, even after Resume(), because only
                // Begin() or Restore() clears it.
                if (_restored is int fixedMs) return fixedMs;
                // Before any Begin(), or after Restore(null), the result is null, not zero.
                if (!_ran) return null;
                // ElapsedMilliseconds is a long, so it is clamped before the cast. Past
                // int.MaxValue (about 24.8 days) a plain cast would wrap to a negative number.
                return (int)Math.Min(int.MaxValue, _watch.ElapsedMilliseconds);
            }
        }
        public TimeSpan? Took => TookMs is int t ? TimeSpan.FromMilliseconds(t) : null;
    }
}
