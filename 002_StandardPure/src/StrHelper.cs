namespace StandardPure
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Case-insensitive <see cref="string"/> helpers.
    /// </summary>
    public static class StrHelper
    {
        /// <summary>
        /// Shapes match the BCL numeric TryParse overloads, so methods such as decimal.TryParse can
        /// be passed directly.
        /// </summary>
        public delegate bool TryParseDelegateFull<T>(string str, NumberStyles style, IFormatProvider provider, out T value);
        public delegate bool TryParseDelegate<T>(string str, out T value);
        public const string TagLineSeparator = " * ";

        /// <summary>
        /// Case-insestive <see cref="String"/> "contains" method.
        /// </summary>
        public static bool Like(string? s1, string? s2)
        {
            if (s1 == null || s2 == null)
                return false;
            // An empty s2 matches any non-null s1.
            return s1.IndexOf(s2, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Case-insestive <see cref="String"/> "contains" method. optionally works only on the digits of the values.
        /// </summary>
        public static bool LikeDigits(string? s1, string? s2, bool s1ToDigits, bool s2ToDigits)
        {
            if (s1 == null || s2 == null)
                return false;
            if (s1ToDigits)
                s1 = new string(s1.Where(Char.IsDigit).ToArray());
            if (s2ToDigits)
                s2 = new string(s2.Where(Char.IsDigit).ToArray());
            // Checked after digit stripping, so a value with no digits never matches.
            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
                return false;
            return Like(s1, s2);
        }

        /// <summary>
        /// Case-insensitive <see cref="String"/> "equals" method. a handy extension to the <see cref="Object.Equals(object)"/> method.
        /// </summary>
        public static bool Is(this string? s1, string? s2)
        {
            if (s1 == null || s2 == null)
                return false;
            return (s1.Equals(s2, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// <see cref="String"/> "is null, empty or whitespace" method. checks whether the trimmed value is null or empty
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string? value) =>
            string.IsNullOrEmpty(value?.Trim());

        /// <summary>
        /// Shortcut to <see cref="String.IsNullOrEmpty"/>.
        /// </summary>
        public static bool IsNOE(this string? value) => string.IsNullOrEmpty(value);
        /// <summary>
        /// Shortcut to <see cref="String.IsNullOrEmpty"/>.
        /// </summary>
        public static bool IsNotNOE([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] this string? value) => !IsNOE(value);

        /// <summary>
        /// return the default value if value is null or empty
        /// </summary>
        public static string? DefaultWhenIsNOE(this string? value, string? defaultValue = default)
        {
            if (!IsNOE(value))
                return value;
            return defaultValue;
        }

        public static int OccursCount(this string text, char character)
        {
            int count = 0;
            foreach (char c in text)
            {
                if (c == character)
                    count++;
            }

            return count;
        }

        public static int LengthNullIsZero(this string? text) =>
            (!string.IsNullOrEmpty(text) ? text.Length : 0);

        /// <summary>
        /// Inserts a space before an uppercase letter that follows a lowercase letter or other
        /// non-space character, after turning underscores into spaces: "HelloWorld_fooBar" becomes
        /// "Hello World foo Bar". Runs of capitals stay together.
        /// </summary>
        public static string SpaceULcase(this string? text)
        {
            try
            {
                // Whitespace-only input returns an empty string, not the input.
                if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                    return string.Empty;

                text = text.Replace('_', ' ');
                StringBuilder stringBuilder = new StringBuilder(text.Length * 2);
                stringBuilder.Append(text[0]);
                for (int i = 1; i < text.Length; i++)
                {
                    if (char.IsUpper(text[i]) && text[i - 1] != ' ' && !char.IsUpper(text[i - 1]))
                        stringBuilder.Append(' ');
                    stringBuilder.Append(text[i]);
                }
                return stringBuilder.ToString();
            }
            catch
            {
                return text;
            }
        }

        /// <summary>
        /// normalizes line breaks so that every line feed (\n) is preceded by a carriage return (\r\n)
        /// </summary>
        public static string? FullNewLine(this string? value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Carriage returns are removed first so that existing \r\n does not turn into \r\r\n;
            // a lone \r is dropped, not converted.
            return value.Replace("\r", "").Replace("\n", "\r\n");
        }

        public static string? Truncate(this string? value, int maxLength, bool addEllipsisString = false, string ellipsisString = "...")
        {
            if (value == null)
                return null;
            // The ellipsis is added after the cut, so the result can be up to maxLength plus the
            // ellipsis length.
            if (value.Length > maxLength)
                return value.Substring(0, maxLength) + (addEllipsisString ? ellipsisString : null);
            return value;
        }

        /// <summary>
        /// if the string is empty return null, else returns the unchanged value.
        /// </summary>
        public static string? Empty2Null(this string? value, bool trimValue = false)
        {
            if (value == null)
                return null;
            if (trimValue)
                value = value.Trim();

            if (!IsNOE(value))
                return value;
            return null;
        }

        /// <summary>
        /// if the string is empty return null, else returns the value after <see cref="String.Trim()"/> is called.
        /// </summary>
        public static string? TrimEmpty2Null(this string? value) => Empty2Null(value, true);

        /// <summary>
        /// remove all kind of whitespace, not just the "space" character (form feed, newline, tab, vertical tab etc.)
        /// </summary>
        public static string RemoveWhitespace(this string input) => new string(input.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());

        /// <summary>
        /// remove all non letters and digits from a string.
        /// </summary>
        public static string RemoveNonAlphanumeric(this string input, params char[] ignoreChars) => new string(input.ToCharArray().Where(c => Char.IsLetterOrDigit(c) || LinqHelper.IsNotNOE(ignoreChars) && ignoreChars.Contains(c)).ToArray());

        /// <summary>
        /// remove all non numbers from a string.
        /// </summary>
        public static string RemoveNonNumeric(this string input) => new string(input.ToCharArray().Where(c => Char.IsDigit(c)).ToArray());

        /// <summary>
        /// remove all occurrences of one string (trimString) from the beginning of another string (target).
        /// </summary>
        public static string TrimStart(this string target, string trimString)
        {
            if (string.IsNullOrEmpty(trimString))
                return target;
            string result = target;
            // StartsWith and EndsWith here use culture-sensitive comparison; repeated prefixes or
            // suffixes are all removed.
            while (result.StartsWith(trimString))
            {
                result = result.Substring(trimString.Length);
            }
            return result;
        }

        /// <summary>
        /// remove all occurrences of one string (trimString) from the end of another string (target).
        /// </summary>
        public static string TrimEnd(this string target, string trimString)
        {
            if (string.IsNullOrEmpty(trimString))
                return target;
            string result = target;
            while (result.EndsWith(trimString))
            {
                result = result.Substring(0, result.Length - trimString.Length);
            }
            return result;
        }

        /// <summary>
        /// replace new line (\r\n, \n or \r) with the specified character
        /// </summary>
        public static string? ReplaceNewLine(this string? target, string replaceWith)
        {
            if (IsNOE(target))
                return target;
            // \r\n is replaced first so that it yields one replacement and not two.
            return target.Replace("\r\n", replaceWith).Replace("\r", replaceWith).Replace("\n", replaceWith);
        }

        /// <summary>
        /// combines the lines of the tag to a single line.
        /// </summary>
        public static string? TagOneLine(this string? tag)
        {
            if (IsNOE(tag))
                return tag;
            return string.Join(TagLineSeparator, tag.TagLines());
        }

        /// <summary>
        /// extracts lines from the tag.
        /// </summary>
        public static string[] TagLines(this string? tag)
        {
            if (IsNOE(tag))
                return Array.Empty<string>();
            // Blank and whitespace-only lines are dropped, and each line is trimmed.
            return tag
                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// returns null when input is null, doesn't alter the string except to make the first character an upper case letter
        /// </summary>
        public static string? FirstCharToUpper(this string? str)
        {
            if (str == null)
                return null;
            // Only the first character is uppercased; a one-character string goes through ToUpper
            // on the whole string, which is the same thing.
            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);
            return str.ToUpper();
        }

        public static string? WithFullStop(this string? sentence)
        {
            if (sentence == null)
                return null;
            if (!sentence.EndsWith("."))
                return sentence + ".";
            return sentence;
        }

        /// <summary>
        /// same as <see cref="string.Join(string, IEnumerable{string})"/> but checks for nulls and can remove nulls or empty strings
        /// </summary>
        public static string? Join(string? separator, string?[]? values, bool skipNullOrEmpty)
        {
            if (LinqHelper.IsNOE(values))
                return null;
            if (!skipNullOrEmpty)
                return string.Join(separator, values);
            return string.Join(separator, values.Where(s => s.IsNotNOE()));
        }
        /// <summary>
        /// same as <see cref="string.Join(string, string[])"/> but uses <see cref="string.IsNullOrEmpty(string)"/> to check for nulls or empty strings
        /// </summary>
        public static string? JoinNotNOE(string separator, params string?[]? values)
        {
            if (LinqHelper.IsNOE(values))
                return null;
            return string.Join(separator, values.Where(s => s.IsNotNOE()));
        }
        /// <summary>
        /// same as <see cref="string.Join(string, IEnumerable{string})"/> but uses <see cref="string.IsNullOrEmpty(string)"/> to check for nulls or empty strings
        /// </summary>
        public static string? JoinNotNOE(string separator, IEnumerable<string?>? values)
        {
            if (LinqHelper.IsNOE(values))
                return null;
            return string.Join(separator, values.Where(s => s.IsNotNOE()));
        }

        /// <summary>
        /// check for nulls, the <see cref="string.Concat(string[])"/> method doesn't.
        /// </summary>
        public static string? PrefixSafe(this string? str, string textToAdd) => str == null ? null : str + textToAdd;
        /// <summary>
        /// check for nulls, the <see cref="string.Concat(string[])"/> method doesn't.
        /// </summary>
        public static string? SuffixSafe(this string? str, string textToInsert) => str == null ? null : textToInsert + str;
        /// <summary>
        /// check for nulls, the <see cref="string.Concat(string[])"/> method doesn't.
        /// </summary>
        public static string? PrefixSuffixSafe(this string? str, string textToInsert, string textToAdd) => str == null ? null : textToInsert + str + textToAdd;

        /// <summary>
        /// Word wrap a string to a certain width, on word boundaries. 
        /// Example: word wrap a textbox's contents for printing
        /// </summary>
        /// <param name="text">String to word wrap</param>
        /// <param name="width">Number of characters per line</param>
        /// <param name="splitLongWords">Break any words longer than the column width</param>
        public static string WrapText(this string text, int width, bool splitLongWords = true)
        {
            StringBuilder result = new StringBuilder();
            int start = 0;
            int column = 0;

            void AddWord(string word)
            {
                // Long words are cut into chunks of width characters; each chunk is handled again
                // as an ordinary word.
                if (splitLongWords && word.Length > width)
                {
                    int wordStart = 0;
                    while (wordStart < word.Length)
                    {
                        string piece = word.Substring(wordStart, Math.Min(width, word.Length - wordStart));
                        AddWord(piece);
                        wordStart += piece.Length;
                    }
                    return;
                }
                // A word whose length plus the current column reaches the width goes on a new
                // line, so lines stay shorter than width. A word at column 0 is written even if it
                // is long.
                if (column + word.Length >= width)
                {
                    if (column > 0)
                    {
                        result.AppendLine();
                        column = 0;
                    }
                }
                else if (column > 0)
                {
                    result.Append(' ');
                    column += 1;
                }
                result.Append(word);
                column += word.Length;
            }

            while (start < text.Length)
            {
                int wordEnd = text.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }, start);
                if (wordEnd == -1)
                    break;
                // Consecutive separators produce empty words, which are skipped; line breaks in
                // the input are not kept.
                if (wordEnd == start)
                {
                    start += 1;
                    continue;
                }
                AddWord(text.Substring(start, wordEnd - start));
                start = wordEnd + 1;
            }
            // The text after the last separator has no terminating separator and is added here.
            if (start < text.Length)
                AddWord(text.Substring(start));

            return result.ToString();
        }

        public static string? SubstringIdx(this string? value, int startIndex, int endIndex)
        {
            if (IsNOE(value))
                return value;
            // endIndex is exclusive and is clamped to the length; a start at or after the end
            // gives null.
            if (endIndex > value.Length)
                endIndex = value.Length;

            if (startIndex >= endIndex)
                return default;
            return value.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Null or empty input gives null without calling parse; a failed parse also gives null.
        /// </summary>
        public static T? TryParseOrNull<T>(TryParseDelegate<T> parse, string str) where T : struct => IsNOE(str) ? null : parse(str, out var value) ? value : null;
        public static T? TryParseOrNull<T>(TryParseDelegateFull<T> parse, NumberStyles style, IFormatProvider provider, string str) where T : struct => IsNOE(str) ? null : parse(str, style, provider, out var value) ? value : null;

        public static T? TryParseNullAs<T>(this string str, TryParseDelegate<T> parse) where T : struct => IsNOE(str) ? null : parse(str, out var value) ? value : null;
        public static T? TryParseNullAs<T>(this string str, TryParseDelegateFull<T> parse, NumberStyles style, IFormatProvider provider) where T : struct => IsNOE(str) ? null : parse(str, style, provider, out var value) ? value : null;

        public static decimal? TryParseNullAsInvariantDecimal(this string str) => TryParseNullAs<decimal>(str, decimal.TryParse, NumberStyles.Number, CultureInfo.InvariantCulture);

        public static string? SafeSubstring(this string? text, int start, int length)
        {
            if (text == null)
                return null;

            // A start past the end gives an empty string; a start inside the text gives up to
            // length characters.
            if (text.Length > start)
            {
                if (text.Length - start > length)
                    return text.Substring(start, length);
                else
                    return text.Substring(start);
            }
            else
                return "";
        }

        public static List<T> SafeAddRange<T>(this List<T> mainCollection, IEnumerable<T>? addCollection)
        {
            if (mainCollection != null && LinqHelper.IsNotNOE<T>(addCollection))
                mainCollection.AddRange(addCollection);
            return mainCollection;
        }

        public static string CombineURL(string uri1, string uri2) => uri1.TrimEnd('/') + "/" + uri2.TrimStart('/');

        public static string? Base64Encode(string? plainText)
        {
            if (IsNOE(plainText))
                return plainText;
            var textBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(textBytes);
        }
        public static string? Base64Decode(string? base64EncodedData)
        {
            if (IsNOE(base64EncodedData))
                return base64EncodedData;
            // Throws FormatException on input that is not valid Base64.
            byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
        public static string? CmdStr2HexStr(string cmd)
        {
            if (!cmd.IsNotNOE())
                return null;
            // Each UTF-16 code unit is written as at least two hex digits and joined by ", ": "AB"
            // gives "41, 42".
            return string.Join(", ", Array.ConvertAll(cmd.ToArray(), x => ((int)x).ToString("X2")));
        }
        public static string? HexStr2CmdStr(string hex)
        {
            if (IsNOE(hex))
                return null;
            var sb = new StringBuilder();
            foreach (var chr in hex.Split(',').Select(s => s.Trim()).Where(s => !IsNOE(s)))
                sb.Append((char)short.Parse(chr, NumberStyles.AllowHexSpecifier));
            return sb.ToString();
        }
    }
}
