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
/// page and opens a row; the rest is here and in the <see cref="ListPageFrame{T}"/>, the way the
/// entity list pages (Taxes) do it.
/// </summary>
public abstract class HistoryListPage<T> : ListPageFrame<T>
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;

    // The last seven days, as the report pages start.
    private DateTime? _from = VenueTime.Today.AddDays(-7);
    private DateTime? _to = VenueTime.Today;
    private string? _search;
    private GridSort? _sort;
    private ColumnLayout _layout = new();
    private List<EntityColumn<T>> _allColumns = new();
    private List<EntityColumn<T>> _visibleColumns = new();

    /// <summary>The key the column choice is saved under.</summary>
    protected abstract string GridId { get; }

    /// <summary>What one row is called, once and more than once ("order", "orders").</summary>
    protected abstract (string One, string Many) Noun { get; }

    protected abstract List<EntityColumn<T>> AllColumns();

    /// <summary>The sort of the first load; null for a list the venue sends in its own order.</summary>
    protected virtual GridSort? FirstSort => null;

    /// <summary>The label of the search box; null for a list without one.</summary>
    protected virtual string? SearchLabel => null;

    protected override bool CanView => Session.CanAccessAuditTrail;
    protected override string LoadError => $"Couldn't load the {Noun.Many}.";
    protected override int FirstPageSize => 50;
    protected override bool CanLoad => RangeValid;

    /// <summary>One page of the rows from <paramref name="from"/> to <paramref name="to"/> (venue
    /// dates, the last one whole) or, with a search, the rows it finds.</summary>
    protected abstract Task<ApiResult<PagedResult_Api<T>>> FetchAsync(DateTime? from, DateTime? to, string? search,
        GridSort? sort, int pageIndex, int pageSize);

    protected sealed override Task<ApiResult<PagedResult_Api<T>>> FetchAsync(int pageIndex, int pageSize)
        => FetchAsync(_from, _to, _search, _sort, pageIndex, pageSize);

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

    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    protected sealed override void RenderResults(RenderTreeBuilder builder, PagedResult_Api<T> result)
    {
        if (result.Items is not { Count: > 0 })
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, $"No {Noun.Many} found.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(7, "Class", "mb-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b =>
            b.AddContent(9, $"{result.TotalCount} {(result.TotalCount == 1 ? Noun.One : Noun.Many)} · click one to open it")));
        builder.CloseComponent();

        RenderPager(builder, 10, result, top: true);

        builder.OpenComponent<EntityGrid<T>>(11);
        builder.AddComponentParameter(12, "Items", result.Items);
        builder.AddComponentParameter(13, "Columns", _visibleColumns);
        builder.AddComponentParameter(14, "Sort", _sort);
        builder.AddComponentParameter(15, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        builder.AddComponentParameter(16, "RowClick", EventCallback.Factory.Create<T>(this, OpenAsync));
        builder.AddComponentParameter(17, "Virtualize", true);
        builder.CloseComponent();

        RenderPager(builder, 18, result, top: false);
    }

    /// <summary>The dates, the search where the list has one, Search and the column choice.</summary>
    protected sealed override void RenderSearchBar(RenderTreeBuilder b)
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
        b.AddComponentParameter(27, "Disabled", Loading || !RangeValid);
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
