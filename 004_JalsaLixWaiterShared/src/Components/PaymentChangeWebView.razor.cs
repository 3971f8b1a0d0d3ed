/*
 * Turns one custom report response into a payment-change page: a tile row, a table of changed
 * payment records with an employee chart above it, and a grouped table of the changed lines.
 * OnParametersSet calls Build once per new report instance. Build splits the "PaymentChangeSums"
 * section into parent records, which have no ParentId, and child lines, which have one, and
 * matches lines to records by receipt and parent timestamp. The render path reads only the lists
 * Build fills. Row clicks open a receipt dialog only when no Site is given.
 */
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Payment Changes — one row per changed payment record. Its shown count and amount come from that record's own changed
/// lines, or from the record itself when it has none. Above the table is a chart of the employees making the most changes.
/// A row opens its order; the second table lists the individual changed lines, grouped by their parent payment change.
/// </summary>
public class PaymentChangeWebView : ComponentBase
{
    /// <summary>
    /// Columns for the changed-record table; the count and amount columns read the Change wrapper's
    /// derived values rather than the raw row fields.
    /// </summary>
    private static readonly SectionColumn<Change>[] _changeCols =
    [
        SectionColumn<Change>.Date("Date", x => x.Row.Created.DateTime),
        SectionColumn<Change>.Text("Order #", x => x.Row.Receipt),
        SectionColumn<Change>.Text("Order", x => x.Row.ReceiptTable),
        SectionColumn<Change>.Num("Changes Qty", x => x.Qty, "0.###"),
        SectionColumn<Change>.Num("Changed Amount", x => x.Changed),
        SectionColumn<Change>.Text("Employee", x => x.Row.User),
        SectionColumn<Change>.Text("Manager Empl", x => x.Row.Manager),
        new() { Label = "Comment", Sort = x => x.Row.Comment ?? string.Empty, Display = x => x.Row.Comment ?? string.Empty, Small = true, Wrap = true },
    ];
    /// <summary>
    /// Columns for the changed-line table; a line with IsLineAdd set shows as "Active", any other
    /// as "Voided".
    /// </summary>
    private static readonly SectionColumn<PaymentChangeSumDto>[] _lineCols =
    [
        SectionColumn<PaymentChangeSumDto>.Date("Date", x => x.Created.DateTime),
        SectionColumn<PaymentChangeSumDto>.Text("Payment", x => x.Payment),
        SectionColumn<PaymentChangeSumDto>.Text("Status", x => x.IsLineAdd ? "Active" : "Voided"),
        SectionColumn<PaymentChangeSumDto>.Num("Amount", x => x.ReceivedAtChange),
        SectionColumn<PaymentChangeSumDto>.Num("Tip", x => x.TipAtChange),
    ];

    /// <summary>
    /// Only a new instance of this object causes the lists to be rebuilt (see OnParametersSet).
    /// </summary>
    [Parameter, EditorRequired] public CustomReportResponse Report { get; set; } = default!;
    /// <summary>
    /// When set, rows do not open orders and no link caption is shown (see OpensOrders).
    /// </summary>
    [Parameter] public string? Site { get; set; }
    [Inject] private IDialogService Dialog { get; set; } = default!;

    /// <summary>
    /// The three lists below are filled only by Build and read by rendering and Tiles; they start
    /// empty so an early render shows the empty-state alert.
    /// </summary>
    private List<Change> _changes = [];
    private List<PaymentChangeSumDto> _lines = [];
    private List<ReportCharts.BarData> _charts = [];

    /// <summary>A changed payment record with its changed line count and changed amount.</summary>
    private sealed record Change(PaymentChangeSumDto Row, decimal Qty, decimal Changed);
    /// <summary>A parent change groups its lines by identity, not order-header identity (two changes can share a header).</summary>
    private static object ByChange(PaymentChangeSumDto x) => x.ParentId ?? Guid.Empty;
    /// <summary>
    /// Every line in a group shares one parent, so the first line's parent timestamp, receipt and
    /// table stand for the whole group.
    /// </summary>
    private static string GroupTitle(IReadOnlyList<PaymentChangeSumDto> g) =>
        $"{g[0].ParentCreated.DateTime:G} · Order {g[0].Receipt} · {g[0].ReceiptTable}";

    protected override void OnParametersSet()
    {
        // Reference check skips rebuilding when the parent re-renders with the same report object;
        // a new instance, even with equal content, rebuilds.
        if (ReferenceEquals(Report, _built)) return;
        _built = Report;
        // A null report clears _built but keeps the old lists; nothing is drawn then, because
        // rendering also checks for null.
        if (Report is not null) Build(Report);
    }

    private CustomReportResponse? _built;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The header always shows for a report, even when it has no changes.
        if (Report is not null)
        {
            __builder.OpenComponent<ReportHeader>(0);
            __builder.AddComponentParameter(1, "Report", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Report));
            __builder.AddComponentParameter(2, "Site", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Site));
            __builder.CloseComponent();

            // The alert replaces the whole frame only when both lists are empty; otherwise each
            // table below appears only when its own list has rows.
            if (_changes.Count == 0 && _lines.Count == 0)
            {
                __builder.OpenComponent<MudBlazor.MudAlert>(3);
                __builder.AddComponentParameter(4, "Severity", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(MudBlazor.Severity.Info));
                __builder.AddComponentParameter(5, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(MudBlazor.Variant.Outlined));
                __builder.AddComponentParameter(6, "Class", "mt-3");
                __builder.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(8, "No payment changes for this period.");
                }
                ));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<ReportFrame>(9);
                __builder.AddComponentParameter(10, "Report", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Report));
                __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<ReportTiles>(12);
                    __builder2.AddComponentParameter(13, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Tiles()));
                    __builder2.CloseComponent();

                    if (_changes.Count > 0)
                    {
                        __builder2.OpenComponent<SectionTable<PaymentChangeWebView.Change>>(14);
                        __builder2.AddComponentParameter(15, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck($"Payment Changes ({_changes.Count})"));
                        __builder2.AddComponentParameter(16, "Caption", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(LinkCaption));
                        __builder2.AddComponentParameter(17, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<PaymentChangeWebView.Change>>(_changes));
                        __builder2.AddComponentParameter(18, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<SectionColumn<PaymentChangeWebView.Change>>>(_changeCols));
                        __builder2.AddComponentParameter(19, "Above", ChartGrid);
                        __builder2.AddComponentParameter(20, "Virtualize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                        // Row clicks go through Link, so when Site is set the callback is empty
                        // and clicking does nothing.
                        __builder2.AddComponentParameter(21, "RowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<PaymentChangeWebView.Change>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<PaymentChangeWebView.Change>(this, this.Link<PaymentChangeWebView.Change>(new Func<PaymentChangeWebView.Change, Task>((PaymentChangeWebView.Change x) => OpenOrderAsync(x.Row))))));
                        __builder2.AddComponentParameter(22, "IndexLabel", "Payment Changes");
                        __builder2.AddComponentParameter(23, "IndexBy", (Func<PaymentChangeWebView.Change, string>)((PaymentChangeWebView.Change x) => x.Row.Receipt));
                        __builder2.CloseComponent();
                    }
                    if (_lines.Count > 0)
                    {
                        __builder2.OpenComponent<SectionTable<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>>(24);
                        __builder2.AddComponentParameter(25, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck($"Payment Change Details ({_lines.Count})"));
                        __builder2.AddComponentParameter(26, "Caption", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(LinkCaption));
                        __builder2.AddComponentParameter(27, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>>(_lines));
                        __builder2.AddComponentParameter(28, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<SectionColumn<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>>>(_lineCols));
                        // Lines are grouped per parent change with per-group totals; a line
                        // without a ParentId would fall under the Guid.Empty key, though Build
                        // keeps only lines that have one.
                        __builder2.AddComponentParameter(29, "GroupBy", (Func<PaymentChangeSumDto, object>)ByChange);
                        __builder2.AddComponentParameter(30, "GroupTitle", (Func<IReadOnlyList<PaymentChangeSumDto>, string>)GroupTitle);
                        __builder2.AddComponentParameter(31, "GroupTotals", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
                        __builder2.AddComponentParameter(32, "RowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>(this, this.Link<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto>(new Func<PaymentChangeSumDto, Task>(OpenOrderAsync)))));
                        __builder2.AddComponentParameter(33, "IndexLabel", "Payment Changes Details");
                        __builder2.AddComponentParameter(34, "IndexBy", (Func<JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto, string>)((JalsaLix.Waiter.Shared.Models.PaymentChangeSumDto x) => x.Receipt));
                        __builder2.CloseComponent();
                    }
                }
                ));
                __builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// Passed to the first table as content shown above it, so the chart appears only when that
    /// table does.
    /// </summary>
    private RenderFragment ChartGrid => __builder2 =>
    {
        __builder2.OpenComponent<ReportChartGrid>(35);
        __builder2.AddComponentParameter(36, "Charts", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck((IReadOnlyList<ReportCharts.BarData>)_charts));
        __builder2.CloseComponent();
    };

    private void Build(CustomReportResponse r)
    {
        // Rows with no ParentId are changed payment records; rows with a ParentId are their
        // individual changed lines.
        var lines = r.Section<PaymentChangeSumDto>("PaymentChangeSums");
        // Lines are matched to a record by the (Receipt, ParentCreated) pair, not by ParentId.
        var byOrder = lines.Where(x => x.ParentId is not null).ToLookup(x => (x.Receipt, x.ParentCreated));
        _changes = lines.Where(x => x.ParentId is null)
            .Select(x =>
            {
                // Example: a record for receipt 1001 at time T with two matching lines whose
                // ReceivedAtChange are 5 and -3 gives Qty 2 and Changed 2. With no matching lines,
                // the record's own LinesQty and ChangedAmount are used.
                var fromLines = byOrder[(x.Receipt, x.ParentCreated)].ToList();
                return fromLines.Count > 0
                    ? new Change(x, fromLines.Count, fromLines.Sum(l => l.ReceivedAtChange))
                    : new Change(x, x.LinesQty, x.ChangedAmount);
            }).ToList();
        // Sorted by the parent's timestamp so the grouped second table lists parent changes
        // chronologically.
        _lines = lines.Where(x => x.ParentId is not null).OrderBy(x => x.ParentCreated.DateTime).ToList();
        // Counts changed records per UserId; the label comes from the first record's User name in
        // each group.
        var byEmployee = _changes.GroupBy(x => x.Row.UserId)
            .Select(g => (g.First().Row.User, (decimal)g.Count()));
        // OfType drops a null result from Ranked, so the chart list can end up empty rather than
        // holding null.
        _charts = [.. new[] { ReportCharts.Ranked("10 Most Frequent Employees", "Changes", byEmployee) }.OfType<ReportCharts.BarData>()];
    }

    private IEnumerable<(string, string)> Tiles()
    {
        // Changes and Lines count the two lists separately; a record whose figures come from its
        // own fields adds nothing to Lines.
        yield return ("Changes", _changes.Count.ToString());
        yield return ("Lines", _lines.Count.ToString());
        // Sums the derived Changed values, so it agrees with the first table's amount column, not
        // necessarily with the records' ChangedAmount fields.
        yield return ("Changed Amount", _changes.Sum(x => x.Changed).ToString("N2"));
        // Distinct counts treat a null ReceiptId or UserId as one more distinct value.
        yield return ("Orders", _changes.Select(x => x.Row.ReceiptId).Distinct().Count().ToString());
        yield return ("Employees", _changes.Select(x => x.Row.UserId).Distinct().Count().ToString());
    }

    /// <summary>The on-screen caption — shown only where rows actually open their order.</summary>
    private bool OpensOrders => Site is null;
    /// <summary>
    /// Null hides the caption on both tables.
    /// </summary>
    private string? LinkCaption => OpensOrders ? "A row opens its order." : null;
    /// <summary>
    /// A default EventCallback carries no delegate, which disables row opening when Site is set.
    /// </summary>
    private EventCallback<T> Link<T>(Func<T, Task> open) => OpensOrders ? EventCallback.Factory.Create(this, open) : default;

    private async Task OpenOrderAsync(PaymentChangeSumDto row)
    {
        // Rows without a usable receipt id are ignored silently instead of opening an empty
        // dialog.
        if (row.ReceiptId is not { } id || id == Guid.Empty) return;
        var parameters = new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, id },
            { x => x.ReceiptNumber, row.Receipt },
        };
        // The dialog gets both the id, used to load the order, and the receipt number, which is
        // also used in the title.
        await Dialog.ShowAsync<ReceiptDialog>("Order #" + row.Receipt, parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true });
    }
}
