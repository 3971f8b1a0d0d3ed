/*
 * Form dialog that creates or updates a department through JalsaLixApi. OnInitialized copies the
 * incoming Department into private fields, and the render tree binds each input to one of those
 * fields. Save builds a new Department_Api from the fields and sends it to the update or the
 * create endpoint, depending on IsEdit. The Save button stays disabled while the name is empty or
 * whitespace, or while a request is running. A failed request keeps the dialog open and shows the
 * error beneath the inputs.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a department: name, description, sort order and active flag.
/// Pass the existing department to edit it; leave it null to create a new one.
/// Close the dialog with <see cref="DialogResult.Ok{T}(T)"/> (value:
/// <c>true</c>) when something was saved, so the caller knows to reload.
/// Errors reported by the API are shown in the dialog.
/// </summary>
public class DepartmentEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>null for a new department; the existing one being edited otherwise.</summary>
    [Parameter] public Department_Api? Department { get; set; }

    /// <summary>
    /// Edit mode needs a department with a real id. A Department passed in with Guid.Empty only
    /// pre-fills the form and is still sent to the create endpoint.
    /// </summary>
    private bool IsEdit => Department is not null && Department.department_id != Guid.Empty;

    private string? _name;
    private string? _descr;
    /// <summary>
    /// Defaults to true so a new department starts active; OnInitialized keeps this default even
    /// when a template department with an empty id is passed.
    /// </summary>
    private bool _isActive = true;
    private int _displayWeight;

    /// <summary>
    /// _busy disables the Save button and switches its label to "Saving…"; _error, when set,
    /// renders an ApiErrorAlert under the inputs.
    /// </summary>
    private bool _busy;
    private string? _error;

    protected override void OnInitialized()
    {
        if (Department is not null)
        {
            _name = Department.department_name;
            _descr = Department.department_descr;
            _displayWeight = Department.department_display_weight;
            // When creating from a template (id is Guid.Empty), the incoming active flag is
            // ignored and the new department starts active.
            _isActive = IsEdit ? Department.department_is_active : true;
        }
    }

    private async Task Save()
    {
        // Clearing the old error and re-rendering before the await hides the alert and disables
        // the button while the request is in flight, so a second click cannot start another save.
        _error = null;
        _busy = true;
        StateHasChanged();
        try
        {
            // The payload is a new object built from the form fields, so this method never writes
            // to the caller's Department, whether the save succeeds or fails.
            var payload = new Department_Api
            {
                department_id = IsEdit ? Department!.department_id : Guid.Empty,
                department_name = _name?.Trim(),
                department_is_active = _isActive,
                department_display_weight = _displayWeight,
                department_descr = _descr?.Trim() ?? ""
            };

            var result = IsEdit
                ? await Api.UpdateDepartmentAsync(payload)
                : await Api.CreateDepartmentAsync(payload);

            if (result.Success)
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            // On failure the dialog stays open and shows the API's own message, or else a generic
            // message that matches the mode.
            _error = result.Error ?? (IsEdit ? "Couldn't save the department." : "Couldn't create the department.");
        }
        finally
        {
            // Runs on success, failure and exception alike. Save makes no further StateHasChanged
            // call, so the re-render that shows the cleared flag comes from the completed event
            // callback that invoked Save.
            _busy = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed constants so the renderer can match frames between
        // renders; they must stay unique and unchanged, but gaps between them are allowed.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(2);
            content.AddComponentParameter(3, "Label", "Name");
            content.AddComponentParameter(4, "Required", true);
            content.AddComponentParameter(5, "RequiredError", "Name is required");
            // Immediate pushes each keystroke into _name, so the Save button's disabled check
            // follows the typing instead of waiting for the field to lose focus.
            content.AddComponentParameter(6, "Immediate", true);
            content.AddComponentParameter(7, "Class", "mb-2");
            content.AddComponentParameter(8, "Value", _name);
            content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(11);
            content.AddComponentParameter(12, "Label", "Description");
            content.AddComponentParameter(13, "Immediate", true);
            content.AddComponentParameter(14, "Class", "mb-2");
            content.AddComponentParameter(15, "MaxLength", 128);
            content.AddComponentParameter(16, "Value", _descr);
            content.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _descr = value));
            content.CloseComponent();

            content.OpenComponent<AppNumericField<int>>(19);
            content.AddComponentParameter(20, "Label", "Display order");
            content.AddComponentParameter(21, "Class", "mb-2");
            content.AddComponentParameter(22, "Value", _displayWeight);
            content.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _displayWeight = value));
            content.CloseComponent();

            content.OpenComponent<MudCheckBox<bool>>(25);
            content.AddComponentParameter(26, "Color", Color.Primary);
            content.AddComponentParameter(27, "Dense", true);
            content.AddComponentParameter(28, "Label", "Active");
            content.AddComponentParameter(29, "Value", _isActive);
            content.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _isActive = value));
            content.CloseComponent();

            // The alert appears only after a failed save and disappears when the next save starts.
            if (_error != null)
            {
                content.OpenComponent<ApiErrorAlert>(31);
                content.AddComponentParameter(32, "Error", _error);
                content.AddComponentParameter(33, "Dense", true);
                content.AddComponentParameter(34, "Class", "mt-2");
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(35, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(36);
            actions.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(41);
            actions.AddComponentParameter(42, "Color", Color.Primary);
            actions.AddComponentParameter(43, "Variant", Variant.Filled);
            // A name of "   " keeps the button disabled because IsNullOrWhiteSpace ignores the
            // spaces, just as it would reject them after Save trims them.
            actions.AddComponentParameter(44, "Disabled", string.IsNullOrWhiteSpace(_name) || _busy);
            actions.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, _busy ? "Saving…" : IsEdit ? "Save" : "Create")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
