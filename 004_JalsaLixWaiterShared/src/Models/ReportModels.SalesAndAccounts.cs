using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// One tender line of a sale — a <c>MM_vw_Web_MA_SalesDetailResult</c> row:
/// one tender (a receipt can carry several) with its finalization details.
/// </summary>
public class SalesDetailPaymentDto
{
    [JsonPropertyName("rpayment_PaymentName")]
    public string? Payment { get; set; }

    /// <summary>Tendered amount, before any cashback is given back.</summary>
    [JsonPropertyName("rpayment_total_brutto")]
    public decimal? Received { get; set; }

    /// <summary>
    /// Cashback is given back out of Received, so Received minus Cashback is what the tender kept.
    /// </summary>
    [JsonPropertyName("rpayment_cashback_brutto")]
    public decimal? Cashback { get; set; }

    [JsonPropertyName("rpayment_tip_brutto")]
    public decimal? Tip { get; set; }

    [JsonPropertyName("rpayment_displayweight")]
    public int? DisplayWeight { get; set; }

    /// <summary>
    /// Several tender lines can share one ReceiptId, so any sum of NetSales or Discounts should be
    /// taken once per receipt.
    /// </summary>
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset Finalized { get; set; }

    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }

    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }

    [JsonPropertyName("receipt_CustomerName")]
    public string? Customer { get; set; }

    [JsonPropertyName("receipt_DrawerPOSDisplay")]
    public string? Drawer { get; set; }

    [JsonPropertyName("receipt_DeskAndSeatName")]
    public string? Table { get; set; }

    /// <summary>The sale's total payable — every tender line carries the same value.</summary>
    [JsonPropertyName("receipt_total_brutto")]
    public decimal NetSales { get; set; }

    /// <summary>The sale's total discount — every tender line carries the same value.</summary>
    [JsonPropertyName("receipt_total_discount_brutto")]
    public decimal Discounts { get; set; }
}

/// <summary>
/// One date/place line of price-level sales — a
/// <c>MM_vw_Web_MA_OrderItemSumResult</c> row.
/// </summary>
public class OrderItemSumDto
{
    /// <summary>
    /// Raw <c>receipt_finalized</c> text as serialized by the data API.
    /// <para>
    /// Two shapes arrive from the view and they mean very different
    /// things: a local-kind column serialized as
    /// <c>2026-06-13T00:00:00+03:00</c> carries the venue's wall-clock
    /// calendar date (the view already ran AT TIME ZONE), while a
    /// timezone-free column serialized as
    /// <c>2026-06-13T00:00:00Z</c> or with no offset at all is a plain
    /// UTC instant that still needs <see cref="Finalized"/> anchored
    /// into the venue's zone.
    /// </para>
    /// </summary>
    [JsonPropertyName("receipt_finalized")]
    public string? FinalizedRaw
    {
        // The getter returns the text exactly as received, so a round-trip reserializes the
        // original shape rather than the parsed instant.
        get => _finalizedRaw;
        set
        {
            // The raw text is stored before parsing, so an unparseable value is still kept even
            // though both derived properties become null.
            _finalizedRaw = value;
            (Finalized, FinalizedSent) = ParseFinalized(
                value, 
                Services.VenueTime.Zone);
        }
    }
    private string? _finalizedRaw;

    /// <summary>
    /// The sale's <b>place+time</b> as a site-anchored instant
    /// (in the venue's zone)
    /// — for display. Not directly from the JSON:
    /// re-derives from <see cref="FinalizedRaw"/> every time the text
    /// is set, so the offset-free / local-kind normalization
    /// (<see cref="ParseFinalized"/>) cannot drift. 
    /// </summary>
    [JsonIgnore]
    public DateTimeOffset? Finalized { get; private set; }

    /// <summary>
    /// The parsed timestamp without its offset — use as-is for
    /// API QUERY params (day.originDate / day.dueDate feed a UTC
    /// WHERE-range, so an offset would shift the day).
    /// </summary>
    [JsonIgnore]
    public DateTime? FinalizedSent { get; private set; }
 
    /// <summary>
    /// Turns a raw <c>receipt_finalized</c> string into a site instant.
    /// See <see cref="FinalizedRaw"/> (the view's extended columns);
    /// anything unparseable comes back null.
    /// </summary>
    public static (DateTimeOffset? Finalized, DateTime? Sent) ParseFinalized(
        string? text, TimeZoneInfo displayZone)
    {
        // Surrounding whitespace is trimmed first so the end-anchored offset pattern still matches
        // text with trailing spaces.
        var s = text?.Trim();
        // Null, empty and whitespace-only input all yield a pair of nulls rather than a default
        // date.
        if (string.IsNullOrEmpty(s)) return (null, null);

        // Invariant culture keeps the ISO text parsing independent of the server or browser
        // culture settings.
        var inv = System.Globalization.CultureInfo.InvariantCulture;

        // Carries an offset in the text — already a venue instant, kept as-is.
        if (OffsetAtEnd.IsMatch(s))
        {
            // A text that ends in an offset but fails to parse yields two nulls instead of falling
            // through to the UTC branch.
            if (!DateTimeOffset.TryParse(
                    s,
                    inv,
                    System.Globalization.DateTimeStyles.None,
                    out var withOffset)) return (null, null);
            // DateTime drops the offset but keeps the wall-clock digits, so
            // "2026-06-13T00:00:00+03:00" is sent as 2026-06-13 00:00.
            return (withOffset, withOffset.DateTime);
        }

        // No offset in the text — a UTC instant. Pin it to UTC, then re-anchor to the venue.
        if (!DateTime.TryParse(
                s,
                inv,
                System.Globalization.DateTimeStyles.AdjustToUniversal |
                System.Globalization.DateTimeStyles.AssumeUniversal,
                out var wall)) return (null, null);

        // AdjustToUniversal already yields a Utc kind; pinning it again makes the UTC meaning
        // explicit for the DateTimeOffset constructor below.
        var utc = DateTime.SpecifyKind(wall, DateTimeKind.Utc);
        // Example: "2026-06-12T21:00:00Z" with a +03:00 venue displays as 2026-06-13 00:00 +03:00
        // but is sent as 2026-06-12 21:00.
        return (
            TimeZoneInfo.ConvertTime(new DateTimeOffset(utc), displayZone),
            DateTime.SpecifyKind(utc, DateTimeKind.Unspecified));
    }

    /// <summary>
    /// Only a trailing "+hh:mm" or "-hh:mm" counts as an offset; a trailing "Z" or no suffix goes
    /// to the UTC branch.
    /// </summary>
    private static readonly Regex OffsetAtEnd = new("[+-]\\d\\d:\\d\\d$");

    /// <summary>
    /// The setter runs during deserialization, so VenueTime.Zone must be set before any row of this
    /// type is read.
    /// </summary>
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }

    /// <summary>Subtotal excluding VAT (receipt_total_netto); no double STO matching.</summary>
    [JsonPropertyName("receipt_total_netto")]
    public decimal SalesExclVat { get; set; }

    /// <summary>The VAT charged on THIS date/place's sales (receipt_total_taxamount).</summary>
    [JsonPropertyName("receipt_total_taxamount")]
    public decimal Vat { get; set; }

    /// <summary>Net sales — the VAT-inclusive total payable (receipt_total_brutto).</summary>
    [JsonPropertyName("receipt_total_brutto")]
    public decimal NetSales { get; set; }

    [JsonPropertyName("receipt_total_discount_brutto")]
    public decimal Discounts { get; set; }

    /// <summary>Plain LEFT JOIN — a line with the receipt already deleted is carried as dbo.na.</summary>
    [JsonPropertyName("ritem_articlename")]
    public string? Item { get; set; }

    [JsonPropertyName("ritem_total_qty")]
    public decimal Qty { get; set; }

    [JsonPropertyName("ritem_total_brutto")]
    public decimal Total { get; set; }

    [JsonPropertyName("ritem_displayweight")]
    public int DisplayWeight { get; set; }

}

/// <summary>
/// One item/plu/department line of item sales — a
/// <c>MM_vw_Web_MA_ArticleSaleSumResult</c> row.
/// </summary>
public class ArticleSaleSumDto
{
    /// <summary>Drilldown target: the item's line history filtered to this article.</summary>
    [JsonPropertyName("article_id")]
    public Guid ArticleId { get; set; }

    /// <summary>Can resolve to dbo.na (plu_type 3) — carried verbatim, display-side fallback.</summary>
    [JsonPropertyName("article_name")]
    public string? Item { get; set; }

    [JsonPropertyName("group_id")]
    public Guid GroupId { get; set; }

    /// <summary>Articles group name. Resolves to dbo.na for articles outside any group.</summary>
    [JsonPropertyName("group_name")]
    public string? Group { get; set; }

    /// <summary>Global article-group quantity (Drink / Food) — NOT per-PLU stock.</summary>
    [JsonPropertyName("article_QtySum")]
    public decimal? InStock { get; set; }

    /// <summary>Units sold in the window — the ORDER BY default (DESC).</summary>
    [JsonPropertyName("total_measure")]
    public decimal Qty { get; set; }

    /// <summary>VAT-inclusive line total.</summary>
    [JsonPropertyName("total_brutto")]
    public decimal Total { get; set; }

    /// <summary>VAT-exclusive line total.</summary>
    [JsonPropertyName("total_netto")]
    public decimal Sales { get; set; }

    /// <summary>VAT component of the line total.</summary>
    [JsonPropertyName("total_taxamount")]
    public decimal Vat { get; set; }

    /// <summary>Cost of goods: RingupGrossProfit when &gt; 0, else the stored cost.</summary>
    [JsonPropertyName("total_cost_brutto")]
    public decimal CostPrice { get; set; }

    /// <summary>Revenue-side gross profit only — cost is netted by a separate query.</summary>
    [JsonPropertyName("total_gross_profit_brutto")]
    public decimal GrossProfit { get; set; }
}

/// <summary>
/// One (article × kind × employee) aggregate of item sales — a
/// <c>MM_vw_Web_MA_ItemEmployeeSumResult</c> row.
/// </summary>
public class ItemEmployeeSumDto
{
    /// <summary>
    /// 0-7 — a line counts once per matching bit, so qty overlaps across
    /// kinds by design. No key 8 — that kind belongs to SalesSummary.
    /// </summary>
    [JsonPropertyName("kind")]
    public int Kind { get; set; }

    [JsonPropertyName("kind_name")]
    public string? KindName { get; set; }

    [JsonPropertyName("article_id")]
    public Guid ArticleId { get; set; }

    [JsonPropertyName("group_id")]
    public Guid GroupId { get; set; }

    /// <summary>Articles group name; dbo.na for PLUs outside any group — a first-class row.</summary>
    [JsonPropertyName("group_name")]
    public string? Group { get; set; }

    /// <summary>Menu name (null for a PLU that resolved to dbo.na).</summary>
    [JsonPropertyName("article_name")]
    public string? Item { get; set; }

    /// <summary>Member user — the group dimension's key.</summary>
    [JsonPropertyName("user_id")]
    public Guid UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string? User { get; set; }

    /// <summary>Summed SIGNED RingupItemMeasureOrdered — base measure, deliberately not price-scaled.</summary>
    [JsonPropertyName("total_measure")]
    public decimal Qty { get; set; }
}

/// <summary>
/// One <b>RingupItem line</b> — a <c>MM_vw_Web_MA_ItemHistoryLineResult</c> row.
/// Shared by the drilldown (item/kind keys already applied) and the plain
/// line history; type/type_name are carried because other callers may show
/// them, and type rides along for the order/void status styling.
/// </summary>
public class ItemHistoryLineDto
{
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    /// <summary>Receipt number (plus its type via <see cref="TypeName"/>, for void/tax styling).</summary>
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }

    /// <summary>
    /// The RingupItem type, passed through beside its display name — the
    /// drilldown styles order/void/tax lines off it (orders purple, user
    /// entries — type 0 or 1 — bold with a +; voids/tax a "void"/"tax"
    /// caption).
    /// </summary>
    [JsonPropertyName("ritem_type")]
    public int Type { get; set; }

    [JsonPropertyName("ritem_TypeDisplay")]
    public string? TypeName { get; set; }

    [JsonPropertyName("ritem_displayweight")]
    public int DisplayWeight { get; set; }

    [JsonPropertyName("ritem_articlename")]
    public string? Item { get; set; }

    /// <summary>
    /// Null when the line has no ringup session user; the drilldown cannot filter such a line by
    /// user.
    /// </summary>
    [JsonPropertyName("ritem_RingupSessionUserId")]
    public Guid? UserId { get; set; }

    [JsonPropertyName("ritem_RingupSessionUserName")]
    public string? User { get; set; }

    [JsonPropertyName("ritem_RingupSessionCRNR")]
    public int? Pos { get; set; }

    /// <summary>
    /// The line's created instant — already a site instant, NOT re-anchored
    /// (this matched the finalized-anchored view key exactly, so the drilldown
    /// is self-consistent). A line's finalized day can sit a day earlier.
    /// </summary>
    [JsonPropertyName("ritem_created")]
    public DateTimeOffset Created { get; set; }

    /// <summary>Signed RingupItemMeasureOrdered.</summary>
    [JsonPropertyName("ritem_total_measure")]
    public decimal Qty { get; set; }

    /// <summary>
    /// Amount is the base before modifiers and discounts; Total is the figure to sum for footers.
    /// </summary>
    [JsonPropertyName("ritem_total_base_brutto")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Abs_Brutto_ItemDisc from RingupItemDiscount. NULL only if the line
    /// has no discount rows (the source left join); 0 means a genuine zero.
    /// </summary>
    [JsonPropertyName("ritem_discount_brutto")]
    public decimal? Discount { get; set; }

    /// <summary>
    /// The line's net total (incl modifiers + discounts) — the column the
    /// book matches and the footer totals.
    /// </summary>
    [JsonPropertyName("ritem_total_brutto")]
    public decimal Total { get; set; }
}

/// <summary>
/// One employee's nine-group sales summary row — a
/// <c>MM_vw_Web_MA_EmployeeSaleSumResult</c> row;
/// the query's ORDER BY default is NetSales DESC.
/// </summary>
public class EmployeeSaleSumDto
{
    /// <summary>Receipt-header user — the sale's creator/owner (drill key).</summary>
    [JsonPropertyName("user_id")]
    public Guid UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string? Name { get; set; }

    [JsonPropertyName("total_guests_count")]
    public int Guests { get; set; }

    [JsonPropertyName("total_receipts_count")]
    public int Orders { get; set; }

    [JsonPropertyName("total_void_brutto")]
    public decimal Voids { get; set; }

    [JsonPropertyName("total_discount_brutto")]
    public decimal Discounts { get; set; }

    [JsonPropertyName("total_nodiscount_brutto")]
    public decimal GrossSales { get; set; }

    /// <summary>Success-type receipts only: Completed &amp; Eodfinalized.</summary>
    [JsonPropertyName("total_brutto")]
    public decimal NetSales { get; set; }

    [JsonPropertyName("total_cash_brutto")]
    public decimal Cash { get; set; }

    [JsonPropertyName("total_change_brutto")]
    public decimal Change { get; set; }

    [JsonPropertyName("total_tip_brutto")]
    public decimal Tips { get; set; }
}

/// <summary>
/// One tied commission row — a <c>MM_vw_Web_MA_CommissionResult</c> row. The
/// business date is the MAIN finalized (receipt_finalized — the matched view
/// key), carried as a site instant.
/// </summary>
public class CommissionLineDto
{
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }

    /// <summary>
    /// Null when no executing user is tied to the commission line.
    /// </summary>
    [JsonPropertyName("ritem_CommUserExeId")]
    public Guid? UserId { get; set; }

    [JsonPropertyName("ritem_CommUserExeName")]
    public string? User { get; set; }

    [JsonPropertyName("ritem_total_comm_brutto")]
    public decimal Commission { get; set; }

    [JsonPropertyName("ritem_comm_before_check_discount_brutto")]
    public decimal? BeforeCheckDiscount { get; set; }

    [JsonPropertyName("ritem_comm_check_discount_brutto")]
    public decimal? CheckDiscount { get; set; }

    /// <summary>The engine's line-level commission percentage.</summary>
    [JsonPropertyName("ritem_one_comm_rate")]
    public decimal Rate { get; set; }

    [JsonPropertyName("ritem_type")]
    public int Type { get; set; }

    [JsonPropertyName("ritem_displayweight")]
    public int DisplayWeight { get; set; }

    [JsonPropertyName("ritem_articlename")]
    public string? Item { get; set; }

    [JsonPropertyName("ritem_created")]
    public DateTimeOffset Created { get; set; }

    [JsonPropertyName("ritem_total_measure")]
    public decimal Qty { get; set; }

    [JsonPropertyName("ritem_total_brutto")]
    public decimal Total { get; set; }
}

/// <summary>
/// One user's gratuity summary row — a <c>MM_vw_Web_MA_GratuityUserSumResult</c>
/// row (the query's ORDER BY default is Total DESC).
/// </summary>
public class GratuityUserSumDto
{
    [JsonPropertyName("user_id")]
    public Guid UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string? Name { get; set; }

    /// <summary>Manualtip — the receipt's manual gratuity, set on its main receipt row.</summary>
    [JsonPropertyName("total_tip_brutto")]
    public decimal Manual { get; set; }

    /// <summary>Autotip — the system's automatic gratuity charge on its main receipt row.</summary>
    [JsonPropertyName("total_charge_brutto")]
    public decimal Auto { get; set; }

    /// <summary>Additional gratuity — the receipt's addl_gratuity column (web order/QR flows).</summary>
    [JsonPropertyName("total_addl_gratuity_brutto")]
    public decimal Addl { get; set; }

    /// <summary>All three aliases summed in the query ([Manual] + [Auto] + [Addl]).</summary>
    [JsonPropertyName("total_all_gratuity_brutto")]
    public decimal Total { get; set; }
}

/// <summary>
/// One (customer × department) aggregate — a
/// <c>MM_vw_Web_MA_CustomerDepartmentSumResult</c> row. Without the
/// <c>item</c> group dimension BOTH department columns resolve to dbo.na —
/// the report shows Department only when <c>department_name</c> arrives non-null.
/// </summary>
public class CustomerDepartmentSumDto
{
    /// <summary>The row's single drill key — always present (guest when unmatched).</summary>
    [JsonPropertyName("customer_id")]
    public Guid CustomerId { get; set; }

    [JsonPropertyName("customer_name")]
    public string? Customer { get; set; }

    [JsonPropertyName("customer_nr")]
    public int? CustomerNr { get; set; }

    /// <summary>department_name resolves to NULL unless the item dimension is grouped.</summary>
    [JsonPropertyName("department_id")]
    public Guid DepartmentId { get; set; }

    [JsonPropertyName("department_name")]
    public string? Department { get; set; }

    /// <summary>
    /// Declared as int, so a fractional quantity in the payload fails deserialization instead of
    /// being rounded.
    /// </summary>
    [JsonPropertyName("total_qty")]
    public int Qty { get; set; }

    /// <summary>PLU-type 0 only: sum of RingupItemPluPrice_ValueGross over type-0 items.</summary>
    [JsonPropertyName("total_nodiscount_brutto")]
    public decimal GrossSales { get; set; }

    [JsonPropertyName("total_discount_brutto")]
    public decimal Discounts { get; set; }

    /// <summary>PLU-type 0 only: sum of ri_plu_totalpricegross over type-0 items.</summary>
    [JsonPropertyName("total_brutto")]
    public decimal NetSales { get; set; }
}

/// <summary>
/// One <b>account payment</b> to a customer — a
/// <c>MM_vw_Web_MA_AccountPaymentResult</c> row. No <c>is_finalized</c>
/// (edit-cancelled duplicates CAN appear, invisible from the payload), no
/// <c>port_nr</c> (grain holds regardless), no <c>data_source</c>.
/// </summary>
public class AccountPaymentDto
{
    /// <summary>
    /// Customer-account key; NULL for anonymous/"Guest" sales with no
    /// customer row, which report as <see cref="Customer"/> = "Walk In".
    /// </summary>
    [JsonPropertyName("rpayment_CustomerId")]
    public Guid? CustomerId { get; set; }

    [JsonPropertyName("rpayment_CustomerName")]
    public string? Customer { get; set; }

    /// <summary>Live customer balance — repeated on every row of that customer.</summary>
    [JsonPropertyName("rpayment_Customer_BalanceSumBrutto")]
    public decimal? CurrentBalance { get; set; }

    /// <summary>Customer opening balance at the FIRST period date.</summary>
    [JsonPropertyName("customer_balance_brought_forward")]
    public decimal BroughtForward { get; set; }

    /// <summary>Customer closing balance at the LAST period date.</summary>
    [JsonPropertyName("customer_balance_carried_forward")]
    public decimal CarriedForward { get; set; }

    [JsonPropertyName("rpayment_PaymentName")]
    public string? Payment { get; set; }

    [JsonPropertyName("rpayment_descr")]
    public string? Note { get; set; }

    [JsonPropertyName("rpayment_displayweight")]
    public int DisplayWeight { get; set; }

    /// <summary>
    /// The receipt amounts on this row repeat per payment line, so they must not be summed across a
    /// receipt's payments.
    /// </summary>
    [JsonPropertyName("rpayment_paid_BP_brutto")]
    public decimal Received { get; set; }

    [JsonPropertyName("rpayment_balance_brutto")]
    public decimal Balance { get; set; }

    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }

    /// <summary>The finalized instant (site time) — the view's own extended column.</summary>
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset Finalized { get; set; }

    [JsonPropertyName("receipt_finalizednr")]
    public int FinalizedNr { get; set; }

    [JsonPropertyName("receipt_EodNr")]
    public int EodNr { get; set; }

    /// <summary>Number of item lines on the receipt (v_ri_total_qty).</summary>
    [JsonPropertyName("receipt_ri_total_qty")]
    public decimal Items { get; set; }

    /// <summary>The receipt's NetSales — carries the cancelled receipt's value on a cancel row.</summary>
    [JsonPropertyName("receipt_total_brutto")]
    public decimal NetSales { get; set; }

    /// <summary>The receipt's Discounts — carries the cancelled receipt's value on a cancel row.</summary>
    [JsonPropertyName("receipt_total_discount_brutto")]
    public decimal Discounts { get; set; }

    /// <summary>dbo.na on takeaway receipts with no DeskAndSeat link.</summary>
    [JsonPropertyName("receipt_DeskAndSeatName")]
    public string? Table { get; set; }

    /// <summary>dbo.na when ri_ringupsession_user_id has no matching user row.</summary>
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }
}

/// <summary>
/// One <b>customer's</b> balance summary — a <c>MM_vw_Web_MA_AccountBalanceSumResult</c>
/// row (the query's ORDER BY default is Balance DESC). No date/opening
/// column: the report is simply from newest to oldest.
/// </summary>
public class AccountBalanceSumDto
{
    [JsonPropertyName("customer_id")]
    public Guid CustomerId { get; set; }

    [JsonPropertyName("customer_name")]
    public string? Name { get; set; }

    [JsonPropertyName("customer_CompanyName")]
    public string? Company { get; set; }

    [JsonPropertyName("customer_nr")]
    public int? Nr { get; set; }

    /// <summary>LEFT JOINed: that CURRENT balance at the balance date, NULL when the customer had no daily row then (shown as 0.0).</summary>
    [JsonPropertyName("customer_BalanceDailySumBrutto")]
    public decimal? BalanceDaily { get; set; }

    /// <summary>The current balance — summed only when the lookup let this one stand (otherwise 0).</summary>
    [JsonPropertyName("customer_BalanceSumBrutto")]
    public decimal? Balance { get; set; }
}

/// <summary>
/// One <b>customer's</b> aged debt by payment promise — a
/// <c>MM_vw_Web_MA_AgedSumResult</c> row. Unlike the report's own
/// CustomerSumResult template this carries only an "aging_" prefix, no
/// "customer_balance" column.
/// </summary>
public class AgedSumDto
{
    /// <summary>
    /// Non-null, unlike <see cref="AccountPaymentDto.CustomerId"/> —
    /// a customer row is a precondition of a balance/current-loan row
    /// existing, so every aged-balance/current-loan consumer can rely on a
    /// live key (no guest substitute needed).
    /// </summary>
    [JsonPropertyName("customer_id")]
    public Guid CustomerId { get; set; }

    [JsonPropertyName("customer_nr")]
    public int? Nr { get; set; }

    [JsonPropertyName("customer_name")]
    public string? Name { get; set; }

    /// <summary>
    /// The four buckets are reported separately; Total is the view's own figure and is not
    /// recomputed here.
    /// </summary>
    [JsonPropertyName("aged_older")]
    public decimal Older { get; set; }

    [JsonPropertyName("aged_60")]
    public decimal Days60 { get; set; }

    [JsonPropertyName("aged_30")]
    public decimal Days30 { get; set; }

    [JsonPropertyName("aged_current")]
    public decimal Current { get; set; }

    [JsonPropertyName("aged_total")]
    public decimal Total { get; set; }
}

/// <summary>
/// One attendance segment — a <c>MM_vw_Web_MA_AttendanceResult</c> row,
/// realized into DTOs already in the query's own display units. Ranged
/// to the picked business day vs. scheduled to that day's specific weekday.
/// </summary>
public class AttendanceLogDto
{
    /// <summary>Report Designer system column — the template's 1-based row number.</summary>
    [JsonPropertyName("idx")]
    public int Idx { get; set; }

    [JsonPropertyName("UserId")]
    public Guid UserId { get; set; }

    [JsonPropertyName("UserName")]
    public string? UserName { get; set; }

    /// <summary>The view's PreferredName (preferredname, falling back to User's first_name).</summary>
    [JsonPropertyName("UserReportName")]
    public string? User { get; set; }

    [JsonPropertyName("UserJobName")]
    public string? Job { get; set; }

    [JsonPropertyName("TypeDisplay")]
    public string? Type { get; set; }

    [JsonPropertyName("IsClockInOutType")]
    public bool IsClockInOut { get; set; }

    /// <summary>Already converted to site time by the query's AT TIME ZONE — never re-anchored.</summary>
    [JsonPropertyName("startedLocal")]
    public DateTimeOffset Started { get; set; }

    /// <summary>NULL while the segment is still open (an employee still clocked in).</summary>
    [JsonPropertyName("endedLocal")]
    public DateTimeOffset? Ended { get; set; }

    /// <summary>The query's own zero-padded "hh:mm" display string, carried as-is.</summary>
    [JsonPropertyName("DurationHmmDisplay")]
    public string? Duration { get; set; }

    /// <summary>Integer minutes as a signed TimeSpan.</summary>
    [JsonPropertyName("DurationHmm")]
    public TimeSpan Total { get; set; }

    /// <summary>0 for non-break types.</summary>
    [JsonPropertyName("DurationHmm_Break")]
    public TimeSpan BreakTime { get; set; }

    /// <summary>0 for non-clock-in/out types.</summary>
    [JsonPropertyName("DurationHmm_ClockInOut")]
    public TimeSpan ClockInOutTime { get; set; }

    /// <summary>Gross minus break, clamped at zero.</summary>
    [JsonPropertyName("DurationHmm_ClockInOut_NoBreak")]
    public TimeSpan Worked { get; set; }
}

/// <summary>
/// One filed receipt for the order manager — a
/// <c>MM_vw_Web_MA_OrderSumResult</c> row. <c>finalized</c>/<c>finalizednr</c>
/// are the view's own extended columns (site time / end-of-day batch number);
/// <see cref="Preview"/> is the decoded header note the query pre-joins —
/// NOT the body text above it.
/// </summary>
public class OrderSumDto
{
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }

    /// <summary>The number under the receipt id in its title card.</summary>
    [JsonPropertyName("receipt_Number")]
    public string? Number { get; set; }

    [JsonPropertyName("receipt_TypeDisplay")]
    public string? Type { get; set; }

    /// <summary>The finalized instant (site time) — the view's own extended column.</summary>
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset Finalized { get; set; }

    [JsonPropertyName("receipt_finalizednr")]
    public int FinalizedNr { get; set; }

    [JsonPropertyName("receipt_EodNr")]
    public int EodNr { get; set; }

    /// <summary>NULL unless a Customer Account is attached.</summary>
    [JsonPropertyName("receipt_CustomerId")]
    public Guid? CustomerId { get; set; }

    [JsonPropertyName("receipt_CustomerName")]
    public string? Customer { get; set; }

    /// <summary>dbo.na when ri_ringupsession_user_id has no matching user row.</summary>
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }

    /// <summary>dbo.na on takeaway receipts with no DeskAndSeat link.</summary>
    [JsonPropertyName("receipt_DeskAndSeatName")]
    public string? Desk { get; set; }

    /// <summary>The amount in figures — all a hidden empty row carries besides identity.</summary>
    [JsonPropertyName("receipt_total_brutto")]
    public decimal Total { get; set; }

    /// <summary>The receipt-base discount, 0 when the receipt was given none.</summary>
    [JsonPropertyName("receipt_total_discount_brutto")]
    public decimal Discount { get; set; }

    /// <summary>Decoded header note (messages_titles code 2) — NOT the body text above it.</summary>
    [JsonPropertyName("receipt_Preview")]
    public string? Preview { get; set; }
}
