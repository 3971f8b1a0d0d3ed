namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The line a tablet shows about its own version against its service's: the two are released
/// together, so a difference in the first three parts is worth a word.
/// </summary>
public static class TabletVersionNote
{
    /// <summary>
    /// A note when the versions differ, or null when they match or either cannot be read. For
    /// example app "2.4.1" against service "2.5.0" says the tablet needs its update.
    /// </summary>
    public static string? For(string appVersion, string? serviceVersion)
    {
        if (Parse(appVersion) is not { } app || Parse(serviceVersion) is not { } service) return null;
        var order = app.CompareTo(service);
        if (order == 0) return null;
        return order < 0
            ? $"This tablet runs {app}, the site service {service}: update the tablet app."
            : $"This tablet runs {app}, newer than the site service's {service}: some things may not work until the service is updated.";
    }

    // Only major.minor.build count; a revision or a "-beta" suffix is ignored.
    private static Version? Parse(string? text)
    {
        var core = text?.Trim().Split('-', '+', ' ')[0];
        if (!Version.TryParse(core, out var v)) return null;
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
    }
}
