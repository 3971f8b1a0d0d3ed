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
/// customers, terminals) share, drawn as the Taxes and Label Groups pages draw theirs: title and
/// crumbs, New, a search, the column picker, the spinner, error, sign-in and no-right states, and
/// one page of rows in an <see cref="EntityGrid{T}"/> between two pagers. A page names its table,
/// columns and rights, loads one page of rows and says what New, a row click and a row's buttons
/// open. Inactive rows are listed too, so one switched off can be opened and switched on again.
/// </summary>
public abstract class EntityListPage<T> : ComponentBase
{
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] protected WaiterSession Session { get; set; } = default!;
    [Inject] protected ISnackbar Snackbar { get; set; } = default!;
    [Inject] protected IDialogService Dialog { get; set; } = default!;
    [Inject] protected AppCrumbs Crumbs { get; set; } = default!;
    [Inject] protected JalsaLixApi Api { get; set; } = default!;

    private int _pageSize = 20;
    private bool _needsLogin;
    private string? _error;
    private PagedResult_Api<T>? _result;
    private ColumnLayout _layout = new();
    private List<EntityColumn<T>> _allColumns = [];
    private List<EntityColumn<T>> _visibleColumns = [];
    private GridSort? _sort;

    /// <summary>The search box's text, sent as the list request's Search.</summary>
    protected string? Search { get; private set; }
    /// <summary>True while a page of rows is loading; the buttons are disabled meanwhile.</summary>
    protected bool Loading { get; private set; }
    /// <summary>The rows of the page on screen; none before the first load.</summary>
    protected IReadOnlyList<T> Rows => _result?.Items ?? [];

    protected abstract string Title { get; }
    protected abstract List<BreadcrumbItem> Trail { get; }
    /// <summary>One row in words, e.g. "label": the count line and the messages use it.</summary>
    protected abstract string Noun { get; }
    protected virtual string Nouns => Noun + "s";
    /// <summary>What a failed load says when the service gives no reason.</summary>
    protected virtual string LoadError => $"Couldn't load {Nouns}.";
    /// <summary>The key the column layout is saved under.</summary>
    protected abstract string GridId { get; }
    protected abstract GridSort DefaultSort { get; }
    /// <summary>The right that shows the page (the route table's capability).</summary>
    protected abstract bool CanView { get; }
    /// <summary>The right that shows New, opens rows and shows the row buttons.</summary>
    protected virtual bool CanEdit => Session.CanWrite;
    /// <summary>False for a table without an edit dialog: no New, and rows do not open.</summary>
    protected virtual bool HasEditor => true;

    protected abstract List<EntityColumn<T>> AllColumns();
    protected abstract Task<ApiResult<PagedResult_Api<T>>> FetchAsync(EntityListRequest_Api request);
    protected virtual Task OpenCreate() => Task.CompletedTask;
    protected virtual Task OpenEdit(T row) => Task.CompletedTask;
    /// <summary>The buttons of one row, drawn with <see cref="RowButton"/>.</summary>
    protected abstract void RenderRowActions(RenderTreeBuilder builder, T row);
    /// <summary>More header buttons beside New (customers: adjust the listed balances).</summary>
    protected virtual void RenderHeaderButtons(RenderTreeBuilder builder) { }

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
        if (!_needsLogin && CanView && CanEdit)
        {
            builder.OpenRegion(17);
            RenderHeaderButtons(builder);
            builder.CloseRegion();
            if (HasEditor)
            {
                builder.OpenComponent<MudButton>(18);
                builder.AddComponentParameter(19, "Variant", Variant.Filled);
                builder.AddComponentParameter(20, "Color", Color.Primary);
                builder.AddComponentParameter(21, "Size", Size.Small);
                builder.AddComponentParameter(22, "StartIcon", Icons.Material.Filled.Add);
                builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
                builder.AddComponentParameter(24, "Disabled", Loading);
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(b => b.AddContent(26, "New")));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        if (!_needsLogin && CanView) RenderFilters(builder);
        RenderBody(builder);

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
            b.AddComponentParameter(38, "Label", "Search");
            b.AddComponentParameter(39, "Margin", Margin.Dense);
            b.AddComponentParameter(40, "Class", "flex-grow-1");
            b.AddComponentParameter(41, "Style", "min-width:160px;");
            b.AddComponentParameter(42, "Value", Search);
            b.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Search = value));
            b.CloseComponent();

            b.OpenComponent<MudButton>(44);
            b.AddComponentParameter(45, "Variant", Variant.Filled);
            b.AddComponentParameter(46, "Color", Color.Primary);
            b.AddComponentParameter(47, "StartIcon", Icons.Material.Filled.Search);
            // A new search starts from the first page.
            b.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
            b.AddComponentParameter(49, "Disabled", Loading);
            b.AddAttribute(50, "ChildContent", (RenderFragment)(c => c.AddContent(51, "Search")));
            b.CloseComponent();

            b.OpenComponent<ColumnPickerButton<T>>(52);
            b.AddComponentParameter(53, "Columns", (IReadOnlyList<EntityColumn<T>>)_allColumns);
            b.AddComponentParameter(54, "Layout", _layout);
            b.AddComponentParameter(55, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
            b.CloseComponent();

            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // As on the other list pages: the spinner wins, then an error, then the sign-in prompt,
        // then the missing right, and the rows only when none of those apply.
        if (Loading)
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
            builder.AddComponentParameter(85, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(b => b.AddContent(87, "Sign in")));
            builder.CloseComponent();
        }
        else if (!CanView)
        {
            builder.OpenComponent<MudAlert>(90);
            builder.AddComponentParameter(91, "Severity", Severity.Warning);
            builder.AddComponentParameter(92, "Variant", Variant.Outlined);
            builder.AddAttribute(93, "ChildContent", (RenderFragment)(b => b.AddContent(94, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is { } result)
        {
            if (result.Items is null || result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(100);
                builder.AddComponentParameter(101, "Severity", Severity.Info);
                builder.AddComponentParameter(102, "Variant", Variant.Outlined);
                builder.AddAttribute(103, "ChildContent", (RenderFragment)(b => b.AddContent(104, $"No {Nouns} found.")));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudText>(110);
            builder.AddComponentParameter(111, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(112, "Class", "mb-2");
            builder.AddAttribute(113, "ChildContent", (RenderFragment)(b =>
                b.AddContent(114, $"{result.TotalCount} {(result.TotalCount == 1 ? Noun : Nouns)}")));
            builder.CloseComponent();

            builder.OpenComponent<EntityPager>(120);
            builder.AddComponentParameter(121, "PageIndex", result.PageIndex);
            builder.AddComponentParameter(122, "PageSize", _pageSize);
            builder.AddComponentParameter(123, "TotalCount", result.TotalCount);
            builder.AddComponentParameter(124, "Disabled", Loading);
            builder.AddComponentParameter(125, "ShowPageSize", true);
            builder.AddComponentParameter(126, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
            builder.AddComponentParameter(127, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
            builder.CloseComponent();

            builder.OpenComponent<EntityGrid<T>>(130);
            builder.AddComponentParameter(131, "Items", (IReadOnlyList<T>)result.Items);
            builder.AddComponentParameter(132, "Columns", (IReadOnlyList<EntityColumn<T>>)_visibleColumns);
            builder.AddComponentParameter(133, "Sort", _sort);
            builder.AddComponentParameter(134, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
            if (HasEditor) builder.AddComponentParameter(135, "RowClick", EventCallback.Factory.Create<T>(this, OpenEdit));
            // Without the right to edit, rows do not open and the buttons column is hidden.
            builder.AddComponentParameter(136, "RowClickEnabled", CanEdit);
            builder.AddComponentParameter(137, "RowActions", (RenderFragment<T>)(row => b => RenderRowActions(b, row)));
            builder.AddComponentParameter(138, "ShowRowActions", CanEdit);
            builder.AddComponentParameter(139, "Virtualize", true);
            builder.CloseComponent();

            builder.OpenComponent<EntityPager>(140);
            builder.AddComponentParameter(141, "PageIndex", result.PageIndex);
            builder.AddComponentParameter(142, "PageSize", _pageSize);
            builder.AddComponentParameter(143, "TotalCount", result.TotalCount);
            builder.AddComponentParameter(144, "Disabled", Loading);
            builder.AddComponentParameter(145, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
            builder.CloseComponent();
        }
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

    private async Task LoadAsync(int pageIndex)
    {
        // Without a token nothing is asked: the page shows the sign-in prompt alone.
        if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _result = null; _error = null; return; }
        _needsLogin = false;
        if (!CanView) return;
        Loading = true;
        _error = null;
        StateHasChanged();
        var r = await FetchAsync(new EntityListRequest_Api
        {
            Search = Search,
            SortBy = _sort?.Field,
            SortDesc = _sort?.Desc ?? false,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = true,
        });
        // A failed load keeps the last rows, hidden behind the error until a load succeeds.
        if (r.Success && r.Value is not null) _result = r.Value;
        else _error = r.Error ?? LoadError;
        Loading = false;
        StateHasChanged();
    }

    /// <summary>Loads the page of rows the user is on again.</summary>
    protected Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }
}
