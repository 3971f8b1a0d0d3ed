/*
 * Shows a back-office page that lists label groups in a paged, sortable grid and lets users with
 * write access create, edit, delete and reorder them. Every load goes through LoadAsync, which
 * builds a list request from the search text, sort, page index and page size, stores the returned
 * page in _result and re-renders. The render methods read that shared state, and _loading, _error
 * and _needsLogin decide whether the spinner, an error, a sign-in prompt, a permission warning or
 * the grid is shown. Edits, deletes and moves call the API or open a dialog, then reload the
 * current page. Column visibility is read from, and saved back to, the layout stored under GridId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

[Layout(typeof(LoginLayout))]
[Route("/backoffice/labelgroups")]
public class LabelGroups : ComponentBase
{
    /// <summary>
    /// Each injected service is set by the framework before OnInitializedAsync runs, so the
    /// default! values are never read.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private string? _search;
    /// <summary>
    /// Sent as PageSize on every request and shown by both pagers; OnPageSizeChanged is the only
    /// code that changes it.
    /// </summary>
    private int _pageSize = 100;
    private bool _loading;
    private bool _needsLogin;
    private string? _error;
    private PagedResult_Api<LabelGroup_Api>? _result;
    /// <summary>
    /// The default sort is display weight ascending, which is the one sort CanReorder accepts, so
    /// the move arrows can show on first load.
    /// </summary>
    private GridSort _sort = new("labelgroup_display_weight", Desc: false);

    private const string GridId = "labelgroups";
    /// <summary>
    /// Replaced by the stored layout in OnInitializedAsync and passed by reference to the column
    /// picker, which changes it before OnColumnsChanged saves it.
    /// </summary>
    private ColumnLayout _layout = new();
    private List<EntityColumn<LabelGroup_Api>> _allColumns = [];
    private List<EntityColumn<LabelGroup_Api>> _visibleColumns = [];

    /// <summary>
    /// Gates the New button, row clicks, the row action buttons and, through CanReorder, the move
    /// arrows.
    /// </summary>
    private bool CanEdit => Session.CanWrite && Session.CanAccessItems;

    // True when the loaded list was filtered by search text.
    private bool _loadedFiltered;

    // Reordering only makes sense on the full, unfiltered list in its own order — moving a
    // row within a half-loaded or re-sorted grid just gets clobbered by the next Save.
    private bool CanReorder =>
        CanEdit
        && _result?.Items is not null
        && string.IsNullOrWhiteSpace(_search) && !_loadedFiltered
        && _result.TotalCount == _result.Items.Count
        && _sort.Field == "labelgroup_display_weight"
        && !_sort.Desc;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per call site so Blazor's diff can
    /// match frames between renders; each RenderFragment lambda starts its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Label Groups")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.LabelGroups());
        builder.CloseComponent();

        RenderHeader(builder);

        // The search bar and column picker are hidden while signed out and for sessions without
        // CanAccessFloorDesigner, the same check RenderBody uses to block the grid.
        if (!_needsLogin && Session.CanAccessFloorDesigner)
        {
            RenderFilters(builder);
        }

        RenderBody(builder);

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex align-center mb-3");
        builder.AddAttribute(12, "style", "gap:8px;");

        builder.OpenComponent<BackButton>(13);
        builder.AddComponentParameter(14, "IconOnly", true);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "Class", "flex-grow-1");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Label Groups")));
        builder.CloseComponent();

        // The New button is also disabled while a load is running, so a create can't start against
        // a half-updated list.
        if (!_needsLogin && CanEdit)
        {
            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Variant", Variant.Filled);
            builder.AddComponentParameter(22, "Color", Color.Primary);
            builder.AddComponentParameter(23, "Size", Size.Small);
            builder.AddComponentParameter(24, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(26, "Disabled", _loading);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddContent(28, "New")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(30);
        builder.AddComponentParameter(31, "Class", "pa-4 mb-3");
        builder.AddComponentParameter(32, "Elevation", 1);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "d-flex flex-wrap align-end");
            b.AddAttribute(36, "style", "gap:12px;");

            b.OpenComponent<MudTextField<string>>(37);
            b.AddComponentParameter(38, "Label", "Search name");
            b.AddComponentParameter(39, "Margin", Margin.Dense);
            b.AddComponentParameter(40, "Class", "flex-grow-1");
            b.AddComponentParameter(41, "Style", "min-width:160px;");
            b.AddComponentParameter(42, "Value", _search);
            // Typing only updates _search; nothing is fetched until the Search button runs
            // LoadAsync(0), so the grid can show older results than the text box.
            b.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
            b.CloseComponent();

            b.OpenComponent<MudButton>(44);
            b.AddComponentParameter(45, "Variant", Variant.Filled);
            b.AddComponentParameter(46, "Color", Color.Primary);
            b.AddComponentParameter(47, "StartIcon", Icons.Material.Filled.Search);
            // A new search always starts from the first page, because the old page index may not
            // exist in the filtered result.
            b.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
            b.AddComponentParameter(49, "Disabled", _loading);
            b.AddAttribute(50, "ChildContent", (RenderFragment)(c => c.AddContent(51, "Search")));
            b.CloseComponent();

            b.OpenComponent<ColumnPickerButton<LabelGroup_Api>>(52);
            b.AddComponentParameter(53, "Columns", (IReadOnlyList<EntityColumn<LabelGroup_Api>>)_allColumns);
            b.AddComponentParameter(54, "Layout", _layout);
            b.AddComponentParameter(55, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
            b.CloseComponent();

            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // The branches are checked in order, so a running load hides an error, and an error hides
        // the sign-in prompt. If none match, for example after being sent to the site picker, the
        // body renders nothing.
        if (_loading)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(62);
            builder.AddComponentParameter(63, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(64);
            builder.AddComponentParameter(65, "Class", "mt-2");
            builder.AddAttribute(66, "ChildContent", (RenderFragment)(b => b.AddContent(67, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(70);
            builder.AddComponentParameter(71, "Error", _error);
            // Retry reloads from the first page, not the page that failed.
            builder.AddComponentParameter(72, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(75);
            builder.AddComponentParameter(76, "Severity", Severity.Info);
            builder.AddComponentParameter(77, "Variant", Variant.Outlined);
            builder.AddComponentParameter(78, "Class", "mb-3");
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(b => b.AddContent(80, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(81);
            builder.AddComponentParameter(82, "Variant", Variant.Filled);
            builder.AddComponentParameter(83, "Color", Color.Primary);
            builder.AddComponentParameter(84, "StartIcon", Icons.Material.Filled.Login);
            // The current page's base-relative path is escaped so it survives as one query value,
            // letting the login page return here afterwards.
            builder.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(b => b.AddContent(87, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessFloorDesigner)
        {
            builder.OpenComponent<MudAlert>(90);
            builder.AddComponentParameter(91, "Severity", Severity.Warning);
            builder.AddComponentParameter(92, "Variant", Variant.Outlined);
            builder.AddAttribute(93, "ChildContent", (RenderFragment)(b => b.AddContent(94, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            // A loaded page with a null or empty Items list shows the empty message rather than an
            // empty grid.
            if (_result.Items is null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(100);
                builder.AddComponentParameter(101, "Severity", Severity.Info);
                builder.AddComponentParameter(102, "Variant", Variant.Outlined);
                builder.AddAttribute(103, "ChildContent", (RenderFragment)(b => b.AddContent(104, "No label groups found.")));
                builder.CloseComponent();
            }
            else
            {
                RenderGrid(builder, _result);
            }
        }
    }

    private void RenderGrid(RenderTreeBuilder builder, PagedResult_Api<LabelGroup_Api> result)
    {
        builder.OpenComponent<MudText>(110);
        builder.AddComponentParameter(111, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(112, "Class", "mb-2");
        builder.AddAttribute(113, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(114, result.TotalCount);
            b.AddContent(115, " label group");
            // Pluralises the count; for example TotalCount 1 gives "1 label group" and 3 gives "3
            // label groups".
            b.AddContent(116, result.TotalCount == 1 ? "" : "s");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(117);
        builder.AddComponentParameter(118, "Typo", Typo.caption);
        builder.AddComponentParameter(119, "Class", "mb-2 d-block");
        builder.AddComponentParameter(120, "Style", "opacity:.75;");
        builder.AddAttribute(121, "ChildContent", (RenderFragment)(b =>
            b.AddContent(122, "This order is the order the till asks for labels in (the new-order label popups).")));
        builder.CloseComponent();

        // The top pager also offers the page-size choice, while the bottom one only pages. Both
        // send the chosen index straight to LoadAsync.
        builder.OpenComponent<EntityPager>(123);
        builder.AddComponentParameter(124, "PageIndex", result.PageIndex);
        builder.AddComponentParameter(125, "PageSize", _pageSize);
        builder.AddComponentParameter(126, "TotalCount", result.TotalCount);
        builder.AddComponentParameter(127, "Disabled", _loading);
        builder.AddComponentParameter(128, "ShowPageSize", true);
        builder.AddComponentParameter(129, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.AddComponentParameter(130, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
        builder.CloseComponent();

        builder.OpenComponent<EntityGrid<LabelGroup_Api>>(131);
        builder.AddComponentParameter(132, "Items", (IReadOnlyList<LabelGroup_Api>)result.Items);
        builder.AddComponentParameter(133, "Columns", (IReadOnlyList<EntityColumn<LabelGroup_Api>>)_visibleColumns);
        builder.AddComponentParameter(134, "Sort", _sort);
        builder.AddComponentParameter(135, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        // Clicking a row opens the same edit dialog as the Edit button, but only when CanEdit is
        // true.
        builder.AddComponentParameter(136, "RowClick", EventCallback.Factory.Create<LabelGroup_Api>(this, OpenEdit));
        builder.AddComponentParameter(137, "RowClickEnabled", CanEdit);
        builder.AddComponentParameter(138, "RowActions", _rowActions);
        builder.AddComponentParameter(139, "ShowRowActions", CanEdit);
        // Virtualization is turned on for the grid so long pages render only the visible rows.
        builder.AddComponentParameter(140, "Virtualize", true);
        builder.CloseComponent();

        builder.OpenComponent<EntityPager>(141);
        builder.AddComponentParameter(142, "PageIndex", result.PageIndex);
        builder.AddComponentParameter(143, "PageSize", _pageSize);
        builder.AddComponentParameter(144, "TotalCount", result.TotalCount);
        builder.AddComponentParameter(145, "Disabled", _loading);
        builder.AddComponentParameter(146, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Moves the group at <paramref name="index"/> up (-1) or down (+1) by swapping it
    /// with its neighbour and saving the whole page's order back to the till.
    /// </summary>
    private async Task Move(int index, int delta)
    {
        // Items is changed in place, so the swap below alters the loaded page itself before any
        // call to the server.
        var rows = _result?.Items;
        if (rows is null) return;
        var target = index + delta;
        // Both positions must fall inside the list; for example with 5 rows, Move(4, +1) gives
        // target 5 and returns without doing anything.
        if (index < 0 || target < 0 || index >= rows.Count || target >= rows.Count) return;

        (rows[index], rows[target]) = (rows[target], rows[index]);
        // Renders the swapped order right away, before the API round trip finishes.
        StateHasChanged();

        // Sends every id of the page in its new order, not just the two rows that swapped;
        // CanReorder only allows this when the page holds the whole list.
        var result = await Api.ReorderLabelGroupsAsync(rows.Select(x => x.labelgroup_id).ToList());
        // A call can fail at the transport level (Success false) or come back with an error result
        // in its Value. Both cases count as a failure.
        if (!result.Success || result.Value is { IsError: true })
        {
            // The server's message is shown first, then the transport error, then a fixed
            // fallback.
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't reorder label groups.", Severity.Error);
        }
        // Reloads whether or not the save worked, so after a failure the grid goes back to the
        // server's order instead of keeping the local swap.
        await ReloadAsync();
    }

    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        // A column is kept when the layout marks it visible, with its own DefaultVisible used as
        // the fallback; the list keeps the declaration order from AllColumns.
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// The string keys such as "nr" and "weight" are the ids the layout stores visibility under, so
    /// renaming one loses that column's saved setting. Only the number, name and order columns pass
    /// a sort field name.
    /// </summary>
    private static List<EntityColumn<LabelGroup_Api>> AllColumns() => new()
    {
        EntityColumn<LabelGroup_Api>.Int("nr", "No.", g => g.labelgroup_nr, sortField: "labelgroup_nr"),
        EntityColumn<LabelGroup_Api>.Custom("name", "Name",
            g => (RenderFragment)(b => { b.OpenElement(0, "strong"); b.AddContent(1, string.IsNullOrWhiteSpace(g.labelgroup_name) ? "—" : g.labelgroup_name); b.CloseElement(); }),
            sortField: "labelgroup_name"),
        EntityColumn<LabelGroup_Api>.Text("descr", "Description", g => g.labelgroup_descr),
        EntityColumn<LabelGroup_Api>.Bool("report", "Report section", g => g.labelgroup_show_report_section),
        EntityColumn<LabelGroup_Api>.Bool("popup", "Popup for new", g => g.labelgroup_show_popup_for_new),
        EntityColumn<LabelGroup_Api>.Bool("required", "Required", g => g.labelgroup_required),
        EntityColumn<LabelGroup_Api>.Text("maxqty", "Max labels", g => MaxQtyLabel(g.labelgroup_max_qty)),
        EntityColumn<LabelGroup_Api>.Int("weight", "Order", g => g.labelgroup_display_weight, "labelgroup_display_weight", false),
    };

    /// <summary>
    /// <c>labelgroup_max_qty</c>'s raw values are odd, so spell them out: <c>0</c> means
    /// no limit, <c>-1</c> means One per guest, and anything else is a plain count.
    /// </summary>
    private static string? MaxQtyLabel(int? value) => value switch
    {
        null => null,
        -1 => "One per guest",
        0 => "No limit",
        _ => value.Value.ToString(),
    };

    /// <summary>
    /// The grid calls this fragment once per row; each access builds a new delegate that renders
    /// that row's buttons.
    /// </summary>
    private RenderFragment<LabelGroup_Api> _rowActions => group => RenderRowActions(group);

    private RenderFragment RenderRowActions(LabelGroup_Api group) => builder =>
    {
        if (CanReorder)
        {
            // The index is looked up at render time and captured by the click handlers. IndexOf
            // returns -1 when the row isn't in the list, which disables both arrows.
            var idx = _result!.Items.IndexOf(group);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", Icons.Material.Filled.KeyboardArrowUp);
            builder.AddAttribute(2, "Size", Size.Small);
            builder.AddAttribute(3, "aria-label", "Move up");
            // Up is disabled on the first row; for example idx 0 gives idx <= 0 true.
            builder.AddAttribute(4, "Disabled", _loading || idx <= 0);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, -1)));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(6);
            builder.AddAttribute(7, "Icon", Icons.Material.Filled.KeyboardArrowDown);
            builder.AddAttribute(8, "Size", Size.Small);
            builder.AddAttribute(9, "aria-label", "Move down");
            // Down is disabled on the last row; with 5 rows, idx 4 equals Count - 1.
            builder.AddAttribute(10, "Disabled", _loading || idx < 0 || idx == _result.Items.Count - 1);
            builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, +1)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudIconButton>(12);
        builder.AddAttribute(13, "Icon", Icons.Material.Filled.Edit);
        builder.AddAttribute(14, "Size", Size.Small);
        builder.AddAttribute(15, "Color", Color.Primary);
        builder.AddAttribute(16, "aria-label", "Edit");
        // Edit and Delete show whenever the grid shows row actions, which is controlled by CanEdit
        // in RenderGrid, not by CanReorder.
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(group)));
        builder.AddAttribute(18, "Disabled", _loading);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(19);
        builder.AddAttribute(20, "Icon", Icons.Material.Filled.Delete);
        builder.AddAttribute(21, "Size", Size.Small);
        builder.AddAttribute(22, "Color", Color.Error);
        builder.AddAttribute(23, "aria-label", "Delete");
        builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(group)));
        builder.AddAttribute(25, "Disabled", _loading);
        builder.CloseComponent();
    };

    /// <summary>
    /// Any sort change returns to page 0. Sorting by anything other than ascending display weight
    /// also hides the move arrows through CanReorder.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// The layout is saved before the columns are rebuilt, and RebuildColumns reads _layout to
    /// decide which columns show.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page sends the user to the site picker and skips loading, so
        // _result stays null.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        // The layout must be loaded before RebuildColumns, because column visibility is read from
        // it.
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // With no bearer token no request is made. The result and error are cleared so RenderBody
        // falls through to the sign-in prompt.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true; _result = null; _error = null;
            return;
        }
        _needsLogin = false;
        _loading = true; _error = null;
        // Renders the spinner and disabled buttons before awaiting the request.
        StateHasChanged();

        var request = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
        };

        var result = await Api.GetLabelGroupsAsync(request);
        if (result.Success && result.Value is not null)
        {
            _result = result.Value;
            // Records whether the data now shown was filtered. This is separate from _search,
            // which may have been edited or cleared since the load.
            _loadedFiltered = !string.IsNullOrWhiteSpace(request.Search);
        }
        else
        {
            // On failure the previous _result is kept, but RenderBody shows the error branch ahead
            // of the grid.
            _error = result.Error ?? "Couldn't load label groups.";
        }
        // _loading is cleared on both paths; a thrown exception from the API call would skip this
        // line.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Stays on the current page, or page 0 when nothing has been loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        // Returns to page 0 because the old index may be past the end under the new size; for
        // example page 5 at 20 rows has no match once 100 rows fit on a page.
        _pageSize = size;
        return LoadAsync(0);
    }

    private async Task OpenCreate()
    {
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        // This method makes no API call of its own; it only reacts to how the dialog closed.
        var dialog = await Dialog.ShowAsync<LabelGroupEditDialog>("New label group", options);
        var result = await dialog.Result;
        // A dismissed or cancelled dialog leaves the list as it is. Any other close is treated as
        // a successful create.
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Label group created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(LabelGroup_Api g)
    {
        // The row object itself is passed to the dialog as its LabelGroup parameter.
        var parameters = new DialogParameters<LabelGroupEditDialog> { { d => d.LabelGroup, g } };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<LabelGroupEditDialog>("Edit label group", parameters, options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Label group saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteItem(LabelGroup_Api g)
    {
        // Rows with a blank name are called "this label group" in the prompt; otherwise the name
        // is shown in quotes.
        var name = string.IsNullOrWhiteSpace(g.labelgroup_name) ? "this label group" : $"\"{g.labelgroup_name}\"";
        var ok = await Dialog.ShowMessageBoxAsync(
            "Delete label group", $"Delete {name}? Its labels will be removed too. This can't be undone.",
            yesText: "Delete", cancelText: "Cancel");
        // The message box returns a nullable bool, so a dismissed box (null) is treated the same
        // as Cancel.
        if (ok != true) return;

        var result = await Api.DeleteLabelGroupAsync(g.labelgroup_id);
        // Deletion counts as done only if the call succeeded and returned a Value with IsError
        // false; a null Value fails this pattern.
        if (result.Success && result.Value is { IsError: false })
        {
            Snackbar.Add("Label group deleted.", Severity.Success);
            // When the deleted row was the only one on a later page, that page would now be empty,
            // so the previous page is loaded instead; for example deleting the single row on page
            // 3 loads page 2.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // The same message order as in Move: the server's message, then the transport error,
            // then a fallback.
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the label group.", Severity.Error);
        }
    }
}
