/*
 * Renders a back-office report page that lists outbound payment messages, fetched one page at a
 * time from the API using the filters in the page's fields. OnInitializedAsync checks the site and
 * sign-in, loads the saved column layout and an EOD-based start window, then calls LoadAsync.
 * Every later filter, sort, page or page-size change also goes through LoadAsync, which builds one
 * request, awaits the API and stores either the result or the error. BuildRenderTree draws the
 * page by hand from these shared fields: a filter panel, then one of loading, error, sign-in or
 * results, in that order of priority. A sequence counter ensures only the latest load writes
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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

/// <summary>
/// OutPayments — outbound payment / loyalty messages,
/// filtered by payment type, msgtype, date/time window and EOD range.
/// </summary>
[Route("/backoffice/outpayments")]
[Layout(typeof(LoginLayout))]
public class OutPayments : ComponentBase
{
    /// <summary>
    /// Key under which the column layout is loaded and saved through GridColumnLayoutService;
    /// changing it points the page at a different saved layout.
    /// </summary>
    private const string GridId = "outpayments";

    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    // Filters
    private DateTime? _from = VenueTime.Today.AddDays(-2);
    /// <summary>
    /// The date window defaults to two days back through today in venue time. OnInitializedAsync
    /// may replace _from with the current EOD opening date.
    /// </summary>
    private DateTime? _to = VenueTime.Today;
    private TimeSpan? _fromTime;     // time-of-day window within the date range (venue tz)
    private TimeSpan? _toTime;
    private int? _paymentType;       // &OutPayment.Type — Zapper=11, SnapScan=12, Como=15, …
    private int? _msgType;           // &OutPayment.Msgtype — 1=Request / 0=Response
    /// <summary>
    /// Optional EOD number bounds. They are sent only when search is empty, and AddEodField sets
    /// Min 0 on the inputs.
    /// </summary>
    private int? _fromEod;
    private int? _toEod;
    /// <summary>
    /// Status and Result selections from the advanced panel. A Result of 255 also sets ErrorsOnly
    /// in the request, and only a Result of exactly 0 counts in HasAdvancedFilter.
    /// </summary>
    private int? _fStatus;
    private int? _fExStatus;
    /// <summary>
    /// Expands or collapses the advanced panel. The Advanced button toggles it, and ResetFilters
    /// leaves it unchanged.
    /// </summary>
    private bool _advanced;
    /// <summary>
    /// Set after a successful load when the response reports that some requested filters were not
    /// applied; it drives the warning above the grid.
    /// </summary>
    private bool _filtersIgnored;

    /// <summary>
    /// While a request is in flight, _loading disables Search, Reset and the pagers, and it takes
    /// render priority over the error and results.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set whenever there is no bearer token; it hides the filter panel and shows the sign-in
    /// prompt instead.
    /// </summary>
    private bool _needsLogin;
    private string? _error;
    /// <summary>
    /// Holds the last successful page. A later failed load does not clear it, but the error branch
    /// renders instead while _error is set.
    /// </summary>
    private PagedResult_Api<OutPayment_Api>? _result;
    /// <summary>
    /// Incremented at the start of each load that has a token. A response is applied only if no
    /// later load has started since. For example, if loads 3 and 4 overlap, load 3's reply is
    /// dropped even if it arrives last.
    /// </summary>
    private int _loadSeq;

    // ---- grid state ----
    private GridSort _sort = new("out_created", true);
    /// <summary>
    /// Page size sent with each request. Changing it reloads from page 0.
    /// </summary>
    private int _pageSize = 20;

    // Search: raw id, receipt # (eod:cr:nr), nr or guid.
    private string? _search;
    /// <summary>
    /// Re-parses _search on every read, so it follows the text box as typed rather than the last
    /// request sent.
    /// </summary>
    private bool SearchActive => !SmartSearch.Parse(_search).IsEmpty;

    /// <summary>
    /// The badge count covers only the six advanced filters; search text, dates and times are not
    /// counted. For example, setting Type and Status gives 2.
    /// </summary>
    private int _activeFilterCount =>
        (_paymentType.HasValue ? 1 : 0) + (_msgType.HasValue ? 1 : 0) + (_fStatus.HasValue ? 1 : 0)
        + (_fExStatus.HasValue ? 1 : 0) + (_fromEod.HasValue ? 1 : 0) + (_toEod.HasValue ? 1 : 0);

    /// <summary>
    /// Stays empty until OnInitializedAsync loads the saved layout for GridId.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// _allColumns feeds the column picker; _visibleColumns is the subset the grid shows.
    /// </summary>
    private List<EntityColumn<OutPayment_Api>> _allColumns = new();
    private List<EntityColumn<OutPayment_Api>> _visibleColumns = new();

    /// <summary>
    /// Options for the Type select; the number in each pair is what goes into PaymentType.
    /// </summary>
    private static readonly (string Name, int Value)[] _types = new[]
    {
        ("Zapper", 11), ("SnapScan", 12), ("Como", 15), ("LoyaltyBox", 16),
        ("HMS Micros", 80), ("HMS Q2B", 81), ("HMS Hotelier", 82), ("PayFast", 500),
    };

    /// <summary>
    /// Options for the Message select; the number in each pair is what goes into MsgType.
    /// </summary>
    private static readonly (string Name, int Value)[] _msgTypes = new[]
    {
        ("Request", 1), ("Response", 0),
    };

    /// <summary>
    /// Rebuilds the full column list, then keeps the columns the layout marks visible, passing each
    /// column's DefaultVisible to the check. It must run after _layout is loaded or changed.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// The order matters here. Without a selected site the page navigates to sites and stops, and
    /// without a token it only flags the sign-in prompt. The layout must load before
    /// RebuildColumns, and the EOD start must be applied before the first LoadAsync so that request
    /// uses it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }

        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            return;
        }
        _layout = Layouts.Load(GridId);
        RebuildColumns();

        // When the helper yields an EOD opening date and time of day, they replace the
        // two-days-back default start; _to stays today.
        if (await EodWindowDefaults.CurrentEodStartAsync(Api) is (var open, var openTod))
        {
            _from = open;
            _fromTime = openTod;
        }

        await LoadAsync();
    }

    /// <summary>
    /// Builds one request from the current fields, calls the API, and writes either _result or
    /// _error. pageIndex defaults to 0, so every caller except the pagers restarts at the first
    /// page.
    /// </summary>
    private async Task LoadAsync(int pageIndex = 0)
    {
        // A missing token clears the previous result and error so that only the sign-in prompt
        // renders.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            _result = null;
            _error = null;
            return;
        }
        _needsLogin = false;
        int seq = ++_loadSeq;

        _loading = true;
        _error = null;
        // Renders the spinner before the await, so loading is visible while the API call runs.
        StateHasChanged();

        // Sort, paging and the four advanced selects are always sent, and a negative page index is
        // clamped to 0.
        var request = new OutPaymentListRequest_Api
        {
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = Math.Max(0, pageIndex),
            PageSize = _pageSize,
            // date/time/EOD window normally; replaced by the search fields when search
            // is active (a date window would hide matches from months ago).
            PaymentType = _paymentType,
            MsgType = _msgType,
            Status = _fStatus,
            ExStatus = _fExStatus,
            ErrorsOnly = _fExStatus == 255,
        };
        // Search and the date/time/EOD window exclude each other. A non-empty parse sends only its
        // search fields; otherwise the dates, times and EOD bounds are sent.
        var q = SmartSearch.Parse(_search);
        if (!q.IsEmpty)
        {
            request.NumberEodNr = q.NumberEodNr;
            request.NumberCrNr = q.NumberCrNr;
            request.NumberNr = q.NumberNr;
            request.SearchGuid = q.SearchGuid;
            request.SearchNumber = q.SearchNumber;
            request.SearchText = q.SearchText;
        }
        else
        {
            request.FromDate = _from;
            request.ToDate = _to;
            request.FromTime = JalsaLixApi.TimeOfDayString(_fromTime);
            request.ToTime = JalsaLixApi.TimeOfDayString(_toTime);
            request.FromEodNr = _fromEod;
            request.ToEodNr = _toEod;
        }

        var r = await Api.GetOutPaymentsAsync(request);

        // Checked after the await because another LoadAsync may have started in the meantime.
        // Returning early leaves _loading and the final re-render to that newer call.
        if (seq != _loadSeq)
        {
            return; // a newer load superseded this one
        }

        // For example, with _fromTime set to 06:00, search empty and TimeFiltersApplied not true
        // in the response, _filtersIgnored becomes true. The ExtendedFiltersApplied half counts
        // only what HasAdvancedFilter counts.
        if (r.Success && r.Value is not null)
        {
            _result = r.Value;
            // Detect a POS that ignores the unknown filters (silent fallback).
            _filtersIgnored = (_result.ExtendedFiltersApplied != true && HasAdvancedFilter())
                || (_result.TimeFiltersApplied != true && !SearchActive
                    && (_fromTime.HasValue || _toTime.HasValue));
        }
        else
        {
            // Falls back to a generic message when the API gives no error text; _result is left as
            // it was.
            _error = r.Error ?? "Couldn't load messages.";
        }

        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Counts only search text, any Status, or a Result of exactly 0. Type, Message, EOD bounds and
    /// other Result values do not count here.
    /// </summary>
    private bool HasAdvancedFilter() =>
        !SmartSearch.Parse(_search).IsEmpty || _fStatus is not null || _fExStatus == 0;

    /// <summary>
    /// Clears the search and the six advanced filters, keeps the dates, times and _advanced, then
    /// reloads from page 0.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _paymentType = _msgType = _fStatus = _fExStatus = _fromEod = _toEod = null;
        return LoadAsync();
    }

    /// <summary>
    /// Only Enter triggers a load. The field is Immediate, so _search already holds the typed text
    /// when Enter arrives.
    /// </summary>
    private Task OnSearchKeyUp(KeyboardEventArgs e) =>
        e.Key == "Enter" ? LoadAsync() : Task.CompletedTask;

    /// <summary>
    /// A new sort reloads from page 0 rather than keeping the current page.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync();
    }

    /// <summary>
    /// Saves the layout object shared with the column picker under GridId, then recomputes which
    /// columns the grid shows. No reload follows, since the request does not depend on columns.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync();
    }

    /// <summary>
    /// Passes only the row's out_id to the dialog; the title joins the row's message type name and
    /// message name.
    /// </summary>
    private async Task OpenDetail(OutPayment_Api r)
    {
        var parameters = new DialogParameters<OutPaymentDialog> { { x => x.OutPaymentId, r.out_id } };
        await Dialog.ShowAsync<OutPaymentDialog>(
            $"{r.out_msgtype_name} · {r.out_msgname}", parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }

    /// <summary>
    /// Converts an optional Unix-time value to venue time through VenueTime.FromUnix.
    /// </summary>
    private static DateTime? DtN(ulong? u) => VenueTime.FromUnix(u);

    /// <summary>
    /// Sequence numbers are hard-coded per call site, which Blazor's diffing relies on. The panel
    /// and results builders continue the numbering from where this method leaves off.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Out Payments")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddComponentParameter(7, "Items", Crumbs.OutPayments());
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
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Out Payments")));
        builder.CloseComponent();
        builder.CloseElement();

        // The filter panel is hidden only while sign-in is needed; it stays visible during loading
        // and after errors.
        if (!_needsLogin)
        {
            builder.OpenComponent<MudPaper>(20);
            builder.AddComponentParameter(21, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(22, "Elevation", 1);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)BuildFilterPanel);
            builder.CloseComponent();
        }

        // Only one body branch renders, in priority order: loading, error, sign-in, results. With
        // no result yet and none of the other states, nothing renders below the panel.
        if (_loading)
        {
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(203);
            builder.AddComponentParameter(204, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(206);
            builder.AddComponentParameter(207, "Class", "mt-2");
            builder.AddAttribute(208, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(209, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(210);
            builder.AddComponentParameter(211, "Error", _error);
            builder.AddComponentParameter(212, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync()));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(213);
            builder.AddComponentParameter(214, "Severity", Severity.Info);
            builder.AddComponentParameter(215, "Variant", Variant.Outlined);
            builder.AddComponentParameter(216, "Class", "mb-3");
            builder.AddAttribute(217, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(218, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(220);
            builder.AddComponentParameter(221, "Variant", Variant.Filled);
            builder.AddComponentParameter(222, "Color", Color.Primary);
            builder.AddComponentParameter(223, "StartIcon", Icons.Material.Filled.Login);
            // Brings the user back here after sign-in: the current path relative to the base URI
            // is escaped into returnUrl.
            builder.AddComponentParameter(224, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(225, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(226, "Sign in")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            BuildResults(builder, _result);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws a top row of search, date and time fields and buttons, then the collapsible advanced
    /// panel, then a note when search is active.
    /// </summary>
    private void BuildFilterPanel(RenderTreeBuilder b)
    {
        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(26, "style", "gap:12px;");

        b.OpenComponent<MudTextField<string>>(27);
        b.AddComponentParameter(28, "Label", "Search");
        b.AddComponentParameter(29, "Margin", Margin.Dense);
        b.AddComponentParameter(30, "Placeholder", "Raw id, receipt # (eod:cr:nr), nr or guid");
        b.AddComponentParameter(31, "Class", "flex-grow-1");
        b.AddComponentParameter(32, "Style", "min-width:220px;");
        b.AddComponentParameter(33, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyUp));
        b.AddComponentParameter(34, "Immediate", true);
        b.AddComponentParameter(35, "Clearable", true);
        b.AddComponentParameter(36, "Value", _search);
        b.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _search = v));
        b.CloseComponent();

        // Each helper uses a block of sequence numbers starting at its seq argument. For example,
        // AddDateField at 39 takes 39 to 45 and AddTimePicker at 47 takes 47 to 54, so the start
        // values are spaced apart.
        AddDateField(b, 39, "From", _from, v => _from = v);
        AddTimePicker(b, 47, "From time", _fromTime, v => _fromTime = v);
        AddDateField(b, 56, "To", _to, v => _to = v);
        AddTimePicker(b, 64, "To time", _toTime, v => _toTime = v);

        // The badge wraps the Advanced button and is visible only when at least one advanced
        // filter is set.
        b.OpenComponent<MudBadge>(73);
        b.AddComponentParameter(74, "Content", (object)_activeFilterCount);
        b.AddComponentParameter(75, "Visible", _activeFilterCount > 0);
        b.AddComponentParameter(76, "Color", Color.Primary);
        b.AddComponentParameter(77, "Overlap", true);
        b.AddAttribute(78, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<MudButton>(79);
            b2.AddComponentParameter(80, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
            b2.AddComponentParameter(81, "Color", Color.Default);
            b2.AddComponentParameter(82, "StartIcon", Icons.Material.Filled.Tune);
            b2.AddComponentParameter(83, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            b2.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _advanced = !_advanced));
            b2.AddAttribute(85, "ChildContent", (RenderFragment)(b3 => b3.AddMarkupContent(86, "Advanced")));
            b2.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<MudButton>(88);
        b.AddComponentParameter(89, "Variant", Variant.Filled);
        b.AddComponentParameter(90, "Color", Color.Primary);
        b.AddComponentParameter(91, "StartIcon", Icons.Material.Filled.Search);
        // Search reloads from page 0 using whatever filters are currently in the fields.
        b.AddComponentParameter(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync()));
        b.AddComponentParameter(93, "Disabled", _loading);
        b.AddAttribute(94, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(95, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(97);
        b.AddComponentParameter(98, "Variant", Variant.Text);
        b.AddComponentParameter(99, "StartIcon", Icons.Material.Filled.Clear);
        b.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
        b.AddComponentParameter(101, "Disabled", _loading);
        b.AddAttribute(102, "ChildContent", (RenderFragment)(b2 => b2.AddMarkupContent(103, "Reset")));
        b.CloseComponent();

        b.OpenComponent<ColumnPickerButton<OutPayment_Api>>(105);
        b.AddComponentParameter(106, "Columns", (IReadOnlyList<EntityColumn<OutPayment_Api>>)_allColumns);
        b.AddComponentParameter(107, "Layout", _layout);
        b.AddComponentParameter(108, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        b.CloseComponent();

        b.CloseElement();

        b.OpenComponent<MudCollapse>(110);
        b.AddComponentParameter(111, "Expanded", _advanced);
        b.AddAttribute(112, "ChildContent", (RenderFragment)BuildAdvancedFilters);
        b.CloseComponent();

        // Shown whenever the parsed search is non-empty, matching LoadAsync dropping the date,
        // time and EOD fields in that case.
        if (SearchActive)
        {
            b.OpenComponent<MudText>(195);
            b.AddComponentParameter(196, "Typo", Typo.caption);
            b.AddComponentParameter(197, "Class", "mt-3 d-block");
            b.AddComponentParameter(198, "Style", "opacity:0.75;");
            b.AddAttribute(199, "ChildContent", (RenderFragment)(b2 =>
                b2.AddMarkupContent(200, "Searching the whole history — the date and EOD filters are ignored.")));
            b.CloseComponent();
        }
    }

    /// <summary>
    /// AddSelect takes nine sequence numbers (seq to seq+8) and AddEodField takes eight, so the
    /// starts 117, 131, 150, 164, 178 and 187 keep the blocks apart.
    /// </summary>
    private void BuildAdvancedFilters(RenderTreeBuilder b)
    {
        b.OpenElement(113, "div");
        b.AddAttribute(114, "class", "mt-4");
        b.OpenElement(115, "div");
        b.AddAttribute(116, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr)); gap:8px 16px; align-items:start;");

        AddSelect(b, 117, "Type", _paymentType, v => _paymentType = v, _types);
        AddSelect(b, 131, "Message", _msgType, v => _msgType = v, _msgTypes);
        AddSelect(b, 150, "Status", _fStatus, v => _fStatus = v, PosEnumLabels.OutStatus);
        AddSelect(b, 164, "Result", _fExStatus, v => _fExStatus = v, PosEnumLabels.OutExStatus);

        AddEodField(b, 178, "From EOD", _fromEod, v => _fromEod = v);
        AddEodField(b, 187, "To EOD", _toEod, v => _toEod = v);

        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Shows the ignored-filters warning first so it appears even when no rows match. After it
    /// comes either an empty notice or the count, pagers and grid.
    /// </summary>
    private void BuildResults(RenderTreeBuilder b, PagedResult_Api<OutPayment_Api> result)
    {
        if (_filtersIgnored)
        {
            b.OpenComponent<MudAlert>(227);
            b.AddComponentParameter(228, "Severity", Severity.Warning);
            b.AddComponentParameter(229, "Variant", Variant.Outlined);
            b.AddComponentParameter(230, "Dense", true);
            b.AddComponentParameter(231, "Class", "mb-3");
            b.AddAttribute(232, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.AddMarkupContent(233, "This site's POS build doesn't support the search / advanced / time filters yet, so the list below is ");
                b2.AddMarkupContent(234, "<b>not</b> filtered by them. Update the POS to use them.");
            }));
            b.CloseComponent();
        }

        // A null or empty item list stops here, so the count line never shows zero.
        if (result.Items is null || result.Items.Count == 0)
        {
            b.OpenComponent<MudAlert>(235);
            b.AddComponentParameter(236, "Severity", Severity.Info);
            b.AddComponentParameter(237, "Variant", Variant.Outlined);
            b.AddAttribute(238, "ChildContent", (RenderFragment)(b2 => b2.AddContent(239, "No messages found for these filters.")));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudText>(240);
        b.AddComponentParameter(241, "Typo", Typo.subtitle2);
        b.AddComponentParameter(242, "Class", "mb-2");
        b.AddAttribute(243, "ChildContent", (RenderFragment)(b2 =>
        {
            // Appends "s" unless the total is exactly 1, giving for example "1 message" and "37
            // messages".
            b2.AddContent(244, result.TotalCount);
            b2.AddContent(245, " message");
            b2.AddContent(246, result.TotalCount == 1 ? "" : "s");
        }));
        b.CloseComponent();

        // The pagers above and below the grid both use LoadAsync as their page handler, and only
        // the top one offers page-size changes. The page index comes from the response, not the
        // request.
        b.OpenComponent<EntityPager>(247);
        b.AddComponentParameter(248, "PageIndex", result.PageIndex);
        b.AddComponentParameter(249, "PageSize", _pageSize);
        b.AddComponentParameter(250, "TotalCount", result.TotalCount);
        b.AddComponentParameter(251, "Disabled", _loading);
        b.AddComponentParameter(252, "ShowPageSize", true);
        b.AddComponentParameter(253, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        b.AddComponentParameter(254, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
        b.CloseComponent();

        // Row clicks open the detail dialog. Sort changes go back through OnSortChanged and
        // trigger a server reload.
        b.OpenComponent<EntityGrid<OutPayment_Api>>(255);
        b.AddComponentParameter(256, "Items", (IReadOnlyList<OutPayment_Api>)result.Items);
        b.AddComponentParameter(257, "Columns", (IReadOnlyList<EntityColumn<OutPayment_Api>>)_visibleColumns);
        b.AddComponentParameter(258, "Sort", _sort);
        b.AddComponentParameter(259, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        b.AddComponentParameter(260, "RowClick", EventCallback.Factory.Create<OutPayment_Api>(this, OpenDetail));
        b.AddComponentParameter(261, "RowClickEnabled", true);
        b.AddComponentParameter(262, "Virtualize", true);
        b.CloseComponent();

        b.OpenComponent<EntityPager>(263);
        b.AddComponentParameter(264, "PageIndex", result.PageIndex);
        b.AddComponentParameter(265, "PageSize", _pageSize);
        b.AddComponentParameter(266, "TotalCount", result.TotalCount);
        b.AddComponentParameter(267, "Disabled", _loading);
        b.AddComponentParameter(268, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        b.CloseComponent();
    }

    /// <summary>
    /// Uses seq through seq+6. setValue only updates the field, so a date change takes effect at
    /// the next load.
    /// </summary>
    private void AddDateField(RenderTreeBuilder b, int seq, string label, DateTime? value, Action<DateTime?> setValue)
    {
        b.OpenComponent<DateField>(seq);
        b.AddComponentParameter(seq + 1, "Label", label);
        b.AddComponentParameter(seq + 2, "Clearable", true);
        b.AddComponentParameter(seq + 3, "Margin", Margin.Dense);
        b.AddComponentParameter(seq + 4, "Style", "min-width:140px;");
        b.AddComponentParameter(seq + 5, "Value", value);
        b.AddComponentParameter(seq + 6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        b.CloseComponent();
    }

    /// <summary>
    /// A 24-hour editable picker using seq through seq+7. Like the dates, the chosen time applies
    /// only on the next load.
    /// </summary>
    private void AddTimePicker(RenderTreeBuilder b, int seq, string label, TimeSpan? value, Action<TimeSpan?> setValue)
    {
        b.OpenComponent<MudTimePicker>(seq);
        b.AddComponentParameter(seq + 1, "Label", label);
        b.AddComponentParameter(seq + 2, "AmPm", false);
        b.AddComponentParameter(seq + 3, "Editable", true);
        b.AddComponentParameter(seq + 4, "Margin", Margin.Dense);
        b.AddComponentParameter(seq + 5, "Style", "min-width:120px;");
        b.AddComponentParameter(seq + 6, "Time", value);
        b.AddComponentParameter(seq + 7, "TimeChanged", EventCallback.Factory.Create(this, setValue));
        b.CloseComponent();
    }

    /// <summary>
    /// A clearable select with "Any" as its placeholder, so clearing sets the filter back to null.
    /// The items reuse sequence numbers 0 to 3 on each loop pass, the usual pattern for loops in a
    /// render tree.
    /// </summary>
    private void AddSelect(RenderTreeBuilder b, int seq, string label, int? value, Action<int?> setValue,
        (string Name, int Value)[] options)
    {
        b.OpenComponent<MudSelect<int?>>(seq);
        b.AddComponentParameter(seq + 1, "Label", label);
        b.AddComponentParameter(seq + 2, "Clearable", true);
        b.AddComponentParameter(seq + 3, "Placeholder", "Any");
        b.AddComponentParameter(seq + 4, "Dense", true);
        b.AddComponentParameter(seq + 5, "Margin", Margin.Dense);
        b.AddComponentParameter(seq + 6, "Value", value);
        b.AddComponentParameter(seq + 7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        b.AddAttribute(seq + 8, "ChildContent", (RenderFragment)(b2 =>
        {
            foreach (var option in options)
            {
                b2.OpenComponent<MudSelectItem<int?>>(0);
                b2.AddComponentParameter(1, "Value", (int?)option.Value);
                b2.AddAttribute(2, "ChildContent", (RenderFragment)(b3 => b3.AddContent(3, option.Name)));
                b2.CloseComponent();
            }
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// A numeric EOD input with Min 0 and no spin buttons, using seq through seq+7. Clearing it
    /// leaves the bound null, so no EOD limit is sent.
    /// </summary>
    private void AddEodField(RenderTreeBuilder b, int seq, string label, int? value, Action<int?> setValue)
    {
        b.OpenComponent<AppNumericField<int?>>(seq);
        b.AddComponentParameter(seq + 1, "Label", label);
        b.AddComponentParameter(seq + 2, "Min", (int?)0);
        b.AddComponentParameter(seq + 3, "HideSpinButtons", true);
        b.AddComponentParameter(seq + 4, "Margin", Margin.Dense);
        b.AddComponentParameter(seq + 5, "Clearable", true);
        b.AddComponentParameter(seq + 6, "Value", value);
        b.AddComponentParameter(seq + 7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        b.CloseComponent();
    }

    /// <summary>
    /// The list is built fresh on each RebuildColumns call. The string keys are what the layout
    /// checks visibility against, so renaming one would no longer match its saved setting.
    /// </summary>
    private static List<EntityColumn<OutPayment_Api>> AllColumns() => new()
    {
        EntityColumn<OutPayment_Api>.Custom("created", "Created",
            r => __b => { __b.AddContent(0, DtN(r.out_created)?.ToString("g")); }, "out_created"),
        EntityColumn<OutPayment_Api>.Text("type", "Type", r => r.out_type_name, null, false),
        EntityColumn<OutPayment_Api>.Text("message", "Message", r => r.out_msgtype_name, null, false),
        EntityColumn<OutPayment_Api>.Text("msgname", "Msg name", r => r.out_msgname, null, true),
        // Result ⚠ — derived; the fail filters drive it.
        EntityColumn<OutPayment_Api>.Custom("result", "Result",
            r => __b =>
            {
                // Error rows get the error colour and bold text; other rows get no style
                // attribute.
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "style", r.out_is_error ? "color:var(--mud-palette-error); font-weight:600;" : null);
                __b.AddContent(2, r.out_exstatus_name);
                __b.CloseElement();
            }, null, null, false, false, false, true, true),
        EntityColumn<OutPayment_Api>.Text("status", "Status", r => r.out_status_name, null, false),
        EntityColumn<OutPayment_Api>.Text("rawid", "Raw id", r => r.out_raw_id, null, defaultVisible: false),
        EntityColumn<OutPayment_Api>.Text("receipt", "Receipt #", r => r.out_receipt_number, null, false),
        EntityColumn<OutPayment_Api>.Text("rpayment", "Payment", r => r.out_rpayment_name, null, false, defaultVisible: false),
        EntityColumn<OutPayment_Api>.Int("eod", "EOD", r => r.out_eod_nr, defaultVisible: false),
        EntityColumn<OutPayment_Api>.Num("total", "Total", r => r.out_total, "out_total"),
        EntityColumn<OutPayment_Api>.Num("tip", "Tip", r => r.out_tip, null, "N2", false),
        EntityColumn<OutPayment_Api>.Date("msgdate", "Msg date", r => DtN(r.out_msgdate), "out_msgdate", "g", false),
        EntityColumn<OutPayment_Api>.Text("format", "Format", r => r.out_rawdataformat, null, defaultVisible: false),
        EntityColumn<OutPayment_Api>.Text("http", "HTTP", r => r.out_http_status, null, defaultVisible: false),
        EntityColumn<OutPayment_Api>.Text("descr", "Description", r => r.out_descr, null, defaultVisible: false),
    };
}
