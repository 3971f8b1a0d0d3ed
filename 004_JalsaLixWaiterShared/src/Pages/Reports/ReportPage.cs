using System.Text.Json;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// What the report pages a snapshot can hold (<see cref="ReportKinds"/>) have in common: the
/// report is made for the store over the dates chosen, the EODs a link names or the one EOD or
/// cash-up the page is about; it is shown once it is there and can be shared, printed and
/// exported. The same page opens a shared snapshot instead, and then asks no store at all. A page
/// names its report and draws the reply; the rest is here, in the way SalesSummaryRange does it.
/// </summary>
public abstract class ReportPage : ComponentBase
{
    [Inject] protected JalsaLixApi Api { get; set; } = null!;
    [Inject] protected WaiterSession Session { get; set; } = null!;
    [Inject] protected SiteStore Sites { get; set; } = null!;
    [Inject] protected NavigationManager Nav { get; set; } = null!;
    [Inject] private ReportShares Shares { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;

    [SupplyParameterFromQuery(Name = "shared")] public string? SharedId { get; set; }
    [CascadingParameter] public ExternalReportView? External { get; set; }

    // A report link's filters, written the way LinkDates, EodRoutes and the dashboard's panel
    // links write them.
    [SupplyParameterFromQuery(Name = "run")] public string? RunQuery { get; set; }
    [SupplyParameterFromQuery(Name = "from")] public string? FromQuery { get; set; }
    [SupplyParameterFromQuery(Name = "to")] public string? ToQuery { get; set; }
    [SupplyParameterFromQuery(Name = "fromtime")] public string? FromTimeQuery { get; set; }
    [SupplyParameterFromQuery(Name = "totime")] public string? ToTimeQuery { get; set; }
    [SupplyParameterFromQuery(Name = "eod")] public string? EodQuery { get; set; }
    [SupplyParameterFromQuery(Name = "eodId")] public Guid? EodIdQuery { get; set; }
    [SupplyParameterFromQuery(Name = "nr")] public int? Nr { get; set; }
    [SupplyParameterFromQuery(Name = "started")] public long? Started { get; set; }
    [SupplyParameterFromQuery(Name = "ended")] public long? Ended { get; set; }

    /// <summary>One store's answer, kept whether it is a report or a failure.</summary>
    protected sealed record StoreReply(string SiteId, string Name, ApiResult<CustomReportResponse> Result);

    private DateTime? _from = VenueTime.Today.AddDays(-7);
    private DateTime? _to = VenueTime.Today;
    private readonly ReportTimes _times = new();
    private bool _loading;
    private string? _jobStatus;
    private List<StoreReply>? _replies;
    private string _period = "";
    private DateTime _answeredUtc;
    private ReportShareLoad? _shared;

    /// <summary>The EODs the report runs over instead of the dates, once a link named them.</summary>
    protected EodRun? Run { get; private set; }

    /// <summary>The <see cref="ReportKinds"/> value this page's snapshots carry.</summary>
    protected abstract string Kind { get; }

    /// <summary>The page's heading and its snapshot's title.</summary>
    protected abstract string Title { get; }

    /// <summary>The report the service is asked for by name.</summary>
    protected virtual string ReportName => Title;

    protected virtual int ReportType => 0;

    /// <summary>The venue's own report asked for by id, when it is one.</summary>
    protected virtual Guid? ReportId => null;

    /// <summary>The snapshot's route key: the id of a page about one EOD or cash-up.</summary>
    protected virtual string? RouteKey => null;

    /// <summary>False for a page about one EOD or cash-up: it has no dates and is made on opening.</summary>
    protected virtual bool HasDates => true;

    /// <summary>Whether this user may make the report.</summary>
    protected virtual bool Allowed => Session.CanViewReports;

    /// <summary>False while the page's own filters still miss a choice Generate needs.</summary>
    protected virtual bool Ready => true;

    /// <summary>The stores the report is made for: the selected one.</summary>
    protected virtual IReadOnlyList<Site> Stores => [Sites.GetSelected() ?? new Site { Id = "", Name = "" }];

    /// <summary>The first moment the report covers.</summary>
    protected DateTime Start => Run?.Start ?? _times.Start(_from ?? VenueTime.Today);

    /// <summary>The last moment the report covers; an open EOD runs until now.</summary>
    protected DateTime End => Run is { } run ? run.End ?? VenueTime.Now : _times.End(_to ?? VenueTime.Today);

    /// <summary>The title's date line, fixed when the report is made.</summary>
    protected virtual string PeriodText => Run is { } run
        ? run.Label + " · " + run.Caption
        : ReportKinds.RangeText(Start, End, _times.Any);

    /// <summary>The filter state a snapshot keeps verbatim.</summary>
    protected virtual object? Params => HasDates
        ? new { From = Start, To = End, Times = _times.Any, FirstEod = Run?.Oldest.eod_nr, LastEod = Run?.Newest.eod_nr }
        : null;

    protected bool IsShared => External is not null || !string.IsNullOrEmpty(SharedId);

    private string Heading => _shared?.Snapshot?.Title ?? Title;

    private bool HasReport => _replies?.Any(r => r.Result.Success && r.Result.Value is not null) == true;

    /// <summary>The request the selected store's report was made with: the receipt printer prints
    /// that report again. Null for a shared copy.</summary>
    private CustomReportRequest? SlipRequest => _replies?.FirstOrDefault(r => r.SiteId == (Sites.GetSelected()?.Id ?? ""))?.Result.Value?.Request;

    /// <summary>The service that answers for one store: the app's own.</summary>
    protected virtual Task<(JalsaLixApi? Api, string? Error)> ApiForAsync(Site site)
        => Task.FromResult<(JalsaLixApi?, string?)>((Api, null));

    /// <summary>Asks one store's service for the report over the EODs or the dates.</summary>
    protected virtual Task<ApiResult<CustomReportResponse>> FetchAsync(JalsaLixApi api, ReportJobOptions job)
        => Run is { } run
            ? api.GetEodRangeReportAsync(ReportName, ReportType, run.Oldest, run.Newest, reportId: ReportId, fullOutput: true, job: job)
            : api.GetDateRangeReportAsync(ReportName, ReportType, [(Start, End)], ReportId, job);

    /// <summary>Draws one store's report; <paramref name="site"/> names the store when that is
    /// not plainly the one the app works with (a shared copy, or several stores).</summary>
    protected abstract void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site);

    protected override async Task OnInitializedAsync()
    {
        if (IsShared)
        {
            _loading = true;
            _shared = await Shares.OpenAsync(SharedId ?? "", Kind, ApplySnapshot, routeKey: RouteKey, external: External);
            _loading = false;
            return;
        }
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        // A date a link leaves out or that doesn't read keeps the default: the last seven days.
        if (LinkDates.Parse(FromQuery) is { } from) _from = from;
        if (LinkDates.Parse(ToQuery) is { } to) _to = to;
        _times.FromLink(FromTimeQuery, ToTimeQuery);
        // One EOD a link names by id and times, or the newest n EODs ("eod=7Eods").
        Run = EodIdQuery is { } eodId && EodOf(eodId) is { } eod
            ? new EodRun(eod, eod, 1)
            : await EodRuns.ResolveAsync(Api, EodQuery);
        if ((RunQuery == "1" || !HasDates) && Allowed)
            await GenerateAsync();
    }

    /// <summary>The EOD a link names by its id, number and times, as EodRoutes writes them; null
    /// when the link carries no start time.</summary>
    protected Eods_Api? EodOf(Guid id) => Started is { } started
        ? new Eods_Api { eod_id = id, eod_nr = Nr ?? 0, eod_started = (ulong)started, eod_ended = (ulong?)Ended }
        : null;

    private bool RangeValid => Run is not null || _from is { } f && _to is { } t && _times.Start(f) <= _times.End(t);

    /// <summary>Makes the report for every store in turn; a store that fails keeps its failure,
    /// which is shown in its place while the others show.</summary>
    protected async Task GenerateAsync()
    {
        if (HasDates && !RangeValid) return;
        _loading = true;
        _jobStatus = null;
        _replies = null;
        StateHasChanged();
        var job = new ReportJobOptions
        {
            OnProgress = p =>
            {
                _jobStatus = p.Text;
                StateHasChanged();
            }
        };
        var replies = new List<StoreReply>();
        foreach (var site in Stores)
        {
            ApiResult<CustomReportResponse> result;
            try
            {
                var (api, error) = await ApiForAsync(site);
                result = api is null
                    ? ApiResult<CustomReportResponse>.Fail(error ?? "This store can't be reached.")
                    : await FetchAsync(api, job);
            }
            catch (Exception ex)
            {
                result = ApiResult<CustomReportResponse>.Fail(ex.Message);
            }
            replies.Add(new StoreReply(site.Id, site.Name, result));
        }
        // Read after the fetch: a page about one EOD learns its number while fetching.
        _period = PeriodText;
        _answeredUtc = DateTime.UtcNow;
        _replies = replies;
        _loading = false;
        StateHasChanged();
    }

    /// <summary>Turns a link's EODs into dates that can be changed; the link's query is dropped
    /// so a reload doesn't bring the EODs back.</summary>
    private void ChangeDates()
    {
        if (Run is not { } run) return;
        _from = run.Start.Date;
        _times.From = run.Start.TimeOfDay;
        _to = (run.End ?? VenueTime.Today).Date;
        _times.To = run.End?.TimeOfDay;
        Run = null;
        Nav.NavigateTo(Nav.ToBaseRelativePath(Nav.Uri).Split('?')[0], forceLoad: false, replace: true);
    }

    /// <summary>Assumes a report was made: the buttons that call it are Ready only then.</summary>
    private ReportSnapshot BuildSnapshot() => new()
    {
        Report = Kind,
        Title = Title,
        RouteKey = RouteKey,
        AppVersion = AppVersionInfo.Label,
        GeneratedAt = ReportSnapshotCodec.Stamp(_answeredUtc),
        Period = _period,
        StoresText = string.Join(", ", _replies!.Select(r => r.Name).Where(n => n.Length > 0)),
        Params = ReportSnapshotCodec.ToParams(Params),
        Stores = [.. _replies!.Select(r => new ReportSnapshotStore
        {
            SiteId = r.SiteId,
            Name = r.Name,
            Parts = { ReportSnapshotPart.Of("", r.Result) }
        })],
    };

    /// <summary>A snapshot with no store, or a store with no part, is damaged: the throw makes
    /// <see cref="ReportShares.OpenAsync"/> say so.</summary>
    private void ApplySnapshot(ReportSnapshot s)
    {
        if (s.Stores.Count == 0) throw new JsonException("no stores");
        _replies = [.. s.Stores.Select(x => new StoreReply(x.SiteId, x.Name,
            x.Part("")?.ToResult() ?? throw new JsonException("no reply")))];
        _period = s.Period;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Heading)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "report-page");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.Classic(Heading));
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
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(heading => heading.AddContent(16, Heading)));
        builder.CloseComponent();
        // A shared copy can't be shared again; it can be printed and exported.
        builder.OpenComponent<ShareReportButton>(17);
        builder.AddComponentParameter(18, "Ready", !IsShared && HasReport);
        builder.AddComponentParameter(19, "SiteIds", (IEnumerable<string>)(_replies?.Select(r => r.SiteId).Where(id => id.Length > 0).ToList() ?? []));
        builder.AddComponentParameter(20, "Snapshot", (Func<ReportSnapshot>)BuildSnapshot);
        builder.AddComponentParameter(21, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<PrintReportButton>(22);
        builder.AddComponentParameter(23, "Ready", HasReport);
        builder.AddComponentParameter(24, "Snapshot", (Func<ReportSnapshot>)BuildSnapshot);
        builder.AddComponentParameter(25, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<ExcelReportButton>(26);
        builder.AddComponentParameter(27, "Ready", HasReport);
        builder.AddComponentParameter(28, "Snapshot", (Func<ReportSnapshot?>)BuildSnapshot);
        builder.AddComponentParameter(29, "Disabled", _loading);
        builder.CloseComponent();
        builder.OpenComponent<ReceiptPrinterButton>(76);
        builder.AddComponentParameter(77, "Ready", !IsShared && SlipRequest is not null);
        builder.AddComponentParameter(78, "Run", (Func<CustomReportRequest>)(() => SlipRequest!));
        builder.AddComponentParameter(79, "ShownDescription", Heading);
        builder.AddComponentParameter(80, "Disabled", _loading);
        builder.CloseComponent();
        builder.CloseElement();

        if (_shared?.Snapshot is { } snapshot)
        {
            builder.OpenComponent<SharedReportBanner>(30);
            builder.AddComponentParameter(31, "Snapshot", snapshot);
            builder.AddComponentParameter(32, "SharedBy", _shared.SharedBy);
            builder.AddComponentParameter(33, "ExpiresUtc", _shared.ExpiresUtc);
            builder.CloseComponent();
        }

        if (HasDates && Allowed && !IsShared)
        {
            builder.OpenComponent<MudPaper>(34);
            builder.AddComponentParameter(35, "Class", "pa-4 mb-3 rp-noprint");
            builder.AddComponentParameter(36, "Elevation", 1);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)RenderFilters);
            builder.CloseComponent();
        }

        if (_loading)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "report-center");
            builder.OpenComponent<MudProgressCircular>(40);
            builder.AddComponentParameter(41, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(42);
            builder.AddComponentParameter(43, "Class", "mt-2");
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45,
                IsShared ? "Opening the shared report…" : "Generating report…")));
            builder.CloseComponent();
            if (_jobStatus != null)
            {
                builder.OpenComponent<MudText>(46);
                builder.AddComponentParameter(47, "Typo", Typo.caption);
                builder.AddComponentParameter(48, "Style", "opacity:0.7;");
                builder.AddAttribute(49, "ChildContent", (RenderFragment)(status => status.AddContent(50, _jobStatus)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else if (_shared?.Error is { } sharedError)
        {
            builder.OpenComponent<SharedReportProblem>(51);
            builder.AddComponentParameter(52, "Error", sharedError);
            builder.AddComponentParameter(53, "SignIn", _shared.SignIn);
            builder.AddComponentParameter(54, "Id", SharedId);
            builder.CloseComponent();
        }
        else if (!IsShared && !Allowed)
        {
            builder.OpenComponent<MudAlert>(55);
            builder.AddComponentParameter(56, "Severity", Severity.Warning);
            builder.AddComponentParameter(57, "Variant", Variant.Outlined);
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, "You do not have permission to view reports.")));
            builder.CloseComponent();
        }
        else if (_replies is { } replies)
        {
            builder.OpenComponent<MudText>(60);
            builder.AddComponentParameter(61, "Typo", Typo.caption);
            builder.AddComponentParameter(62, "Class", "d-block mb-2");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, _period)));
            builder.CloseComponent();
            // Several stores stand side by side where the screen is wide enough.
            var several = replies.Count > 1;
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", several ? "d-flex flex-wrap" : null);
            builder.AddAttribute(67, "style", several ? "gap:16px;" : null);
            foreach (var reply in replies)
            {
                builder.OpenElement(68, "div");
                builder.SetKey(reply);
                builder.AddAttribute(69, "style", several ? "flex:1 1 420px; min-width:0;" : null);
                var site = IsShared || several ? reply.Name : null;
                if (reply.Result is { Success: true, Value: { } report })
                {
                    builder.OpenRegion(70);
                    RenderReport(builder, report, site);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenComponent<ApiErrorAlert>(71);
                    builder.AddComponentParameter(72, "Error", (site is null ? "" : site + ": ") + (reply.Result.Error ?? "Unknown error."));
                    builder.AddComponentParameter(73, "Status", reply.Result.HttpStatus);
                    if (!IsShared) builder.AddComponentParameter(74, "OnRetry", EventCallback.Factory.Create(this, GenerateAsync));
                    builder.AddComponentParameter(75, "Context", "the report");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>A reply drawn the way the report views draw one: its header, then the content in
    /// the report's frame, or <paramref name="empty"/> said instead when there is nothing to show.</summary>
    protected static void RenderFrame(RenderTreeBuilder builder, CustomReportResponse report, string? site,
        string? empty, RenderFragment content)
    {
        builder.OpenComponent<ReportHeader>(0);
        builder.AddComponentParameter(1, "Report", report);
        builder.AddComponentParameter(2, "Site", site);
        builder.CloseComponent();
        if (empty is not null)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Info);
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Class", "mt-3");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(alert => alert.AddContent(8, empty)));
            builder.CloseComponent();
            return;
        }
        builder.OpenComponent<ReportFrame>(9);
        builder.AddComponentParameter(10, "Report", report);
        builder.AddAttribute(11, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>The figures a report sums up, as tiles above its tables.</summary>
    protected static RenderFragment Tiles(IEnumerable<(string Label, string Value)> items) => builder =>
    {
        builder.OpenComponent<ReportTiles>(0);
        builder.AddComponentParameter(1, "Items", items);
        builder.CloseComponent();
    };

    /// <summary>One section's rows as a table; a long one scrolls within the page. A row opens
    /// through <paramref name="rowClick"/> where it is set.</summary>
    protected static RenderFragment Table<T>(string title, IReadOnlyList<T> rows, IReadOnlyList<SectionColumn<T>> columns,
        EventCallback<T> rowClick = default) => builder =>
    {
        builder.OpenComponent<SectionTable<T>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Items", rows);
        builder.AddComponentParameter(3, "Columns", columns);
        builder.AddComponentParameter(4, "Virtualize", true);
        builder.AddComponentParameter(5, "MaxHeight", "70vh");
        builder.AddComponentParameter(6, "RowClick", rowClick);
        builder.CloseComponent();
    };

    /// <summary>The dates and times to make the report over, or the EODs a link named; a page
    /// with a choice of its own draws it before these.</summary>
    protected virtual void RenderFilters(RenderTreeBuilder builder)
    {
        // With a link's EODs, their bar replaces the dates until they are changed.
        if (Run is not null)
        {
            builder.OpenComponent<EodRunBar>(0);
            builder.AddComponentParameter(1, "Run", Run);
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
        builder.AddComponentParameter(43, "StartIcon", Icons.Material.Filled.BarChart);
        builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
        builder.AddComponentParameter(45, "Disabled", _loading || !RangeValid || !Ready);
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(label => label.AddContent(47, "Generate")));
        builder.CloseComponent();

        builder.CloseElement();

        // The order is only told once both dates are there; empty dates just disable Generate.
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
