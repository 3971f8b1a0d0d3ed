using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The way dates, times and EOD counts are written in a report link's query (from=, to=,
/// fromtime=, totime=, eod=), so the link a panel builds is the link a report page reads.
/// </summary>
public static class LinkDates
{
    /// <summary>How a date is written in a link: <c>2025-03-31</c>.</summary>
    public const string DateFormat = "yyyy-MM-dd";

    static readonly Regex LastEods = new(@"^\s*(\d{1,4})\s*eods\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>A link's date, or null when it is absent or not a date.</summary>
    public static DateTime? Parse(string? text)
        => DateTime.TryParseExact(text?.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : null;

    /// <summary>A time of day as a link writes it: <c>04:00</c>, 24-hour.</summary>
    public static string FormatTime(TimeSpan time)
        => $"{time.Hours:00}:{time.Minutes:00}";

    /// <summary>
    /// The n of an <c>{n}Eods</c> value ("the n newest EODs"), or null when the value is
    /// anything else, zero included.
    /// </summary>
    public static int? ParseLastEods(string? text)
        => text is not null && LastEods.Match(text) is { Success: true } m
           && int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) is var n and > 0 ? n : null;
}
