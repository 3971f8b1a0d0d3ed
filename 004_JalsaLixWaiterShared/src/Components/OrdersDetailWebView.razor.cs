/*
 * Turns a custom report's "ItemSums" section into one table row per order, grouping item lines by
 * receipt id and sorting orders by finalized time. Rows are rebuilt only when a different Report
 * instance arrives. Summary tiles total the order-level figures, and the shared column set shows
 * order fields next to stacked per-line cells. Rows open a receipt dialog only when no Site is
 * set.
 */
using System.Globalization;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public partial class OrdersDetailWebView
{
    private List<OrderRow> _orders = [];
    private CustomReportResponse? _built;
    private int _eods;

    [Parameter, EditorRequired] public CustomReportResponse? Report { get; set; }
    [Parameter] public string? Site { get; set; }

    protected override void OnParametersSet()
    {
        // Compares references, not contents, so a new report object with equal data still rebuilds
        // and re-renders with the same instance skip the work.
        if (ReferenceEquals(Report, _built))
            return;
        _built = Report;
        if (Report is not null)
            Build(Report);
    }

    // One row per order, built once: the row is the sale, the line tables carry its lines.
    private void Build(CustomReportResponse r)
    {
        // The group's first line supplies the order totals, while every line in the group is kept,
        // sorted by DisplayWeight, for the line columns.
        _orders = r.Section<OrderItemSumDto>("ItemSums")
            .GroupBy(x => x.ReceiptId)
            .Select(g => new OrderRow(
                g.First(),
                [.. g.OrderBy(x => x.DisplayWeight)],
                EodOf(g.First().Receipt)))
            .OrderBy(o => o.Order.FinalizedSent)
            .ToList();
        // A null EoD counts as one distinct value, so orders with and without an EoD give two.
        _eods = _orders.Select(x => x.Eod).Distinct().Count();
    }

    /// <summary>
    /// Reads the digits before the first colon, so "12:34" gives 12. NumberStyles.None rejects
    /// signs and spaces, so "-1:2" or a null receipt gives null.
    /// </summary>
    private static int? EodOf(string? number)
        => int.TryParse(number?.Split(':')[0], NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : null;

    private IEnumerable<(string Label, string Value)> Tiles()
    {
        var net = _orders.Sum(x => x.Order.NetSales);
        yield return ("Orders", _orders.Count.ToString());
        yield return ("Sales excl VAT", _orders.Sum(x => x.Order.SalesExclVat).ToString("N2"));
        yield return ("VAT", _orders.Sum(x => x.Order.Vat).ToString("N2"));
        yield return ("Net Sales", net.ToString("N2"));
        yield return ("Discounts", _orders.Sum(x => x.Order.Discounts).ToString("N2"));
        yield return ("Avg / order", (net / _orders.Count).ToString("N2"));
    }

    private bool OpensOrders => Site is null;
    private string? LinkCaption => OpensOrders ? "A row opens its order." : null;
    /// <summary>
    /// A default EventCallback carries no delegate, so with a Site set, clicking a row does
    /// nothing.
    /// </summary>
    private EventCallback<T> Link<T>(Func<T, Task> open) => OpensOrders ? EventCallback.Factory.Create(this, open) : default;

    [Inject] private IDialogService Dialog { get; set; } = null!;

    private async Task OpenOrderAsync(OrderRow row)
    {
        // An empty receipt id has no receipt to load, so no dialog is opened.
        if (row.Order.ReceiptId == Guid.Empty)
            return;
        await Dialog.ShowAsync<ReceiptDialog>($"Order #{row.Order.Receipt}", new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, row.Order.ReceiptId },
            { x => x.ReceiptNumber, row.Order.Receipt },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }

    /// <summary>
    /// Newlines inside a value become spaces so that each line fills one row of the stacked cell
    /// and stays level with the Qty and Total cells. Sorting uses only the first line.
    /// </summary>
    private static SectionColumn<OrderRow> LineText(string label, Func<OrderItemSumDto, string?> get)
        => new()
        {
            Label = label,
            Sort = x => get(x.Lines[0]) ?? "",
            Display = x => string.Join("\n", x.Lines.Select(l => get(l)?.Replace('\n', ' '))),
            MultiLine = true,
        };

    /// <summary>
    /// Sorts on the sum over lines. For example, quantities 2 and 1.5 display as "2\n1.5" and sort
    /// as 3.5.
    /// </summary>
    private static SectionColumn<OrderRow> LineNum(string label, Func<OrderItemSumDto, decimal> get, string format)
        => new()
        {
            Label = label,
            Sort = x => x.Lines.Sum(get),
            Display = x => string.Join("\n", x.Lines.Select(l => get(l).ToString(format))),
            RightAlign = true,
            MultiLine = true,
        };

    private sealed record OrderRow(OrderItemSumDto Order, IReadOnlyList<OrderItemSumDto> Lines, int? Eod);

    // Only when this page holds several EoDs.
    private static readonly Func<OrderRow, string?> ByEod = x => x.Eod is { } n ? $"EOD #{n}" : null;
    /// <summary>
    /// Orders without an EoD sort as 0, ahead of any numbered EoD.
    /// </summary>
    private static readonly Func<OrderRow, object?> EodOrder = x => x.Eod ?? 0;

    private static readonly SectionColumn<OrderRow>[] _cols =
    [
        SectionColumn<OrderRow>.Text("Order", x => x.Order.Receipt),
        SectionColumn<OrderRow>.Date("Date", x => x.Order.Finalized?.DateTime),
        SectionColumn<OrderRow>.Num("Sales excl Vat", x => x.Order.SalesExclVat, "N2"),
        SectionColumn<OrderRow>.Num("VAT", x => x.Order.Vat, "N2"),
        SectionColumn<OrderRow>.Num("Net Sales", x => x.Order.NetSales, "N2"),
        SectionColumn<OrderRow>.Num("Discounts", x => x.Order.Discounts, "N2"),
        LineText("Item", l => l.Item),
        LineNum("Qty", l => l.Qty, "0.###"),
        LineNum("Total", l => l.Total, "N2"),
    ];
}
