/*
 * Renders a back-office page that lists taxes in a paged, sortable, searchable grid, with per-user
 * column visibility and dialogs to create, edit and delete entries. On initialization it sends the
 * user to site selection when no site is chosen. Otherwise it loads the column layout stored under
 * the "taxes" key, builds the columns and fetches page 0. Every fetch goes through LoadAsync,
 * which builds its request from the shared search, sort and page-size fields. It also toggles
 * _loading, so buttons are disabled and a spinner shows while the call runs. Search, sort and
 * page-size changes restart at page 0, while successful dialogs and deletes reload the current
 * page.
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
[Route("/backoffice/taxes")]
public class Taxes : ComponentBase
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Search text bound to the filter box; it is only sent when the Search button triggers
    /// LoadAsync.
    /// </summary>
    private string? _search;
    /// <summary>
    /// Rows requested per page, starting at 20; OnPageSizeChanged replaces it and goes back to page
    /// 0.
    /// </summary>
    private int _pageSize = 20;
    /// <summary>
    /// Initial sort sent to the API before the user picks a column; ascending because Desc is
    /// false.
    /// </summary>
    private GridSort _sort = new("tax_rate", Desc: false);
    /// <summary>
    /// Placeholder until OnInitializedAsync loads the stored layout; the column picker and
    /// OnColumnsChanged both work on whichever instance this field holds.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// Every defined column, kept so the column picker can offer hidden ones too; _visibleColumns
    /// is the filtered subset the grid actually shows.
    /// </summary>
    private List<EntityColumn<Tax_Api>> _allColumns = new();
    private List<EntityColumn<Tax_Api>> _visibleColumns = new();
    private bool _loading;
    /// <summary>
    /// Set by LoadAsync when there is no bearer token; it hides the toolbar actions and filter bar
    /// and shows the sign-in prompt instead.
    /// </summary>
    private bool _needsLogin;
    private string? _error;
    /// <summary>
    /// Last successfully loaded page; PageIndex on it drives ReloadAsync and the step back after a
    /// delete.
    /// </summary>
    private PagedResult_Api<Tax_Api>? _result;
    /// <summary>
    /// Storage key passed to both Layouts.Load and Layouts.Save, so the saved column choices for
    /// this grid persist between visits.
    /// </summary>
    private const string GridId = "taxes";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match frames between
        // renders; each nested RenderFragment starts its own numbering.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Taxes")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.Taxes());
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, "Taxes")));
        builder.CloseComponent();
        // The New button needs three things: a signed-in user, write permission and taxes access.
        // Users who can only read see the list without it.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessTaxes)
        {
            builder.OpenComponent<MudButton>(17);
            builder.AddComponentParameter(18, "Variant", Variant.Filled);
            builder.AddComponentParameter(19, "Color", Color.Primary);
            builder.AddComponentParameter(20, "Size", Size.Small);
            builder.AddComponentParameter(21, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(23, "Disabled", _loading);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(b => b.AddContent(25, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The filter bar only requires taxes access, so read-only users can still search, sort and
        // choose columns.
        if (!_needsLogin && Session.CanAccessTaxes)
        {
            builder.OpenComponent<MudPaper>(26);
            builder.AddComponentParameter(27, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(28, "Elevation", 1);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(30, "div");
                b.AddAttribute(31, "class", "d-flex flex-wrap align-end");
                b.AddAttribute(32, "style", "gap:12px;");

                b.OpenComponent<MudTextField<string>>(33);
                b.AddComponentParameter(34, "Label", "Search description");
                b.AddComponentParameter(35, "Margin", Margin.Dense);
                b.AddComponentParameter(36, "Class", "flex-grow-1");
                b.AddComponentParameter(37, "Style", "min-width:160px;");
                b.AddComponentParameter(38, "Value", _search);
                // Typing only updates _search; no request is made until Search is clicked.
                b.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
                b.CloseComponent();

                b.OpenComponent<MudButton>(40);
                b.AddComponentParameter(41, "Variant", Variant.Filled);
                b.AddComponentParameter(42, "Color", Color.Primary);
                b.AddComponentParameter(43, "StartIcon", Icons.Material.Filled.Search);
                // A new search restarts at page 0 because the filtered result may have fewer pages
                // than the current index.
                b.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                b.AddComponentParameter(45, "Disabled", _loading);
                b.AddAttribute(46, "ChildContent", (RenderFragment)(c => c.AddContent(47, "Search")));
                b.CloseComponent();

                b.OpenComponent<ColumnPickerButton<Tax_Api>>(48);
                b.AddComponentParameter(49, "Columns", _allColumns);
                b.AddComponentParameter(50, "Layout", _layout);
                // OnColumnsChanged saves and re-applies the same _layout instance handed to the
                // picker here.
                b.AddComponentParameter(51, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                b.CloseComponent();

                b.CloseElement();
            }));
            builder.CloseComponent();
        }

        // The status branches are exclusive and checked in priority order: loading, error, sign-in
        // needed, no permission, then results. If none apply, for example when a site redirect
        // happened before any load, nothing renders below the filter bar.
        if (_loading)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(54);
            builder.AddComponentParameter(55, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(56);
            builder.AddComponentParameter(57, "Class", "mt-2");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(b => b.AddContent(59, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(60);
            builder.AddComponentParameter(61, "Error", _error);
            // Retry reloads page 0, not the page whose load failed.
            builder.AddComponentParameter(62, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(63);
            builder.AddComponentParameter(64, "Severity", Severity.Info);
            builder.AddComponentParameter(65, "Variant", Variant.Outlined);
            builder.AddComponentParameter(66, "Class", "mb-3");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(b => b.AddContent(68, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(69);
            builder.AddComponentParameter(70, "Variant", Variant.Filled);
            builder.AddComponentParameter(71, "Color", Color.Primary);
            builder.AddComponentParameter(72, "StartIcon", Icons.Material.Filled.Login);
            builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(b => b.AddContent(75, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessTaxes)
        {
            builder.OpenComponent<MudAlert>(76);
            builder.AddComponentParameter(77, "Severity", Severity.Warning);
            builder.AddComponentParameter(78, "Variant", Variant.Outlined);
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(b => b.AddContent(80, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            // A local copy is captured by the lambdas below, so the fragments render the result as
            // it was at this render pass.
            var result = _result;
            if (result.Items is null || result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(81);
                builder.AddComponentParameter(82, "Severity", Severity.Info);
                builder.AddComponentParameter(83, "Variant", Variant.Outlined);
                builder.AddAttribute(84, "ChildContent", (RenderFragment)(b => b.AddContent(85, "No taxes found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(86);
                builder.AddComponentParameter(87, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(88, "Class", "mb-2");
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(90, result.TotalCount);
                    b.AddContent(91, " tax");
                    // Pluralizes the count: 1 gives "1 tax", 12 gives "12 taxes".
                    b.AddContent(92, result.TotalCount == 1 ? "" : "es");
                }));
                builder.CloseComponent();

                // The top pager offers the page-size selector; the bottom pager below only changes
                // pages.
                builder.OpenComponent<EntityPager>(93);
                builder.AddComponentParameter(94, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(95, "PageSize", _pageSize);
                builder.AddComponentParameter(96, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(97, "Disabled", _loading);
                builder.AddComponentParameter(98, "ShowPageSize", true);
                // The pager hands the chosen page index straight to LoadAsync, which keeps the
                // current search, sort and page size.
                builder.AddComponentParameter(99, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(100, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<Tax_Api>>(101);
                builder.AddComponentParameter(102, "Items", result.Items);
                builder.AddComponentParameter(103, "Columns", _visibleColumns);
                builder.AddComponentParameter(104, "Sort", _sort);
                builder.AddComponentParameter(105, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(106, "RowClick", EventCallback.Factory.Create<Tax_Api>(this, OpenEdit));
                // Row clicks and the row action buttons are only enabled for users with write
                // permission, which matches the New button's rule.
                builder.AddComponentParameter(107, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(108, "RowActions", _rowActions);
                builder.AddComponentParameter(109, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(110, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(111);
                builder.AddComponentParameter(112, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(113, "PageSize", _pageSize);
                builder.AddComponentParameter(114, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(115, "Disabled", _loading);
                builder.AddComponentParameter(116, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        // Each column is shown according to the stored layout, falling back to the column's own
        // DefaultVisible when the layout has no entry for its key.
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// Static and rebuilt on each call, so RebuildColumns always gets fresh column objects. The
    /// sortField values are the API field names sent as SortBy.
    /// </summary>
    private static List<EntityColumn<Tax_Api>> AllColumns() =>
    [
        EntityColumn<Tax_Api>.Custom("name", "Name", t => b =>
        {
            // Shows an em dash instead of an empty cell when the name is blank or whitespace.
            b.AddContent(0, string.IsNullOrWhiteSpace(t.tax_name) ? "—" : t.tax_name);
        }, sortField: "tax_name"),
        EntityColumn<Tax_Api>.Text("descr", "Description", t => t.tax_descr, sortField: "tax_descr"),
        EntityColumn<Tax_Api>.Bool("default", "Default", t => t.tax_is_default),
    ];

    /// <summary>
    /// Given a tax row, the fragment produces its edit and delete buttons. Because this is a
    /// property, each read builds a new fragment, and each button's handler captures the row it was
    /// rendered for.
    /// </summary>
    private RenderFragment<Tax_Api> _rowActions => tax => b =>
    {
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
        b.AddComponentParameter(2, "Size", Size.Small);
        b.AddComponentParameter(3, "Color", Color.Primary);
        b.AddComponentParameter(4, "aria-label", "Edit");
        b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(tax)));
        b.AddComponentParameter(6, "Disabled", _loading);
        b.CloseComponent();

        b.OpenComponent<MudIconButton>(7);
        b.AddComponentParameter(8, "Icon", Icons.Material.Filled.Delete);
        b.AddComponentParameter(9, "Size", Size.Small);
        b.AddComponentParameter(10, "Color", Color.Error);
        b.AddComponentParameter(11, "aria-label", "Delete");
        b.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(tax)));
        // Delete is disabled during loading and for the tax marked as default, so the default
        // can't be removed from this page.
        b.AddComponentParameter(13, "Disabled", _loading || tax.tax_is_default);
        b.CloseComponent();
    };

    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        // A new sort order invalidates the current page position, so it goes back to page 0.
        return LoadAsync(0);
    }

    private void OnColumnsChanged()
    {
        // The layout is persisted before RebuildColumns so the saved state matches what the grid
        // is about to show.
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // With no site selected the method returns before loading a layout or data; the page
        // navigates away instead.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // Without a token, no API call is made: the sign-in branch renders and any earlier result
        // or error is cleared.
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
        // State is re-rendered before the await so the spinner and disabled buttons appear while
        // the request is running.
        StateHasChanged();

        var request = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
        };

        var r = await Api.GetTaxesAsync(request);
        // On failure _result keeps the previous page, but the error branch renders ahead of it
        // until a load succeeds.
        if (r.Success && r.Value is not null) _result = r.Value;
        else _error = r.Error ?? "Couldn't load taxes.";

        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page currently shown, or page 0 when nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    private async Task OpenCreate()
    {
        var dialog = await Dialog.ShowAsync<TaxEditDialog>("New tax", new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
        var result = await dialog.Result;
        // Only a non-canceled dialog result counts as a save; a null or canceled result leaves the
        // list untouched with no message.
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Tax created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(Tax_Api t)
    {
        // The clicked row's Tax_Api object is passed as the dialog's Tax parameter.
        var parameters = new DialogParameters<TaxEditDialog> { { x => x.Tax, t } };
        var dialog = await Dialog.ShowAsync<TaxEditDialog>("Edit tax", parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Tax saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteItem(Tax_Api t)
    {
        // The confirmation uses the quoted tax name, or "this tax" when the name is blank.
        var name = string.IsNullOrWhiteSpace(t.tax_name) ? "this tax" : $"\"{t.tax_name}\"";
        var confirm = await Dialog.ShowMessageBoxAsync("Delete tax", $"Delete {name}? This can't be undone.", yesText: "Delete", cancelText: "Cancel");
        // Any answer other than true cancels, including a dismissed box.
        if (confirm != true) return;

        var r = await Api.DeleteTaxAsync(t.tax_id);
        // Success needs both a successful call and a response value that isn't flagged IsError;
        // anything else takes the error branch.
        if (r.Success && r.Value is { IsError: false })
        {
            Snackbar.Add("Tax deleted.", Severity.Success);
            // If the deleted row was the only one on a later page, the page it sat on is now
            // empty, so the previous page loads instead. For example, deleting the single row on
            // page 3 loads page 2, while on page 0 the same page is reloaded.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // The server's message takes precedence over the transport error, and a fixed text is
            // used when neither is present.
            Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't delete the tax.", Severity.Error);
        }
    }
}
