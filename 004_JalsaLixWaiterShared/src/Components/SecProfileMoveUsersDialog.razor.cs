/*
 * Dialog component that loads the other security profiles on start, lets the user pick one as the
 * target for the employees, then calls an endpoint that takes both ids to move the users and
 * delete the profile. _others stays null until the list has loaded, which keeps the select
 * disabled, and _target stays null until a choice is made, which keeps the delete button disabled.
 * Failures from either call are stored in _error and shown under the select.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Deletes a security profile after moving its users onto another profile. Returns DialogResult.Ok(true)
/// once the profile is gone.
/// </summary>
public class SecProfileMoveUsersDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter, EditorRequired] public SecProfile_Api Profile { get; set; } = null!;
    /// <summary>The caller's level — move targets must be at or below it.</summary>
    [Parameter] public int? CallerLevel { get; set; }
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Null means the list hasn't loaded yet or failed to load; an empty list means there is no
    /// valid target.
    /// </summary>
    private List<SecProfile_Api>? _others;
    /// <summary>
    /// Bound to the select; null disables the delete button and makes MoveAndDelete do nothing.
    /// </summary>
    private Guid? _target;
    private bool _busy;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        // Asks for up to 1000 profiles sorted by display weight, so any profiles past that page
        // never appear as targets.
        var r = await Api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "secprofile_display_weight" });
        // Leaves out the profile being deleted and any profile above the caller's level; with
        // CallerLevel 5, profiles at 6 through 9 are dropped and 5 is kept, and a null CallerLevel
        // applies no cap.
        if (r.Success && r.Value?.Items is { } items)
            _others = items.Where(p => p.secprofile_id != Profile.secprofile_id
                                       && (CallerLevel is not { } lvl || p.secprofile_display_weight <= lvl)).ToList();
        else
            _error = r.Error ?? "Couldn't load the security profiles.";
    }

    private async Task MoveAndDelete()
    {
        if (_target is not { } targetId) return;
        // The previous error is cleared and the busy state is rendered before the await, which
        // disables both the select and the delete button.
        _busy = true; _error = null; StateHasChanged();
        // The finally block re-renders explicitly so that the controls are enabled again after a
        // failure.
        try
        {
            var r = await Api.DeleteSecProfileMoveUsersAsync(Profile.secprofile_id, targetId);

            // Only the transport success flag is checked here, unlike the edit dialog, which also
            // inspects the returned value.
            if (r.Success)
                MudDialog.Close(DialogResult.Ok(true));
            else
                _error = r.Error ?? "Couldn't delete the security profile.";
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
                text.AddContent(6, "Profile ");
                text.OpenElement(7, "b");
                text.AddContent(8, Profile.secprofile_name);
                text.CloseElement();
                text.AddContent(9, " is used by ");
                text.AddContent(10, Profile.secprofile_user_count);
                text.AddContent(11, " employee");
                // A null count is treated as 0 for the plural, so 1 reads "employee" while 0, null
                // or 2 read "employees".
                text.AddContent(12, Profile.secprofile_user_count.GetValueOrDefault() == 1 ? "" : "s");
                text.AddContent(13, ". Pick the profile they move to; then ");
                text.OpenElement(14, "b");
                text.AddContent(15, Profile.secprofile_name);
                text.CloseElement();
                text.AddContent(16, " is deleted.");
            }));
            content.CloseComponent();

            content.OpenComponent<MudSelect<Guid?>>(18);
            content.AddComponentParameter(19, "Label", "Move the employees to");
            content.AddComponentParameter(20, "Variant", Variant.Outlined);
            content.AddComponentParameter(21, "Dense", true);
            // Stays disabled until the profile list arrives, and stays disabled for good if
            // loading failed.
            content.AddComponentParameter(22, "Disabled", _busy || _others is null);
            content.AddComponentParameter(23, "Value", _target);
            content.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { _target = value; }));
            content.AddAttribute(25, "ChildContent", (RenderFragment)(items =>
            {
                // Before the list has loaded, no options are rendered.
                foreach (var p in _others ?? new List<SecProfile_Api>())
                {
                    items.OpenComponent<MudSelectItem<Guid?>>(26);
                    // Cast to Guid? so each option's value type matches the MudSelect<Guid?> it
                    // belongs to.
                    items.AddComponentParameter(27, "Value", (Guid?)p.secprofile_id);
                    items.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddContent(29, p.secprofile_name);
                        item.AddContent(30, " (level ");
                        item.AddContent(31, p.secprofile_display_weight);
                        item.AddContent(32, ")");
                    }));
                    items.CloseComponent();
                }
            }));
            content.CloseComponent();

            if (_error is not null)
            {
                content.OpenComponent<ApiErrorAlert>(33);
                content.AddComponentParameter(34, "Error", _error);
                content.AddComponentParameter(35, "Dense", true);
                content.AddComponentParameter(36, "Class", "mt-2");
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(37, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(38);
            actions.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(43);
            actions.AddComponentParameter(44, "Color", Color.Error);
            actions.AddComponentParameter(45, "Variant", Variant.Filled);
            // Needs a chosen target and no call in progress; the Error colour marks this as the
            // action that deletes the profile.
            actions.AddComponentParameter(46, "Disabled", _busy || _target is null);
            actions.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveAndDelete));
            actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, _busy ? "Moving…" : "Move employees & delete")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
