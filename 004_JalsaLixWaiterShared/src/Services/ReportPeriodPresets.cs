namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The report period menu, as data.</summary>
public static class ReportPeriodPresets
{
    public sealed record Calendar(string Label, string Phrase);
    public sealed record Eod(string Label, int NewestIndex, int Count);

    public static readonly IReadOnlyList<Calendar> CalendarPresets =
    [
        new("Today", "today"),
        new("Yesterday", "yesterday"),
        new("This week", "this week"),
        new("Last week", "last week"),
        new("This month", "this month"),
        new("Last month", "last month"),
    ];

    /// <summary>
    /// NewestIndex counts back from the latest closing (0), and Count is how many closings the
    /// window holds.
    /// </summary>
    public static readonly IReadOnlyList<Eod> EodPresets =
    [
        new("Latest EOD", 0, 1),
        new("Previous EOD", 1, 1),
        new("Last 7 EODs", 0, 7),
        new("Last 30 EODs", 0, 30),
    ];

    /// <summary>A calendar preset as concrete dates, or null when its phrase names no calendar span.</summary>
    public static (DateTime From, DateTime To)? Resolve(Calendar preset, DateTime today)
    {
        var period = PeriodPhrase.Parse(preset.Phrase, today);
        // An EOD phrase has no fixed dates, so it resolves to null here and belongs in the EOD
        // presets instead.
        return period is null || period.IsEod
            ? null
            : (period.From.Date, period.To.Date);
    }

    /// <summary>
    /// An EOD preset as an index window over the days on offer, or null when the offer is too short.
    /// </summary>
    public static (int NewestIndex, int OldestIndex)? Window(Eod preset, int available)
    {
        // Index 0 is the newest day, so a preset starting at or past the count of days has nothing
        // to show.
        if (preset.NewestIndex >= available)
            return null;

        // Clamped to what is on offer: "Last 30 EODs" with 12 days available gives window (0, 11);
        // "Previous EOD" with only 1 day gives null above.
        var oldest = Math.Min(preset.NewestIndex + preset.Count, available) - 1;
        return (preset.NewestIndex, oldest);
    }
}
