/*
 * Shows a paged, sortable list of companies for the back office, with the render tree built by
 * hand rather than from markup. OnInitializedAsync sends the user to the site picker when no site
 * is selected; otherwise it loads the saved column layout and the first page. Every reload goes
 * through LoadAsync, which reads the shared search, status, sort and page-size fields, calls the
 * API, and sets _loading around the call so the buttons disable and a spinner shows. Create, edit
 * and delete open MudBlazor dialogs and reload the list after a change succeeds.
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
[Route("/backoffice/companies")]
public class Companies : ComponentBase
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Search text from the filter box. It is read only when LoadAsync runs, so typing alone does
    /// not reload.
    /// </summary>
    private string? _search;
    private int _pageSize = 20;
    /// <summary>
    /// True means inactive companies are listed too. This is the default, so a fresh page counts no
    /// active filter.
    /// </summary>
    private bool _includeInactive = true;
    private GridSort _sort = new("company_name", false);
    /// <summary>
    /// Whether the advanced filter panel is expanded. It also sets the look of the Advanced button.
    /// </summary>
    private bool _advanced;
    private bool _loading;
    /// <summary>
    /// Set when LoadAsync finds no bearer token. It hides the filters and the New button and shows
    /// a sign-in prompt instead of the grid.
    /// </summary>
    private bool _needsLogin;
    private string? _error;
    /// <summary>
    /// Last page that loaded successfully. A later failure sets _error but leaves this value in
    /// place; BuildContent checks _error first, so the stale page stays hidden.
    /// </summary>
    private PagedResult_Api<Company_Api>? _result;
    /// <summary>
    /// Counts the advanced filters that differ from their defaults, and only the status filter can.
    /// "Active only" gives 1 and shows the badge; the default gives 0 and hides it.
    /// </summary>
    private int _activeFilterCount => _includeInactive ? 0 : 1;
    /// <summary>
    /// Puts search and status back to their defaults and reloads from the first page. Sort, page
    /// size and column layout are left as they are.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _includeInactive = true;
        return LoadAsync(0);
    }

    /// <summary>
    /// Key under which this grid's column layout is saved and loaded.
    /// </summary>
    private const string GridId = "companies";
    private ColumnLayout _layout = new();
    private List<EntityColumn<Company_Api>> _allColumns = new();
    private List<EntityColumn<Company_Api>> _visibleColumns = new();

    /// <summary>
    /// Each helper uses its own block of sequence numbers (0s here, 100s, 200s, 300s). Blazor diffs
    /// render trees by these constant numbers, so the blocks must not overlap.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Companies")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.Companies());
        builder.CloseComponent();

        BuildHeader(builder);

        // Filters appear only for a signed-in user with customer access. Otherwise the content
        // area explains why there is no grid.
        if (!_needsLogin && Session.CanAccessCustomers)
            BuildFilters(builder);

        BuildContent(builder);

        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "d-flex align-center mb-3");
        builder.AddAttribute(102, "style", "gap:8px;");

        builder.OpenComponent<BackButton>(103);
        builder.AddComponentParameter(104, "IconOnly", true);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(105);
        builder.AddComponentParameter(106, "Typo", Typo.h6);
        builder.AddComponentParameter(107, "Class", "flex-grow-1");
        builder.AddAttribute(108, "ChildContent", (RenderFragment)(text => text.AddContent(109, "Companies")));
        builder.CloseComponent();

        // The New button appears only for users who can write. It is disabled during a load so a
        // dialog cannot open while a load is in flight.
        if (!_needsLogin && Session.CanWrite)
        {
            builder.OpenComponent<MudButton>(110);
            builder.AddComponentParameter(111, "Variant", Variant.Filled);
            builder.AddComponentParameter(112, "Color", Color.Primary);
            builder.AddComponentParameter(113, "Size", Size.Small);
            builder.AddComponentParameter(114, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
            builder.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(116, "Disabled", _loading);
            builder.AddAttribute(117, "ChildContent", (RenderFragment)(text => text.AddContent(118, "New")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(200);
        builder.AddComponentParameter(201, "Class", "pa-4 mb-3");
        builder.AddComponentParameter(202, "Elevation", 1);
        builder.AddAttribute(203, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenElement(204, "div");
            paper.AddAttribute(205, "class", "d-flex flex-wrap align-end");
            paper.AddAttribute(206, "style", "gap:12px;");

            paper.OpenComponent<MudTextField<string>>(207);
            paper.AddComponentParameter(208, "Label", "Search name");
            paper.AddComponentParameter(209, "Margin", Margin.Dense);
            paper.AddComponentParameter(210, "Class", "flex-grow-1");
            paper.AddComponentParameter(211, "Style", "min-width:160px;");
            paper.AddComponentParameter(212, "Value", _search);
            // Only stores the typed text. The query runs when Search is pressed or when a sort or
            // paging change reloads.
            paper.AddComponentParameter(213, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
            paper.CloseComponent();

            paper.OpenComponent<MudBadge>(214);
            // Shows the number of non-default advanced filters on the Advanced button, so a hidden
            // "Active only" setting is still visible while the panel is collapsed.
            paper.AddComponentParameter(215, "Content", (object)_activeFilterCount);
            paper.AddComponentParameter(216, "Visible", _activeFilterCount > 0);
            paper.AddComponentParameter(217, "Color", Color.Primary);
            paper.AddComponentParameter(218, "Overlap", true);
            paper.AddAttribute(219, "ChildContent", (RenderFragment)(badge =>
            {
                badge.OpenComponent<MudButton>(220);
                badge.AddComponentParameter(221, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
                badge.AddComponentParameter(222, "Color", Color.Default);
                badge.AddComponentParameter(223, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
                badge.AddComponentParameter(224, "EndIcon", _advanced
                    ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>"
                    : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>");
                // Flipping the flag expands or collapses the MudCollapse below and, on the next
                // render, switches this button between filled and outlined and changes its end
                // icon.
                badge.AddComponentParameter(225, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
                badge.AddAttribute(226, "ChildContent", (RenderFragment)(text => text.AddContent(227, "Advanced")));
                badge.CloseComponent();
            }));
            paper.CloseComponent();

            paper.OpenComponent<MudButton>(228);
            paper.AddComponentParameter(229, "Variant", Variant.Filled);
            paper.AddComponentParameter(230, "Color", Color.Primary);
            paper.AddComponentParameter(231, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.910 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>".Replace("5.910 3", "5.91 3"));
            // A new search always starts at page 0, because the old page index may not exist in
            // the new result set.
            paper.AddComponentParameter(232, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
            paper.AddComponentParameter(233, "Disabled", _loading);
            paper.AddAttribute(234, "ChildContent", (RenderFragment)(text => text.AddContent(235, "Search")));
            paper.CloseComponent();

            paper.OpenComponent<MudButton>(236);
            paper.AddComponentParameter(237, "Variant", Variant.Text);
            paper.AddComponentParameter(238, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
            paper.AddComponentParameter(239, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
            paper.AddComponentParameter(240, "Disabled", _loading);
            paper.AddAttribute(241, "ChildContent", (RenderFragment)(text => text.AddContent(242, "Reset")));
            paper.CloseComponent();

            paper.OpenComponent<ColumnPickerButton<Company_Api>>(243);
            paper.AddComponentParameter(244, "Columns", (IReadOnlyList<EntityColumn<Company_Api>>)_allColumns);
            paper.AddComponentParameter(245, "Layout", _layout);
            // The picker gets the same _layout instance the page holds. OnColumnsChanged then
            // saves that instance and recomputes the visible columns.
            paper.AddComponentParameter(246, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
            paper.CloseComponent();

            paper.CloseElement();

            paper.OpenComponent<MudCollapse>(247);
            paper.AddComponentParameter(248, "Expanded", _advanced);
            paper.AddAttribute(249, "ChildContent", (RenderFragment)(collapse =>
            {
                collapse.OpenElement(250, "div");
                collapse.AddAttribute(251, "class", "mt-4");
                collapse.OpenElement(252, "div");
                collapse.AddAttribute(253, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr)); gap:8px 16px; align-items:start;");

                collapse.OpenComponent<MudSelect<bool>>(254);
                collapse.AddComponentParameter(255, "Label", "Status");
                collapse.AddComponentParameter(256, "Dense", true);
                collapse.AddComponentParameter(257, "Margin", Margin.Dense);
                collapse.AddComponentParameter(258, "Value", _includeInactive);
                // Changing the status only updates the field and the badge count. The list is
                // refetched by the next search or reload.
                collapse.AddComponentParameter(259, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _includeInactive = value; }));
                collapse.AddAttribute(260, "ChildContent", (RenderFragment)(select =>
                {
                    select.OpenComponent<MudSelectItem<bool>>(261);
                    select.AddComponentParameter(262, "Value", true);
                    select.AddAttribute(263, "ChildContent", (RenderFragment)(item => item.AddContent(264, "Active and inactive")));
                    select.CloseComponent();

                    select.OpenComponent<MudSelectItem<bool>>(265);
                    select.AddComponentParameter(266, "Value", false);
                    select.AddAttribute(267, "ChildContent", (RenderFragment)(item => item.AddContent(268, "Active only")));
                    select.CloseComponent();
                }));
                collapse.CloseComponent();

                collapse.CloseElement();
                collapse.CloseElement();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // Only one state is shown at a time, checked in this order: loading, error, sign-in
        // needed, no permission, result. If none applies, for example before the first load,
        // nothing is drawn below the filters.
        if (_loading)
        {
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(302);
            builder.AddComponentParameter(303, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(304);
            builder.AddComponentParameter(305, "Class", "mt-2");
            builder.AddAttribute(306, "ChildContent", (RenderFragment)(text => text.AddContent(307, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(310);
            builder.AddComponentParameter(311, "Error", _error);
            // Retry reloads from the first page, not from the page that failed.
            builder.AddComponentParameter(312, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(320);
            builder.AddComponentParameter(321, "Severity", Severity.Info);
            builder.AddComponentParameter(322, "Variant", Variant.Outlined);
            builder.AddComponentParameter(323, "Class", "mb-3");
            builder.AddAttribute(324, "ChildContent", (RenderFragment)(text => text.AddContent(325, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(326);
            builder.AddComponentParameter(327, "Variant", Variant.Filled);
            builder.AddComponentParameter(328, "Color", Color.Primary);
            builder.AddComponentParameter(329, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
            builder.AddComponentParameter(330, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Passes the current base-relative path, escaped so it travels as a single query
                // value, so the login page can return here.
                Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
            }));
            builder.AddAttribute(331, "ChildContent", (RenderFragment)(text => text.AddContent(332, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessCustomers)
        {
            builder.OpenComponent<MudAlert>(340);
            builder.AddComponentParameter(341, "Severity", Severity.Warning);
            builder.AddComponentParameter(342, "Variant", Variant.Outlined);
            builder.AddAttribute(343, "ChildContent", (RenderFragment)(text => text.AddContent(344, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result != null)
        {
            // A null item list and an empty one both show the same "none found" message, which
            // also hides the pagers.
            if (_result.Items == null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(350);
                builder.AddComponentParameter(351, "Severity", Severity.Info);
                builder.AddComponentParameter(352, "Variant", Variant.Outlined);
                builder.AddAttribute(353, "ChildContent", (RenderFragment)(text => text.AddContent(354, "No companies found.")));
                builder.CloseComponent();
            }
            else
            {
                // Copied to a local so the text lambda uses the count from this render. For
                // example, 1 gives "1 company" and 5 gives "5 companies".
                var total = _result.TotalCount;
                builder.OpenComponent<MudText>(360);
                builder.AddComponentParameter(361, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(362, "Class", "mb-2");
                builder.AddAttribute(363, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(364, $"{total} compan{(total == 1 ? "y" : "ies")}")));
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(365);
                builder.AddComponentParameter(366, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(367, "PageSize", _pageSize);
                builder.AddComponentParameter(368, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(369, "Disabled", _loading);
                builder.AddComponentParameter(370, "ShowPageSize", true);
                // The pager passes the chosen page index straight to LoadAsync, so the filters and
                // sort stay in force across pages.
                builder.AddComponentParameter(371, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(372, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<Company_Api>>(373);
                builder.AddComponentParameter(374, "Items", (IReadOnlyList<Company_Api>)_result.Items);
                builder.AddComponentParameter(375, "Columns", (IReadOnlyList<EntityColumn<Company_Api>>)_visibleColumns);
                builder.AddComponentParameter(376, "Sort", _sort);
                builder.AddComponentParameter(377, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(378, "RowClick", EventCallback.Factory.Create<Company_Api>(this, OpenEdit));
                // Row click and the action column depend on write permission. Read-only users see
                // the grid without edit or delete.
                builder.AddComponentParameter(379, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(380, "RowActions", _rowActions);
                builder.AddComponentParameter(381, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(382, "Virtualize", true);
                builder.CloseComponent();

                // Second pager below the grid. It has no page-size selector, so the page size is
                // changed only from the top pager.
                builder.OpenComponent<EntityPager>(383);
                builder.AddComponentParameter(384, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(385, "PageSize", _pageSize);
                builder.AddComponentParameter(386, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(387, "Disabled", _loading);
                builder.AddComponentParameter(388, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// Must run after _layout is loaded or changed. Visible columns are taken from the full list,
    /// keeping its order.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        // A column is shown if the saved layout says so. If the layout has no entry for the key,
        // the column's DefaultVisible setting decides.
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// Column keys are what the saved layout refers to. The Name column cannot be hidden, shows a
    /// dash for a blank name, and sorts by company_name, the same field as the default _sort.
    /// </summary>
    private static List<EntityColumn<Company_Api>> AllColumns() => new()
    {
        EntityColumn<Company_Api>.Custom("name", "Name", c => __b => __b.AddContent(0, string.IsNullOrWhiteSpace(c.company_name) ? "—" : c.company_name),
            sortField: "company_name", hideable: false),
        EntityColumn<Company_Api>.Text("descr", "Description", c => c.company_descr),
        EntityColumn<Company_Api>.Num("creditmax", "Credit limit", c => c.company_creditmax),
        EntityColumn<Company_Api>.Num("creditdaily", "Daily limit", c => c.company_creditmax_daily),
        EntityColumn<Company_Api>.Bool("active", "Active", c => c.company_is_active),
    };

    /// <summary>
    /// Builds the edit and delete buttons for each row. Each lambda captures its row's company, and
    /// both buttons are disabled during a load.
    /// </summary>
    private RenderFragment<Company_Api> _rowActions => company => __b =>
    {
        __b.OpenComponent<MudIconButton>(0);
        __b.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
        __b.AddComponentParameter(2, "Size", Size.Small);
        __b.AddComponentParameter(3, "Color", Color.Primary);
        __b.AddComponentParameter(4, "aria-label", "Edit");
        __b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(company)));
        __b.AddComponentParameter(6, "Disabled", _loading);
        __b.CloseComponent();
        __b.OpenComponent<MudIconButton>(7);
        __b.AddComponentParameter(8, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
        __b.AddComponentParameter(9, "Size", Size.Small);
        __b.AddComponentParameter(10, "Color", Color.Error);
        __b.AddComponentParameter(11, "aria-label", "Delete");
        __b.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(company)));
        __b.AddComponentParameter(13, "Disabled", _loading);
        __b.CloseComponent();
    };

    /// <summary>
    /// A new sort goes back to page 0, because positions from the old ordering no longer apply.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// Saves the layout first so the stored copy matches what is about to be shown, then recomputes
    /// the visible columns.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page leaves at once. Layout and data are never loaded, and
        // the column lists stay empty.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // Loaded before RebuildColumns, because column visibility is read from this layout.
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // Without a token no request is made. Earlier results and errors are cleared so only the
        // sign-in prompt remains.
        if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _result = null; _error = null; return; }
        _needsLogin = false;
        _loading = true;
        _error = null;
        // Renders before the await so the spinner shows and the buttons are disabled while the
        // request is pending.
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
        var result = await Api.GetCompaniesAsync(request);
        // A call that reports success but has no value is treated as a failure. It falls through
        // to the error message.
        if (result.Success && result.Value != null)
            _result = result.Value;
        else
            _error = result.Error ?? "Couldn't load companies.";
        // _loading is cleared on both paths, and the final render shows either the new page or the
        // error.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>Reloads the current page.</summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    /// <summary>
    /// A new page size restarts at page 0. For example, page 3 at size 20 switched to size 50 loads
    /// page 0, because the old index could lie beyond the new last page.
    /// </summary>
    private Task OnPageSizeChanged(int size) { _pageSize = size; return LoadAsync(0); }

    /// <summary>
    /// Opens the edit dialog with no company, which is the create case. Only a non-null,
    /// non-cancelled result gives the toast and a reload of the current page.
    /// </summary>
    private async Task OpenCreate()
    {
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<CompanyEditDialog>("New company", options);
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            Snackbar.Add("Company created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(Company_Api c)
    {
        // Passes the clicked row's company into the dialog's Company parameter. The grid is
        // refreshed from the server after a save instead of using the dialog's data.
        var parameters = new DialogParameters<CompanyEditDialog> { { x => x.Company, c } };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<CompanyEditDialog>("Edit company", parameters, options);
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            Snackbar.Add("Company saved.", Severity.Success);
            await ReloadAsync();
        }
    }
    private async Task DeleteItem(Company_Api c)
    {
        // A blank name is shown as "this company"; otherwise the name is shown in quotes.
        var label = string.IsNullOrWhiteSpace(c.company_name) ? "this company" : $"\"{c.company_name}\"";
        var confirm = await Dialog.ShowMessageBoxAsync("Delete company", $"Delete {label}? This can't be undone.", yesText: "Delete", cancelText: "Cancel");
        // The message box result is nullable. Dismissing it yields no true, so only an explicit
        // Delete continues.
        if (confirm != true) return;
        var result = await Api.DeleteCompanyAsync(c.company_id);
        // Success needs both a successful call and a payload that does not flag an error.
        if (result.Success && result.Value is { IsError: false })
        {
            Snackbar.Add("Company deleted.", Severity.Success);
            // If the deleted row was the only one on a later page, that page would now be empty,
            // so the previous page is loaded. For example, deleting the one row on page 2 loads
            // page 1; otherwise the current page is reloaded.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // Prefers the server's message, then the call's error text, then a generic fallback.
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the company.", Severity.Error);
        }
    }
}
