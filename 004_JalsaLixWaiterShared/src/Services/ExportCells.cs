using System.Globalization;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Number/date format codes used by export cells.</summary>
public static class ExcelFormats
{
    public const string General = "General";
    public const string Date = "@date";        // resolved by the consumer
    public const string DateTime = "@datetime";
    public const string Time = "@time";
    public const string Duration = "[h]:mm";   // elapsed durations — never m:ss (> 59 min rolls over)

    /// <summary>
    /// Duration counts as date/time here, so callers wanting a calendar format must also exclude
    /// Duration themselves, as FromValue does.
    /// </summary>
    public static bool IsDateOrTime(string? f) =>
        f is Date or DateTime or Time or Duration;

    /// <summary>.NET "F2"/"N2"/"P2" display strings → Excel codes (two decimals when no
    /// precision is given, General past 15 decimals); a custom "#,##0" / "0" code with an
    /// optional all-zero decimal part passes through, anything else is General.</summary>
    public static string FromNet(string? format)
    {
        // Null or empty format means no number format, so the cell renders as General.
        if (string.IsNullOrEmpty(format)) return General;
        char code = char.ToUpperInvariant(format[0]);
        // Only a bare letter or a letter plus digits counts as a standard code; something like
        // "N2x" falls through to the custom-code check. Examples: "F" → "0.00", "N2" → "#,##0.00",
        // "P1" → "0.0%".
        if ((code is 'F' or 'N' or 'P') && (format.Length == 1 || format[1..].All(char.IsDigit)))
        {
            int decimals = format.Length == 1 ? 2 : int.Parse(format[1..], CultureInfo.InvariantCulture);
            // More than 15 decimals gives General instead of a fixed-decimal code.
            if (decimals > 15) return General;
            string dec = decimals > 0 ? "." + new string('0', decimals) : "";
            return code switch
            {
                'F' => "0" + dec,
                'N' => "#,##0" + dec,
                _ => "0" + dec + "%", // .NET P multiplies by 100; Excel's % code does too
            };
        }
        // Custom codes: only "#,##0" or "0", optionally followed by "." and up to 15 zeros.
        string? tail = format.StartsWith("#,##0", StringComparison.Ordinal) ? format[5..]
            : format.StartsWith('0') ? format[1..] : null;
        // "#,##0.000" and "0.00" pass through unchanged, while "0." (nothing after the dot) and
        // "0.#" become General.
        return tail is not null && (tail.Length == 0
            || (tail[0] == '.' && tail.Length > 1 && tail.Length <= 16 && tail[1..].All(c => c == '0')))
            ? format : General;
    }

    /// <summary>A .NET date/time display format → its semantic date class: empty → date;
    /// "t"/"T" → time; the full date-time standard codes → date-time; any other single letter →
    /// date; a custom pattern by whether it holds hour and/or date parts.</summary>
    public static string FromNetDate(string? format)
    {
        if (string.IsNullOrEmpty(format)) return Date;
        if (format is "t" or "T") return Time;
        // The round-trip and sortable codes ("O", "s", "u") carry both date and time, so they map
        // to date-time.
        if (format is "F" or "f" or "g" or "G" or "O" or "o" or "s" or "u" or "U") return DateTime;
        if (format.Length == 1) return Date;
        // Only hour letters mark time, so a minutes-only pattern such as "mm:ss" is classed as a
        // date.
        bool hasTime = format.Contains('H') || format.Contains('h');
        bool hasDate = format.Contains('d') || format.Contains('M') || format.Contains('y');
        return !hasTime ? Date : (hasDate ? DateTime : Time);
    }
}

/// <summary>
/// Converts values and display strings into typed <see cref="ExportCell"/>s.
/// </summary>
public static class ExportCells
{
    /// <summary>A typed value as its own cell kind: a number/date/time stays numeric under the
    /// column's format; a date before 1900 or any other value falls back to its display text;
    /// a negative duration becomes its display text. NaN/infinite numbers are blank.</summary>
    public static ExportCell FromValue(object? value, string? format, Func<string> display, bool wrap = false)
    {
        switch (value)
        {
            // Null values and empty strings both become blank cells rather than empty text.
            case null: return ExportCell.Blank;
            case string s: return s.Length == 0 ? ExportCell.Blank : new(s, null, wrap);
            // NaN and infinity have no spreadsheet number, so they become blank.
            case double d when double.IsNaN(d) || double.IsInfinity(d): return ExportCell.Blank;
            case float f when float.IsNaN(f) || float.IsInfinity(f): return ExportCell.Blank;
            case double: case float:
            case decimal: case int: case long: case short: case byte: case uint: case ulong:
                // A number keeps the column's own format, unless that format is a date/time class
                // or a duration, in which case it uses General.
                return new(value, NumberFormatOr(format, ExcelFormats.General), false);
            // Only the clock time (DateTimeOffset.DateTime) is exported, and the offset is
            // dropped.
            case DateTimeOffset dto: return FromValue(dto.DateTime, format, display, wrap);
            // Excel's 1900 date system has no earlier dates; such values degrade to text.
            case DateTime dt when dt.Year >= 1900:
                // A date/time column format is kept; a duration or a non-date column format falls
                // back to a plain date.
                return new(dt, ExcelFormats.IsDateOrTime(format) && format != ExcelFormats.Duration
                    ? format! : ExcelFormats.Date, false);
            // Only non-negative spans stay numeric under [h]:mm; negative spans go to their
            // display text below.
            case TimeSpan ts when ts >= TimeSpan.Zero: return new(ts, ExcelFormats.Duration, false);
            case TimeSpan: return new(display(), null, wrap);
            // Unrecognised types are parsed as non-numeric, so they always end up as text.
            default: return FromText(display(), false, null, wrap);
        }
    }

    /// <summary>A display string as its own cell kind: for numeric columns a number or H:MM
    /// duration stays numeric under the column's number/duration format; other text is text.</summary>
    public static ExportCell FromText(string? text, bool numeric, string? format, bool wrap,
        CultureInfo? culture = null)
    {
        // Blank or whitespace-only display text gives a blank cell.
        if (string.IsNullOrWhiteSpace(text)) return ExportCell.Blank;
        if (numeric)
        {
            // A duration column's "H:MM" display parses to hours.
            if (format == ExcelFormats.Duration
                && Components.SectionFormat.TryParseHoursMinutes(text, out var t) && t >= TimeSpan.Zero)
                return new(t, ExcelFormats.Duration, false);
            // A parsed percentage keeps its own "%" format over the column's format, because its
            // value has already been divided by 100.
            if (TryParseNumber(text, culture ?? CultureInfo.CurrentCulture, out var v, out var fmt))
                return new(v, fmt.EndsWith('%') ? fmt : NumberFormatOr(format, fmt), false);
        }
        return new(text, null, wrap);
    }

    // The column's own format unless it is missing, a date/time class or a duration.
    private static string NumberFormatOr(string? format, string fallback)
        => string.IsNullOrEmpty(format) || format.StartsWith('@') || format == ExcelFormats.Duration
            ? fallback : format;

    /// <summary>A display string as value + format: a number in the culture's notation,
    /// optionally followed by a percent sign (the value is then divided by 100 and the format
    /// carries "%"). The format keeps digit grouping and the number of decimals shown (at most
    /// 15). Leading zeros, missing digits and unparsable text return false.</summary>
    public static bool TryParseNumber(string text, CultureInfo culture, out decimal value, out string format)
    {
        // Defaults so the out values are defined when parsing fails.
        value = 0;
        format = ExcelFormats.General;
        string s = text.Trim();
        bool pct = s.EndsWith('%');
        if (pct) s = s[..^1].Trim();
        if (s.Length == 0) return false;
        var nf = culture.NumberFormat;
        // The sign is stripped only for the leading-zero check; decimal.TryParse still gets the
        // signed string.
        string body = s.StartsWith(nf.NegativeSign, StringComparison.Ordinal) ? s[nf.NegativeSign.Length..]
            : s.StartsWith(nf.PositiveSign, StringComparison.Ordinal) ? s[nf.PositiveSign.Length..] : s;
        // The unsigned body must start with a digit and carry no leading zero.
        if (body.Length == 0 || !char.IsAsciiDigit(body[0])
            || (body.Length > 1 && body[0] == '0' && char.IsAsciiDigit(body[1]))) return false;
        if (!decimal.TryParse(s, NumberStyles.Number, culture, out value)) return false;
        // Decimals shown = digits after the last decimal separator.
        int dec = s.LastIndexOf(nf.NumberDecimalSeparator, StringComparison.Ordinal);
        // With en-US, "1,234.50" gives 2 decimals and grouping, so the format is "#,##0.00".
        int prec = dec < 0 ? 0 : s[(dec + nf.NumberDecimalSeparator.Length)..].Count(char.IsAsciiDigit);
        string grp = nf.NumberGroupSeparator;
        bool grouped = grp.Length > 0 && (s.Contains(grp, StringComparison.Ordinal)
            // Whitespace group separators match any space, no-break space or narrow no-break space.
            || (string.IsNullOrWhiteSpace(grp) && s.Any(c => c is ' ' or '\u00A0' or '\u202F')));
        format = (grouped ? "#,##0" : "0") + (prec > 0 ? "." + new string('0', Math.Min(prec, 15)) : "") + (pct ? "%" : "");
        // With en-US, "12.5%" gives value 0.125 and format "0.0%".
        if (pct) value /= 100m;
        return true;
    }

}

/// <summary>Generic projection from any grid to an <see cref="ExportBlock"/>.</summary>
public static class SectionExport
{
    /// <summary>One data row: a cell per column; emphasized when <paramref name="strong"/> says so.</summary>
    private static ExportRow DataRow<T>(T x, IReadOnlyList<Components.SectionColumn<T>> columns,
        Func<T, bool>? strong, CultureInfo culture)
    {
        var cells = new ExportCell[columns.Count];
        for (int i = 0; i < columns.Count; i++) cells[i] = Cell(columns[i], x, culture);
        return new(strong?.Invoke(x) == true ? ExportRowKind.Strong : ExportRowKind.Data, cells);
    }

    /// <summary>One section cell: the column's typed <c>Value</c> when set; otherwise its
    /// display string, numeric for right-aligned columns, with a wrapping flag for multi-line
    /// or wrapping columns.</summary>
    public static ExportCell Cell<T>(Components.SectionColumn<T> c, T x, CultureInfo culture)
    {
        bool wrap = c.MultiLine || c.Wrap;
        // With no typed value the display string is reparsed, and only right-aligned columns are
        // tried as numbers.
        if (c.Value is null)
            return ExportCells.FromText(c.Display(x), c.RightAlign, c.ExcelFormat, wrap, culture);
        // Extreme dates degrade to text inside FromValue.
        return ExportCells.FromValue(c.Value(x), c.ExcelFormat, () => c.Display(x), wrap);
    }

    /// <summary>A totals row: each column's total, numeric where the column is; the label in
    /// the first column when it has no total.</summary>
    private static ExportRow TotalRow<T>(IReadOnlyList<T> rows, IReadOnlyList<Components.SectionColumn<T>> columns,
        string label, ExportRowKind kind, CultureInfo culture)
    {
        var cells = new ExportCell[columns.Count];
        for (int i = 0; i < columns.Count; i++)
        {
            var c = columns[i];
            // Columns without a total are blank, except the first column, which carries the label.
            var cell = c.Total?.Invoke(rows) ?? (i == 0 ? label : "");
            cells[i] = ExportCells.FromText(cell, c.Total is not null && (c.RightAlign || c.Value is not null), // numeric totals stay numeric
                c.ExcelFormat, false, culture);
        }
        return new(kind, cells);
    }

    /// <summary>
    /// Builds one section's block: an optional note row, the rows (optionally grouped, with a
    /// group header and per-group subtotal), and a grand Totals row when any column declares a
    /// total.
    /// </summary>
    public static ExportBlock? Build<T>(
        string? title, string? caption, IEnumerable<T> rows,
        IReadOnlyList<Components.SectionColumn<T>> columns,
        Func<T, object>? groupBy = null, Func<IReadOnlyList<T>, string>? groupTitle = null,
        bool groupTotals = false, string? groupTotalsLabel = null, string? note = null,
        bool header = true, Func<T, bool>? strong = null, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        // Null rows are dropped before grouping, so they never reach data rows or totals.
        var data = rows.Where(x => x is not null).ToList();
        var body = new List<ExportRow>();

        // The note row comes first, as a single free-text cell.
        if (!string.IsNullOrWhiteSpace(note)) body.Add(new(ExportRowKind.Note, [new(note!, null, false)])); // free text

        if (groupBy is null) foreach (var x in data) body.Add(DataRow(x, columns, strong, culture));
        else foreach (var g in data.GroupBy(groupBy))
        {
            var grp = g.ToList();
            // The group header is a single text cell; a missing groupTitle gives a blank cell.
            body.Add(new(ExportRowKind.Group, [ExportCells.FromText(groupTitle?.Invoke(grp), false, null, false)]));
            foreach (var x in grp) body.Add(DataRow(x, columns, strong, culture));
            // Subtotals are computed over this group's rows only, while the grand total uses all
            // rows.
            if (groupTotals) body.Add(TotalRow(grp, columns, groupTotalsLabel ?? "", ExportRowKind.Subtotal, culture));
        }

        // Grand totals only for sections that declare them.
        if (columns.Any(c => c.Total is not null))
            body.Add(TotalRow(data, columns, "Total", ExportRowKind.Total, culture));

        return new()
        {
            Title = title,
            Caption = caption,
            Headers = header ? columns.Select(c => c.Label).ToList() : [],
            RightAlign = columns.Select(c => c.RightAlign).ToList(), // columns, never per-cell direction
            Rows = body,
        };
    }
}
