using System.Globalization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Short text echoes of an applied report filter selection. Callers supply each axis's
/// display names in picker order; this module adds only separators and wording.
/// </summary>
public static class ReportFilterSummary
{
    /// <summary>A display chip: <b>Key</b> identifies the control behind it; <b>Text</b> is
    /// the bare value.</summary>
    public sealed record Chip(string Key, string Text);

    /// <summary>The list echo — "<c>Outlets: A, B</c>"; past two names, the count form
    /// <paramref name="manyFormat"/> so the line stays bounded. <paramref name="label"/>
    /// is the row label.</summary>
    public static string? Picks(IReadOnlyList<string> names, string label, string manyFormat) =>
        names.Count == 0 ? null
        : names.Count > 2
            ? string.Format(CultureInfo.CurrentCulture, manyFormat, names.Count)
            : label + ": " + string.Join(", ", names);

    /// <summary>Sales status: closed-only is not named; pending-only and any other
    /// combination are.</summary>
    public static string? Status(bool closed, bool pending) =>
        closed && !pending ? null : !closed && pending ? "Pending sales only" : "Closed + pending";

    /// <summary>Clock-in source type; null when both or neither are selected.</summary>
    public static string? ClockinType(bool clockInOut, bool breaks) =>
        clockInOut == breaks ? null : clockInOut ? "Clock In/Out only" : "Breaks only";

    /// <summary>Days: a contiguous Mon→Sun run of ≥ 3 days collapses to its first–last
    /// range ("Mon–Thu"); other days are listed. No days or all 7 days = null.</summary>
    public static string? Days(IReadOnlyCollection<DayOfWeek> days)
    {
        // Seven or more days means every day, which is shown the same as no day filter.
        if (days.Count == 0 || days.Count >= 7) return null;
        var parts = new List<string>();
        for (int i = 0; i < MondayFirst.Length;)
        {
            if (!days.Contains(MondayFirst[i])) { i++; continue; }
            int j = i;
            while (j + 1 < MondayFirst.Length && days.Contains(MondayFirst[j + 1])) j++;
            // Three-letter day names ("Mon…Sun").
            if (j - i + 1 >= 3) parts.Add(Short(MondayFirst[i]) + "–" + Short(MondayFirst[j]));
            else for (int k = i; k <= j; k++) parts.Add(Short(MondayFirst[k]));
            // Scanning resumes after the run, so no day is listed twice.
            i = j + 1;
        }
        return string.Join(", ", parts);
    }

    /// <summary>
    /// Uses the enum name, so abbreviations are English whatever the culture.
    /// </summary>
    private static string Short(DayOfWeek d) => d.ToString()[..3];

    /// <summary>Times of day: "HH:mm–HH:mm" time bands.</summary>
    public static string? Times(IEnumerable<(TimeSpan? From, TimeSpan? To)> ranges)
    {
        // Bands missing either end are skipped; if none remain, the result is null.
        var parts = ranges.Where(r => r.From is not null && r.To is not null)
            .Select(r => $"{r.From!.Value:hh\\:mm}–{r.To!.Value:hh\\:mm}").ToList();
        return parts.Count == 0 ? null : string.Join(", ", parts);
    }

    /// <summary>The summary's single line: the chips' texts in the caller's order, joined " · ".
    /// Empty when there are no chips.</summary>
    public static string Line(IEnumerable<Chip> chips)
        => string.Join(" · ", chips.Select(c => c.Text));

    private static readonly DayOfWeek[] MondayFirst =
        { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
          DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };
}
