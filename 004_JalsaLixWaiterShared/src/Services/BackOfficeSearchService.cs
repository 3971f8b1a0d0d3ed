using System.Globalization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The Back Office search: what it finds is opened as a report link, so the period it read is
/// written into that link the way the report pages read it back.
/// </summary>
public sealed class BackOfficeSearchService
{
    /// <summary>
    /// The query part a period adds to a report link, starting with "&amp;": <c>&amp;eod={n}Eods</c>
    /// for the n newest EODs, <c>&amp;eod={nr}</c> for one EOD by number, otherwise
    /// <c>&amp;from=…&amp;to=…</c> in <see cref="LinkDates.DateFormat"/>.
    /// </summary>
    public static string PeriodSuffix(PeriodPhrase period) => period.Eod switch
    {
        { Nr: { } nr } => "&eod=" + nr.ToString(CultureInfo.InvariantCulture),
        { } span => $"&eod={span.Count.ToString(CultureInfo.InvariantCulture)}Eods",
        null => "&from=" + period.From.ToString(LinkDates.DateFormat, CultureInfo.InvariantCulture)
              + "&to=" + period.To.ToString(LinkDates.DateFormat, CultureInfo.InvariantCulture),
    };
}
