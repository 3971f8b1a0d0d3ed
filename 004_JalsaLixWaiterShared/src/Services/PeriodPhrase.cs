using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A period said in words ("last week", "last 7 days", "last 5 EODs"), read into dates or into a
/// count of end-of-days. <paramref name="From"/> and <paramref name="To"/> are whole days, both
/// included, and are left at default for an EOD period (<see cref="IsEod"/>).
/// <paramref name="Label"/> is how the period is shown; <paramref name="Phrase"/> is the
/// wording it was read from.
/// </summary>
public sealed record PeriodPhrase(DateTime From, DateTime To, string Label, string Phrase, EodSpan? Eod)
{
    /// <summary>The period is a count of end-of-days, not a span of dates.</summary>
    public bool IsEod => Eod is not null;

    static readonly Regex LastDays = new(@"^(?:the )?(?:last|past) (\d{1,3}) days?$", RegexOptions.CultureInvariant);
    static readonly Regex LastEods = new(@"^(?:the )?(?:last|past) (\d{1,3}) eods?$", RegexOptions.CultureInvariant);
    static readonly Regex OneEod = new(@"^eod #?(\d{1,9})$", RegexOptions.CultureInvariant);
    static readonly Regex NotWord = new(@"[^\p{L}\p{Nd}#]+", RegexOptions.CultureInvariant);

    /// <summary>
    /// The lower-case words of a text, split on spaces and punctuation; empty for a blank text.
    /// A search matches when every one of them is found.
    /// </summary>
    public static string[] Words(string text)
        => NotWord.Split((text ?? "").ToLowerInvariant()).Where(w => w.Length > 0).ToArray();

    /// <summary>
    /// Reads a whole phrase against <paramref name="today"/>, or null when it names no period.
    /// Weeks run Monday to Sunday; "this" periods end today.
    /// </summary>
    public static PeriodPhrase? Parse(string text, DateTime today)
    {
        var phrase = string.Join(' ', Words(text));
        var day = today.Date;
        var monday = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
        var month = new DateTime(day.Year, day.Month, 1);
        switch (phrase)
        {
            case "today": return Dates(day, day, "today", phrase);
            case "yesterday": return Dates(day.AddDays(-1), day.AddDays(-1), "yesterday", phrase);
            case "this week": return Dates(monday, day, "this week", phrase);
            case "last week": return Dates(monday.AddDays(-7), monday.AddDays(-1), "last week", phrase);
            case "this month": return Dates(month, day, "this month", phrase);
            case "last month": return Dates(month.AddMonths(-1), month.AddDays(-1), "last month", phrase);
            case "this year": return Dates(new DateTime(day.Year, 1, 1), day, "this year", phrase);
            case "last year": return Dates(new DateTime(day.Year - 1, 1, 1), new DateTime(day.Year - 1, 12, 31), "last year", phrase);
            case "this eod" or "last eod" or "latest eod" or "current eod":
                return new(default, default, "latest EOD", phrase, new EodSpan(1, null));
        }
        // "Last 7 days" includes today: today and the six days before it.
        if (LastDays.Match(phrase) is { Success: true } d && Number(d) is > 0 and var n)
            return Dates(day.AddDays(-(n - 1)), day, n == 1 ? "today" : $"last {n} days", phrase);
        if (LastEods.Match(phrase) is { Success: true } e && Number(e) is > 0 and var count)
            return new(default, default, count == 1 ? "latest EOD" : $"last {count} EODs", phrase, new EodSpan(count, null));
        if (OneEod.Match(phrase) is { Success: true } one)
            return new(default, default, $"EOD #{Number(one)}", phrase, new EodSpan(1, Number(one)));
        return null;
    }

    static PeriodPhrase Dates(DateTime from, DateTime to, string label, string phrase) => new(from, to, label, phrase, null);

    static int Number(Match m) => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
}
