using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Turns display-formatted number text back into the invariant form every
/// wire number rides in. Under en-ZA decimal commas are the norm and spaces
/// are thousands separators, so "4 300,50" is a typical entry and must
/// become "4300.50", not 430050.
/// </summary>
public static class NumericText
{
    /// <summary>
    /// Display text in, invariant text out; <c>null</c> = not a number under
    /// the given conventions. A leading currency symbol of
    /// <paramref name="locale"/> is dropped.
    /// </summary>
    public static string? ToInvariant(string text, CultureInfo display, CultureInfo locale)
    {
        var t = text.Trim();
        var symbol = locale.NumberFormat.CurrencySymbol;
        // Ordinal match against the locale's symbol, e.g. "R 12,50" under en-ZA becomes "12,50".
        if (symbol.Length > 0 && t.StartsWith(symbol, StringComparison.Ordinal))
            t = t[symbol.Length..].TrimStart();

        // "1 537,08": spaces only ever read as thousands grouping.
        if (t.Any(char.IsWhiteSpace))
        {
            // Groups must be exactly three digits after a one-to-three digit lead: "4 300,50"
            // passes, "43 00" returns null.
            var m = Regex.Match(t, @"^([+-]?)(\d{1,3}(?:\s\d{3})+)([,.]\S*)?$");
            if (!m.Success) return null;
            // Only the whitespace is removed; the decimal tail is left for the separator rules
            // below.
            t = m.Groups[1].Value + Regex.Replace(m.Groups[2].Value, @"\s", "") + m.Groups[3].Value;
        }

        var n = t.Count(ch => ch is ',' or '.');
        // No separators: the text is returned as is, without checking that it is digits.
        if (n == 0) return t;

        // A lone separator is decimal — except a comma-group, dot-decimal
        // locale's "1,537", which is a thousands grouping.
        if (n == 1)
        {
            var ni = locale.NumberFormat;
            // Uses the locale, not the display culture: under en-US "1,537" gives "1537", while
            // under en-ZA it gives "1.537".
            if (ni.NumberGroupSeparator == "," && ni.NumberDecimalSeparator == "."
                && Regex.IsMatch(t, @"^[+-]?\d{1,3},\d{3}$"))
                return t.Replace(",", "");

            // "12,5" and "12.5" both give "12.5".
            return t.Replace(',', '.');
        }

        // Two or more: the display culture's grouping and decimal separators
        // must both fit, or the number is refused.
        var info = display.NumberFormat;
        var group = info.NumberGroupSeparator;
        var dec = info.NumberDecimalSeparator;
        // A culture using any other separator, or the same one for both, refuses every
        // multi-separator number.
        if (group is not ("," or ".") || dec is not ("," or ".") || group == dec) return null;
        // With "," grouping and "." decimal, "1,234,567.89" gives "1234567.89"; a trailing decimal
        // point with no digits keeps the ".", giving "1234.".
        var m2 = Regex.Match(t, $@"^([+-]?)(\d{{1,3}}(?:{Regex.Escape(group)}\d{{3}})+)(?:{Regex.Escape(dec)}(\d*))?$");
        if (!m2.Success) return null;
        return m2.Groups[1].Value + m2.Groups[2].Value.Replace(group, "")
            + (m2.Groups[3].Success ? "." + m2.Groups[3].Value : "");
    }
}
