/*
 * Shows a back-office page that lists currencies in a paged, sortable, searchable grid and lets
 * users create, edit and delete them through dialogs. On start it sends the user to site selection
 * if no site is chosen; otherwise it loads the saved column layout, builds the columns and fetches
 * page 0. LoadAsync is the only path to the list API. It sets the _needsLogin, _loading, _error
 * and _result flags, and BuildRenderTree reads them to pick which body to show. Search, sort and
 * page-size changes restart at page 0, create and edit reload the current page, and a delete may
 * step back a page.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.Shared.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

[Route("/backoffice/currencies")]
[Layout(typeof(LoginLayout))]
public partial class Currencies : ComponentBase
{
    /// <summary>
    /// Loads and saves this grid's column visibility under the GridId key.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Holds the search text. Typing only stores it here; it reaches the server on the next
    /// LoadAsync, for example when Search is clicked.
    /// </summary>
    private string? _search;

    /// <summary>
    /// Page size sent with every request. Only the top pager can change it.
    /// </summary>
    private int _pageSize = 20;

    /// <summary>
    /// The initial sort is currency_name with Desc false, so names come in ascending order.
    /// </summary>
    private Components.GridSort _sort = new("currency_name", false);

    /// <summary>
    /// While true, the buttons are disabled and the body is replaced by a spinner.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Set when there is no bearer token. It hides the New button and the filter panel and shows a
    /// sign-in prompt instead.
    /// </summary>
    private bool _needsLogin;

    /// <summary>
    /// Message from the last failed load. It is cleared at the start of each load.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Stays null until a load succeeds. A later failed load does not clear it, but the error
    /// branch is rendered ahead of it.
    /// </summary>
    private PagedResult_Api<Currency_Api>? _result;

    private ColumnLayout _layout = new();

    /// <summary>
    /// Every column definition, passed to the column picker.
    /// </summary>
    private List<EntityColumn<Currency_Api>> _allColumns = new();

    /// <summary>
    /// The subset of _allColumns the layout marks visible. This is what the grid renders.
    /// </summary>
    private List<EntityColumn<Currency_Api>> _visibleColumns = new();

    private const string GridId = "currencies";

    /// <summary>
    /// The body after the toolbar and filters is a priority chain: loading, then error, then
    /// sign-in prompt, then missing permission, then results. Only the first state that matches is
    /// rendered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Currencies")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddComponentParameter(7, "Items", Crumbs.Currencies());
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
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Currencies")));
        builder.CloseComponent();
        // Creating needs both write access and payment access.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessPayments)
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

        // The filter panel needs only payment access, so read-only users can still search and pick
        // columns.
        if (!_needsLogin && Session.CanAccessPayments)
        {
            builder.OpenComponent<MudPaper>(29);
            builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(31, "Elevation", 1);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(33, "div");
                b.AddAttribute(34, "class", "d-flex flex-wrap align-end");
                b.AddAttribute(35, "style", "gap:12px;");

                b.OpenComponent<MudTextField<string>>(36);
                b.AddComponentParameter(37, "Label", "Search name");
                b.AddComponentParameter(38, "Margin", Margin.Dense);
                b.AddComponentParameter(39, "Class", "flex-grow-1");
                b.AddComponentParameter(40, "Style", "min-width:160px;");
                b.AddComponentParameter(41, "Value", _search);
                b.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
                b.CloseComponent();

                b.OpenComponent<MudButton>(44);
                b.AddComponentParameter(45, "Variant", Variant.Filled);
                b.AddComponentParameter(46, "Color", Color.Primary);
                b.AddComponentParameter(47, "StartIcon", Icons.Material.Filled.Search);
                // A new search always starts at page 0, because the old page index may not exist
                // in the filtered result.
                b.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                b.AddComponentParameter(49, "Disabled", _loading);
                b.AddAttribute(50, "ChildContent", (RenderFragment)(b2 => b2.AddContent(51, "Search")));
                b.CloseComponent();

                b.OpenComponent<ColumnPickerButton<Currency_Api>>(53);
                b.AddComponentParameter(54, "Columns", _allColumns);
                b.AddComponentParameter(55, "Layout", _layout);
                b.AddComponentParameter(56, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                b.CloseComponent();

                b.CloseElement();
            }));
            builder.CloseComponent();
        }

        // Loading is checked first, so the spinner replaces any previous error or results during a
        // request.
        if (_loading)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(59);
            builder.AddComponentParameter(60, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(61);
            builder.AddComponentParameter(62, "Class", "mt-2");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(64, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(65);
            builder.AddComponentParameter(66, "Error", _error);
            builder.AddComponentParameter(67, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(68);
            builder.AddComponentParameter(69, "Severity", Severity.Info);
            builder.AddComponentParameter(70, "Variant", Variant.Outlined);
            builder.AddComponentParameter(71, "Class", "mb-3");
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(b => b.AddContent(73, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(75);
            builder.AddComponentParameter(76, "Variant", Variant.Filled);
            builder.AddComponentParameter(77, "Color", Color.Primary);
            builder.AddComponentParameter(78, "StartIcon", Icons.Material.Filled.Login);
            builder.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(b => b.AddContent(81, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessPayments)
        {
            builder.OpenComponent<MudAlert>(82);
            builder.AddComponentParameter(83, "Severity", Severity.Warning);
            builder.AddComponentParameter(84, "Variant", Variant.Outlined);
            builder.AddAttribute(85, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(86, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result != null)
        {
            // A successful load with a null or empty item list shows a message instead of an empty
            // grid.
            if (_result.Items == null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(87);
                builder.AddComponentParameter(88, "Severity", Severity.Info);
                builder.AddComponentParameter(89, "Variant", Variant.Outlined);
                builder.AddAttribute(90, "ChildContent", (RenderFragment)(b => b.AddContent(91, "No currencies found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(92);
                builder.AddComponentParameter(93, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(94, "Class", "mb-2");
                builder.AddAttribute(95, "ChildContent", (RenderFragment)(b =>
                {
                    // The text is picked from TotalCount, not from the page size: 1 gives "1
                    // currency" and 5 gives "5 currencies".
                    b.AddContent(96, _result.TotalCount);
                    b.AddContent(97, " currenc");
                    b.AddContent(98, _result.TotalCount == 1 ? "y" : "ies");
                }));
                builder.CloseComponent();

                // This top pager also offers a page-size selector. The bottom pager only changes
                // pages.
                builder.OpenComponent<EntityPager>(99);
                builder.AddComponentParameter(100, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(101, "PageSize", _pageSize);
                builder.AddComponentParameter(102, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(103, "Disabled", _loading);
                builder.AddComponentParameter(104, "ShowPageSize", true);
                builder.AddComponentParameter(105, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(106, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<Currency_Api>>(107);
                builder.AddComponentParameter(108, "Items", (IReadOnlyList<Currency_Api>)_result.Items);
                builder.AddComponentParameter(109, "Columns", _visibleColumns);
                builder.AddComponentParameter(110, "Sort", _sort);
                builder.AddComponentParameter(111, "SortChanged", EventCallback.Factory.Create<Components.GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(112, "RowClick", EventCallback.Factory.Create<Currency_Api>(this, OpenEdit));
                // Row clicks and the edit/delete actions are offered only to sessions with write
                // access.
                builder.AddComponentParameter(113, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(114, "RowActions", _rowActions);
                builder.AddComponentParameter(115, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(116, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(117);
                builder.AddComponentParameter(118, "PageIndex", _result.PageIndex);
                builder.AddComponentParameter(119, "PageSize", _pageSize);
                builder.AddComponentParameter(120, "TotalCount", _result.TotalCount);
                builder.AddComponentParameter(121, "Disabled", _loading);
                builder.AddComponentParameter(122, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the column definitions again and keeps those the layout shows. A column the layout
    /// has no setting for falls back to its DefaultVisible value.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = [.. _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible))];
    }

    /// <summary>
    /// All columns for this grid.
    /// </summary>
    private static List<EntityColumn<Currency_Api>> AllColumns() =>
    [
        EntityColumn<Currency_Api>.Text("code", "Code", c => c.currency_code, sortField: "currency_code"),
        EntityColumn<Currency_Api>.Custom("name", "Name",
            c => b => { b.OpenElement(122, "strong"); b.AddContent(123, string.IsNullOrWhiteSpace(c.currency_name) ? "—" : c.currency_name); b.CloseElement(); },
            "currency_name"),
        EntityColumn<Currency_Api>.Text("symbol", "Symbol", c => c.currency_symbol),
        EntityColumn<Currency_Api>.Num("rate", "Rate", c => c.currency_rate, format: "N4"),
        EntityColumn<Currency_Api>.Text("unit", "Unit", c => c.currency_unit),
        EntityColumn<Currency_Api>.Text("fraction", "Fraction", c => c.currency_fraction),
        EntityColumn<Currency_Api>.Bool("printextra", "Print total due", c => c.currency_is_print_extra),
        EntityColumn<Currency_Api>.Bool("default", "Default", c => c.currency_is_default),
    ];

    /// <summary>
    /// A new fragment is produced on each access. It renders edit and delete buttons bound to the
    /// row's currency.
    /// </summary>
    private RenderFragment<Currency_Api> _rowActions => currency => b =>
    {
        b.OpenComponent<MudIconButton>(125);
        b.AddComponentParameter(126, "Icon", Icons.Material.Filled.Edit);
        b.AddComponentParameter(127, "Size", Size.Small);
        b.AddComponentParameter(128, "Color", Color.Primary);
        b.AddComponentParameter(129, "aria-label", "Edit");
        b.AddComponentParameter(130, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(currency)));
        b.AddComponentParameter(131, "Disabled", _loading);
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(133);
        b.AddComponentParameter(134, "Icon", Icons.Material.Filled.Delete);
        b.AddComponentParameter(135, "Size", Size.Small);
        b.AddComponentParameter(136, "Color", Color.Error);
        b.AddComponentParameter(137, "aria-label", "Delete");
        b.AddComponentParameter(138, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(currency)));
        // The default currency cannot be deleted from this page; its delete button stays disabled.
        b.AddComponentParameter(139, "Disabled", _loading || currency.currency_is_default);
        b.CloseComponent();
    };

    /// <summary>
    /// A sort change reloads from page 0 so the user sees the start of the newly ordered list.
    /// </summary>
    private Task OnSortChanged(Components.GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// Saves the shared _layout instance under GridId first, then recomputes _visibleColumns from
    /// it.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site, the page redirects and returns before any layout, columns or
        // data are loaded.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    /// <summary>
    /// Fetches one page using the current search, sort and page size. With no bearer token it only
    /// sets the sign-in state and makes no API call. In that case it does not call StateHasChanged
    /// itself and relies on the lifecycle or event re-render.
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
        // Renders before the await so the spinner and disabled buttons appear while the request is
        // in flight.
        StateHasChanged();

        var req = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize
        };
        var res = await Api.GetCurrenciesAsync(req);
        // A success flag alone is not enough; there must also be a value, or the error branch
        // runs.
        if (res.Success && res.Value is { } r)
        {
            _result = r;
        }
        else
        {
            // Uses the API's error text when there is one, otherwise a generic message.
            _error = res.Error ?? "Couldn't load currencies.";
        }
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page that is showing, or page 0 if nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        // Goes back to page 0, because the current index may lie beyond the last page at the new
        // size. For example, page 9 at size 20 is past the end at size 100 when there are 300
        // rows.
        _pageSize = size;
        return LoadAsync(0);
    }

    private async Task OpenCreate()
    {
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
        var dialog = await Dialog.ShowAsync<CurrencyEditDialog>("New currency", options);
        var result = await dialog.Result;
        // A null result or a cancelled dialog leaves the list alone. Only a confirmed save shows
        // the toast and reloads.
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Currency created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(Currency_Api c)
    {
        // Passes the row's currency into the dialog's Currency parameter so it opens in edit mode.
        var parameters = new DialogParameters<CurrencyEditDialog>
        {
            { x => x.Currency, c }
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
        var dialog = await Dialog.ShowAsync<CurrencyEditDialog>("Edit currency", parameters, options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Currency saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteItem(Currency_Api c)
    {
        // The name is HTML-encoded because the message is rendered as a MarkupString. An empty
        // name falls back to "this currency".
        var cName = string.IsNullOrWhiteSpace(c.currency_name) ? "this currency" : System.Net.WebUtility.HtmlEncode($"\"{c.currency_name}\"");
        var confirm = await Dialog.ShowMessageBoxAsync(
            "Delete currency",
            (MarkupString)$"Delete {cName}? This can't be undone.",
            yesText: "Delete",
            cancelText: "Cancel");
        // ShowMessageBoxAsync returns a nullable bool. Both Cancel (false) and dismissing the box
        // (null) abort the delete.
        if (confirm != true) { return; }

        var res = await Api.DeleteCurrencyAsync(c.currency_id);
        // Success needs both a completed call and a response value whose IsError is false.
        if (res.Success && res.Value is { IsError: false })
        {
            Snackbar.Add("Currency deleted.", Severity.Success);
            // If the only row on a later page was deleted, that page would now be empty, so the
            // previous page is loaded. For example, deleting the last row on page 3 loads page 2.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            // Prefers the server's message, then the call's error text, then a generic fallback.
            Snackbar.Add(res.Value?.Message ?? res.Error ?? "Couldn't delete the currency.", Severity.Error);
        }
    }
}
