/*
 * Shows and changes which employee holds each of the till's cash drawers. On first render the
 * current assignment state is loaded into _state, or a message into _error. Picking a slot fetches
 * employees and stores the slot in _pickFor so a chooser can be shown. Assigning and unassigning
 * go through SendAsync, and opening goes through OpenAsync, each wrapped in the manager PIN gate.
 * Both set _busy for the whole call and clear it in finally, even when the PIN prompt is
 * cancelled.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>Assign Cash Drawer dialog. Lists the till's cash drawers and who holds
/// each one. Drawers can be assigned to the current employee or another employee,
/// unassigned or opened, each behind a manager PIN.</summary>
public partial class PosDrawerAssignDialog
{
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;

    private DrawerAssignStateResponse_Api? _state;
    private List<EmployeeClockState_Api> _employees = new();
    private bool _loading = true, _busy;
    private DrawerSlot_Api? _pickFor;   // chosen slot, choosing who
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var r = await Api.GetDrawerAssignStateAsync();
        // Loading is cleared before the result is checked, so the spinner stops on every outcome,
        // including 404.
        _loading = false;
        // A 404 is read as the site's POS lacking this endpoint, and any earlier _state is kept.
        if (r.HttpStatus == 404) { _error = "This needs a POS update at this site."; return; }
        // Success needs both a successful transport and no error flag in the body; an earlier
        // error message is cleared.
        if (r.Success && r.Value is { IsError: false }) { _state = r.Value; _error = null; }
        else _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error);
    }

    private async Task PickFor(DrawerSlot_Api slot)
    {
        // Clocked-in employees first, clocked-out ones last.
        var er = await Api.GetEmployeesClockStateAsync();
        if (!er.Success || er.Value is not { IsError: false } v)
        {
            Snackbar.Add(er.Value?.Message ?? ApiErrorText.Friendly(er.Error), Severity.Warning);
            return;
        }
        // Ordering by a bool puts false first, so an employee with clock_state "out" sorts after
        // one with "in". Ties are then sorted by name.
        _employees = v.employees.OrderBy(e => e.clock_state == "out").ThenBy(e => e.name).ToList();
        _pickFor = slot;
    }

    private Task AssignForAsync(DrawerSlot_Api slot, EmployeeClockState_Api emp) =>
        SendAsync(emp.user_id, slot, assign: true);

    /// <summary>
    /// A null slot sends option 0.
    /// </summary>
    private async Task SendAsync(Guid target, DrawerSlot_Api? slot, bool assign)
    {
        _busy = true;
        try
        {
            // The request is passed as a lambda taking the PIN, along with selectors for the
            // response's error flag, code and message.
            var outcome = await TillGate.WithManagerPinAsync<AssignCashDrawerResponse_Api>(
                DialogService, Till,
                (string pin) => Api.AssignCashDrawerAsync(target, slot?.option ?? 0, assign, pin),
                r => r.IsError, r => r.code, r => r.Message, null);
            if (outcome.Cancelled) return;
            var r = outcome.Result;
            if (r.HttpStatus == 404) { Snackbar.Add("This needs a POS update at this site.", Severity.Info); return; }
            if (!r.Success || r.Value is null)
            {
                await PosDialogs.InfoAsync(DialogService, Till, "Assign Cash Drawer",
                    ApiErrorText.Friendly(r.Error), true);
                return;
            }
            // The server's message is shown whether or not it reports an error, and the last
            // argument marks the dialog as an error.
            await PosDialogs.InfoAsync(DialogService, Till, "Assign Cash Drawer",
                r.Value.Message ?? (r.Value.IsError ? "It could not be done." : "Done."),
                r.Value.IsError);
            // The pick is cleared and state reloaded even after an error response, so the list
            // reflects the server.
            _pickFor = null;
            await LoadAsync();
        }
        finally { _busy = false; StateHasChanged(); }
    }

    private async Task OpenAsync(DrawerSlot_Api slot)
    {
        _busy = true;
        try
        {
            var outcome = await TillGate.WithManagerPinAsync<TillOpenDrawerResponse_Api>(
                DialogService, Till,
                (string pin) => Api.OpenTillDrawerSlotAsync(slot.option, pin),
                r => r.IsError, r => r.code, r => r.Message, null);
            if (outcome.Cancelled) return;
            var r = outcome.Result;
            // Transport failure is checked first, and r.Value is then taken as present.
            if (!r.Success) { Snackbar.Add(r.Error ?? "Could not open the cash drawer.", Severity.Warning); return; }
            if (r.Value!.IsError)
            {
                Snackbar.Add(r.Value.Message ?? "Could not open the cash drawer.", Severity.Warning);
                return;
            }
            Snackbar.Add((r.Value.drawer_name ?? "Cash drawer") + " opening…", Severity.Info);
        }
        finally { _busy = false; StateHasChanged(); }
    }
}
