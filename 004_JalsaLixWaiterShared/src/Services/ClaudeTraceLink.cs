using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The trace logs a support request takes along: the venue service asks its terminals for them
/// and says so in its result lines, one of which reads "… expected from N …" with the number of
/// machines whose logs are on their way.
/// </summary>
public static class ClaudeTraceLink
{
    static readonly Regex Expected = new(@"expected from (\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// How many machines the logs are expected from; 0 when no line says, so a reply without
    /// that line counts as nothing sent.
    /// </summary>
    public static int ExpectedFrom(IEnumerable<string>? lines)
        => lines?.Select(l => Expected.Match(l ?? ""))
               .Where(m => m.Success)
               .Select(m => int.TryParse(m.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0)
               .FirstOrDefault() ?? 0;
}
