/*
 * Renders a customer sales report from one response object. When parameters are set, it builds
 * sorted purchase and refund rows and a top-customers chart, once per distinct response instance.
 * Rendering shows a header, then either an info alert when both row lists are empty, or a frame
 * holding summary tiles and one customer-grouped table per non-empty section. Groups are keyed by
 * customer id, so customers who share a name get separate groups and totals. Every tile but the
 * last is computed from purchases only.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The Customer Sales report: a Purchases section and a Refunds section, each listing
/// per-customer sales by department, grouped by customer with department totals.
/// </summary>
public class CustomerSalesWebView : ComponentBase
{
    /// <summary>
    /// When null, nothing renders and no rows are built.
    /// </summary>
    [Parameter, EditorRequired]
    public CustomReportResponse? Report { get; set; }

    [Parameter]
    public string? Site { get; set; }

    /// <summary>
    /// These start empty and are replaced only by Build, so until a non-null report arrives the
    /// empty check in rendering shows the alert path.
    /// </summary>
    private List<CustomerDepartmentSumDto> _purchases = [], _refunds = [];
    private List<ReportCharts.BarData> _charts = [];

    /// <summary>
    /// Grouping by id rather than name keeps same-named customers in separate groups, which matches
    /// the tie-break in Sorted.
    /// </summary>
    private static readonly Func<CustomerDepartmentSumDto, object> ByCustomer = x => x.CustomerId;

    /// <summary>What each row shows. The customer is shown once, as the group header.</summary>
    private static readonly SectionColumn<CustomerDepartmentSumDto>[] _cols =
    [
        SectionColumn<CustomerDepartmentSumDto>.Text("Department", x => x.Department),
        SectionColumn<CustomerDepartmentSumDto>.Int("Qty", x => x.Qty, total: true),
        SectionColumn<CustomerDepartmentSumDto>.Num("Gross Sales", x => x.GrossSales, total: true),
        SectionColumn<CustomerDepartmentSumDto>.Num("Item Discounts", x => x.Discounts, total: true),
        SectionColumn<CustomerDepartmentSumDto>.Num("Net Sales", x => x.NetSales, total: true),
    ];

    // Department Totals is the total of one customer's rows. UI text only (not
    // a status or column name).
    private const string DepartmentTotals = "Department Totals";

    /// <summary>Built once per response.</summary>
    private CustomReportResponse? _built;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // If Report later becomes null, the old lists stay in place, but this early return keeps
        // them from showing.
        if (Report is null) return;

        builder.OpenComponent<ReportHeader>(0);
        builder.AddComponentParameter(1, "Report", Report);
        builder.AddComponentParameter(2, "Site", Site);
        builder.CloseComponent();

        // The lists here reflect the current Report, because Blazor runs OnParametersSet before
        // rendering.
        if (_purchases.Count == 0 && _refunds.Count == 0)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Info);
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Class", "mt-3");
            builder.AddComponentParameter(7, "ChildContent",
                (RenderFragment)(content => content.AddContent(8, "No customer sales for this period.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<ReportFrame>(9);
        builder.AddComponentParameter(10, "Report", Report);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<ReportTiles>(12);
            content.AddComponentParameter(13, "Items", Tiles());
            content.CloseComponent();
            // Only Purchases gets the chart grid above it, because the chart is built from
            // purchase rows alone.
            if (_purchases.Count > 0) Section(content, 14, "Purchases", _purchases, ChartGrid);
            if (_refunds.Count > 0) Section(content, 15, "Refunds", _refunds, null);
        }));
        builder.CloseComponent();
    }

    /// <summary>One section table, grouped by customer with department totals per group.</summary>
    private static void Section(RenderTreeBuilder builder, int sequence, string name,
        List<CustomerDepartmentSumDto> rows, RenderFragment? above)
    {
        // Each region has its own sequence-number space, so both sections can use 0–9 inside while
        // 14 and 15 tell them apart.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SectionTable<CustomerDepartmentSumDto>>(0);
        builder.AddComponentParameter(1, "Title", Title(name, rows));
        builder.AddComponentParameter(2, "Items", (IReadOnlyList<CustomerDepartmentSumDto>)rows);
        builder.AddComponentParameter(3, "Columns", (IReadOnlyList<SectionColumn<CustomerDepartmentSumDto>>)_cols);
        if (above is not null) builder.AddComponentParameter(4, "Above", above);
        builder.AddComponentParameter(5, "GroupBy", ByCustomer);
        builder.AddComponentParameter(6, "GroupTitle", (Func<IReadOnlyList<CustomerDepartmentSumDto>, string>)CustomerTitle);
        builder.AddComponentParameter(7, "GroupTotals", true);
        builder.AddComponentParameter(8, "GroupTotalsLabel", DepartmentTotals);
        builder.AddComponentParameter(9, "IndexBy", new Func<CustomerDepartmentSumDto, string>(x => x.Customer));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override void OnParametersSet()
    {
        // A rebuild happens only for a different instance, so changes made inside the same
        // response object are not picked up.
        if (ReferenceEquals(Report, _built)) return;
        _built = Report;
        if (Report is not null) Build(Report);
    }

    private void Build(CustomReportResponse r)
    {
        IReadOnlyList<CustomerDepartmentSumDto> purchases = r.SectionNested<CustomerDepartmentSumDto>("PurchaseSums");
        _purchases = Sorted(purchases);
        _refunds = Sorted(r.SectionNested<CustomerDepartmentSumDto>("RefundSums"));

        // The chart's name comes from each customer's first row. For example, rows for one
        // customer with net sales 10 and 5 become (name, 15).
        var values = purchases.GroupBy(x => x.CustomerId)
            .Select(g => (g.First().Customer, g.Sum(x => x.NetSales)));

        // OfType drops a null from Ranked, which leaves the chart list empty in that case.
        _charts =
        [
            .. new[] { ReportCharts.Ranked("Top 10: Customers", "Net Sales", values) }.OfType<ReportCharts.BarData>(),
        ];
    }

    /// <summary>Ordered by customer name, customers sharing a name kept apart in first-seen
    /// order, then by department.</summary>
    private static List<CustomerDepartmentSumDto> Sorted(IReadOnlyList<CustomerDepartmentSumDto> rows)
    {
        // This maps each customer id to the order in which it first appears. TryAdd keeps the
        // earliest index, so rows for ids X, Y, X give X→0 and Y→1.
        var first = new Dictionary<Guid, int>();
        foreach (var c in rows) first.TryAdd(c.CustomerId, first.Count);
        // Ordering by name, then first-seen index, then department keeps the rows of two customers
        // with the same name in contiguous blocks instead of interleaving them by department.
        return [.. rows.OrderBy(x => x.Customer).ThenBy(x => first[x.CustomerId]).ThenBy(x => x.Department)];
    }

    /// <summary>The customer's name, with the customer number when there is one.</summary>
    private static string CustomerTitle(IReadOnlyList<CustomerDepartmentSumDto> rows) =>
        rows[0].CustomerNr is int nr ? $"{rows[0].Customer} (#{nr})" : rows[0].Customer ?? "";

    /// <summary>
    /// This counts distinct customer ids, not rows. Three customers netting 1234.5 show as
    /// "Purchases (3) · 1,234.50", formatted with the current culture.
    /// </summary>
    private static string Title(string name, IReadOnlyList<CustomerDepartmentSumDto> rows) =>
        $"{name} ({rows.Select(x => x.CustomerId).Distinct().Count()}) · {rows.Sum(x => x.NetSales):N2}";

    /// <summary>
    /// The tiles are produced lazily, when ReportTiles enumerates them during rendering. The
    /// Refunds tile is the refunds' total net sales.
    /// </summary>
    private IEnumerable<(string Label, string Value)> Tiles()
    {
        yield return ("Customers", _purchases.Select(x => x.CustomerId).Distinct().Count().ToString());
        yield return ("Qty", _purchases.Sum(x => x.Qty).ToString());
        yield return ("Gross Sales", _purchases.Sum(x => x.GrossSales).ToString("N2"));
        yield return ("Item Discounts", _purchases.Sum(x => x.Discounts).ToString("N2"));
        yield return ("Net Sales", _purchases.Sum(x => x.NetSales).ToString("N2"));
        yield return ("Refunds", _refunds.Sum(x => x.NetSales).ToString("N2"));
    }

    /// <summary>The charts shown above the Purchases section.</summary>
    private RenderFragment ChartGrid => builder =>
    {
        // The lambda reads _charts each time it renders, so it always shows the charts from the
        // latest Build.
        builder.OpenComponent<ReportChartGrid>(0);
        builder.AddComponentParameter(1, "Charts", (IReadOnlyList<ReportCharts.BarData>)_charts);
        builder.CloseComponent();
    };
}
