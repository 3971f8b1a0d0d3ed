namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Pure decision logic for the hardware / browser Back button (see
/// <see cref="NavigationHistory"/>). Pulled out of the service so the rules can be asserted
/// without a WAF/MAUI host; the service owns the navigation-manager + session side-effects.
/// </summary>
public static class HardwareBackRules
{
    /// <summary>
    /// Pages reachable only through a forward action, and full-screen flows whose own
    /// STEP 0 handles Back. On a cold launch the visited stack can open on one of these,
    /// so they are never used as a Back fallback target.
    /// </summary>
    public static bool IsNeverBackTarget(string path)
    {
        var p = Normalize(path);
        // The exact names are matched with `is`, which compares case-sensitively, while the
        // prefixes ignore case. The "" entry covers the root and null.
        return p is "" or "login" or "signin" or "sites" or "start" or "till"
            || p.StartsWith("pos/settle/", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("pos/order/", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("pos/split/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Top-level pages: when the current page is one of these, back should minimise the app
    /// instead of falling back to an earlier screen. Only consulted when a non-empty stack
    /// exists; a cold launch with no stack still minimises immediately.
    /// </summary>
    public static bool StaysOn(string path)
    {
        return Normalize(path) is "login" or "sites" or "start" or "signin" or "till"
            or "mode" or "pos/restaurant" or "";
    }

    /// <summary>
    /// Index of the visited page Back should land on — the most recent one we passed
    /// through that is still a legitimate destination — or -1 if there is none. An empty
    /// stack means there is nothing in the app to go back to, so the caller should close
    /// the app; a non-empty stack all of whose entries are non-destinations means back
    /// goes nowhere, which is also a close.
    /// </summary>
    public static int FallbackIndex(IReadOnlyList<string> visited)
    {
        if (visited.Count == 0)
        {
            return -1;
        }

        var current = visited[^1];
        // A top-level current page closes the app even when earlier entries exist.
        if (StaysOn(current))
        {
            return -1;
        }
        // Walks from the entry before the current one back to the oldest, skipping repeats of the
        // current page. For ["tables", "pos/order/5", "menu?x=1", "menu"], index 2 is the same
        // page and index 1 is never a target, so the result is 0 ("tables").
        for (var i = visited.Count - 2; i >= 0; i--)
        {
            var candidate = visited[i];
            if (!SamePage(candidate, current) && !IsNeverBackTarget(candidate))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>Path of the fallback destination, or null when there is none.</summary>
    public static string? FallbackTarget(IReadOnlyList<string> visited)
    {
        var i = FallbackIndex(visited);
        return i >= 0 ? visited[i] : null;
    }

    /// <summary>
    /// Null compares equal to "" and to "/".
    /// </summary>
    public static bool SamePage(string? a, string? b) =>
        string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

    private static string Normalize(string? path)
    {
        var p = path ?? "";
        var q = p.IndexOfAny(['?', '#']);
        if (q >= 0)
        {
            p = p[..q];
        }
        // Cuts at the first '?' or '#', then trims slashes at both ends, so "/pos/order/7/?x=1"
        // becomes "pos/order/7".
        return p.Trim('/');
    }
}
