using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Order History: the venue's receipts over the dates chosen, or the one a search names (its
/// number, EOD:POS:number or id). A row opens the receipt, where it is printed again, re-sent to
/// the kitchen or invoiced, and its kitchen tickets and print jobs open.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/receipts")]
public sealed class OrderHistory : HistoryListPage<Receipt_Api>
{
    protected override string Title => "Order History";
    protected override List<BreadcrumbItem> Trail => Crumbs.OrderHistory();
    protected override string GridId => "receipts";
    protected override (string One, string Many) Noun => ("order", "orders");
    protected override GridSort? FirstSort => new(Receipt_Api.SortFields.receipt_created, Desc: true);
    protected override string? SearchLabel => "Order number";

    protected override List<EntityColumn<Receipt_Api>> AllColumns() =>
    [
        EntityColumn<Receipt_Api>.Text("number", "Order #", r => r.receipt_number, Receipt_Api.SortFields.receipt_nr),
        EntityColumn<Receipt_Api>.Date("created", "Opened", r => VenueTime.FromUnix(r.receipt_created), Receipt_Api.SortFields.receipt_created, "g"),
        EntityColumn<Receipt_Api>.Date("finalized", "Closed", r => VenueTime.FromUnix(r.receipt_finalized), Receipt_Api.SortFields.receipt_finalized, "g"),
        EntityColumn<Receipt_Api>.Text("status", "Status", r => r.receipt_status_name),
        EntityColumn<Receipt_Api>.Text("type", "Type", r => r.receipt_type_name, defaultVisible: false),
        EntityColumn<Receipt_Api>.Text("table", "Table", r => r.receipt_desk),
        EntityColumn<Receipt_Api>.Text("employee", "Employee", r => r.receipt_user_name),
        EntityColumn<Receipt_Api>.Int("guests", "Guests", r => r.receipt_guests, defaultVisible: false),
        EntityColumn<Receipt_Api>.Int("eod", "EOD #", r => r.receipt_eod_nr, defaultVisible: false),
        EntityColumn<Receipt_Api>.Num("total", "Total", r => r.receipt_total, Receipt_Api.SortFields.receipt_total),
    ];

    protected override Task<ApiResult<PagedResult_Api<Receipt_Api>>> FetchAsync(DateTime? from, DateTime? to, string? search,
        GridSort? sort, int pageIndex, int pageSize)
    {
        var request = new ReceiptListRequest_Api { SortBy = sort?.Field, SortDesc = sort?.Desc == true, PageIndex = pageIndex, PageSize = pageSize };
        // A search finds its receipt on any date, so the dates are left out; words have no field
        // in the receipt list and leave the dates as they are.
        var q = SmartSearch.Parse(search);
        if (q.IsEmpty || q.SearchText is not null)
        {
            request.FromDate = from;
            request.ToDate = to;
        }
        else
        {
            request.NumberEodNr = q.NumberEodNr;
            request.NumberCrNr = q.NumberCrNr;
            request.NumberNr = q.NumberNr;
            request.SearchGuid = q.SearchGuid;
            request.SearchNumber = q.SearchNumber;
        }
        return Api.GetReceiptsAsync(request);
    }

    protected override Task OpenAsync(Receipt_Api r) => Dialog.ShowAsync<ReceiptDialog>($"Receipt #{r.receipt_number}",
        new DialogParameters<ReceiptDialog> { { x => x.ReceiptId, r.receipt_id }, { x => x.ReceiptNumber, r.receipt_number } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
}
