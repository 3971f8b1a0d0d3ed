using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a kitchen note: name, receipt name, printer groups, open name and active flag.
/// Pass the note to edit it; leave it null to create one. Closes with <c>Ok(true)</c> once the
/// till has saved it, so the list reloads.
/// </summary>
public partial class KitchenNoteEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>null for a new note; the note being edited otherwise.</summary>
    [Parameter] public KitchenNote_Api? KitchenNote { get; set; }

    /// <summary>A note with an empty id prefills the fields but is created as a new one.</summary>
    private bool IsEdit => KitchenNote is not null && KitchenNote.kitchennote_id != Guid.Empty;

    private string? _name;
    private string? _receiptName;
    private bool _openName;
    private bool _isActive = true;
    private IReadOnlyCollection<Guid> _printerGroupIds = new HashSet<Guid>();
    private List<PrinterGroup_Api> _printerGroups = new();
    private string? _groupsError;
    private bool _busy;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        if (KitchenNote is not null)
        {
            _name = KitchenNote.kitchennote_name;
            _receiptName = KitchenNote.kitchennote_receiptname;
            _openName = KitchenNote.kitchennote_is_open_name;
            // A new note always starts active.
            _isActive = !IsEdit || KitchenNote.kitchennote_is_active;
            _printerGroupIds = (KitchenNote.kitchennote_printer_group_ids ?? new()).ToHashSet();
        }
        var groups = await Api.GetPrinterGroupsAsync(new EntityListRequest_Api { SortBy = "printer_group_name", PageSize = 1000 });
        if (groups.Success && groups.Value?.Items is { } items) _printerGroups = items;
        else _groupsError = groups.Error ?? "Couldn't load the printer groups.";
    }

    /// <summary>The picked groups by name, in list order; the picker would show their ids otherwise.</summary>
    private string GroupNames() =>
        string.Join(", ", _printerGroups.Where(p => _printerGroupIds.Contains(p.printer_group_id)).Select(p => p.printer_group_name));

    private async Task Save()
    {
        _error = null;
        _busy = true;
        StateHasChanged();
        try
        {
            // A fresh payload, so a failed save leaves the caller's row untouched. The display
            // order is kept; the list's arrows change it.
            var payload = new KitchenNote_Api
            {
                kitchennote_id = IsEdit ? KitchenNote!.kitchennote_id : Guid.Empty,
                kitchennote_name = _name?.Trim(),
                kitchennote_receiptname = _receiptName?.Trim() ?? "",
                kitchennote_is_open_name = _openName,
                kitchennote_is_active = _isActive,
                kitchennote_display_weight = KitchenNote?.kitchennote_display_weight ?? 0,
                kitchennote_printer_group_ids = _printerGroupIds.ToList(),
            };
            var result = IsEdit ? await Api.UpdateKitchenNoteAsync(payload) : await Api.CreateKitchenNoteAsync(payload);
            if (result.Success && result.Value is { IsError: false })
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            _error = result.Value?.Message ?? result.Error ?? (IsEdit ? "Couldn't save the kitchen note." : "Couldn't create the kitchen note.");
        }
        finally
        {
            _busy = false;
        }
    }
}
