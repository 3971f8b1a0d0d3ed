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
/// What the back-office lists of one table (labels, security profiles, departments, groups,
/// customers, terminals) add to the <see cref="ListPageFrame{T}"/>, drawn as the Taxes and Label
/// Groups pages draw theirs: New, a search, the column picker, and one page of rows in an
/// <see cref="EntityGrid{T}"/> between two pagers. A page names its table,
/// columns and rights, loads one page of rows and says what New, a row click and a row's buttons
/// open. Inactive rows are listed too, so one switched off can be opened and switched on again.
/// </summary>
public abstract class EntityListPage<T> : ListPageFrame<T>
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;

    private ColumnLayout _layout = new();
    private List<EntityColumn<T>> _allColumns = [];
    private List<EntityColumn<T>> _visibleColumns = [];
    private GridSort? _sort;

    /// <summary>The search box's text, sent as the list request's Search.</summary>
    protected string? Search { get; private set; }
    /// <summary>The rows of the page on screen; none before the first load.</summary>
    protected IReadOnlyList<T> Rows => Result?.Items ?? [];

    /// <summary>One row in words, e.g. "label": the count line and the messages use it.</summary>
    protected abstract string Noun { get; }
    protected virtual string Nouns => Noun + "s";
    protected override string LoadError => $"Couldn't load {Nouns}.";
    protected override int FirstPageSize => 20;
    /// <summary>The key the column layout is saved under.</summary>
    protected abstract string GridId { get; }
    protected abstract GridSort DefaultSort { get; }
    /// <summary>The right that shows New, opens rows and shows the row buttons.</summary>
    protected virtual bool CanEdit => Session.CanWrite;
    /// <summary>False for a table without an edit dialog: no New, and rows do not open.</summary>
    protected virtual bool HasEditor => true;
    /// <summary>Without the right to view, the venue is not asked.</summary>
    protected override bool CanLoad => CanView;

    protected abstract List<EntityColumn<T>> AllColumns();
    protected abstract Task<ApiResult<PagedResult_Api<T>>> FetchAsync(EntityListRequest_Api request);
    protected virtual Task OpenCreate() => Task.CompletedTask;
    protected virtual Task OpenEdit(T row) => Task.CompletedTask;
    /// <summary>The buttons of one row, drawn with <see cref="RowButton"/>.</summary>
    protected abstract void RenderRowActions(RenderTreeBuilder builder, T row);
    /// <summary>More header buttons beside New (customers: adjust the listed balances).</summary>
    protected virtual void RenderMoreButtons(RenderTreeBuilder builder) { }

    protected sealed override Task<ApiResult<PagedResult_Api<T>>> FetchAsync(int pageIndex, int pageSize)
        => FetchAsync(new EntityListRequest_Api
        {
            Search = Search,
            SortBy = _sort?.Field,
            SortDesc = _sort?.Desc ?? false,
            PageIndex = pageIndex,
            PageSize = pageSize,
            IncludeInactive = true,
        });

    protected sealed override void RenderHeaderButtons(RenderTreeBuilder builder)
    {
        if (!CanView || !CanEdit) return;
        builder.OpenRegion(0);
        RenderMoreButtons(builder);
        builder.CloseRegion();
        if (!HasEditor) return;
        builder.OpenComponent<MudButton>(1);
        builder.AddComponentParameter(2, "Variant", Variant.Filled);
        builder.AddComponentParameter(3, "Color", Color.Primary);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
        builder.AddComponentParameter(7, "Disabled", Loading);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(9, "New")));
        builder.CloseComponent();
    }

    protected sealed override void RenderSearchBar(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(2, "style", "gap:12px;");

        b.OpenComponent<MudTextField<string>>(37);
        b.AddComponentParameter(3, "Label", "Search");
        b.AddComponentParameter(4, "Margin", Margin.Dense);
        b.AddComponentParameter(5, "Class", "flex-grow-1");
        b.AddComponentParameter(6, "Style", "min-width:160px;");
        b.AddComponentParameter(7, "Value", Search);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Search = value));
        b.CloseComponent();

        b.OpenComponent<MudButton>(9);
        b.AddComponentParameter(10, "Variant", Variant.Filled);
        b.AddComponentParameter(11, "Color", Color.Primary);
        b.AddComponentParameter(12, "StartIcon", Icons.Material.Filled.Search);
        // A new search starts from the first page.
        b.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(14, "Disabled", Loading);
        b.AddAttribute(15, "ChildContent", (RenderFragment)(c => c.AddContent(16, "Search")));
        b.CloseComponent();

        b.OpenComponent<ColumnPickerButton<T>>(52);
        b.AddComponentParameter(17, "Columns", (IReadOnlyList<EntityColumn<T>>)_allColumns);
        b.AddComponentParameter(18, "Layout", _layout);
        b.AddComponentParameter(19, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        b.CloseComponent();

        b.CloseElement();
    }

    protected sealed override void RenderResults(RenderTreeBuilder builder, PagedResult_Api<T> result)
    {
        if (result.Items is null || result.Items.Count == 0)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, $"No {Nouns} found.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(7, "Class", "mb-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b =>
            b.AddContent(9, $"{result.TotalCount} {(result.TotalCount == 1 ? Noun : Nouns)}")));
        builder.CloseComponent();

        RenderPager(builder, 19, result, top: true);

        builder.OpenComponent<EntityGrid<T>>(130);
        builder.AddComponentParameter(10, "Items", (IReadOnlyList<T>)result.Items);
        builder.AddComponentParameter(11, "Columns", (IReadOnlyList<EntityColumn<T>>)_visibleColumns);
        builder.AddComponentParameter(12, "Sort", _sort);
        builder.AddComponentParameter(13, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        if (HasEditor) builder.AddComponentParameter(14, "RowClick", EventCallback.Factory.Create<T>(this, OpenEdit));
        // Without the right to edit, rows do not open and the buttons column is hidden.
        builder.AddComponentParameter(15, "RowClickEnabled", CanEdit);
        builder.AddComponentParameter(16, "RowActions", (RenderFragment<T>)(row => b => RenderRowActions(b, row)));
        builder.AddComponentParameter(17, "ShowRowActions", CanEdit);
        builder.AddComponentParameter(18, "Virtualize", true);
        builder.CloseComponent();

        RenderPager(builder, 20, result, top: false);
    }

    /// <summary>One small icon button of a row, off while a load runs; a <paramref name="title"/> shows on hover.</summary>
    protected void RowButton(RenderTreeBuilder builder, int sequence, string icon, Color color, string label, Func<Task> onClick,
        string? title = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Color", color);
        builder.AddComponentParameter(4, "aria-label", label);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(6, "Disabled", Loading);
        if (title is not null) builder.AddComponentParameter(7, "title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens a dialog of this page; when it closes with a result, says <paramref name="done"/>
    /// (or the text the dialog closed with) and reloads the page of rows.
    /// </summary>
    protected async Task ShowAsync<TDialog>(string title, DialogParameters<TDialog> parameters, string done,
        MaxWidth width = MaxWidth.Small) where TDialog : IComponent
    {
        var dialog = await Dialog.ShowAsync<TDialog>(title, parameters, new DialogOptions { CloseButton = true, MaxWidth = width, FullWidth = true });
        await AfterAsync(dialog, done);
    }

    /// <summary>
    /// Asks <paramref name="question"/> first; on <paramref name="yes"/> makes the call, and when the
    /// service takes it says <paramref name="done"/> and reloads, else says why not.
    /// </summary>
    protected async Task ConfirmAsync<TResponse>(string title, string question, string yes,
        Func<Task<ApiResult<TResponse>>> call, Func<TResponse, string> done, string failed) where TResponse : BaseApiResponse
    {
        var confirm = await Dialog.ShowMessageBoxAsync(title, question, yesText: yes, cancelText: "Cancel");
        if (confirm != true) return;
        var r = await call();
        if (r.Success && r.Value is { IsError: false } taken)
        {
            Snackbar.Add(done(taken), Severity.Success);
            await ReloadAsync();
        }
        else Snackbar.Add(r.Value?.Message ?? r.Error ?? failed, Severity.Error);
    }

    /// <summary>The end of a dialog this page opened: a cancel changes nothing.</summary>
    protected async Task AfterAsync(IDialogReference dialog, string done)
    {
        var result = await dialog.Result;
        if (result is null || result.Canceled) return;
        Snackbar.Add(result.Data as string ?? done, Severity.Success);
        await ReloadAsync();
    }

    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page goes to pick one before it loads anything.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _sort = DefaultSort;
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }
}
