using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The breakdowns of the current EOD's sales summary (sales by payment, department, group,
/// employee, price level, customer and hour; on account, cash due, discounts and refunds), drawn
/// as <see cref="TaxBreakdownPanel"/> is: the total and a count, a table of the first rows and
/// the donut. The panel types differ only in the sections they read and the columns they show.
/// </summary>
public class SummaryBreakdownPanel : DashboardPanelBase
{
    /// <summary>One line of a breakdown: what it is and its amount.</summary>
    private sealed record Row(string? Label, decimal Amount);

    /// <summary>
    /// What a panel type shows: its noun for the texts, the sections it asks for, the table's two
    /// headings, the labels of its total and its count (none when it counts nothing), how its rows (and, when not the rows, its
    /// count) are read off the report - null when a section can't be read - and the prefix of its
    /// alert metrics (<see cref="PanelAlertMetrics"/>).
    /// </summary>
    private sealed record Kind(string Noun, string[] Sections, string Label, string Amount, string TotalLabel, string? CountLabel,
        Func<SummaryBreakdownPanel, CustomReportResponse, (IEnumerable<Row> Rows, int? Count)?> Read, string? Metric = null);

    private static readonly Dictionary<DashboardPanelType, Kind> Kinds = new()
    {
        [DashboardPanelType.SalesByPayment] = Of<PaymentSumDto>("payments", "PaymentSums", "Payment", "Total", "taken", "payments",
            xs => xs.OrderBy(x => x.DisplayWeight).Select(x => new Row(x.Name, x.AmountBrutto)), xs => xs.Sum(x => x.Qty)),
        [DashboardPanelType.SalesByDepartment] = Of<DepartmentSumDto>("department sales", "DepartmentSums", "Department", "Net sales", "net sales", "departments",
            xs => xs.OrderByDescending(x => x.TotalBrutto).Select(x => new Row(x.Label, x.TotalBrutto))),
        [DashboardPanelType.SalesByGroup] = Of<GroupSumDto>("group sales", "GroupSums", "Group", "Net sales", "net sales", "groups",
            xs => xs.OrderByDescending(x => x.TotalBrutto).Select(x => new Row(x.Label, x.TotalBrutto))),
        [DashboardPanelType.SalesByUser] = Of<UserSumDto>("employee sales", "UserSums", "Employee", "Net sales", "net sales", "employees",
            xs => xs.OrderByDescending(x => x.TotalBrutto).Select(x => new Row(x.Name, x.TotalBrutto))),
        [DashboardPanelType.SalesByPriceLevel] = Of<PriceLevelSumDto>("price level sales", "PriceLevelSums", "Price level", "Total", "sales", "orders",
            xs => xs.OrderBy(x => x.DisplayWeight).Select(x => new Row(x.Name, x.TotalBrutto)), xs => xs.Sum(x => x.Receipts)),
        [DashboardPanelType.TopCustomers] = Of<CustomerSumDto>("customer sales", "CustomerSums", "Customer", "Net sales", "net sales", "customers",
            xs => xs.OrderByDescending(x => x.TotalBrutto).Select(x => new Row(WithNr(x.Name, x.Nr), x.TotalBrutto))),
        [DashboardPanelType.OnAccount] = Of<OnAccountSumDto>("on-account sales", "OnAccountSums", "On account", "Received", "on account", "accounts",
            xs => xs.OrderByDescending(x => x.Total).Select(x => new Row(WithNr(x.Name, x.Nr), x.Total))),
        [DashboardPanelType.CashDue] = Of<CashdueSumDto>("cash due", "CashdueSums", "Name", "Amount", "cash due", null,
            xs => xs.Select(x => new Row(x.Name, x.AmountBrutto))),
        [DashboardPanelType.Discounts] = new("discounts", ["DiscountCheckSums", "DiscountItemSums"], "Discount", "Total", "discounts given", "discounts",
            (p, r) => p.ReadSection(r, "DiscountCheckSums", out IReadOnlyList<DiscountCheckSumDto> checks)
                && p.ReadSection(r, "DiscountItemSums", out IReadOnlyList<DiscountItemSumDto> items)
                ? (checks.Select(x => (x.Discount, x.DiscountWeight, x.Amount)).Concat(items.Select(x => (x.Discount, x.DiscountWeight, x.Amount)))
                    .OrderBy(x => x.DiscountWeight ?? int.MaxValue).Select(x => new Row(x.Discount, x.Amount)), checks.Count + items.Count)
                : null, "discounts"),
        [DashboardPanelType.Refunds] = Of<RefundSumDto>("refunds", "RefundSums", "Item", "Total", "refunded", "refunds",
            xs => xs.Select(x => new Row(x.Item, x.Amount)), xs => xs.Select(x => x.Receipt).Distinct().Count(), "refunds"),
        [DashboardPanelType.SalesByHour] = Of<HourSumDto>("hourly sales", "HourSums", "Hour", "Sales", "sales", "orders",
            xs => xs.OrderBy(x => x.Seq).Select(x => new Row($"{x.Hour:00}:00", x.TotalBrutto)), xs => xs.Sum(x => x.Receipts)),
    };

    /// <summary>A breakdown read off one section.</summary>
    private static Kind Of<T>(string noun, string section, string label, string amount, string totalLabel, string? countLabel,
        Func<IEnumerable<T>, IEnumerable<Row>> rows, Func<IReadOnlyList<T>, int>? count = null, string? metric = null)
        => new(noun, [section], label, amount, totalLabel, countLabel,
            (p, r) => p.ReadSection(r, section, out IReadOnlyList<T> xs) ? (rows(xs), count?.Invoke(xs)) : null, metric);

    private static string? WithNr(string? name, int? nr) => nr is { } n ? $"{name} (#{n})" : name;

    /// <summary>Whether this panel draws the type.</summary>
    public static bool Draws(DashboardPanelType type) => Kinds.ContainsKey(type);

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private Kind Breakdown => Kinds[Config.Type];
    private List<Row> _rows = [];
    private decimal _total;
    private int _count;

    /// <summary>The panel's total (as a magnitude: refunds are sent negative) and count, once loaded.</summary>
    protected override IReadOnlyDictionary<string, decimal>? AlertValues => Breakdown.Metric is { } m && Loaded
        ? new Dictionary<string, decimal> { [m + ".value"] = Math.Abs(_total), [m + ".count"] = _count }
        : null;

    protected override async Task LoadAsync(CancellationToken ct)
    {
        var kind = Breakdown;
        var response = await FetchAsync(Api.GetCurrentEodSalesSummaryAsync(ct, kind.Sections));
        // A failed fetch or an unreadable section leaves the last figures in place.
        if (response is null || kind.Read(this, response) is not { } read) return;
        // Lines of one name are one row (a discount given on several orders), in the order read;
        // empty ones are dropped, as the tax panel drops them.
        _rows = [.. read.Rows.GroupBy(r => r.Label ?? "—").Select(g => new Row(g.Key, g.Sum(r => r.Amount))).Where(r => r.Amount != 0)];
        _total = _rows.Sum(r => r.Amount);
        _count = read.Count ?? _rows.Count;
        Ok();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var kind = Breakdown;
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", kind.Noun);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "kpi-row mb-3");
            TaxBreakdownPanel.AddKpi(content, 10, _total.ToString("N2"), kind.TotalLabel);
            if (kind.CountLabel is { } counted) TaxBreakdownPanel.AddKpi(content, 11, _count.ToString("N0"), counted);
            content.CloseElement();

            // With Rows at zero only the figures and the donut are drawn.
            if (Rows > 0 && _rows.Count == 0)
            {
                content.OpenComponent<MudAlert>(12);
                content.AddComponentParameter(13, "Severity", Severity.Info);
                content.AddComponentParameter(14, "Variant", Variant.Outlined);
                content.AddAttribute(15, "ChildContent", (RenderFragment)(alert => alert.AddContent(16, $"No {kind.Noun} in this EOD.")));
                content.CloseComponent();
            }
            else if (Rows > 0)
            {
                content.OpenComponent<MudSimpleTable>(17);
                content.AddComponentParameter(18, "Dense", true);
                content.AddComponentParameter(19, "Elevation", 0);
                content.AddComponentParameter(20, "Bordered", false);
                content.AddAttribute(21, "ChildContent", (RenderFragment)(table =>
                {
                    table.OpenElement(22, "thead");
                    table.OpenElement(23, "tr");
                    table.OpenElement(24, "th");
                    table.AddContent(25, kind.Label);
                    table.CloseElement();
                    table.OpenElement(26, "th");
                    table.AddAttribute(27, "style", "text-align:right;");
                    table.AddContent(28, kind.Amount);
                    table.CloseElement();
                    table.CloseElement();
                    table.CloseElement();
                    table.OpenElement(29, "tbody");
                    foreach (var row in _rows.Take(Rows))
                    {
                        table.OpenElement(30, "tr");
                        table.OpenElement(31, "td");
                        table.AddContent(32, row.Label);
                        table.CloseElement();
                        TaxBreakdownPanel.AddAmountCell(table, 33, row.Amount);
                        table.CloseElement();
                    }
                    table.CloseElement();
                }));
                content.CloseComponent();
            }

            content.OpenComponent<PanelDonut>(34);
            content.AddComponentParameter(35, "Show", ChartEnabled);
            content.AddComponentParameter(36, "Rows", _rows.Select(r => (r.Label ?? "—", r.Amount)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
