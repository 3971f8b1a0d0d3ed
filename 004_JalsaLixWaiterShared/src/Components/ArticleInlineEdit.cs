using System.Globalization;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The workings of committing a cell's text box in place, pulled out of the views so each
/// view keeps only the call site: read what was typed, decide what changed, build the payload to
/// save and apply the saved values back to the grid row.</summary>
public static class ArticleInlineEdit
{
    public const string Name = "name";
    public const string Plu = "plu";
    /// <summary>
    /// Keys double as cell identifiers; a price key is the prefix plus the level's Guid.
    /// </summary>
    public const string Barcode = "barcode";
    public const string PricePrefix = "price:";

    public static string PriceKey(Guid levelId) => PricePrefix + levelId;

    /// <summary>
    /// Any key not starting with the prefix, or with an unparsable Guid after it, is no price
    /// level.
    /// </summary>
    public static Guid? LevelOf(string key) =>
        key.StartsWith(PricePrefix, StringComparison.Ordinal)
        && Guid.TryParse(key.AsSpan(PricePrefix.Length), out var id)
            ? id
            : null;

    /// <summary>What the cell's box says to start with.</summary>
    public static string TextOf(Article_Api a, string key)
    {
        if (key == Name)
            return a.article_name ?? "";
        if (key == Plu)
            return a.article_plu?.ToString(CultureInfo.InvariantCulture) ?? "";
        if (key == Barcode)
            return a.article_barcode?.ToString(CultureInfo.InvariantCulture) ?? "";

        // A level the item has no price row for, or an unpriced one, shows an empty box.
        if (LevelOf(key) is { } lvl
            && a.article_prices?.FirstOrDefault(p => p.pricelevel_id == lvl) is { } m
            && m.brutto is { } v)
            return v.ToString("0.00", CultureInfo.CurrentCulture);
        return "";
    }

    public sealed record Result(
        bool Changed,
        string? Error = null,
        string? Text = null,
        int? Plu = null,
        long? Barcode = null,
        decimal? Price = null,
        bool WantsNextPlu = false);

    /// <summary>Reads what a box says against the row it was edited from, giving back what the
    /// commit should do with it. Nothing here touches a control.</summary>
    /// <param name="pluIncremental">Whether a blanked PLU means "take the next free one".</param>
    public static Result Parse(Article_Api row, string key, string typed, bool pluIncremental)
    {
        // A null typed value is treated as empty, and surrounding spaces never count as a change.
        var text = (typed ?? "").Trim();

        if (key == Name)
        {
            if (text.Length == 0)
                return new Result(Changed: false, Error: "Name cannot be empty!");
            // Compared against the trimmed stored name, so whitespace-only differences are no
            // change.
            return text != (row.article_name ?? "").Trim()
                ? new Result(Changed: true, Text: text)
                : new Result(Changed: false);
        }

        if (key == Plu)
        {
            if (text.Length == 0)
            {
                // A blank cell with no PLU is already the answer. One that had a PLU and is asked
                // to go blank is either cleared or, incrementally, filled with the next one.
                if (row.article_plu is null)
                    return new Result(false);
                return pluIncremental ? new Result(true, WantsNextPlu: true) : new Result(true);
            }
            // NumberStyles.None rejects signs, spaces and separators: "-5" or "1,000" is an error,
            // not a PLU.
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var plu))
                return new Result(Changed: false, Error: "The PLU is a whole number.");
            return plu != row.article_plu
                ? new Result(Changed: true, Plu: plu)
                : new Result(Changed: false);
        }

        if (key == Barcode)
        {
            if (text.Length == 0)
            {
                return row.article_barcode is not null
                    ? new Result(Changed: true, Barcode: null)
                    : new Result(Changed: false);
            }
            if (!long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var bc))
                return new Result(Changed: false, Error: "The barcode is digits only.");
            return bc != row.article_barcode
                ? new Result(Changed: true, Barcode: bc)
                : new Result(Changed: false);
        }

        if (LevelOf(key) is not { } lvl)
            return new Result(Changed: false);

        var price = row.article_prices?.FirstOrDefault(p => p.pricelevel_id == lvl);
        // A price cannot be blanked in place; an already empty level stays unchanged without
        // error.
        if (text.Length == 0)
        {
            if (price?.brutto is null)
                return new Result(Changed: false);
            return new Result(Changed: false,
                Error: "Price must be set! Open the item to remove the " + (price.pricelevel_name ?? "price") + " level.");
        }

        if (ParseMoney(text) is not { } money)
            return new Result(Changed: false, Error: "Type a price, e.g. 45.00.");

        // Rounded to cents before comparing, so typing 45.004 over a stored 45.00 is no change.
        var value = Math.Round(money, 2);
        if (price?.brutto is { } was && Math.Round(was, 2) == value)
            return new Result(Changed: false);
        return new Result(Changed: true, Price: value);
    }

    /// <summary>
    /// A money figure, with either separator. A single comma with no point is read as the decimal
    /// separator; otherwise commas are taken as grouping and dropped.
    /// </summary>
    public static decimal? ParseMoney(string t)
    {
        // Both ordinary and non-breaking spaces are stripped, so "1 234,50" reads as 1234.50.
        var s = t.Replace(" ", "").Replace("\u00A0", "");
        // "12,5" becomes 12.5, but "1,234.50" and "1,234,5" drop every comma, giving 1234.50 and
        // 12345.
        if (s.Count(c => c == ',') == 1 && !s.Contains('.'))
            s = s.Replace(',', '.');
        else
            s = s.Replace(",", "");
        return decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v) ? v : null;
    }

    /// <summary>
    /// Builds the payload to save from the stored row, with only what the typed text changes.
    /// A price payload carries the row's own fields beside the single changed price, so it has
    /// the same shape as an ordinary save of the item.
    /// </summary>
    /// <returns>The payload, and the message a missing tax costs the commit.</returns>
    public static (Article_Api? Item, string? Missing) BuildPayload(
        Article_Api stored, string key, Result change, Guid? defaultTaxId)
    {
        // Extended fields are switched off and prices left null, so a name, PLU or barcode edit
        // never sends prices.
        var payload = new Article_Api
        {
            article_id = stored.article_id,
            article_name = stored.article_name,
            article_display_name = stored.article_display_name,
            article_barcode = stored.article_barcode,
            article_plu = stored.article_plu,
            article_is_active = stored.article_is_active,
            article_is_stock = stored.article_is_stock,
            article_display_weight = stored.article_display_weight,
            article_group_id = stored.article_group_id,
            article_department_id = stored.article_department_id,
            article_apply_extended = false,
            article_prices = null
        };

        if (key == Name)
            payload.article_name = change.Text;
        else if (key == Plu)
            payload.article_plu = change.Plu;
        else if (key == Barcode)
            payload.article_barcode = change.Barcode;
        else if (LevelOf(key) is { } lvl)
        {
            var existing = stored.article_prices?.FirstOrDefault(p => p.pricelevel_id == lvl);
            // The level's own tax — changing a price never retaxes it. Failing that, the tax of
            // any priced level of the item, and then the default.
            var tax = existing?.tax_id
                ?? stored.article_prices?.FirstOrDefault(x => x.tax_id is not null && x.brutto is not null)?.tax_id
                ?? defaultTaxId;
            // No payload is built without a tax, so the caller must show Missing instead of
            // saving.
            if (tax is null)
                return (null, "This item has no tax to price it with - open it to add the level.");

            // Only the edited level is sent, keeping its open-price flag; a new level starts as
            // fixed.
            payload.article_prices = [new ArticlePrice_Api
            {
                pricelevel_id = lvl,
                brutto = change.Price,
                tax_id = tax,
                is_open_price = existing?.is_open_price ?? false
            }];
        }
        return (payload, null);
    }

    /// <summary>
    /// Applies a committed change to the grid row without refetching it. Only the edited field is
    /// copied, since the payload carries the stored row's other fields, which may differ from
    /// what the grid shows.
    /// </summary>
    public static void Apply(Article_Api row, string key, Article_Api payload)
    {
        if (key == Name)
            row.article_name = payload.article_name;
        else if (key == Plu)
            row.article_plu = payload.article_plu;
        else if (key == Barcode)
            row.article_barcode = payload.article_barcode;
        else if (LevelOf(key) is { } lvl
                 && payload.article_prices?.FirstOrDefault() is { } p)
        {
            if (row.article_prices?.FirstOrDefault(x => x.pricelevel_id == lvl) is { } shown)
                shown.brutto = p.brutto;
            else
                row.article_prices = [.. (row.article_prices ?? []), p];
        }
    }
}
