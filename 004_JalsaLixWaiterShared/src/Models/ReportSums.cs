/*
 * Holds the typed rows that System.Text.Json builds from the report endpoints, with each JSON key
 * bound to a property by its JsonPropertyName attribute. Most types only carry values as sent.
 * GrowthRowDto, HourSumDto and ReportTotalsDto also compute figures on the client.
 * GrowthRowDto.TotalOf adds up the raw figures and then calls Recalculate, which derives the
 * averages and percents from those sums. HourSumDto.FillGaps fills in the missing hours, and
 * ChartLabels expects those gap-filled rows. Both discount row types fall back on ReceiptUrl.Id to
 * find the receipt guid when receipt_id is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>Payment rows off /PaymentSum.</summary>
public class PaymentSumDto
{
    /// <summary>
    /// Each brutto figure and the quantity are stored as sent; no member of this type derives one
    /// figure from another.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }
    [JsonPropertyName("amount_brutto")]
    public decimal AmountBrutto { get; set; }
    [JsonPropertyName("base_brutto")]
    public decimal BaseBrutto { get; set; }
    [JsonPropertyName("tip_brutto")]
    public decimal TipBrutto { get; set; }
    [JsonPropertyName("tipreduct_brutto")]
    public decimal TipReductBrutto { get; set; }
    [JsonPropertyName("cashback_brutto")]
    public decimal CashbackBrutto { get; set; }
    [JsonPropertyName("qty")]
    public int Qty { get; set; }
    [JsonPropertyName("displayweight")]
    public int DisplayWeight { get; set; }
}

/// <summary>Dept / Group rows off /SalesSplitSum; subclassed to cover both endpoints.</summary>
public abstract class SalesSplitSumDto
{
    /// <summary>
    /// Department rows and group rows send their name under different keys. Each subclass binds its
    /// own key and returns it here, so code that holds a SalesSplitSumDto can read the name without
    /// knowing which endpoint the row came from.
    /// </summary>
    public abstract string? Label { get; }

    /// <summary>
    /// These totals are taken as sent. GrossProfitRate comes from total_gross_profit_rate and is
    /// not computed from profit and brutto on the client.
    /// </summary>
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_netto")]
    public decimal TotalNetto { get; set; }
    [JsonPropertyName("total_taxamount")]
    public decimal TotalTaxAmount { get; set; }
    [JsonPropertyName("total_discount_brutto")]
    public decimal TotalDiscountBrutto { get; set; }
    [JsonPropertyName("total_nodiscount_brutto")]
    public decimal TotalNoDiscountBrutto { get; set; }
    [JsonPropertyName("total_cost_brutto")]
    public decimal TotalCostBrutto { get; set; }
    [JsonPropertyName("total_gross_profit_brutto")]
    public decimal GrossProfitBrutto { get; set; }
    [JsonPropertyName("total_gross_profit_rate")]
    public decimal GrossProfitRate { get; set; }
}

public class DepartmentSumDto : SalesSplitSumDto
{
    /// <summary>
    /// GroupSumDto differs only in the JSON key (group_name), so a payload with the wrong name key
    /// leaves Name and Label null.
    /// </summary>
    [JsonPropertyName("department_name")]
    public string? Name { get; set; }
    public override string? Label => Name;
}

public class GroupSumDto : SalesSplitSumDto
{
    [JsonPropertyName("group_name")]
    public string? Name { get; set; }
    public override string? Label => Name;
}

/// <summary>Tax rate rows off /TaxSum.</summary>
public class TaxSumDto
{
    [JsonPropertyName("rate")]
    public decimal Rate { get; set; }
    [JsonPropertyName("total_netto")]
    public decimal TotalNetto { get; set; }
    [JsonPropertyName("total_taxamount")]
    public decimal TotalTaxAmount { get; set; }
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
}

/// <summary>One-record header off /TotalsSum. Flat — not enveloped like the other data endpoints.</summary>
public class ReportTotalsDto
{
    /// <summary>
    /// These keys are PascalCase and must match the record's keys exactly, unlike the snake_case
    /// keys in the other types.
    /// </summary>
    [JsonPropertyName("RevenuesTotalBrutto")]
    public decimal RevenuesTotalBrutto { get; set; }
    [JsonPropertyName("RevenuesTotalNetto")]
    public decimal RevenuesTotalNetto { get; set; }
    [JsonPropertyName("RevenuesTotalTaxAmount")]
    public decimal RevenuesTotalTaxAmount { get; set; }
    [JsonPropertyName("PurchaseTotalBrutto")]
    public decimal PurchaseTotalBrutto { get; set; }
    [JsonPropertyName("RefundTotalBrutto")]
    public decimal RefundTotalBrutto { get; set; }
    [JsonPropertyName("ReceiptsQtyTotal")]
    public int ReceiptsQtyTotal { get; set; }
    [JsonPropertyName("GuestQtyTotal")]
    public int GuestQtyTotal { get; set; }
    [JsonPropertyName("AutoGratuityTotalBrutto")]
    public decimal AutoGratuityTotalBrutto { get; set; }
    [JsonPropertyName("ManualGratuityTotalBrutto")]
    public decimal ManualGratuityTotalBrutto { get; set; }
    [JsonPropertyName("AddlGratuityTotalBrutto")]
    public decimal AddlGratuityTotalBrutto { get; set; }
    [JsonPropertyName("RevenuesTotalRoundBrutto")]
    public decimal RevenuesTotalRoundBrutto { get; set; }
    [JsonPropertyName("ChangeTotal")]
    public decimal ChangeTotal { get; set; }
    [JsonPropertyName("CashbackTotal")]
    public decimal CashbackTotal { get; set; }
    [JsonPropertyName("BalancePaymentTotalBrutto")]
    public decimal BalancePaymentTotalBrutto { get; set; }

    /// <summary>
    /// Computed on every read and has no setter, so deserialization does not fill it. For example,
    /// auto 5 + manual 3 + additional 2 gives 10.
    /// </summary>
    public decimal GratuityAllTotal => AutoGratuityTotalBrutto + ManualGratuityTotalBrutto + AddlGratuityTotalBrutto;
    /// <summary>
    /// Only the additional gratuity and the rounding amount are added to revenue brutto; auto and
    /// manual gratuity are left out. For example, 100 + 2 + (-0.03) gives 101.97.
    /// </summary>
    public decimal RevenuesAllTotal => RevenuesTotalBrutto + AddlGratuityTotalBrutto + RevenuesTotalRoundBrutto;
}

/// <summary>Two-range comparison header: the figure compared, both range texts and the site scope.</summary>
public class GrowthHeaderDto
{
    [JsonPropertyName("figure_name")]
    public string? FigureName { get; set; }
    [JsonPropertyName("figure_descr")]
    public string? FigureDescr { get; set; }
    [JsonPropertyName("range_1_text")]
    public string? Range1Text { get; set; }
    [JsonPropertyName("range_2_text")]
    public string? Range2Text { get; set; }
    [JsonPropertyName("sites_text")]
    public string? SitesText { get; set; }
    [JsonPropertyName("stores_count")]
    public int StoresCount { get; set; }
}

/// <summary>One row off /GrowthItemSum — per site by default.</summary>
public class GrowthRowDto
{
    /// <summary>
    /// Defaults to an empty string, so a row whose JSON lacks site_name still has a non-null name.
    /// </summary>
    [JsonPropertyName("site_name")]
    public string SiteName { get; set; } = "";
    [JsonPropertyName("figure_1")]
    public decimal Figure1 { get; set; }
    [JsonPropertyName("figure_2")]
    public decimal Figure2 { get; set; }
    /// <summary>
    /// The percent fields are nullable because Pct returns null when the first range's value is
    /// zero. Recalculate overwrites any value the server sent.
    /// </summary>
    [JsonPropertyName("figure_pct")]
    public decimal? FigurePct { get; set; }
    [JsonPropertyName("checks_1")]
    public int Checks1 { get; set; }
    [JsonPropertyName("checks_2")]
    public int Checks2 { get; set; }
    [JsonPropertyName("checks_pct")]
    public decimal? ChecksPct { get; set; }
    [JsonPropertyName("avg_check_1")]
    public decimal AvgCheck1 { get; set; }
    [JsonPropertyName("avg_check_2")]
    public decimal AvgCheck2 { get; set; }
    [JsonPropertyName("avg_check_pct")]
    public decimal? AvgCheckPct { get; set; }
    [JsonPropertyName("heads_1")]
    public int Heads1 { get; set; }
    [JsonPropertyName("heads_2")]
    public int Heads2 { get; set; }
    [JsonPropertyName("heads_pct")]
    public decimal? HeadsPct { get; set; }
    [JsonPropertyName("avg_head_1")]
    public decimal AvgHead1 { get; set; }
    [JsonPropertyName("avg_head_2")]
    public decimal AvgHead2 { get; set; }
    [JsonPropertyName("avg_head_pct")]
    public decimal? AvgHeadPct { get; set; }

    // Averages and percents derived client-side.
    public void Recalculate()
    {
        // The four averages must be set before the percents, because AvgCheckPct and AvgHeadPct
        // read AvgCheck1/2 and AvgHead1/2. If the order were swapped, they would be computed from
        // stale or zero averages. For example, Figure1 1000 over Checks1 40 gives AvgCheck1 25.00.
        AvgCheck1 = Avg(Figure1, Checks1);
        AvgCheck2 = Avg(Figure2, Checks2);
        AvgHead1 = Avg(Figure1, Heads1);
        AvgHead2 = Avg(Figure2, Heads2);
        // For example, Figure1 1000 and Figure2 1100 give FigurePct 10.0; a Figure1 of 0 gives
        // null.
        FigurePct = Pct(Figure1, Figure2);
        ChecksPct = Pct(Checks1, Checks2);
        AvgCheckPct = Pct(AvgCheck1, AvgCheck2);
        HeadsPct = Pct(Heads1, Heads2);
        AvgHeadPct = Pct(AvgHead1, AvgHead2);
    }

    /// <summary>Column totals across rows — percents recomputed off the sums, not summed.</summary>
    public static GrowthRowDto TotalOf(IEnumerable<GrowthRowDto> rows)
    {
        // Only the six raw figures are summed. Each row's own averages and percents are ignored
        // and then rebuilt from the sums. For example, rows of 100 over 4 checks and 300 over 6
        // checks give 400/10 = 40.00, not the mean of 25 and 50 (37.5). An empty sequence gives a
        // Total row of zeros with all percents null.
        var total = new GrowthRowDto { SiteName = "Total" };
        foreach (var r in rows)
        {
            total.Figure1 += r.Figure1;
            total.Figure2 += r.Figure2;
            total.Checks1 += r.Checks1;
            total.Checks2 += r.Checks2;
            total.Heads1 += r.Heads1;
            total.Heads2 += r.Heads2;
        }
        total.Recalculate();
        return total;
    }

    /// <summary>
    /// A zero count returns 0 instead of dividing by zero. Otherwise the result is rounded to two
    /// places with decimal.Round's default to-even midpoint rule. For example, 10/3 gives 3.33, and
    /// 0.125 rounds to 0.12.
    /// </summary>
    public static decimal Avg(decimal figure, int count) => count == 0 ? 0 : decimal.Round(figure / count, 2);
    /// <summary>
    /// A zero v1 gives null even when v2 is non-zero, so no change is shown against a zero
    /// baseline. Otherwise the result is the change relative to v1, to one decimal: v1 80 and v2 60
    /// give -25.0. Integer counts convert to decimal implicitly.
    /// </summary>
    public static decimal? Pct(decimal v1, decimal v2) => v1 == 0 ? null : decimal.Round((v2 - v1) / v1 * 100, 1);
}

/// <summary>One-record header off /ProductMixSum — site scope plus the range the SP clamped to.</summary>
public class ProductMixHeaderDto
{
    [JsonPropertyName("sites_text")]
    public string? SitesText { get; set; }
    [JsonPropertyName("range_text")]
    public string? RangeText { get; set; }
    [JsonPropertyName("stores_count")]
    public int StoresCount { get; set; }
    [JsonPropertyName("skipped_text")]
    public string? SkippedText { get; set; }
}

/// <summary>One row off /ProductMixSum — flat aggregate, no per-site split.</summary>
public class ProductMixRowDto
{
    [JsonPropertyName("group_name")]
    public string? Group { get; set; }
    [JsonPropertyName("article_plu")]
    public int? Plu { get; set; }
    [JsonPropertyName("article_name")]
    public string? Item { get; set; }
    /// <summary>
    /// Qty is decimal here, so fractional quantities deserialize. An int-typed quantity field would
    /// make System.Text.Json reject a fractional JSON number.
    /// </summary>
    [JsonPropertyName("qty")]
    public decimal Qty { get; set; }
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }
}

/// <summary>One row off /ProductMixSumH. hour_seq is back-offset hours elapsed (0–23), not a clock time.</summary>
public class ProductMixHourRowDto
{
    [JsonPropertyName("group_name")]
    public string? Group { get; set; }
    [JsonPropertyName("article_plu")]
    public int? Plu { get; set; }
    [JsonPropertyName("article_name")]
    public string? Item { get; set; }
    [JsonPropertyName("hour")]
    public int Hour { get; set; }
    /// <summary>
    /// Hour is the clock-hour label and Seq is the elapsed-hour position used for ordering, the
    /// same pair that HourSumDto.FillGaps works with.
    /// </summary>
    [JsonPropertyName("hour_seq")]
    public int Seq { get; set; }
    [JsonPropertyName("qty")]
    public decimal Qty { get; set; }
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }
}

/// <summary>One row off /PriceLevelSum — receipt count rides along.</summary>
public class PriceLevelSumDto
{
    [JsonPropertyName("pl_name")]
    public string? Name { get; set; }
    [JsonPropertyName("pl_displayweight")]
    public int DisplayWeight { get; set; }
    [JsonPropertyName("total_receipts_count")]
    public int Receipts { get; set; }
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_taxamount")]
    public decimal TotalTaxAmount { get; set; }
    [JsonPropertyName("total_netto")]
    public decimal TotalNetto { get; set; }
}

/// <summary>One row off /LabelSum — a label is a named rollup within a group, not an item.</summary>
public class LabelSumDto
{
    [JsonPropertyName("article_name")]
    public string? Name { get; set; }
    /// <summary>
    /// GroupId is not nullable, so it becomes Guid.Empty when group_id is absent from the row.
    /// </summary>
    [JsonPropertyName("group_id")]
    public Guid GroupId { get; set; }
    [JsonPropertyName("group_name")]
    public string? GroupName { get; set; }
    [JsonPropertyName("total_count")]
    public int Count { get; set; }
    [JsonPropertyName("label_qty")]
    public decimal Qty { get; set; }
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_discount_brutto")]
    public decimal TotalDiscountBrutto { get; set; }
    [JsonPropertyName("total_nodiscount_brutto")]
    public decimal TotalNoDiscountBrutto { get; set; }
}

/// <summary>One row off /CustomerSum — no per-site split, all sites just fold in as sent.</summary>
public class CustomerSumDto
{
    [JsonPropertyName("customer_name")]
    public string? Name { get; set; }
    [JsonPropertyName("customer_nr")]
    public int? Nr { get; set; }
    [JsonPropertyName("total_receipts_count")]
    public int Receipts { get; set; }
    [JsonPropertyName("total_tip_brutto")]
    public decimal TipBrutto { get; set; }
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_discount_brutto")]
    public decimal TotalDiscountBrutto { get; set; }
    [JsonPropertyName("total_nodiscount_brutto")]
    public decimal TotalNoDiscountBrutto { get; set; }
}

/// <summary>One row off /HourSum — back-offset hours elapsed, not a clock time; gaps must be filled client-side.</summary>
public class HourSumDto
{
    /// <summary>
    /// Hour is only the label shown for a row. FillGaps places and keys rows by Seq.
    /// </summary>
    [JsonPropertyName("hour")]
    public int Hour { get; set; }
    [JsonPropertyName("hour_seq")]
    public int Seq { get; set; }
    [JsonPropertyName("total_brutto")]
    public decimal TotalBrutto { get; set; }
    [JsonPropertyName("total_receipts_count")]
    public int Receipts { get; set; }
    [JsonPropertyName("total_guests_count")]
    public int Guests { get; set; }

    /// <summary>
    /// Fills every elapsed hour between the first and last seq with a zero row — each seq
    /// step is one hour, so the run wraps the day start and day length is max-min+1
    /// (else every hour behind the start slides right in the column charts).
    /// </summary>
    public static List<HourSumDto> FillGaps(IReadOnlyList<HourSumDto> rows)
    {
        // Returning early for empty input keeps Min and Max below from running on an empty key
        // set, where they would throw.
        if (rows.Count == 0)
            return new List<HourSumDto>();

        // Rows are keyed by Seq. If two rows share a Seq, the later one in the input wins, and the
        // earlier one is dropped from the output.
        var bySeq = new Dictionary<int, HourSumDto>();
        foreach (var r in rows)
            bySeq[r.Seq] = r;
        // The span comes from the keys rather than the input order, so unsorted rows still produce
        // an ascending run.
        var first = bySeq.Keys.Min();
        var last = bySeq.Keys.Max();
        // Fill rows carry the hour label for their seq offset off the first real row.
        var start = (bySeq[first].Hour - first + 24) % 24;

        // start is the label that Seq 0 would carry. Adding 24 before the modulo keeps C#'s
        // sign-preserving % from giving a negative hour. For example, if the first real row has
        // Seq 2 and Hour 23, then start = 21; the filled Seq 3 gets hour 0 and Seq 4 gets hour 1.
        // The range covers every Seq from first to last inclusive, so Seqs 2 and 5 yield 2, 3, 4,
        // 5. Real rows are returned as the same instances, and filled rows have zero brutto,
        // receipts and guests.
        return Enumerable.Range(first, last - first + 1)
            .Select(s => bySeq.TryGetValue(s, out var row) ? row
                : new HourSumDto { Seq = s, Hour = (start + s) % 24 })
            .ToList();
    }

    /// <summary>
    /// Labels for a column chart, two-digit, gap-filled rows passed in. Every hour
    /// stays in the list so the column mapping is stable, but once there are more than
    /// 12 hours only every second label carries text.
    /// </summary>
    public static string[] ChartLabels(IReadOnlyList<HourSumDto> filled)
    {
        // With more than 12 entries, only even indices get text. For example, 13 rows label
        // indices 0, 2, …, 12 (seven labels), while 12 rows label all of them. Labels follow list
        // position, not hour value, so which hours get text depends on the first entry. The "00"
        // format pads hour 7 to "07".
        var step = filled.Count > 12 ? 2 : 1;
        return filled.Select((h, i) => i % step == 0 ? h.Hour.ToString("00") : string.Empty).ToArray();
    }
}

/// <summary>One row off /DiscountItemSum — item-level discounts.</summary>
public class DiscountItemSumDto
{
    [JsonPropertyName("ritem_articlename")]
    public string? Item { get; set; }
    [JsonPropertyName("ritem_DiscountName")]
    public string? Discount { get; set; }
    [JsonPropertyName("ritem_DiscountDisplayweight")]
    public int? DiscountWeight { get; set; }
    [JsonPropertyName("ritem_discount_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("ritem_discount_Info")]
    public string? Info { get; set; }
    [JsonPropertyName("ritem_DiscountUserName")]
    public string? User { get; set; }
    [JsonPropertyName("ritem_discountcomment")]
    public string? Comment { get; set; }
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_UrlEntityId")]
    public string? UrlEntityId { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
    [JsonPropertyName("ritem_DiscountId")]
    public Guid? DiscountId { get; set; }

    /// <summary>Receipt id for the detail link, else the one parsed off UrlEntityId.</summary>
    public Guid OrderId => ReceiptId != Guid.Empty ? ReceiptId : ReceiptUrl.Id(UrlEntityId) ?? Guid.Empty;
    /// <summary>
    /// ReceiptId is Guid.Empty when receipt_id is absent, and that is what makes OrderId fall back
    /// to parsing UrlEntityId. If the parse also fails, OrderId is Guid.Empty.
    /// </summary>
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_DeskAndSeatName")]
    public string? Table { get; set; }
    [JsonPropertyName("receipt_total_brutto")]
    public decimal CheckTotal { get; set; }

    // The discount's user and the user who allowed it.
    [JsonPropertyName("ritem_DiscountUserId")]
    public Guid? UserId { get; set; }
    [JsonPropertyName("ritem_DiscountExeUserName")]
    public string? AllowedBy { get; set; }
    [JsonPropertyName("ritem_DiscountNameAndComments")]
    public string? NameAndComments { get; set; }
}

/// <summary>One row off /DiscountCheckSum — receipt-level discounts.</summary>
public class DiscountCheckSumDto
{
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_DiscountName")]
    public string? Discount { get; set; }
    [JsonPropertyName("receipt_DiscountDisplayweight")]
    public int? DiscountWeight { get; set; }
    [JsonPropertyName("receipt_discount_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("receipt_discount_Info")]
    public string? Info { get; set; }
    [JsonPropertyName("receipt_DiscountUserName")]
    public string? User { get; set; }
    [JsonPropertyName("receipt_discountcomment")]
    public string? Comment { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
    [JsonPropertyName("receipt_UrlEntityId")]
    public string? UrlEntityId { get; set; }
    [JsonPropertyName("receipt_DiscountId")]
    public Guid? DiscountId { get; set; }

    /// <summary>
    /// Same rule as the item-level discount row: a non-empty receipt_id wins; otherwise the guid is
    /// parsed from receipt_UrlEntityId; otherwise the result is Guid.Empty.
    /// </summary>
    public Guid OrderId => ReceiptId != Guid.Empty ? ReceiptId : ReceiptUrl.Id(UrlEntityId) ?? Guid.Empty;
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_DeskAndSeatName")]
    public string? Table { get; set; }
    [JsonPropertyName("receipt_total_brutto")]
    public decimal CheckTotal { get; set; }

    // The discount's user and the user who allowed it.
    [JsonPropertyName("receipt_DiscountUserId")]
    public Guid? UserId { get; set; }
    [JsonPropertyName("receipt_DiscountExeUserName")]
    public string? AllowedBy { get; set; }
    [JsonPropertyName("receipt_DiscountNameAndComments")]
    public string? NameAndComments { get; set; }
}

/// <summary>One row off /RefundSum — the Refunds tab of the Sales report.</summary>
public class RefundSumDto
{
    [JsonPropertyName("ritem_articlename")]
    public string? Item { get; set; }
    [JsonPropertyName("ritem_total_qty")]
    public int Qty { get; set; }
    [JsonPropertyName("ritem_total_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
}

public static class ReceiptUrl
{
    /// <summary>
    /// Receipt id off a receipt's UrlEntityId — receipt_UrlEntityId on the money tables,
    /// scheme cut off, slashes trimmed, hyphen-less guid form.
    /// </summary>
    public static Guid? Id(string? url)
        => url is not null && Guid.TryParseExact(url.Replace("http://receipts.", "").TrimEnd('/'), "N", out var id)
            ? id
            : null;
}

/// <summary>One row off /CashdueSum — name/value pairs.</summary>
public class CashdueSumDto
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }
    [JsonPropertyName("amount_brutto")]
    public decimal AmountBrutto { get; set; }
}

/// <summary>One row off /TenderPaymentSums — tenders only.</summary>
public class TenderPaymentDto
{
    [JsonPropertyName("rpayment_PaymentName")]
    public string? Payment { get; set; }
    [JsonPropertyName("rpayment_total_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
}

/// <summary>One row off /CustomerPaymentSums — settlements on account, by customer.</summary>
public class CustomerPaymentDto
{
    [JsonPropertyName("rpayment_CustomerName")]
    public string? Customer { get; set; }
    [JsonPropertyName("rpayment_PaymentName")]
    public string? Payment { get; set; }
    [JsonPropertyName("rpayment_total_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
}

/// <summary>One row off /HmsPaymentSums — settlements charged to hotel rooms.</summary>
public class HmsPaymentSumDto
{
    [JsonPropertyName("rpayment_PaymentName")]
    public string? Payment { get; set; }
    [JsonPropertyName("rpayment_HmsRoomDisplay")]
    public string? Room { get; set; }
    [JsonPropertyName("rpayment_total_brutto")]
    public decimal Amount { get; set; }
    [JsonPropertyName("receipt_id")]
    public Guid ReceiptId { get; set; }
    [JsonPropertyName("receipt_Number")]
    public string? Receipt { get; set; }
    [JsonPropertyName("receipt_UserName")]
    public string? User { get; set; }
    [JsonPropertyName("receipt_finalized")]
    public DateTimeOffset? Finalized { get; set; }
}

/// <summary>One-record header off /DrawerCashupTotalsSum — the drawer cashup's comment footer.</summary>
public class DrawerCashupTotalsDto
{
    [JsonPropertyName("PurchaseTotalBrutto")]
    public decimal PurchaseTotalBrutto { get; set; }
    [JsonPropertyName("RefundTotalBrutto")]
    public decimal RefundTotalBrutto { get; set; }
    [JsonPropertyName("CashupComment")]
    public string? Comment { get; set; }
}

/// <summary>One row off /OnAccountSums — settlements recorded with no reference (on account).</summary>
public class OnAccountSumDto
{
    [JsonPropertyName("customer_name")]
    public string? Name { get; set; }
    [JsonPropertyName("customer_nr")]
    public int? Nr { get; set; }
    /// <summary>
    /// Tip, Base, Total and Balance are taken as sent; this type derives none of them from the
    /// others.
    /// </summary>
    [JsonPropertyName("total_rp_tip_brutto")]
    public decimal Tip { get; set; }
    [JsonPropertyName("total_rp_base_brutto")]
    public decimal Base { get; set; }
    [JsonPropertyName("total_rp_total_brutto")]
    public decimal Total { get; set; }
    [JsonPropertyName("total_rp_balance_payment_brutto")]
    public decimal Balance { get; set; }
}
