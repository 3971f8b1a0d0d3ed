namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The "◀ ▶" on the period picker: slide the window one span back or forward, never resize it.
/// A week steps a week and a month a month — not 7 or 30 days. An EOD window steps by its own
/// span; where nothing exists that way, there is no step.
/// </summary>
public static class ReportPeriodStep
{
    public enum Unit { Range, Day, Month, Year }

    /// <summary>Slide an EOD window one span either way; null where there is no further day to step to.</summary>
    public static (int Top, int Bottom)? Eod(int toIndex, int fromIndex, int available, int direction)
    {
        if (direction == 0 || toIndex < 0 || fromIndex < toIndex || fromIndex >= available)
            return null;

        var span = fromIndex - toIndex + 1;
        // A positive direction moves toward index 0, the newer days; window (3, 5) steps forward
        // to (0, 2) and back to (6, 8).
        var newNewest = toIndex - Math.Sign(direction) * span;
        var newOldest = newNewest + span - 1;
        // A step that would run past either end yields null rather than a shorter window, so the
        // span never changes.
        return newNewest < 0 || newOldest >= available ? null : (newNewest, newOldest);
    }

    /// <summary>Slide a calendar window one span either way; null where there is no further day to step to.</summary>
    public static (DateTime From, DateTime To)? Calendar(
        DateTime from, DateTime to, Unit unit, int direction, DateTime today)
    {
        if (direction == 0)
            return null;

        from = from.Date;
        to = to.Date;
        // Swapped so a reversed range still steps by its true length.
        if (from > to)
            (from, to) = (to, from);

        var move = Math.Sign(direction);
        var (newFrom, newTo) = unit switch
        {
            Unit.Day => (from.AddDays(move), from.AddDays(move)),
            Unit.Month => MonthsInDirection(from, move),
            Unit.Year => YearsInDirection(from, move),
            _ => RangeInDirection(from, to, move),
        };

        // A day may be chosen, never a future one.
        if (move > 0 && newFrom > today.Date)
            return null;

        // No window begins before the year 2000.
        return newFrom.Year < 2000 ? null : (newFrom, newTo);
    }

    /// <summary>The calendar month before or after the one holding the start.</summary>
    private static (DateTime, DateTime) MonthsInDirection(DateTime from, int move)
    {
        // Anchored at day 1 so a start on the 31st cannot land short in the next month.
        var start = new DateTime(from.Year, from.Month, 1).AddMonths(move);
        return (start, start.AddMonths(1).AddDays(-1));
    }

    private static (DateTime, DateTime) YearsInDirection(DateTime from, int move)
    {
        var start = new DateTime(from.Year, 1, 1).AddYears(move);
        return (start, start.AddYears(1).AddDays(-1));
    }

    /// <summary>The exact range a further way; a whole span of months slides by months, any other slides by its own days.</summary>
    private static (DateTime, DateTime) RangeInDirection(DateTime from, DateTime to, int move)
    {
        if (WholeMonths(from, to) is { } months)
        {
            // Stepping from the first of the month keeps month ends right: Jan 1–Mar 31 steps back
            // to Oct 1–Dec 31, not by 90 days.
            var start = from.AddMonths(move * months);
            return (start, start.AddMonths(months).AddDays(-1));
        }

        // A plain range keeps its day count: 10–16 Mar steps forward to 17–23 Mar.
        var length = (to - from).Days + 1;
        return (from.AddDays(move * length), to.AddDays(move * length));
    }

    /// <summary>The number of whole months that start at month boundaries and end at one; otherwise null.</summary>
    private static int? WholeMonths(DateTime from, DateTime to)
    {
        // The day after `to` being a first means `to` is a month's last day; 1 Feb–31 Mar gives 2
        // months.
        if (from.Day != 1 || to.AddDays(1).Day != 1)
            return null;

        return (to.Year - from.Year) * 12 + to.Month - from.Month + 1;
    }
}
