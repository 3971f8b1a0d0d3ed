using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>The outgoing message behind a status-screen row. The header shows
/// its details; below it the message text, with a Raw/Pretty switch when a
/// distinct pretty form exists. A message tied to a receipt offers
/// "View receipt", which opens the Receipt dialog over this one.</summary>
public partial class OutOrderDialog : ComponentBase
{
    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public Guid OutOrderId { get; set; }
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private JalsaLixApi   Api    { get; set; } = null!;

    private bool   _loading = true;
    private bool   _showRaw;   // raw payload; default is the pretty form when one exists
    private bool   _hasPretty;
    private string? _error;
    private OutOrderDetail_Api? _d;

    /// <summary>
    /// Pretty text is shown only while the switch is off and a distinct pretty form exists;
    /// otherwise the raw payload is shown, so a blank or duplicate pretty form never hides the raw
    /// one.
    /// </summary>
    private string? CurrentBody => _d == null ? null
        : !_showRaw && _hasPretty ? _d.out_raw_pretty : _d.out_raw;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var res = await Api.GetOutOrderAsync(OutOrderId);
            // A successful call with no item leaves _d null and _error null, which the markup
            // shows as "Not found."
            if (res.Success && res.Value?.Item is { } d)
            {
                _d = d;
                // A pretty form identical to the raw one counts as absent, so the Raw switch is
                // hidden when toggling would change nothing.
                _hasPretty = !string.IsNullOrWhiteSpace(d.out_raw_pretty)
                             && d.out_raw_pretty != d.out_raw;
            }
            else _error = res.Error ?? "Couldn't load the message.";
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private async Task ViewReceipt(Guid receiptId)
    {
        var parameters = new DialogParameters<ReceiptDialog> { { x => x.ReceiptId, receiptId } };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
        await Dialog.ShowAsync<ReceiptDialog>("Receipt", parameters, options);
    }

    private static string FmtUnix(ulong u) => VenueTime.Fmt(u, "g", "—");
}
