using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a sales tax: name, description, rate and the default flag. A null
/// <see cref="Tax"/> creates one. Closes with <c>DialogResult.Ok(saved tax)</c> only once the
/// API has accepted it; API errors stay in the dialog.
/// </summary>
public partial class TaxEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The tax to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Tax_Api? Tax { get; set; }

    private bool IsEdit => Tax is not null && Tax.tax_id != Guid.Empty;

    private string? _name;
    private string? _descr;
    private decimal _rate;
    private bool _isDefault;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (Tax is null) return;
        _name = Tax.tax_name;
        _descr = Tax.tax_descr;
        _rate = Tax.tax_rate;
        _isDefault = Tax.tax_is_default;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            // A fresh payload, so a failed save leaves the caller's row as it was.
            var tax = new Tax_Api
            {
                tax_id = IsEdit ? Tax!.tax_id : Guid.Empty,
                tax_name = _name?.Trim(),
                tax_descr = _descr?.Trim(),
                tax_rate = _rate,
                tax_is_default = _isDefault,
            };
            var r = IsEdit ? await Api.UpdateTaxAsync(tax) : await Api.CreateTaxAsync(tax);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? tax));
                return;
            }
            // The service's own message first, then the transport error.
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the tax." : "Couldn't create the tax.");
        }
        finally { _busy = false; }
    }
}
