/*
 * Turns one search term into one kind of key: colon-separated numbers, a Guid, a whole number or
 * plain text. Parse tests these in that order and returns at the first match, filling only that
 * match's fields of a fresh Result.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One search box for receipts
    /// </summary>
    public static class SmartSearch
    {
        /// <summary>
        /// ":" -> the raw codes (EoD # : CR # : Receipt #, e.g. "1234:12:12345"),
        /// a guid -> the id, a whole number -> the receipt number,
        /// anything else -> text search
        /// </summary>
        public static Result Parse(string term)
        {
            var result = new Result();

            // Trimming first means "  42 " parses as 42; null or blank gives a Result whose
            // IsEmpty is true.
            term = term?.Trim();
            if (string.IsNullOrEmpty(term))
                return result;

            if (term.Contains(":"))
            {
                // EoD#:till#:short#
                var parts = term.Split(':');
                // Each part parses on its own: "1234:12:12345" sets all three, "12:x" sets only
                // NumberEodNr, and "a:b" sets none, so IsEmpty is true.
                if (parts.Length > 0 && int.TryParse(parts[0], out var eod))
                    result.NumberEodNr = eod;
                if (parts.Length > 1 && int.TryParse(parts[1], out var cr))
                    result.NumberCrNr = cr;
                // Parts past the third are ignored, so "1:2:3:9" reads as "1:2:3".
                if (parts.Length > 2 && int.TryParse(parts[2], out var nr))
                    result.NumberNr = nr;
                return result;
            }

            if (Guid.TryParse(term, out var id))
            {
                result.SearchGuid = id;
                return result;
            }

            // int.TryParse accepts a sign, so "-5" gives SearchNumber -5, while "99999999999"
            // overflows int and falls to SearchText.
            if (int.TryParse(term, out var number))
            {
                result.SearchNumber = number;
            }
            else
            {
                result.SearchText = term;
            }

            return result;
        }

        public class Result
        {
            public int? NumberEodNr;
            public int? NumberCrNr;
            public int? NumberNr;
            public Guid? SearchGuid;
            public int? SearchNumber;
            public string SearchText;

            public bool IsEmpty => !NumberEodNr.HasValue && !NumberCrNr.HasValue && !NumberNr.HasValue
                && !SearchGuid.HasValue && !SearchNumber.HasValue
                && string.IsNullOrEmpty(SearchText);
        }
    }
}
