/*
 * Renders the item transfers of a custom report. It shows a header, then either a notice when
 * there are no rows, or a frame holding summary tiles, a per-employee bar chart and a virtualized
 * grid. OnParametersSet rebuilds the rows, chart data and row-click callback only when a different
 * report object arrives. BuildRenderTree then reads that cached state on every render. A row click
 * opens the receipt dialog for the order it came from or went to, and asks which one when both
 * exist and differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

using static ReportCharts;

/// <summary>The Items Transfer section, tiles + chart grid + full grid.</summary>
public class ItemsTransferWebView : ComponentBase
{
    /// <summary>
    /// While null, nothing at all is rendered, not even the header.
    /// </summary>
    [Parameter, EditorRequired] public CustomReportResponse? Report { get; set; }

    /// <summary>The running store name. Set in the branches view, null in one store.</summary>
    [Parameter] public string? Site { get; set; }

    [Inject] private IDialogService Dialog { get; set; } = default!;

    /// <summary>
    /// Holds the "TransferSums" rows. An empty list makes the render show the notice instead of the
    /// frame.
    /// </summary>
    private IReadOnlyList<SecLogSumDto> _rows = Array.Empty<SecLogSumDto>();
    private List<BarData> _charts = [];
    /// <summary>
    /// The report instance the cached rows and charts came from, compared by reference rather than
    /// by content.
    /// </summary>
    private CustomReportResponse? _built;

    /// <summary>
    /// True when at least one row carries a from or to receipt id, so some click could open an
    /// order.
    /// </summary>
    private bool _opens;
    private EventCallback<SecLogSumDto> _rowClick;

    /// <summary>
    /// Needs both an openable row and a null Site, so the branches view never gets the caption or
    /// row clicks.
    /// </summary>
    private bool Opens => _opens && Site == null;

    // The charts shown above the grid.
    private RenderFragment ChartGrid => builder =>
    {
        // Passed to the table as Above, so the chart grid renders above the rows inside the table
        // section.
        builder.OpenComponent<ReportChartGrid>(24);
        builder.AddComponentParameter(25, "Charts", _charts);
        builder.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Report == null) return;

        builder.OpenComponent<ReportHeader>(0);
        builder.AddComponentParameter(1, "Report", Report);
        builder.AddComponentParameter(2, "Site", Site);
        builder.CloseComponent();

        // With no rows it returns after the notice, so the frame, tiles and grid are skipped.
        if (_rows.Count == 0)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Info);
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Class", "mt-3");
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
                content.AddContent(8, "No item transfers for this period.")));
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

            content.OpenComponent<SectionTable<SecLogSumDto>>(15);
            content.AddComponentParameter(16, "Title", $"Items Transfer ({_rows.Count})");
            content.AddComponentParameter(17, "Caption", Opens ? "A row opens its order (from or to)." : null);
            content.AddComponentParameter(18, "Items", _rows);
            content.AddComponentParameter(19, "Columns", (IReadOnlyList<SectionColumn<SecLogSumDto>>)_cols);
            content.AddComponentParameter(20, "Above", ChartGrid);
            content.AddComponentParameter(21, "Virtualize", true);
            content.AddComponentParameter(22, "MaxHeight", "70vh");
            // A default callback leaves the table rows without a click handler.
            content.AddComponentParameter(23, "RowClick", Opens ? _rowClick : default(EventCallback<SecLogSumDto>));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // A parent re-render that passes the same report object keeps the cached rows, charts and
        // callback.
        if (ReferenceEquals(Report, _built)) return;
        _built = Report;
        if (Report != null) Build(Report);
    }

    private void Build(CustomReportResponse r)
    {
        _rows = r.Section<SecLogSumDto>("TransferSums");

        // The hint is said only where a row opens. In the branch view the row is not clickable, so the hint is not said.
        _opens = _rows.Any(x => x.FromReceiptId != null || x.ToReceiptId != null);
        _rowClick = _opens ? EventCallback.Factory.Create<SecLogSumDto>(this, OpenOrderAsync) : default;

        // Counts rows per UserId and labels each group with its first row's User. For example,
        // three rows by one user give that user a value of 3.
        var byPerson = _rows.GroupBy(x => x.UserId).Select(g => (g.First().User, (decimal)g.Count()));

        // OfType drops a null result from Ranked, so the chart list can end up empty.
        _charts = new[] { Ranked("10 Most Frequent Employees", "Transfers", byPerson, false, 10) }.OfType<BarData>().ToList();
    }

    /// <summary>
    /// Each tile counts distinct values. For example, rows with From "12", "12" and "15" give From
    /// Orders 2.
    /// </summary>
    private IEnumerable<(string Label, string Value)> Tiles()
    {
        yield return ("Transfers", _rows.Count.ToString());
        yield return ("From Orders", _rows.Select(x => x.From).Distinct().Count().ToString());
        // Uses the To helper, so a moved row counts the order named in its detail.
        yield return ("To Orders", _rows.Select(To).Distinct().Count().ToString());
        yield return ("Employees", _rows.Select(x => x.UserId).Distinct().Count().ToString());
    }

    // A row with one order, or the same order on both sides, opens it at once. With two orders the question asks once, with a button for each.
    private async Task OpenOrderAsync(SecLogSumDto row)
    {
        var from = row.FromReceiptId;
        var to = row.ToReceiptId;

        // The ids are compared, not the numbers, so only genuinely different receipts prompt a
        // choice.
        if (from != null && to != null && from != to)
        {
            var moved = MovedOn(row);
            var pick = await Dialog.ShowMessageBoxAsync(
                "Open which order?",
                $"{row.Item}: from order {row.From} to order {To(row)}." + (moved ? $" Now in order {row.To}." : ""),
                $"From {row.From}",
                $"{(moved ? "Now in" : "To")} {row.To}",
                cancelText: "Cancel");

            // True is the first (from) button, false the second (to) button, and null means
            // Cancel, which opens nothing.
            if (pick == true)
            {
                await ShowOrderAsync(from.Value, row.From);
            }
            else if (pick == false)
            {
                await ShowOrderAsync(to.Value, row.To);
            }
        }
        else if (from != null)
        {
            await ShowOrderAsync(from.Value, row.From);
        }
        else if (to != null)
        {
            await ShowOrderAsync(to.Value, row.To);
        }
    }

    private async Task ShowOrderAsync(Guid id, string number)
    {
        var p = new DialogParameters<ReceiptDialog> {
            { x => x.ReceiptId, id },
            { x => x.ReceiptNumber, number }
        };
        var o = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
        await Dialog.ShowAsync<ReceiptDialog>($"Order #{number}", p, o);
    }

    /// <summary>
    /// True when the detail's first item differs from the row's To. The row's To is then shown as
    /// where the item is now.
    /// </summary>
    private static bool MovedOn(SecLogSumDto x)
        => x.Moved() is { } m && m.Item1 != x.To;

    // The order named in the detail when it moved on, else the order named in the row, so a row with no detail still shows one order.
    private static string To(SecLogSumDto x) => x.Moved()?.To ?? x.To;
    private static string FromTable(SecLogSumDto x) => x.Moved()?.FromTable ?? x.FromTable;
    private static string ToTable(SecLogSumDto x) => x.Moved()?.ToTable ?? x.ToTable;

    /// <summary>
    /// Shared by every instance. The To and table columns read the detail through the helpers
    /// above. The Comment column maps null to an empty string for both sorting and display.
    /// </summary>
    private static readonly SectionColumn<SecLogSumDto>[] _cols =
    [
        SectionColumn<SecLogSumDto>.Date("Date", x => x.Created?.DateTime),
        SectionColumn<SecLogSumDto>.Text("Employee", x => x.User),
        SectionColumn<SecLogSumDto>.Text("Item", x => x.Item),
        SectionColumn<SecLogSumDto>.Text("Qty, Amount", x => x.QtyAmount),
        SectionColumn<SecLogSumDto>.Text("From Order #", x => x.From),
        SectionColumn<SecLogSumDto>.Text("To Order #",   To),
        SectionColumn<SecLogSumDto>.Text("From Tab/Table", FromTable),
        SectionColumn<SecLogSumDto>.Text("To Tab/Table",   ToTable),
        SectionColumn<SecLogSumDto>.Text("Manager Empl", x => x.Manager),
        new() {
            Label = "Comment", Sort = x => x.Comment ?? string.Empty, Display = x => x.Comment ?? string.Empty,
            Small = true, Wrap = true
        }
    ];
}
