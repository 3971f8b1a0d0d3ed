/*
 * Converts a receipt's lines to a portable JSON text and reads them back from JSON or from plain
 * text. ToJson writes a header (tag, version, kind, section, optional site, local copy time), then
 * one compact object per line from LineJson, leaving out default values; FileName builds a
 * matching download name. Parse picks FromJson or FromText by the input's first characters. Both
 * finish through Finish, which requires at least one line, caps line length and strips control
 * characters. Every failure goes through Fail, which empties Lines and Notes and sets Error, so a
 * Parsed either is Ok with lines or carries only a message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Copying a receipt's lines from one site to another, through a piece of
/// text or a file.</summary>
public static class ReceiptLinesTransfer
{
    /// <summary>
    /// Written as the "jalsalix" property; on import a present tag must equal this exactly.
    /// </summary>
    public const string Tag = "receipt-lines";
    /// <summary>
    /// Imports whose integer "version" is higher than this are refused; equal, lower or non-integer
    /// versions pass.
    /// </summary>
    public const int Version = 1;
    /// <summary>
    /// Enforced on both JSON and plain-text import; ToJson does not check it.
    /// </summary>
    public const int MaxLines = 200;
    /// <summary>
    /// Checked in Finish before control characters are removed, so tabs and control characters
    /// count toward the length.
    /// </summary>
    public const int MaxLineLength = 1000;

    public const string CopiedKey = "receiptlines.copied";

    /// <summary>
    /// The index in each array is the numeric value stored on a line: align 0 to 2, style 0 to 3.
    /// Index 0 is the default that export leaves out.
    /// </summary>
    private static readonly string[] AlignNames = { "left", "center", "right" };
    private static readonly string[] StyleNames = { "normal", "tall", "wide", "tall+wide" };
    /// <summary>
    /// Matches "VAT" as a whole word, or "TAX", whitespace, "INVOICE", in any case: "vat 5%" and
    /// "Tax  Invoice" match, "VATS" does not.
    /// </summary>
    private static readonly Regex TaxLineRegex = new(@"\bVAT\b|TAX\s+INVOICE", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex VatLineRegex = new(@"\bVAT\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static bool IsTaxLine(string text) => !string.IsNullOrWhiteSpace(text) && TaxLineRegex.IsMatch(text);
    public static bool IsVatLine(string text) => !string.IsNullOrWhiteSpace(text) && VatLineRegex.IsMatch(text);

    /// <summary>
    /// Known kinds are matched case-insensitively; any other kind is returned unchanged, and null
    /// becomes "".
    /// </summary>
    public static string KindName(string kind) => (kind?.ToLowerInvariant()) switch
    {
        "guestcheck" => "Guest Check",
        "salesreceipt" => "Sales Receipt",
        "kitchen" => "Kitchen Slip",
        _ => kind ?? ""
    };

    /// <summary>
    /// Upper-cases the first character and lower-cases the rest, so "MAIN" becomes "Main".
    /// </summary>
    public static string SectionName(string section)
    {
        if (string.IsNullOrEmpty(section)) return "";
        return char.ToUpperInvariant(section[0]) + section[1..].ToLowerInvariant();
    }

    // ------------------------------------------------------------------ export

    /// <summary>The receipt as a JSON text. Defaults are left out (left / normal /
    /// not bold ... / visible). The timestamp is in local time, so there is no "Z"
    /// on it.</summary>
    public static string ToJson(IReadOnlyList<ReceiptLine_Api> lines, string? site, string kind, string section, DateTime copiedLocal)
    {
        // Built by hand so each receipt line takes one row of output and default values can be
        // omitted; every value still goes through Str for escaping.
        var sb = new StringBuilder();
        sb.Append("{\n");
        sb.Append("  \"jalsalix\": ").Append(Str(Tag)).Append(",\n");
        sb.Append("  \"version\": ").Append(Version).Append(",\n");
        // kind and section must not be null, as both are lower-cased.
        sb.Append("  \"kind\": ").Append(Str(kind.ToLowerInvariant())).Append(",\n");
        sb.Append("  \"section\": ").Append(Str(section.ToLowerInvariant())).Append(",\n");
        if (!string.IsNullOrWhiteSpace(site)) sb.Append("  \"site\": ").Append(Str(site)).Append(",\n");
        // Minute precision, invariant culture and no offset, in the form "yyyy-MM-dd HH:mm".
        sb.Append("  \"copied\": ").Append(Str(copiedLocal.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture))).Append(",\n");
        sb.Append("  \"lines\": [\n");
        // A comma follows every line but the last, so the array stays valid JSON.
        for (int i = 0; i < lines.Count; i++) sb.Append("    ").Append(LineJson(lines[i])).Append(i < lines.Count - 1 ? ",\n" : "\n");
        sb.Append("  ]\n}\n");
        return sb.ToString();
    }

    private static string LineJson(ReceiptLine_Api l)
    {
        var parts = new List<string> { "\"text\": " + Str(l.line_text ?? "") };
        // Values outside the named range are left out just like 0, so they import back as the
        // default.
        if (l.line_align is > 0 and < 3) parts.Add("\"align\": " + Str(AlignNames[l.line_align]));
        if (l.line_style is > 0 and < 4) parts.Add("\"style\": " + Str(StyleNames[l.line_style]));
        if (l.line_bold) parts.Add("\"bold\": true");
        if (l.line_italic) parts.Add("\"italic\": true");
        if (l.line_underline) parts.Add("\"underline\": true");
        if (l.line_red) parts.Add("\"red\": true");
        // Written only when false, because import starts every line as visible.
        if (!l.line_visible) parts.Add("\"visible\": false");
        return "{ " + string.Join(", ", parts) + " }";
    }

    /// <summary>A JSON string literal, escaped with the relaxed encoder so that
    /// non-ASCII text stays legible.</summary>
    private static string Str(string s) => "\"" + JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\"";

    /// <summary>What the file is saved as: "guestcheck-main_The-Bistro_2026-08-04.json".</summary>
    public static string FileName(string kind, string section, string? site, DateTime local)
    {
        // Each run of characters other than ASCII letters and digits becomes one hyphen, and edge
        // hyphens are trimmed: "The Bistro!" gives "The-Bistro". If nothing is left, "site" is
        // used.
        var s = Regex.Replace(site ?? "", "[^A-Za-z0-9]+", "-").Trim('-');
        return $"{kind.ToLowerInvariant()}-{section.ToLowerInvariant()}_{(s.Length > 0 ? s : "site")}_{local.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}.json";
    }

    // ------------------------------------------------------------------ import

    public sealed class Parsed
    {
        public List<ReceiptLine_Api> Lines { get; } = new();
        public List<string> Notes { get; } = new();
        /// <summary>
        /// Set only when the JSON root is an object; bare arrays and plain text leave it null.
        /// </summary>
        public Source? From { get; set; }
        public bool PlainText { get; set; }
        public string? Error { get; set; }
        public bool Ok => Error is null;
    }

    public sealed record Source(string? Site, string? Kind, string? Section, string? Copied);

    /// <summary>A text or a file's contents: a JSON object (or a bare list), or one
    /// plain line per line. Anything else is a reason to stop.</summary>
    public static Parsed Parse(string text)
    {
        var p = new Parsed();
        // The trimmed copy only decides the format; plain text is read from the original, so
        // leading blank lines and indentation are kept.
        var t = (text ?? "").Trim();
        if (t.Length == 0) return Fail(p, "Nothing to paste.");
        if (t.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase) || t.StartsWith("<ArrayOf", StringComparison.OrdinalIgnoreCase))
            return Fail(p, "That looks like a stored setting (XML). Paste lines copied in Receipt Lines, a downloaded .json file, or plain text.");
        // Any input starting with a single "[" is treated as JSON and must parse, while "[[[" goes
        // to plain text.
        if (t.StartsWith('{') || (t.StartsWith('[') && !t.StartsWith("[[[", StringComparison.Ordinal)))
            return FromJson(p, t);
        return FromText(p, text!);
    }

    private static Parsed FromJson(Parsed p, string t)
    {
        JsonDocument doc;
        try
        {
            // Trailing commas and comments are accepted so hand-edited files still load.
            doc = JsonDocument.Parse(t, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        }
        catch (JsonException ex)
        {
            // The exception's line number is zero-based, so one is added for the message.
            return Fail(p, $"That isn't valid JSON (near text line {(ex.LineNumber ?? 0) + 1}). Fix it, or paste plain text instead.");
        }

        using (doc)
        {
            var root = doc.RootElement;
            JsonElement linesEl;
            if (root.ValueKind == JsonValueKind.Object)
            {
                // A missing "jalsalix" tag is accepted, so hand-written objects with only "lines"
                // still import. A tag that is present must match exactly, case included.
                if (root.TryGetProperty("jalsalix", out var tag) && !(tag.ValueKind == JsonValueKind.String && tag.GetString() == Tag))
                    return Fail(p, "That file isn't receipt lines.");
                if (root.TryGetProperty("version", out var v) && v.TryGetInt32(out var ver) && ver > Version)
                    return Fail(p, "These lines were saved by a newer version of the app: reload the page and paste again.");
                if (!root.TryGetProperty("lines", out linesEl) || linesEl.ValueKind != JsonValueKind.Array)
                    return Fail(p, "That JSON has no \"lines\" list.");
                // Header values that are missing or not strings become null.
                p.From = new Source(Text(root, "site"), Text(root, "kind"), Text(root, "section"), Text(root, "copied"));
            }
            else if (root.ValueKind == JsonValueKind.Array)
            {
                linesEl = root;
            }
            else
            {
                return Fail(p, "That JSON isn't a list of lines.");
            }

            // n is the 1-based element number used in messages; the 201st element fails before it
            // is read.
            int n = 0;
            foreach (var el in linesEl.EnumerateArray())
            {
                n++;
                if (n > MaxLines) return Fail(p, $"That's more than {MaxLines} lines.");
                if (el.ValueKind != JsonValueKind.Object)
                    return Fail(p, $"Line {n} isn't a line: {{ \"text\": \"...\" }}.");
                // Omitted properties keep these defaults, which match what LineJson leaves out.
                var line = new ReceiptLine_Api { line_text = "", line_visible = true };
                foreach (var prop in el.EnumerateObject())
                {
                    // Names match in any case. A repeated property is applied each time, so the
                    // last one wins; any error stops the whole import.
                    string? err = prop.Name.ToLowerInvariant() switch
                    {
                        "text" => prop.Value.ValueKind switch
                        {
                            JsonValueKind.String => Set(() => line.line_text = prop.Value.GetString() ?? ""),
                            JsonValueKind.Null => null,
                            _ => $"Line {n}: \"text\" must be text.",
                        },
                        "align" => Choice(prop.Value, AlignNames, n, "align", v => line.line_align = v),
                        "style" => Choice(prop.Value, StyleNames, n, "style", v => line.line_style = v),
                        "bold" => Flag(prop.Value, n, "bold", v => line.line_bold = v),
                        "italic" => Flag(prop.Value, n, "italic", v => line.line_italic = v),
                        "underline" => Flag(prop.Value, n, "underline", v => line.line_underline = v),
                        "red" => Flag(prop.Value, n, "red", v => line.line_red = v),
                        "visible" => Flag(prop.Value, n, "visible", v => line.line_visible = v),
                        _ => null, // Unknown properties are ignored.
                    };
                    if (err is not null) return Fail(p, err);
                }
                // JSON text may hold line breaks; plain text cannot, since it is split on them.
                if (line.line_text.IndexOfAny(new[] { '\r', '\n' }) >= 0)
                    return Fail(p, $"Line {n} has a line break in its text: make it two lines.");
                p.Lines.Add(line);
            }
        }
        return Finish(p);
    }

    private static Parsed FromText(Parsed p, string text)
    {
        // CRLF and lone CR are turned into LF before splitting.
        var all = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
        // A single trailing newline adds no empty last line: "a\nb\n" gives two lines, but "a\n\n"
        // gives "a" and one blank line.
        if (all.Count > 1 && all[^1].Length == 0) all.RemoveAt(all.Count - 1);
        if (all.Count > MaxLines) return Fail(p, $"That's more than {MaxLines} lines.");
        foreach (var l in all)
            p.Lines.Add(new ReceiptLine_Api { line_text = l.TrimEnd(), line_visible = true });
        p.PlainText = true;
        return Finish(p);
    }

    private static Parsed Finish(Parsed p)
    {
        // An empty list, such as "[]" or {"lines": []}, ends here.
        if (p.Lines.Count == 0) return Fail(p, "There are no lines in it.");
        // Tabs become spaces; other control characters are removed, as they would
        // reach the printer as commands.
        var dropped = new List<int>();
        for (int i = 0; i < p.Lines.Count; i++)
        {
            var t = p.Lines[i].line_text ?? "";
            if (t.Length > MaxLineLength)
                return Fail(p, $"Line {i + 1} is longer than {MaxLineLength} characters.");
            // Tabs become spaces, then characters below 0x20 and DEL are dropped: "A\tB" plus a
            // bell character becomes "A B".
            var clean = new string(t.Select(ch => ch == '\t' ? ' ' : ch).Where(ch => !(ch < 0x20 || ch == 0x7f)).ToArray());
            if (clean != t)
            {
                p.Lines[i].line_text = clean;
                dropped.Add(i + 1);
            }
        }
        if (dropped.Count > 0)
            p.Notes.Add("Removed invisible control characters from line " + string.Join(", ", dropped) + ": the printer would take them as commands.");
        return p;
    }

    private static string? Choice(JsonElement value, string[] names, int line, string what, Action<int> set)
    {
        if (value.ValueKind == JsonValueKind.String)
        {
            // String values are trimmed and matched in any case, so " Center " sets 1; numbers are
            // taken as the index when in range.
            int i = Array.FindIndex(names, n => n.Equals(value.GetString()?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return Set(() => set(i));
        }
        else if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int n) && n >= 0 && n < names.Length)
            return Set(() => set(n));
        // Any other value, null included, fails with its raw JSON quoted in the message.
        return $"Line {line}: {what} {value.GetRawText()} isn't one of {string.Join(", ", names)}.";
    }

    /// <summary>
    /// Only JSON true or false are accepted; the string "true" or the number 1 fails.
    /// </summary>
    private static string? Flag(JsonElement value, int line, string what, Action<bool> set) => value.ValueKind switch
    {
        JsonValueKind.True => Set(() => set(true)),
        JsonValueKind.False => Set(() => set(false)),
        _ => $"Line {line}: {what} must be true or false.",
    };

    /// <summary>
    /// Runs the assignment and returns null, so an assignment reads as "no error" inside the switch
    /// expressions.
    /// </summary>
    private static string? Set(Action apply) { apply(); return null; }

    private static string? Text(JsonElement root, string name) =>
        root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Lines and Notes are cleared so a failed result carries nothing partial; From and PlainText
    /// are left as they were.
    /// </summary>
    private static Parsed Fail(Parsed p, string error) { p.Lines.Clear(); p.Notes.Clear(); p.Error = error; return p; }
}
