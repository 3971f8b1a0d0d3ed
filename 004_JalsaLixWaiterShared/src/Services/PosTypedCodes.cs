using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What a typed string at the POS means - function and quantity codes, customer codes and
/// card-swipe detection. Pure string work: the POS executes the result and owns every permission check.
/// </summary>
public static class PosTypedCodes
{
    /// <summary>
    /// Rejected by both function-code forms, so it is reported as Unknown and never produces a
    /// call.
    /// </summary>
    private const int FunctionFromText = 8555;

    public enum Kind
    {
        Empty,          // nothing typed
        Text,           // no code matched
        Customer,       // C<number>
        CustomerLookup, // CC<text>
        Function,       // %%<name>%%;... or %<fnnr>;...%
        Unknown,        // a function code this version doesn't know
        Multiply,       // <n>*<text> quantity
        QtyChange,      // <n>+ / <n>- / + / - relative quantity
        ItemSearch,     // AA<text> item search
    }

    /// <param name="orderScreen">true on the order screen; elsewhere quantity and item-search
    /// codes are read as text.</param>
    public static Code Parse(string typed, bool orderScreen)
    {
        var t = (typed ?? "").Trim();
        // A single trailing '#' is ignored, so "3+#" reads the same as "3+".
        if (t.EndsWith('#'))
            t = t[..^1];
        if (t.Length == 0)
            return new Code(Kind.Empty);

        if (orderScreen)
        {
            // Multiply is tried before the qty patterns. A quantity of zero or one that fails to
            // parse falls back to 1, so "0*cola" gives Qty 1 and Text "cola".
            var m = Mult.Match(t);
            if (m.Success)
                return new Code(Kind.Multiply,
                                m.Groups["rest"].Value.Trim(),
                                Qty: decimal.TryParse(m.Groups["n"].Value.Replace(',', '.'),
                                                      System.Globalization.NumberStyles.Number,
                                                      System.Globalization.CultureInfo.InvariantCulture, out var q) && q > 0 ? q : 1);

            var inc = IncN.Match(t);
            // A count too large for int fails TryParse and falls through. For example,
            // "99999999999+" is then read as Text.
            if (inc.Success && int.TryParse(inc.Groups["n"].Value, out var add))
                return new Code(Kind.QtyChange, Delta: add);
            var dec = DecN.Match(t);
            if (dec.Success && int.TryParse(dec.Groups["n"].Value, out var sub))
                return new Code(Kind.QtyChange, Delta: -sub);
            // Each '+' or '-' counts as one, so "+++" gives Delta 3 and "--" gives -2.
            if (t.All(c => c == '+')) return new Code(Kind.QtyChange, Delta: t.Length);
            if (t.All(c => c == '-')) return new Code(Kind.QtyChange, Delta: -t.Length);
        }

        // CC is tested before C so that "CC12" is a lookup, not customer 12. In the lookup, Number
        // is set only when the text after CC is a whole integer.
        if (t.Length >= 2 && t[0] is 'C' or 'c' && t[1] is 'C' or 'c')
            return new Code(Kind.CustomerLookup, t[2..], Number: int.TryParse(t[2..], out var nr) ? nr : null);
        // Digits allows no sign or space, so "C-5" and "C 5" fall through as Text.
        if (t.Length >= 2 && t[0] is 'C' or 'c' && Digits.IsMatch(t[1..]) && int.TryParse(t[1..], out var cn))
            return new Code(Kind.Customer, t[1..], cn);

        // Off the order screen, "AA..." falls through and is read as Text.
        if (orderScreen && t.Length >= 2 && t[0] is 'A' or 'a' && t[1] is 'A' or 'a')
            return new Code(Kind.ItemSearch, t[2..]);

        if (t.StartsWith("%%") && (t.EndsWith("%%") || t.Split(';')[0].EndsWith("%%")) && t.Length > 4)       // %%<fn>%%;<arg1>;<arg2>;<arg3>;<1|>
        {
            var args = t.Split(';');
            // Only the first token is stripped of '%', so "%%Name%%;a;b" gives the name "Name". A
            // name may match any public int constant on PosFn, and case is ignored.
            var name = args[0].Trim('%');
            if (!FnByName.Value.TryGetValue(name, out var fn) || fn == FunctionFromText)
                return new Code(Kind.Unknown, t);
            return new Code(Kind.Function,
                t, Call: new PosFnCall(fn, Tok(1), Tok(2), Tok(3), Tok(4) == "1"));

            // Arguments that are missing or empty become null. The flag is true only for the
            // literal "1".
            string? Tok(int i) => args.Length > i ? Nullify(args[i].Trim('%')) : null;
        }

        var byNr = FnByNr.Match(t);                                        // %<fnnr>;<arg1>;<arg2>;<arg3>;<1|>%
        if (byNr.Success)
        {
            if (!int.TryParse(byNr.Groups["fnnr"].Value, out var fnnr) || fnnr == FunctionFromText)
                return new Code(Kind.Unknown, t);
            return new Code(Kind.Function,
                t, Call: new PosFnCall(fnnr, Nullify(byNr.Groups["arg1"].Value), Nullify(byNr.Groups["arg2"].Value),
                                              Nullify(byNr.Groups["arg3"].Value), byNr.Groups["yesno"].Value == "1"));
        }
        return new Code(Kind.Text, t);
    }

    static string? Nullify(string s) => s.Length == 0 ? null : s;

    // ------------------------------------------------------------------
    // CARD SWIPE DETECTION
    // ------------------------------------------------------------------

    public enum CardKind { None, Card, ReaderError }

    public static CardKind CardShape(string typed)
    {
        var t = (typed ?? "").Trim();
        if (t.Length < 3 || t[0] is not ('%' or '+' or ';'))    // a track start sentinel
            return CardKind.None;
        // The sentinel may sit one character before the end, which allows a trailing character
        // after '?'. For example, ";123?x" has end 4 and a body of "123".
        var end = t[^1] == '?' ? t.Length - 1 : t[^2] == '?' ? t.Length - 2 : -1;   // the end sentinel, last or next to last
        // The body must be at least one character, so "%?" and "%E" (no '?') give None.
        if (end < 2)
            return CardKind.None;
        // A body of just "E", as in "%E?", marks a reader failure and not card data.
        return t.Substring(1, end - 1).Equals("E", StringComparison.OrdinalIgnoreCase)
            ? CardKind.ReaderError : CardKind.Card;
    }

    /// <summary>
    /// There must be exactly four ';' separators. The final flag is "1" or empty.
    /// </summary>
    private static readonly Regex FnByNr = new(@"^%(?<fnnr>[0-9]+);(?<arg1>.*);(?<arg2>.*);(?<arg3>.*);(?<yesno>1?)%$");

    private static readonly Regex Digits = new(@"^[0-9]+$");

    /// <summary>
    /// Both '.' and ',' are accepted as the decimal mark. For example, "1,5*fries" gives Qty 1.5.
    /// </summary>
    private static readonly Regex Mult = new(@"^(?<n>[0-9]+(?:[.,][0-9]+)?)\*(?<rest>.*)$");
    private static readonly Regex IncN = new(@"^(?<n>[0-9]+)\+$");
    private static readonly Regex DecN = new(@"^(?<n>[0-9]+)-$");

    /// <summary>Name to number, straight off the contract's constants - so a new
    /// function can never fall out of an enum this parser forgot to update.</summary>
    private static readonly Lazy<Dictionary<string, int>> FnByName = new(() =>
        typeof(PosFn).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Where(f => f.IsLiteral && f.FieldType == typeof(int))
            .ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue()!, StringComparer.OrdinalIgnoreCase));

    public sealed record Code(Kind Kind, string Text = "", int? Number = null, PosFnCall? Call = null, decimal Qty = 0, int Delta = 0);
}
