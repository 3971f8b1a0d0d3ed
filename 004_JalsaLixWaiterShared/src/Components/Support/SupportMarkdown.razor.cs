using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Renders the support content's small markdown dialect as plain Blazor
/// markup. The dialect is what a support screen uses, nothing more:
///
/// <list type="bullet">
///   <item><description>paragraphs, blank line between blocks</description></item>
///   <item><description><c>#</c> to <c>######</c> headings</description></item>
///   <item><description><c>-</c>, <c>*</c> or <c>1.</c> lists, nested by indentation</description></item>
///   <item><description><c>| a | b |</c> tables with a <c>| --- | --- |</c> rule after the header row</description></item>
///   <item><description>fenced ``` code blocks</description></item>
///   <item><description>horizontal rules drawn from <c>-</c>, <c>*</c> or <c>_</c></description></item>
///   <item><description>inline code, bold, italic, links and escapes</description></item>
/// </list>
///
/// Deliberately not CommonMark. There is no raw HTML, no images and no
/// reference links, and an emphasis run is only honoured when a matching
/// close follows it.
///
/// A parser that throws on an odd input is a broken screen, not an edge
/// case. Unclosed inline markup is therefore left as typed, and content
/// that cannot be expressed falls back to text.
/// </summary>
public partial class SupportMarkdown : ComponentBase
{
    /// <summary>
    /// What is being displayed. Parsing is deferred until the text actually
    /// changes instead of being repeated on every render.
    /// </summary>
    private string? _parsed;
    private bool _hasParsed;
    private IReadOnlyList<Block> _blocks = [];

    const string Escapable = @"!""#$%&'()*+,-./:;<=>?@[\]^_`{|}~";

    [Parameter]
    public string? Text { get; set; }

    /// <summary>Render a content that is a single paragraph as an inline
    /// span instead of a block.</summary>
    [Parameter]
    public bool Inline { get; set; }

    /// <summary>Extra classes for the root element.</summary>
    [Parameter]
    public string? Class { get; set; }

    string Css => string.IsNullOrWhiteSpace(Class)
        ? "support-md"
        : $"support-md {Class}";

    protected override void OnParametersSet()
    {
        // The flag makes the first call parse even when Text is null, since _parsed also starts as
        // null. After that, the text is re-parsed only when it changes by value.
        if (_hasParsed && _parsed == Text) return;

        _parsed = Text;
        _hasParsed = true;
        _blocks = Parse(Text);
    }

    // ---- block ---------------------------------------------------------

    internal abstract record Block;
    internal sealed record Heading(int Level, string Line) : Block;
    internal sealed record Paragraph(IReadOnlyList<string> Lines) : Block;
    internal sealed record Quote(IReadOnlyList<string> Lines) : Block;
    internal sealed record CodeBlock(string Code) : Block;
    internal sealed record Rule : Block;
    internal sealed record Table(
        IReadOnlyList<string> Head,
        IReadOnlyList<IReadOnlyList<string>> Rows) : Block;
    internal sealed record ListBlock(
        bool Ordered, int Start, List<ListItem> Items) : Block;
    internal sealed record ListItem(List<string> Lines, List<ListBlock> Children);

    [GeneratedRegex(@"^ {0,3}(#{1,6})(?:[ \t]+(.*?))?(?:[ \t]+#+)?[ \t]*$")]
    private static partial Regex HeadingRx();

    [GeneratedRegex(@"^ {0,3}(`{3,}|~{3,})")]
    private static partial Regex FenceRx();

    [GeneratedRegex(@"^ {0,3}([-*_])(?:[ \t]*\1){2,}[ \t]*$")]
    private static partial Regex RuleRx();

    [GeneratedRegex(@"^( *)([-*+]|\d{1,9}[.)])(?:[ \t]+(.*))?$")]
    private static partial Regex ListRx();

    [GeneratedRegex(@"^ {0,3}> ?(.*)$")]
    private static partial Regex QuoteRx();

    [GeneratedRegex(@"^ *\|? *:?-+:? *(?:\| *:?-+:? *)*\|? *$")]
    private static partial Regex TableRuleRx();

    [GeneratedRegex(@"^[ \t]+")]
    private static partial Regex LeadRx();

    /// <summary>
    /// From the support text to a block tree.
    /// </summary>
    internal static IReadOnlyList<Block> Parse(string? text)
    {
        var blocks = new List<Block>();
        if (string.IsNullOrWhiteSpace(text)) return blocks;

        // Line endings are normalised first. Tabs are then widened to four spaces, but only in
        // leading whitespace, so Indent and ListRx only ever count spaces. For example, "\t- a" is
        // read as a list item at depth 4. Tabs inside the text are kept.
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n')
            .Split('\n').Select(l =>
                LeadRx().Replace(l, m => m.Value.Replace("\t", "    "))).ToArray();

        int i = 0;
        while (i < lines.Length)
        {
            var line = lines[i];
            if (Blank(line)) { i++; continue; }

            // Order matters. The fence is tested first so lines inside code are never read as
            // headings or lists. The rule is tested before the list so "- - -" and "***" become
            // rules rather than list items.
            var fenced = FenceRx().Match(line);
            if (fenced.Success)
            {
                blocks.Add(ParseFence(lines, ref i, fenced.Groups[1].Value));
                continue;
            }

            var heading = HeadingRx().Match(line);
            if (heading.Success)
            {
                // A bare "#" matches with an empty group 2, which gives an empty heading. Trailing
                // closing hashes are dropped by the pattern, so "## Title ##" gives "Title".
                blocks.Add(new Heading(heading.Groups[1].Length,
                    heading.Groups[2].Value.Trim()));
                i++;
                continue;
            }

            if (RuleRx().IsMatch(line))
            {
                blocks.Add(new Rule());
                i++;
                continue;
            }

            if (QuoteRx().IsMatch(line))
            {
                var quoted = new List<string>();
                while (i < lines.Length)
                {
                    var match = QuoteRx().Match(lines[i]);
                    if (!match.Success) break;
                    quoted.Add(match.Groups[1].Value.Trim());
                    i++;
                }
                blocks.Add(new Quote(quoted));
                continue;
            }

            if (ListRx().IsMatch(line))
            {
                blocks.Add(ParseList(lines, ref i));
                continue;
            }

            if (TableStarts(lines, i))
            {
                blocks.Add(ParseTable(lines, ref i));
                continue;
            }

            // Everything else is a paragraph.
            var paragraph = new List<string>();
            // The do-while always takes the current line, which none of the block tests matched,
            // so the outer loop always advances.
            do { paragraph.Add(lines[i].Trim()); i++; }
            while (i < lines.Length && !Blank(lines[i]) && !StartsBlock(lines, i));
            blocks.Add(new Paragraph(paragraph));
        }
        return blocks;
    }

    private static bool Blank(string line) => line.Trim().Length == 0;

    private static int Indent(string line) =>
        line.Length - line.TrimStart(' ').Length;

    /// <summary>A line that would end a paragraph rather than join it.</summary>
    private static bool StartsBlock(string[] lines, int i) =>
        FenceRx().IsMatch(lines[i])
        || HeadingRx().IsMatch(lines[i])
        || RuleRx().IsMatch(lines[i])
        || QuoteRx().IsMatch(lines[i])
        || ListRx().IsMatch(lines[i])
        || TableStarts(lines, i);

    private static CodeBlock ParseFence(string[] lines, ref int i, string fence)
    {
        var code = new List<string>();
        i++;
        while (i < lines.Length)
        {
            var trimmed = lines[i].Trim();
            // A closing fence is a line made only of the opening character and at least as long as
            // the opener. "````" closes "```", but "``" and "~~~" do not. Without a close, the
            // block runs to the end of the text. Code lines are kept untrimmed.
            if (trimmed.Length >= fence.Length
                && trimmed.All(c => c == fence[0]))
            {
                i++;
                break;
            }
            code.Add(lines[i]);
            i++;
        }
        return new CodeBlock(string.Join("\n", code));
    }

    /// <summary>
    /// Items and the blocks nested under them.
    ///
    /// A start number is honoured, so ordered content can resume where it
    /// stopped. Indentation decides nesting: a deeper line that is not a
    /// list marker joins the open item, a deeper list marker starts a list
    /// nested in the item above it, and a line back at the parent's depth
    /// ends this list.
    /// </summary>
    private static ListBlock ParseList(string[] lines, ref int i)
    {
        var first = ListRx().Match(lines[i]);
        int depth = first.Groups[1].Length;
        // Ordered or bullet is decided by the first character of the marker. "3." and "3)" are
        // both ordered.
        bool ordered = char.IsAsciiDigit(first.Groups[2].Value[0]);
        // The trailing "." or ")" is cut before parsing. NumberStyles.None refuses signs and
        // spaces, and nine digits always fit in an int. If parsing fails, the start falls back to
        // 1.
        int start = ordered
            && int.TryParse(
                first.Groups[2].Value[..^1], NumberStyles.None,
                CultureInfo.InvariantCulture, out var num)
            ? num
            : 1;

        var block = new ListBlock(ordered, start, []);

        while (i < lines.Length)
        {
            if (Blank(lines[i]))
            {
                // A blank line ends the list unless a later item continues it.
                int j = i;
                while (j < lines.Length && Blank(lines[j])) j++;
                // Blank lines at the end of the text end the list.
                if (j >= lines.Length) break;

                var next = ListRx().Match(lines[j]);
                // After blank lines, the list goes on only if the next non-blank line is a marker
                // at this depth or deeper and is not a rule.
                if (next is not
                    {
                        Success: true,
                    } || next.Groups[1].Length < depth
                    || RuleRx().IsMatch(lines[j]))
                    break;
                i = j;
                continue;
            }

            var m = ListRx().Match(lines[i]);
            // A non-marker line at the list's own depth ends the list. Deeper continuation lines
            // are taken by the item loop below.
            if (!m.Success || RuleRx().IsMatch(lines[i])) break;
            int indent = m.Groups[1].Length;

            // A shallower marker belongs to an enclosing list, so control returns to that caller.
            if (indent < depth) break;
            if (indent > depth)
            {
                // nested list belongs to the item above it
                block.Items[^1].Children.Add(ParseList(lines, ref i));
                continue;
            }
            // A switch between bullet and ordered markers at the same depth ends this list, and
            // Parse starts a new one.
            if (char.IsAsciiDigit(m.Groups[2].Value[0]) != ordered) break;

            var item = new ListItem([m.Groups[3].Value.Trim()], []);
            i++;
            // Continuation lines must be non-blank, deeper than the marker, and not the start of
            // another block.
            while (i < lines.Length && !Blank(lines[i])
                && Indent(lines[i]) > depth && !StartsBlock(lines, i))
            {
                item.Lines.Add(lines[i].Trim());
                i++;
            }
            block.Items.Add(item);
        }
        return block;
    }

    /// <summary>
    /// A table needs a piped header line followed by a piped rule line such as "| --- | :-: |".
    /// Without the rule, the lines stay a paragraph.
    /// </summary>
    private static bool TableStarts(string[] lines, int i) =>
        i + 1 < lines.Length
        && lines[i].Contains('|')
        && lines[i + 1].Contains('|')
        && TableRuleRx().IsMatch(lines[i + 1]);

    private static Table ParseTable(string[] lines, ref int i)
    {
        var head = Cells(lines[i]);
        // This skips the header and the rule line.
        i += 2;
        var rows = new List<IReadOnlyList<string>>();
        // The body ends at a blank line or at the first line without a pipe.
        while (i < lines.Length && !Blank(lines[i]) && lines[i].Contains('|'))
        {
            var cells = Cells(lines[i]);
            // Rows are padded or cut to the header's width. For example, a 3-column header with a
            // 2-cell row gives an empty third cell, and extra cells are dropped.
            rows.Add(Enumerable.Range(0, head.Count)
                .Select(k => k < cells.Count ? cells[k] : "")
                .ToList());
            i++;
        }
        return new Table(head, rows);
    }

    /// <summary>
    /// Splits a table row into cells, honouring <c>\|</c>. A pipe inside an
    /// inline code span does not end the cell.
    /// </summary>
    private static List<string> Cells(string line)
    {
        var s = line.Trim();
        if (s.StartsWith('|')) s = s[1..];
        // An escaped trailing pipe is cell content, not the row's closing edge.
        if (s.EndsWith('|') && !s.EndsWith(@"\|", StringComparison.Ordinal))
            s = s[..^1];

        var cells = new List<string>();
        var cell = new StringBuilder();
        bool code = false;
        for (int k = 0; k < s.Length; k++)
        {
            if (s[k] == '\\' && k + 1 < s.Length && s[k + 1] == '|')
            {
                cell.Append('|'); k++; continue;
            }
            // Each backtick toggles code state. An unmatched backtick therefore keeps every later
            // pipe in the same cell.
            if (s[k] == '`') code = !code;
            if (s[k] == '|' && !code)
            {
                cells.Add(cell.ToString().Trim()); cell.Clear(); continue;
            }
            cell.Append(s[k]);
        }
        cells.Add(cell.ToString().Trim());
        return cells;
    }

    // ---- inline --------------------------------------------------------

    internal abstract record Piece;
    internal sealed record Words(string Text) : Piece;
    internal sealed record CodeWords(string Text) : Piece;
    internal sealed record Bold(IReadOnlyList<Piece> Inner) : Piece;
    internal sealed record Italic(IReadOnlyList<Piece> Inner) : Piece;

    /// <summary>
    /// A left-to-right pass. Emphasis pairs a run with its close; a run that
    /// never closes is text.
    /// </summary>
    internal static IReadOnlyList<Piece> ParseLine(string s)
    {
        var pieces = new List<Piece>();
        var words = new StringBuilder();

        void Flush()
        {
            if (words.Length > 0)
            {
                pieces.Add(new Words(words.ToString()));
                words.Clear();
            }
        }

        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];

            // Only ASCII punctuation can be escaped. A backslash before anything else stays as
            // typed.
            if (c == '\\' && i + 1 < s.Length && Escapable.Contains(s[i + 1]))
            {
                // Escaped punctuation must be plain: "\*" never opens a span.
                words.Append(s[i + 1]);
                i += 2;
                continue;
            }

            if (c == '`')
            {
                int run = RunOf(s, i, '`');
                int close = CloseOfCode(s, i + run, run);
                if (close < 0)
                {
                    words.Append(s, i, run);
                    i += run;
                    continue;
                }
                var span = s[(i + run)..close];
                // One space is stripped from each side only when both are present and the span is
                // not all spaces. For example, "`` `x` ``" gives "`x`".
                if (span.Length >= 2 && span[0] == ' ' && span[^1] == ' ' && span.Trim().Length > 0)
                    span = span[1..^1];
                Flush();
                pieces.Add(new CodeWords(span));
                i = close + run;
                continue;
            }

            if (c == '*')
            {
                int run = RunOf(s, i, '*');
                int close;

                // Longer runs are tried first. A run of three or more with no "***" close falls
                // back to a "**" close.
                if (run >= 3 && (close = CloseOf(s, i, "***")) > 0)
                {
                    Flush();
                    pieces.Add(new Bold([new Italic(ParseLine(s[(i + 3)..close]))]));
                    i = close + 3;
                    continue;
                }
                if (run >= 2 && (close = CloseOf(s, i, "**")) > 0)
                {
                    Flush();
                    pieces.Add(new Bold(ParseLine(s[(i + 2)..close])));
                    i = close + 2;
                    continue;
                }
                // A run of exactly one can open italic. An unclosed "**" never drops to italic.
                if (run == 1 && (close = CloseOf(s, i, "*")) > 0)
                {
                    Flush();
                    pieces.Add(new Italic(ParseLine(s[(i + 1)..close])));
                    i = close + 1;
                    continue;
                }

                // An unclosed run is kept whole as text, so "**" stays "**".
                words.Append(s, i, run);
                i += run;
                continue;
            }

            
            // Image syntax is handled like a link. The "!" is consumed, and the alt text is shown
            // in place of the image.
            bool image = c == '!' && i + 1 < s.Length && s[i + 1] == '[';
            if (c == '[' || image)
            {
                if (LinkAt(s, image ? i + 1 : i, out var label,
                    out var address, out var after))
                {
                    Flush();
                    // Links are not rendered as anchors. The label is shown formatted, and the
                    // address follows in parentheses. For example, "[a](b)" shows "a (b)". When
                    // the label equals the address, it is shown once.
                    pieces.AddRange(ParseLine(label));
                    if (!string.Equals(label.Trim(), address, StringComparison.Ordinal))
                        words.Append(" (").Append(address).Append(')');
                    i = after;
                    continue;
                }
            }

            words.Append(c);
            i++;
        }
        Flush();
        return pieces;
    }

    private static int RunOf(string s, int i, char c)
    {
        int k = i;
        while (k < s.Length && s[k] == c) k++;
        return k - i;
    }

    /// <summary>
    /// The end of a code span: a run of exactly the opening length, so
    /// ``` `code` ``` keeps its inner backtick.
    /// </summary>
    private static int CloseOfCode(string s, int from, int run)
    {
        for (int i = from; i < s.Length; i++)
        {
            if (s[i] != '`') continue;
            int r = RunOf(s, i, '`');
            if (r == run) return i;
            // The whole run is skipped so that the tail of a longer run cannot match. With run 1,
            // the "``" in "`a``b`" is passed over.
            i += r - 1;
        }
        return -1;
    }

    /// <summary>
    /// Where a span of the given delimiter closes, or -1. An opener must be
    /// followed by text and its close preceded by text.
    /// </summary>
    private static int CloseOf(string s, int i, string delim)
    {
        int open = delim.Length;
        // The opener must be followed by a non-space character.
        if (i + open >= s.Length || char.IsWhiteSpace(s[i + open])) return -1;

        // The scan starts one character past the opener, so a span always holds at least one
        // character.
        for (int j = i + open + 1; j < s.Length; j++)
        {
            // Asterisks inside a closed code span cannot close emphasis.
            if (s[j] == '`')
            {
                var run = RunOf(s, j, '`');
                var close = CloseOfCode(s, j + run, run);
                if (close > 0) j = close + run - 1;
                continue;
            }
            if (s[j] == '*' && !char.IsWhiteSpace(s[j - 1]))
            {
                int run = RunOf(s, j, '*');
                // A single "*" closes only on a run of exactly one. "**" and "***" close on any
                // run at least as long as themselves, so "**a***" closes at the triple.
                if (run >= open && (open > 1 || run == 1)) return j;
                j += run - 1;
            }
        }
        return -1;
    }

    /// <summary>
    /// A link with a nested bracket pair is still a link, and formatted
    /// text can sit inside the brackets, so the two are parsed raw and
    /// their contents are parsed again afterwards.
    /// </summary>
    private static bool LinkAt(string s, int i, out string label,
        out string address, out int after)
    {
        label = address = "";
        after = i;

        int depth = 0, close = -1;
        for (int j = i; j < s.Length; j++)
        {
            // A backslash hides the next character from bracket counting, so "\]" does not end the
            // label.
            if (s[j] == '\\') { j++; continue; }
            if (s[j] == '[') depth++;
            else if (s[j] == ']' && --depth == 0) { close = j; break; }
        }
        // The "(" must follow "]" immediately. "[a] (b)" is not a link.
        if (close < 0 || close + 1 >= s.Length || s[close + 1] != '(') return false;

        int paren = 0, end = -1;
        for (int j = close + 1; j < s.Length; j++)
        {
            if (s[j] == '(') paren++;
            else if (s[j] == ')' && --paren == 0) { end = j; break; }
        }
        if (end < 0) return false;

        var target = s[(close + 2)..end].Trim();
        // address, then an optional "title"
        int split = target.IndexOfAny([' ', '\t']);
        address = (split < 0 ? target : target[..split]).Trim('<', '>');
        label = s[(i + 1)..close];
        after = end + 1;
        return label.Length > 0 || address.Length > 0;
    }

    // ---- rendering -----------------------------------------------------

    static RenderFragment Blocks(IReadOnlyList<Block> blocks) => builder =>
    {
        foreach (var block in blocks)
        {
            // Each block gets its own region, so sequence numbers restart inside it. This is why
            // the render helpers reuse small fixed numbers and can recurse.
            builder.OpenRegion(0);
            RenderBlock(builder, block);
            builder.CloseRegion();
        }
    };

    static RenderFragment Lines(IReadOnlyList<string> lines) => builder =>
        RenderLines(builder, lines);

    private static void RenderBlock(RenderTreeBuilder b, Block block)
    {
        switch (block)
        {
            case Heading h:
                // heading levels map onto h3 to h5
                b.OpenElement(0, h.Level <= 2 ? "h3" : h.Level == 3 ? "h4" : "h5");
                b.OpenRegion(1); RenderLine(b, h.Line); b.CloseRegion();
                b.CloseElement();
                break;
            case Paragraph p:
                b.OpenElement(2, "p");
                b.OpenRegion(3); RenderLines(b, p.Lines); b.CloseRegion();
                b.CloseElement();
                break;
            case Quote q:
                b.OpenElement(4, "blockquote");
                b.OpenRegion(5); RenderLines(b, q.Lines); b.CloseRegion();
                b.CloseElement();
                break;
            case CodeBlock c:
                b.OpenElement(6, "pre"); b.OpenElement(7, "code");
                b.AddContent(8, c.Code);
                b.CloseElement(); b.CloseElement();
                break;
            case Rule:
                b.OpenElement(9, "hr"); b.CloseElement();
                break;
            case ListBlock l:
                b.OpenRegion(10); RenderList(b, l); b.CloseRegion();
                break;
            case Table t:
                b.OpenRegion(11); RenderTable(b, t); b.CloseRegion();
                break;
        }
    }

    private static void RenderList(RenderTreeBuilder b, ListBlock list)
    {
        b.OpenElement(0, list.Ordered ? "ol" : "ul");
        // The start attribute is written only when it differs from the default of 1.
        if (list.Ordered && list.Start != 1)
            b.AddAttribute(1, "start", list.Start);

        foreach (var item in list.Items)
        {
            b.OpenElement(2, "li");
            b.OpenRegion(3); RenderLines(b, item.Lines); b.CloseRegion();
            foreach (var child in item.Children)
            {
                b.OpenRegion(4); RenderList(b, child); b.CloseRegion();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    private static void RenderTable(RenderTreeBuilder b, Table table)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "support-md-table");
        b.OpenElement(2, "table");

        b.OpenElement(3, "thead");
        b.OpenElement(4, "tr");
        foreach (var cell in table.Head)
        {
            b.OpenElement(5, "th");
            b.OpenRegion(6); RenderLine(b, cell); b.CloseRegion();
            b.CloseElement();
        }
        b.CloseElement(); b.CloseElement();

        b.OpenElement(7, "tbody");
        foreach (var row in table.Rows)
        {
            b.OpenElement(8, "tr");
            foreach (var cell in row)
            {
                b.OpenElement(9, "td");
                b.OpenRegion(10); RenderLine(b, cell); b.CloseRegion();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement(); b.CloseElement();
    }

    private static void RenderLines(RenderTreeBuilder b, IReadOnlyList<string> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            // Lines of one block are joined by line breaks rather than by spaces.
            if (i > 0) { b.OpenElement(0, "br"); b.CloseElement(); }
            b.OpenRegion(1); RenderLine(b, lines[i]); b.CloseRegion();
        }
    }

    private static void RenderLine(RenderTreeBuilder b, string line) =>
        RenderPieces(b, ParseLine(line));

    private static void RenderPieces(RenderTreeBuilder b, IReadOnlyList<Piece> pieces)
    {
        foreach (var piece in pieces)
        {
            switch (piece)
            {
                case Words w:
                    b.AddContent(0, w.Text);
                    break;
                case CodeWords c:
                    b.OpenElement(1, "code"); b.AddContent(2, c.Text); b.CloseElement();
                    break;
                case Bold bold:
                    b.OpenElement(3, "strong");
                    b.OpenRegion(4); RenderPieces(b, bold.Inner); b.CloseRegion();
                    b.CloseElement();
                    break;
                case Italic italic:
                    b.OpenElement(5, "em");
                    b.OpenRegion(6); RenderPieces(b, italic.Inner); b.CloseRegion();
                    b.CloseElement();
                    break;
            }
        }
    }

    // ---- render tree ---------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Inline output is used only when the content is exactly one paragraph. Anything else
        // renders as a div even when Inline is set.
        if (Inline && _blocks is { Count: 1 } only && only[0] is Paragraph single)
        {
            // a single paragraph renders inline
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", Css);
            __builder.AddContent(3, Lines(single.Lines));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", Css);
            __builder.AddContent(7, Blocks(_blocks));
            __builder.CloseElement();
        }
    }
}
