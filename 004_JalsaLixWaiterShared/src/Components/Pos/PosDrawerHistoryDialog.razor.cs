/*
 * Loads every register's drawer history once when the dialog starts and picks the register to show
 * first. For each slot, OPEN sends a drawer-open request through the till's manager-PIN gate and
 * reports the outcome in a snackbar. ORDERS and PAIDS open a nested dialog for the slot's cashup.
 * The fields hold the loaded data and the loading, busy and error states.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Cash-drawer history for every POS. For each drawer slot: OPEN re-opens
/// that slot (own-POS only, disabled elsewhere), ORDERS / PAIDS show that
/// cashup's activity.
/// </summary>
public partial class PosDrawerHistoryDialog
{
    /// <summary>
    /// Starts empty, so it is never null while the load is still pending.
    /// </summary>
    private DrawerHistoryRegister_Api[] _registers = Array.Empty<DrawerHistoryRegister_Api>();
    private DrawerHistoryRegister_Api? _current;
    /// <summary>
    /// Starts true and is cleared as soon as the call returns, whether it succeeded or failed.
    /// </summary>
    private bool _loading = true;
    private bool _busy;
    private string? _error;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        var r = await Api.GetDrawerHistoryAsync();
        _loading = false;

        // A 404 is read as the site lacking this endpoint, so it gets its own message and skips
        // the generic error path.
        if (r.HttpStatus == 404)
        {
            _error = "This needs a POS update at this site.";
            return;
        }

        // Success needs both a transport success and a body that is not flagged as an error.
        if (r.Success && r.Value is { } body && !body.IsError)
        {
            _registers = body.registers ?? Array.Empty<DrawerHistoryRegister_Api>();
            // With registers [A(not this), B(this)], B is chosen; if none is flagged, A is chosen;
            // an empty list leaves this null.
            _current = _registers.FirstOrDefault(reg => reg.is_this_register) ?? _registers.FirstOrDefault();
        }
        else
        {
            // A server message is preferred; otherwise the transport error is turned into friendly
            // text.
            _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error);
        }
    }

    /// <summary>Open this slot's drawer, asking for the manager PIN
    /// where the till requires it.</summary>
    private async Task OpenAsync(DrawerHistorySlot_Api slot)
    {
        // The finally block clears this flag and re-renders, even on a cancel, an early return or
        // an exception.
        _busy = true;
        try
        {
            var r = await TillGate.WithManagerPinAsync(
                DialogService, Till,
                pin => Api.OpenTillDrawerSlotAsync(slot.option, pin),
                resp => resp.IsError,
                resp => resp.code,
                resp => resp.Message);
            // A cancelled PIN prompt ends quietly, with no snackbar.
            if (r.Cancelled)
                return;

            var res = r.Result;

            // Transport failures and body-level errors are checked separately, each with the same
            // fallback text.
            if (!res.Success)
            {
                Snackbar.Add(res.Error ?? "Could not open the cash drawer.", Severity.Warning);
                return;
            }

            if (res.Value!.IsError)
            {
                Snackbar.Add(res.Value.Message ?? "Could not open the cash drawer.", Severity.Warning);
                return;
            }

            Snackbar.Add((res.Value.drawer_name ?? "Cash drawer") + " opening…", Severity.Info);
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    private async Task ShowOrders(DrawerHistorySlot_Api slot)
    {
        // Slots without a cashup id do nothing.
        if (slot.cashup_id is not { } cashupId)
            return;

        var parameters = new DialogParameters<PosCashupOrdersDialog>
        {
            { d => d.CashupId, cashupId },
            { d => d.Context, "history" },
        };

        await DialogService.ShowAsync<PosCashupOrdersDialog>(
            "Orders · Cash Drawer " + slot.letter,
            parameters,
            new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
            });
    }

    private async Task ShowPaids(DrawerHistorySlot_Api slot)
    {
        // Same flow as ShowOrders, but it opens the paid in/out log dialog.
        if (slot.cashup_id is not { } cashupId)
            return;

        var parameters = new DialogParameters<PosCashupLogsDialog>
        {
            { d => d.CashupId, cashupId },
            { d => d.Context, "history" },
        };

        await DialogService.ShowAsync<PosCashupLogsDialog>(
            "Paid In/Out · Cash Drawer " + slot.letter,
            parameters,
            new DialogOptions
            {
                CloseOnEscapeKey = true,
                CloseButton = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
            });
    }
}
