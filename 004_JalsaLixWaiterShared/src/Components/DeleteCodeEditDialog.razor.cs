using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Utilities;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a delete (void) reason: name, description, colour and what the void
/// does (consumed, ask and print a comment, print to the kitchen), and the active flag. A null
/// <see cref="DeleteCode"/> creates one. The order stays the list's to change (its arrows), so
/// the dialog keeps the code's place. Closes with <c>DialogResult.Ok(saved code)</c> once the
/// API has accepted it.
/// </summary>
public partial class DeleteCodeEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The delete code to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public DeleteCode_Api? DeleteCode { get; set; }

    private bool IsEdit => DeleteCode is not null && DeleteCode.deletecode_id != Guid.Empty;

    private string? _name;
    private string? _descr;
    private MudColor? _color;
    private bool _consumed;
    private bool _comment;
    private bool _printComment;
    private bool _kitchenPrint;
    private bool _isActive = true;
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (DeleteCode is null) return;
        _name = DeleteCode.deletecode_name;
        _descr = DeleteCode.deletecode_descr;
        _color = ToColor(DeleteCode.deletecode_backcolor);
        _consumed = DeleteCode.deletecode_consumed;
        _comment = DeleteCode.deletecode_comment;
        _printComment = DeleteCode.deletecode_print_comment;
        _kitchenPrint = DeleteCode.deletecode_kitchen_print;
        _isActive = !IsEdit || DeleteCode.deletecode_is_active;
    }

    /// <summary>The stored colour is an ARGB int; the picker works without alpha.</summary>
    private static MudColor? ToColor(int? argb) =>
        argb is { } c ? new MudColor((byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)255) : null;

    /// <summary>Back to ARGB, fully opaque, as the list's swatch reads it.</summary>
    private static int? ToArgb(MudColor? color) =>
        color is null ? null : unchecked((int)(0xFF000000u | (uint)(color.R << 16 | color.G << 8 | color.B)));

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var code = new DeleteCode_Api
            {
                deletecode_id = IsEdit ? DeleteCode!.deletecode_id : Guid.Empty,
                deletecode_name = _name?.Trim(),
                deletecode_descr = _descr?.Trim(),
                deletecode_backcolor = ToArgb(_color),
                deletecode_consumed = _consumed,
                deletecode_comment = _comment,
                deletecode_print_comment = _printComment,
                deletecode_kitchen_print = _kitchenPrint,
                deletecode_is_active = _isActive,
                deletecode_display_weight = DeleteCode?.deletecode_display_weight ?? 0,
            };
            var r = IsEdit ? await Api.UpdateDeleteCodeAsync(code) : await Api.CreateDeleteCodeAsync(code);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? code));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the delete code." : "Couldn't create the delete code.");
        }
        finally { _busy = false; }
    }
}
