using System.Globalization;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>How store code displays report values.</summary>
public static class SectionFormat
{
    /// <summary>Parses "39h 20m" -- the SAME text <see cref="HoursMinutes"/> writes. False when it is no duration; "39" alone is a plain number of hours and stays one.</summary>
    public static bool TryParseHoursMinutes(string? text, out TimeSpan value)
    {
        value = TimeSpan.Zero;
        var t = text?.Trim();
        if (string.IsNullOrEmpty(t)) return false;
        // A leading minus is taken off before parsing and applied at the end, matching the "-"
        // that HoursMinutes writes for a negative span.
        var negative = t.StartsWith('-');
        if (negative) t = t[1..];
        var h = t.IndexOf('h');
        // Needs at least one hour digit before the "h" and must end in "m", so "39" and "h 20m"
        // are rejected.
        if (h <= 0 || !t.EndsWith('m')) return false;
        var rest = t[(h + 1)..^1].Trim();
        // "12h 5m" is no clock; two digits is what HoursMinutes writes and all a timesheet needs.
        if (rest.Length != 2 || !int.TryParse(t[..h], NumberStyles.None, CultureInfo.InvariantCulture, out var hours)
            || !int.TryParse(rest, NumberStyles.None, CultureInfo.InvariantCulture, out var minutes) || minutes > 59) return false;
        // NumberStyles.None accepts digits only, so a sign or separator inside the hours or
        // minutes fails the parse; "39h 20m" gives 39:20:00.
        value = new TimeSpan(hours, minutes, 0);
        if (negative) value = value.Negate();
        return true;
    }

    /// <summary>34 minutes shown as "0h 34m", 75 as "1h 15m". The minute is two digits, so a 12-hour shift reads "12h 00m" and not "12h 0m".</summary>
    public static string HoursMinutes(TimeSpan t)
        => t < TimeSpan.Zero
            ? "-" + HoursMinutes(-t)
            // NON-breaking space: "1h 05m" must never come apart when its cell wraps.
            : $"{(int)t.TotalHours}h\u00A0{t.Minutes:00}m";
}
