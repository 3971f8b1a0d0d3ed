/*
 * Creates or edits one report set through a MudBlazor dialog. OnInitializedAsync copies the
 * incoming Set into private fields and loads the security profiles for the picker. BuildRenderTree
 * draws inputs that read those fields and write them back through Bind. Save then builds a fresh
 * ReportSet_Api from the fields and calls update or create depending on IsEdit. A success closes
 * the dialog with Ok(true); a failure keeps it open and shows the error under the form.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

// The one named-set form: create or edit a report set (category) name, visibility and run-at flags.
public class ReportSetEditDialog : ComponentBase
{
    /// <summary>
    /// Dialog host instance cascaded in by MudBlazor; Save closes through it on success and the
    /// Cancel button cancels through it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [Parameter] public ReportSet_Api? Set { get; set; }  // null = create

    private string? _name;
    // Visible-for: empty = everyone, else users at or above the chosen security profile.
    private Guid? _secProfileId;
    private List<SecProfile_Api> _profiles = new();
    private bool _isActive = true; private bool _editModeOnly; private bool _runAtEod; private bool _runAtClockOut; private bool _runAtCashup;
    private bool _runVisible = true;  // Run at mode, shown when any run-at flag is set: visible vs in background
    private bool _busy; private string? _error;

    /// <summary>
    /// A Set whose id is Guid.Empty still pre-fills the form in OnInitializedAsync, but it counts
    /// as a create, so Save sends Guid.Empty and calls CreateReportSetAsync.
    /// </summary>
    private bool IsEdit => Set != null && Set.reportset_id != Guid.Empty;

    protected override async Task OnInitializedAsync()
    {
        if (Set != null)
        {
            _name = Set.reportset_name;
            _isActive = IsEdit ? Set.reportset_is_active : true;  // create = always Active until switched off here
            // An empty Guid is turned into null, so the picker shows as cleared ("everyone")
            // rather than holding a value that matches none of its items.
            _secProfileId = Set.reportset_secprofile_id is { } s && s != Guid.Empty ? s : null;
            _editModeOnly = Set.reportset_is_editmode_only;
            _runAtEod = Set.reportset_runat_eod; _runAtClockOut = Set.reportset_runat_clockout; _runAtCashup = Set.reportset_runat_cashup;
            _runVisible = Set.reportset_run_visible;
        }
        var r = await Api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 1000 });  // every level
        // If the call fails or returns no items, _profiles stays empty and the picker has no
        // options, while any _secProfileId copied from Set is kept and saved unchanged.
        if (r.Success && r.Value?.Items is { })
            _profiles = SecProfileLabel.ByLevel(r.Value.Items);
    }

    // Create or update; closes the dialog with Ok(true) on success.
    private async Task Save()
    {
        // StateHasChanged runs before the first await, so the Save button turns disabled and reads
        // "Saving…" at once, which blocks a second click while the request is in flight.
        _error = null; _busy = true; StateHasChanged();
        try
        {
            // Only the form fields come from the dialog. The description is carried over from Set,
            // and the display weight is kept on edit or set to 0 on create. The name is trimmed
            // here, and the Save button's IsNullOrWhiteSpace check means the trimmed name is not
            // empty.
            var s = new ReportSet_Api
            {
                reportset_id = IsEdit ? Set!.reportset_id : Guid.Empty,
                reportset_name = _name?.Trim(),
                reportset_descr = Set?.reportset_descr,
                reportset_is_active = _isActive,
                reportset_display_weight = IsEdit ? Set!.reportset_display_weight : 0,
                reportset_secprofile_id = _secProfileId,
                reportset_is_editmode_only = _editModeOnly,
                reportset_runat_eod = _runAtEod, reportset_runat_clockout = _runAtClockOut, reportset_runat_cashup = _runAtCashup,
                reportset_run_visible = _runVisible,
            };
            var r = IsEdit ? await Api.UpdateReportSetAsync(s) : await Api.CreateReportSetAsync(s);
            // The early return skips setting _error; the finally block still clears _busy.
            if (r.Success) { MudDialog.Close(DialogResult.Ok(true)); return; }
            // When the API gives no error text, a fallback message is used that names the action
            // tried: "save" on edit, "create" otherwise.
            _error = r.Error ?? (IsEdit ? "Couldn't save the report set." : "Couldn't create the report set.");
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Passing this as the receiver makes Blazor re-render this component after the setter runs.
    /// That is why the Save button's enabled state and the "Run at mode" section update as soon as
    /// an input changes.
    /// </summary>
    private EventCallback<T> Bind<T>(Action<T> set) => EventCallback.Factory.Create(this, set);

    /// <summary>
    /// The markup is built in code. Each sequence number is a fixed constant per call site, which
    /// Blazor's diffing needs, so keep them unchanged and unique when adding or moving components.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildActions);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder b)
    {
        // Name and Active on one row
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex align-center");
        b.AddAttribute(2, "style", "gap:12px;");
        b.OpenComponent<MudTextField<string>>(3);
        b.AddComponentParameter(4, "Label", "Name");
        b.AddComponentParameter(5, "Required", true);
        b.AddComponentParameter(6, "RequiredError", "Name is required");
        b.AddComponentParameter(7, "Immediate", true);
        b.AddComponentParameter(8, "Class", "flex-grow-1 mb-2");
        b.AddComponentParameter(9, "Value", _name);
        // With Immediate set, ValueChanged fires on each keystroke rather than on blur, so the
        // Save button enables as soon as the name has a non-space character.
        b.AddComponentParameter(10, "ValueChanged", Bind<string>(v => _name = v));
        b.CloseComponent();
        b.OpenComponent<MudCheckBox<bool>>(11);
        b.AddComponentParameter(12, "Color", Color.Primary);
        b.AddComponentParameter(13, "Dense", true);
        b.AddComponentParameter(14, "Label", "Active");
        b.AddComponentParameter(15, "Value", _isActive);
        b.AddComponentParameter(16, "ValueChanged", Bind<bool>(v => _isActive = v));
        b.CloseComponent();
        b.CloseElement();

        // Visible for
        b.OpenComponent<MudSelect<Guid?>>(17);
        b.AddComponentParameter(18, "Label", "Visible for");
        b.AddComponentParameter(19, "Clearable", true);
        b.AddComponentParameter(20, "Margin", Margin.Dense);
        b.AddComponentParameter(21, "Dense", true);
        b.AddComponentParameter(22, "Class", "mb-2");
        b.AddComponentParameter(23, "HelperText", "Users at or above this security profile; empty = everyone");
        b.AddComponentParameter(24, "Value", _secProfileId);
        b.AddComponentParameter(25, "ValueChanged", Bind<Guid?>(v => _secProfileId = v));
        b.AddAttribute(26, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var p in _profiles)
            {
                items.OpenComponent<MudSelectItem<Guid?>>(27);
                // The id is cast to Guid? so each item's value type matches the MudSelect<Guid?>
                // it sits in.
                items.AddComponentParameter(28, "Value", (Guid?)p.secprofile_id);
                // Options follow the order of _profiles, as returned by SecProfileLabel.ByLevel,
                // and each is labelled by SecProfileLabel.For.
                items.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, SecProfileLabel.For(p))));
                items.CloseComponent();
            }
        }));
        b.CloseComponent();

        b.OpenComponent<MudCheckBox<bool>>(31);
        b.AddComponentParameter(32, "Dense", true);
        b.AddComponentParameter(33, "Label", "Visible only in edit mode");
        b.AddComponentParameter(34, "Value", _editModeOnly);
        b.AddComponentParameter(35, "ValueChanged", Bind<bool>(v => _editModeOnly = v));
        b.CloseComponent();

        // Run at
        b.OpenComponent<MudText>(36);
        b.AddComponentParameter(37, "Typo", Typo.subtitle2);
        b.AddComponentParameter(38, "Class", "mt-3");
        b.AddAttribute(39, "ChildContent", (RenderFragment)(t => t.AddContent(40, "Run at")));
        b.CloseComponent();
        b.OpenElement(41, "div");
        b.AddAttribute(42, "class", "d-flex flex-wrap");
        b.AddAttribute(43, "style", "gap:4px 16px;");
        b.OpenComponent<MudCheckBox<bool>>(44);
        b.AddComponentParameter(45, "Dense", true);
        b.AddComponentParameter(46, "Label", "EOD Close");
        b.AddComponentParameter(47, "Value", _runAtEod);
        b.AddComponentParameter(48, "ValueChanged", Bind<bool>(v => _runAtEod = v));
        b.CloseComponent();
        b.OpenComponent<MudCheckBox<bool>>(49);
        b.AddComponentParameter(50, "Dense", true);
        b.AddComponentParameter(51, "Label", "Employee Clock Out");
        b.AddComponentParameter(52, "Value", _runAtClockOut);
        b.AddComponentParameter(53, "ValueChanged", Bind<bool>(v => _runAtClockOut = v));
        b.CloseComponent();
        b.OpenComponent<MudCheckBox<bool>>(54);
        b.AddComponentParameter(55, "Dense", true);
        b.AddComponentParameter(56, "Label", "Cashup");
        b.AddComponentParameter(57, "Value", _runAtCashup);
        b.AddComponentParameter(58, "ValueChanged", Bind<bool>(v => _runAtCashup = v));
        b.CloseComponent();
        b.CloseElement();

        // The mode choice appears only while at least one run-at box is ticked. _runVisible keeps
        // its value when the section is hidden and is still sent by Save.
        if (_runAtEod || _runAtClockOut || _runAtCashup)
        {
            b.OpenComponent<MudText>(59);
            b.AddComponentParameter(60, "Typo", Typo.subtitle2);
            b.AddComponentParameter(61, "Class", "mt-2");
            b.AddAttribute(62, "ChildContent", (RenderFragment)(t => t.AddContent(63, "Run at mode")));
            b.CloseComponent();
            b.OpenComponent<MudRadioGroup<bool>>(64);
            b.AddComponentParameter(65, "Value", _runVisible);
            b.AddComponentParameter(66, "ValueChanged", Bind<bool>(v => _runVisible = v));
            b.AddAttribute(67, "ChildContent", (RenderFragment)(radios =>
            {
                radios.OpenComponent<MudRadio<bool>>(68);
                // The radio value true means "Visible" and false means "In background"; the group
                // writes it straight into _runVisible.
                radios.AddComponentParameter(69, "Value", true);
                radios.AddComponentParameter(70, "Dense", true);
                radios.AddAttribute(71, "ChildContent", (RenderFragment)(t => t.AddContent(72, "Visible")));
                radios.CloseComponent();
                radios.OpenComponent<MudRadio<bool>>(73);
                radios.AddComponentParameter(74, "Value", false);
                radios.AddComponentParameter(75, "Dense", true);
                radios.AddAttribute(76, "ChildContent", (RenderFragment)(t => t.AddContent(77, "In background")));
                radios.CloseComponent();
            }));
            b.CloseComponent();
        }

        // _error is set only by a failed Save and is cleared at the start of the next Save.
        if (_error != null)
        {
            b.OpenComponent<ApiErrorAlert>(78);
            b.AddComponentParameter(79, "Error", _error);
            b.AddComponentParameter(80, "Dense", true);
            b.AddComponentParameter(81, "Class", "mt-2");
            b.CloseComponent();
        }
    }

    private void BuildActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        // Cancel closes the dialog without the Ok(true) result that Save returns.
        b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, "Cancel")));
        b.CloseComponent();
        b.OpenComponent<MudButton>(4);
        b.AddComponentParameter(5, "Color", Color.Primary);
        b.AddComponentParameter(6, "Variant", Variant.Filled);
        b.AddComponentParameter(7, "Disabled", string.IsNullOrWhiteSpace(_name) || _busy);
        b.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        // While busy the label reads "Saving…"; otherwise "Save" for an existing set or "Create"
        // for a new one.
        b.AddAttribute(9, "ChildContent", (RenderFragment)(t => t.AddContent(10, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
        b.CloseComponent();
    }
}
