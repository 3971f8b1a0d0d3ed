/*
 * Lists labels in a paged, sortable grid through the shared entity list page. That page asks
 * FetchAsync for each page and draws the columns from AllColumns. Each row gets edit, duplicate
 * and delete buttons. New, edit and duplicate all go through Open, which shows LabelEditDialog
 * with a label (or none) and a duplicate flag. Delete goes through a confirm step that carries the
 * delete call.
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
/// Back-office list of labels (the Back Office screen's LABELS, 95221): the till's label buttons,
/// each in its report group. New, a row, Duplicate open <see cref="LabelEditDialog"/>; delete asks
/// first. Shown with the floor designer's right like Label Groups; changed with item access.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/labels")]
public sealed class Labels : EntityListPage<Label_Api>
{
    protected override string Title => "Labels";
    protected override List<BreadcrumbItem> Trail => Crumbs.Labels();
    protected override string Noun => "label";
    protected override string GridId => "labels";
    protected override GridSort DefaultSort => new("label_name");
    protected override bool CanView => Session.CanAccessFloorDesigner;
    /// <summary>
    /// Editing needs write access as well as item access; either one alone leaves the list
    /// read-only.
    /// </summary>
    protected override bool CanEdit => Session.CanWrite && Session.CanAccessItems;

    /// <summary>
    /// The base page builds the whole request, with paging, sort and search; this only forwards it
    /// to the labels endpoint.
    /// </summary>
    protected override Task<ApiResult<PagedResult_Api<Label_Api>>> FetchAsync(EntityListRequest_Api request) => Api.GetLabelsAsync(request);

    protected override List<EntityColumn<Label_Api>> AllColumns() =>
    [
        EntityColumn<Label_Api>.Int("plu", "PLU", l => l.label_plu, sortField: "label_plu"),
        EntityColumn<Label_Api>.Custom("name", "Name", l => b => b.AddContent(0, string.IsNullOrWhiteSpace(l.label_name) ? "—" : l.label_name),
            sortField: "label_name", hideable: false),
        EntityColumn<Label_Api>.Text("group", "Report group", l => l.label_group_name),
        EntityColumn<Label_Api>.Text("receipt", "Receipt name", l => l.label_receiptname),
        EntityColumn<Label_Api>.Text("printers", "Printer groups", l => l.label_printer_groups_display),
        EntityColumn<Label_Api>.Bool("active", "Active", l => l.label_is_active),
        EntityColumn<Label_Api>.Int("weight", "Order", l => l.label_display_weight, "label_display_weight", false),
    ];

    protected override void RenderRowActions(RenderTreeBuilder builder, Label_Api label)
    {
        RowButton(builder, 0, Icons.Material.Filled.Edit, Color.Primary, "Edit", () => OpenEdit(label));
        // Duplicate hands over the existing label with the flag set. Its done text is "Label
        // created." because the dialog produces a new label rather than changing this one.
        RowButton(builder, 1, Icons.Material.Filled.ContentCopy, Color.Default, "Duplicate", () => Open("Duplicate label", label, true, "Label created."));
        RowButton(builder, 2, Icons.Material.Filled.Delete, Color.Error, "Delete", () => DeleteItem(label));
    }

    /// <summary>
    /// A new label passes no label, so the dialog starts empty.
    /// </summary>
    protected override Task OpenCreate() => Open("New label", null, false, "Label created.");

    protected override Task OpenEdit(Label_Api label) => Open("Edit label", label, false, "Label saved.");

    /// <summary>
    /// New, edit and duplicate all share this. done is the text handed to ShowAsync along with the
    /// title and a medium-width dialog.
    /// </summary>
    private Task Open(string title, Label_Api? label, bool duplicate, string done)
        => ShowAsync(title, new DialogParameters<LabelEditDialog> { { x => x.Label, label }, { x => x.Duplicate, duplicate } }, done, MaxWidth.Medium);

    private Task DeleteItem(Label_Api label)
    {
        // An unnamed label is called "this label"; a named one is quoted, so a label "Bar" asks:
        // Delete "Bar"? This can't be undone.
        var name = string.IsNullOrWhiteSpace(label.label_name) ? "this label" : $"\"{label.label_name}\"";
        // ConfirmAsync receives the delete call as a delegate, together with its success and
        // failure texts.
        return ConfirmAsync("Delete label", $"Delete {name}? This can't be undone.", "Delete",
            () => Api.DeleteLabelAsync(label.label_id), _ => "Label deleted.", "Couldn't delete the label.");
    }
}
