namespace JalsaLix.Waiter.Shared.Components;

/// <summary>One column of a report block: its label, how it sorts, shows, totals and exports.</summary>
public sealed class SectionColumn<T>
{
    /// <summary>
    /// Columns are immutable; the With and PinnedRight helpers copy every property into a new
    /// column, so a property added here must be added to each of those copies too.
    /// </summary>
    public required string Label { get; init; }
    /// <summary>
    /// Must return values comparable with each other across rows; the factories use one type per
    /// column (string, int, decimal, ticks, DateTime).
    /// </summary>
    public required Func<T, object> Sort { get; init; }
    public required Func<T, string> Display { get; init; }
    /// <summary>
    /// Set by the numeric and duration factories so figures line up by their last digit.
    /// </summary>
    public bool RightAlign { get; init; }
    public bool Small { get; init; }

    /// <summary>Render <see cref="Display"/> across several lines, for a cell that carries one per line: a batch and its expiry in the stock-on-hand report.</summary>
    public bool MultiLine { get; init; }

    /// <summary>Let <see cref="Display"/> wrap onto further lines. For a name too long for one line, such as a customer in the Creditors table.</summary>
    public bool Wrap { get; init; }

    /// <summary>Pin this column against the LEFT edge while the block scrolls sideways, so it stays in view while the rest of the row scrolls.</summary>
    public bool Sticky { get; init; }

    /// <summary>Pin this column against the RIGHT edge instead -- the total or the serial, which a very wide block keeps in view over everything scrolling beneath it.</summary>
    public bool StickyEnd { get; init; }

    /// <summary>What goes in this column's footer, or null for none.</summary>
    public Func<IReadOnlyList<T>, string>? Total { get; init; }

    /// <summary>CSS classes for this column's OWN cells, on top of the block's -- a de-emphasised column (a VAT, a GP%) is styled down in one place instead of in every row that builds it.</summary>
    public Func<T, string>? CellClass { get; init; }

    /// <summary>CSS classes for this column's FOOTER cell.</summary>
    public Func<IReadOnlyList<T>, string>? TotalClass { get; init; }

    /// <summary>CSS classes for this column's HEADER cell.</summary>
    public Func<IReadOnlyList<T>, string>? HeaderClass { get; init; }

    /// <summary>
    /// The CELL as a spreadsheet value, for the export, in the amount's own type. Set by <see cref="Int"/>, <see cref="Num"/>, <see cref="Duration"/> and <see cref="Date"/>; a column carrying none is exported as TEXT rather than guessed at.
    /// </summary>
    public Func<T, object?>? Value { get; init; }

    /// <summary>
    /// Excel's own number format for this column's cells. <see cref="Text"/> columns leave it null: the general format.
    /// </summary>
    public string? ExcelFormat { get; init; }

    /// <summary>A copy of this column whose footer shows <paramref name="total"/>.</summary>
    public SectionColumn<T> WithTotal(Func<IReadOnlyList<T>, string> total) => new()
    {
        Label = Label, Sort = Sort, Display = Display, RightAlign = RightAlign, Small = Small, MultiLine = MultiLine,
        Wrap = Wrap, Sticky = Sticky, StickyEnd = StickyEnd, Total = total, CellClass = CellClass,
        TotalClass = TotalClass, HeaderClass = HeaderClass, Value = Value, ExcelFormat = ExcelFormat,
    };

    /// <summary>Say how this column's cells, its footer and its header are coloured.</summary>
    public SectionColumn<T> WithClasses(Func<T, string>? cell = null, Func<IReadOnlyList<T>, string>? total = null, Func<IReadOnlyList<T>, string>? header = null) => new()
    {
        Label = Label, Sort = Sort, Display = Display, RightAlign = RightAlign, Small = Small, MultiLine = MultiLine,
        Wrap = Wrap, Sticky = Sticky, StickyEnd = StickyEnd, Total = Total, CellClass = cell,
        TotalClass = total, HeaderClass = header, Value = Value, ExcelFormat = ExcelFormat,
    };

    /// <summary>Pin this column against the RIGHT edge: its figure stays in view while a very wide block scrolls across a phone.</summary>
    public SectionColumn<T> PinnedRight() => new()
    {
        Label = Label, Sort = Sort, Display = Display, RightAlign = RightAlign, Small = Small, MultiLine = MultiLine,
        Wrap = Wrap, StickyEnd = true, Total = Total, CellClass = CellClass,
        TotalClass = TotalClass, HeaderClass = HeaderClass, Value = Value, ExcelFormat = ExcelFormat,
    };

    /// <summary>
    /// Text, sorted and shown as typed. Null reads as blank.
    /// </summary>
    public static SectionColumn<T> Text(string label, Func<T, string?> get) => new()
    {
        Label = label,
        Sort = x => get(x) ?? string.Empty,
        Display = x => get(x) ?? string.Empty,
    };

    /// <summary>
    /// A whole-number count, sorted by its value.
    /// </summary>
    public static SectionColumn<T> Int(string label, Func<T, int> get, bool total = false) => new()
    {
        Label = label,
        Sort = x => get(x),
        Display = x => get(x).ToString(),
        RightAlign = true,
        Total = total ? rows => rows.Sum(get).ToString() : null,
        Value = x => get(x),
        ExcelFormat = "0",
    };

    /// <summary>
    /// Sort and Value use the raw decimal, so the display format never affects order or the
    /// exported figure; the footer sums before formatting, so 1.004 + 1.004 shows 2.01 with N2, not
    /// 2.00.
    /// </summary>
    public static SectionColumn<T> Num(string label, Func<T, decimal> get, string format = "N2", bool total = false) => new()
    {
        Label = label,
        Sort = x => get(x),
        Display = x => get(x).ToString(format),
        RightAlign = true,
        Total = total ? rows => rows.Sum(get).ToString(format) : null,
        Value = x => get(x),
        ExcelFormat = JalsaLix.Waiter.Shared.Services.ExcelFormats.FromNet(format),
    };

    /// <summary>
    /// A missing value sorts as decimal.MinValue, first in an ascending sort, shows blank, and
    /// counts as nothing in the total; a column with no values at all totals 0.
    /// </summary>
    public static SectionColumn<T> Num(string label, Func<T, decimal?> get, string format = "N2", bool total = false) => new()
    {
        Label = label,
        Sort = x => get(x) ?? decimal.MinValue,
        Display = x => get(x)?.ToString(format) ?? "",
        RightAlign = true,
        Total = total ? rows => rows.Sum(get).GetValueOrDefault().ToString(format) : null,
        Value = x => get(x),
        ExcelFormat = JalsaLix.Waiter.Shared.Services.ExcelFormats.FromNet(format),
    };

    /// <summary>A length of time, shown in hours and minutes and sorted by its ticks.</summary>
    public static SectionColumn<T> Duration(string label, Func<T, TimeSpan> get) => new()
    {
        Label = label,
        Sort = x => get(x).Ticks,
        Display = x => SectionFormat.HoursMinutes(get(x)),
        RightAlign = true,
        Value = x => get(x),
        ExcelFormat = "[h]:mm",
    };

    /// <summary>
    /// A date, in <paramref name="format"/>. Sorts by the date itself rather than by its
    /// formatted text, which orders dd/MM lexicographically. Nothing recorded shows as blank at
    /// the start of an ascending sort.
    /// </summary>
    public static SectionColumn<T> Date(string label, Func<T, DateTime?> get, string format = "d", bool small = false) => new()
    {
        Label = label,
        Sort = x => get(x) ?? DateTime.MinValue,
        Display = x => get(x)?.ToString(format) ?? "",
        Small = small,
        Value = x => get(x),
        ExcelFormat = JalsaLix.Waiter.Shared.Services.ExcelFormats.FromNetDate(format),
    };
}
