/*
 * A dialog for adding or editing a terminal, built in code rather than markup. On start it copies
 * the terminal's editable columns into private fields and loads the cash registers that may serve
 * as its printing area. Each input writes straight back into its field. Save clones the original
 * terminal, lays the fields over the clone and sends it as an update or a create. The dialog
 * closes only on a service success; otherwise the message is shown in an alert and the fields keep
 * their values for another try.
 */
using System.Text.Json;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Add or edit a POS terminal: its number, what it is (a new one only), its note, the printing
/// area it prints at, whether it is switched on, and for a tablet its Web access. The terminal passed with an empty id is created.
/// Closes with <c>DialogResult.Ok(saved terminal)</c> once the service has taken it; the service's
/// refusals (a number in use) stay in the dialog.
/// </summary>
public class TerminalEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>The terminal to edit, or a new one (empty id) with its proposed number.</summary>
    [Parameter] public Terminal_Api Terminal { get; set; } = null!;

    /// <summary>
    /// Terminal must be supplied by the caller; it defaults to null!, so an unset parameter would
    /// throw here. The empty-id test alone decides between update and create.
    /// </summary>
    private bool IsEdit => Terminal.terminal_id != Guid.Empty;

    // Terminal type: 0 = POS, 10 = KDS, 20 = ODS, 30 = tablet (as PairDeviceDialog reads them).
    private static readonly (int Value, string Label)[] Types = [(0, "POS"), (10, "KDS"), (20, "ODS"), (30, "Tablet")];
    /// <summary>
    /// Only this value shows the Web access choice.
    /// </summary>
    private const int TabletType = 30;

    private int _nr;
    private int _type;
    private string? _descr;
    private bool _isActive;
    /// <summary>
    /// The Web access choice writes 1 (the venue network only) or 0 (also over the internet). Null
    /// means nothing is chosen yet.
    /// </summary>
    private int? _lanOnly;
    /// <summary>
    /// Null shows as "None (the Service PC)".
    /// </summary>
    private Guid? _printArea;
    /// <summary>
    /// Empty until the register list loads, and stays empty if that load fails.
    /// </summary>
    private List<CashRegister_Api> _areas = [];
    private bool _busy;
    /// <summary>
    /// Set by a failed save and cleared when the next save starts; the alert is shown only while it
    /// is non-null.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Copies the fields before the await, so the first render already shows the terminal's values
    /// while the register list is still loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _nr = Terminal.terminal_nr;
        _type = Terminal.terminal_type;
        _descr = Terminal.terminal_descr;
        _isActive = Terminal.terminal_is_active;
        _lanOnly = Terminal.terminal_lan_only_mode;
        _printArea = Terminal.terminal_print_area_cr_id;
        // The printing areas to choose from; without them the choice offers none but its own.
        var r = await Api.GetCashRegistersAsync(new EntityListRequest_Api { SortBy = "cashregister_nr", PageSize = 500 });
        // On a transport or service error _areas stays empty. The select then offers only "None",
        // and a set area reads "Another terminal".
        if (r.Success && r.Value is { IsError: false } page)
            _areas = (page.Items ?? []).Where(a => a.cashregister_id != Terminal.terminal_id && PrintAreaLabels.Selectable(a)).ToList();
    }

    private async Task Save()
    {
        _error = null;
        _busy = true;
        // Re-renders before the first await, so the button is disabled and reads "Saving…" while
        // the call is in flight.
        StateHasChanged();
        try
        {
            // The row as it was read with the edits on top: the service's own columns (pairing,
            // health, licence) go back untouched.
            var payload = JsonSerializer.Deserialize<Terminal_Api>(JsonSerializer.Serialize(Terminal))!;
            payload.terminal_nr = _nr;
            payload.terminal_type = _type;
            // Whitespace around the description is dropped; a null description stays null.
            payload.terminal_descr = _descr?.Trim();
            payload.terminal_is_active = _isActive;
            payload.terminal_lan_only_mode = _lanOnly;
            payload.terminal_print_area_cr_id = _printArea;
            var result = IsEdit ? await Api.UpdateTerminalAsync(payload) : await Api.CreateTerminalAsync(payload);
            // Both the transport and the service must report success. A transport success carrying
            // a service error falls through to the message below.
            if (result is { Success: true, Value: { IsError: false } v })
            {
                // If the service returns no item, the payload that was sent is handed back
                // instead.
                MudDialog.Close(DialogResult.Ok(v.Item ?? payload));
                return;
            }
            // The service's message wins, then the transport error, then a fixed text; for
            // example, a refused number shows the service's own wording.
            _error = result.Value?.Message ?? result.Error ?? (IsEdit ? "Couldn't save the terminal." : "Couldn't create the terminal.");
        }
        finally
        {
            // Runs on success, failure or exception, so the button is enabled again after any
            // outcome.
            _busy = false;
        }
    }

    /// <summary>
    /// Null reads "None (the Service PC)" and an id found in _areas reads its PrintAreaLabels name.
    /// An id not in the list, for example after a failed load, reads "Another terminal".
    /// </summary>
    private string AreaLabel(Guid? id) => id is null ? "None (the Service PC)"
        : _areas.FirstOrDefault(a => a.cashregister_id == id) is { } a ? PrintAreaLabels.Name(a) : "Another terminal";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AppNumericField<int>>(2);
            content.AddComponentParameter(3, "Label", "Number");
            content.AddComponentParameter(4, "Min", 0);
            content.AddComponentParameter(5, "Class", "mb-2");
            content.AddComponentParameter(6, "Value", _nr);
            content.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _nr = value));
            content.CloseComponent();

            // What a terminal is is chosen when it is added; a paired device keeps what it is.
            content.OpenComponent<MudSelect<int>>(8);
            content.AddComponentParameter(9, "Label", "Type");
            content.AddComponentParameter(10, "Class", "mb-2");
            content.AddComponentParameter(11, "Disabled", IsEdit);
            content.AddComponentParameter(12, "Value", _type);
            content.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _type = value));
            content.AddComponentParameter(14, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var (value, label) in Types)
                {
                    // Each nested fragment renders into the child component, so its sequence
                    // numbers start again at 0.
                    items.OpenComponent<MudSelectItem<int>>(0);
                    items.AddComponentParameter(1, "Value", value);
                    items.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                    items.CloseComponent();
                }
            }));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(15);
            content.AddComponentParameter(16, "Label", "Description");
            content.AddComponentParameter(17, "Immediate", true);
            content.AddComponentParameter(18, "Class", "mb-2");
            content.AddComponentParameter(19, "Value", _descr);
            content.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _descr = value));
            content.CloseComponent();

            // The tablet texts send a manager here: Back Office > POS Terminals > the tablet > Web access.
            if (_type == TabletType)
            {
                content.OpenComponent<MudSelect<int?>>(21);
                content.AddComponentParameter(22, "Label", "Web access");
                content.AddComponentParameter(23, "Class", "mb-2");
                content.AddComponentParameter(24, "Value", _lanOnly);
                content.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _lanOnly = value));
                content.AddComponentParameter(26, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<MudSelectItem<int?>>(0);
                    items.AddComponentParameter(1, "Value", (int?)1);
                    items.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "The venue network only")));
                    items.CloseComponent();
                    items.OpenComponent<MudSelectItem<int?>>(3);
                    items.AddComponentParameter(4, "Value", (int?)0);
                    items.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Also over the internet")));
                    items.CloseComponent();
                }));
                content.CloseComponent();
            }

            // "This till prints at … (set in Back Office > POS Terminals)": none set is the Service PC.
            content.OpenComponent<MudSelect<Guid?>>(27);
            content.AddComponentParameter(28, "Label", "Printing area");
            content.AddComponentParameter(29, "Class", "mb-2");
            content.AddComponentParameter(30, "Value", _printArea);
            content.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _printArea = value));
            // The selected value's text also comes from AreaLabel, so a current area that is
            // missing from the items still gets a label.
            content.AddComponentParameter(32, "ToStringFunc", (Func<Guid?, string>)AreaLabel);
            content.AddComponentParameter(33, "ChildContent", (RenderFragment)(items =>
            {
                // Prepend puts "None" first. For example, areas A and B give the items null, A, B.
                foreach (var id in _areas.Select(a => (Guid?)a.cashregister_id).Prepend(null))
                {
                    items.OpenComponent<MudSelectItem<Guid?>>(0);
                    items.AddComponentParameter(1, "Value", id);
                    items.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, AreaLabel(id))));
                    items.CloseComponent();
                }
            }));
            content.CloseComponent();

            content.OpenComponent<MudCheckBox<bool>>(34);
            content.AddComponentParameter(35, "Color", Color.Primary);
            content.AddComponentParameter(36, "Dense", true);
            content.AddComponentParameter(37, "Label", "Switched on (off: its device can't sign in)");
            content.AddComponentParameter(38, "Value", _isActive);
            content.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _isActive = value));
            content.CloseComponent();

            if (_error != null)
            {
                content.OpenComponent<ApiErrorAlert>(40);
                content.AddComponentParameter(41, "Error", _error);
                content.AddComponentParameter(42, "Dense", true);
                content.AddComponentParameter(43, "Class", "mt-2");
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(44, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(45);
            // Closes as cancelled without calling the service.
            actions.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(48, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(49);
            actions.AddComponentParameter(50, "Color", Color.Primary);
            actions.AddComponentParameter(51, "Variant", Variant.Filled);
            // A terminal's number is how a device and the reports name it: none, no save.
            actions.AddComponentParameter(52, "Disabled", _nr <= 0 || _busy);
            actions.AddComponentParameter(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            // "Saving…" while busy, otherwise "Save" for an existing terminal or "Create" for a
            // new one.
            actions.AddAttribute(54, "ChildContent", (RenderFragment)(text => text.AddContent(55, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
