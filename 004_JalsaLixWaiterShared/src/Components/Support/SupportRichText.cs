/*
 * Turns a support message's lightweight markup into Blazor markup, and offers static plain-text
 * and has-formatting checks built on the same parsers. ParseLines first splits the text into
 * fenced code blocks, "> " quotes, bullet or numbered items and ordinary lines. ParseLine then
 * splits each non-code line into words, inline code, styled runs and colour spans, recursing for
 * nested styles up to MaxDepth levels. OnParametersSet keeps the line list until Text changes, but
 * line contents are re-parsed on every render. Links are consumed before any marker is tested, so
 * characters inside a link never start formatting.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Formatting in a support message: bold / italic / underline / strikethrough, inline code,
/// fenced code, lists, quotes, plain links and a few colours.
/// </summary>
public partial class SupportRichText : ComponentBase
{
    [Parameter] public string Text { get; set; }

    /// <summary>
    /// Appended after the fixed "support-rich" class when it is not blank.
    /// </summary>
    [Parameter] public string Class { get; set; }

    private string _parsed;
    /// <summary>
    /// Lets the first call parse even when Text equals the initial null of _parsed.
    /// </summary>
    private bool _hasParsed;

    private const string Fence = "```";

    /// <summary>
    /// Stays empty until the first OnParametersSet, so a render before then shows an empty div.
    /// </summary>
    private IReadOnlyList<Line> _lines = Array.Empty<Line>();

    internal abstract record Line;
    internal sealed record TextLine(string Text) : Line;
    internal sealed record QuoteLine(string Text) : Line;
    internal sealed record ItemLine(string Marker, string Text) : Line;
    /// <summary>
    /// One entry for a whole fenced block, its lines joined with "\n".
    /// </summary>
    internal sealed record CodeLines(string Code) : Line;

    private string Css => string.IsNullOrWhiteSpace(Class) ? "support-rich" : $"support-rich {Class}";

    private static string? ColourClass(string colour) => colour switch
    {
        "red" => "support-rich--red",
        "green" => "support-rich--green",
        "blue" => "support-rich--blue",
        _ => null,
    };

    protected override void OnParametersSet()
    {
        // Ordinal string equality; an unchanged Text keeps the previous line list.
        if (_hasParsed && _parsed == Text) return;
        _parsed = Text;
        _hasParsed = true;
        _lines = ParseLines(Text);
    }

    // --- lines -----------------------------------------------------------------------------------
    [GeneratedRegex(@"^([ \t]*(?:[-*•]|\d{1,3}[.)])[ \t]+)(\S.*)$")]
    private static partial Regex ItemRx();
    /// <summary>
    /// The "&gt;" must be in column 0 and followed by a space or tab, so "&gt;x" and " &gt; x" stay
    /// plain text.
    /// </summary>
    [GeneratedRegex(@"^>[ \t](.*)$")]
    private static partial Regex QuoteRx();

    internal static IReadOnlyList<Line> ParseLines(string? text)
    {
        var lines = new List<Line>();
        if (string.IsNullOrEmpty(text)) return lines;

        // CRLF and lone CR both become "\n" before splitting, so every line ending is handled
        // alike.
        var parts = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        for (var i = 0; i < parts.Length; i++)
        {
            var raw = parts[i];
            // A block forms only when a later closing line exists; an unmatched opener falls
            // through and its backticks reach the inline parser.
            if (FenceStarts(raw, out var first) && FenceEnds(parts, i, out var end, out var last))
            {
                var body = new List<string>();
                // Text after the opening fence is kept as the first code line, so "```sql" puts
                // "sql" into the code.
                if (first.Length > 0) body.Add(first);
                for (var j = i + 1; j < end; j++) body.Add(parts[j]);
                if (last.Length > 0) body.Add(last);
                lines.Add(new CodeLines(string.Join("\n", body)));
                // Jumps to the closing line; the loop's i++ then resumes after it.
                i = end;
                continue;
            }
            var quote = QuoteRx().Match(raw);
            if (quote.Success) { lines.Add(new QuoteLine(quote.Groups[1].Value)); continue; }
            var item = ItemRx().Match(raw);
            if (item.Success) { lines.Add(new ItemLine(item.Groups[1].Value, item.Groups[2].Value)); continue; }
            lines.Add(new TextLine(raw));
        }
        return lines;
    }

    // "```x``` and more" is inline code, not a one-line fence.
    private static bool FenceStarts(string line, out string first)
    {
        first = "";
        var trimmed = line.TrimStart();
        // Leading whitespace before the fence is allowed.
        if (!trimmed.StartsWith(Fence, StringComparison.Ordinal)) return false;
        var rest = trimmed[Fence.Length..];
        if (rest.Contains(Fence, StringComparison.Ordinal)) return false;
        first = rest.TrimEnd();
        return true;
    }

    private static bool FenceEnds(string[] lines, int from, out int end, out string last)
    {
        // The search starts on the next line, so the opening line can never close itself.
        for (var j = from + 1; j < lines.Length; j++)
        {
            var trimmed = lines[j].TrimEnd();
            // Any later line whose trailing-space-trimmed text ends in the fence closes the block;
            // "end```" contributes "end" as the last code line.
            if (trimmed.EndsWith(Fence, StringComparison.Ordinal))
            {
                end = j;
                last = trimmed[..^Fence.Length];
                return true;
            }
        }
        end = -1;
        last = "";
        return false;
    }

    // --- words and styles ------------------------------------------------------------------------
    internal abstract record Piece;
    internal sealed record Words(string Text) : Piece;
    internal sealed record Code(string Text) : Piece;
    internal sealed record Styled(Style Style, IReadOnlyList<Piece> Inner) : Piece;
    internal sealed record Coloured(string Colour, IReadOnlyList<Piece> Inner) : Piece;

    internal enum Style { Bold, Italic, Underline, Strike }

    /// <summary>
    /// ColourAt tries these names, and the matched lowercase name is what Coloured and ColourClass
    /// receive.
    /// </summary>
    internal static readonly string[] Colours = { "red", "green", "blue" };

    // Trailing punctuation does not belong to a URL.
    private const string UrlTail = "*_~`.,;:!?)]}'\"";

    /// <summary>
    /// Past this depth no new style or colour opens and the markers stay literal, which bounds the
    /// recursion.
    /// </summary>
    private const int MaxDepth = 8;

    internal static IReadOnlyList<Piece> ParseLine(string s) => ParseLine(s, 0);

    /// <summary>
    /// One left-to-right pass; at each index it tries a link, then backticks, then emphasis
    /// markers, then a colour tag, and otherwise copies the character.
    /// </summary>
    private static IReadOnlyList<Piece> ParseLine(string s, int depth)
    {
        var pieces = new List<Piece>();
        var words = new StringBuilder();
        // Maps an opener key to the smallest index from which its close search found nothing.
        var noClose = new Dictionary<string, int>();

        void Flush()
        {
            if (words.Length == 0) return;
            pieces.Add(new Words(words.ToString()));
            words.Clear();
        }

        // Once a key has no close from index q, none closes from further right - so a
        // line of unclosed openers cannot rescan the rest of the line at every one.
        bool Hopeless(string key, int from) => noClose.TryGetValue(key, out var q) && from >= q;
        void Failed(string key, int from) => noClose[key] = noClose.TryGetValue(key, out var q) ? Math.Min(q, from) : from;
        var i = 0;
        while (i < s.Length)
        {
            var c = s[i];

            var url = UrlEnd(s, i);
            // A link is copied verbatim, so "_" or "*" inside it is never markup.
            if (url > i) { words.Append(s, i, url - i); i = url; continue; }

            if (c == '`')
            {
                var run = RunOf(s, i, '`');
                // The key carries the run length because a close must repeat the same number of
                // backticks.
                var key = "`" + run;
                var close = Hopeless(key, i + run) ? -1 : CloseOfCode(s, i + run, run);
                if (close > i + run)
                {
                    Flush();
                    pieces.Add(new Code(s[(i + run)..close]));
                    i = close + run;
                    continue;
                }
                if (close < 0) Failed(key, i + run);
                // An unmatched run is kept literal as a whole, so its backticks are not retried
                // one by one.
                words.Append(s, i, run);
                i += run;
                continue;
            }

            if (c == '*' || c == '_' || c == '~')
            {
                var run = RunOf(s, i, c);
                if (depth < MaxDepth && Opens(s, i, run))
                {
                    // A run of three or more opens with only two markers; the rest stays inside
                    // the styled text.
                    var takes = run >= 2 ? 2 : 1;
                    var key = new string(c, takes);
                    var close = Hopeless(key, i + takes) ? -1 : CloseOf(s, i + takes, c, takes);
                    // The content must hold a letter or digit, so "*-*" stays literal.
                    if (close > 0 && HasWord(s, i + takes, close))
                    {
                        Flush();
                        pieces.Add(new Styled(StyleOf(c, takes), ParseLine(s[(i + takes)..close], depth + 1)));
                        i = close + takes;
                        continue;
                    }
                    // A close that exists but encloses no word is not recorded, since a later
                    // opener may still use it.
                    if (close < 0) Failed(key, i + takes);
                }

                words.Append(s, i, run);
                i += run;
                continue;
            }

            if (c == '{' && depth < MaxDepth && ColourAt(s, i, out var colour, out var start))
            {
                var key = "{" + colour;
                var close = Hopeless(key, start) ? -1 : s.IndexOf("{/" + colour + "}", start, StringComparison.OrdinalIgnoreCase);
                // Requires non-empty content: "{red}{/red}" falls through and its "{" is copied as
                // text.
                if (close > start)
                {
                    Flush();
                    pieces.Add(new Coloured(colour, ParseLine(s[start..close], depth + 1)));
                    // Skips the closing tag "{/" + colour + "}", which is colour.Length + 3
                    // characters.
                    i = close + colour.Length + 3;
                    continue;
                }
                if (close < 0) Failed(key, start);
            }

            // Reached for ordinary characters and for a "{" that starts no usable colour tag.
            words.Append(c);
            i++;
        }

        Flush();
        return pieces;
    }

    /// <summary>
    /// "*" and "**" both give Bold, "~" and "~~" both Strike, "_" Italic and "__" Underline.
    /// </summary>
    private static Style StyleOf(char c, int len) => c switch
    {
        '*' => Style.Bold,
        '~' => Style.Strike,
        _ => len == 2 ? Style.Underline : Style.Italic,
    };

    /// <summary>
    /// Treats spaces and punctuation as word boundaries, so "snake_case_name" gets no italics.
    /// </summary>
    private static bool Edge(char c) => !char.IsLetterOrDigit(c);

    /// <summary>
    /// Also false when the marker run ends the string.
    /// </summary>
    private static bool Opens(string s, int i, int run) =>
        (i == 0 || Edge(s[i - 1])) && i + run < s.Length && !char.IsWhiteSpace(s[i + run]);

    /// <summary>
    /// Starts at from + 1, so the styled text is at least one character long, and skips links and
    /// inline code spans so markers inside them never close.
    /// </summary>
    private static int CloseOf(string s, int from, char c, int len)
    {
        for (var i = from + 1; i < s.Length; i++)
        {
            var url = UrlEnd(s, i);
            if (url > i) { i = url - 1; continue; }
            if (s[i] == '`')
            {
                var run = RunOf(s, i, '`');
                var close = CloseOfCode(s, i + run, run);
                i = (close > 0 ? close + run : i + run) - 1;
                continue;
            }
            if (s[i] != c) continue;
            var r = RunOf(s, i, c);
            var at = i + r - len;
            var end = i + r;
            // A single marker needs a run of exactly one; a double needs two or more and closes on
            // the run's last two, so "**a***" leaves one star inside. The marker must follow a
            // non-space and precede an edge or the end.
            if ((len == 1 ? r == 1 : r >= 2) && at > from && !char.IsWhiteSpace(s[i - 1]) && (end >= s.Length || Edge(s[end]))) return at;
            // Skips the rest of a run that did not qualify.
            i += r - 1;
        }
        return -1;
    }

    private static int RunOf(string s, int i, char c)
    {
        var j = i;
        while (j < s.Length && s[j] == c) j++;
        // Callers pass an index holding c, so the result is at least 1.
        return j - i;
    }

    // A code close must be the SAME run - "`a``b`" is literal backticks.
    private static int CloseOfCode(string s, int from, int run)
    {
        // Backtick runs of any other length are skipped whole; "``a`b``" yields the code "a`b".
        for (var i = from; i < s.Length; i++)
        {
            if (s[i] != '`') continue;
            var r = RunOf(s, i, '`');
            if (r == run) return i;
            i += r - 1;
        }
        return -1;
    }

    private static int UrlEnd(string s, int i)
    {
        // A link must start at a word boundary; the first-character test avoids the prefix
        // compares on most characters.
        if ((s[i] != 'h' && s[i] != 'H' && s[i] != 'w' && s[i] != 'W') || (i > 0 && !Edge(s[i - 1]))) return -1;
        if (!At(s, i, "https://") && !At(s, i, "http://") && !At(s, i, "www.")) return -1;
        var end = i;
        while (end < s.Length && !char.IsWhiteSpace(s[end])) end++;
        while (end > i && UrlTail.Contains(s[end - 1])) end--;
        return end;
    }

    private static bool HasWord(string s, int from, int to)
    {
        for (var i = from; i < to; i++) if (char.IsLetterOrDigit(s[i])) return true;
        return false;
    }

    private static bool At(string s, int i, string what) =>
        i + what.Length <= s.Length && string.Compare(s, i, what, 0, what.Length, StringComparison.OrdinalIgnoreCase) == 0;

    // "{red}...{/red}", case-insensitive.
    private static bool ColourAt(string s, int i, out string colour, out int start)
    {
        foreach (var c in Colours)
            if (s.Length - i >= c.Length + 2 && s[i + c.Length + 1] == '}' && At(s, i + 1, c))
            {
                colour = c;
                start = i + c.Length + 2;
                return true;
            }
        colour = "";
        start = i;
        return false;
    }

    // --- plain text ------------------------------------------------------------------------------
    public static string Plain(string? text)
    {
        // Text without any of the markup characters is returned unchanged, line endings included.
        if (string.IsNullOrEmpty(text) || !MayFormat(text)) return text ?? "";

        var sb = new StringBuilder();
        var lines = ParseLines(text);
        for (var i = 0; i < lines.Count; i++)
        {
            // Lines are rejoined with "\n", so formatted CRLF input comes back with LF endings.
            if (i > 0) sb.Append('\n');
            switch (lines[i])
            {
                case TextLine l: PlainOf(sb, ParseLine(l.Text)); break;
                // A tab after ">" comes back as a space.
                case QuoteLine q: sb.Append("> "); PlainOf(sb, ParseLine(q.Text)); break;
                case ItemLine it: sb.Append(it.Marker); PlainOf(sb, ParseLine(it.Text)); break;
                // Block contents are kept without their fences.
                case CodeLines c: sb.Append(c.Code); break;
            }
        }
        return sb.ToString();
    }

    private static void PlainOf(StringBuilder sb, IReadOnlyList<Piece> pieces)
    {
        foreach (var piece in pieces)
            switch (piece)
            {
                case Words w: sb.Append(w.Text); break;
                case Code c: sb.Append(c.Text); break;
                // Markers are dropped and only the inner text is kept.
                case Styled st: PlainOf(sb, st.Inner); break;
                case Coloured co: PlainOf(sb, co.Inner); break;
            }
    }

    // --- has-formatting check --------------------------------------------------------------------
    private static bool MayFormat(string text) => text.AsSpan().IndexOfAny("*_~`{>".AsSpan()) >= 0;
    /// <summary>
    /// Quotes and code blocks always count; text and item lines count only when they hold a piece
    /// other than Words, so a plain bullet list or a bare link does not.
    /// </summary>
    public static bool HasFormatting(string? text)
    {
        if (string.IsNullOrEmpty(text) || !MayFormat(text)) return false;
        foreach (var line in ParseLines(text))
        {
            switch (line)
            {
                case QuoteLine: case CodeLines: return true;
                case TextLine t when ParseLine(t.Text).Any(p => p is not Words): return true;
                case ItemLine i when ParseLine(i.Text).Any(p => p is not Words): return true;
            }
        }
        return false;
    }

    // --- rendering -------------------------------------------------------------------------------
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Css);
        builder.AddContent(2, Body);
        builder.CloseElement();
    }

    /// <summary>
    /// Lines are separated by "\n" text nodes; each line sits in its own region so the fixed
    /// sequence numbers in RenderLine and RenderPieces do not clash between iterations.
    /// </summary>
    private RenderFragment Body => b =>
    {
        for (var i = 0; i < _lines.Count; i++)
        {
            if (i > 0) b.AddContent(0, "\n");
            b.OpenRegion(1);
            RenderLine(b, _lines[i]);
            b.CloseRegion();
        }
    };

    /// <summary>
    /// Pieces are parsed here on each render rather than cached with the lines.
    /// </summary>
    private static void RenderLine(RenderTreeBuilder b, Line line)
    {
        switch (line)
        {
            case QuoteLine q:
                b.OpenElement(1, "span"); b.AddAttribute(2, "class", "support-rich__quote");
                b.OpenRegion(3); RenderPieces(b, ParseLine(q.Text)); b.CloseRegion();
                b.CloseElement();
                break;
            case ItemLine it:
                b.OpenElement(4, "span"); b.AddAttribute(5, "class", "support-rich__item");
                b.OpenElement(6, "span"); b.AddAttribute(7, "class", "support-rich__marker"); b.AddContent(8, it.Marker); b.CloseElement();
                b.OpenElement(9, "span"); b.AddAttribute(10, "class", "support-rich__words");
                b.OpenRegion(11); RenderPieces(b, ParseLine(it.Text)); b.CloseRegion();
                b.CloseElement();
                b.CloseElement();
                break;
            case CodeLines c:
                b.OpenElement(12, "code"); b.AddAttribute(13, "class", "support-rich__pre"); b.AddContent(14, c.Code); b.CloseElement();
                break;
            case TextLine t:
                // Ordinary lines get no wrapper element, only their pieces.
                b.OpenRegion(0); RenderPieces(b, ParseLine(t.Text)); b.CloseRegion();
                break;
        }
    }

    private static void RenderPieces(RenderTreeBuilder b, IReadOnlyList<Piece> pieces)
    {
        foreach (var piece in pieces)
            switch (piece)
            {
                // AddContent with a string emits an encoded text node, so markup characters in a
                // message show as text.
                case Words w: b.AddContent(0, w.Text); break;
                case Code c: b.OpenElement(1, "code"); b.AddAttribute(2, "class", "support-rich__code"); b.AddContent(3, c.Text); b.CloseElement(); break;
                case Styled s:
                    b.OpenElement(4, s.Style switch { Style.Bold => "strong", Style.Italic => "em", Style.Underline => "u", _ => "s" });
                    b.OpenRegion(5); RenderPieces(b, s.Inner); b.CloseRegion();
                    b.CloseElement();
                    break;
                case Coloured co:
                    // Colours supplies the only names, so ColourClass returns one of its three
                    // classes here.
                    b.OpenElement(6, "span"); b.AddAttribute(7, "class", ColourClass(co.Colour));
                    b.OpenRegion(8); RenderPieces(b, co.Inner); b.CloseRegion();
                    b.CloseElement();
                    break;
            }
    }
}
