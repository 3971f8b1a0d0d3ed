/*
 * Lists item groups through the shared entity-list base, like Departments but read-only apart from
 * delete. HasEditor is false and neither create nor edit is overridden, so the only action on a
 * row is the delete button, which opens the move-items dialog. Viewing needs the Items permission,
 * and the default sort is display weight.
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
/// Back-office list of item groups (the Back Office screen's GROUPS, 95201). This program has no
/// group editor, so there is no New and rows do not open; delete goes through
/// <see cref="GroupMoveItemsDialog"/>, which moves the group's items to another first.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/groups")]
public sealed class Groups : EntityListPage<Group_Api>
{
    protected override string Title => "Groups";
    protected override List<BreadcrumbItem> Trail => Crumbs.Groups();
    protected override string Noun => "group";
    protected override string GridId => "groups";
    protected override GridSort DefaultSort => new("group_display_weight");
    protected override bool CanView => Session.CanAccessItems;
    /// <summary>
    /// Turning the editor off is what removes New and row opening, since this class offers no
    /// dialog for either.
    /// </summary>
    protected override bool HasEditor => false;

    protected override Task<ApiResult<PagedResult_Api<Group_Api>>> FetchAsync(EntityListRequest_Api request) => Api.GetGroupsAsync(request);

    protected override List<EntityColumn<Group_Api>> AllColumns() =>
    [
        EntityColumn<Group_Api>.Int("nr", "No.", g => g.group_nr, sortField: "group_nr"),
        EntityColumn<Group_Api>.Custom("name", "Name", g => b => b.AddContent(0, string.IsNullOrWhiteSpace(g.group_name) ? "—" : g.group_name),
            sortField: "group_name", hideable: false),
        EntityColumn<Group_Api>.Text("descr", "Description", g => g.group_descr),
        EntityColumn<Group_Api>.Int("items", "Items", g => g.group_item_count),
        EntityColumn<Group_Api>.Bool("kitchen", "Kitchen print", g => g.group_kitchen_print),
        EntityColumn<Group_Api>.Bool("alcohol", "Alcohol", g => g.group_alcohol),
        EntityColumn<Group_Api>.Int("weight", "Order", g => g.group_display_weight, "group_display_weight", false),
    ];

    /// <summary>
    /// The only row action: it passes the group to the dialog together with the text for a
    /// completed delete.
    /// </summary>
    protected override void RenderRowActions(RenderTreeBuilder builder, Group_Api group)
        => RowButton(builder, 0, Icons.Material.Filled.Delete, Color.Error, "Delete", () =>
            ShowAsync("Delete group", new DialogParameters<GroupMoveItemsDialog> { { x => x.Group, group } }, "Group deleted."));
}
