/*
 * Dialog that moves a department's items to another department and deletes the first one, all
 * through a single API call. OnInitializedAsync fetches up to 1000 departments, including inactive
 * ones, ordered by display weight. It keeps every department except the one being deleted as a
 * choice. Picking an entry sets _target, which enables the delete button. MoveAndDelete sends both
 * ids to DeleteDepartmentMoveItemsAsync; it closes the dialog on success, or shows the error and
 * stays open otherwise.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// "Department still has items" → "Move the items to …" → the items are moved and
/// the department is deleted. Loads the other departments to choose from; closes with
/// <see cref="DialogResult.Ok{T}(T)"/> (value: <c>true</c>) once the move + delete
/// succeeded so the caller knows to reload.
/// </summary>
public class DepartmentMoveItemsDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>The department being deleted (sent as the path parameter).</summary>
    [Parameter, EditorRequired] public Department_Api Department { get; set; } = null!;

    /// <summary>
    /// _others stays null if loading failed, which keeps the select disabled. _target stays null
    /// until the user picks a department, which keeps the delete button disabled.
    /// </summary>
    private List<Department_Api>? _others;
    private Guid? _target;

    private bool _busy;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        // Only one page is requested, so at most 1000 departments are offered as choices.
        var result = await Api.GetDepartmentsAsync(new EntityListRequest_Api
        {
            PageSize = 1000,
            IncludeInactive = true,
            SortBy = "department_display_weight"
        });
        // A successful result with a null Value counts as a failure: _others stays null and the
        // fallback message is shown, unless the result carries its own error.
        var items = result.Success ? result.Value?.Items : null;
        if (items is not null)
            _others = items.Where(d => d.department_id != Department.department_id).ToList();
        else
            _error = result.Error ?? "Couldn't load the departments.";
    }

    private async Task MoveAndDelete()
    {
        // The pattern match unwraps the nullable id; without a selection the method returns and
        // does nothing.
        if (_target is not Guid target) return;
        _busy = true;
        _error = null;
        // Re-rendering before the await disables both the select and the button and sets the label
        // to "Moving…" while the request runs.
        StateHasChanged();
        try
        {
            var result = await Api.DeleteDepartmentMoveItemsAsync(Department.department_id, target);
            if (result.Success)
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            _error = result.Error ?? "Couldn't delete the department.";
        }
        finally
        {
            // Runs in every outcome, so a failed attempt re-enables the controls. On success the
            // dialog has already been closed.
            _busy = false;
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(2);
            content.AddComponentParameter(3, "Typo", Typo.body2);
            content.AddComponentParameter(4, "Class", "mb-3");
            content.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(6, "Department ");
                text.OpenElement(7, "b");
                text.AddContent(8, Department.department_name);
                text.CloseElement();
                text.AddContent(9, " still has ");
                // department_item_count is nullable, so a null count prints no number at all.
                text.AddContent(10, Department.department_item_count);
                text.AddContent(11, " item");
                // The plural check treats null as 0. For example, 1 gives "1 item", while 3 gives
                // "3 items".
                text.AddContent(12, Department.department_item_count.GetValueOrDefault() == 1 ? "" : "s");
                text.AddMarkupContent(13, ". Pick the department they move to; then ");
                text.OpenElement(14, "b");
                text.AddContent(15, Department.department_name);
                text.CloseElement();
                text.AddMarkupContent(16, " is deleted.");
            }));
            content.CloseComponent();

            content.OpenComponent<MudSelect<Guid?>>(18);
            content.AddComponentParameter(19, "Label", "Move the items to");
            content.AddComponentParameter(20, "Variant", Variant.Outlined);
            content.AddComponentParameter(21, "Dense", true);
            // The select stays locked while a request runs, and also when loading failed and no
            // choices exist.
            content.AddComponentParameter(22, "Disabled", _busy || _others == null);
            content.AddComponentParameter(23, "Value", _target);
            content.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _target = value));
            content.AddAttribute(25, "ChildContent", (RenderFragment)(options =>
            {
                // A null list becomes an empty one, so a failed load renders a select with no
                // options.
                foreach (var d in _others ?? new List<Department_Api>())
                {
                    options.OpenComponent<MudSelectItem<Guid?>>(26);
                    // The cast makes each option's value type match MudSelect<Guid?>, so picking
                    // one sets _target directly.
                    options.AddComponentParameter(27, "Value", (Guid?)d.department_id);
                    options.AddAttribute(28, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(29, d.department_name);
                        // Inactive departments remain valid targets; they are only marked with "
                        // (inactive)".
                        label.AddContent(30, d.department_is_active ? "" : " (inactive)");
                    }));
                    options.CloseComponent();
                }
            }));
            content.CloseComponent();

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
            // Cancel closes the dialog without an Ok result, so the caller does not reload and
            // nothing is deleted.
            actions.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(41);
            actions.AddComponentParameter(42, "Color", Color.Error);
            actions.AddComponentParameter(43, "Variant", Variant.Filled);
            // Enabled only when a target is picked and no request is running.
            actions.AddComponentParameter(44, "Disabled", _busy || _target is null);
            actions.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveAndDelete));
            actions.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, _busy ? "Moving…" : "Move items & delete")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
