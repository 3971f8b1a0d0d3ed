/*
 * Holds the JSON row shapes for the reports, mapped by System.Text.Json from the server's column
 * names onto shorter C# names. Most types only carry values. A few derive values for display:
 * SecLogSumDto pulls receipt ids and move details out of its strings. UserCashupSumDto flips signs
 * and builds a grouping key. PaymentChangeSumDto works out a signed amount from the payment status
 * and the function number. AuditSumDto rows are classified by AuditSeverityClassifier, which reads
 * Severity first and falls back to Function.
 */
using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// Holds sales totals per user. The per-receipt and per-guest ratios arrive already computed in the
/// JSON and are never recalculated here.
/// </summary>
public class UserSumDto
{
    [JsonPropertyName("user_name")] public string? Name { get; set; }
    [JsonPropertyName("total_guests_count")] public int Guests { get; set; }
    [JsonPropertyName("total_receipts_count")] public int Receipts { get; set; }
    [JsonPropertyName("total_brutto")] public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_discount_brutto")] public decimal TotalDiscountBrutto { get; set; }
    [JsonPropertyName("total_nodiscount_brutto")] public decimal TotalNoDiscountBrutto { get; set; }
    [JsonPropertyName("total_tip_brutto")] public decimal TipBrutto { get; set; }
    /// <summary>
    /// This value is taken as sent, so it can disagree with Guests and Receipts if those are
    /// changed afterwards.
    /// </summary>
    [JsonPropertyName("guests_count_divby_receipts_count")] public decimal GuestsPerReceipt { get; set; }
    [JsonPropertyName("brutto_divby_receipts_count")] public decimal BruttoPerReceipt { get; set; }
    [JsonPropertyName("brutto_divby_guests_count")] public decimal BruttoPerGuest { get; set; }
}

/// <summary>
/// Holds one clock-in row. Duration is preformatted text rather than a TimeSpan, so totals must
/// come from Started and Ended.
/// </summary>
public class ClockinSumDto
{
    [JsonPropertyName("clockin_UserReportName")] public string? User { get; set; }
    [JsonPropertyName("clockin_TypeDisplay")] public string? Type { get; set; }
    [JsonPropertyName("clockin_UserJobName")] public string? Job { get; set; }
    [JsonPropertyName("clockin_createdLocal")] public DateTimeOffset? Started { get; set; }
    [JsonPropertyName("clockin_endedLocal")] public DateTimeOffset? Ended { get; set; }
    [JsonPropertyName("clockin_DurationHmmDisplay")] public string? Duration { get; set; }
    [JsonPropertyName("total_receipts_count")] public int Receipts { get; set; }
    [JsonPropertyName("total_brutto")] public decimal TotalBrutto { get; set; }
    /// <summary>
    /// This is nullable so a missing fee stays null and is not shown as zero. BreakageFeeRate is
    /// display text only.
    /// </summary>
    [JsonPropertyName("breakagefee_brutto")] public decimal? BreakageFee { get; set; }
    [JsonPropertyName("clockin_BreakageFeeRateBruttoDisplay")] public string? BreakageFeeRate { get; set; }
}

/// <summary>
/// Holds one receipt that is still open, with its running total and the time it was opened.
/// </summary>
public class PendingSumDto
{
    [JsonPropertyName("receipt_id")] public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_Number")] public string? Receipt { get; set; }
    [JsonPropertyName("receipt_DeskAndSeatName")] public string? Table { get; set; }
    [JsonPropertyName("receipt_UserName")] public string? User { get; set; }
    [JsonPropertyName("receipt_StatusDisplay")] public string? Status { get; set; }
    [JsonPropertyName("receipt_total_brutto")] public decimal Total { get; set; }
    [JsonPropertyName("receipt_createdLocal")] public DateTimeOffset? Opened { get; set; }
}

public class VoidItemSumDto
{
    [JsonPropertyName("ritem_articlename")] public string? Item { get; set; }
    [JsonPropertyName("ritem_total_qty")] public int Qty { get; set; }
    [JsonPropertyName("ritem_total_brutto")] public decimal Amount { get; set; }
    [JsonPropertyName("ritem_VoidedUserName")] public string? User { get; set; }
    [JsonPropertyName("receipt_Number")] public string? Receipt { get; set; }
    [JsonPropertyName("ritem_voided")] public DateTimeOffset? Voided { get; set; }
    [JsonPropertyName("ritem_DeleteCodeNameAndComment")] public string? Reason { get; set; }
    [JsonPropertyName("ritem_isprinted_symbols")] public string? PrintSymbols { get; set; }
    /// <summary>
    /// This is not nullable, so a row without this key deserializes to Guid.Empty.
    /// </summary>
    [JsonPropertyName("ritem_articleid")] public Guid ArticleId { get; set; }
    [JsonPropertyName("ritem_VoidedExeUserReportName")] public string? Manager { get; set; }
}

/// <summary>
/// Holds one security-log row about items moved between receipts. Receipt ids and move details are
/// parsed from its string fields on each access, not stored.
/// </summary>
public class SecLogSumDto
{
    [JsonPropertyName("seclog_RItemArticleName")] public string? Item { get; set; }
    [JsonPropertyName("seclog_UserId")] public Guid UserId { get; set; }
    [JsonPropertyName("seclog_UserName")] public string? User { get; set; }
    [JsonPropertyName("seclog_FromReceiptNumber")] public string? From { get; set; }
    [JsonPropertyName("seclog_FromReceiptUrlEntityId")] public string? FromUrlEntityId { get; set; }
    [JsonPropertyName("seclog_ToReceiptNumber")] public string? To { get; set; }
    [JsonPropertyName("seclog_ToReceiptUrlEntityId")] public string? ToUrlEntityId { get; set; }
    [JsonPropertyName("seclog_created")] public DateTimeOffset? Created { get; set; }
    [JsonPropertyName("seclog_FunctionInfoAB")] public string? QtyAmount { get; set; }
    [JsonPropertyName("seclog_FromTabTagTableNrInfo")] public string? FromTable { get; set; }
    [JsonPropertyName("seclog_ToTabTagTableNrInfo")] public string? ToTable { get; set; }
    [JsonPropertyName("seclog_ExeUserName")] public string? Manager { get; set; }
    [JsonPropertyName("seclog_comment")] public string? Comment { get; set; }

    /// <summary>
    /// Calls ReceiptUrl.Id on the raw url entity id string each time it is read. ToReceiptId does
    /// the same for the destination.
    /// </summary>
    public Guid? FromReceiptId => ReceiptUrl.Id(FromUrlEntityId);

    public Guid? ToReceiptId => ReceiptUrl.Id(ToUrlEntityId);

    /// <summary>
    /// The pattern is anchored at the end and needs a leading space, so any text before " MOVED" is
    /// ignored. Receipt numbers cannot contain spaces. The table texts are greedy groups inside the
    /// parentheses.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex
        MovedLine = new(" MOVED from (\\S+) \\((.*)\\) to (\\S+) \\((.*)\\)$");

    /// <summary>
    /// Returns the order the items ended in and both tables, parsed from a comment ending
    /// " MOVED from A (x) to B (y)". For example, " MOVED from R1 (t) to P2 (u)" with From == "R1"
    /// gives ("P2", "t", "u"): group 3 becomes To, group 2 FromTable, group 4 ToTable.
    /// </summary>
    public (string To, string FromTable, string ToTable)? Moved()
    {
        // A null comment is matched as empty text, so it gives null.
        var m = MovedLine.Match(Comment ?? "");
        // If group 1 names a receipt other than From, the result is null even when the pattern
        // matches, so only move lines about this row's source receipt count.
        return m.Success && m.Groups[1].Value == From
            ? (m.Groups[3].Value, m.Groups[2].Value, m.Groups[4].Value)
            : null;
    }
}

/// <summary>
/// Combines cashup header fields (id, number, drawer, status) with figures for one payment type, so
/// a single cashup can span several rows.
/// </summary>
public class CashupSumDto
{
    [JsonPropertyName("cashup_id")] public Guid CashupId { get; set; }
    [JsonPropertyName("cashup_nr")] public int CashupNr { get; set; }
    [JsonPropertyName("cashup_DrawerPOSDisplay")] public string? Drawer { get; set; }
    [JsonPropertyName("cashup_status")] public string? Status { get; set; }
    [JsonPropertyName("cashup_comment")] public string? Comment { get; set; }
    [JsonPropertyName("payment_name")] public string? Payment { get; set; }
    [JsonPropertyName("payment_displayweight")] public int PaymentWeight { get; set; }
    [JsonPropertyName("payment_IsDefaultCurrency")] public bool IsDefaultCurrency { get; set; }
    [JsonPropertyName("payment_IsSystemCash")] public bool IsSystemCash { get; set; }
    [JsonPropertyName("payment_base_brutto")] public decimal BaseBrutto { get; set; }
    [JsonPropertyName("payment_base_bp_brutto")] public decimal BalancePaymentBrutto { get; set; }
    [JsonPropertyName("payment_tip_brutto")] public decimal TipBrutto { get; set; }
    [JsonPropertyName("payment_cashback_brutto")] public decimal CashbackBrutto { get; set; }
    /// <summary>
    /// The float and paid-in/out values are nullable, so an absent value stays distinct from a real
    /// zero.
    /// </summary>
    [JsonPropertyName("cash_cashuplogs_float_brutto")] public decimal? FloatBrutto { get; set; }
    [JsonPropertyName("cash_cashuplogs_total_paidinsouts_brutto")] public decimal? PaidInOutBrutto { get; set; }
    [JsonPropertyName("sales_total_brutto")] public decimal Sales { get; set; }
    [JsonPropertyName("payment_total_currency_brutto")] public decimal TotalCurrencyBrutto { get; set; }
    [JsonPropertyName("declared_total_brutto")] public decimal? Declared { get; set; }
    /// <summary>
    /// DifferenceTotal is the number to compute with. Difference is the matching display text and
    /// is not derived from it here.
    /// </summary>
    [JsonPropertyName("DifferenceTotal")] public decimal DifferenceTotal { get; set; }
    [JsonPropertyName("DifferenceTotalWithInfo")] public string? Difference { get; set; }
}

/// <summary>
/// Holds one cashup log entry, linked to its cashup by CashupNr and Drawer.
/// </summary>
public class CashupLogSumDto
{
    [JsonPropertyName("clog_TypeName")] public string? Type { get; set; }
    [JsonPropertyName("clog_nr")] public int Nr { get; set; }
    [JsonPropertyName("cashup_DrawerPOSDisplay")] public string? Drawer { get; set; }
    [JsonPropertyName("clog_total_brutto")] public decimal Amount { get; set; }
    [JsonPropertyName("clog_createsessionUserName")] public string? User { get; set; }
    [JsonPropertyName("clog_created")] public DateTimeOffset? Created { get; set; }
    [JsonPropertyName("clog_comment")] public string? Comment { get; set; }
    [JsonPropertyName("cashup_nr")] public int CashupNr { get; set; }
}

/// <summary>
/// Holds one user's cash bag for reconciliation. The computed members below flip the signs of the
/// raw totals and fill in defaults for display and grouping.
/// </summary>
public class UserCashupSumDto
{
    [JsonPropertyName("bag_nr")] public int Nr { get; set; }
    [JsonPropertyName("bag_user_id")] public Guid UserId { get; set; }
    [JsonPropertyName("bag_user_name")] public string? User { get; set; }
    [JsonPropertyName("bag_eod_nr")] public int? EodNr { get; set; }
    [JsonPropertyName("bag_eod_date")] public DateTime? EodDate { get; set; }
    [JsonPropertyName("float_label")] public string? FloatLabel { get; set; }
    [JsonPropertyName("drop_label")] public string? DropLabel { get; set; }
    [JsonPropertyName("is_ledger")] public bool IsLedger { get; set; }
    [JsonPropertyName("bag_status_name")] public string? Status { get; set; }
    [JsonPropertyName("bag_is_reconciled")] public bool IsReconciled { get; set; }
    [JsonPropertyName("bag_comment")] public string? Comment { get; set; }
    [JsonPropertyName("cash_net")] public decimal CashNet { get; set; }
    [JsonPropertyName("other_cashback")] public decimal OtherCashback { get; set; }
    [JsonPropertyName("float_total")] public decimal FloatTotal { get; set; }
    [JsonPropertyName("drops_total")] public decimal DropsTotal { get; set; }
    [JsonPropertyName("breakage_fee")] public decimal BreakageFee { get; set; }
    [JsonPropertyName("commission")] public decimal Commission { get; set; }
    [JsonPropertyName("paid_inout")] public decimal PaidInOut { get; set; }
    [JsonPropertyName("tips_kept")] public decimal TipsKept { get; set; }
    [JsonPropertyName("expected_brutto")] public decimal Expected { get; set; }
    [JsonPropertyName("declared_brutto")] public decimal? Declared { get; set; }
    [JsonPropertyName("variance_brutto")] public decimal? Variance { get; set; }
    [JsonPropertyName("foreign_cash_text")] public string? ForeignCash { get; set; }
    [JsonPropertyName("has_foreign_variance")] public bool HasForeignVariance { get; set; }

    /// <summary>House owes the user when expected is negative.</summary>
    public bool HouseOwes => Expected < 0;
    /// <summary>
    /// Lists only the nonzero items, with Commission shown negated. For example, Commission 12.5
    /// and PaidInOut 5 give "Commission: -12.50; Paid in/out: 5.00" (N2 uses the current culture).
    /// Both zero give an empty string.
    /// </summary>
    public string Extra => string.Join("; ", new[]
        {
            Commission != 0 ? $"Commission: {-Commission:N2}" : null,
            PaidInOut != 0 ? $"Paid in/out: {PaidInOut:N2}" : null,
        }.Where(s => s != null));
    /// <summary>
    /// Negates the drops total, so a DropsTotal of -40 reads as 40 received.
    /// </summary>
    public decimal Received => -DropsTotal;
    /// <summary>
    /// Passes FloatTotal through unchanged.
    /// </summary>
    public decimal Paid => FloatTotal;
    /// <summary>
    /// A missing declaration counts as 0, so an undeclared bag shows its full Expected as
    /// outstanding. Math.Round defaults to rounding half to even, so 100.005 with nothing declared
    /// gives 100.00.
    /// </summary>
    public decimal Outstanding => Math.Round(Expected - Declared.GetValueOrDefault(), 2);
    /// <summary>
    /// Groups by UserId when it is set, otherwise by User name, or by "" when both are missing. The
    /// key is a boxed Guid or a string, and these never compare equal, so an id-keyed row and a
    /// name-keyed row for the same person fall into separate groups.
    /// </summary>
    public object GroupKey => UserId != Guid.Empty ? UserId : User ?? "";
}

/// <summary>
/// Holds the totals for one end-of-day period. Started is required, while Ended is null for a
/// period that is still open.
/// </summary>
public class EodSumDto
{
    [JsonPropertyName("eod_id")] public Guid Id { get; set; }
    [JsonPropertyName("eod_nr")] public int Nr { get; set; }
    [JsonPropertyName("eod_started")] public DateTimeOffset Started { get; set; }
    [JsonPropertyName("eod_ended")] public DateTimeOffset? Ended { get; set; }
    [JsonPropertyName("eod_DurationHmm")] public TimeSpan Duration { get; set; }
    [JsonPropertyName("total_receipts_count")] public int Receipts { get; set; }
    [JsonPropertyName("total_discount_brutto")] public decimal Discount { get; set; }
    [JsonPropertyName("total_gratuity_brutto")] public decimal Gratuity { get; set; }
    [JsonPropertyName("total_netto")] public decimal Netto { get; set; }
    [JsonPropertyName("total_taxamount")] public decimal Tax { get; set; }
    [JsonPropertyName("total_brutto")] public decimal Total { get; set; }
}

/// <summary>
/// Holds the totals for one calendar day. Day, DayStart and DayEnd come from the JSON rather than
/// being derived from each other.
/// </summary>
public class DailySumDto
{
    [JsonPropertyName("day")] public DateTimeOffset Day { get; set; }
    [JsonPropertyName("day_start")] public DateTimeOffset DayStart { get; set; }
    [JsonPropertyName("day_end")] public DateTimeOffset DayEnd { get; set; }
    [JsonPropertyName("total_receipts_count")] public int Receipts { get; set; }
    [JsonPropertyName("total_discount_brutto")] public decimal Discount { get; set; }
    [JsonPropertyName("total_gratuity_brutto")] public decimal Gratuity { get; set; }
    [JsonPropertyName("total_netto")] public decimal Netto { get; set; }
    [JsonPropertyName("total_taxamount")] public decimal Tax { get; set; }
    [JsonPropertyName("total_brutto")] public decimal Total { get; set; }
}

/// <summary>
/// Holds one audit-log row. Severity and Function are the two fields AuditSeverityClassifier reads,
/// Severity first. Most ids are nullable, so rows without a receipt, desk or executing user still
/// deserialize.
/// </summary>
public class AuditSumDto
{
    [JsonPropertyName("seclog_created")] public DateTimeOffset Created { get; set; }
    /// <summary>
    /// FnNr is a numeric function code kept next to the readable Function name. Classification uses
    /// only the name.
    /// </summary>
    [JsonPropertyName("seclog_fnnr")] public int FnNr { get; set; }
    [JsonPropertyName("seclog_FunctionName")] public string? Function { get; set; }
    [JsonPropertyName("seclog_UserName")] public string? User { get; set; }
    [JsonPropertyName("seclog_ExeUserName")] public string? ExeUser { get; set; }
    [JsonPropertyName("seclog_ReceiptNumber")] public string? Receipt { get; set; }
    [JsonPropertyName("seclog_ReceiptId")] public Guid? ReceiptId { get; set; }
    [JsonPropertyName("seclog_ReceiptUrlEntityId")] public string? ReceiptUrlEntityId { get; set; }
    [JsonPropertyName("seclog_RItemArticleName")] public string? Article { get; set; }
    [JsonPropertyName("seclog_FunctionInfoABT")] public string? Info { get; set; }
    [JsonPropertyName("seclog_comment")] public string? Comment { get; set; }
    [JsonPropertyName("seclog_severity")] public string? Severity { get; set; }
    [JsonPropertyName("seclog_Id")] public Guid? Id { get; set; }
    [JsonPropertyName("seclog_UserId")] public Guid? UserId { get; set; }
    [JsonPropertyName("seclog_ExeUserId")] public Guid? ExeUserId { get; set; }
    [JsonPropertyName("seclog_DeskId")] public Guid? DeskId { get; set; }
    [JsonPropertyName("seclog_DeskName")] public string? DeskName { get; set; }
    [JsonPropertyName("seclog_TypeDisplay")] public string? TypeDisplay { get; set; }
    [JsonPropertyName("seclog_FunctionInfoA")] public string? InfoA { get; set; }
    [JsonPropertyName("seclog_FunctionInfoB")] public string? InfoB { get; set; }
    [JsonPropertyName("seclog_FunctionInfoT")] public string? InfoT { get; set; }
    [JsonPropertyName("seclog_CrNr")] public int? CrNr { get; set; }
}

/// <summary>
/// Holds one change to a receipt payment. AtChange uses PaymentStatus and whether this is a line
/// add to turn the current signed amounts into their signed effect at the time of the change.
/// </summary>
public class PaymentChangeSumDto
{
    /// <summary>
    /// This is the function number that IsLineAdd compares FnNr against.
    /// </summary>
    public const int FnLineAdd = 874;

    [JsonPropertyName("seclog_type")] public int Type { get; set; }
    [JsonPropertyName("seclog_fnnr")] public int FnNr { get; set; }
    [JsonPropertyName("seclog_created")] public DateTimeOffset Created { get; set; }
    [JsonPropertyName("seclog_ParentId")] public Guid? ParentId { get; set; }
    [JsonPropertyName("seclog_ParentCreated")] public DateTimeOffset ParentCreated { get; set; }
    [JsonPropertyName("seclog_RPaymentPaymentName")] public string? Payment { get; set; }
    [JsonPropertyName("seclog_RPaymentStatusDisplay")] public string? PaymentStatus { get; set; }
    [JsonPropertyName("seclog_RpReceivedBrutto")] public decimal Received { get; set; }
    [JsonPropertyName("seclog_RpTipBrutto")] public decimal Tip { get; set; }
    /// <summary>
    /// ChangedAmount and LinesQty are sums over child log entries, sent by the server. Neither is
    /// computed here.
    /// </summary>
    [JsonPropertyName("seclog_ChildsSumRpReceivedBrutto")] public decimal ChangedAmount { get; set; }
    [JsonPropertyName("seclog_ChildsQty")] public decimal LinesQty { get; set; }
    [JsonPropertyName("seclog_UserId")] public Guid UserId { get; set; }
    [JsonPropertyName("seclog_UserName")] public string? User { get; set; }
    [JsonPropertyName("seclog_ExeUserName")] public string? Manager { get; set; }
    [JsonPropertyName("seclog_ReceiptId")] public Guid? ReceiptId { get; set; }
    [JsonPropertyName("seclog_ReceiptNumber")] public string? Receipt { get; set; }
    [JsonPropertyName("seclog_ReceiptTabTagTableNrInfo")] public string? ReceiptTable { get; set; }
    [JsonPropertyName("seclog_comment")] public string? Comment { get; set; }

    public bool IsLineAdd => FnNr == FnLineAdd;
    public decimal ReceivedAtChange => AtChange(Received);
    public decimal TipAtChange => AtChange(Tip);

    /// <summary>
    /// Flips the sign once for a status other than exactly "Active" (a null status counts as not
    /// active) and once for anything but a line add. For example, Received 20 gives 20 for an
    /// active line add, -20 for an active non-add, and 20 for an inactive non-add.
    /// </summary>
    private decimal AtChange(decimal signedNow)
        => signedNow * (PaymentStatus == "Active" ? 1 : -1)
           * (IsLineAdd ? 1 : -1);
}

/// <summary>
/// Holds one receipt reprint, with the time the receipt was first printed and how many reprints it
/// has had.
/// </summary>
public class RePrintSumDto
{
    [JsonPropertyName("seclog_created")] public DateTimeOffset Created { get; set; }
    [JsonPropertyName("seclog_UserId")] public Guid UserId { get; set; }
    [JsonPropertyName("seclog_UserName")] public string? User { get; set; }
    [JsonPropertyName("seclog_ExeUserName")] public string? Manager { get; set; }
    [JsonPropertyName("seclog_comment")] public string? Comment { get; set; }
    [JsonPropertyName("seclog_ReceiptId")] public Guid? ReceiptId { get; set; }
    [JsonPropertyName("seclog_ReceiptNumber")] public string? Receipt { get; set; }
    [JsonPropertyName("seclog_ReceiptTabTagTableNrInfo")] public string? ReceiptTable { get; set; }
    [JsonPropertyName("seclog_ReceiptPrintedFirst")] public DateTimeOffset? PrintedFirst { get; set; }
    [JsonPropertyName("seclog_ReceiptReprintQty")] public int? ReprintQty { get; set; }
}

/// <summary>
/// Holds one deleted receipt item. Unlike VoidItemSumDto, Voided is required here, so a row without
/// the key gets the default DateTimeOffset.
/// </summary>
public class DeletedItemSumDto
{
    [JsonPropertyName("ritem_articlename")] public string? Item { get; set; }
    [JsonPropertyName("ritem_total_qty")] public int Qty { get; set; }
    [JsonPropertyName("ritem_total_brutto")] public decimal Amount { get; set; }
    [JsonPropertyName("ritem_voided")] public DateTimeOffset Voided { get; set; }
    [JsonPropertyName("ritem_VoidedUserName")] public string? User { get; set; }
    [JsonPropertyName("ritem_VoidedExeUserName")] public string? ExeUser { get; set; }
    [JsonPropertyName("ritem_DeleteCodeNameAndComment")] public string? Reason { get; set; }
    [JsonPropertyName("ritem_DeleteCodeName")] public string? DeleteCode { get; set; }
    [JsonPropertyName("ritem_TypeDisplay")] public string? Type { get; set; }
    [JsonPropertyName("ritem_isprinted")] public string? PrintedSymbol { get; set; }
    [JsonPropertyName("ritem_iskitchenprinted")] public string? KitchenSymbols { get; set; }
    [JsonPropertyName("receipt_Number")] public string? Receipt { get; set; }
    [JsonPropertyName("receipt_id")] public Guid ReceiptId { get; set; }
    /// <summary>
    /// JsonIgnore keeps this out of serialization, so deserialized rows start as false until code
    /// assigns it.
    /// </summary>
    [JsonIgnore] public bool WholeCheck { get; set; }
}
