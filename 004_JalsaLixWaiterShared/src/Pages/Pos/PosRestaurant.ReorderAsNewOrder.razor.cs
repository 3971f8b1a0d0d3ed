/*
 * Opens a new REORDER order for the current order id, copied from an earlier receipt. A dialog
 * supplies the source receipt, a manager PIN and a clock-in flag, and the API call runs while
 * holding _lock. On success the user goes back to the restaurant POS page for the same id. If the
 * server requires a manager reorder permit, a login dialog collects a PIN and the call is retried
 * once.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using JalsaLix.ApiContracts;
using MudBlazor;
using QRCoder;
using StandardPure;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.Shared.Services.OrderStatus;
using JalsaLix.Waiter.Shared.Services.Printing;
using JalsaLix.Waiter.Shared.Services.System;
using JalsaLix.Waiter.Shared.Components.Dialogs;
using JalsaLix.Waiter.Shared.Pages.Pos.Restaurant.Dialogs;
using DialogResult = MudBlazor.DialogResult;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    public partial class PosRestaurant : ComponentBase, IDisposable
    {
        // Handle Reorder as New Order
        private async Task HandleReorderAsNewOrder()
        {
            var (sourceReceiptId, managerPin, allowClockIn) = await OpenReorderDialogAsync();
            // When the dialog returns no receipt id or no PIN, nothing is sent.
            if (sourceReceiptId == Guid.Empty || managerPin == null) return;

            // The lambda captures the managerPin variable, not its current value, so the PIN
            // assigned after the approval dialog is the one the retry sends.
            Func<Guid, CancellationToken, Task<ApiResult<OrderOpsResponse_Api>>> reorder =
                (id, ct) => Api.ReorderAsNewOrderAsync(id, sourceReceiptId, allowClockIn, ct, managerPin);

            await _lock.WaitAsync();
            var r = await reorder(_id, default);
            _lock.Release();

            if (r.Success)
            {
                Snackbar.Add("New order opened as REORDER – ready to send to kitchen.", Severity.Success);
                NavigationManager.NavigateTo($"/pos/restaurant?id={_id}");
            }
            else
            {
                var code = r.Error?.ErrorCode;
                // Only this error code leads to an approval prompt; any other failure just shows
                // the server message or a fallback.
                if (code == ApiErrorCodes.ManagerReorderPermitRequired)
                {
                    var dlg = await DialogService.ShowAsync<LoginDialogForm>(
                        "Manager Approval",
                        new DialogParameters { ["message"] = r.Error?.Message ?? "Manager approval is required." },
                        new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
                    var d = await dlg.Result;
                    // The retry runs only when the dialog was not cancelled and returned a
                    // successful LoginResult with a non-null PIN; otherwise the handler ends with
                    // no message.
                    if (!d!.Canceled && d.Data is LoginResult { Success: true, Pin: var pin } && pin != null)
                    {
                        managerPin = pin;
                        await _lock.WaitAsync();
                        var retry = await reorder(_id, default);
                        _lock.Release();

                        // A failed retry shows a warning and does not prompt again.
                        if (retry.Success)
                        {
                            Snackbar.Add("New order opened as REORDER – ready to send to kitchen.", Severity.Success);
                            NavigationManager.NavigateTo($"/pos/restaurant?id={_id}");
                        }
                        else Snackbar.Add(retry.Error?.Message ?? "Manager approval failed.", Severity.Warning);
                    }
                }
                else Snackbar.Add(r.Error?.Message ?? "Reorder failed.", Severity.Warning);
            }
        }
    }
}
