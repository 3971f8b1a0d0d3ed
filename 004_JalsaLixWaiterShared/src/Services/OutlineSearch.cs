using System.Globalization;
using System.Text;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Searching a report's outline (its section names) by what was typed or said.
/// </summary>
public static class OutlineSearch
{
    /// <summary>
    /// A text as the search compares it: lower case, accents dropped, every run of punctuation
    /// and spacing one space ("Let's see: Café-Sales" → "let s see cafe sales"), trimmed.
    /// </summary>
    public static string Normalize(string? text)
    {
        if (string.IsNullOrEmpty(text)) return "";
        var sb = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
            else if (sb.Length > 0 && sb[^1] != ' ') sb.Append(' ');
        }
        return sb.ToString().TrimEnd();
    }
}
