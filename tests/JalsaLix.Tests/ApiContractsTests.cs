/*
 * Unit tests for the shared API contract types. They cover the response error flags, the error,
 * screen and import code tables, the search-term parser, print payload encoding and the node field
 * readers. They also cover report totals computed from other fields and the online-order helpers
 * for type flags, dates, item ids and quantities. Each test builds plain objects, calls a helper
 * or reads a computed property and compares the result. The tests share no state; a culture scope
 * is held wherever amounts or dates are formatted or parsed.
 */
using JalsaLix.ApiContracts;
using Xunit;
using static JalsaLix.ApiContracts.OnlineOrder;

namespace JalsaLix.Tests;

/// <summary>
/// Covers the error-code rule of BaseApiResponse and the small static lookup tables; every match in
/// the rows shown is exact and case-sensitive.
/// </summary>
public class ApiResponseAndCodesTests
{
    [Fact]
    public void BaseApiResponse_ErrorCodeDecidesOk()
    {
        // The third constructor argument does not change the flags: only the second, the error
        // code, decides, so null gives OK and 409 gives an error.
        var ok = new BaseApiResponse("saved", null, "ignored");
        var failed = new BaseApiResponse("busy", 409);
        Assert.False(ok.IsError);
        Assert.True(ok.IsOk());
        Assert.True(failed.IsError);
        Assert.True(failed.IsNotOk());
        Assert.False(failed.IsOk());
        // IsOk and IsNotOk accept a null receiver, which C# allows only for extension methods; an
        // instance call on null would throw, which is why IsError is read only on real objects.
        Assert.True(((BaseApiResponse)null).IsOk()); // null counts as OK
        Assert.False(((BaseApiResponse)null).IsNotOk());
    }

    /// <summary>
    /// Only the RECEIPT_BUSY constant is retryable; another code, a lower-case spelling and null
    /// all give false.
    /// </summary>
    [Theory]
    [InlineData(OrderOpErrors.RECEIPT_BUSY, true)]
    [InlineData(OrderOpErrors.STATE_CHANGED, false)]
    [InlineData("receipt_busy", false)]
    [InlineData(null, false)]
    public void OrderOpErrors_OnlyReceiptBusyIsRetryable(string? code, bool expected)
        => Assert.Equal(expected, OrderOpErrors.IsRetryable(code));

    /// <summary>
    /// A screen whose pass is itself counts as a pass; an unknown or null screen has no pass and is
    /// never one.
    /// </summary>
    [Theory]
    [InlineData("bo", true, "bo", true)]
    [InlineData("kds", true, "kds", true)]
    [InlineData("ods", true, "kds", false)]  // order display shares the kitchen pass
    [InlineData("BO", false, null, false)]   // case-sensitive
    [InlineData(null, false, null, false)]
    public void ScreenEntryScreens_KnownAndPass(string? screen, bool known, string? pass, bool isPass)
    {
        Assert.Equal(known, ScreenEntryScreens.IsKnown(screen));
        Assert.Equal(pass, ScreenEntryScreens.PassOf(screen));
        Assert.Equal(isPass, ScreenEntryScreens.IsPass(screen));
    }

    /// <summary>
    /// Import table names must match exactly: a capitalised name, whitespace and null are all
    /// unknown.
    /// </summary>
    [Theory]
    [InlineData("articles", true)]
    [InlineData("pricelvls", true)]
    [InlineData("Articles", false)]
    [InlineData(" ", false)]
    [InlineData(null, false)]
    public void ImportEntityTypes_IsKnown(string? table, bool expected)
        => Assert.Equal(expected, ImportEntityTypes.IsKnown(table));
}

/// <summary>
/// Parse sorts a free search term into receipt-number parts, a GUID, a whole number or plain text;
/// in every row shown only one kind of field is filled.
/// </summary>
public class SmartSearchTests
{
    /// <summary>
    /// Joins the six result fields with a bar, so a null field shows as nothing and the whole
    /// classification is checked as one string; a bare 42 gives four empty slots, then 42, then an
    /// empty text.
    /// </summary>
    private static string Shape(SmartSearch.Result r)
        => $"{r.NumberEodNr}|{r.NumberCrNr}|{r.NumberNr}|{r.SearchGuid}|{r.SearchNumber}|{r.SearchText}";

    /// <summary>
    /// Terms are trimmed first. A colon term is read as EOD, CR and receipt numbers; a GUID fills
    /// only SearchGuid; a value that fits an int fills SearchNumber, while 99999999999 exceeds
    /// int's maximum of 2147483647.
    /// </summary>
    [Theory]
    [InlineData("1234:12:12345", "1234|12|12345|||")]
    [InlineData(" 1234::12345 ", "1234||12345|||")]  // an unparsable part stays null
    [InlineData("3f2504e0-4f89-11d3-9a0c-0305e82c3301", "|||3f2504e0-4f89-11d3-9a0c-0305e82c3301||")]
    [InlineData(" 42 ", "||||42|")]
    [InlineData("99999999999", "|||||99999999999")]   // past int range → text
    [InlineData("pizza", "|||||pizza")]
    public void Parse_ClassifiesTheTerm(string term, string expected)
    {
        var r = SmartSearch.Parse(term);
        Assert.Equal(expected, Shape(r));
        // Every one of these counts as non-empty, including a colon term with one empty middle
        // part.
        Assert.False(r.IsEmpty);
    }

    /// <summary>
    /// Null and whitespace-only terms give an empty result, as does a colon term with no numeric
    /// part, so callers must check IsEmpty rather than expect some field to be set.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("   ")]
    [InlineData("abc:def")] // a colon term never falls back to text
    public void Parse_Empty(string? term) => Assert.True(SmartSearch.Parse(term).IsEmpty);
}

/// <summary>
/// Covers the print request's text encoding and the node getters that read the first value of a
/// field.
/// </summary>
public class PrintAndDrupalTests
{
    [Fact]
    public void PrintObjectRequest_GzipTextRoundTrip()
    {
        const string text = "TABLE 12\r\n2 x Burger";
        // SetPrintableText compresses by default and returns the request itself, so it chains from
        // the constructor; RawData then holds GZip output in Base64, not the text, and
        // RawDataFormat marks it.
        var req = new PrintObjectRequest().SetPrintableText(text);
        Assert.True(req.IsRawDataFormatGzipText());
        Assert.NotEqual(text, req.RawData);
        Assert.Equal(text, StandardPure.CompressionHelper.DecompressStringGZipInBase64(req.RawData));
        Assert.Equal(text, req.GetPrintableText());

        // Passing isGzipBase64 false stores the text as is and clears the format; the same request
        // switches cleanly between both forms.
        req.SetPrintableText(text, isGzipBase64: false);
        Assert.Null(req.RawDataFormat);
        Assert.Equal(text, req.RawData);
        Assert.Equal(text, req.GetPrintableText());

        // A format that claims GZip over data that is not valid Base64 makes GetPrintableText
        // return null instead of throwing.
        var broken = new PrintObjectRequest { RawData = "%%", RawDataFormat = "GZIP_TEXT" };
        Assert.Null(broken.GetPrintableText());
    }

    /// <summary>
    /// Builds a ping field holding a single value, the shape the node getters read.
    /// </summary>
    private static Drupal.FieldPing Ping(string v) => new() { und = new List<Drupal.UndString> { new() { value = v } } };

    [Fact]
    public void DrupalNodeSite_ReadsFirstFieldValues()
    {
        // Only the first entry of each field's list is read: the second URL is never returned.
        var node = new Drupal.NodeSite
        {
            field_url = new Drupal.FieldUrl { und = new List<Drupal.UndString> { new() { value = "https://a" }, new() { value = "https://b" } } },
            field_ping = Ping("1700000000"),
            field_pingexpire = Ping("soon"),
        };
        Assert.Equal("https://a", node.GetUrl());
        Assert.Equal(1700000000L, node.GetPing());
        // The ping getters parse the first value as a long and give 0 when it is not a number.
        Assert.Equal(0L, node.GetPingExpire()); // not a number

        // Empty lists give null for the URL and 0 for the ping rather than an index error.
        var empty = new Drupal.NodeSite { field_url = new Drupal.FieldUrl { und = new List<Drupal.UndString>() }, field_ping = new Drupal.FieldPing { und = new List<Drupal.UndString>() } };
        Assert.Null(empty.GetUrl());
        Assert.Equal(0L, empty.GetPing());
    }
}

/// <summary>
/// Checks report properties derived from stored totals: open amounts, per-guest and per-receipt
/// averages, gross profit, and the cash-up sums and difference text.
/// </summary>
public class MobileReportsTests
{
    [Fact]
    public void Eods_DerivedTotals()
    {
        // Open values are total minus closed: 1000 − 700 = 300 gross, 900 − 850 = 50 net, 3 − 1 =
        // 2 guests.
        var eod = new MobileReports.Eods_Api
        {
            total_brutto = 1000m, total_brutto_closed = 700m,
            total_netto = 900m, total_netto_closed = 850m,
            total_guest_qty = 3, total_guest_qty_closed = 1,
            total_receipts_qty = 0,
        };
        Assert.Equal(300m, eod.total_brutto_opened);
        Assert.Equal(50m, eod.total_netto_opened);
        Assert.Equal(2, eod.total_guest_qty_opened);
        // Per-guest averages divide by total_guest_qty and round to two places: 1000 / 3 = 333.33
        // and 900 / 3 = 300.
        Assert.Equal(333.33m, eod.total_brutto_per_guest);
        Assert.Equal(300m, eod.total_netto_per_guest);
        // With total_receipts_qty at 0 the totals come back whole, 1000 and 900, rather than a
        // division error.
        Assert.Equal(1000m, eod.total_brutto_per_receipt); // zero receipts divide by 1
        Assert.Equal(900m, eod.total_netto_per_receipt);

        // Users_Api opens the same way, 50 − 20 = 30 and 4 − 4 = 0 guests; gross profit is sales
        // minus cost, 500 − 320 = 180 and 3 − 5 = −2, so a loss is negative.
        var user = new MobileReports.Users_Api { total_brutto = 50m, total_brutto_closed = 20m, total_guest_qty = 4, total_guest_qty_closed = 4 };
        Assert.Equal(30m, user.total_brutto_opened);
        Assert.Equal(0, user.total_guest_qty_opened);
        Assert.Equal(180m, new MobileReports.Group_ItemSales_Api { group_total_brutto = 500m, group_total_cost_brutto = 320m }.group_total_gross_profit_brutto);
        Assert.Equal(-2m, new MobileReports.Article_ItemSales_Api { item_total_brutto = 3m, item_total_cost_brutto = 5m }.item_total_gross_profit_brutto);
    }

    [Fact]
    public void Cashups_PaymentSumsAndDiffText()
    {
        // diff_info turns amounts into text, so the whole test runs inside InvariantCultureScope.
        using var _ = new InvariantCultureScope();
        // For this default-currency payment the test expects sales and deposits of 150; the
        // declared 145 is 5 below that.
        var cash = new MobileReports.CashupPayments_Api
        {
            payment_IsDefaultCurrency = true,
            payment_base_brutto = 100m, payment_base_bp_brutto = 5m, payment_tip_brutto = 10m, payment_cashback_brutto = -5m,
            cash_cashuplogs_float_brutto = 50m, cash_cashuplogs_total_paidinsouts_brutto = -10m,
            payment_total_currency_brutto = 999m, // ignored for the default currency
            declared_total_brutto = 145m,
        };
        // Not the default currency: deposits come from payment_total_currency_brutto, 20, not from
        // the 380 base amount, and the declared 25 is 5 over.
        var dollars = new MobileReports.CashupPayments_Api { payment_total_currency_brutto = 20m, payment_base_brutto = 380m, declared_total_brutto = 25m };
        // With nothing declared the declared amount is 0 against 10 deposited.
        var card = new MobileReports.CashupPayments_Api { payment_IsDefaultCurrency = true, payment_base_brutto = 10m }; // not declared

        Assert.Equal(150m, cash.sales_total_brutto);
        Assert.Equal(150m, cash.deposits_total_brutto);
        Assert.Equal(20m, dollars.deposits_total_brutto);
        // The difference is declared minus deposited, printed with two decimals: 145 − 150 = −5 is
        // short, 25 − 20 = 5 is over, 0 − 10 = −10 is short.
        Assert.Equal("(short) -5.00", cash.diff_info);
        Assert.Equal("(over) 5.00", dollars.diff_info);
        Assert.Equal("(short) -10.00", card.diff_info);

        // The cash-up sums its payments: deposits 150 + 20 + 10 = 180, declared 145 + 25 + 0 =
        // 170, difference −10.
        var cashup = new MobileReports.Cashups_Api
        {
            total_brutto = 100m, total_guest_qty = 0, total_receipts_qty = 3,
            cashup_payments = new List<MobileReports.CashupPayments_Api> { cash, dollars, card },
        };
        Assert.Equal(180m, cashup.deposits_total_brutto);
        Assert.Equal(170m, cashup.declared_total_brutto);
        Assert.Equal(-10m, cashup.diff_total_brutto);
        Assert.Equal("(short) -10.00", cashup.diff_info);
        // With no guests the per-guest figure is the whole 100; 100 across 3 receipts rounds to
        // 33.33.
        Assert.Equal(100m, cashup.total_brutto_per_guest);
        Assert.Equal(33.33m, cashup.total_brutto_per_receipt);

        // Without the card payment deposits and declared both come to 170, and a zero difference
        // prints as 0.00 with no label.
        cashup.cashup_payments = new List<MobileReports.CashupPayments_Api> { cash, dollars };
        Assert.Equal("0.00", cashup.diff_info);
    }
}

/// <summary>
/// Online-order helpers: order and payment type flags, the three date parsers, item display ids and
/// quantities.
/// </summary>
public class OnlineOrderTests
{
    /// <summary>
    /// Type checks ignore case and at most one flag is true per value; the hyphen in drive-up is
    /// required, so driveup and null match none.
    /// </summary>
    [Theory]
    [InlineData("EAT-IN", "eatin")]
    [InlineData("collect", "collect")]
    [InlineData("Deliver", "deliver")]
    [InlineData("drive-up", "driveup")]
    [InlineData("driveup", "")]
    [InlineData(null, "")]
    public void PostOrderRequest_OrderTypeTests(string? orderType, string expected)
    {
        // Every flag is tested and the hits joined, so a value matching two types would show up as
        // a comma list.
        var r = new PostOrderRequest_Api { OrderType = orderType };
        var hits = new List<string>();
        if (r.IsOrderType_eatin()) hits.Add("eatin");
        if (r.IsOrderType_collect()) hits.Add("collect");
        if (r.IsOrderType_deliver()) hits.Add("deliver");
        if (r.IsOrderType_driveup()) hits.Add("driveup");
        Assert.Equal(expected, string.Join(",", hits));
    }

    /// <summary>
    /// Payment type checks ignore case; an unlisted type such as voucher matches none of them.
    /// </summary>
    [Theory]
    [InlineData("CASH", "cash")]
    [InlineData("creditcard", "creditcard")]
    [InlineData("Online", "online")]
    [InlineData("loyalty", "loyalty")]
    [InlineData("promocode", "promocode")]
    [InlineData("voucher", "")]
    public void OrderPayment_TypeTests(string type, string expected)
    {
        var p = new OnlineOrder.OrderPayment_Api { Type = type };
        var hits = new List<string>();
        if (p.IsType_cash()) hits.Add("cash");
        if (p.IsType_creditcard()) hits.Add("creditcard");
        if (p.IsType_online()) hits.Add("online");
        if (p.IsType_loyalty()) hits.Add("loyalty");
        if (p.IsType_promocode()) hits.Add("promocode");
        Assert.Equal(expected, string.Join(",", hits));
    }

    // which: 0 = order date, 1 = promise date, 2 = scheduled date (three copies of one rule)
    private static DateTime? ParseDate(int which, string legacy, string utc)
    {
        // A fresh request for each call, so one date pair never carries into another case.
        var r = new PostOrderRequest_Api();
        switch (which)
        {
            case 0: r.OrderDate = legacy; r.OrderDateUTC = utc; return r.OrderDateUTC_DateTime();
            case 1: r.PromiseDate = legacy; r.PromiseDateUTC = utc; return r.PromiseDateUTC_DateTime();
            default: r.ScheduledDate = legacy; r.ScheduledDateUTC = utc; return r.ScheduledDateUTC_DateTime();
        }
    }

    /// <summary>
    /// All three date pairs follow one rule and run once each through the which argument.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void PostOrderRequest_DateParsing(int which)
    {
        // Only values shaped like 18.03.2024 10:30:00 parse in these rows; the scope keeps that
        // independent of the machine's culture.
        using var _ = new InvariantCultureScope();
        var local = new DateTime(2024, 3, 18, 10, 30, 0, DateTimeKind.Local);
        // the legacy field is local time and wins over the UTC field
        Assert.Equal(local.ToUniversalTime(), ParseDate(which, "18.03.2024 10:30:00", "01.01.2000 00:00:00"));
        // the UTC field keeps its wall-clock value
        Assert.Equal(new DateTime(2024, 3, 18, 23, 5, 9), ParseDate(which, "", "18.03.2024 23:05:09"));
        // A null legacy field with a year-first UTC value gives null, so that form is not
        // accepted.
        Assert.Null(ParseDate(which, null, "2024-03-18 23:05:09"));
        Assert.Null(ParseDate(which, "18.03.2024 10:30", "18.03.2024 23:05:09")); // bad legacy value is not skipped
        Assert.Null(ParseDate(which, null, null));
    }

    /// <summary>
    /// Display ids name the first identifier that is set; quantities below 1 are read as 1.
    /// </summary>
    [Fact]
    public void OrderItems_DisplayIdAndQty()
    {
        var id = Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301");
        // OrderItem_Api prefers MenuItemId, then ItemPlu, then ItemOnlineCode, each printed as
        // name=value.
        Assert.Equal($"MenuItemId={id}", new OrderItem_Api { MenuItemId = id, ItemPlu = 7, ItemOnlineCode = "B1" }.DisplayId());
        Assert.Equal("ItemPlu=7", new OrderItem_Api { ItemPlu = 7, ItemOnlineCode = "B1" }.DisplayId());
        Assert.Equal("ItemOnlineCode=B1", new OrderItem_Api { ItemOnlineCode = "B1" }.DisplayId());
        // An empty online code counts as unset, leaving UNKNOWN.
        Assert.Equal("UNKNOWN", new OrderItem_Api { ItemOnlineCode = "" }.DisplayId());

        // OrderModifItem_Api checks ModifItemId before MenuItemId and ItemPlu; with none set it
        // gives UNKNOWN.
        Assert.Equal($"ModifItemId={id}", new OrderModifItem_Api { ModifItemId = id, MenuItemId = Guid.NewGuid() }.DisplayId());
        Assert.Equal($"MenuItemId={id}", new OrderModifItem_Api { MenuItemId = id, ItemPlu = 7 }.DisplayId());
        Assert.Equal("ItemPlu=7", new OrderModifItem_Api { ItemPlu = 7, ItemOnlineCode = "B1" }.DisplayId());
        Assert.Equal("UNKNOWN", new OrderModifItem_Api().DisplayId());

        // QtyNotZero gives 1 for zero and negative quantities and keeps positive ones.
        Assert.Equal(1, new OrderItem_Api { Qty = 0 }.QtyNotZero());
        Assert.Equal(1, new OrderItem_Api { Qty = -2 }.QtyNotZero());
        Assert.Equal(3, new OrderItem_Api { Qty = 3 }.QtyNotZero());
    }
}
