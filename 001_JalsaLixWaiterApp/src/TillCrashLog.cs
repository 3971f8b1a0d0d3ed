namespace JalsaLix.Waiter.App;

/// <summary>
/// Describes an exception on a single line for the till's log. 24.02.2026
/// </summary>
/// <remarks>
/// Each exception in the chain is named with its first frames, each frame by its declaring
/// type and method.
/// </remarks>
internal static class TillCrashLog
{
    private const int FramesPerException = 6;

    /// <summary>
    /// The exception and up to three inner ones, outermost first, on one line.
    /// </summary>
    public static string Describe(Exception? ex)
    {
        if (ex is null) return "an unknown error";
        var parts = new List<string>();
        // Stops after four parts, the outer exception plus three inner ones.
        for (var e = ex; e is not null && parts.Count < 4; e = e.InnerException)
        {
            parts.Add($"{e.GetType().FullName} at {Frames(e)}");
        }
        return string.Join(" <- ", parts);
    }

    private static string Frames(Exception e)
    {
        try
        {
            var frames = new System.Diagnostics.StackTrace(e, fNeedFileInfo: false).GetFrames()
                .Take(FramesPerException)
                .Select(f => { var m = f.GetMethod(); return m is null ? "?" : $"{m.DeclaringType?.FullName}.{m.Name}"; })
                .ToList();
            // An exception that was never thrown has no frames.
            return frames.Count == 0 ? "(no stack)" : string.Join(" < ", frames);
        }
        catch
        {
            return "(no stack)"; // a describer never throws
        }
    }
}
