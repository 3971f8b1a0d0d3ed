/*
 * Pins down the behaviour of the StandardPure helpers by calling their static and extension
 * methods directly and asserting on what they return. The areas covered are gzip and base64
 * packing, LINQ and dictionary extensions, decimal rounding and text formatting, merging of time
 * and date ranges, pixel-per-millimetre sizing for basket lines, and string utilities. Two
 * process-wide settings are shared: the TraceHelper hook and the current culture. Tests that
 * change either restore it in a finally block or through Dispose, so other tests run with the
 * defaults.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using StandardPure;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>Runs a block under the invariant culture (number formats, ':' time separator).</summary>
internal sealed class InvariantCultureScope : IDisposable
{
    private readonly CultureInfo _old = CultureInfo.CurrentCulture;
    public InvariantCultureScope() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    /// <summary>
    /// Restores the captured culture; used with a using declaration so the reset happens even when
    /// an assertion throws.
    /// </summary>
    public void Dispose() => CultureInfo.CurrentCulture = _old;
}

public class CompressionHelperTests
{
    [Fact]
    public void StringGzip_WritesLengthPrefixThenGzip_AndRoundTrips()
    {
        // The non-ASCII characters make the UTF-8 byte count larger than the character count, so
        // the prefix check proves it counts bytes.
        const string text = "Kürbis × 2 – €";
        string packed = CompressionHelper.CompressStringGZipInBase64(text);

        byte[] raw = Convert.FromBase64String(packed);
        // BitConverter reads the first four bytes in machine byte order as the length prefix.
        Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(text), BitConverter.ToInt32(raw, 0));
        // The range 4..6 selects bytes 4 and 5, the first two bytes after the prefix.
        Assert.Equal(new byte[] { 0x1F, 0x8B }, raw[4..6]); // gzip magic right after the prefix
        Assert.Equal(text, CompressionHelper.DecompressStringGZipInBase64(packed));
        // Empty input round-trips to an empty string, while null input yields null rather than an
        // exception.
        Assert.Equal("", CompressionHelper.DecompressStringGZipInBase64(CompressionHelper.CompressStringGZipInBase64("")));
        Assert.Null(CompressionHelper.CompressStringGZipInBase64(null));
    }

    [Fact]
    public void TryVariants_GiveNullOnError_AndReportToTraceHook()
    {
        var reported = new List<object>();
        // The hook records each reported exception and returns true; the list is locked on every
        // access so reports arriving from another thread stay consistent.
        TraceHelper.SetupMethods((ex, caller, show, dontShow) => { lock (reported) reported.Add(ex); return true; }, null);
        try
        {
            // The '!' and space are not base64 characters, so decoding fails and the Try variant
            // reports instead of throwing.
            Assert.Null(CompressionHelper.TryDecompressStringGZipInBase64("not base64!"));
            Assert.Null(CompressionHelper.TryDecompressStringGZipInBase64("AQI=")); // shorter than the 4-byte prefix
            // The count is only a lower bound of one report per failed call, so extra reports do
            // not fail the test.
            lock (reported) Assert.True(reported.Count >= 2);
            Assert.Equal("ok", CompressionHelper.TryDecompressStringGZipInBase64(CompressionHelper.TryCompressStringGZipInBase64("ok")));
        }
        finally
        {
            // Clearing the hook in finally keeps later tests from reporting into this list.
            TraceHelper.SetupMethods(null, null);
        }
        // With no handler installed, Ex returns false.
        Assert.False(TraceHelper.Ex("no handler", typeof(CompressionHelperTests)));
    }

    [Fact]
    public void BytesGzip_IsPlainGzip_AndRoundTrips()
    {
        // The cast wraps modulo 256, so the data runs 0..255 and then 0..43.
        byte[] data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        byte[] packed = CompressionHelper.CompressBytesGZip(data);
        // Unlike the string variant, the output starts with the gzip magic at index 0.
        Assert.Equal(new byte[] { 0x1F, 0x8B }, packed[..2]); // no length prefix
        Assert.Equal(data, CompressionHelper.DecompressBytesGZip(packed));
        Assert.Null(CompressionHelper.DecompressBytesGZip(null));
    }
}

public class LinqHelperTests
{
    /// <summary>
    /// Counting starts at the smallest value: {6,3,4} sorts to 3,4,6, so 5 is the first absent
    /// number; an empty input gives null.
    /// </summary>
    [Theory]
    [InlineData(new[] { 6, 3, 4 }, 5)]  // gap, input unsorted
    [InlineData(new[] { 4, 3 }, 5)]     // no gap: max + 1
    [InlineData(new[] { 3, 3, 5 }, 4)]  // duplicates are skipped
    [InlineData(new int[0], null)]
    public void FirstMissing(int[] numbers, int? expected) => Assert.Equal(expected, numbers.FirstMissing());

    [Fact]
    public void SplitIntoSets_ChunksAnySequence()
    {
        // The identity Select hides the Range type, so SplitIntoSets receives a plain sequence;
        // five items in sets of two leave a final set of one.
        var sets = Enumerable.Range(1, 5).Select(i => i).SplitIntoSets(2).Select(s => string.Join(",", s));
        Assert.Equal(new[] { "1,2", "3,4", "5" }, sets);
    }

    [Theory]
    [InlineData(true, "a1 a2 b1")]
    [InlineData(false, "b1 a2 a1")]
    public void OrderByAndThenByWithDirection(bool ascending, string expected)
    {
        var items = new[] { "a2", "b1", "a1" };
        // Ascending sorts by first character, putting a1 and a2 before b1, and breaks the 'a' tie
        // by second character; descending reverses both keys.
        var sorted = items.OrderByWithDirection(s => s[0], ascending).ThenByWithDirection(s => s[1], ascending);
        Assert.Equal(expected, string.Join(" ", sorted));
    }

    [Fact]
    public void CatchExceptions_SkipsItemsThatThrow()
    {
        var errors = new List<Exception>();
        // the array Select iterator advances before calling the selector, so it can go on after a throw
        var result = new[] { 1, 0, 2 }.Select(x => 10 / x).CatchExceptions(errors.Add).ToList();
        // 10/1 gives 10, 10/0 throws and is skipped, and 10/2 gives 5.
        Assert.Equal(new[] { 10, 5 }, result);
        Assert.IsType<DivideByZeroException>(Assert.Single(errors));
    }

    [Fact]
    public void AddRangeExt_AddsToListsAndOtherILists_AndIgnoresNulls()
    {
        var list = new List<int>();
        list.AddRangeExt(new[] { 2, 3 });
        // Collection<int> implements IList<int> without being a List<int>, so this exercises the
        // non-List path.
        IList<int> coll = new Collection<int> { 1 };
        coll.AddRangeExt(new[] { 2 });
        // A null range leaves the collection unchanged instead of throwing.
        coll.AddRangeExt(null);
        Assert.Equal(new[] { 2, 3 }, list);
        Assert.Equal(new[] { 1, 2 }, coll);
    }

    [Fact]
    public void NullSafeSequenceAndDictionaryHelpers()
    {
        Assert.True(((int[])null).IsNOE());
        Assert.True(new int[0].IsNOE());
        Assert.True(new[] { 0 }.IsNotNOE());
        Assert.Empty(((int[])null).AsNotNull());
        // A null source with a predicate yields null rather than throwing.
        Assert.Null(((string[])null).FirstOrDefaultNullSafe(s => s.Length > 0));

        IList<string> noNulls = new List<string> { "a" };
        // When there are no nulls, the same instance comes back, not a copy.
        Assert.Same(noNulls, noNulls.IgnoreNulls());
        Assert.Equal(new[] { "a", "b" }, new List<string> { "a", null, "b" }.IgnoreNulls());

        var dict = new Dictionary<string, int> { ["x"] = 1, ["y"] = 2 };
        Assert.Equal(2, dict.TryGetValueOrDefault("y", -1));
        Assert.Equal(-1, dict.TryGetValueOrDefault("z", -1));
        // TryGetKey looks up a key by its value.
        Assert.True(dict.TryGetKey(2, out var key));
        Assert.Equal("y", key);
        Assert.False(dict.TryGetKey(3, out _));
    }
}

public class MathHelperTests
{
    /// <summary>
    /// Each case divides by the step, rounds, then multiplies back. For example, 1.23/0.05 = 24.6
    /// rounds to 25, giving 1.25, or is forced down to 24, giving 1.20. 1.025/0.05 = 20.5 becomes
    /// 21, and -24.6 floors to -25. Doubles are cast to decimal because attribute arguments cannot
    /// be decimal constants.
    /// </summary>
    [Theory]
    [InlineData(1.23, 0.05, false, 1.25)]
    [InlineData(1.23, 0.05, true, 1.20)]
    [InlineData(1.025, 0.05, false, 1.05)]  // midpoint goes away from zero
    [InlineData(-1.23, 0.05, true, -1.25)]  // down means floor, not toward zero
    [InlineData(1.23, 0, false, 1.23)]      // step 0 disables rounding
    public void RoundBankers(double value, double step, bool alwaysDown, double expected)
        => Assert.Equal((decimal)expected, MathHelper.RoundBankers((decimal)value, (decimal)step, alwaysDown));

    [Fact]
    public void ZeroAndSignGuards()
    {
        // Only an exact zero is replaced; negative values pass through.
        Assert.Equal(1m, 0m.Return1When0());
        Assert.Equal(-2m, (-2m).Return1When0());
        Assert.Null(0m.ReturnNullWhen0());
        Assert.Equal(1m, (-2m).Return1When0orNegative());
        Assert.Equal(1, 0.Return1When0());
        Assert.Equal(7, (-1).ReturnXWhen0orNegative(7));
        Assert.Equal(3, 3.Return1When0orNegative());
        // 5 >= 5 holds, so the replacement 99 is returned.
        Assert.Equal(99, 5.ReturnXWhenGreaterOrEq(99, 5)); // boundary inclusive
        Assert.Equal(4, 4.ReturnXWhenGreaterOrEq(99, 5));
        // -0.0 == 0.0 is true, so IsNegative0 must look at the sign bit.
        Assert.True((-0.0).IsNegative0());
        Assert.False(0.0.IsNegative0());
        // 1 divided by negative zero would be negative infinity, so a non-negative result shows
        // the sign was cleared.
        Assert.False(double.IsNegative(1 / (-0.0).Return0WhenNegative0()));
        Assert.Equal(-5m, 5m.ReturnReversed());
        Assert.Equal(5m, 5m.ReturnReversed(false));
    }

    [Fact]
    public void FractionsAndCents()
    {
        Assert.True(MathHelper.ContainsFraction(-1.5m));
        Assert.False(MathHelper.ContainsFraction(2.00m));
        // The fraction keeps the sign of its input: -3.25 gives -0.25.
        Assert.Equal(-0.25m, MathHelper.GetFraction(-3.25m));
        Assert.Equal(1.23m, 123.Int100ToDecimal());
        // 1.239 × 100 = 123.9, which is cut to 123 rather than rounded.
        Assert.Equal(123, 1.239m.DecimalToInt100()); // truncates
        Assert.Equal(1, MathHelper.MinFromList(3, 1, 2));
        Assert.Equal(3, MathHelper.MaxFromList(3, 1, 2));
    }

    /// <summary>
    /// The And variant prints the rate with the amount in brackets, or only the amount when the
    /// rate is zero. The Or variant prefers a non-zero rate, falls back to the amount, and returns
    /// null when nothing is left to print.
    /// </summary>
    [Theory]
    [InlineData(0.2, 12.5, "20% ($12.50)", "20% (12.50)")]
    [InlineData(0.0, 1234.5, "$1,234.50", "1,234.50")] // zero rate: amount only
    [InlineData(0.0, 0.0, null, null)]
    [InlineData(0.075, null, null, "7.5%")]
    [InlineData(null, 5.0, null, "5.00")]
    [InlineData(null, null, null, null)]
    public void RateAndBruttoText(double? rate, double? brutto, string? andText, string? orText)
    {
        // The invariant culture fixes ',' as the group separator and '.' as the decimal point, so
        // the expected strings hold on any machine.
        using var _ = new InvariantCultureScope();
        // RateAndBruttoToString takes non-nullable decimals, so it is only checked when both
        // values are present.
        if (rate != null && brutto != null)
            Assert.Equal(andText, MathHelper.RateAndBruttoToString((decimal)rate, (decimal)brutto, "$"));
        Assert.Equal(orText, MathHelper.RateOrBruttoToString((decimal?)rate, (decimal?)brutto));
    }

    [Fact]
    public void BoolText()
    {
        Assert.Equal("disabled", false.ToEnabledDisabledString());
        Assert.Equal("success", true.ToSuccessFailureString());
        Assert.Equal("-", ((bool?)null).ToYesNoString(nullStr: "-"));
        Assert.True("yes".ToBoolNullable());
        Assert.False("no".ToBoolNullable());
        // Only the exact lowercase words are recognised.
        Assert.Null("Yes".ToBoolNullable()); // exact match only
    }
}

public class RangeHelperTests
{
    private static DateTime? T(int h, int m = 0) => new DateTime(2024, 1, 1, h, m, 0);
    private static DateTime? D(int month, int day) => new DateTime(2024, month, day);
    /// <summary>
    /// Passes each DateTime through unchanged as the mapping argument, so the raw values reach the
    /// merge.
    /// </summary>
    private static readonly Func<DateTime, DateTime> Same = d => d;

    [Fact]
    public void DisjointTimeRanges_MergesOverlaps_KeepingOpenStart()
    {
        // (null,2) and (1,3) overlap into (null,3), and (8,10) with (9,11) form (8,11); the
        // open-start range sorts first.
        var input = new List<(DateTime?, DateTime?)> { (T(9), T(11)), (null, T(2)), (T(8), T(10)), (T(1), T(3)) };
        var result = RangeHelper.DisjointTimeRanges(input, Same);
        Assert.Equal(new (DateTime?, DateTime?)[] { (null, T(3)), (T(8), T(11)) }, result);
    }

    [Fact]
    public void DisjointTimeRanges_JoinsRunsAcrossMidnight()
    {
        // (21,4) wraps past midnight and overlaps (3,8) between 3 and 4, giving one range from 21
        // to 8.
        var input = new List<(DateTime?, DateTime?)> { (T(21), T(4)), (T(3), T(8)) };
        Assert.Equal(new (DateTime?, DateTime?)[] { (T(21), T(8)) }, RangeHelper.DisjointTimeRanges(input, Same));
    }

    [Fact]
    public void DisjointTimeRanges_EdgeShapes()
    {
        var abutting = new List<(DateTime?, DateTime?)> { (T(8), T(12)), (T(12), T(16)) };
        // Ranges meeting exactly at 12 do not overlap, so nothing merges and the input list
        // instance itself is returned.
        Assert.Same(abutting, RangeHelper.DisjointTimeRanges(abutting, Same));

        // the whole day covered without an open range → two open ranges meeting at the first value
        var wholeDay = new List<(DateTime?, DateTime?)> { (T(6), T(20)), (T(19), T(7)) };
        // (6,20) and (19,7) together cover every hour, so the result is two open-ended ranges
        // meeting at 6.
        Assert.Equal(new (DateTime?, DateTime?)[] { (T(6), null), (null, T(6)) }, RangeHelper.DisjointTimeRanges(wholeDay, Same));

        var open = new List<(DateTime?, DateTime?)> { (null, null), (T(6), T(7)) };
        // An unbounded range swallows every other range.
        Assert.Equal(new (DateTime?, DateTime?)[] { (null, null) }, RangeHelper.DisjointTimeRanges(open, Same));
    }

    [Fact]
    public void DisjointDateRanges_MergesOverlappingAndThenTouching()
    {
        // Jan 1–10 and Jan 5–15 overlap into Jan 1–15, which then joins Jan 15–20; the February
        // range stays apart. The Ticks selector supplies the ordering key.
        var input = new List<(DateTime?, DateTime?)> { (D(2, 1), D(2, 5)), (D(1, 5), D(1, 15)), (D(1, 1), D(1, 10)), (D(1, 15), D(1, 20)) };
        var result = RangeHelper.DisjointDateRanges(input, d => d.Ticks);
        Assert.Equal(new (DateTime?, DateTime?)[] { (D(1, 1), D(1, 20)), (D(2, 1), D(2, 5)) }, result);
    }

    [Fact]
    public void DisjointDateRanges_EdgeShapes()
    {
        var touching = new List<(DateTime?, DateTime?)> { (D(1, 1), D(1, 10)), (D(1, 10), D(1, 20)) };
        // A list whose ranges only touch, with no overlap, comes back as the same instance.
        Assert.Same(touching, RangeHelper.DisjointDateRanges(touching, d => d.Ticks));

        // merged into one unbounded range → split again at an anchor date
        var halfOpen = new List<(DateTime?, DateTime?)> { (null, D(1, 10)), (D(1, 5), null) };
        Assert.Equal(new (DateTime?, DateTime?)[] { (null, D(1, 10)), (D(1, 10), null) }, RangeHelper.DisjointDateRanges(halfOpen, d => d.Ticks));

        var open = new List<(DateTime?, DateTime?)> { (null, null), (D(1, 5), D(1, 6)) };
        Assert.Equal(new (DateTime?, DateTime?)[] { (null, null) }, RangeHelper.DisjointDateRanges(open, d => d.Ticks));
    }

    [Fact]
    public void DistinctById_DropsLaterDuplicates_KeepsNullIds()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        // Only the first item per id is kept, and null ids never count as duplicates.
        var input = new List<(string name, Guid? id)> { ("a1", a), ("n1", null), ("b", b), ("a2", a), ("n2", null) };
        var result = RangeHelper.DistinctById(input, v => v.id);
        Assert.Equal(new[] { "a1", "n1", "b", "n2" }, result.Select(v => v.name));

        var unique = new List<(string name, Guid? id)> { ("a", a), ("b", b) };
        // With no duplicates the input instance is returned unchanged.
        Assert.Same(unique, RangeHelper.DistinctById(unique, v => v.id));
    }
}

public class BasketLineSizingTests
{
    /// <summary>
    /// For A4, 794/210 and 1123/297 both give about 3.781 px/mm. In the aspect case, 1123/1123 = 1
    /// is compared against 297/210 ≈ 1.41.
    /// </summary>
    [Theory]
    [InlineData(794, 1123, 210, 297, 3.781)]  // A4 at 96 dpi
    [InlineData(0, 1123, 210, 297, null)]     // non-positive size
    [InlineData(300, 400, 60, 80, null)]      // layout shorter than 90 mm
    [InlineData(210, 297, 210, 297, null)]    // 1 px/mm is below the 2..8 scale
    [InlineData(1123, 1123, 210, 297, null)]  // aspect ratios differ by more than 15 %
    public void PxPerMm(int pxW, int pxH, int mmW, int mmH, double? expected)
    {
        double? actual = BasketLineSizing.PxPerMm(pxW, pxH, mmW, mmH);
        if (expected == null)
            Assert.Null(actual);
        else
            Assert.Equal(expected.Value, actual!.Value, 3);
    }

    [Fact]
    public void ToPx_RoundsAndNeverGoesBelowOnePixel()
    {
        // 10 × 3.78 = 37.8 rounds to 38, and 0 mm is raised to the 1-pixel floor.
        Assert.Equal(38, BasketLineSizing.ToPx(10, 3.78));
        Assert.Equal(1, BasketLineSizing.ToPx(0, 3.78));
    }

    /// <summary>
    /// The result stays between min and max: max when everything fits, min when even min overflows,
    /// max when there are no lines, and min when the limits are swapped.
    /// </summary>
    [Theory]
    [InlineData(new[] { 10, 20 }, 45, 9, 30, 22)]  // binary search
    [InlineData(new[] { 10, 20 }, 60, 9, 30, 30)]  // max fits
    [InlineData(new[] { 10, 20 }, 20, 9, 30, 9)]   // even min overflows
    [InlineData(new int[0], 0, 9, 15, 15)]         // no lines
    [InlineData(new[] { 10 }, 100, 12, 5, 12)]     // swapped limits collapse to min
    public void Solve(int[] natural, int available, int min, int max, int expected)
        => Assert.Equal(expected, BasketLineSizing.Solve(natural, available, min, max));
}

public class StrHelperTests
{
    /// <summary>
    /// Expected text uses '\n', which is turned into Environment.NewLine to match what WrapText
    /// produces on the current platform.
    /// </summary>
    private static string NL(string s) => s.Replace("\n", Environment.NewLine);

    [Fact]
    public void CaseInsensitiveMatching()
    {
        // Like is a case-insensitive substring match.
        Assert.True(StrHelper.Like("Chicken Burger", "BURG"));
        // Null text never matches, not even an empty pattern.
        Assert.False(StrHelper.Like(null, ""));
        // Only digits are compared, so the formatted number reduces to 27825551234, which contains
        // 825551.
        Assert.True(StrHelper.LikeDigits("+27 (82) 555-1234", "825551", true, false));
        Assert.False(StrHelper.LikeDigits("abc", "abc", true, true)); // no digits left
        Assert.True("Eat-In".Is("eat-in"));
        // Two nulls are not treated as equal by Is.
        Assert.False(((string)null).Is(null));
    }

    [Fact]
    public void NullAndEmptyHelpers()
    {
        Assert.True(" \t".IsNullOrWhiteSpace());
        Assert.Equal("d", "".DefaultWhenIsNOE("d"));
        Assert.Equal(" ", " ".Empty2Null());
        // Without the flag, whitespace-only text is kept; with it, the text counts as empty.
        Assert.Null(" ".Empty2Null(true));
        Assert.Equal("a", " a ".TrimEmpty2Null());
        Assert.Equal(0, ((string)null).LengthNullIsZero());
        // Counts the commas: two.
        Assert.Equal(2, "a,b,c".OccursCount(','));
    }

    /// <summary>
    /// Underscores become spaces and a space is inserted where a lowercase letter meets an
    /// uppercase one; whitespace-only input yields an empty string.
    /// </summary>
    [Theory]
    [InlineData("HelloWorld_fooBar", "Hello World foo Bar")]
    [InlineData("XMLParser", "XMLParser")] // runs of capitals stay together
    [InlineData("  ", "")]
    public void SpaceULcase(string input, string expected) => Assert.Equal(expected, input.SpaceULcase());

    [Fact]
    public void NewLinesAndTags()
    {
        // A lone '\n' and a trailing '\r' are both normalised to "\r\n".
        Assert.Equal("a\r\nb\r\nc", "a\r\nb\nc\r".FullNewLine());
        Assert.Equal("a|b|c|d", "a\r\nb\rc\nd".ReplaceNewLine("|"));
        // Lines are trimmed and blank ones dropped.
        Assert.Equal(new[] { "a", "b" }, " a \r\n\r\n  \n b ".TagLines());
        Assert.Equal("a * b", "a\nb".TagOneLine());
    }

    [Fact]
    public void Slicing()
    {
        // The ellipsis is added only when text is actually cut.
        Assert.Equal("abc...", "abcdef".Truncate(3, true));
        Assert.Equal("abc", "abc".Truncate(3, true));
        // Start and end indexes: an end past the text is clipped, and an end before the start
        // gives null.
        Assert.Equal("cdef", "abcdef".SubstringIdx(2, 10));
        Assert.Null("abcdef".SubstringIdx(4, 2));
        // Start and length are clipped to the text, and a start past the end gives an empty
        // string.
        Assert.Equal("bc", "abcdef".SafeSubstring(1, 2));
        Assert.Equal("ef", "abcdef".SafeSubstring(4, 9));
        Assert.Equal("", "abc".SafeSubstring(5, 2));
        // Only the first character is raised, including non-ASCII letters.
        Assert.Equal("ÄbC", "äbC".FirstCharToUpper());
        Assert.Equal("Hi.", "Hi".WithFullStop());
        Assert.Equal("Hi.", "Hi.".WithFullStop());
    }

    [Fact]
    public void CharacterFiltering()
    {
        Assert.Equal("abc", "a b\tc\n".RemoveWhitespace());
        // The '-' passed in is kept, while '_' and '!' are removed.
        Assert.Equal("a-bc1", "a-b_c!1".RemoveNonAlphanumeric('-'));
        Assert.Equal("0825", "+0 (82) 5".RemoveNonNumeric());
        // The prefix "ab" is removed repeatedly, twice here.
        Assert.Equal("1ab", StrHelper.TrimStart("abab1ab", "ab"));
        Assert.Equal("ab1", StrHelper.TrimEnd("ab1abab", "ab"));
    }

    [Fact]
    public void JoiningAndConcatenation()
    {
        // With false, a null becomes an empty entry; with true, null and empty entries are
        // dropped, and an empty input gives null.
        Assert.Equal("a,,b", StrHelper.Join(",", new[] { "a", null, "b" }, false));
        Assert.Equal("a,b", StrHelper.Join(",", new[] { "a", null, "", "b" }, true));
        Assert.Null(StrHelper.Join(",", new string[0], true));
        Assert.Equal("a b", StrHelper.JoinNotNOE(" ", "a", "", null, "b"));
        Assert.Equal("[b]", "b".PrefixSuffixSafe("[", "]"));
        Assert.Null(((string)null).PrefixSuffixSafe("[", "]"));
        Assert.Equal("b:", "b".PrefixSafe(":"));   // appends textToAdd
        Assert.Equal(":b", "b".SuffixSafe(":"));   // inserts textToInsert in front
        // The slash at the join point is not doubled.
        Assert.Equal("http://x/api/v1", StrHelper.CombineURL("http://x/", "/api/v1"));
    }

    /// <summary>
    /// A line may be exactly the width; long words are cut into width-sized chunks only when
    /// splitting is on, and whitespace runs and line breaks collapse to single spaces.
    /// </summary>
    [Theory]
    [InlineData("aa bb cc", 5, true, "aa bb\ncc")]             // lines may reach the width
    [InlineData("abcdefghij k", 4, true, "abcd\nefgh\nij k")]  // long word split into chunks
    [InlineData("abcdefghij k", 4, false, "abcdefghij\nk")]
    [InlineData("a  b\r\nc\t", 80, true, "a b c")]            // separators collapse, breaks dropped
    public void WrapText(string text, int width, bool splitLongWords, string expected)
        => Assert.Equal(NL(expected), text.WrapText(width, splitLongWords));

    [Fact]
    public void ParsingToNullable()
    {
        // The invariant parse accepts a thousands separator but rejects a second decimal point.
        Assert.Equal(1234.5m, "1,234.5".TryParseNullAsInvariantDecimal());
        Assert.Null("".TryParseNullAsInvariantDecimal());
        Assert.Null("1.2.3".TryParseNullAsInvariantDecimal());
        // The parser is passed as a TryParse-style delegate, and a failed parse gives null.
        Assert.Equal(12, StrHelper.TryParseOrNull<int>(int.TryParse, "12"));
        Assert.Null("x".TryParseNullAs<int>(int.TryParse));
    }

    [Fact]
    public void Base64AndControlStrings()
    {
        Assert.Equal("aGk=", StrHelper.Base64Encode("hi"));
        Assert.Equal("Grüße", StrHelper.Base64Decode(StrHelper.Base64Encode("Grüße")));
        Assert.Equal("", StrHelper.Base64Decode(""));
        // Each character becomes its code in two-digit uppercase hex, joined by ", ".
        Assert.Equal("1B, 40", StrHelper.CmdStr2HexStr("\u001B@"));
        // The reverse accepts empty entries and single-digit values, and empty input gives null.
        Assert.Equal("\u001B@\u0001", StrHelper.HexStr2CmdStr("1B, 40,, 1"));
        Assert.Null(StrHelper.HexStr2CmdStr(""));
    }
}
