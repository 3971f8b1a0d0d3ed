/*
 * Renders a back-office page that lists revenue centers in a paged, sortable grid with
 * configurable columns, built by hand with RenderTreeBuilder and offering a name search and an
 * active/inactive filter. Initialization loads the saved column layout, builds the column lists,
 * then fetches the first page. Every search, reset, sort, page or page-size change funnels into
 * LoadAsync, which builds a request from the shared filter fields and replaces either _result or
 * _error. Rendering shows exactly one state, in this order: loading spinner, error with retry,
 * sign-in prompt, permission warning, then results. Create, edit and delete go through MudBlazor
 * dialogs and reload afterwards, while session permission flags gate the New button, the filter
 * panel, row clicks and row actions.
 */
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
[Route("/backoffice/revenuecenters")]
public class RevenueCenters : ComponentBase
{
    /// <summary>
    /// Loads and saves the column layout under GridId; it is read once in OnInitializedAsync and
    /// written in OnColumnsChanged.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; }
    /// <summary>
    /// CanWrite and CanAccessStoreSettings are read on every render, so the controls they gate
    /// follow the session without a reload.
    /// </summary>
    [Inject] private WaiterSession Session { get; set; }
    [Inject] private MudBlazor.ISnackbar Snackbar { get; set; }
    [Inject] private MudBlazor.IDialogService Dialog { get; set; }
    [Inject] private AppCrumbs Crumbs { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    /// <summary>
    /// Its BearerToken and IsSiteSelected are checked before any data request is made.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; }

    /// <summary>
    /// Bound to the search box, but typing only stores the text; it reaches the server on the next
    /// load, such as Search, a sort change or a page change.
    /// </summary>
    private string _search;
    private bool _advanced;
    /// <summary>
    /// True only while a fetch is in flight; it disables the action buttons and switches the body
    /// to the spinner.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set when the last load attempt found no bearer token; it hides the New button and the filter
    /// panel and shows the sign-in prompt.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Cleared at the start of every load and set when a fetch fails; a failed fetch leaves the
    /// previous _result in place, but the error branch renders before the results branch.
    /// </summary>
    private string _error;
    /// <summary>
    /// Last successfully loaded page; ReloadAsync and DeleteItem read its PageIndex, and it stays
    /// null until the first successful load.
    /// </summary>
    private PagedResult_Api<RevenueCenter_Api> _result;

    /// <summary>
    /// Sent with every request and given to both pagers; changing it always restarts at page 0.
    /// </summary>
    private int _pageSize = 20;
    /// <summary>
    /// True means active and inactive rows are both requested; only the non-default false value
    /// counts toward the badge.
    /// </summary>
    private bool _includeInactive = true;
    /// <summary>
    /// Default order is revcenter_name ascending, because the second argument feeds SortDesc in the
    /// request.
    /// </summary>
    private GridSort _sort = new("revcenter_name", false);
    /// <summary>
    /// Replaced by the saved layout during initialization; the column picker changes this instance
    /// and OnColumnsChanged persists it.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// Every defined column; _visibleColumns is the subset the layout marks visible and is the only
    /// list the grid receives.
    /// </summary>
    private List<EntityColumn<RevenueCenter_Api>> _allColumns = new();
    private List<EntityColumn<RevenueCenter_Api>> _visibleColumns = new();
    private const string GridId = "revenuecenters";

    /// <summary>
    /// Each builder call has its own hard-coded sequence number, including those in the nested
    /// fragments and the row actions, so render diffing can match frames; new frames need numbers
    /// not used elsewhere in this class.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Revenue Centers")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddComponentParameter(7, "Items", Crumbs.RevenueCenters());
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex align-center mb-3");
        builder.AddAttribute(11, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(12);
        builder.AddComponentParameter(13, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "Class", "flex-grow-1");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, "Revenue Centers")));
        builder.CloseComponent();
        // The New button needs write access and store-settings access, and stays hidden while the
        // sign-in prompt is shown.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessStoreSettings)
        {
            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Variant", Variant.Filled);
            builder.AddComponentParameter(22, "Color", Color.Primary);
            builder.AddComponentParameter(23, "Size", Size.Small);
            builder.AddComponentParameter(24, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(26, "Disabled", _loading);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The filter panel needs store-settings access but not write access, so read-only users
        // can still search and pick columns.
        if (!_needsLogin && Session.CanAccessStoreSettings)
        {
            builder.OpenComponent<MudPaper>(29);
            builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(31, "Elevation", 1);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)BuildFilterPanel);
            builder.CloseComponent();
        }

        // Only the first matching branch renders; LoadAsync clears _error whenever it sets
        // _needsLogin, so those two never coincide.
        if (_loading)
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(106);
            builder.AddComponentParameter(107, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(109);
            builder.AddComponentParameter(110, "Class", "mt-2");
            builder.AddAttribute(111, "ChildContent", (RenderFragment)(text => text.AddContent(112, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(113);
            builder.AddComponentParameter(114, "Error", _error);
            // Retry restarts at page 0 rather than at the page that failed.
            builder.AddComponentParameter(115, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(116);
            builder.AddComponentParameter(117, "Severity", Severity.Info);
            builder.AddComponentParameter(118, "Variant", Variant.Outlined);
            builder.AddComponentParameter(119, "Class", "mb-3");
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(text => text.AddContent(121, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(123);
            builder.AddComponentParameter(124, "Variant", Variant.Filled);
            builder.AddComponentParameter(125, "Color", Color.Primary);
            builder.AddComponentParameter(126, "StartIcon", Icons.Material.Filled.Login);
            builder.AddComponentParameter(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // The current path relative to the base is escaped into a single query value, so
                // for example backoffice/revenuecenters becomes backoffice%2Frevenuecenters after
                // returnUrl=.
                Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
            }));
            builder.AddAttribute(128, "ChildContent", (RenderFragment)(text => text.AddContent(129, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessStoreSettings)
        {
            builder.OpenComponent<MudAlert>(130);
            builder.AddComponentParameter(131, "Severity", Severity.Warning);
            builder.AddComponentParameter(132, "Variant", Variant.Outlined);
            builder.AddAttribute(133, "ChildContent", (RenderFragment)(text => text.AddContent(134, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result != null)
        {
            // A null list and an empty list are handled alike, and the pagers and grid are not
            // rendered in either case.
            if (_result.Items == null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(135);
                builder.AddComponentParameter(136, "Severity", Severity.Info);
                builder.AddComponentParameter(137, "Variant", Variant.Outlined);
                builder.AddAttribute(138, "ChildContent", (RenderFragment)(text => text.AddContent(139, "No revenue centers found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(140);
                builder.AddComponentParameter(141, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(142, "Class", "mb-2");
                builder.AddAttribute(143, "ChildContent", (RenderFragment)(text =>
                {
                    // TotalCount is the server total across all pages, not the count on this page;
                    // a total of 1 gives "1 revenue center", any other total adds "s".
                    text.AddContent(144, _result.TotalCount);
                    text.AddContent(145, " revenue center");
                    text.AddContent(146, _result.TotalCount == 1 ? "" : "s");
                }));
                builder.CloseComponent();

                // Only this top pager offers the page-size selector; both pagers send their chosen
                // index straight into LoadAsync.
                builder.OpenComponent<EntityPager>(147);
                builder.AddComponentParameter(148, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(149, "PageSize", _pageSize);
                builder.AddComponentParameter(150, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(151, "Disabled", _loading);
                builder.AddComponentParameter(152, "ShowPageSize", true);
                builder.AddComponentParameter(153, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(154, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                // The grid receives only the visible columns; row clicks and row actions are
                // turned on only with CanWrite, and a sort change reloads from page 0.
                builder.OpenComponent<EntityGrid<RevenueCenter_Api>>(155);
                builder.AddComponentParameter(156, "Items", _result.Items);
                builder.AddComponentParameter(157, "Columns", _visibleColumns);
                builder.AddComponentParameter(158, "Sort", _sort);
                builder.AddComponentParameter(159, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(160, "RowClick", EventCallback.Factory.Create<RevenueCenter_Api>(this, OpenEdit));
                builder.AddComponentParameter(161, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(162, "RowActions", _rowActions);
                builder.AddComponentParameter(163, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(164, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(165);
                builder.AddComponentParameter(166, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(167, "PageSize", _pageSize);
                builder.AddComponentParameter(168, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(169, "Disabled", _loading);
                builder.AddComponentParameter(170, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the search box, the advanced toggle with its filter-count badge, the Search, Reset
    /// and column-picker controls in one wrapping row, then the collapsible advanced filters
    /// beneath them.
    /// </summary>
    private void BuildFilterPanel(RenderTreeBuilder panel)
    {
        panel.OpenElement(33, "div");
        panel.AddAttribute(34, "class", "d-flex flex-wrap align-end");
        panel.AddAttribute(35, "style", "gap:12px;");

        panel.OpenComponent<MudTextField<string>>(36);
        panel.AddComponentParameter(37, "Label", "Search name");
        panel.AddComponentParameter(38, "Margin", Margin.Dense);
        panel.AddComponentParameter(39, "Class", "flex-grow-1");
        panel.AddComponentParameter(40, "Style", "min-width:160px;");
        panel.AddComponentParameter(41, "Value", _search);
        // Stores the text only; no request is sent until a load runs.
        panel.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
        panel.CloseComponent();

        panel.OpenComponent<MudBadge>(44);
        // With a single advanced filter the count is 0 or 1, and the badge is hidden at 0.
        panel.AddComponentParameter(45, "Content", _activeFilterCount);
        panel.AddComponentParameter(46, "Visible", _activeFilterCount > 0);
        panel.AddComponentParameter(47, "Color", Color.Primary);
        panel.AddComponentParameter(48, "Overlap", true);
        panel.AddAttribute(49, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<MudButton>(50);
            badge.AddComponentParameter(51, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
            badge.AddComponentParameter(52, "Color", Color.Default);
            badge.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.Tune);
            badge.AddComponentParameter(54, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            // Flipping _advanced re-renders through the event callback, which switches this
            // button's variant and icon and expands or collapses the MudCollapse below.
            badge.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
            badge.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, "Advanced")));
            badge.CloseComponent();
        }));
        panel.CloseComponent();

        panel.OpenComponent<MudButton>(59);
        panel.AddComponentParameter(60, "Variant", Variant.Filled);
        panel.AddComponentParameter(61, "Color", Color.Primary);
        panel.AddComponentParameter(62, "StartIcon", Icons.Material.Filled.Search);
        // Searching always restarts at page 0, because the new filter may produce fewer pages than
        // the current index.
        panel.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        panel.AddComponentParameter(64, "Disabled", _loading);
        panel.AddAttribute(65, "ChildContent", (RenderFragment)(text => text.AddContent(66, "Search")));
        panel.CloseComponent();

        panel.OpenComponent<MudButton>(68);
        panel.AddComponentParameter(69, "Variant", Variant.Text);
        panel.AddComponentParameter(70, "StartIcon", Icons.Material.Filled.Clear);
        panel.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
        panel.AddComponentParameter(72, "Disabled", _loading);
        panel.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, "Reset")));
        panel.CloseComponent();

        panel.OpenComponent<ColumnPickerButton<RevenueCenter_Api>>(76);
        panel.AddComponentParameter(77, "Columns", _allColumns);
        panel.AddComponentParameter(78, "Layout", _layout);
        // The picker works on _layout directly; this callback only persists the layout and
        // rebuilds the column lists.
        panel.AddComponentParameter(79, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        panel.CloseComponent();

        panel.CloseElement();

        panel.OpenComponent<MudCollapse>(81);
        panel.AddComponentParameter(82, "Expanded", _advanced);
        panel.AddAttribute(83, "ChildContent", (RenderFragment)BuildAdvancedFilters);
        panel.CloseComponent();
    }

    private void BuildAdvancedFilters(RenderTreeBuilder filters)
    {
        filters.OpenElement(84, "div");
        filters.AddAttribute(85, "class", "mt-4");
        filters.OpenElement(86, "div");
        filters.AddAttribute(87, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\n                                gap:8px 16px; align-items:start;");

        filters.OpenComponent<MudSelect<bool>>(88);
        filters.AddComponentParameter(89, "Label", "Status");
        filters.AddComponentParameter(90, "Dense", true);
        filters.AddComponentParameter(91, "Margin", Margin.Dense);
        filters.AddComponentParameter(92, "Value", _includeInactive);
        // Choosing a status only stores it; it is applied on the next Search or other load.
        filters.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _includeInactive = value; }));
        filters.AddAttribute(94, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudSelectItem<bool>>(95);
            items.AddComponentParameter(96, "Value", true);
            items.AddAttribute(97, "ChildContent", (RenderFragment)(text => text.AddContent(98, "Active and inactive")));
            items.CloseComponent();
            items.OpenComponent<MudSelectItem<bool>>(100);
            items.AddComponentParameter(101, "Value", false);
            items.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, "Active only")));
            items.CloseComponent();
        }));
        filters.CloseComponent();

        filters.CloseElement();
        filters.CloseElement();
    }

    /// <summary>
    /// Counts non-default advanced filters: 1 when the filter is set to Active only, otherwise 0.
    /// </summary>
    private int _activeFilterCount => _includeInactive ? 0 : 1;

    /// <summary>
    /// Clears the search text and the status filter, then reloads page 0; the sort, page size and
    /// column layout are kept.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _includeInactive = true;
        return LoadAsync(0);
    }

    /// <summary>
    /// Creates fresh column objects each time, then keeps those the layout reports visible, given
    /// each column's key and its default visibility.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// The Name column shows a dash for blank or whitespace names and sorts on revcenter_name, the
    /// same field as the default sort.
    /// </summary>
    private static List<EntityColumn<RevenueCenter_Api>> AllColumns() => new()
    {
        EntityColumn<RevenueCenter_Api>.Custom("name", "Name",
            r => builder => builder.AddContent(171,
                string.IsNullOrWhiteSpace(r.revcenter_name) ? "—" : r.revcenter_name),
            sortField: "revcenter_name"),
        EntityColumn<RevenueCenter_Api>.Text("descr", "Description", r => r.revcenter_descr),
        EntityColumn<RevenueCenter_Api>.Bool("active", "Active", r => r.revcenter_is_active),
    };

    /// <summary>
    /// The fragment captures the row it is given, so each row's buttons act on their own item; both
    /// buttons are disabled while a load runs.
    /// </summary>
    private RenderFragment<RevenueCenter_Api> _rowActions => center => builder =>
    {
        builder.OpenComponent<MudIconButton>(173);
        builder.AddComponentParameter(174, "Icon", Icons.Material.Filled.Edit);
        builder.AddComponentParameter(175, "Size", Size.Small);
        builder.AddComponentParameter(176, "Color", Color.Primary);
        builder.AddComponentParameter(177, "aria-label", "Edit");
        builder.AddComponentParameter(178, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(center)));
        builder.AddComponentParameter(179, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(181);
        builder.AddComponentParameter(182, "Icon", Icons.Material.Filled.Delete);
        builder.AddComponentParameter(183, "Size", Size.Small);
        builder.AddComponentParameter(184, "Color", Color.Error);
        builder.AddComponentParameter(185, "aria-label", "Delete");
        // Deletion goes through DeleteItem, which asks for confirmation before calling the API.
        builder.AddComponentParameter(186, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(center)));
        builder.AddComponentParameter(187, "Disabled", _loading);
        builder.CloseComponent();
    };

    /// <summary>
    /// A new sort restarts at page 0, because the rows on the current page change completely.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// Persisting before rebuilding keeps the stored layout and the grid in step; no data reload
    /// happens because only the column selection changed.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    /// <summary>
    /// Redirects to site selection before doing anything else when no site is chosen; the layout
    /// must be loaded before RebuildColumns, which reads _layout.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    /// <summary>
    /// Without a token it only flags the sign-in state and drops the old result. Otherwise it calls
    /// StateHasChanged before awaiting, so the spinner appears during the request, and again after
    /// it, so the outcome shows.
    /// </summary>
    private async Task LoadAsync(int pageIndex)
    {
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            _result = null;
            _error = null;
            return;
        }
        _needsLogin = false;
        _loading = true;
        _error = null;
        StateHasChanged();

        var request = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = _includeInactive,
        };
        var r = await Api.GetRevenueCentersAsync(request);
        // A reported success with a null Value is treated as a failure; when the response carries
        // no error text, a fixed message is shown.
        if (r.Success && r.Value != null)
        {
            _result = r.Value;
        }
        else
        {
            _error = r.Error ?? "Couldn't load revenue centers.";
        }
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page currently shown, or page 0 when nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    /// <summary>
    /// Returns to page 0 because the old index may not exist at the new size; for example, page 4
    /// at size 20 starts at row 80, while size 100 leaves only page 0 for 100 rows.
    /// </summary>
    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    /// <summary>
    /// Opens the edit dialog with no revenue center parameter; any result that is not canceled
    /// counts as a creation and reloads the current page.
    /// </summary>
    private async Task OpenCreate()
    {
        var options = new MudBlazor.DialogOptions { CloseButton = true, MaxWidth = MudBlazor.MaxWidth.Large, FullWidth = true };
        var dialog = await Dialog.ShowAsync<RevenueCenterEditDialog>("New revenue center", options);
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            Snackbar.Add("Revenue center created.", Severity.Success);
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Passes the clicked row as the dialog's RevenueCenter parameter; the grid is refreshed from
    /// the server only when the dialog is not canceled.
    /// </summary>
    private async Task OpenEdit(RevenueCenter_Api r)
    {
        var parameters = new MudBlazor.DialogParameters<RevenueCenterEditDialog>
        {
            { x => x.RevenueCenter, r },
        };
        var options = new MudBlazor.DialogOptions { CloseButton = true, MaxWidth = MudBlazor.MaxWidth.Large, FullWidth = true };
        var dialog = await Dialog.ShowAsync<RevenueCenterEditDialog>("Edit revenue center", parameters, options);
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            Snackbar.Add("Revenue center saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteItem(RevenueCenter_Api r)
    {
        // The label is HTML-encoded because the message is rendered as a MarkupString, so a name
        // such as A<B is shown as text rather than parsed as markup.
        var label = string.IsNullOrWhiteSpace(r.revcenter_name) ? "this revenue center" : $"\"{r.revcenter_name}\"";
        label = System.Net.WebUtility.HtmlEncode(label);
        var confirmed = await Dialog.ShowMessageBoxAsync("Delete revenue center",
            (MarkupString)$"Delete {label}? This can't be undone.",
            yesText: "Delete", cancelText: "Cancel");
        // The result is a nullable bool, so a dismissed box (null) and Cancel (false) both stop
        // here.
        if (confirmed != true) return;

        var res = await Api.DeleteRevenueCenterAsync(r.revcenter_id);
        // Success needs both a successful call and a payload whose IsError is false; a null
        // payload counts as failure.
        if (res.Success && res.Value is { IsError: false })
        {
            Snackbar.Add("Revenue center deleted.", Severity.Success);
            // When the deleted row was the only one on a page after the first, the previous page
            // is loaded; for example, one row on page 3 leads to loading page 2. Otherwise the
            // same page is reloaded.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // The payload message is preferred over the transport error, with a fixed text when
            // both are null.
            Snackbar.Add(res.Value?.Message ?? res.Error ?? "Couldn't delete the revenue center.", Severity.Error);
        }
    }
}
