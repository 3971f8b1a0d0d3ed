using System.Globalization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The optional times of day that narrow a date range. Without a From time a range starts at
/// 00:00 on its first day; without a To time it ends at 23:59 on its last, the last minute a
/// report filter reads.
/// </summary>
public sealed class ReportTimes
{
    static readonly TimeSpan LastMinute = new(23, 59, 0);

    public TimeSpan? From { get; set; }

    public TimeSpan? To { get; set; }

    /// <summary>True when either time is set, so the range is not whole days.</summary>
    public bool Any => From is not null || To is not null;

    /// <summary>The first moment of a range whose first day is <paramref name="date"/>.</summary>
    public DateTime Start(DateTime date) => date.Date + (From ?? TimeSpan.Zero);

    /// <summary>The last moment of a range whose last day is <paramref name="date"/>.</summary>
    public DateTime End(DateTime date) => date.Date + (To ?? LastMinute);

    /// <summary>
    /// Takes the times a link carries as HH:mm. A value that is absent or doesn't read as a time
    /// of day leaves that time as it is.
    /// </summary>
    public void FromLink(string? from, string? to)
    {
        if (Read(from) is { } f) From = f;
        if (Read(to) is { } t) To = t;
    }

    static TimeSpan? Read(string? text)
        => TimeSpan.TryParseExact(text?.Trim(), ["hh\\:mm", "h\\:mm"], CultureInfo.InvariantCulture, out var t)
           && t >= TimeSpan.Zero && t < TimeSpan.FromDays(1) ? t : null;
}
