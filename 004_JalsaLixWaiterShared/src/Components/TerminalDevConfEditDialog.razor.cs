/*
 * Edits or creates one register device config inside a MudBlazor dialog, with the form drawn by a
 * hand-written render tree instead of Razor markup. OnInitialized copies the DevConf parameter
 * into private fields, the input callbacks write back only to those fields, and Save packs them
 * into a request for the API. On success the dialog closes with the returned config as its result.
 * On failure the error is kept for BuildContent to show, and the dialog stays open. The capability
 * flags on DevConf decide which sections BuildContent renders.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/*
 * Editor for one device config of a register, hosted in a dialog. The fields shown follow the
 * config's own capabilities: Device (logical name, editable only when the config allows renaming),
 * the driver (read-only), Serial Port (port + the baud/parity/bits params), the payment terminal's
 * Serial Number, and the driver's command overrides (printer logo / drawer kick). The same dialog
 * creates a new config, which then becomes the register's device for the slot.
 */

/// <summary>The per-device-config editor dialog (see <see cref="TerminalDevConfEditDialog"/>).</summary>
public partial class TerminalDevConfEditDialog
{
    /// <summary>
    /// Runs from the primary button. If the save fails, or the API call throws, the dialog stays
    /// open with the form state intact.
    /// </summary>
    private async Task Save()
    {
        _error = null;
        _busy = true;
        // Forces a render before the await, so the button shows "Saving…" and is disabled while
        // the call is in flight. This blocks a second click.
        StateHasChanged();

        try
        {
            // Only these form fields are sent, along with the id. String values are trimmed, and a
            // null value stays null.
            var req = new TerminalDevConf_Api
            {
                devconf_id = DevConf.devconf_id, // Guid.Empty for a fresh (CREATE) config
                devconf_name = _name?.Trim(),
                devconf_port = _port?.Trim(),
                devconf_baudrate = _baud,
                devconf_databits = _dataBits,
                devconf_parity = _parity,
                devconf_stopbits = _stopBits,
                devconf_logo_cmd = _logoCmd?.Trim(),
                devconf_kick_cmd = _kickCmd?.Trim()
            };

            var result = await Api.SaveTerminalDevConfAsync(CrId, SlotKey, req);

            // Both the transport result and the payload must succeed, and the payload must carry
            // an item. A successful call whose payload has IsError set, or has no item, falls
            // through to the error path.
            if (result.Success && result.Value is { IsError: false, Item: not null })
            {
                MudDialog.Close(DialogResult.Ok(result.Value.Item));
                return;
            }

            // The message is picked in order: the payload's own message, then the transport error,
            // then a generic text chosen by IsNew. Because Save is an EventCallback bound to this
            // component, the component re-renders after it completes, which makes the alert
            // appear.
            _error = result.Value?.Message ?? result.Error
                     ?? (IsNew ? "Couldn't create the device." : "Couldn't save the device.");
        }
        finally
        {
            // Clears busy even when the call throws, so the button is never stuck disabled. Any
            // exception still propagates.
            _busy = false;
        }
    }
}

public partial class TerminalDevConfEditDialog : ComponentBase
{
    /// <summary>
    /// Supplied by the dialog service. Close and Cancel on it end the dialog and report the result
    /// to whoever opened it.
    /// </summary>
    [CascadingParameter]
    IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    JalsaLixApi Api { get; set; } = null!;

    /// <summary>Edit target: waiter customer-register id.</summary>
    [Parameter]
    public Guid CrId { get; set; }

    /// <summary>Edit target: register device slot.</summary>
    [Parameter]
    public string SlotKey { get; set; } = "";

    /// <summary>Edit target: the slot's display label (shown in the note for a new config).</summary>
    [Parameter]
    public string SlotLabel { get; set; } = "";

    /// <summary>
    /// Edit target: the device config. Its fields seed the form and its capability flags —
    /// <c>can_rename</c>, <c>has_serial_port</c>, <c>has_eft_serial_number</c>,
    /// <c>has_logo_cmd</c>, <c>has_kick_cmd</c> — decide which sections (and fields) are shown.
    /// </summary>
    [Parameter]
    public TerminalDevConf_Api DevConf { get; set; } = null!;

    /// <summary>
    /// Working copies of the DevConf fields, seeded once in OnInitialized. Edits leave DevConf
    /// untouched, so Cancel discards them.
    /// </summary>
    private string _name = null!;
    /// <summary>
    /// Holds the serial port name. It also holds the serial number, because the serial number field
    /// binds here as well.
    /// </summary>
    private string _port = null!;
    private int _baud;
    private int _dataBits;
    private int _parity;
    private int _stopBits;
    private string? _logoCmd;
    private string? _kickCmd;
    private bool _busy;
    private string? _error;

    /// <summary>
    /// An empty id marks a config that the save call should create rather than update.
    /// </summary>
    private bool IsNew => DevConf.devconf_id == Guid.Empty;

    private static readonly int[] Bauds = [4800, 9600, 19200, 38400, 57600, 115200, 230400];

    /// <summary>
    /// The integer is the value stored in the config, and the label is only shown in the dropdown.
    /// For example, picking "Even" stores 2.
    /// </summary>
    private static readonly (int Value, string Label)[] Parities =
        [(0, "None"), (1, "Odd"), (2, "Even"), (3, "Mark"), (4, "Space")];

    private static readonly (int Value, string Label)[] StopBitsList = [(1, "One"), (2, "Two"), (3, "OnePointFive")];

    /// <summary>
    /// Runs once per dialog instance. A later change to the DevConf parameter does not re-seed the
    /// form.
    /// </summary>
    protected override void OnInitialized()
    {
        _name = DevConf.devconf_name;
        _port = DevConf.devconf_port;
        _baud = DevConf.devconf_baudrate;
        _dataBits = DevConf.devconf_databits;
        _parity = DevConf.devconf_parity;
        _stopBits = DevConf.devconf_stopbits;
        _logoCmd = DevConf.devconf_logo_cmd;
        _kickCmd = DevConf.devconf_kick_cmd;
    }

    /// <summary>
    /// Sequence numbers here and in the helpers are fixed per code position, so Blazor's diff can
    /// match elements between renders. The helpers take a base number and use the following slots,
    /// and their bases are spaced by ten so the ranges never overlap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rebuilt on every render, so flag checks, the IsNew note and the error alert always reflect
    /// the current state.
    /// </summary>
    private void BuildContent(RenderTreeBuilder b)
    {
        // When the config cannot be renamed, the name is shown read-only and does not take focus.
        b.OpenComponent<MudTextField<string>>(0);
        b.AddComponentParameter(1, "Label", "Device");
        b.AddComponentParameter(2, "AutoFocus", DevConf.can_rename);
        b.AddComponentParameter(3, "ReadOnly", !DevConf.can_rename);
        // Immediate pushes each keystroke into _name, so the Save button's disabled state follows
        // the text as it is typed.
        b.AddComponentParameter(4, "Immediate", true);
        b.AddComponentParameter(5, "Margin", Margin.Dense);
        b.AddComponentParameter(6, "Class", "mb-2");
        b.AddComponentParameter(7, "Value", _name);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _name = v));
        b.CloseComponent();

        b.OpenComponent<MudText>(10);
        b.AddComponentParameter(11, "Typo", Typo.caption);
        b.AddComponentParameter(12, "Style", "opacity:.7;");
        b.AddComponentParameter(13, "ChildContent", (RenderFragment)(c =>
        {
            c.AddContent(0, "Driver: ");
            c.AddContent(1, DevConf.devconf_driver);
        }));
        b.CloseComponent();

        // The port field and the four dropdowns appear only for drivers that report a serial port.
        if (DevConf.has_serial_port)
        {
            BuildSectionTitle(b, 20, "Serial Port");

            b.OpenComponent<MudTextField<string>>(30);
            b.AddComponentParameter(31, "Label", "Port");
            b.AddComponentParameter(32, "Placeholder", "COM1");
            b.AddComponentParameter(33, "Clearable", true);
            b.AddComponentParameter(34, "Immediate", true);
            b.AddComponentParameter(35, "Margin", Margin.Dense);
            b.AddComponentParameter(36, "Class", "mb-2");
            b.AddComponentParameter(37, "Value", _port);
            b.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _port = v));
            b.CloseComponent();

            b.OpenElement(40, "div");
            b.AddAttribute(41, "class", "d-flex flex-wrap");
            b.AddAttribute(42, "style", "gap:12px;");
            // BuildSelect uses slots seq to seq+7. The bases 50, 60, 70 and 80 therefore each
            // leave two spare slots.
            BuildSelect(b, 50, "Baud rate", "min-width:130px;", _baud, v => _baud = v,
                Bauds.Select(v => (v, v.ToString())));
            BuildSelect(b, 60, "Data bits", "min-width:90px;", _dataBits, v => _dataBits = v,
                new[] { 5, 6, 7, 8 }.Select(v => (v, v.ToString())));
            BuildSelect(b, 70, "Parity", "min-width:110px;", _parity, v => _parity = v, Parities);
            BuildSelect(b, 80, "Stop bits", "min-width:130px;", _stopBits, v => _stopBits = v, StopBitsList);
            b.CloseElement();
        }

        // This section shares _port with the Serial Port field. The value entered here is sent as
        // devconf_port.
        if (DevConf.has_eft_serial_number)
        {
            BuildSectionTitle(b, 90, "PayFast (OneScan)");

            b.OpenComponent<MudTextField<string>>(100);
            b.AddComponentParameter(101, "Label", "Serial Number");
            b.AddComponentParameter(102, "Margin", Margin.Dense);
            b.AddComponentParameter(103, "Class", "mb-2");
            // Without Immediate, this field and the command fields update their value on change
            // rather than on every keystroke.
            b.AddComponentParameter(104, "Value", _port);
            b.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _port = v));
            b.CloseComponent();
        }

        // The hint caption is shared by both command fields, so it appears when either flag is
        // set. Each field is then added only for its own flag.
        if (DevConf.has_logo_cmd || DevConf.has_kick_cmd)
        {
            BuildSectionTitle(b, 110, "Override Commands");

            b.OpenComponent<MudText>(120);
            b.AddComponentParameter(121, "Typo", Typo.caption);
            b.AddComponentParameter(122, "Style", "opacity:.7;");
            b.AddComponentParameter(123, "ChildContent", (RenderFragment)(c =>
                c.AddMarkupContent(0, "Hex bytes separated by commas, e.g. 1B, 70, 00, 3C, 78 — empty uses the site default.")));
            b.CloseComponent();

            if (DevConf.has_logo_cmd)
            {
                b.OpenComponent<MudTextField<string>>(130);
                b.AddComponentParameter(131, "Label", "Print Logotype [hex]");
                b.AddComponentParameter(132, "Margin", Margin.Dense);
                b.AddComponentParameter(133, "Class", "mb-2");
                b.AddComponentParameter(134, "Value", _logoCmd);
                b.AddComponentParameter(135, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _logoCmd = v));
                b.CloseComponent();
            }

            if (DevConf.has_kick_cmd)
            {
                b.OpenComponent<MudTextField<string>>(140);
                b.AddComponentParameter(141, "Label", "Drawer Kick [hex]");
                b.AddComponentParameter(142, "Margin", Margin.Dense);
                b.AddComponentParameter(143, "Class", "mb-2");
                b.AddComponentParameter(144, "Value", _kickCmd);
                b.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _kickCmd = v));
                b.CloseComponent();
            }
        }

        // Shown only when creating. SlotLabel names the slot the new config will fill.
        if (IsNew)
        {
            b.OpenComponent<MudText>(150);
            b.AddComponentParameter(151, "Typo", Typo.caption);
            b.AddComponentParameter(152, "Style", "opacity:.7;");
            b.AddComponentParameter(153, "Class", "mt-2");
            b.AddComponentParameter(154, "ChildContent", (RenderFragment)(c =>
            {
                c.AddContent(0, "It becomes this register's ");
                c.AddContent(1, SlotLabel);
                c.AddContent(2, ", as selecting it in the list would.");
            }));
            b.CloseComponent();
        }

        // Save resets _error to null at its start, so a stale alert disappears as soon as a retry
        // begins.
        if (_error != null)
        {
            b.OpenComponent<ApiErrorAlert>(160);
            b.AddComponentParameter(161, "Error", _error);
            b.AddComponentParameter(162, "Dense", true);
            b.AddComponentParameter(163, "Class", "mt-2");
            b.CloseComponent();
        }
    }

    private void BuildActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        // Cancel closes the dialog without a result. Edits held in the private fields are dropped.
        b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        b.AddComponentParameter(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Cancel")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(10);
        b.AddComponentParameter(11, "Color", Color.Primary);
        b.AddComponentParameter(12, "Variant", Variant.Filled);
        // && binds tighter than ||, so the button is disabled while busy, or when the name can be
        // edited and is blank. For example, with can_rename false and an empty name, the button
        // stays enabled.
        b.AddComponentParameter(13, "Disabled", _busy || DevConf.can_rename && string.IsNullOrWhiteSpace(_name));
        b.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        b.AddComponentParameter(15, "ChildContent", (RenderFragment)(c =>
            c.AddContent(0, _busy ? "Saving…" : IsNew ? "Create" : "Save")));
        b.CloseComponent();
    }

    /// <summary>
    /// Uses slots seq through seq+3. Callers pass bases such that the next element starts at
    /// seq+10.
    /// </summary>
    private static void BuildSectionTitle(RenderTreeBuilder b, int seq, string title)
    {
        b.OpenComponent<MudText>(seq);
        b.AddComponentParameter(seq + 1, "Typo", Typo.subtitle2);
        b.AddComponentParameter(seq + 2, "Class", "mt-3");
        b.AddComponentParameter(seq + 3, "ChildContent", (RenderFragment)(c => c.AddContent(0, title)));
        b.CloseComponent();
    }

    /// <summary>
    /// Builds an integer dropdown from (value, label) pairs. The options are enumerated inside the
    /// child fragment, so a lazy Select over an array is evaluated again on each render.
    /// </summary>
    private void BuildSelect(RenderTreeBuilder b, int seq, string label, string style, int value,
        Action<int> setValue, IEnumerable<(int Value, string Label)> options)
    {
        b.OpenComponent<MudSelect<int>>(seq);
        b.AddComponentParameter(seq + 1, "Label", label);
        b.AddComponentParameter(seq + 2, "Dense", true);
        b.AddComponentParameter(seq + 3, "Margin", Margin.Dense);
        b.AddComponentParameter(seq + 4, "Style", style);
        b.AddComponentParameter(seq + 5, "Value", value);
        // setValue writes only the matching private field. The bound EventCallback re-renders the
        // component, which shows the new choice.
        b.AddComponentParameter(seq + 6, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        b.AddComponentParameter(seq + 7, "ChildContent", (RenderFragment)(items =>
        {
            // Every item reuses slots 0 to 2 in the same loop position. This is the usual pattern
            // for repeated content in a render fragment.
            foreach (var (optionValue, optionLabel) in options)
            {
                items.OpenComponent<MudSelectItem<int>>(0);
                items.AddComponentParameter(1, "Value", optionValue);
                items.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, optionLabel)));
                items.CloseComponent();
            }
        }));
        b.CloseComponent();
    }
}
