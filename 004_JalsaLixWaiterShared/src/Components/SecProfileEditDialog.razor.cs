/*
 * Dialog component that edits or creates a security profile, keeping the form values in private
 * fields that the rendered inputs write back to through their ValueChanged callbacks. Save checks
 * the level, builds a SecProfile_Api from the fields, sends it to the update or create endpoint
 * depending on IsEdit, and either closes the dialog or stores an error that the next render shows.
 * The markup is built by hand in BuildRenderTree, with one fragment for the dialog content and one
 * for the action buttons.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create / edit a security profile. Returns DialogResult.Ok(true) when saved; a null
/// profile means create. Display level is the hierarchy (Driver 1 … Owner 9): higher = more access.
/// </summary>
public class SecProfileEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public SecProfile_Api? Profile { get; set; }
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Edit mode needs both a Profile and a non-empty id, so a Profile whose id is Guid.Empty still
    /// fills in the form but is saved through the create call.
    /// </summary>
    private bool IsEdit => Profile is not null && Profile.secprofile_id != Guid.Empty;
    /// <summary>
    /// Nullable because the numeric field can be cleared, and a cleared value disables Save; a new
    /// profile starts at 0.
    /// </summary>
    private int? _level = 0;
    private string? _name, _descr;
    private bool _busy;
    private string? _error;

    /// <summary>
    /// Copies the profile into the form fields once, so editing them never changes the Profile
    /// object that was passed in.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Profile is not null)
        {
            _level = Profile.secprofile_display_weight;
            _name = Profile.secprofile_name;
            _descr = Profile.secprofile_descr;
        }
    }

    private async Task Save()
    {
        _error = null;
        // The pattern both rejects null and captures the value, so a cleared field or a value such
        // as -1 sets the message and no API call is made.
        if (_level is not { } level || level < 0) { _error = "Level must be 0 or greater."; return; }

        // Renders the busy state ("Saving…", disabled button) before the await, so the button
        // can't be clicked a second time while the call is running.
        _busy = true; StateHasChanged();
        try
        {
            // Name and description are trimmed and stay null if they were null; a create always
            // sends Guid.Empty as the id.
            var api = new SecProfile_Api
            {
                secprofile_id = IsEdit ? Profile!.secprofile_id : Guid.Empty,
                secprofile_name = _name?.Trim(),
                secprofile_descr = _descr?.Trim(),
                secprofile_display_weight = level,
            };
            var r = IsEdit ? await Api.UpdateSecProfileAsync(api) : await Api.CreateSecProfileAsync(api);

            // Success needs the transport to succeed and a returned value that isn't flagged as an
            // error; otherwise the message comes from the value first, then the transport error,
            // then a text that depends on the mode.
            if (r.Success && r.Value is { } v && !v.IsError)
                MudDialog.Close(DialogResult.Ok(true));
            else
                _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the profile." : "Couldn't create the profile.");
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Sequence numbers are fixed constants for each call site, which lets the renderer match
    /// elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AppNumericField<int?>>(2);
            content.AddComponentParameter(3, "Label", "Level");
            content.AddComponentParameter(4, "Required", true);
            content.AddComponentParameter(5, "RequiredError", "Level is required");
            content.AddComponentParameter(6, "Min", (int?)0);
            content.AddComponentParameter(7, "Immediate", true);
            content.AddComponentParameter(8, "Class", "mb-2");
            content.AddComponentParameter(9, "Margin", Margin.Dense);
            content.AddComponentParameter(10, "HelperText", "Higher = more access (e.g. Driver 1 … Owner 9).");
            content.AddComponentParameter(11, "Value", _level);
            // With Immediate set, _level follows every keystroke, so the Save button's disabled
            // state updates while the user types.
            content.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { _level = value; }));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(14);
            content.AddComponentParameter(15, "Label", "Name");
            content.AddComponentParameter(16, "Required", true);
            content.AddComponentParameter(17, "RequiredError", "Name is required");
            content.AddComponentParameter(18, "Immediate", true);
            content.AddComponentParameter(19, "Class", "mb-2");
            content.AddComponentParameter(20, "Value", _name);
            content.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _name = value; }));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(23);
            content.AddComponentParameter(24, "Label", "Description");
            content.AddComponentParameter(25, "Margin", Margin.Dense);
            content.AddComponentParameter(26, "Class", "mb-2");
            content.AddComponentParameter(27, "Value", _descr);
            content.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _descr = value; }));
            content.CloseComponent();

            // The alert appears only while _error is set, and Save clears it at the start of every
            // attempt.
            if (_error is not null)
            {
                content.OpenComponent<ApiErrorAlert>(29);
                content.AddComponentParameter(30, "Error", _error);
                content.AddComponentParameter(31, "Dense", true);
                content.AddComponentParameter(32, "Class", "mt-2");
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(33, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(34);
            actions.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(39);
            actions.AddComponentParameter(40, "Color", Color.Primary);
            actions.AddComponentParameter(41, "Variant", Variant.Filled);
            // A negative level isn't blocked here, only a blank name, an empty level or a running
            // save; Save itself rejects the negative case.
            actions.AddComponentParameter(42, "Disabled", string.IsNullOrWhiteSpace(_name) || _level is null || _busy);
            actions.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
