using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// What the back office's list pages (Items, Clock In/Out History, the history lists and the lists
/// of one table) share: title, crumbs and back button, the page's search bar for those with its
/// right, then one state, in this order: loading, error, sign-in, no permission, the list; and the
/// loading of one page of rows. A page names its right, asks the
/// venue for a page of rows and draws its search bar and its rows (with <see cref="RenderPager"/>).
/// </summary>
public abstract class ListPageFrame<T> : ComponentBase
{
    [Inject] protected IDialogService Dialog { get; set; } = default!;
    [Inject] protected ISnackbar Snackbar { get; set; } = default!;
    [Inject] protected WaiterSession Session { get; set; } = default!;
    [Inject] protected AppCrumbs Crumbs { get; set; } = default!;
    [Inject] protected NavigationManager Nav { get; set; } = default!;
    [Inject] protected JalsaLixApi Api { get; set; } = default!;

    private int? _pageSize;
    private bool _needsLogin;

    /// <summary>True while a page of rows loads; the buttons are off meanwhile.</summary>
    protected bool Loading { get; private set; }
    /// <summary>Shown with Retry in place of the rows.</summary>
    protected string? Error { get; set; }
    /// <summary>The page of rows on screen.</summary>
    protected PagedResult_Api<T>? Result { get; private set; }

    protected abstract string Title { get; }
    protected abstract List<BreadcrumbItem> Trail { get; }
    /// <summary>The right that shows the search bar and the rows.</summary>
    protected abstract bool CanView { get; }
    /// <summary>What a failed load says when the service gives no reason.</summary>
    protected abstract string LoadError { get; }
    /// <summary>The rows a page holds until the user picks another size.</summary>
    protected abstract int FirstPageSize { get; }
    /// <summary>Whether the venue is asked for rows now (e.g. not with a date range the wrong way round).</summary>
    protected virtual bool CanLoad => true;
    private int PageSize => _pageSize ?? FirstPageSize;

    protected abstract Task<ApiResult<PagedResult_Api<T>>> FetchAsync(int pageIndex, int pageSize);
    /// <summary>Buttons beside the title, drawn once the user is signed in.</summary>
    protected virtual void RenderHeaderButtons(RenderTreeBuilder b) { }
    protected abstract void RenderSearchBar(RenderTreeBuilder b);
    protected abstract void RenderResults(RenderTreeBuilder b, PagedResult_Api<T> result);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, Title)));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "style", "padding:16px;");
        b.OpenComponent<AppBreadcrumbs>(5);
        b.AddComponentParameter(6, "Items", Trail);
        b.CloseComponent();

        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "d-flex align-center mb-3");
        b.AddAttribute(9, "style", "gap:8px;");
        b.OpenComponent<BackButton>(10);
        b.AddComponentParameter(11, "IconOnly", true);
        b.CloseComponent();
        b.OpenComponent<MudText>(12);
        b.AddComponentParameter(13, "Typo", Typo.h6);
        b.AddComponentParameter(14, "Class", "flex-grow-1");
        b.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, Title)));
        b.CloseComponent();
        if (!_needsLogin)
        {
            b.OpenRegion(17);
            RenderHeaderButtons(b);
            b.CloseRegion();
        }
        b.CloseElement();

        if (!_needsLogin && CanView)
        {
            b.OpenComponent<MudPaper>(18);
            b.AddComponentParameter(19, "Class", "pa-4 mb-3");
            b.AddComponentParameter(20, "Elevation", 1);
            b.AddAttribute(21, "ChildContent", (RenderFragment)RenderSearchBar);
            b.CloseComponent();
        }

        if (Loading)
        {
            b.OpenElement(22, "div");
            b.AddAttribute(23, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            b.OpenComponent<MudProgressCircular>(24);
            b.AddComponentParameter(25, "Indeterminate", true);
            b.CloseComponent();
            b.OpenComponent<MudText>(26);
            b.AddComponentParameter(27, "Class", "mt-2");
            b.AddAttribute(28, "ChildContent", (RenderFragment)(t => t.AddContent(29, "Loading…")));
            b.CloseComponent();
            b.CloseElement();
        }
        else if (Error is not null)
        {
            b.OpenComponent<ApiErrorAlert>(30);
            b.AddComponentParameter(31, "Error", Error);
            b.AddComponentParameter(32, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            b.CloseComponent();
        }
        else if (_needsLogin)
        {
            b.OpenComponent<MudAlert>(33);
            b.AddComponentParameter(34, "Severity", Severity.Info);
            b.AddComponentParameter(35, "Variant", Variant.Outlined);
            b.AddComponentParameter(36, "Class", "mb-3");
            b.AddAttribute(37, "ChildContent", (RenderFragment)(t => t.AddContent(38, "Sign in to load this page.")));
            b.CloseComponent();
            b.OpenComponent<MudButton>(39);
            b.AddComponentParameter(40, "Variant", Variant.Filled);
            b.AddComponentParameter(41, "Color", Color.Primary);
            b.AddComponentParameter(42, "StartIcon", Icons.Material.Filled.Login);
            b.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            b.AddAttribute(44, "ChildContent", (RenderFragment)(t => t.AddContent(45, "Sign in")));
            b.CloseComponent();
        }
        else if (!CanView)
        {
            b.OpenComponent<MudAlert>(46);
            b.AddComponentParameter(47, "Severity", Severity.Warning);
            b.AddComponentParameter(48, "Variant", Variant.Outlined);
            b.AddAttribute(49, "ChildContent", (RenderFragment)(t => t.AddContent(50, "You do not have permission to view this.")));
            b.CloseComponent();
        }
        else if (Result is { } result)
        {
            b.OpenRegion(51);
            RenderResults(b, result);
            b.CloseRegion();
        }
        b.CloseElement();
    }

    /// <summary>The pager above the rows, with the page size, or the one below them.</summary>
    protected void RenderPager(RenderTreeBuilder b, int sequence, PagedResult_Api<T> result, bool top)
    {
        b.OpenRegion(sequence);
        b.OpenComponent<EntityPager>(0);
        b.AddComponentParameter(1, "PageIndex", result.PageIndex);
        b.AddComponentParameter(2, "PageSize", PageSize);
        b.AddComponentParameter(3, "TotalCount", result.TotalCount);
        b.AddComponentParameter(4, "Disabled", Loading);
        if (top) b.AddComponentParameter(5, "ShowPageSize", true);
        b.AddComponentParameter(6, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        if (top) b.AddComponentParameter(7, "PageSizeChanged", EventCallback.Factory.Create<int>(this, size => { _pageSize = size; return LoadAsync(0); }));
        b.CloseComponent();
        b.CloseRegion();
    }

    protected async Task LoadAsync(int pageIndex)
    {
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true; Result = null; Error = null;
            return;
        }
        _needsLogin = false;
        if (!CanLoad) return;
        Loading = true; Error = null; StateHasChanged();
        var res = await FetchAsync(pageIndex < 0 ? 0 : pageIndex, PageSize);
        if (res.Success && res.Value is not null) Result = res.Value;
        else Error = res.Error ?? LoadError;
        Loading = false; StateHasChanged();
    }

    /// <summary>Loads the page of rows the user is on again, or the one before it when a delete
    /// left that page empty.</summary>
    protected async Task ReloadAsync()
    {
        await LoadAsync(Result?.PageIndex ?? 0);
        if (Result is { PageIndex: > 0, Items: { Count: 0 } }) await LoadAsync(Result.PageIndex - 1);
    }
}
