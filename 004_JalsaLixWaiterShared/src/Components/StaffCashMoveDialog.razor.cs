using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Open / cash-in / cash-out for a staff cash-up. One dialog, three modes: opening takes an employee from a picker, the
/// other two take an amount and an optional comment on one cash-up.
///
/// Opening takes an employee: an employee who already has a cash-up gets that one back.
/// </summary>
public partial class StaffCashMoveDialog : ComponentBase
{
    public const string ModeOpen = "open";
    public const string ModeDrop = "drop";
    public const string ModeFloat = "float";

    /// <summary>ModeOpen, ModeDrop, or ModeFloat.</summary>
    [Parameter] public string Mode { get; set; } = ModeOpen;

    /// <summary>The employees for the open mode's picker.</summary>
    [Parameter] public List<EmployeeLookup_Api> Employees { get; set; } = [];

    /// <summary>The cash-up a drop or float is being made on.</summary>
    [Parameter] public Guid? UserCashupId { get; set; }

    /// <summary>Names the cash-up a drop or float is being made on, so the teller knows whose it is.</summary>
    [Parameter] public string? Intro { get; set; }

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    private Guid? _userId;
    private decimal? _amount;
    private string? _comment;
    private bool _busy;
    private string? _error;
    /// <summary>
    /// Made once per dialog and sent on every attempt, so a retry after a failure carries the same
    /// operation id as the first try.
    /// </summary>
    private readonly Guid _opId = Guid.NewGuid();

    /// <summary>
    /// Opening needs only a chosen employee; a drop or float needs an amount above zero, so null,
    /// zero and negatives keep the button off.
    /// </summary>
    internal bool Ready => Mode == ModeOpen ? _userId.HasValue : _amount is > 0;

    private async Task GoAsync()
    {
        // Guards against a second click while a call is still running.
        if (!Ready || _busy) return;
        _busy = true;
        _error = null;
        try
        {
            var result = Mode == ModeOpen
                ? await Api.UserCashupActionAsync(ModeOpen, userId: _userId, opId: _opId)
                : await Api.UserCashupActionAsync(Mode, UserCashupId,
                    amount: decimal.Round(_amount!.Value, 2),
                    comment: string.IsNullOrWhiteSpace(_comment) ? null : _comment.Trim(), opId: _opId);
            // A 404 is shown as the site lacking the POS support, not as a plain failure.
            if (result.HttpStatus == 404)
            {
                _error = "This needs a POS update at this site.";
                return;
            }
            if (result.Success && result.Value is { IsError: false } value)
            {
                MudDialog.Close(DialogResult.Ok(value));
                return;
            }
            // The server's own message wins; a 403 without one gets a permission text, then the
            // transport error, then a generic line.
            _error = result.Value?.Message
                ?? (result.HttpStatus == 403 ? "You do not have permission to do this." : result.Error)
                ?? "It could not be done.";
        }
        finally
        {
            _busy = false;
        }
    }
}
