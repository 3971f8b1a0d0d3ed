using System;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Auto-update the web app silently — only where the operator is idle and the page carries no unsaved
/// edits. Today that means the pre-sign-in order form.</summary>
public static class WebUpdateRule
{
    /// <summary>Quiet time before a pending update is applied on the order form.</summary>
    public static readonly TimeSpan IdleBeforeApply = TimeSpan.FromSeconds(60);

    /// <summary>How often to check for a new build on the order form.</summary>
    public static readonly TimeSpan WatchEvery = TimeSpan.FromSeconds(15);

    /// <summary>True when a freshly-published build may be silently applied right now.</summary>
    public static bool MayApplyNow(string relativePath, bool operatorSignedIn, TimeSpan idle)
    {
        // Query and fragment are dropped and surrounding slashes trimmed, so
        // "/pos/restaurant/?t=1#x" normalizes to "pos/restaurant"; a null path becomes empty and
        // never matches.
        var path = ((relativePath ?? "").Split('?', '#')[0]).Trim('/');
        // Exact match only, ignoring case: subpaths like "pos/restaurant/edit" stay excluded, and
        // idle exactly 60 seconds qualifies.
        return string.Equals(path, "pos/restaurant", StringComparison.OrdinalIgnoreCase)
               && !operatorSignedIn
               && idle >= IdleBeforeApply;
    }
}
