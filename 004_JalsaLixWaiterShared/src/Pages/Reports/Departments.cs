/*
 * Lists departments through the shared entity-list base. FetchAsync hands the base's paging
 * request to the API, AllColumns defines the grid, and the row buttons and New route into dialogs
 * through ShowAsync, each with its own success text. Viewing depends on the Items permission. The
 * default order is the display weight, the same field the Order column sorts on.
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
/// Back-office list of departments (the Back Office screen's DEPARTMENTS, 95275), the ones the item
/// dialogs offer. New and a row open <see cref="DepartmentEditDialog"/>; delete goes through
/// <see cref="DepartmentMoveItemsDialog"/>, which moves the department's items to another first.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/departments")]
public sealed class Departments : EntityListPage<Department_Api>
{
    protected override string Title => "Departments";
    protected override List<BreadcrumbItem> Trail => Crumbs.Departments();
    protected override string Noun => "department";
    protected override string GridId => "departments";
    protected override GridSort DefaultSort => new("department_display_weight");
    protected override bool CanView => Session.CanAccessItems;

    protected override Task<ApiResult<PagedResult_Api<Department_Api>>> FetchAsync(EntityListRequest_Api request) => Api.GetDepartmentsAsync(request);

    protected override List<EntityColumn<Department_Api>> AllColumns() =>
    [
        EntityColumn<Department_Api>.Custom("name", "Name", d => b => b.AddContent(0, string.IsNullOrWhiteSpace(d.department_name) ? "—" : d.department_name),
            sortField: "department_name", hideable: false),
        EntityColumn<Department_Api>.Text("descr", "Description", d => d.department_descr),
        EntityColumn<Department_Api>.Int("items", "Items", d => d.department_item_count),
        EntityColumn<Department_Api>.Bool("active", "Active", d => d.department_is_active),
        EntityColumn<Department_Api>.Int("weight", "Order", d => d.department_display_weight, "department_display_weight"),
    ];

    protected override void RenderRowActions(RenderTreeBuilder builder, Department_Api department)
    {
        RowButton(builder, 0, Icons.Material.Filled.Edit, Color.Primary, "Edit", () => OpenEdit(department));
        // Delete does not remove the department here. It opens the move-items dialog with this
        // department and passes the text shown for a finished delete.
        RowButton(builder, 1, Icons.Material.Filled.Delete, Color.Error, "Delete", () =>
            ShowAsync("Delete department", new DialogParameters<DepartmentMoveItemsDialog> { { x => x.Department, department } }, "Department deleted."));
    }

    /// <summary>
    /// Create and edit share DepartmentEditDialog; the only difference is that create passes no
    /// Department parameter.
    /// </summary>
    protected override Task OpenCreate()
        => ShowAsync("New department", new DialogParameters<DepartmentEditDialog>(), "Department created.");

    protected override Task OpenEdit(Department_Api department)
        => ShowAsync("Edit department", new DialogParameters<DepartmentEditDialog> { { x => x.Department, department } }, "Department saved.");
}
