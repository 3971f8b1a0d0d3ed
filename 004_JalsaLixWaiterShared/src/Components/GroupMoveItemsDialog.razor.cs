/*
 * Asks the user where a group's items should go before the group is deleted. On initialization it
 * loads every other group into a select. On confirm it makes one API call that moves the items to
 * the chosen group and deletes this one, then closes with Ok(true). Four fields carry the state:
 * the loaded list, the chosen target, a busy flag and an error text. The render tree reads all
 * four, so the controls are re-rendered after each change. The confirm button stays disabled until
 * a target is picked and while a request runs. The select stays disabled until the list has
 * loaded.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// "Move the items to…" when a group that still has items is deleted. Picks the
/// group they move to, then deletes the group. Closes with <c>true</c> once done.
/// </summary>
public class GroupMoveItemsDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the hosting MudBlazor dialog and null-forgiven at Close and Cancel, so this
    /// component has to be shown as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// The group being deleted: its id is left out of the targets and sent to the delete call, and
    /// its name and item count fill the message.
    /// </summary>
    [Parameter, EditorRequired] public Group_Api Group { get; set; } = default!;

    /// <summary>
    /// Null until the load succeeds and stays null if it fails, which keeps the select disabled and
    /// empty.
    /// </summary>
    private List<Group_Api>? _others;
    private Guid? _target;
    private bool _busy;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        // Every group except the one being deleted.
        var result = await Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "group_display_weight" });
        // Both a successful result and a non-null Items list are required; otherwise the API
        // error, or fallback text, is shown.
        if (result.Success && result.Value?.Items is { } groups)
            _others = groups.Where(g => g.group_id != Group.group_id).ToList();
        else
            _error = result.Error ?? "Couldn't load the groups.";
    }

    private async Task MoveAndDelete()
    {
        // The button is disabled without a target, so this return is a second guard against
        // running with nothing picked.
        if (_target is not { } target) return;
        _busy = true;
        _error = null;
        // Renders before the await so the "Moving…" label and the disabled controls show while the
        // request is in flight.
        StateHasChanged();
        try
        {
            var result = await Api.DeleteGroupMoveItemsAsync(Group.group_id, target);
            // The finally block still runs after this return and resets _busy.
            if (result.Success) { MudDialog!.Close(DialogResult.Ok(true)); return; }
            // On failure the dialog stays open with the error, and the user can pick again or
            // cancel.
            _error = result.Error ?? "Couldn't delete the group.";
        }
        finally { _busy = false; StateHasChanged(); }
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
                text.AddMarkupContent(6, "Group ");
                text.OpenElement(7, "b");
                text.AddContent(8, Group.group_name);
                text.CloseElement();
                text.AddContent(9, " still has ");
                text.AddContent(10, Group.group_item_count);
                text.AddContent(11, " item");
                // A null count counts as 0 for the plural: a count of 1 gives "item", while 0, 3
                // or null give "items".
                text.AddContent(12, Group.group_item_count.GetValueOrDefault() == 1 ? "" : "s");
                text.AddMarkupContent(13, ". Pick the group they move to; then ");
                text.OpenElement(14, "b");
                text.AddContent(15, Group.group_name);
                text.CloseElement();
                text.AddMarkupContent(16, " is deleted.");
            }));
            content.CloseComponent();

            content.OpenComponent<MudSelect<Guid?>>(18);
            content.AddComponentParameter(19, "Label", "Move the items to");
            content.AddComponentParameter(20, "Variant", Variant.Outlined);
            content.AddComponentParameter(21, "Dense", true);
            content.AddComponentParameter(22, "Disabled", _busy || _others is null);
            content.AddComponentParameter(23, "Value", _target);
            content.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<Guid?>(this, value => { _target = value; }));
            content.AddAttribute(25, "ChildContent", (RenderFragment)(items =>
            {
                // An empty list stands in before loading, so no options render.
                foreach (var g in _others ?? new List<Group_Api>())
                {
                    items.OpenComponent<MudSelectItem<Guid?>>(26);
                    items.AddComponentParameter(27, "Value", (Guid?)g.group_id);
                    items.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddContent(29, g.group_name);
                        // A group number is appended when present; for example, a group named Bar
                        // with number 5 shows as "Bar (5)".
                        item.AddContent(30, g.group_nr is { } nr ? $" ({nr})" : "");
                    }));
                    items.CloseComponent();
                }
            }));
            content.CloseComponent();

            // The error is cleared at the start of each attempt, so a stale message disappears
            // once the user retries.
            if (_error is not null)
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
            actions.AddComponentParameter(37, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Cancel()));
            actions.AddAttribute(38, "ChildContent", (RenderFragment)(label => label.AddContent(39, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(41);
            actions.AddComponentParameter(42, "Color", Color.Error);
            actions.AddComponentParameter(43, "Variant", Variant.Filled);
            actions.AddComponentParameter(44, "Disabled", _busy || _target is null);
            actions.AddComponentParameter(45, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, MoveAndDelete));
            actions.AddAttribute(46, "ChildContent", (RenderFragment)(label =>
                label.AddContent(47, _busy ? "Moving…" : "Move items & delete")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
