/*
 * Parses a typed cash amount in two steps: a regex checks its shape, then it is converted
 * independently of culture, so the same text yields the same amount on every device.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One spelling of "a cash amount the user typed", shared so that every caller parses it
/// identically.
/// </summary>
public static class PosAmounts
{
    /// <summary>
    /// A positive amount the user typed, or null when it is not one. This is deliberately
    /// narrower than <c>decimal.TryParse</c>: no currency symbol, no grouping and no sign,
    /// with 1..2 decimal places (a decimal point OR a decimal comma). '.' is the decimal
    /// separator in the parsed value, whatever the culture is.
    /// Null on an invalid wording and on ZERO.
    /// </summary>
    public static decimal? Strict(string? arg)
    {
        // Null input becomes the empty string and surrounding whitespace is dropped, so " 5 " is
        // accepted while null fails the pattern.
        string raw = (arg ?? "").Trim();
        // "12,5" passes and becomes 12.5. "1,234" fails, because a comma is always read as a
        // decimal separator with at most two digits after it. "0.00" passes the shape but is
        // rejected below as zero.
        if (!Regex.IsMatch(raw, @"^\d+([.,]\d{1,2})?$"))
        {
            // Grouping, a currency symbol, a sign, an exponent and an empty string are not
            // spellings of an amount.
            return null;
        }
        // decimal.TryParse, never decimal.Parse: the shape alone cannot guarantee success
        // (a long enough run of digits is beyond decimal's range), and a rule that may throw
        // is not a rule.
        return decimal.TryParse(
                raw.Replace(',', '.'),
                NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture,
                out decimal amount) && amount > 0
            ? amount
            : null;
    }
}
