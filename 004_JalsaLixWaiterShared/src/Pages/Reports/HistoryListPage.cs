using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// What the back office's history lists (orders, kitchen tickets, logins) have in common: the
/// venue's rows over the dates chosen, newest first, a page at a time, for those allowed to read
/// the audit trail; a row opens its own dialog. A list names its columns, asks the venue for one
/// page and opens a row; the rest is here, the way the entity list pages (Taxes) do it.
/// </summary>
public abstract class HistoryListPage<T> : ComponentBase
{
    [Inject] protected JalsaLixApi Api { get; set; } = default!;
    [Inject] protected IDialogService Dialog { get; set; } = default!;
    [Inject] protected AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    // The last seven days, as the report pages start.
    private DateTime? _from = VenueTime.Today.AddDays(-7);
    private DateTime? _to = VenueTime.Today;
    private string? _search;
    private int _pageSize = 50;
    private GridSort? _sort;
    private ColumnLayout _layout = new();
    private List<EntityColumn<T>> _allColumns = new();
    private List<EntityColumn<T>> _visibleColumns = new();
    private bool _loading;
    private bool _needsLogin;
    private string? _error;
    private PagedResult_Api<T>? _result;

    /// <summary>The page's heading.</summary>
    protected abstract string Title { get; }

    protected abstract List<BreadcrumbItem> Trail { get; }

    /// <summary>The key the column choice is saved under.</summary>
    protected abstract string GridId { get; }

    /// <summary>What one row is called, once and more than once ("order", "orders").</summary>
    protected abstract (string One, string Many) Noun { get; }

    protected abstract List<EntityColumn<T>> AllColumns();

    /// <summary>The sort of the first load; null for a list the venue sends in its own order.</summary>
    protected virtual GridSort? FirstSort => null;

    /// <summary>The label of the search box; null for a list without one.</summary>
    protected virtual string? SearchLabel => null;

    /// <summary>One page of the rows from <paramref name="from"/> to <paramref name="to"/> (venue
    /// dates, the last one whole) or, with a search, the rows it finds.</summary>
    protected abstract Task<ApiResult<PagedResult_Api<T>>> FetchAsync(DateTime? from, DateTime? to, string? search,
        GridSort? sort, int pageIndex, int pageSize);

    /// <summary>Opens one row.</summary>
    protected abstract Task OpenAsync(T row);

    private bool RangeValid => _from is not { } f || _to is not { } t || f <= t;

    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _sort = FirstSort;
        _layout = Layouts.Load(GridId);
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            _result = null;
            _error = null;
            return;
        }
        if (!RangeValid) return;
        _needsLogin = false;
        _loading = true;
        _error = null;
        StateHasChanged();
        var r = await FetchAsync(_from, _to, _search, _sort, Math.Max(0, pageIndex), _pageSize);
        if (r.Success && r.Value is not null) _result = r.Value;
        else _error = r.Error ?? $"Couldn't load the {Noun.Many}.";
        _loading = false;
        StateHasChanged();
    }

    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, Title)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Trail);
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
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, Title)));
        builder.CloseComponent();
        builder.CloseElement();

        if (!_needsLogin && Session.CanAccessAuditTrail)
        {
            builder.OpenComponent<MudPaper>(17);
            builder.AddComponentParameter(18, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(19, "Elevation", 1);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)RenderFilters);
            builder.CloseComponent();
        }

        if (_loading)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(23);
            builder.AddComponentParameter(24, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(25);
            builder.AddComponentParameter(26, "Class", "mt-2");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddContent(28, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(29);
            builder.AddComponentParameter(30, "Error", _error);
            builder.AddComponentParameter(31, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(32);
            builder.AddComponentParameter(33, "Severity", Severity.Info);
            builder.AddComponentParameter(34, "Variant", Variant.Outlined);
            builder.AddComponentParameter(35, "Class", "mb-3");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(b => b.AddContent(37, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(38);
            builder.AddComponentParameter(39, "Variant", Variant.Filled);
            builder.AddComponentParameter(40, "Color", Color.Primary);
            builder.AddComponentParameter(41, "StartIcon", Icons.Material.Filled.Login);
            builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(b => b.AddContent(44, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessAuditTrail)
        {
            builder.OpenComponent<MudAlert>(45);
            builder.AddComponentParameter(46, "Severity", Severity.Warning);
            builder.AddComponentParameter(47, "Variant", Variant.Outlined);
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(b => b.AddContent(49, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is { } result)
        {
            if (result.Items is not { Count: > 0 })
            {
                builder.OpenComponent<MudAlert>(50);
                builder.AddComponentParameter(51, "Severity", Severity.Info);
                builder.AddComponentParameter(52, "Variant", Variant.Outlined);
                builder.AddAttribute(53, "ChildContent", (RenderFragment)(b => b.AddContent(54, $"No {Noun.Many} found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(55);
                builder.AddComponentParameter(56, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(57, "Class", "mb-2");
                builder.AddAttribute(58, "ChildContent", (RenderFragment)(b =>
                    b.AddContent(59, $"{result.TotalCount} {(result.TotalCount == 1 ? Noun.One : Noun.Many)} · click one to open it")));
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(60);
                builder.AddComponentParameter(61, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(62, "PageSize", _pageSize);
                builder.AddComponentParameter(63, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(64, "Disabled", _loading);
                builder.AddComponentParameter(65, "ShowPageSize", true);
                builder.AddComponentParameter(66, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(67, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<T>>(68);
                builder.AddComponentParameter(69, "Items", result.Items);
                builder.AddComponentParameter(70, "Columns", _visibleColumns);
                builder.AddComponentParameter(71, "Sort", _sort);
                builder.AddComponentParameter(72, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(73, "RowClick", EventCallback.Factory.Create<T>(this, OpenAsync));
                builder.AddComponentParameter(74, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(75);
                builder.AddComponentParameter(76, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(77, "PageSize", _pageSize);
                builder.AddComponentParameter(78, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(79, "Disabled", _loading);
                builder.AddComponentParameter(80, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>The dates, the search where the list has one, Search and the column choice.</summary>
    private void RenderFilters(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(2, "style", "gap:12px;");

        b.OpenComponent<DateField>(3);
        b.AddComponentParameter(4, "Label", "From");
        b.AddComponentParameter(5, "Margin", Margin.Dense);
        b.AddComponentParameter(6, "Style", "min-width:140px;");
        b.AddComponentParameter(7, "Value", _from);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => _from = v));
        b.CloseComponent();

        b.OpenComponent<DateField>(9);
        b.AddComponentParameter(10, "Label", "To");
        b.AddComponentParameter(11, "Margin", Margin.Dense);
        b.AddComponentParameter(12, "Style", "min-width:140px;");
        b.AddComponentParameter(13, "Value", _to);
        b.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => _to = v));
        b.CloseComponent();

        if (SearchLabel is { } label)
        {
            b.OpenComponent<MudTextField<string>>(15);
            b.AddComponentParameter(16, "Label", label);
            b.AddComponentParameter(17, "Margin", Margin.Dense);
            b.AddComponentParameter(18, "Class", "flex-grow-1");
            b.AddComponentParameter(19, "Style", "min-width:160px;");
            b.AddComponentParameter(20, "Value", _search);
            b.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => _search = v));
            b.CloseComponent();
        }

        b.OpenComponent<MudButton>(22);
        b.AddComponentParameter(23, "Variant", Variant.Filled);
        b.AddComponentParameter(24, "Color", Color.Primary);
        b.AddComponentParameter(25, "StartIcon", Icons.Material.Filled.Search);
        b.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(27, "Disabled", _loading || !RangeValid);
        b.AddAttribute(28, "ChildContent", (RenderFragment)(c => c.AddContent(29, "Search")));
        b.CloseComponent();

        b.OpenComponent<ColumnPickerButton<T>>(30);
        b.AddComponentParameter(31, "Columns", _allColumns);
        b.AddComponentParameter(32, "Layout", _layout);
        b.AddComponentParameter(33, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        b.CloseComponent();

        b.CloseElement();

        // Told once both dates are there; the dates then keep Search from running.
        if (!RangeValid)
        {
            b.OpenComponent<MudText>(34);
            b.AddComponentParameter(35, "Typo", Typo.caption);
            b.AddComponentParameter(36, "Color", Color.Error);
            b.AddComponentParameter(37, "Class", "mt-2");
            b.AddAttribute(38, "ChildContent", (RenderFragment)(c => c.AddContent(39, "\"From\" must be on or before \"To\".")));
            b.CloseComponent();
        }
    }
}
