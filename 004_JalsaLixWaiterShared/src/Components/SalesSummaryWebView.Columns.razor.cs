/*
 * Defines, once per type, the column layouts for every table in the sales summary view: each
 * static array lists a row type's columns in display order, with a header label, a value accessor,
 * an optional .NET format string, and whether the footer should sum the column. Most footers are
 * plain sums requested with total: true. Ratio and label footers are supplied through WithTotal or
 * a Total delegate. The Cashup columns also attach CSS class delegates. The By... delegates hold
 * the keys by which some row types are grouped.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using System.Linq.Expressions;

namespace JalsaLix.Waiter.Shared.Components;

public partial class SalesSummaryWebView : ComponentBase
{
    /// <summary>
    /// Two columns with empty headers, label then value, for simple key/value blocks; neither
    /// column is totalled.
    /// </summary>
    static readonly SectionColumn<KvLine>[] _kvCols =
    [
        SectionColumn<KvLine>.Text("", l => l.Label),
        SectionColumn<KvLine>.Num("", l => l.Value)
    ];
    /// <summary>
    /// Predicate that reads each line's Strong flag, kept as a static delegate alongside the
    /// key/value columns.
    /// </summary>
    static readonly Func<KvLine, bool> _kvStrong = l => l.Strong;

    /// <summary>
    /// Opened is nullable, so ?.DateTime passes null for an order with no open time instead of
    /// throwing; "g" is the short date plus short time pattern.
    /// </summary>
    static readonly SectionColumn<PendingSumDto>[] _pendingCols =
    [
        SectionColumn<PendingSumDto>.Text("Employee", x => x.User),
        SectionColumn<PendingSumDto>.Date("Date Opened", x => x.Opened?.DateTime, "g"),
        SectionColumn<PendingSumDto>.Text("Order", x => x.Receipt),
        SectionColumn<PendingSumDto>.Text("Status", x => x.Status),
        SectionColumn<PendingSumDto>.Text("Table", x => x.Table),
        SectionColumn<PendingSumDto>.Num("Total", x => x.Total, total: true)
    ];

    /// <summary>
    /// Only the money columns are totalled; Qty and the payment name have no footer value.
    /// </summary>
    static readonly SectionColumn<PaymentSumDto>[] _paymentCols =
    [
        SectionColumn<PaymentSumDto>.Int("Qty", x => x.Qty),
        SectionColumn<PaymentSumDto>.Text("Payment", x => x.Name),
        SectionColumn<PaymentSumDto>.Num("Total", x => x.AmountBrutto, total: true),
        SectionColumn<PaymentSumDto>.Num("Gratuity", x => x.TipBrutto, total: true),
        SectionColumn<PaymentSumDto>.Num("Gratuity Reduction", x => x.TipReductBrutto, total: true),
        SectionColumn<PaymentSumDto>.Num("Cashback", x => x.CashbackBrutto, total: true)
    ];

    /// <summary>
    /// WithTotal puts the fixed caption "CASH DUE" in the Name footer, so it labels the summed
    /// Amount next to it.
    /// </summary>
    static readonly SectionColumn<CashdueSumDto>[] _cashDueCols =
    [
        SectionColumn<CashdueSumDto>.Text("Name", x => x.Name)
            .WithTotal(_ => "CASH DUE"),
        SectionColumn<CashdueSumDto>.Num("Amount", x => x.AmountBrutto, total: true)
    ];

    /// <summary>
    /// Departments and groups share one layout built by SplitCols, differing only in the header
    /// passed in.
    /// </summary>
    static readonly SectionColumn<SalesSplitSumDto>[] _deptCols = SplitCols("Department");
    static readonly SectionColumn<SalesSplitSumDto>[] _groupCols = SplitCols("Group");

    /// <summary>
    /// Orders, net, VAT and gross are all summed, so the footer shows per-level totals added across
    /// price levels.
    /// </summary>
    static readonly SectionColumn<PriceLevelSumDto>[] _priceLevelCols =
    [
        SectionColumn<PriceLevelSumDto>.Text("Price Level", x => x.Name),
        SectionColumn<PriceLevelSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<PriceLevelSumDto>.Num("Sales", x => x.TotalNetto, total: true),
        SectionColumn<PriceLevelSumDto>.Num("VAT", x => x.TotalTaxAmount, total: true),
        SectionColumn<PriceLevelSumDto>.Num("Total", x => x.TotalBrutto, total: true)
    ];

    /// <summary>
    /// "0.###%" multiplies by 100 and keeps up to three decimals, e.g. Rate 0.075 shows as "7.5%".
    /// The rate column has no footer, since adding rates means nothing.
    /// </summary>
    static readonly SectionColumn<TaxSumDto>[] _taxCols =
    [
        SectionColumn<TaxSumDto>.Num("Rate", x => x.Rate, "0.###%"),
        SectionColumn<TaxSumDto>.Num("Tax Amount", x => x.TotalTaxAmount, total: true),
        SectionColumn<TaxSumDto>.Num("Excl. Tax", x => x.TotalNetto, total: true),
        SectionColumn<TaxSumDto>.Num("Incl. Tax", x => x.TotalBrutto, total: true)
    ];

    /// <summary>
    /// {x.Hour:00} pads to two digits, so hour 7 shows as "07:00" and 14 as "14:00".
    /// </summary>
    static readonly SectionColumn<HourSumDto>[] _hourCols =
    [
        SectionColumn<HourSumDto>.Text("Hour", x => $"{x.Hour:00}:00"),
        SectionColumn<HourSumDto>.Num("Sales", x => x.TotalBrutto, total: true),
        SectionColumn<HourSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<HourSumDto>.Int("Guests", x => x.Guests, total: true)
    ];

    /// <summary>
    /// The customer cell combines name and number through WithNr; every numeric column is summed in
    /// the footer.
    /// </summary>
    static readonly SectionColumn<CustomerSumDto>[] _customerCols =
    [
        SectionColumn<CustomerSumDto>.Text("Customer", x => WithNr(x.Name, x.Nr)),
        SectionColumn<CustomerSumDto>.Num("Tips", x => x.TipBrutto, total: true),
        SectionColumn<CustomerSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<CustomerSumDto>.Num("Gross Sales", x => x.TotalNoDiscountBrutto, total: true),
        SectionColumn<CustomerSumDto>.Num("Discounts", x => x.TotalDiscountBrutto, total: true),
        SectionColumn<CustomerSumDto>.Num("Net Sales", x => x.TotalBrutto, total: true)
    ];

    /// <summary>
    /// No column here is totalled. The "0.##" format shows fractional quantities without padding,
    /// e.g. 1.5 as "1.5" and 2 as "2".
    /// </summary>
    static readonly SectionColumn<LabelSumDto>[] _labelCols =
    [
        SectionColumn<LabelSumDto>.Text("Group", x => x.GroupName),
        SectionColumn<LabelSumDto>.Text("Label", x => x.Name),
        SectionColumn<LabelSumDto>.Num("Qty", x => x.Qty, "0.##"),
        SectionColumn<LabelSumDto>.Int("Orders", x => x.Count),
        SectionColumn<LabelSumDto>.Num("Gross Sales", x => x.TotalNoDiscountBrutto),
        SectionColumn<LabelSumDto>.Num("Discounts", x => x.TotalDiscountBrutto),
        SectionColumn<LabelSumDto>.Num("Net Sales", x => x.TotalBrutto)
    ];

    /// <summary>
    /// Layout mirrors the customer table, with name and number joined through WithNr, and sums
    /// tips, base, received and balance amounts.
    /// </summary>
    static readonly SectionColumn<OnAccountSumDto>[] _onAcctCols =
    [
        SectionColumn<OnAccountSumDto>.Text("On Account", x => WithNr(x.Name, x.Nr)),
        SectionColumn<OnAccountSumDto>.Num("Tips", x => x.Tip, total: true),
        SectionColumn<OnAccountSumDto>.Num("Base Amount", x => x.Base, total: true),
        SectionColumn<OnAccountSumDto>.Num("Received", x => x.Total, total: true),
        SectionColumn<OnAccountSumDto>.Num("Balance Payment", x => x.Balance, total: true)
    ];

    /// <summary>
    /// "G" shows the finalized time with seconds; only Received is summed.
    /// </summary>
    static readonly SectionColumn<CustomerPaymentDto>[] _custPayCols =
    [
        SectionColumn<CustomerPaymentDto>.Text("Order", x => x.Receipt),
        SectionColumn<CustomerPaymentDto>.Date("Date", x => x.Finalized?.DateTime, "G"),
        SectionColumn<CustomerPaymentDto>.Text("Employee", x => x.User),
        SectionColumn<CustomerPaymentDto>.Text("Customer", x => x.Customer),
        SectionColumn<CustomerPaymentDto>.Text("Payment", x => x.Payment),
        SectionColumn<CustomerPaymentDto>.Num("Received", x => x.Amount, total: true)
    ];

    /// <summary>
    /// Same as the customer payment layout minus the Customer column.
    /// </summary>
    static readonly SectionColumn<TenderPaymentDto>[] _tenderCols =
    [
        SectionColumn<TenderPaymentDto>.Text("Order", x => x.Receipt),
        SectionColumn<TenderPaymentDto>.Date("Date", x => x.Finalized?.DateTime, "G"),
        SectionColumn<TenderPaymentDto>.Text("Employee", x => x.User),
        SectionColumn<TenderPaymentDto>.Text("Payment", x => x.Payment),
        SectionColumn<TenderPaymentDto>.Num("Received", x => x.Amount, total: true)
    ];

    /// <summary>
    /// Grouping key for room charges; a null Room becomes the empty string, so all rows without a
    /// room fall under one key.
    /// </summary>
    static readonly Func<HmsPaymentSumDto, object> ByRoom = x => x.Room ?? "";
    /// <summary>
    /// Only Received is summed. The room itself is not a column, since rows are grouped by ByRoom.
    /// </summary>
    static readonly SectionColumn<HmsPaymentSumDto>[] _roomCols =
    [
        SectionColumn<HmsPaymentSumDto>.Date("Date", x => x.Finalized?.DateTime, "G"),
        SectionColumn<HmsPaymentSumDto>.Text("Order", x => x.Receipt),
        SectionColumn<HmsPaymentSumDto>.Text("Employee", x => x.User),
        SectionColumn<HmsPaymentSumDto>.Num("Received", x => x.Amount, total: true)
    ];

    /// <summary>
    /// The three ratio footers are recomputed from column sums rather than by adding per-row
    /// ratios. With users at 10 guests over 4 orders and 20 guests over 8, adding ratios gives 5,
    /// while 30 / 12 gives 2.5. The guest sum is cast to decimal so the division is not
    /// whole-number division, which would turn 30 / 12 into 2. Each divisor goes through
    /// Return1When0.
    /// </summary>
    static readonly SectionColumn<UserSumDto>[] _userCols =
    [
        SectionColumn<UserSumDto>.Text("Employee", x => x.Name),
        SectionColumn<UserSumDto>.Num("Tips", x => x.TipBrutto, total: true),
        SectionColumn<UserSumDto>.Int("Guests", x => x.Guests, total: true),
        SectionColumn<UserSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<UserSumDto>.Num("Guests / Orders", x => x.GuestsPerReceipt, "0.#")
            .WithTotal(rows => ((decimal)rows.Sum(u => u.Guests) / Return1When0(rows.Sum(u => u.Receipts))).ToString("0.#")),
        SectionColumn<UserSumDto>.Num("Net Sales / Orders", x => x.BruttoPerReceipt)
            .WithTotal(rows => (rows.Sum(u => u.TotalBrutto) / Return1When0(rows.Sum(u => u.Receipts))).ToString("N2")),
        SectionColumn<UserSumDto>.Num("Net Sales / Guests", x => x.BruttoPerGuest)
            .WithTotal(rows => (rows.Sum(u => u.TotalBrutto) / Return1When0(rows.Sum(u => u.Guests))).ToString("N2")),
        SectionColumn<UserSumDto>.Num("Gross Sales", x => x.TotalNoDiscountBrutto, total: true),
        SectionColumn<UserSumDto>.Num("Discounts", x => x.TotalDiscountBrutto, total: true),
        SectionColumn<UserSumDto>.Num("Net Sales", x => x.TotalBrutto, total: true)
    ];

    /// <summary>
    /// Start and End may be null for an open shift and then pass null to the date column. Duration
    /// and breakage fee rate are shown as given, and only orders, net sales and breakage fee are
    /// summed.
    /// </summary>
    static readonly SectionColumn<ClockinSumDto>[] _clockinCols =
    [
        SectionColumn<ClockinSumDto>.Text("Employee", x => x.User),
        SectionColumn<ClockinSumDto>.Text("User Job", x => x.Job),
        SectionColumn<ClockinSumDto>.Date("Start", x => x.Started?.DateTime, "g"),
        SectionColumn<ClockinSumDto>.Date("End", x => x.Ended?.DateTime, "g"),
        SectionColumn<ClockinSumDto>.Text("Duration", x => x.Duration),
        SectionColumn<ClockinSumDto>.Int("Orders", x => x.Receipts, total: true),
        SectionColumn<ClockinSumDto>.Num("Net Sales", x => x.TotalBrutto, total: true),
        SectionColumn<ClockinSumDto>.Text("B.Fee Rate", x => x.BreakageFeeRate),
        SectionColumn<ClockinSumDto>.Num("Breakage Fee", x => x.BreakageFee, total: true)
    ];

    // ---- Discount breakdown ----

    record DiscountTotal(string Discount, decimal Total);
    /// <summary>
    /// Row type DiscountTotal pairs a discount name with its amount; the footer adds up all
    /// amounts.
    /// </summary>
    static readonly SectionColumn<DiscountTotal>[] _discTotalCols =
    [
        SectionColumn<DiscountTotal>.Text("Discount", x => x.Discount),
        SectionColumn<DiscountTotal>.Num("Total", x => x.Total, total: true)
    ];

    // Day / Time / Receipt / Item / Discount / Comment / User; Total sums the
    // discount amount.
    static readonly SectionColumn<DiscountItemSumDto>[] _itemDiscCols =
    [
        SectionColumn<DiscountItemSumDto>.Date("Day", x => x.Finalized?.DateTime, "d"),
        SectionColumn<DiscountItemSumDto>.Date("Time", x => x.Finalized?.DateTime, "t"),
        SectionColumn<DiscountItemSumDto>.Text("Receipt", x => x.Receipt),
        SectionColumn<DiscountItemSumDto>.Text("Item", x => x.Item),
        SectionColumn<DiscountItemSumDto>.Text("Discount", x => x.Info)
            .WithTotal(rows => rows.Sum(d => d.Amount).ToString("N2")),
        SectionColumn<DiscountItemSumDto>.Text("Comment", x => x.Comment),
        SectionColumn<DiscountItemSumDto>.Text("User", x => x.User)
    ];

    // Day / Time / Receipt / Discount / Comment / User — one row per check-level
    // discount; Total sums the amount.
    static readonly SectionColumn<DiscountCheckSumDto>[] _checkDiscCols =
    [
        SectionColumn<DiscountCheckSumDto>.Date("Day", x => x.Finalized?.DateTime, "d"),
        SectionColumn<DiscountCheckSumDto>.Date("Time", x => x.Finalized?.DateTime, "t"),
        SectionColumn<DiscountCheckSumDto>.Text("Receipt", x => x.Receipt),
        SectionColumn<DiscountCheckSumDto>.Text("Discount", x => x.Info)
            .WithTotal(rows => rows.Sum(d => d.Amount).ToString("N2")),
        SectionColumn<DiscountCheckSumDto>.Text("Comment", x => x.Comment),
        SectionColumn<DiscountCheckSumDto>.Text("User", x => x.User)
    ];

    // ---- Void breakdown ----

    record VoidRow(string Employee, DateTime? Day, string Item, string? Reason,
        string Status, string? Manager, int Qty, string QtyVoid, decimal Total);

    /// <summary>
    /// Reason text has each newline replaced by " · ", so a multi-line reason stays on one table
    /// line. Qty and Total are summed.
    /// </summary>
    static readonly SectionColumn<VoidRow>[] _voidCols =
    [
        SectionColumn<VoidRow>.Text("Employee", x => x.Employee),
        SectionColumn<VoidRow>.Date("Date", x => x.Day, "d"),
        SectionColumn<VoidRow>.Text("Item", x => x.Item),
        SectionColumn<VoidRow>.Text("Reason", x => x.Reason?.Replace("\n", " · ")),
        SectionColumn<VoidRow>.Text("Status", x => x.Status),
        SectionColumn<VoidRow>.Text("Manager Empl", x => x.Manager),
        SectionColumn<VoidRow>.Int("Qty", x => x.Qty, total: true),
        SectionColumn<VoidRow>.Num("Total", x => x.Total, total: true)
    ];

    /// <summary>
    /// Unlike most tables here, Order comes last; Qty and Amount are summed.
    /// </summary>
    static readonly SectionColumn<RefundSumDto>[] _refundCols =
    [
        SectionColumn<RefundSumDto>.Text("Employee", x => x.User),
        SectionColumn<RefundSumDto>.Date("Date", x => x.Finalized?.DateTime, "g"),
        SectionColumn<RefundSumDto>.Text("Item", x => x.Item),
        SectionColumn<RefundSumDto>.Int("Qty", x => x.Qty, total: true),
        SectionColumn<RefundSumDto>.Num("Total", x => x.Amount, total: true),
        SectionColumn<RefundSumDto>.Text("Order", x => x.Receipt)
    ];

    /// <summary>
    /// Pure audit listing: every column is text or a date, so the footer has nothing to sum.
    /// </summary>
    static readonly SectionColumn<SecLogSumDto>[] _secLogCols =
    [
        SectionColumn<SecLogSumDto>.Date("Date", x => x.Created?.DateTime, "g"),
        SectionColumn<SecLogSumDto>.Text("Employee", x => x.User),
        SectionColumn<SecLogSumDto>.Text("Item", x => x.Item),
        SectionColumn<SecLogSumDto>.Text("Qty, Amount", x => x.QtyAmount),
        SectionColumn<SecLogSumDto>.Text("From Order #", x => x.From),
        SectionColumn<SecLogSumDto>.Text("To Order #", x => x.To),
        SectionColumn<SecLogSumDto>.Text("From Tab/Table", x => x.FromTable),
        SectionColumn<SecLogSumDto>.Text("To Tab/Table", x => x.ToTable),
        SectionColumn<SecLogSumDto>.Text("Manager Empl", x => x.Manager)
    ];

    /// <summary>
    /// The cashup number is shown with a leading "#", e.g. 12 as "#12"; only Amount is summed.
    /// </summary>
    static readonly SectionColumn<CashupLogSumDto>[] _cashupLogCols =
    [
        SectionColumn<CashupLogSumDto>.Text("Type", x => x.Type),
        SectionColumn<CashupLogSumDto>.Num("Amount", x => x.Amount, total: true),
        SectionColumn<CashupLogSumDto>.Text("Employee", x => x.User),
        SectionColumn<CashupLogSumDto>.Text("Cashup", x => $"#{x.CashupNr}"),
        SectionColumn<CashupLogSumDto>.Text("Cash Drawer", x => x.Drawer),
        SectionColumn<CashupLogSumDto>.Date("Date", x => x.Created?.DateTime, "G"),
        SectionColumn<CashupLogSumDto>.Text("Comment", x => x.Comment)
    ];

    /* ---- Cashup (Z) ---- */

    static readonly Func<CashupSumDto, object> ByCashup = x => x.CashupId;

    /// <summary>
    /// Cashback gets a second delegate that picks "cashup-pos-figure--cash" for system cash rows
    /// and "cashup-pos-figure" otherwise. Float and Paid Ins / Outs return null for other rows and
    /// have no footer. Total Deposits sorts and sums by Deposits(x). It shows Sales for the default
    /// currency, otherwise currency total with Sales in brackets, e.g. 100 and 92.5 as "100.00
    /// (92.50)". Difference sorts on the raw value, shows it through ShortOver, and takes cell,
    /// footer and header classes from CashupCells.Diff. The header and footer use the summed
    /// difference.
    /// </summary>
    static readonly SectionColumn<CashupSumDto>[] _cashupCols =
    [
        SectionColumn<CashupSumDto>.Text("Payment", x => x.Payment),
        // Blue 'in-POS' spotlight on each till system column.
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Sales", x => x.BaseBrutto, total: true)),
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Balance Payment", x => x.BalancePaymentBrutto, total: true)),
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Gratuity", x => x.TipBrutto, total: true)),
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Cashback", x => x.CashbackBrutto, total: true),
            x => x.IsSystemCash ? "cashup-pos-figure--cash" : "cashup-pos-figure"),
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Float", x => x.IsSystemCash ? x.FloatBrutto : null)),
        CashupCells.InPosBlue(SectionColumn<CashupSumDto>.Num("Paid Ins / Outs", x => x.IsSystemCash ? x.PaidInOutBrutto : null)),
        new SectionColumn<CashupSumDto>
        {
            Label = "Total Deposits", Sort = x => Deposits(x), RightAlign = true,
            Display = x => x.IsDefaultCurrency ? x.Sales.ToString("N2") : $"{x.TotalCurrencyBrutto:N2} ({x.Sales:N2})",
            Total = rows => rows.Sum(Deposits).ToString("N2")
        },
        SectionColumn<CashupSumDto>.Num("Counted", x => x.Declared, total: true),
        new SectionColumn<CashupSumDto>
        {
            Label = "Difference", Sort = x => x.DifferenceTotal, Display = x => ShortOver(x.DifferenceTotal),
            RightAlign = true, Total = rows => ShortOver(rows.Sum(x => x.DifferenceTotal)),
            CellClass = x => CashupCells.Diff(x.DifferenceTotal),
            TotalClass = rows => CashupCells.Diff(rows.Sum(x => x.DifferenceTotal)),
            HeaderClass = rows => CashupCells.Diff(rows.Sum(x => x.DifferenceTotal))
        }
    ];


    /// <summary>
    /// Grouping key for staff cashup rows, taken straight from each row's GroupKey.
    /// </summary>
    static readonly Func<UserCashupSumDto, object> ByStaffUser = x => x.GroupKey;

}
