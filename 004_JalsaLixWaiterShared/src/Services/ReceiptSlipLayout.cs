using System;
using System.Collections.Generic;
using System.Linq;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// POS-agnostic slip geometry: how a receipt design lays out through the
/// spacing knobs, where its QR codes sit, and whether a design even fits the
/// printer it runs on. Pure and stateless, so the renderers can share it and stay
/// deterministic with each other - the QR is built on a fixed module grid, so
/// equal data gives equal matrices and equal SVG.
///
/// Slip layout is the staff's own editor: whitespace between blocks of lines is
/// never normalised, and double-width text halves the columns a line holds.
/// </summary>
public static class ReceiptSlipLayout
{
    /// <summary>The 80 mm roll this POS prints to: 512 dots across, Font A.</summary>
    public const int PaperColumns = 42;
    public const int PaperDots = 512;
    /// <summary>Printer dots one QR module takes.</summary>
    public const int QrModuleDots = 5;

    public const string CompanyNameSymbol = "{CN}";
    public const string VatSymbol = "{VAT}";

    /// <summary>
    /// A line holding a QR is written [[[url]]]. A prefix or suffix alone is a
    /// plain line, so it stays text for the staff to mend rather than silently
    /// vanishing.
    /// </summary>
    private const string QrPrefix = "[[[";
    private const string QrSuffix = "]]]";

    public sealed record SlipRow(
        int Line,
        string Text,
        int Align,
        int Style,
        bool Bold,
        bool Italic,
        bool Underline,
        ReceiptQr.Code? Qr = null);
    // A QR row has no text of its own, it is its own block on the paper.

    /// <summary>Double width text holds half as many per line.</summary>
    public static bool IsDoubleWidth(int style) => style is 2 or 3;

    /// <summary>Double height does not change the column count, only the lines it uses.</summary>
    public static bool IsDoubleHeight(int style) => style is 1 or 3;

    /// <summary>
    /// Double width halves 42 to 21 columns. Double height leaves the column count alone.
    /// </summary>
    public static int ColumnsFor(int style) => IsDoubleWidth(style) ? PaperColumns / 2 : PaperColumns;

    /// <summary>
    /// The design laid out on the paper line by line, exactly where the staff
    /// put it. Blank lines stay blank and long ones wrap, so the preview never
    /// pretends a line fits when the printer would split it.
    /// </summary>
    public static List<SlipRow> Layout(IReadOnlyList<ReceiptLine_Api> lines, string companyName)
        => Layout(lines, ReceiptTokens.For(null, companyName));

    public static List<SlipRow> Layout(IReadOnlyList<ReceiptLine_Api> lines, ReceiptTokens tokens)
    {
        var rows = new List<SlipRow>();
        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            var text = tokens.Apply(line.line_text ?? "");

            var pair = SplitQr(text);
            if (pair is null)
            {
                AddText(rows, i, line, text);
                continue;
            }

            // A QR with nothing inside prints its surrounding text joined on one line, not an
            // empty code.
            if (pair.Value.Data.Length == 0)
            {
                AddText(rows, i, line, pair.Value.Head + pair.Value.Tail);
                continue;
            }

            // An empty head adds no row. The tail below always adds one, even when empty, through
            // the do-while in AddText.
            if (pair.Value.Head.Length > 0) AddText(rows, i, line, pair.Value.Head);
            // Before the tail, so a line that is only the QR plus a trailing
            // note lays out in reading order rather than note-above-code.
            rows.Add(new SlipRow(i, "", line.line_align, line.line_style, false, false, false,
                ReceiptQr.Get(pair.Value.Data)));
            AddText(rows, i, line, pair.Value.Tail);
        }
        return rows;
    }

    /// <summary>
    /// A plain one line account of what a single line spends on the paper, so
    /// the designer can show "61 of 42" while the box is being typed rather
    /// than after the click that would only then refuse to save. Tokens are
    /// counted as they will print, because that is what takes the room -
    /// "{CN} paid" counts the company name, not four characters. A broken template
    /// reports what it can; it is never thrown at the cashier.
    /// </summary>
    public static LineHint Hint(ReceiptLine_Api l, ReceiptTokens? tokens = null)
    {
        var text = l.line_text ?? "";
        // Without tokens the count uses the raw text, so "{CN}" counts as four characters.
        var printed = tokens?.Apply(text) ?? text;
        // What makes the row come out empty or as typed - saying nothing about
        // it would leave a 69 of 42 hint quoting a token that does not exist.
        var problem = tokens?.Problem(text);
        var need = ColumnsFor(l.line_style);

        var pair = SplitQr(printed);
        if (pair is null)
        {
            // An unmatched mark is not text the staff typed, it is a broken
            // token, so the count above stands but the hint says why.
            var unmatched = printed.Contains(QrPrefix)
                ? "No closing ]]] after the [[[ - this line prints as text, not as a QR code."
                : null;
            // An unmatched mark counts in full here, brackets included, because it prints as
            // typed.
            return new LineHint(printed.Length, need, false, Join(problem, unmatched));
        }

        var qr = ReceiptQr.Get(pair.Value.Data);
        var qrProblem = pair.Value.Data.Length == 0
            ? "The QR code is empty - put the link between [[[ and ]]]."
            : qr.Fits ? null : "Too long for a QR code on this paper - use a shorter link.";
        // For a QR line only the head and tail count. The code itself takes its own block rather
        // than columns.
        return new LineHint(pair.Value.Head.Length + pair.Value.Tail.Length, need, true,
            Join(problem, qrProblem));
    }

    // Two problems with the same line say both, one after the other.
    private static string? Join(string? a, string? b) => (a, b) switch
    {
        (null, var one) => one,
        (var one, null) => one,
        _ => a + " " + b,
    };

    private static (string Head, string Data, string Tail)? SplitQr(string text)
    {
        var open = text.IndexOf(QrPrefix, StringComparison.Ordinal);
        if (open < 0) return null;
        // The last ]]] is used, not the first. Any ]]] inside the link stays part of the data.
        var close = text.LastIndexOf(QrSuffix, StringComparison.Ordinal);
        // A ]]] that only appears before the [[[ does not make a QR line. For example "]]]x[[["
        // stays text.
        if (close < 0 || close <= open) return null;
        var data = open + QrPrefix.Length;
        // "[[[]]]" yields empty data. The caller then prints the head and tail with the markers
        // dropped.
        return (text[..open], data < close ? text[data..close] : "", text[(close + QrSuffix.Length)..]);
    }

    /// <summary>
    /// Wraps to the printer width, cutting the text every time it reaches the
    /// column count. An empty text still takes one row.
    /// </summary>
    private static void AddText(List<SlipRow> rows, int line, ReceiptLine_Api l, string text)
    {
        int cols = ColumnsFor(l.line_style);
        var i = 0;
        // Because this is a do-while, an empty text still adds one blank row, which keeps blank
        // lines in the design.
        do
        {
            // This is a hard cut at the column count with no word breaks. For example, 50
            // characters at 42 columns print as rows of 42 and 8, and double width cuts every 21.
            var part = text.Length - i > cols ? text.Substring(i, cols) : text.Substring(i);
            rows.Add(new SlipRow(line, part, l.line_align, l.line_style, l.line_bold, l.line_italic, l.line_underline));
            i += cols;
        }
        while (i < text.Length);
    }

    /// <summary>
    /// What a line spends, named rather than positional.
    /// <c>problem</c> says why <c>length</c> is what it is - an unknown token
    /// prints as typed, a known token the site has left unset prints as blank -
    /// so the hint never shows "61 of 42" with nothing to account for the 61.
    /// </summary>
    public sealed record LineHint(int Length, int Columns, bool IsQr, string? Problem)
    {
        /// <summary>Lines this text will take once it prints.</summary>
        public int Rows => Length > Columns ? (Length + Columns - 1) / Columns : 1;
    }
}

/// <summary>
/// The placeholders a receipt template may use and the POS that owns each one.
/// A POS may send its own list; without one the tokens fall back to
/// {CN}, which always belongs to the site and needs no receipt data.
/// A line with unknown braces just prints as typed.
/// </summary>
public sealed class ReceiptTokens
{
    public IReadOnlyList<ReceiptPlaceholder_Api> Known { get; }
    /// <summary>The POS's own list, so a site whose value is empty is worth flagging.</summary>
    public bool FromPos { get; }

    private ReceiptTokens(IReadOnlyList<ReceiptPlaceholder_Api> known, bool fromPos)
    { Known = known; FromPos = fromPos; }

    public static ReceiptTokens For(IReadOnlyList<ReceiptPlaceholder_Api>? fromPos, string siteName)
        => fromPos is { Count: > 0 }
            ? new ReceiptTokens(fromPos.Where(p => !string.IsNullOrEmpty(p?.token)).ToList(), true)
            : new ReceiptTokens(
            [
                new ReceiptPlaceholder_Api { token = "{CN}", label = "Company name", value = siteName },
            ], false);

    /// <summary>Whether this POS would replace the token with something - it alone knows how.</summary>
    public bool Knows(string token) => Known.Any(p => p.token == token);

    /// <summary>
    /// The line as it will print. Line breaks in a value become spaces, so a
    /// line stays one line.
    /// </summary>
    public string Apply(string text)
    {
        // A line with no brace cannot hold a token, so it skips every comparison.
        if (text.IndexOf('{') < 0) return text;
        // Replacements run in list order on the running text. A value that itself contains a later
        // token is replaced as well.
        foreach (var p in Known)
            if (text.Contains(p.token, StringComparison.Ordinal) &&
                (FromPos || !string.IsNullOrEmpty(p.value)))
                text = text.Replace(p.token, (p.value ?? "").Replace("\r\n", " ")
                    .Replace('\r', ' ').Replace('\n', ' '), StringComparison.Ordinal);
        return text;
    }

    /// <summary>The known tokens a line actually uses.</summary>
    public List<ReceiptPlaceholder_Api> Used(string text)
        => string.IsNullOrEmpty(text)
            ? new()
            : Known.Where(p => text.Contains(p.token, StringComparison.Ordinal)).ToList();

    /// <summary>
    /// Why a line's token count is what it is, as could be read off a printed
    /// slip - because that is all the evidence the staff have. Two distinct
    /// causes, because the fix differs: an unknown token is quoted as typed,
    /// an own token the site has left empty is named as the setting to fill.
    /// Null when every token will print something.
    /// </summary>
    public string? Problem(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) return null;

        // Only letters, digits and underscore between braces count as a token. "{ CN }" is not
        // reported and simply prints as typed.
        var foreign = Token.Matches(text).Select(m => m.Value).Where(t => !Knows(t)).Distinct().ToList();
        // Blank values are flagged only for a POS list. This matches Apply, which only then prints
        // an empty value as blank.
        var blank = FromPos ? Used(text).Where(p => string.IsNullOrEmpty(p.value)).Select(p => p.token).ToList() : [];

        var bits = new List<string>();
        if (foreign.Count > 0)
            bits.Add($"This POS doesn't know {string.Join(", ", foreign)}: " +
                     $"{(foreign.Count == 1 ? "it prints" : "they print")} as typed.");
        if (blank.Count > 0)
            bits.Add($"{string.Join(", ", blank)} {(blank.Count == 1 ? "isn't" : "aren't")} set for this site: " +
                     $"{(blank.Count == 1 ? "it prints" : "they print")} blank (Store Settings > Company Details).");
        return bits.Count == 0 ? null : string.Join(" ", bits);
    }

    // Every brace token a line holds, known or not.
    private static readonly System.Text.RegularExpressions.Regex Token =
        new(@"\{[A-Za-z0-9_]+\}", System.Text.RegularExpressions.RegexOptions.CultureInvariant);
}

/// <summary>
/// QR module matrices for receipt lines. The grid is built without a
/// quiet zone, so the blank comes from whatever surrounds it.
/// </summary>
public static class ReceiptQr
{
    /// <summary>
    /// A built matrix as an SVG and its footprint, so a renderer draws the
    /// same code as the preview did and reserves the room it actually takes.
    /// </summary>
    public sealed record Code(string? Svg, int Modules, bool Fits)
    {
        /// <summary>How much of the paper it holds, for reserving room before the line is placed.</summary>
        public double PaperShare => Math.Min(1, Modules * ReceiptSlipLayout.QrModuleDots / (double)ReceiptSlipLayout.PaperDots);
    }

    /// <summary>Bounded, because the preview asks for the same codes on every redraw.</summary>
    private const int CacheLimit = 64;
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Code> Cache = new();

    public static Code Get(string data)
    {
        // Built once per data - and bounded, because the preview redraws while
        // a staff member is still typing.
        if (Cache.Count > CacheLimit) Cache.Clear();
        return Cache.GetOrAdd(data, Make);
    }

    private static Code Make(string data)
    {
        // Empty data never reaches the generator. It comes back as an empty code that does not
        // fit, the same shape as a link that is too long.
        if (data.Length == 0) return new Code(null, 0, false);
        try
        {
            using var generator = new QRCoder.QRCodeGenerator();
            // Error correction level L holds the most data per version, which keeps a given link
            // on the smallest grid.
            using var qrData = generator.CreateQrCode(data, QRCoder.QRCodeGenerator.ECCLevel.L);
            // One SVG unit per module; the view box lets the renderer scale it.
            const int module = 1;
            // Module count per side grows by 4 for each QR version: version 1 is 21 modules (105
            // dots) and version 4 is 33 (165 dots). At 5 dots per module, version 21 (101 modules,
            // 505 dots) is the largest that fits in 512.
            var modules = 17 + 4 * qrData.Version;
            var svg = new QRCoder.SvgQRCode(qrData).GetGraphic(module, "#000000", "#ffffff",
                false, QRCoder.SvgQRCode.SizingMode.ViewBoxAttribute);
            // Fits is false once the grid is wider than the paper. The SVG is still returned, so
            // the preview can show the code while the hint reports it as too long.
            return new Code(svg, modules, modules * ReceiptSlipLayout.QrModuleDots <= ReceiptSlipLayout.PaperDots);
        }
        catch (QRCoder.Exceptions.DataTooLongException)
        {
            // Data too long for any QR version also gives no SVG and zero modules. The hint turns
            // this into its "too long" message rather than throwing.
            return new Code(null, 0, false);
        }
    }
}
