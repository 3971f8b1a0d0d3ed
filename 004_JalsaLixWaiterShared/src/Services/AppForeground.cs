using System;

namespace JalsaLix.Waiter.Shared.Services
{
    /// <summary>
    /// Tracks whether the POS is in the <b>foreground</b> or the <b>background</b>, so background work
    /// (prefetch, sync, heavy refreshes) can wait until the app is back in front.
    /// </summary>
    public static class AppForeground
    {
        /// <summary>
        /// True while the POS is in the background (sleeping / tab hidden). False by default, so code
        /// that never hears from a host behaves as before.
        /// </summary>
        public static bool IsBackground { get; private set; }

        /// <summary>
        /// Raised (on the caller's thread) when the POS comes back to the foreground.
        /// </summary>
        public static event Action? Resumed;

        /// <summary>
        /// Move between background (true) and foreground (false). Raises <see cref="Resumed"/> when it
        /// comes back to the front. Repeating the same state is ignored.
        /// </summary>
        public static void SetBackground(bool background)
        {
            // The previous state is read before overwriting so that only a real transition can
            // raise Resumed.
            bool wasBackground = IsBackground;
            IsBackground = background;

            // Only background to foreground raises Resumed; entering the background or repeating a
            // state raises nothing.
            if (wasBackground && !background)
                Resumed?.Invoke();
        }

        /// <summary>
        /// Run <paramref name="action"/> now if the POS is in front, otherwise defer it until it resumes
        /// (fires at most once).
        /// </summary>
        public static void WhenInFront(Action action)
        {
            // In front, the action runs at once, on the caller's thread.
            if (!IsBackground)
            {
                action();
                return;
            }

            // The handler is declared first so the lambda can refer to itself and unsubscribe.
            Action? once = null;
            once = () =>
            {
                // The handler unsubscribes before running, so a resume raised from inside the
                // action cannot run it again.
                Resumed -= once;
                action();
            };
            Resumed += once;
        }
    }
}
