using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a label group: name, number, description, how many labels an item may take and
/// the report/popup/required flags. Closes with <c>Ok(true)</c> once the till has saved it, so
/// the list reloads.
/// </summary>
public partial class LabelGroupEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>null for a new group; the group being edited otherwise.</summary>
    [Parameter] public LabelGroup_Api? LabelGroup { get; set; }

    /// <summary>A group with an empty id prefills the fields but is created as a new one.</summary>
    private bool IsEdit => LabelGroup is not null && LabelGroup.labelgroup_id != Guid.Empty;

    private string? _name;
    private int? _nr;
    private string? _descr;
    private int? _maxQty;
    private bool _reportSection;
    private bool _popupForNew;
    private bool _required;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (LabelGroup is null) return;
        _name = LabelGroup.labelgroup_name;
        _nr = LabelGroup.labelgroup_nr;
        _descr = LabelGroup.labelgroup_descr;
        _maxQty = LabelGroup.labelgroup_max_qty;
        _reportSection = LabelGroup.labelgroup_show_report_section;
        _popupForNew = LabelGroup.labelgroup_show_popup_for_new;
        _required = LabelGroup.labelgroup_required;
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        StateHasChanged();
        try
        {
            // A fresh payload, so a failed save leaves the caller's row untouched. The display
            // order is kept; the list's arrows change it.
            var payload = new LabelGroup_Api
            {
                labelgroup_id = IsEdit ? LabelGroup!.labelgroup_id : Guid.Empty,
                labelgroup_name = _name?.Trim(),
                labelgroup_nr = _nr,
                labelgroup_descr = _descr?.Trim() ?? "",
                labelgroup_max_qty = _maxQty,
                labelgroup_show_report_section = _reportSection,
                labelgroup_show_popup_for_new = _popupForNew,
                labelgroup_required = _required,
                labelgroup_display_weight = LabelGroup?.labelgroup_display_weight ?? 0,
            };
            var result = IsEdit ? await Api.UpdateLabelGroupAsync(payload) : await Api.CreateLabelGroupAsync(payload);
            if (result.Success && result.Value is { IsError: false })
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            _error = result.Value?.Message ?? result.Error ?? (IsEdit ? "Couldn't save the label group." : "Couldn't create the label group.");
        }
        finally
        {
            _busy = false;
        }
    }
}
