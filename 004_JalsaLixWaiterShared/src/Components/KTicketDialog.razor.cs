using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One kitchen ticket in full: what goes on the ticket and the slip that actually printed.
/// The slip text carries the customer details, so it needs the personal-data permission.
/// </summary>
public partial class KTicketDialog : ComponentBase
{
    /// <summary>Set by MudDialog; we call Close on it to dismiss this dialog.</summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    /// <summary>
    /// Required; the load runs once on init, so later changes are not reloaded.
    /// </summary>
    [Parameter] public Guid TicketId { get; set; }

    private bool _loading = true;
    private string? _error;
    private KTicket_Api? _t;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // Clearing the error and raising the loading flag lets the retry button re-enter this
        // method and show progress instead of the old error.
        _loading = true;
        _error = null;

        // The core may not narrow the list by ticket id, so the returned ticket is matched in memory.
        var res = await Api.GetKitchenTicketsAsync(new KTicketListRequest_Api
        {
            TicketId = TicketId,
            IncludeItems = true,
            IncludeSlip = true,
            PageSize = 1,
        });

        // The request asks for one ticket, but the reply is only trusted if its first item carries
        // that same id; any other reply is treated as the POS not supporting single-ticket lookup.
        if (res.Success && res.Value?.Items is { Count: > 0 } items && items[0].ticket_id == TicketId)
            _t = items[0];
        else
            _error = res.Error ?? "This site's POS can't open one ticket yet - update the POS.";

        _loading = false;
    }

    private async Task OpenOrderAsync(Guid receiptId)
    {
        // The title and number come from the loaded ticket, which is null only if no ticket
        // loaded.
        await Dialog.ShowAsync<ReceiptDialog>($"Receipt #{_t?.receipt_number}", new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, receiptId }, { x => x.ReceiptNumber, _t?.receipt_number },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }
}
