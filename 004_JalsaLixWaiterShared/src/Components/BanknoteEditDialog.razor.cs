using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a denomination counted at cash-up: name, face value, note or coin, and the
/// active flag. A null <see cref="Banknote"/> creates one. Closes with
/// <c>DialogResult.Ok(saved denomination)</c> once the API has accepted it.
/// </summary>
public partial class BanknoteEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The denomination to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Banknote_Api? Banknote { get; set; }

    private bool IsEdit => Banknote is not null && Banknote.banknote_id != Guid.Empty;

    private string? _name;
    private decimal _rate;
    private bool _isCoin;
    private bool _isActive = true;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (Banknote is null) return;
        _name = Banknote.banknote_name;
        _rate = Banknote.banknote_rate;
        _isCoin = Banknote.banknote_is_coin;
        _isActive = !IsEdit || Banknote.banknote_is_active;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var note = new Banknote_Api
            {
                banknote_id = IsEdit ? Banknote!.banknote_id : Guid.Empty,
                banknote_name = _name?.Trim(),
                banknote_rate = _rate,
                banknote_is_coin = _isCoin,
                banknote_is_active = _isActive,
            };
            var r = IsEdit ? await Api.UpdateBanknoteAsync(note) : await Api.CreateBanknoteAsync(note);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? note));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the denomination." : "Couldn't create the denomination.");
        }
        finally { _busy = false; }
    }
}
