/*
 * Lets a cashier set a new balance and a note either for one customer or for every customer
 * matched by a list filter; whether Filter is set picks the bulk path. In bulk mode PreviewAsync
 * asks the API for a dry run and stores the result together with the target it was computed for.
 * OnTargetChanged and PreviewReady compare that stored target with the current one, so an edited
 * amount drops a stale preview. SaveAsync calls the bulk or single-customer endpoint and closes
 * the dialog with the server's message on success.
 */
using JalsaLix.ApiContracts;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

public partial class CustomerBalanceAdjustDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    // One of these two is supplied by whoever opens the dialog. Everything a
    // cashier enters for the two cases is the same: a new balance and a note.
    [Parameter] public Customer_Api? Customer { get; set; }
    [Parameter] public CustomerListRequest_Api? Filter { get; set; }

    decimal _newBalance;
    string? _notes;

    bool _busy;
    string? _error;

    AdjustCustomerBalancesResponse_Api? _preview;
    decimal _previewTarget;

    bool IsBulk => Filter is not null;

    /// <summary>
    /// True only for a successful preview of the current amount: a preview run at 50.00 stops
    /// counting once the target becomes 40.00.
    /// </summary>
    bool PreviewReady => _preview is not null && !_preview.IsError && _previewTarget == _newBalance;

    protected override void OnInitialized()
    {
        // A single customer starts from their current balance rounded to cents; bulk mode starts
        // from zero because the matched customers have no one shared balance.
        _newBalance = IsBulk ? 0m : Math.Round(Customer?.customer_balance ?? 0m, 2);
    }

    /// <summary>
    /// Any change to the target invalidates a preview that was computed for the
    /// previous value, because Save applies exactly what was previewed, not
    /// whatever the target happens to be at commit time.
    /// </summary>
    void OnTargetChanged(decimal v)
    {
        // Rounding happens before the comparison below, so 10.004 becomes 10.00 and keeps a
        // preview made for 10.00.
        _newBalance = Math.Round(v, 2);
        if (_previewTarget != _newBalance)
        {
            _preview = null;
        }
    }

    async Task PreviewAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            // The null-forgiving Filter assumes this runs only in bulk mode.
            var result = await Api.AdjustCustomerBalancesAsync(Filter!, _newBalance, _notes,
                previewOnly: true, default);
            if (!result.Success || result.Value is null)
            {
                _error = result.Error ?? "Couldn't check the customers.";
                return;
            }
            _preview = result.Value;
            _previewTarget = _newBalance;
        }
        finally
        {
            // The finally block clears the busy flag after an early return on error as well as
            // after an exception.
            _busy = false;
        }
    }

    async Task SaveAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            if (IsBulk)
            {
                var result = await Api.AdjustCustomerBalancesAsync(Filter!, _newBalance, _notes,
                    previewOnly: false, default);
                if (!result.Success || result.Value is null)
                {
                    _error = result.Error ?? "Couldn't adjust the balances.";
                    return;
                }
                // A bulk error fails the dialog only when no customer was changed; a partial
                // result still closes it and passes on its message.
                if (result.Value.IsError && result.Value.adjusted_count == 0)
                {
                    _error = result.Value.Message;
                    return;
                }
                MudDialog.Close(DialogResult.Ok(result.Value.Message ?? "Balances adjusted."));
            }
            else
            {
                // Customer is assumed to be set whenever Filter is null.
                var result = await Api.AdjustCustomerBalanceAsync(Customer!.customer_id!, _newBalance, _notes, default);
                if (!result.Success || result.Value is null)
                {
                    _error = result.Error ?? "Couldn't adjust the balance.";
                    return;
                }
                if (result.Value.IsError)
                {
                    _error = result.Value.Message;
                    return;
                }
                MudDialog.Close(DialogResult.Ok(result.Value.Message ?? "Balance adjusted."));
            }
        }
        finally
        {
            _busy = false;
        }
    }
}
