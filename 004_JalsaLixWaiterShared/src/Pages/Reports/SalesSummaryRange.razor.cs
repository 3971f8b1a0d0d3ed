/*
 * A Blazor page that builds a sales summary either for a date range, with optional times of day,
 * or for a stored end-of-day run, and can also show a read-only shared copy of such a report. On
 * start it either opens the shared snapshot, passing ApplySnapshot as the callback, or reads the
 * range and run from the query string and may generate at once. GenerateAsync records the request
 * in _gen, calls one of three API methods and hands the result to Accept, which fills _report or
 * _error. The share, print and Excel buttons call BuildSnapshot, which packs _gen and _report, so
 * it needs a completed generation.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The markup is built by hand in BuildRenderTree. Field changes made outside Blazor's event
/// callbacks are followed by an explicit StateHasChanged.
/// </summary>
[Layout(typeof(Layout.LoginLayout))]
[Route("/reports/sales-summary-range")]
public class SalesSummaryRange : ComponentBase
{
    /// <summary>
    /// The default range runs from seven days before today up to today: if today is day 10, From is
    /// day 3 and To is day 10. Query values that parse replace these defaults.
    /// </summary>
    private DateTime? _from = VenueTime.Today.AddDays(-7);
    private DateTime? _to = VenueTime.Today;
    /// <summary>
    /// Holds the optional times of day for each end of the range. When neither is set (Any is
    /// false), generation works on whole dates.
    /// </summary>
    private readonly ReportTimes _times = new();
    private bool _loading;
    private string? _jobStatus;
    private string? _error;
    private CustomReportResponse? _report;
    /// <summary>
    /// Set before the API call, so it holds the attempted parameters even when the call fails.
    /// BuildSnapshot reads it.
    /// </summary>
    private GenParams? _gen;
    /// <summary>
    /// Set when an API response arrives and stamped into the snapshot as GeneratedAt.
    /// </summary>
    private DateTime _answeredUtc;
    [Inject] private ReportShares Shares { get; set; } = null!;
    [Inject] private SiteStore Sites { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// The page is in shared mode when a cascaded external view is present or the shared query id
    /// is non-empty. In that mode it only displays a snapshot.
    /// </summary>
    [SupplyParameterFromQuery(Name = "shared")] public string? SharedId { get; set; }
    [CascadingParameter] public ExternalReportView? External { get; set; }
    private bool IsShared => External is not null || !string.IsNullOrEmpty(SharedId);
    private ReportShareLoad? _shared;
    /// <summary>
    /// Set only from a snapshot's store name, so it stays null for reports generated here. It is
    /// passed to FullSummaryView as Site.
    /// </summary>
    private string? _sharedSite;

    [SupplyParameterFromQuery(Name = "from")] public string? FromQuery { get; set; }
    [SupplyParameterFromQuery(Name = "to")] public string? ToQuery { get; set; }
    [SupplyParameterFromQuery(Name = "fromtime")] public string? FromTimeQuery { get; set; }
    [SupplyParameterFromQuery(Name = "totime")] public string? ToTimeQuery { get; set; }
    /// <summary>
    /// Only the exact value "1" triggers generation on load, and only for a session that may view
    /// reports.
    /// </summary>
    [SupplyParameterFromQuery(Name = "run")] public string? RunQuery { get; set; }
    [SupplyParameterFromQuery(Name = "eod")] public string? EodQuery { get; set; }
    /// <summary>
    /// While this is non-null, the stored run replaces the date fields as the report's source.
    /// ChangeDates clears it.
    /// </summary>
    private EodRun? _run;

    protected override async Task OnInitializedAsync()
    {
        if (IsShared)
        {
            // _loading wraps the open call so the "Opening the shared report…" spinner is shown.
            // ApplySnapshot fills the fields when a snapshot loads.
            _loading = true;
            _shared = await Shares.OpenAsync(SharedId!, "sales-summary-range", ApplySnapshot, external: External);
            _loading = false;
            return;
        }
        // Without a selected site the page sends the user to the site list and skips query
        // parsing.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        // A missing or unparsable date keeps the default for that end.
        var f = LinkDates.Parse(FromQuery);
        if (f != null) _from = f.Value;
        var t = LinkDates.Parse(ToQuery);
        if (t != null) _to = t.Value;
        _times.FromLink(FromTimeQuery, ToTimeQuery);
        // Turns the eod query value into a stored run through EodRuns.ResolveAsync.
        _run = await EodRuns.ResolveAsync(Api, EodQuery);
        if (RunQuery == "1" && Session.CanViewReports)
            await GenerateAsync();
    }

    /// <summary>
    /// Copies the stored run into the editable fields, then drops the run. For a run starting at
    /// 22:30 and ending at 06:00 the next day, From becomes the start day with From time 22:30, and
    /// To becomes the next day with To time 06:00. A run with no end gets today as To and no To
    /// time.
    /// </summary>
    private void ChangeDates()
    {
        if (_run is not { } run)
            return;
        _from = run.Start.Date;
        _times.From = run.Start.TimeOfDay;
        _to = (run.End ?? VenueTime.Today).Date;
        _times.To = run.End?.TimeOfDay;
        _run = null;
        // Replaces the current history entry with the bare page address, so the address no longer
        // carries the eod or run values.
        Nav.NavigateTo("reports/sales-summary-range", forceLoad: false, replace: true);
    }

    /// <summary>
    /// True only when both dates are set and the combined start, as ReportTimes computes it, is not
    /// after the combined end. Equal start and end pass.
    /// </summary>
    private bool RangeValid => _from is { } f && _to is { } t && _times.Start(f) <= _times.End(t);

    private async Task GenerateAsync()
    {
        // A stored run skips the range check entirely; only free date entry has to be valid.
        if (_run is null && !RangeValid)
            return;
        // Clears the previous result and error so stale output is not shown during the new
        // request.
        _loading = true;
        _jobStatus = null;
        _error = null;
        _report = null;
        // There are three cases. A run uses its start and end with times and its oldest and newest
        // eod numbers. Dates without times pass whole days. Dates with times pass combined
        // moments. Store is added to every case.
        if (_run is not null)
            _gen = new GenParams(_run.Start, _run.End, Times: true, _run.Oldest.eod_nr, _run.Newest.eod_nr)
            {
                Run = _run
            } with
            {
                Store = Sites.GetSelected()
            };
        else if (!_times.Any)
            _gen = new GenParams(_from!.Value, _to!.Value, Times: false, null, null) with { Store = Sites.GetSelected() };
        else
            _gen = new GenParams(_times.Start(_from!.Value), _times.End(_to!.Value), Times: true, null, null) with { Store = Sites.GetSelected() };
        // Renders once before the first await so the spinner appears at once.
        StateHasChanged();
        try
        {
            // Each progress report replaces the status line and re-renders.
            var job = new ReportJobOptions
            {
                OnProgress = p =>
                {
                    _jobStatus = p.Text;
                    StateHasChanged();
                }
            };
            ApiResult<CustomReportResponse> result;
            // The three branches match the three GenParams cases. sameDayAsDates is true only when
            // times of day were entered.
            if (_run is { } storedRun)
                result = await Api.GetEodRangeReportAsync("Sales Summary", 20, storedRun.Oldest, storedRun.Newest, default, null, 0, true, null, null, job);
            else if (_times.Any)
                result = await Api.GetSalesSummaryRangeAsync(_times.Start(_from!.Value), _times.End(_to!.Value), returnTimes: true, sameDayAsDates: true, job: job);
            else
                result = await Api.GetSalesSummaryRangeAsync(_from!.Value, _to!.Value, returnTimes: true, sameDayAsDates: false, job: job);
            // Set only when a response arrives. A thrown exception leaves the earlier value in
            // place.
            _answeredUtc = DateTime.UtcNow;
            Accept(result);
        }
        catch (Exception ex)
        {
            // A thrown exception is shown like an API error, through ApiErrorAlert with a retry
            // button.
            _error = ex.Message;
        }
        // Reached on success and on failure, so the spinner always ends.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// A successful result with a value becomes the report. Anything else becomes error text,
    /// falling back to "Unknown error." when the result has none. ApplySnapshot uses this too.
    /// </summary>
    private void Accept(ApiResult<CustomReportResponse> result)
    {
        if (result.Success && result.Value is not null)
            _report = result.Value;
        else
            _error = result.Error ?? "Unknown error.";
    }

    /// <summary>
    /// Yields the one generation store's id once a report exists, and nothing before that.
    /// </summary>
    private IEnumerable<string> SharedSiteIds => _report is not null && _gen?.Store is { } store ? [store.Id] : [];

    /// <summary>
    /// Needs _gen with a Store and a non-null _report. The buttons receive this method and are only
    /// Ready once a report exists. The period reads "label · caption" for a run, or else the range
    /// text. The snapshot holds one store with one part under the empty key, which is the layout
    /// ApplySnapshot reads back.
    /// </summary>
    public ReportSnapshot BuildSnapshot() => new ReportSnapshot
    {
        Report = "sales-summary-range",
        Title = "Sales Summary",
        AppVersion = AppVersionInfo.Label,
        GeneratedAt = ReportSnapshotCodec.Stamp(_answeredUtc),
        Period = _gen!.Run is { } run
            ? run.Label + " · " + run.Caption
            : ReportKinds.RangeText(_gen!.From!.Value, _gen.To!.Value, _gen.Times),
        StoresText = _gen!.Store!.Name,
        Params = ReportSnapshotCodec.ToParams(_gen),
        Stores =
        {
            new ReportSnapshotStore
            {
                SiteId = _gen.Store.Id,
                Name = _gen.Store.Name,
                Parts = { ReportSnapshotPart.Of("", ApiResult<CustomReportResponse>.Ok(_report!)) }
            }
        }
    };

    /// <summary>
    /// Only the five positional values reach the serialized Params. Run and Store are excluded from
    /// JSON, so a GenParams restored from a snapshot has both null.
    /// </summary>
    private sealed record GenParams(DateTime? From, DateTime? To, bool Times, int? FirstEod, int? LastEod)
    {
        [JsonIgnore] public EodRun? Run { get; init; }
        [JsonIgnore] public Models.Site? Store { get; init; }
    }

    /// <summary>
    /// Expects exactly one store, since Single throws otherwise. Throws JsonException when the
    /// params or the reply are missing. On success the reply goes through Accept like a fresh
    /// result.
    /// </summary>
    private void ApplySnapshot(ReportSnapshot s)
    {
        var sc = s.Stores.Single();
        _gen = ReportSnapshotCodec.FromParams<GenParams>(s.Params) ?? throw new System.Text.Json.JsonException("no params");
        var part = (sc.Part("")?.Reply as CustomReportResponse) ?? throw new System.Text.Json.JsonException("no reply");
        _sharedSite = sc.Name;
        Accept(ApiResult<CustomReportResponse>.Ok(part));
    }

    /// <summary>
    /// The region at 300 starts its own sequence numbering, so the receipt button's numbers 0 to 4
    /// don't clash with the surrounding ones. The body shows one state, in this priority:
    /// shared-loading spinner, generating spinner, shared-load error, generation error, missing
    /// permission, and finally the report.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Sales Summary — Date Range")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "report-page");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.SalesSummaryRange());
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
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(heading => heading.AddContent(16, "Sales Summary — Date Range")));
        builder.CloseComponent();
        builder.OpenComponent<ShareReportButton>(17);
        // Sharing is offered only for a report generated here, never for a shared copy.
        builder.AddComponentParameter(18, "Ready", !IsShared && _report is not null);
        builder.AddComponentParameter(19, "SiteIds", SharedSiteIds);
        builder.AddComponentParameter(20, "Snapshot", (Func<ReportSnapshot>)BuildSnapshot);
        builder.AddComponentParameter(21, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<PrintReportButton>(22);
        builder.AddComponentParameter(23, "Ready", _report is not null);
        builder.AddComponentParameter(24, "Snapshot", (Func<ReportSnapshot>)BuildSnapshot);
        builder.AddComponentParameter(25, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<ExcelReportButton>(26);
        builder.AddComponentParameter(27, "Ready", _report is not null);
        builder.AddComponentParameter(28, "Snapshot", (Func<ReportSnapshot>)BuildSnapshot);
        builder.AddComponentParameter(29, "Disabled", _loading);
        builder.CloseComponent();
        // The till's receipt printer prints the report made here again; a shared copy has none.
        builder.OpenRegion(300);
        builder.OpenComponent<ReceiptPrinterButton>(0);
        builder.AddComponentParameter(1, "Ready", !IsShared && _report?.Request is not null);
        builder.AddComponentParameter(2, "Run", (Func<CustomReportRequest>)(() => _report!.Request!));
        builder.AddComponentParameter(3, "ShownDescription", "Sales Summary — Date Range");
        builder.AddComponentParameter(4, "Disabled", _loading);
        builder.CloseComponent();
        builder.CloseRegion();
        builder.CloseElement();

        if (_shared?.Snapshot is { } snapshot)
        {
            builder.OpenComponent<SharedReportBanner>(30);
            builder.AddComponentParameter(31, "Snapshot", snapshot);
            builder.AddComponentParameter(32, "SharedBy", _shared!.SharedBy);
            builder.AddComponentParameter(33, "ExpiresUtc", _shared.ExpiresUtc);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(34);
            builder.AddComponentParameter(35, "Typo", Typo.caption);
            builder.AddComponentParameter(36, "Style", "opacity:0.8;");
            builder.AddComponentParameter(37, "Class", "d-block mb-2 rp-noprint");
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(note => note.AddContent(39, "PDF/Excel aren't part of a shared report; the figures below are complete.")));
            builder.CloseComponent();
        }

        // The filters appear only for a local session allowed to view reports.
        if (Session.CanViewReports && !IsShared)
        {
            builder.OpenComponent<MudPaper>(40);
            builder.AddComponentParameter(41, "Class", "pa-4 mb-3 rp-noprint");
            builder.AddComponentParameter(42, "Elevation", 1);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)RenderFilters);
            builder.CloseComponent();
        }

        // _loading is set both when opening a share and when generating, so IsShared picks the
        // message.
        if (_loading && IsShared)
        {
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "report-center");
            builder.OpenComponent<MudProgressCircular>(46);
            builder.AddComponentParameter(47, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(48);
            builder.AddComponentParameter(49, "Class", "mt-2");
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, "Opening the shared report…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "report-center");
            builder.OpenComponent<MudProgressCircular>(54);
            builder.AddComponentParameter(55, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(56);
            builder.AddComponentParameter(57, "Class", "mt-2");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, "Generating report…")));
            builder.CloseComponent();
            // The status line appears only after the job reports progress.
            if (_jobStatus != null)
            {
                builder.OpenComponent<MudText>(60);
                builder.AddComponentParameter(61, "Typo", Typo.caption);
                builder.AddComponentParameter(62, "Style", "opacity:0.7;");
                builder.AddAttribute(63, "ChildContent", (RenderFragment)(status => status.AddContent(64, _jobStatus)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else if (_shared?.Error is { } sharedError)
        {
            builder.OpenComponent<SharedReportProblem>(65);
            builder.AddComponentParameter(66, "Error", sharedError);
            builder.AddComponentParameter(67, "SignIn", _shared!.SignIn);
            builder.AddComponentParameter(68, "Id", SharedId);
            builder.CloseComponent();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(69);
            builder.AddComponentParameter(70, "Error", _error);
            builder.AddComponentParameter(71, "OnRetry", EventCallback.Factory.Create(this, GenerateAsync));
            builder.AddComponentParameter(72, "Context", "the report");
            builder.CloseComponent();
        }
        else if (!IsShared && !Session.CanViewReports)
        {
            builder.OpenComponent<MudAlert>(73);
            builder.AddComponentParameter(74, "Severity", Severity.Warning);
            builder.AddComponentParameter(75, "Variant", Variant.Outlined);
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, "You do not have permission to view reports.")));
            builder.CloseComponent();
        }
        else if (_report is not null)
        {
            // Site is null unless the report came from a snapshot.
            builder.OpenComponent<FullSummaryView>(78);
            builder.AddComponentParameter(79, "Report", _report);
            builder.AddComponentParameter(80, "Site", _sharedSite);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// With a stored run, only the run bar is shown, wired to ChangeDates and GenerateAsync.
    /// Otherwise date and time fields write straight into _from, _to and _times. Those
    /// EventCallbacks re-render the component, which re-evaluates RangeValid.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        if (_run is not null)
        {
            builder.OpenComponent<EodRunBar>(0);
            builder.AddComponentParameter(1, "Run", _run);
            builder.AddComponentParameter(2, "Busy", _loading);
            builder.AddComponentParameter(3, "OnChangeDates", EventCallback.Factory.Create(this, ChangeDates));
            builder.AddComponentParameter(4, "OnGenerate", EventCallback.Factory.Create(this, GenerateAsync));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-wrap align-end");
        builder.AddAttribute(7, "style", "gap:12px;");

        builder.OpenComponent<DateField>(8);
        builder.AddComponentParameter(9, "Label", "From");
        builder.AddComponentParameter(10, "Margin", Margin.Dense);
        builder.AddComponentParameter(11, "Class", "flex-grow-1");
        builder.AddComponentParameter(12, "Style", "min-width:140px;");
        builder.AddComponentParameter(13, "Value", _from);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { _from = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTimePicker>(15);
        builder.AddComponentParameter(16, "Label", "From time");
        builder.AddComponentParameter(17, "AmPm", false);
        builder.AddComponentParameter(18, "Editable", true);
        builder.AddComponentParameter(19, "Clearable", true);
        builder.AddComponentParameter(20, "Margin", Margin.Dense);
        builder.AddComponentParameter(21, "Style", "min-width:120px;");
        builder.AddComponentParameter(22, "Time", _times.From);
        builder.AddComponentParameter(23, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, (TimeSpan? value) => { _times.From = value; }));
        builder.CloseComponent();

        builder.OpenComponent<DateField>(24);
        builder.AddComponentParameter(25, "Label", "To");
        builder.AddComponentParameter(26, "Margin", Margin.Dense);
        builder.AddComponentParameter(27, "Class", "flex-grow-1");
        builder.AddComponentParameter(28, "Style", "min-width:140px;");
        builder.AddComponentParameter(29, "Value", _to);
        builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { _to = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTimePicker>(31);
        builder.AddComponentParameter(32, "Label", "To time");
        builder.AddComponentParameter(33, "AmPm", false);
        builder.AddComponentParameter(34, "Editable", true);
        builder.AddComponentParameter(35, "Clearable", true);
        builder.AddComponentParameter(36, "Margin", Margin.Dense);
        builder.AddComponentParameter(37, "Style", "min-width:120px;");
        builder.AddComponentParameter(38, "Time", _times.To);
        builder.AddComponentParameter(39, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, (TimeSpan? value) => { _times.To = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, "Variant", Variant.Filled);
        builder.AddComponentParameter(42, "Color", Color.Primary);
        builder.AddComponentParameter(43, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zM9 17H7v-7h2v7zm4 0h-2V7h2v10zm4 0h-2v-4h2v4z\"/>");
        builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
        // Disabled during any load and whenever the range is invalid, including when either date
        // is empty.
        builder.AddComponentParameter(45, "Disabled", _loading || !RangeValid);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(label => label.AddContent(47, "Generate")));
        builder.CloseComponent();

        builder.CloseElement();

        // The message appears only when both dates exist and are out of order. An empty date just
        // disables Generate, with no text.
        if (_from.HasValue && _to.HasValue && !RangeValid)
        {
            builder.OpenComponent<MudText>(48);
            builder.AddComponentParameter(49, "Typo", Typo.caption);
            builder.AddComponentParameter(50, "Color", Color.Error);
            builder.AddComponentParameter(51, "Class", "mt-2");
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, "\"From\" must be on or before \"To\".")));
            builder.CloseComponent();
        }
    }
}
