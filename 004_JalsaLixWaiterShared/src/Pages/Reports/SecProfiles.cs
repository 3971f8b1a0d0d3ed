/*
 * A back-office list of security profiles built on EntityListPage. The page supplies the title,
 * breadcrumbs, grid id, default sort, access rule, fetch call and column set, and the base class
 * does the listing. Create, edit and delete all go through ShowAsync, which opens a dialog with a
 * caption and the message to show on success. Create and edit share one dialog, told apart only by
 * whether a Profile is passed. Delete opens the move-users dialog with the row's profile instead
 * of deleting at once.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Back-office list of security profiles (the Back Office screen's SECURITY PROFILES, 95292): the
/// levels the Permissions page hands rights to. New and a row open
/// <see cref="SecProfileEditDialog"/>; delete goes through <see cref="SecProfileMoveUsersDialog"/>,
/// which moves the profile's employees to another one first.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/secprofiles")]
public sealed class SecProfiles : EntityListPage<SecProfile_Api>
{
    protected override string Title => "Security Profiles";
    protected override List<BreadcrumbItem> Trail => Crumbs.SecProfiles();
    protected override string Noun => "security profile";
    protected override string GridId => "secprofiles";
    /// <summary>
    /// The default sort uses the display weight, the same field the Level column sorts by.
    /// </summary>
    protected override GridSort DefaultSort => new("secprofile_display_weight");
    /// <summary>
    /// Viewing needs the store settings right, the same one the Store Settings hub checks.
    /// </summary>
    protected override bool CanView => Session.CanAccessStoreSettings;

    /// <summary>
    /// The base page's paging and sort request goes to the API unchanged.
    /// </summary>
    protected override Task<ApiResult<PagedResult_Api<SecProfile_Api>>> FetchAsync(EntityListRequest_Api request) => Api.GetSecProfilesAsync(request);

    protected override List<EntityColumn<SecProfile_Api>> AllColumns() =>
    [
        EntityColumn<SecProfile_Api>.Int("level", "Level", p => p.secprofile_display_weight, sortField: "secprofile_display_weight"),
        EntityColumn<SecProfile_Api>.Custom("name", "Name", p => b => b.AddContent(0, string.IsNullOrWhiteSpace(p.secprofile_name) ? "—" : p.secprofile_name),
            sortField: "secprofile_name", hideable: false),
        EntityColumn<SecProfile_Api>.Text("descr", "Description", p => p.secprofile_descr),
        EntityColumn<SecProfile_Api>.Int("users", "Employees", p => p.secprofile_user_count),
    ];

    protected override void RenderRowActions(RenderTreeBuilder builder, SecProfile_Api profile)
    {
        RowButton(builder, 0, Icons.Material.Filled.Edit, Color.Primary, "Edit", () => OpenEdit(profile));
        // The row's profile is handed to the move-users dialog, and the success text is shown
        // after it completes.
        RowButton(builder, 1, Icons.Material.Filled.Delete, Color.Error, "Delete", () =>
            ShowAsync("Delete security profile", new DialogParameters<SecProfileMoveUsersDialog> { { x => x.Profile, profile } }, "Security profile deleted."));
    }

    /// <summary>
    /// No Profile parameter is passed, which is what sets this dialog apart from the edit call
    /// below.
    /// </summary>
    protected override Task OpenCreate()
        => ShowAsync("New security profile", new DialogParameters<SecProfileEditDialog>(), "Security profile created.");

    protected override Task OpenEdit(SecProfile_Api profile)
        => ShowAsync("Edit security profile", new DialogParameters<SecProfileEditDialog> { { x => x.Profile, profile } }, "Security profile saved.");
}
