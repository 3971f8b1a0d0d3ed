using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a revenue center: name, description and the active flag. A null
/// <see cref="RevenueCenter"/> creates one. Closes with <c>DialogResult.Ok(saved center)</c>
/// once the API has accepted it.
/// </summary>
public partial class RevenueCenterEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The revenue center to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public RevenueCenter_Api? RevenueCenter { get; set; }

    private bool IsEdit => RevenueCenter is not null && RevenueCenter.revcenter_id != Guid.Empty;

    private string? _name;
    private string? _descr;
    private bool _isActive = true;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (RevenueCenter is null) return;
        _name = RevenueCenter.revcenter_name;
        _descr = RevenueCenter.revcenter_descr;
        // A new center starts active whatever a passed template says.
        _isActive = !IsEdit || RevenueCenter.revcenter_is_active;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var center = new RevenueCenter_Api
            {
                revcenter_id = IsEdit ? RevenueCenter!.revcenter_id : Guid.Empty,
                revcenter_name = _name?.Trim(),
                revcenter_descr = _descr?.Trim(),
                revcenter_is_active = _isActive,
            };
            var r = IsEdit ? await Api.UpdateRevenueCenterAsync(center) : await Api.CreateRevenueCenterAsync(center);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? center));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the revenue center." : "Couldn't create the revenue center.");
        }
        finally { _busy = false; }
    }
}
