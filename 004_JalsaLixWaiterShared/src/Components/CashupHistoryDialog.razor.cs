using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One cash-up of the back-office history: who opened, checked out and counted it and when, its
/// float and comment, and, for an operator who may write, the next step of its workflow: check
/// an active drawer out, count a checked-out one, count a counted one again or send it back to
/// checked out. Closes with <c>true</c> once a step went through, so the list reloads.
/// </summary>
public partial class CashupHistoryDialog : ComponentBase
{
    /// <summary>The cash-up status codes (cashup_status).</summary>
    private const int Active = 0, CheckedOut = 10, Counted = 255;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter, EditorRequired] public Cashup_Api Cashup { get; set; } = default!;
    [Parameter] public bool CanWrite { get; set; }

    private bool _busy;
    private string? _error;
    /// <summary>One id per step the operator starts, so a resend of it is harmless.</summary>
    private Guid _opId = Guid.NewGuid();

    private IEnumerable<(string Label, string? Value)> Lines()
    {
        var c = Cashup;
        yield return ("Cash-up", string.IsNullOrWhiteSpace(c.cashup_label) ? $"#{c.cashup_nr}" : $"#{c.cashup_nr} · {c.cashup_label}");
        yield return ("Status", c.cashup_status_name);
        yield return ("Drawer", c.cashup_drawer_cr_nr is { } cr ? $"{c.cashup_drawer_option_name} · POS #{cr}" : c.cashup_drawer_option_name);
        yield return ("EOD", c.cashup_eod_nr is { } n ? $"#{n}{(c.cashup_eod_open == true ? " (open)" : "")}" : null);
        yield return ("Float", c.cashup_float_amount is { } f
            ? f.ToString("N2") + (string.IsNullOrWhiteSpace(c.cashup_float_comment) ? "" : $" ({c.cashup_float_comment})") : null);
        yield return ("Opened", Step(c.cashup_created, c.cashup_created_by));
        yield return ("Checked out", Step(c.cashup_checkedout, c.cashup_checkedout_by));
        yield return ("Counted", Step(c.cashup_counted, c.cashup_counted_by));
        yield return ("Comment", c.cashup_comment);
    }

    private static string? Step(ulong? at, string? by)
        => at is null && string.IsNullOrWhiteSpace(by) ? null
            : string.Join(" · ", new[] { VenueTime.Fmt(at), by }.Where(x => !string.IsNullOrWhiteSpace(x)));

    private Task CheckOutAsync() => ActAsync(BackOfficeCashupActions.Checkout, Active);

    private async Task BackToCheckoutAsync()
    {
        var sure = await Dialog.ShowMessageBoxAsync("Back to checked out",
            $"Cash-up #{Cashup.cashup_nr} loses its count and goes back to checked out.", yesText: "Go back", cancelText: "Cancel");
        if (sure == true) await ActAsync(BackOfficeCashupActions.BackToCheckout, Counted);
    }

    private async Task ActAsync(string action, int expected)
    {
        if (_busy) return;
        _busy = true;
        _error = null;
        try
        {
            var r = await Api.BackOfficeCashupActionAsync(new BackOfficeCashupActionRequest_Api
            {
                action = action,
                cashup_id = Cashup.cashup_id,
                expected_status = expected,
                op_id = _opId,
            });
            if (r.Success && r.Value is { IsError: false })
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            _error = r.HttpStatus == 403
                ? "You do not have permission to change this cash-up."
                : r.Value?.Message ?? r.Error ?? "The step didn't go through.";
            // A refused step is a new attempt next time.
            _opId = Guid.NewGuid();
        }
        finally { _busy = false; }
    }

    private async Task CountAsync(bool again)
    {
        var dlg = await Dialog.ShowAsync<CashupCountDialog>(again ? "Count again" : "Cashup",
            new DialogParameters<CashupCountDialog>
            {
                { x => x.CashupId, Cashup.cashup_id },
                { x => x.Again, again },
                { x => x.ExpectedStatus, again ? Counted : CheckedOut },
            },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true });
        var result = await dlg.Result;
        if (result is { Canceled: false }) MudDialog.Close(DialogResult.Ok(true));
    }

    private void OpenReport()
    {
        MudDialog.Cancel();
        Nav.NavigateTo($"reports/cashups/{Cashup.cashup_id}?nr={Cashup.cashup_nr}");
    }
}
