/*
 * A Blazor dialog for creating or editing an order customer and its addresses, built by hand in
 * BuildRenderTree instead of markup. OnInitialized copies the customer's addresses into a local
 * list, so edits go to the copies and not to the objects passed in. Tab buttons pick one address
 * by index, and a grid of fields reads and writes that address through getter and setter lambdas.
 * On a till, tapping a field opens a PosTagDialog for text entry. Save checks the name and number,
 * builds a new detail from local state and sends it through TillGate.WithManagerPinAsync, then
 * either closes with the saved summary or shows an error.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Pos
{
    public class PosCustomerEditDialog : ComponentBase
    {
        /// <summary>
        /// Used only to close the dialog, with the saved summary on success or as cancelled from
        /// the CANCEL button.
        /// </summary>
        [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;
        /// <summary>
        /// Its addresses list is only read, in OnInitialized; Save sends a new detail built from
        /// local state and this customer_id.
        /// </summary>
        [Parameter] public JalsaLix.ApiContracts.OrderCustomerDetail_Api Customer { get; set; } = new();
        /// <summary>
        /// Fallback PIN sent with the save when the gate hands the save call a null pin.
        /// </summary>
        [Parameter] public string? Pin { get; set; }
        [Parameter] public string? Hint { get; set; }

        /// <summary>
        /// An empty customer_id only switches the title to "New customer"; Save sends the id
        /// unchanged either way.
        /// </summary>
        private bool IsNew => Customer.customer_id == System.Guid.Empty;
        /// <summary>
        /// Working copies shown as tabs; Save passes this same list, edits included, as the
        /// detail's addresses.
        /// </summary>
        private System.Collections.Generic.List<JalsaLix.ApiContracts.OrderCustomerAddress_Api> _addresses = new();
        private string _name = null!;
        private string? _nr;
        /// <summary>
        /// Index of the selected tab. It starts at 0, and OnInitialized guarantees at least one
        /// address, so Current is set from the first render.
        /// </summary>
        private int _sel;
        private string? _error;
        private bool _saving;
        /// <summary>
        /// Operation id sent with each save. It is kept only when PosSendPolicy reports the last
        /// outcome as unknown, so the next Save sends the same id again; otherwise it is replaced.
        /// </summary>
        private System.Guid _saveOpId = System.Guid.NewGuid();

        private JalsaLix.ApiContracts.OrderCustomerAddress_Api? Current =>
            _sel >= 0 && _sel < _addresses.Count ? _addresses[_sel] : null;

        protected override void OnInitialized()
        {
            _name = Customer.customer_name;
            _nr = Customer.customer_nr?.ToString();
            // Keeps addresses that are active or not yet saved (empty id) and puts the default
            // first; OrderBy is stable, so the rest keep their order. Example: [A inactive, B
            // active, C active default] becomes copies of [C, B].
            _addresses = (Customer.addresses ?? new())
                .Where(a => a != null && (a.address_is_active || a.address_id == System.Guid.Empty))
                .OrderBy(a => a.address_is_default ? 0 : 1)
                .Select(Copy).ToList();
            // An empty list gets one blank address, so there is always a tab to edit.
            if (_addresses.Count == 0)
                _addresses.Add(NewAddress());
            // If no address is marked default, the first one becomes default. Several defaults
            // from the input are left as they are.
            if (!_addresses.Any(a => a.address_is_default)) _addresses[0].address_is_default = true;
        }

        /// <summary>
        /// An empty address_id marks an address the server has not stored yet, which also lets it
        /// pass the filter in OnInitialized.
        /// </summary>
        private static JalsaLix.ApiContracts.OrderCustomerAddress_Api NewAddress() => new()
        { address_id = System.Guid.Empty, address_is_active = true };

        /// <summary>
        /// address_is_active is forced to true, because only active or unsaved addresses reach this
        /// copy.
        /// </summary>
        private static JalsaLix.ApiContracts.OrderCustomerAddress_Api Copy(JalsaLix.ApiContracts.OrderCustomerAddress_Api a) => new()
        {
            address_id = a.address_id, address_name = a.address_name, address_line1 = a.address_line1,
            address_line2 = a.address_line2, address_city = a.address_city, address_zip = a.address_zip,
            address_state = a.address_state, address_tel_areacode = a.address_tel_areacode, address_tel = a.address_tel,
            address_email = a.address_email, address_special_request = a.address_special_request,
            address_is_active = true, address_is_default = a.address_is_default,
        };

        private string TabTitle(int i)
        {
            var a = _addresses[i];
            // Example: tab 0 with a blank name shows "Address 1"; a named address shows its
            // trimmed name.
            var t = string.IsNullOrWhiteSpace(a.address_name) ? $"Address {i + 1}" : a.address_name.Trim();
            return a.address_is_default ? t + " ★" : t;
        }

        private void AddAddress()
        {
            _addresses.Add(NewAddress());
            // Selects the new tab so its empty fields show at once.
            _sel = _addresses.Count - 1;
        }

        private void MakeDefault()
        {
            var cur = Current;
            if (cur == null) return;
            // Compares by reference, so exactly one address, the selected one, keeps the default
            // flag, even when two addresses hold equal data.
            foreach (var a in _addresses) a.address_is_default = ReferenceEquals(a, cur);
        }

        [Inject] private ITillShell Till { get; set; } = null!;
        [Inject] private MudBlazor.IDialogService DialogService { get; set; } = null!;
        [Inject] private JalsaLix.Waiter.Shared.Services.JalsaLixApi Api { get; set; } = null!;

        private async System.Threading.Tasks.Task TapField(string label, System.Func<string> get,
            System.Action<string> set, int max)
        {
            // Off a till, taps do nothing and typing goes through the input's oninput handler.
            if (!Till.IsTill) return;
            // The label loses trailing spaces and asterisks, so "Name *" becomes "Name" in the
            // popup title and label.
            var result = await (await DialogService.ShowAsync<PosTagDialog>(label.TrimEnd(' ', '*'),
                new MudBlazor.DialogParameters<PosTagDialog>
                {
                    { x => x.Title, label.TrimEnd(' ', '*') }, { x => x.Label, label.TrimEnd(' ', '*') },
                    { x => x.Current, get() }, { x => x.Hint, null }, { x => x.MaxLength, max },
                },
                new MudBlazor.DialogOptions { CloseOnEscapeKey = true, MaxWidth = MudBlazor.MaxWidth.Small, FullWidth = true })).Result;
            // A cancelled popup or a non-string result leaves the field unchanged.
            if (result is null || result.Canceled || result.Data is not string v) return;
            set(v);
            StateHasChanged();
        }

        private async System.Threading.Tasks.Task Save()
        {
            _error = null;
            // A name of only whitespace counts as missing; otherwise the trimmed name is saved.
            var name = string.IsNullOrWhiteSpace(_name) ? null : _name.Trim();
            if (name == null) { _error = "The customer's name is required."; return; }
            // Example: " 42 " saves 42, an empty box saves null, and "-3" or "4.5" sets the error
            // and stops.
            int? nr = null; var nrRaw = (_nr ?? "").Trim();
            if (nrRaw.Length > 0)
            {
                if (!int.TryParse(nrRaw, out var n) || n < 0) { _error = "The number must be a whole number (or left empty)."; return; }
                nr = n;
            }
            var detail = new JalsaLix.ApiContracts.OrderCustomerDetail_Api
            { customer_id = Customer.customer_id, customer_nr = nr, customer_name = name, addresses = _addresses };

            // Disables the SAVE button and shows "SAVING…" until the finally block runs.
            _saving = true;
            try
            {
                    // The id is read into a local before the call, so the request lambda uses this
                    // value even if the field is replaced later.
                    var opId = _saveOpId;
                // The PIN from the gate is used when present, otherwise the Pin parameter.
                var outcome = await JalsaLix.Waiter.Shared.Services.TillGate.WithManagerPinAsync(
                    DialogService, Till, pin => Api.SaveOrderCustomerAsync(detail, pin ?? Pin!, opId: opId),
                    r => r.IsError, r => r.code, r => r.Message);
                if (outcome.Cancelled || !JalsaLix.Waiter.Shared.Services.PosSendPolicy.IsUnknownOutcome(outcome.Result.Success, outcome.Result.HttpStatus)) _saveOpId = System.Guid.NewGuid();
                if (outcome.Cancelled) return;
                // Closing needs all three: the transport succeeded, the response is not an error,
                // and it carries a summary, which becomes the dialog's result data.
                if (outcome.Result is { Success: true, Value: { } r } && !r.IsError && r.summary is { } saved)
                    MudDialog.Close(MudBlazor.DialogResult.Ok(saved));
                else
                    _error = !outcome.Result.Success ? "Can't reach the POS service - try again."
                        : outcome.Result.Value?.Message ?? "The customer could not be saved.";
            }
            finally { _saving = false; }
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Title, content and actions are passed to MudDialog as render fragments; the sequence
        /// numbers stay fixed per position, which Blazor's diffing relies on.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "tlk-dlg");
            builder.AddComponentParameter(2, "TitleContent",
                (RenderFragment)(b => b.AddContent(0, IsNew ? "New customer" : "Edit customer")));
            builder.AddComponentParameter(3, "DialogContent", (RenderFragment)RenderContent);
            builder.AddComponentParameter(4, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "tce");

            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "tce-row");
            b.AddContent(4, Field("Name *", () => _name, v => _name = v, 128, null, "tce-field--name"));
            // The number is edited as text and only parsed in Save.
            b.AddContent(5, Field("Number", () => _nr!, v => _nr = v, 9, "numeric", "tce-field--nr"));
            b.CloseElement();

            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "tce-tabs");
            for (var i = 0; i < _addresses.Count; i++)
            {
                // The loop variable is copied because all iterations of a for loop share it;
                // without the copy, every tab would select the last index when clicked.
                var idx = i;
                b.OpenElement(8, "button");
                b.AddAttribute(9, "type", "button");
                // The selected tab gets an extra class for its highlighted look.
                b.AddAttribute(10, "class", "tkey tce-tab " + (idx == _sel ? "tce-tab--on" : null));
                b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _sel = idx));
                b.AddContent(12, TabTitle(idx));
                b.CloseElement();
            }
            b.OpenElement(13, "button");
            b.AddAttribute(14, "type", "button");
            b.AddAttribute(15, "class", "tkey tkey--green tce-tab");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAddress));
            b.AddContent(17, "ADD ADDRESS");
            b.CloseElement();
            b.CloseElement();

            // The field lambdas below capture this address object, so typing writes straight into
            // the selected copy.
            var cur = Current;
            if (cur != null)
            {
                b.OpenElement(18, "div");
                b.AddAttribute(19, "class", "tce-grid");
                b.AddContent(20, Field("Address name", () => cur.address_name, v => cur.address_name = v, 128));
                b.AddContent(21, Field("City", () => cur.address_city, v => cur.address_city = v, 64));
                b.AddContent(22, Field("Address 1", () => cur.address_line1, v => cur.address_line1 = v, 512));
                b.AddContent(23, Field("Address 2", () => cur.address_line2, v => cur.address_line2 = v, 512));
                b.AddContent(24, Field("Postcode", () => cur.address_zip, v => cur.address_zip = v, 16));
                b.AddContent(25, Field("State", () => cur.address_state, v => cur.address_state = v, 128));
                b.AddContent(26, Field("Area code", () => cur.address_tel_areacode, v => cur.address_tel_areacode = v, 32, "tel"));
                b.AddContent(27, Field("Tel", () => cur.address_tel, v => cur.address_tel = v, 128, "tel"));
                b.AddContent(28, Field("E-mail", () => cur.address_email, v => cur.address_email = v, 128, "email", "tce-field--wide"));
                b.AddContent(29, Field("Special Request", () => cur.address_special_request, v => cur.address_special_request = v, 1024, null, "tce-field--wide"));
                b.CloseElement();

                b.OpenElement(30, "div");
                b.AddAttribute(31, "class", "tce-default");
                // The default address shows a label instead of the MAKE DEFAULT button.
                if (cur.address_is_default)
                {
                    b.AddMarkupContent(32, "<span class=\"tce-default-on\">Default address</span>");
                }
                else
                {
                    b.OpenElement(33, "button");
                    b.AddAttribute(34, "type", "button");
                    b.AddAttribute(35, "class", "tkey tkey--orange tce-make-default");
                    b.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MakeDefault));
                    b.AddContent(37, "MAKE DEFAULT");
                    b.CloseElement();
                }
                b.CloseElement();
            }

            if (_error != null)
            {
                b.OpenElement(38, "div");
                b.AddAttribute(39, "class", "tce-error");
                b.AddContent(40, _error);
                b.CloseElement();
            }

            // A blank or whitespace Hint renders nothing.
            if (!string.IsNullOrWhiteSpace(Hint))
            {
                b.OpenElement(41, "div");
                b.AddAttribute(42, "class", "tcl-hint");
                b.AddContent(43, Hint);
                b.CloseElement();
            }

            b.CloseElement();
        }

        private void RenderActions(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", "tkey tkey--red tlk-cancel");
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            b.AddContent(4, "CANCEL");
            b.CloseElement();

            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "tkey tkey--green tlk-select");
            // Blocks a second Save while one is running.
            b.AddAttribute(8, "disabled", _saving);
            b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            b.AddContent(10, _saving ? "SAVING…" : "SAVE");
            b.CloseElement();
        }

        /// <summary>
        /// Builds one labelled input. Each oninput writes the value through the setter, and a click
        /// calls TapField, which only acts on a till. There, inputmode "none" keeps the device
        /// keyboard from opening.
        /// </summary>
        private Microsoft.AspNetCore.Components.RenderFragment Field(string label, System.Func<string> get,
            System.Action<string> set, int max, string? inputMode = null, string? css = null) => b =>
        {
            b.OpenElement(0, "label");
            b.AddAttribute(1, "class", "tce-field " + css);
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "tce-label");
            b.AddContent(4, label);
            b.CloseElement();
            b.OpenElement(5, "input");
            b.AddAttribute(6, "class", "tlk-input tce-input");
            b.AddAttribute(7, "value", get());
            b.AddAttribute(8, "maxlength", max);
            b.AddAttribute(9, "autocomplete", "off");
            b.AddAttribute(10, "inputmode", Till.IsTill ? "none" : inputMode);
            b.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString()!)));
            b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TapField(label, get, set, max)));
            b.CloseElement();
            b.CloseElement();
        };
    }
}
