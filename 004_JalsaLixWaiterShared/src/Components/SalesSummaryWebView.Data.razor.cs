/*
 * Turns one CustomReportResponse into the sales summary's state. Build copies each named section
 * into a typed list, sorting some by display weight, rate or cash-up number. It then derives the
 * discount totals, the merged void rows and the bar charts from those lists. The other members are
 * helpers the render code shares: column sets, titles for grouped sections, groups of label/value
 * lines, and callbacks that open an order in a ReceiptDialog. The lists only change when Build
 * runs, so it has to be called for every new reply before that reply is rendered.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The sales summary's data: <see cref="Build"/> reads every section of the reply once per
/// reply into the lists the render tree shows, with the charts and key-value lines made from
/// them; and the helpers the columns and sections share (titles, row links, the order dialog).
/// </summary>
public partial class SalesSummaryWebView : ComponentBase
{
    /// <summary>
    /// The dialog service is used only to open orders and to ask which of two orders to open.
    /// </summary>
    [Inject] private IDialogService Dialog { get; set; } = default!;

    private List<PendingSumDto> _pending = [];
    private List<PaymentSumDto> _payments = [];
    private List<CashdueSumDto> _cashDue = [];
    /// <summary>
    /// Department and group rows are both held as SalesSplitSumDto, so one column set from
    /// SplitCols serves both.
    /// </summary>
    private List<SalesSplitSumDto> _depts = [], _groups = [];
    private List<PriceLevelSumDto> _priceLevels = [];
    private List<TaxSumDto> _taxes = [];
    private List<HourSumDto> _hours = [];
    private List<CustomerSumDto> _customers = [];
    private List<LabelSumDto> _labels = [];
    private List<OnAccountSumDto> _onAcct = [];
    private List<CustomerPaymentDto> _onAcctPay = [], _balancePay = [];
    private List<TenderPaymentDto> _cashPay = [], _cardPay = [], _zapperPay = [];
    private List<HmsPaymentSumDto> _roomPay = [];
    private List<UserSumDto> _users = [];
    private List<ClockinSumDto> _clockins = [];
    private List<DiscountItemSumDto> _itemDiscounts = [];
    private List<DiscountCheckSumDto> _checkDiscounts = [];
    private List<DiscountTotal> _itemDiscTotals = [], _checkDiscTotals = [];
    private List<VoidItemSumDto> _voids = [];
    /// <summary>
    /// Built in Build from _voids, with matching voids merged into one row.
    /// </summary>
    private List<VoidRow> _voidRows = [];
    private List<RefundSumDto> _refunds = [];
    private List<SecLogSumDto> _transfers = [], _splits = [];
    private List<CashupLogSumDto> _cashupLogs = [];
    private List<CashupSumDto> _cashups = [];
    private List<UserCashupSumDto> _staffBags = [];

    /// <summary>How many of the largest a ranked chart shows.</summary>
    private const int ChartTop = 5;

    /// <summary>Reads the reply's sections; a section the reply lacks leaves its list empty.</summary>
    private void Build(CustomReportResponse r)
    {
        // Totals arrive as a single object, not a list, and feed the tiles and the label/value
        // lines.
        _totals = r.SectionObject<ReportTotalsDto>("TotalsSums");
        _pending = [.. r.Section<PendingSumDto>("PendingSums")];
        // Payments are sorted by their display weight so that the table and the payment chart
        // follow the same order.
        _payments = [.. r.Section<PaymentSumDto>("PaymentSums").OrderBy(x => x.DisplayWeight)];
        _cashDue = [.. r.Section<CashdueSumDto>("CashdueSums")];
        _depts = [.. r.Section<DepartmentSumDto>("DepartmentSums")];
        _groups = [.. r.Section<GroupSumDto>("GroupSums")];
        _priceLevels = [.. r.Section<PriceLevelSumDto>("PriceLevelSums").OrderBy(x => x.DisplayWeight)];
        // Taxes are listed by rate, lowest first.
        _taxes = [.. r.Section<TaxSumDto>("TaxSums").OrderBy(x => x.Rate)];
        _hours = HourSumDto.FillGaps(r.Section<HourSumDto>("HourSums"));
        _customers = [.. r.Section<CustomerSumDto>("CustomerSums")];
        _labels = [.. r.Section<LabelSumDto>("LabelSums")];
        _onAcct = [.. r.Section<OnAccountSumDto>("OnAccountSums")];
        _onAcctPay = [.. r.Section<CustomerPaymentDto>("OnAccountPaymentSums")];
        _balancePay = [.. r.Section<CustomerPaymentDto>("BalancePaymentSums")];
        _cashPay = [.. r.Section<TenderPaymentDto>("CashPaymentSums")];
        _cardPay = [.. r.Section<TenderPaymentDto>("CardPaymentSums")];
        _zapperPay = [.. r.Section<TenderPaymentDto>("ZapperPaymentSums")];
        _roomPay = [.. r.Section<HmsPaymentSumDto>("HmsPaymentSums")];
        _users = [.. r.Section<UserSumDto>("UserSums")];
        _clockins = [.. r.Section<ClockinSumDto>("ClockinSums")];
        _itemDiscounts = [.. r.Section<DiscountItemSumDto>("DiscountItemSums")];
        _checkDiscounts = [.. r.Section<DiscountCheckSumDto>("DiscountCheckSums")];
        _voids = [.. r.Section<VoidItemSumDto>("VoidSums")];
        _refunds = [.. r.Section<RefundSumDto>("RefundSums")];
        _transfers = [.. r.Section<SecLogSumDto>("TransferSums")];
        _splits = [.. r.Section<SecLogSumDto>("SplitSums")];
        _cashupLogs = [.. r.Section<CashupLogSumDto>("CashupLogSums")];
        // Rows of the same cash-up sit next to each other, in payment-weight order. CashupTitle
        // reads a group's first row for its heading.
        _cashups = [.. r.Section<CashupSumDto>("CashupSums").OrderBy(x => x.CashupNr).ThenBy(x => x.PaymentWeight)];
        _staffBags = [.. r.Section<UserCashupSumDto>("UserCashupSums")];

        // This has to run after the discount lists above are filled, since it reads them rather
        // than the reply.
        _itemDiscTotals = DiscountTotals(_itemDiscounts.Select(x => (x.Discount, x.DiscountWeight, x.Amount)));
        _checkDiscTotals = DiscountTotals(_checkDiscounts.Select(x => (x.Discount, x.DiscountWeight, x.Amount)));
        // Voids of the same item, by the same people for the same reason on one day, read as one row.
        _voidRows = [.. _voids
            .GroupBy(x => (x.User, Day: x.Voided?.Date, x.Item, x.Reason, x.PrintSymbols, x.Manager))
            .Select(g => new VoidRow(g.Key.User ?? NotRecorded, g.Key.Day, g.Key.Item ?? "", g.Key.Reason,
                g.Key.PrintSymbols ?? "", g.Key.Manager, g.Sum(x => x.Qty),
                string.Join(" + ", g.Select(x => x.Qty)), g.Sum(x => x.Amount)))
            .OrderBy(x => x.Employee).ThenBy(x => x.Day)];

        // The payment chart takes every payment with a positive total. The other ranked charts
        // stop at ChartTop (5).
        _payChart = Chart(_payments.Select(x => (x.Name, x.AmountBrutto)), "Total", top: int.MaxValue);
        _deptChart = Chart(_depts.Select(x => (x.Label, x.TotalBrutto)), "Net Sales");
        _groupChart = Chart(_groups.Select(x => (x.Label, x.TotalBrutto)), "Net Sales");
        _priceLevelChart = Chart(_priceLevels.Select(x => (x.Name, x.TotalBrutto)), "Total");
        _customerChart = Chart(_customers.Select(x => (x.Name, x.TotalBrutto)), "Net Sales");
        _labelChart = Chart(_labels.Select(x => (x.Name, x.TotalBrutto)), "Net Sales");
        _userChart = Chart(_users.Select(x => (x.Name, x.TotalBrutto)), "Net Sales");
        // The hour chart keeps every hour in order, zeros included, and is dropped only when all
        // hours are zero.
        _hourChart = _hours.Any(h => h.TotalBrutto != 0)
            ? new BarData(HourSumDto.ChartLabels(_hours),
                [new ChartSeries<double> { Name = "Sales", Data = new ChartData<double>(_hours.Select(h => (double)h.TotalBrutto).ToList()) }],
                new BarChartOptions { YAxisFormat = "#,##0", ShowLegend = false })
            : null;
    }

    /// <summary>One total per discount name, in the discounts' own order.</summary>
    private static List<DiscountTotal> DiscountTotals(IEnumerable<(string? Name, int? Weight, decimal Amount)> rows)
        => [.. rows.GroupBy(x => x.Name ?? NotRecorded)
            .OrderBy(g => g.Min(x => x.Weight ?? int.MaxValue)).ThenBy(g => g.Key)
            .Select(g => new DiscountTotal(g.Key, g.Sum(x => x.Amount)))];

    /// <summary>The largest values, largest first, as one bar series; null when none is above zero.</summary>
    private static BarData? Chart(IEnumerable<(string? Label, decimal Value)> values, string series, int top = ChartTop)
    {
        // Rows are grouped by label, with blank labels merged under NotRecorded, then summed.
        // Totals of zero or less are dropped, the rest sorted largest first and cut to top. For
        // example, A 10, A -4, B 3 and a blank 0 give A 6 then B 3.
        var ranked = values.GroupBy(v => string.IsNullOrWhiteSpace(v.Label) ? NotRecorded : v.Label!)
            .Select(g => (Label: g.Key, Value: g.Sum(v => v.Value)))
            .Where(v => v.Value > 0).OrderByDescending(v => v.Value).Take(top).ToList();
        // Null when nothing is positive, which makes BarChart render nothing for it.
        return ranked.Count == 0 ? null
            : new BarData([.. ranked.Select(v => v.Label)],
                [new ChartSeries<double> { Name = series, Data = new ChartData<double>(ranked.Select(v => (double)v.Value).ToList()) }],
                new BarChartOptions { YAxisFormat = "#,##0.##", ShowLegend = false });
    }

    /// <summary>A chart above a section, with its heading; nothing when there is no chart.</summary>
    private static RenderFragment? BarChart(BarData? chart, string? title) => chart is null ? null : builder =>
    {
        // The heading is optional. Without one, only the chart is drawn.
        if (title is not null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.caption);
            builder.AddComponentParameter(2, "Align", Align.Center);
            builder.AddComponentParameter(3, "Style", "display:block; font-weight:600;");
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, title)));
            builder.CloseComponent();
        }
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "report-chart mb-2");
        // The chart is fitted to this box (MatchBoundsToSize), and the box gives it a fixed 240px
        // height.
        builder.AddAttribute(8, "style", "width:100%; height:240px;");
        builder.OpenComponent<MudChart<double>>(9);
        builder.AddComponentParameter(10, "ChartType", ChartType.Bar);
        builder.AddComponentParameter(11, "MatchBoundsToSize", true);
        builder.AddComponentParameter(12, "ChartOptions", chart.Options);
        builder.AddComponentParameter(13, "ChartSeries", chart.Series);
        builder.AddComponentParameter(14, "ChartLabels", chart.Labels);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>A block of label/value lines: one table each group, all of them in the export.</summary>
    private RenderFragment KeyValues(string title, IEnumerable<KvLine>[] groups)
    {
        // Each group is copied to a list once, so it is not enumerated twice, and empty groups are
        // dropped before the block is drawn.
        var lists = groups.Select(g => g.ToList()).Where(l => l.Count > 0).ToList();
        return RenderKvBlocks(title, lists, [.. lists.SelectMany(l => l.Select(x => x.Label))]);
    }

    private static IEnumerable<(string Label, string Value)> Tiles(ReportTotalsDto t)
    {
        // The figures are formatted with the current culture, two decimals for amounts and plain
        // integers for counts.
        yield return ("Net Sales", t.RevenuesTotalBrutto.ToString("N2"));
        yield return ("Orders", t.ReceiptsQtyTotal.ToString());
        yield return ("Guests", t.GuestQtyTotal.ToString());
        // For example, 1200 over 8 orders gives 150.00. With no orders the divisor becomes 1, so 0
        // revenue gives 0.00 instead of a DivideByZeroException.
        yield return ("Avg / order", (t.RevenuesTotalBrutto / Return1When0(t.ReceiptsQtyTotal)).ToString("N2"));
        yield return ("Gratuity", t.GratuityAllTotal.ToString("N2"));
        yield return ("Refunds", t.RefundTotalBrutto.ToString("N2"));
    }

    private static IEnumerable<KvLine> RevenueLines(ReportTotalsDto t) =>
    [
        new("Net Sales", t.RevenuesTotalBrutto),
        new("Additional Gratuity", t.AddlGratuityTotalBrutto),
        new("Rounding", t.RevenuesTotalRoundBrutto),
        new("Total Revenue", t.RevenuesAllTotal, true),
    ];

    private static IEnumerable<KvLine> TaxLines(ReportTotalsDto t) =>
    [
        new("Sales excl. Tax", t.RevenuesTotalNetto),
        new("Tax", t.RevenuesTotalTaxAmount),
        new("Sales incl. Tax", t.RevenuesTotalBrutto, true),
    ];

    private static IEnumerable<KvLine> PurchaseLines(ReportTotalsDto t) =>
    [
        new("Purchases", t.PurchaseTotalBrutto),
        new("Refunds", t.RefundTotalBrutto),
        new("Balance Payments", t.BalancePaymentTotalBrutto),
    ];

    private static IEnumerable<KvLine> ChangeLines(ReportTotalsDto t) =>
    [
        new("Change Given", t.ChangeTotal),
        new("Cashback", t.CashbackTotal),
        new("Auto Gratuity", t.AutoGratuityTotalBrutto),
        new("Manual Gratuity", t.ManualGratuityTotalBrutto),
        new("All Gratuity", t.GratuityAllTotal, true),
    ];

    /// <summary>A detail list's title: its name, row count and amount.</summary>
    private static string ListTitle(string name, int count, decimal amount) => $"{name} ({count}) · {amount:N2}";

    /// <summary>
    /// For example, ("Bar", 2) gives "Bar (#2)". With no number it gives the name alone, or "" when
    /// the name is null.
    /// </summary>
    private static string WithNr(string? name, int? nr) => nr is { } n ? $"{name} (#{n})" : name ?? "";

    /// <summary>A divisor of 0 read as 1, so an empty section averages to 0.</summary>
    private static int Return1When0(int n) => n == 0 ? 1 : n;

    /// <summary>What a cash-up row took in, in the home currency.</summary>
    private static decimal Deposits(CashupSumDto x) => x.Sales;

    /// <summary>A count's difference the way a cashier reads it: short below zero, over above.</summary>
    private static string ShortOver(decimal d) => (d < 0 ? "(short) " : d > 0 ? "(over) " : "") + d.ToString("N2");

    /// <summary>Department and group sales: the same columns under a different first heading.</summary>
    private static SectionColumn<SalesSplitSumDto>[] SplitCols(string name) =>
    [
        SectionColumn<SalesSplitSumDto>.Text(name, x => x.Label),
        SectionColumn<SalesSplitSumDto>.Num("Gross Sales", x => x.TotalNoDiscountBrutto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Discounts", x => x.TotalDiscountBrutto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Net Sales", x => x.TotalBrutto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Excl. Tax", x => x.TotalNetto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Tax", x => x.TotalTaxAmount, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Cost", x => x.TotalCostBrutto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("Gross Profit", x => x.GrossProfitBrutto, total: true),
        SectionColumn<SalesSplitSumDto>.Num("GP %", x => x.GrossProfitRate, "0.#%"),
    ];

    /// <summary>One staff member's cash bags: what was handed over, what is owed and what is still out.</summary>
    private static readonly SectionColumn<UserCashupSumDto>[] _staffBagCols =
    [
        SectionColumn<UserCashupSumDto>.Text("Bag", x => $"#{x.Nr}"),
        SectionColumn<UserCashupSumDto>.Text("Status", x => x.Status),
        SectionColumn<UserCashupSumDto>.Num("Float", x => x.Paid, total: true),
        SectionColumn<UserCashupSumDto>.Num("Drops", x => x.Received, total: true),
        SectionColumn<UserCashupSumDto>.Num("Cash Net", x => x.CashNet, total: true),
        SectionColumn<UserCashupSumDto>.Num("Tips Kept", x => x.TipsKept, total: true),
        SectionColumn<UserCashupSumDto>.Num("Expected", x => x.Expected, total: true),
        SectionColumn<UserCashupSumDto>.Num("Counted", x => x.Declared, total: true),
        SectionColumn<UserCashupSumDto>.Num("Outstanding", x => x.Outstanding, total: true)
            .WithClasses(x => CashupCells.Diff(x.Outstanding), rows => CashupCells.Diff(rows.Sum(x => x.Outstanding))),
        new() { Label = "Other", Sort = x => x.Extra, Display = x => x.Extra, Small = true, Wrap = true },
    ];

    /// <summary>
    /// Builds the heading of one cash-up group from its first row and leaves out blank status or
    /// comment. It needs at least one row, because rows[0] on an empty list throws.
    /// </summary>
    private static string CashupTitle(IReadOnlyList<CashupSumDto> rows)
    {
        var c = rows[0];
        return string.Join(" · ", new[] { $"{c.Drawer} (#{c.CashupNr})", c.Status, c.Comment }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// For example, room 12 with rows of 100 and 50 gives "Room 12 (2) · 150.00".
    /// </summary>
    private static string RoomTitle(IReadOnlyList<HmsPaymentSumDto> rows)
        => $"Room {rows[0].Room ?? NotRecorded} ({rows.Count}) · {rows.Sum(x => x.Amount):N2}";

    /// <summary>
    /// The heading shows the sum of what the user's bags still have outstanding, not their count of
    /// money.
    /// </summary>
    private static string StaffUserTitle(IReadOnlyList<UserCashupSumDto> rows)
        => $"{rows[0].User ?? NotRecorded} ({rows.Count}) · Outstanding {rows.Sum(x => x.Outstanding):N2}";

    // ---- rows that open their order ----

    /// <summary>Rows open their order only in the one-store page; under a store heading they stay plain.</summary>
    private bool OpensOrders => Site is null;
    /// <summary>
    /// The captions are null when rows don't open orders, so no hint is shown then.
    /// </summary>
    private string? LinkCaption => OpensOrders ? "A row opens its order." : null;
    private string? MovedCaption => OpensOrders ? "A row opens its order (from or to)." : null;

    /// <summary>
    /// When rows don't open orders, this returns a default callback with no delegate, so rows stay
    /// plain.
    /// </summary>
    private EventCallback<T> Link<T>(Func<T, Task> open)
        => OpensOrders ? EventCallback.Factory.Create<T>(this, open) : default;

    /// <summary>
    /// Opens the order in a wide ReceiptDialog with a close button.
    /// </summary>
    private async Task OpenOrderAsync(Guid id, string? number)
    {
        // A row without a receipt has nothing to open.
        if (id == Guid.Empty) return;
        // The number is used as given in the title, so a null number shows as "Order #".
        await Dialog.ShowAsync<ReceiptDialog>($"Order #{number}", new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, id },
            { x => x.ReceiptNumber, number },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }

    /// <summary>A moved item names two orders: one opens at once, two ask which.</summary>
    private async Task OpenMovedAsync(SecLogSumDto row)
    {
        // Only two different ids lead to the question. When only one id is known, or both are the
        // same, the order opens directly.
        if (row.FromReceiptId is { } from && row.ToReceiptId is { } to && from != to)
        {
            var pick = await Dialog.ShowMessageBoxAsync("Open which order?",
                $"{row.Item}: from order {row.From} to order {row.To}.", $"From {row.From}", $"To {row.To}", cancelText: "Cancel");
            // The first button returns true and opens the source order. The second returns false
            // and opens the target. Cancel returns null and opens nothing.
            if (pick == true) await OpenOrderAsync(from, row.From);
            else if (pick == false) await OpenOrderAsync(to, row.To);
        }
        else if (row.FromReceiptId is { } only) await OpenOrderAsync(only, row.From);
        else if (row.ToReceiptId is { } other) await OpenOrderAsync(other, row.To);
    }
}
