using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Ticket History: the kitchen tickets the tills sent over the dates chosen, newest first. A row
/// opens the ticket: its items, its slip and the receipt it was rung from.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/kitchen-tickets")]
public sealed class TicketHistory : HistoryListPage<KTicket_Api>
{
    protected override string Title => "Ticket History";
    protected override List<BreadcrumbItem> Trail => Crumbs.TicketHistory();
    protected override string GridId => "kitchen-tickets";
    protected override (string One, string Many) Noun => ("ticket", "tickets");

    protected override List<EntityColumn<KTicket_Api>> AllColumns() =>
    [
        EntityColumn<KTicket_Api>.Text("number", "Ticket", t => t.ticket_number),
        EntityColumn<KTicket_Api>.Date("sent", "Sent", t => VenueTime.FromUnix(t.sent), format: "g"),
        EntityColumn<KTicket_Api>.Text("type", "Type", t => t.type),
        EntityColumn<KTicket_Api>.Text("status", "Status", t => t.status),
        EntityColumn<KTicket_Api>.Text("kitchen", "Kitchen", t => t.devgroup_name),
        EntityColumn<KTicket_Api>.Text("order", "Order #", t => t.receipt_number),
        EntityColumn<KTicket_Api>.Int("pos", "POS #", t => t.created_cr_nr, defaultVisible: false),
        EntityColumn<KTicket_Api>.Text("bumped", "Bumped by", t => t.bumped_user_name, defaultVisible: false),
        EntityColumn<KTicket_Api>.Num("total", "Order total", t => t.receipt_total, defaultVisible: false),
    ];

    /// <summary>The ticket list takes its span as unix times: from the first day's start to the
    /// last day's end.</summary>
    protected override Task<ApiResult<PagedResult_Api<KTicket_Api>>> FetchAsync(DateTime? from, DateTime? to, string? search,
        GridSort? sort, int pageIndex, int pageSize) => Api.GetKitchenTicketsAsync(new KTicketListRequest_Api
        {
            FromFinalized = from is { } f ? (ulong)VenueTime.ToUnix(f.Date) : null,
            ToFinalized = to is { } t ? (ulong)VenueTime.ToUnix(t.Date.AddDays(1)) - 1 : null,
            PageIndex = pageIndex,
            PageSize = pageSize,
        });

    protected override Task OpenAsync(KTicket_Api t) => Dialog.ShowAsync<KTicketDialog>($"Kitchen ticket {t.ticket_number}",
        new DialogParameters<KTicketDialog> { { x => x.TicketId, t.ticket_id } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true });
}
