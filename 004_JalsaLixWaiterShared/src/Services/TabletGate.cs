namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Two routing rules as pure functions over the shell's and the session's state: whether the
/// tablet home opens, and whether a path is an account page that reloads.
/// </summary>
public static class TabletGate
{
    /// <summary>
    /// Opens on a paired device, or on an internet-only device in the POS host; on an
    /// internet-only device only while nobody is signed in.
    /// </summary>
    public static bool OpensTablet(ITabletShell tablet, DirectorySession dir)
        => (tablet.IsPaired || tablet.InternetOnly && ModuleHost.Current == ModuleHost.Pos)
            && (!tablet.InternetOnly || string.IsNullOrEmpty(dir.UserName));

    /// <summary>
    /// Whether <paramref name="relativePath"/>, without query and fragment, is one of the account
    /// pages; only on an internet-only device in local mode.
    /// </summary>
    public static bool ReloadsAccountPage(ITabletShell tablet, DirectorySession dir,
                                             string? relativePath)
    {
        // Only an internet-only device in local mode treats account pages as reloading; everywhere
        // else this is false.
        if (!tablet.InternetOnly || !dir.IsLocalMode) return false;
        var path = relativePath ?? "";
        // Cutting at the first '?' or '#' means "signin?x=1" and "signin#top" both count as
        // "signin".
        var cut = path.IndexOfAny(['?', '#']);
        if (cut >= 0) path = path[..cut];
        // Only the first segment counts, so "/Sites/5/" gives "Sites", and an empty path gives "".
        var page = path.Trim('/').Split('/')[0];
        return AccountPages.Contains(page, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matching ignores case, so "Login" counts too.
    /// </summary>
    private static readonly string[] AccountPages =
        ["signin", "sites", "login", "mode"];
}
