/*
 * Loads one page of finalized orders from the history endpoint, filtered by whichever of four
 * optional ids are set, and renders it as a clickable table with a summary line and an optional
 * pager. The lifecycle hooks compare a tuple of the four ids with the last loaded one and call
 * LoadAsync for page 0 only when it differs, while the pager calls LoadAsync with other page
 * indexes. LoadAsync writes the shared _loading, _result, _notSupported and _error fields.
 * BuildRenderTree reads them and draws one state, checking in this order: spinner, unsupported
 * notice, error, empty text, then the table. Clicking a row passes its id and number to a receipt
 * dialog.
 */
using System.Linq;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A read-only list of finalized orders for an optional cashup, clock-in, EOD or counter session.
///
/// It calls /history/orders itself and shows a notice instead of the list when the server answers
/// 404 (the site's POS cannot serve this request). The amount in the header is the total of the
/// rows shown; the full orders count sits beside it. Paged at 50 by default, so the pager appears
/// only past a page. Clicking a row opens that receipt.
/// </summary>
public class HistoryOrdersList : ComponentBase
{
    [Parameter] public Guid? CashupId { get; set; }
    [Parameter] public Guid? ClockinId { get; set; }
    [Parameter] public Guid? EodId { get; set; }
    [Parameter] public Guid? SessionId { get; set; }
    [Parameter] public string? EmptyText { get; set; }

    /// <summary>
    /// Sent as the request's page size, and also compared with the total count to decide whether
    /// the pager is drawn.
    /// </summary>
    [Parameter] public int PageSize { get; set; } = 50;
    private bool _loading = true;
    private PagedResult_Api<Receipt_Api>? _result;
    private bool _notSupported;
    private string? _error;

    /// <summary>
    /// Holds the filter ids of the last load, so a parent re-render that passes the same ids does
    /// not send another request.
    /// </summary>
    private (Guid?, Guid?, Guid?, Guid?) _loadedKey;

    /// <summary>
    /// The first page is loaded on init, and again whenever the cashup, clock-in, EOD or session id changes.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        // Storing the key here matters because OnParametersSetAsync also runs after the first
        // initialization; it then finds no change, so the first page is not fetched twice.
        _loadedKey = (CashupId, ClockinId, EodId, SessionId);
        return LoadAsync(0);
    }

    protected override Task OnParametersSetAsync()
    {
        var key = (CashupId, ClockinId, EodId, SessionId);
        // Value-tuple equality compares each of the four ids, so changing any one of them,
        // including to or from null, counts as a new key.
        if (key == _loadedKey) return Task.CompletedTask;
        _loadedKey = key;
        return LoadAsync(0);
    }

    private async Task LoadAsync(int page)
    {
        _loading = true;
        _error = null;
        // All four ids are sent as given, and a negative page index from any caller is clamped to
        // 0.
        var r = await Api.GetHistoryOrdersAsync(new HistoryOrdersRequest_Api
        {
            cashup_id = CashupId,
            clockin_id = ClockinId,
            eod_id = EodId,
            session_id = SessionId,
            PageIndex = page < 0 ? 0 : page,
            PageSize = PageSize,
        });
        _loading = false;
        // A 404 is treated as the endpoint being unavailable rather than as an error, and the
        // method returns before _result or _error is touched.
        if (r.HttpStatus == 404) { _notSupported = true; return; }
        // A success with a null value falls through to the error branch. A 403 gets a fixed
        // permission message; otherwise the server's error text is used, or a generic message if
        // that text is null.
        if (r.Success && r.Value != null) _result = r.Value;
        else _error = r.HttpStatus == 403 ? "You do not have permission to view this." : r.Error ?? "Couldn't load the orders.";
    }

    /// <summary>Opens one order from history in the receipt dialog.</summary>
    private async Task OpenAsync(Receipt_Api r)
    {
        var parameters = new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, r.receipt_id },
            { x => x.ReceiptNumber, r.receipt_number },
        };
        await Dialog.ShowAsync<ReceiptDialog>($"Receipt #{r.receipt_number}", parameters, new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
        });
    }

    [Inject] private IDialogService Dialog { get; set; } = default!;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only one of the states below is drawn, because each branch returns after rendering its
        // block.
        if (_loading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-center pa-4");
            builder.OpenComponent<MudProgressCircular>(2);
            builder.AddComponentParameter(3, "Indeterminate", true);
            builder.AddComponentParameter(4, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_notSupported)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "Variant", Variant.Outlined);
            builder.AddComponentParameter(8, "Dense", true);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                content.AddContent(10, "This needs a POS update at this site.")));
            builder.CloseComponent();
            return;
        }

        if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(11);
            builder.AddComponentParameter(12, "Error", _error);
            builder.AddComponentParameter(13, "Dense", true);
            // Retry always reloads page 0 with the current ids, whatever page had been shown.
            builder.AddComponentParameter(14, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
            return;
        }

        var items = _result?.Items;
        // A missing result and a page with zero rows both show EmptyText, falling back to "No
        // orders." when it is null.
        if (items == null || items.Count <= 0)
        {
            builder.OpenComponent<MudText>(15);
            builder.AddComponentParameter(16, "Typo", Typo.body2);
            builder.AddComponentParameter(17, "Style", "opacity:.75;");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
                content.AddContent(19, EmptyText ?? "No orders.")));
            builder.CloseComponent();
            return;
        }

        // Non-null here, because the check above returned when Items was null.
        var result = _result!;

        builder.OpenComponent<MudText>(20);
        builder.AddComponentParameter(21, "Typo", Typo.button);
        builder.AddComponentParameter(22, "Class", "mb-1 d-block");
        // The count is the server's total across all pages, while the amount sums only the rows on
        // this page. For example, 120 orders with 50 rows shown reads "120 orders · …", followed
        // by the page sum and " on this page". A single order reads "1 order · " plus its total,
        // with no suffix.
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(24, result.TotalCount);
            content.AddContent(25, " order");
            content.AddContent(26, result.TotalCount == 1 ? "" : "s");
            content.AddMarkupContent(27, " · ");
            content.AddContent(28, result.Items.Sum(r => r.receipt_total).ToString("N2"));
            content.AddContent(29, result.TotalCount > result.Items.Count ? " on this page" : "");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSimpleTable>(31);
        builder.AddComponentParameter(32, "Dense", true);
        builder.AddComponentParameter(33, "Hover", true);
        builder.AddComponentParameter(34, "Striped", true);
        builder.AddComponentParameter(35, "Style", "overflow-x:auto;");
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(table =>
        {
            table.AddMarkupContent(37, "<thead><tr><th>#</th><th>Finalized</th><th style=\"text-align:right;\">Total</th><th>Type</th><th>Status</th><th>Table</th><th>Closed by</th></tr></thead>");
            table.OpenElement(38, "tbody");
            foreach (var row in result.Items)
            {
                table.OpenElement(39, "tr");
                table.AddAttribute(40, "style", "cursor:pointer;");
                // The foreach variable is a fresh binding on each iteration, so each row's handler
                // opens its own receipt.
                table.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(row)));

                table.OpenElement(42, "td");
                table.AddAttribute(43, "style", "white-space:nowrap;");
                // Shows receipt_number when present, and otherwise receipt_nr converted with
                // ToString; the cell is empty if both are null.
                table.AddContent(44, row.receipt_number ?? row.receipt_nr?.ToString());
                table.CloseElement();

                table.OpenElement(46, "td");
                table.AddAttribute(47, "style", "white-space:nowrap;");
                // Passes "g" as the format and "—" as the fallback text to VenueTime.Fmt.
                table.AddContent(48, VenueTime.Fmt(row.receipt_finalized, "g", "—"));
                table.CloseElement();

                table.OpenElement(50, "td");
                table.AddAttribute(51, "style", "text-align:right;");
                table.AddContent(52, row.receipt_total.ToString("N2"));
                table.CloseElement();

                table.OpenElement(54, "td");
                table.AddContent(55, row.receipt_type_name);
                table.CloseElement();

                table.OpenElement(57, "td");
                table.AddContent(58, row.receipt_status_name);
                table.CloseElement();

                table.OpenElement(60, "td");
                table.AddContent(61, row.receipt_desk);
                table.CloseElement();

                table.OpenElement(63, "td");
                table.AddContent(64, row.receipt_user_name);
                table.CloseElement();

                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();

        // The pager appears only when more orders exist than fit on one page, for example 51
        // orders with the default size of 50.
        if (result.TotalCount > PageSize)
        {
            builder.OpenComponent<EntityPager>(65);
            builder.AddComponentParameter(66, "PageIndex", result.PageIndex);
            builder.AddComponentParameter(67, "PageSize", PageSize);
            builder.AddComponentParameter(68, "TotalCount", result.TotalCount);
            builder.AddComponentParameter(69, "Disabled", _loading);
            // The pager's new page index goes straight to LoadAsync, which fetches that page with
            // the current ids.
            builder.AddComponentParameter(70, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
            builder.CloseComponent();
        }
    }
}
