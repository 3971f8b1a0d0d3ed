/*
 * Shows a back-office list of shifts (EODs) that the API returns one page at a time, with a search
 * bar, a column picker, pagers and a grid. Each grid row has a menu that opens the sales reports,
 * the order history or the clock-ins for that shift. On start it sends the user to site selection
 * if no site is chosen, then loads the saved column layout and the first page. Every search, sort,
 * page and page-size change goes through LoadAsync, which stores the result in shared fields.
 * BuildRenderTree reads those fields to choose between a spinner, an error, a sign-in prompt, a
 * permission warning or the results.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>EOD history (`/backoffice/eod-history`): the list of shifts, with
/// per-row links into the Sales Summary / Sales Detail reports, the orders
/// rung during that shift and its clock-ins, all in the venue's configured time zone.
/// Server-side paging, search and sort matching the Products / Users grids.</summary>
/// LoginLayout: reachable when signed out (it just gets "sign in" prompts until the user signs in).
[Layout(typeof(LoginLayout))]
[Route("/backoffice/eod-history")]
public class EodHistory : ComponentBase
{
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    /// <summary>
    /// Sent as the request's PageSize. OnPageSizeChanged replaces it and reloads from the first
    /// page.
    /// </summary>
    private int _pageSize = 50;
    /// <summary>
    /// Its Field and Desc become SortBy and SortDesc in every request. OnSortChanged replaces it
    /// whole with whatever the grid reports.
    /// </summary>
    private GridSort _sort = new("eod_nr", Desc: true);                 // newest shifts first
    /// __BEGIN_GRID_COLUMNS__
    private ColumnLayout _layout = new();
    /// <summary>
    /// Every defined column, passed to the column picker so hidden columns can be switched back on.
    /// </summary>
    private List<EntityColumn<Eod_Api>> _allColumns = new();
    /// <summary>
    /// The subset the grid actually renders. It is stale until RebuildColumns runs after any change
    /// to the layout.
    /// </summary>
    private List<EntityColumn<Eod_Api>> _visibleColumns = new();
    /// <summary>
    /// Keeps column definition order and filters it by the layout. Columns declared with
    /// defaultVisible false (duration, started by, closed by) stay hidden unless the layout says
    /// otherwise.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// The grid's layout key, passed to <c>GridColumnLayoutService</c>.
    private const string GridId = "eod-history";
    /// <summary>
    /// The keys ("nr", "started", …) are what the layout stores visibility under. Renaming one
    /// loses users' saved choices for it. The date columns pass their server sort field as the last
    /// argument. The "nr" column is marked not hideable, so the grid always identifies each shift.
    /// </summary>
    private static List<EntityColumn<Eod_Api>> AllColumns() => new()
    {
        EntityColumn<Eod_Api>.Custom("nr", "EOD #", x =>
            (RenderFragment)(b => { b.AddContent(0, x.eod_nr); }),
            sortField: "eod_nr", hideable: false),
        EntityColumn<Eod_Api>.Date("started", "Started",  x => Dt(x.eod_started), "eod_started"),
        EntityColumn<Eod_Api>.Date("ended",   "Ended",    x => Dt(x.eod_ended), "eod_ended"),
        EntityColumn<Eod_Api>.Text("duration", "Duration", x => Duration(x.eod_started, x.eod_ended), defaultVisible: false),
        EntityColumn<Eod_Api>.Text("createdby", "Started By", x => x.eod_created_by, defaultVisible: false),
        EntityColumn<Eod_Api>.Text("closedby",  "Closed By",  x => x.eod_closed_by,  defaultVisible: false),
        // How many orders this EOD has — shows at a glance which ones to open.
        EntityColumn<Eod_Api>.Int("ordercount", "Order Count", x => x.eod_finalized_nr),
    };
    /// __END_GRID_COLUMNS__

    static DateTime? Dt(ulong u) => VenueTime.FromUnix(u);
    /// <summary>
    /// A shift with no end time yet gives a null end, so the Ended cell shows no date.
    /// </summary>
    static DateTime? Dt(ulong? u) => u.HasValue ? Dt(u.Value) : null;

    // Row menu: the sales reports, orders and clock-ins of this EOD,
    // pre-set to the EOD so nothing else has to be picked.
    private RenderFragment<Eod_Api> _rowActions => e =>
        builder =>
        {
            // The row menu. Its items close over this row's Eod_Api, so every action is pre-set to
            // that shift.
            builder.OpenComponent<MudMenu>(0);
            builder.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>");
            builder.AddComponentParameter(2, "Size", MudBlazor.Size.Small);
            builder.AddComponentParameter(3, "Dense", true);
            builder.AddComponentParameter(4, "AnchorOrigin", (Origin?)Origin.BottomRight);
            builder.AddComponentParameter(5, "TransformOrigin", Origin.TopRight);
            // Puts the EOD number in the label so each row's menu button can be told apart by
            // assistive technology.
            builder.AddAttribute(6, "aria-label", $"EOD #{e.eod_nr} actions");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudMenuItem>(8);
                items.AddComponentParameter(9, "Icon", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M15,3H5C3.9,3,3.01,3.9,3.01,5L3,19c0,1.1,0.89,2,1.99,2H19c1.1,0,2-0.9,2-2V9L15,3z M8,17c-0.55,0-1-0.45-1-1s0.45-1,1-1 s1,0.45,1,1S8.55,17,8,17z M8,13c-0.55,0-1-0.45-1-1s0.45-1,1-1s1,0.45,1,1S8.55,13,8,13z M8,9C7.45,9,7,8.55,7,8s0.45-1,1-1 s1,0.45,1,1S8.55,9,8,9z M14,10V4.5l5.5,5.5H14z\"/></g></g>");
                // Passes both the id and the display number so the summary report opens already
                // filtered to this shift. The detail item below does the same with "detail".
                items.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Nav.NavigateTo(HistoryReport.Href("summary", eodId: e.eod_id, eodNr: e.eod_nr))));
                items.AddAttribute(11, "ChildContent", (RenderFragment)(t => { t.AddContent(12, "Sales summary"); }));
                items.CloseComponent();

                items.OpenComponent<MudMenuItem>(13);
                items.AddComponentParameter(14, "Icon", "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>");
                items.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Nav.NavigateTo(HistoryReport.Href("detail", eodId: e.eod_id, eodNr: e.eod_nr))));
                items.AddAttribute(16, "ChildContent", (RenderFragment)(t => { t.AddContent(17, "Sales detail"); }));
                items.CloseComponent();

                items.OpenComponent<MudMenuItem>(18);
                items.AddComponentParameter(19, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>");
                // Opens a dialog instead of navigating, so the list and its paging stay in place.
                // The subtitle shows the EOD number and its start time formatted by VenueTime.
                items.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HistoryOrdersDialog.Show(Dialog, "Order history", $"EOD #{e.eod_nr} · {VenueTime.Fmt(e.eod_started)}", eodId: e.eod_id, emptyText: "No orders on this End Of Day.")));
                items.AddAttribute(21, "ChildContent", (RenderFragment)(t => { t.AddContent(22, "Order history"); }));
                items.CloseComponent();

                items.OpenComponent<MudMenuItem>(23);
                items.AddComponentParameter(24, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/><path d=\"M12.5 7H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>");
                // A base-relative path with the shift id in the query string. NavigationManager
                // resolves it against the app's base URI.
                items.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo($"backoffice/clockins?eod={e.eod_id}")));
                items.AddAttribute(26, "ChildContent", (RenderFragment)(t => { t.AddContent(27, "Clock in / out history"); }));
                items.CloseComponent();
            }));
            builder.CloseComponent();
        };

    /// <summary>
    /// Returns an empty string when the start is 0 and "in progress" when the end is null or 0.
    /// Otherwise it shows whole hours, not capped at 24, and zero-padded minutes. For example,
    /// start 1000 and end 98500 differ by 97500 s, which gives "27h 05m"; seconds are dropped.
    /// </summary>
    static string Duration(ulong startU, ulong? endU)
    {
        if (startU == 0) return "";
        if (endU is null or 0) return "in progress";
        var ts = DateTimeOffset.FromUnixTimeSeconds((long)endU.Value)
               - DateTimeOffset.FromUnixTimeSeconds((long)startU);
        // If the end is earlier than the start, this shows "0h 00m" rather than a negative
        // duration.
        if (ts < TimeSpan.Zero) ts = TimeSpan.Zero;
        return $"{(int)ts.TotalHours}h {ts.Minutes:00}m";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => { t.AddContent(2, "EOD History"); }));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.EodHistory());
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
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(t => { t.AddContent(16, "EOD History"); }));
        builder.CloseComponent();
        builder.CloseElement();

        // The search bar only appears for a signed-in user with audit-trail access. It stays
        // visible during loading so the page does not jump.
        if (!_needsLogin && Session.CanAccessAuditTrail)
        {
            builder.OpenComponent<MudPaper>(17);
            builder.AddComponentParameter(18, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(19, "Elevation", 1);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)RenderSearchBar);
            builder.CloseComponent();
        }

        // The order of the branches matters. Loading beats error, error beats the sign-in prompt,
        // and so on. A failed load therefore hides any earlier results even though _result is
        // kept.
        if (_loading)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(23);
            builder.AddComponentParameter(24, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(25);
            builder.AddComponentParameter(26, "Class", "mt-2");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(t => { t.AddContent(28, "Loading…"); }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(29);
            builder.AddComponentParameter(30, "Error", _error);
            // Retry always reloads page 0, not the page that failed.
            builder.AddComponentParameter(31, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(32);
            builder.AddComponentParameter(33, "Severity", Severity.Info);
            builder.AddComponentParameter(34, "Variant", Variant.Outlined);
            builder.AddComponentParameter(35, "Class", "mb-3");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(t => { t.AddContent(37, "Sign in to load this page."); }));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(38);
            builder.AddComponentParameter(39, "Variant", Variant.Filled);
            builder.AddComponentParameter(40, "Color", Color.Primary);
            builder.AddComponentParameter(41, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
            // Sends the current base-relative path (query included), escaped, as returnUrl so
            // sign-in can come back here.
            builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(t => { t.AddContent(44, "Sign in"); }));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessAuditTrail)
        {
            // Reached when a token exists but the session lacks audit-trail access.
            builder.OpenComponent<MudAlert>(45);
            builder.AddComponentParameter(46, "Severity", Severity.Warning);
            builder.AddComponentParameter(47, "Variant", Variant.Outlined);
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(t => { t.AddContent(49, "You do not have permission to view this."); }));
            builder.CloseComponent();
        }
        else if (_result != null)
        {
            // _result stays null before the first successful load, so nothing is drawn beneath the
            // header then.
            RenderResults(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the search field, the Search button and the column picker in one wrapping row.
    /// </summary>
    private void RenderSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        builder.AddAttribute(2, "style", "gap:12px;");

        builder.OpenComponent<MudTextField<string>>(3);
        builder.AddComponentParameter(4, "Label", "Search EOD #");
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.AddComponentParameter(6, "Class", "flex-grow-1");
        builder.AddComponentParameter(7, "Style", "min-width:140px;");
        builder.AddComponentParameter(8, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyUp));
        // Immediate makes ValueChanged fire on each keystroke. Because of that, _search already
        // holds the typed text when the Enter key-up triggers a search.
        builder.AddComponentParameter(9, "Immediate", true);
        builder.AddComponentParameter(10, "Clearable", true);
        builder.AddComponentParameter(11, "Value", _search);
        // Only stores the text. A search runs on Enter or the Search button, not while typing.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(13);
        builder.AddComponentParameter(14, "Variant", Variant.Filled);
        builder.AddComponentParameter(15, "Color", Color.Primary);
        builder.AddComponentParameter(16, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        // Blocks a second click while a request is in flight. LoadAsync's sequence check covers
        // other overlaps.
        builder.AddComponentParameter(18, "Disabled", _loading);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(t => { t.AddContent(20, "Search"); }));
        builder.CloseComponent();

        builder.OpenComponent<ColumnPickerButton<Eod_Api>>(21);
        builder.AddComponentParameter(22, "Columns", _allColumns);
        builder.AddComponentParameter(23, "Layout", _layout);
        // Called after the picker changes visibility. The grid updates only through
        // OnColumnsChanged's RebuildColumns.
        builder.AddComponentParameter(24, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Only called when _result is non-null, hence the null-forgiving read.
    /// </summary>
    private void RenderResults(RenderTreeBuilder builder)
    {
        var result = _result!;
        // A null or empty page shows an info alert and returns early. No pagers are drawn, so page
        // size cannot be changed from this state.
        if (result.Items == null || result.Items.Count == 0)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(t => { t.AddContent(4, "No EODs found."); }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(7, "Class", "mb-2");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(t =>
        {
            // Pluralizes by the total across all pages: 1 gives "1 EOD", 3 gives "3 EODs".
            t.AddContent(9, result.TotalCount);
            t.AddContent(10, " EOD");
            t.AddContent(11, result.TotalCount == 1 ? "" : "s");
        }));
        builder.CloseComponent();

        // The top pager also offers a page-size choice. The bottom one below only moves between
        // pages.
        builder.OpenComponent<EntityPager>(12);
        builder.AddComponentParameter(13, "PageIndex", result.PageIndex);
        builder.AddComponentParameter(14, "PageSize", _pageSize);
        builder.AddComponentParameter(15, "TotalCount", result.TotalCount);
        builder.AddComponentParameter(16, "Disabled", _loading);
        builder.AddComponentParameter(17, "ShowPageSize", true);
        // The pager's new page index goes straight to LoadAsync as its pageIndex.
        builder.AddComponentParameter(18, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.AddComponentParameter(19, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
        builder.CloseComponent();

        builder.OpenComponent<EntityGrid<Eod_Api>>(20);
        builder.AddComponentParameter(21, "Items", result.Items);
        builder.AddComponentParameter(22, "Columns", _visibleColumns);
        builder.AddComponentParameter(23, "Sort", _sort);
        builder.AddComponentParameter(24, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        // Virtualization keeps rendering cheap when a large page size is chosen.
        builder.AddComponentParameter(25, "Virtualize", true);
        builder.AddComponentParameter(26, "RowActions", _rowActions);
        builder.AddComponentParameter(27, "ShowRowActions", true);
        // Clicking a row does nothing. All navigation goes through the row menu.
        builder.AddComponentParameter(28, "RowClickEnabled", false);
        builder.CloseComponent();

        builder.OpenComponent<EntityPager>(29);
        builder.AddComponentParameter(30, "PageIndex", result.PageIndex);
        builder.AddComponentParameter(31, "PageSize", _pageSize);
        builder.AddComponentParameter(32, "TotalCount", result.TotalCount);
        builder.AddComponentParameter(33, "Disabled", _loading);
        builder.AddComponentParameter(34, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once on creation. If no site is selected, it redirects before touching the layout or
    /// the API.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A site must be selected before we hit the API.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // The layout must be loaded before RebuildColumns, or every column would fall back to its
        // default visibility.
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // With no bearer token it makes no request. Clearing result and error leaves the sign-in
        // prompt as the branch BuildRenderTree shows.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            // Nothing to load usefully without a bearer: the gated endpoints would 401.
            _needsLogin = true; _result = null; _error = null;
            return;
        }
        _needsLogin = false;

        // Each call takes a new number. After the await, a response whose number is no longer the
        // latest is dropped. For example, a sort click (seq 5) followed by a page click (seq 6):
        // if response 5 arrives last, it is ignored and _loading stays true until 6 lands.
        var seq = ++_loadSeq;
        // Re-renders before the await so the spinner and disabled controls show while the request
        // runs.
        _loading = true; _error = null; StateHasChanged();
        // Builds the request from the current search text, sort and page size. A negative page
        // index is sent as 0.
        var req = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field, SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize
        };
        var res = await Api.GetEodsAsync(req);
        if (seq != _loadSeq) return;
        // A success with a null value counts as a failure. When the server gives no error text, a
        // fixed message is used.
        if (res.Success && res.Value is not null) _result = res.Value;
        else _error = res.Error ?? "Couldn't load EOD history.";
        // The final re-render shows the outcome. It is skipped for superseded calls, which
        // returned earlier.
        _loading = false; StateHasChanged();
    }

    // --- state, mostly mirroring Products / Users (server-side) ---
    private string? _search;
    /// <summary>
    /// _needsLogin is set only by LoadAsync, from whether a bearer token exists.
    /// </summary>
    private bool _loading, _needsLogin;
    /// <summary>
    /// Error text for ApiErrorAlert. It is cleared at the start of every load.
    /// </summary>
    private string? _error;
    /// <summary>
    /// The last page successfully returned, including its index and total count used by the pagers.
    /// </summary>
    private PagedResult_Api<Eod_Api>? _result;
    /// <summary>
    /// Incremented once per LoadAsync call. See the check after the await there.
    /// </summary>
    private int _loadSeq;

    /// <summary>
    /// Only the Enter key starts a search, always from the first page.
    /// </summary>
    private Task OnSearchKeyUp(KeyboardEventArgs e) => e.Key == "Enter" ? LoadAsync(0) : Task.CompletedTask;
    /// <summary>
    /// A new sort restarts at page 0, since the old page would hold different rows under the new
    /// order.
    /// </summary>
    private Task OnSortChanged(GridSort sort) { _sort = sort; return LoadAsync(0); }

    // --- column picker handler ---
    private void OnColumnsChanged() { Layouts.Save(GridId, _layout); RebuildColumns(); }
    /// <summary>
    /// Resets to page 0 because the current index may be past the last page at the new size.
    /// </summary>
    private Task OnPageSizeChanged(int size) { _pageSize = size; return LoadAsync(0); }
}
