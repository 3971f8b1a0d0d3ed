using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a currency: name, code, symbol, rate, the unit and fraction words, whether the
/// receipt prints the total due in it, and the default flag. A null <see cref="Currency"/>
/// creates one. Closes with <c>DialogResult.Ok(saved currency)</c> once the API has accepted it.
/// </summary>
public partial class CurrencyEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The currency to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Currency_Api? Currency { get; set; }

    private bool IsEdit => Currency is not null && Currency.currency_id != Guid.Empty;

    private string? _name;
    private string? _code;
    private string? _symbol;
    // A new currency starts at par with the default one.
    private decimal _rate = 1m;
    private string? _unit;
    private string? _fraction;
    private bool _printExtra;
    private bool _isDefault;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (Currency is null) return;
        _name = Currency.currency_name;
        _code = Currency.currency_code;
        _symbol = Currency.currency_symbol;
        _rate = Currency.currency_rate;
        _unit = Currency.currency_unit;
        _fraction = Currency.currency_fraction;
        _printExtra = Currency.currency_is_print_extra;
        _isDefault = Currency.currency_is_default;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var currency = new Currency_Api
            {
                currency_id = IsEdit ? Currency!.currency_id : Guid.Empty,
                currency_name = _name?.Trim(),
                currency_code = _code?.Trim(),
                currency_symbol = _symbol?.Trim(),
                currency_rate = _rate,
                currency_unit = _unit?.Trim(),
                currency_fraction = _fraction?.Trim(),
                currency_is_print_extra = _printExtra,
                currency_is_default = _isDefault,
            };
            var r = IsEdit ? await Api.UpdateCurrencyAsync(currency) : await Api.CreateCurrencyAsync(currency);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? currency));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the currency." : "Couldn't create the currency.");
        }
        finally { _busy = false; }
    }
}
