using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a company (an on-account customer group): name, description, the overall and
/// the daily credit limit, and the active flag. A null <see cref="Company"/> creates one. Closes
/// with <c>DialogResult.Ok(saved company)</c> once the API has accepted it.
/// </summary>
public partial class CompanyEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The company to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Company_Api? Company { get; set; }

    private bool IsEdit => Company is not null && Company.company_id != Guid.Empty;

    private string? _name;
    private string? _descr;
    // Null keeps "no limit" apart from a limit of zero.
    private decimal? _creditMax;
    private decimal? _creditDaily;
    private bool _isActive = true;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (Company is null) return;
        _name = Company.company_name;
        _descr = Company.company_descr;
        _creditMax = Company.company_creditmax;
        _creditDaily = Company.company_creditmax_daily;
        _isActive = !IsEdit || Company.company_is_active;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var company = new Company_Api
            {
                company_id = IsEdit ? Company!.company_id : Guid.Empty,
                company_name = _name?.Trim(),
                company_descr = _descr?.Trim(),
                company_creditmax = _creditMax,
                company_creditmax_daily = _creditDaily,
                company_is_active = _isActive,
            };
            var r = IsEdit ? await Api.UpdateCompanyAsync(company) : await Api.CreateCompanyAsync(company);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? company));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the company." : "Couldn't create the company.");
        }
        finally { _busy = false; }
    }
}
