using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Back office → Clock In/Out History (<c>/backoffice/clockins</c>): the clock-ins of the
/// venue's people, newest first, between two dates. <c>?eod={id}</c> (EOD History's row menu)
/// narrows it to that EOD's time window. A row opens <see cref="ClockinTimesDialog"/> to correct
/// its times.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/clockins")]
public class Clockins : ComponentBase
{
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The EOD whose time window the list starts narrowed to.</summary>
    [SupplyParameterFromQuery(Name = "eod")] public Guid? EodId { get; set; }

    private DateTime? _from, _to;
    // The EOD window in force; a date picked by hand replaces it.
    private Eod_Api? _eod;
    private int _pageSize = 50;
    private bool _loading, _needsLogin;
    private string? _error;
    private PagedResult_Api<Clockin_Api>? _result;

    private static readonly List<EntityColumn<Clockin_Api>> Columns =
    [
        EntityColumn<Clockin_Api>.Text("user", "Employee", c => c.clockin_user_name),
        EntityColumn<Clockin_Api>.Text("type", "Type", c => c.clockin_type_name),
        EntityColumn<Clockin_Api>.Text("job", "Job", c => c.clockin_job_name),
        EntityColumn<Clockin_Api>.Text("started", "Started", c => c.clockin_started_local ?? VenueTime.Fmt(c.clockin_started)),
        EntityColumn<Clockin_Api>.Text("ended", "Ended", c => c.clockin_ended is null ? "Still clocked in" : c.clockin_ended_local ?? VenueTime.Fmt(c.clockin_ended)),
        EntityColumn<Clockin_Api>.Text("duration", "Duration", c => Duration(c.clockin_started, c.clockin_ended)),
    ];

    // Correcting times needs write access.
    private bool CanEdit => Session.CanWrite;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, "Clock In/Out History")));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "style", "padding:16px;");
        b.OpenComponent<AppBreadcrumbs>(5);
        b.AddComponentParameter(6, "Items", Crumbs.Clockins());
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
        b.AddAttribute(15, "ChildContent", (RenderFragment)(t => t.AddContent(16, "Clock In/Out History")));
        b.CloseComponent();
        b.CloseElement();

        if (!_needsLogin && Session.CanAccessAuditTrail)
        {
            b.OpenComponent<MudPaper>(17);
            b.AddComponentParameter(18, "Class", "pa-4 mb-3");
            b.AddComponentParameter(19, "Elevation", 1);
            b.AddAttribute(20, "ChildContent", (RenderFragment)RenderSearchBar);
            b.CloseComponent();
        }

        // One state is shown, in this order: loading, error, sign-in, no permission, the list.
        if (_loading)
        {
            b.OpenComponent<MudProgressLinear>(21);
            b.AddComponentParameter(22, "Indeterminate", true);
            b.CloseComponent();
        }
        else if (_error is not null)
        {
            b.OpenComponent<ApiErrorAlert>(23);
            b.AddComponentParameter(24, "Error", _error);
            b.AddComponentParameter(25, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            b.CloseComponent();
        }
        else if (_needsLogin)
        {
            b.OpenComponent<MudAlert>(26);
            b.AddComponentParameter(27, "Severity", Severity.Info);
            b.AddComponentParameter(28, "Variant", Variant.Outlined);
            b.AddComponentParameter(29, "Class", "mb-3");
            b.AddAttribute(30, "ChildContent", (RenderFragment)(t => t.AddContent(31, "Sign in to load this page.")));
            b.CloseComponent();
            b.OpenComponent<MudButton>(32);
            b.AddComponentParameter(33, "Variant", Variant.Filled);
            b.AddComponentParameter(34, "Color", Color.Primary);
            b.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            b.AddAttribute(36, "ChildContent", (RenderFragment)(t => t.AddContent(37, "Sign in")));
            b.CloseComponent();
        }
        else if (!Session.CanAccessAuditTrail)
        {
            b.OpenComponent<MudAlert>(38);
            b.AddComponentParameter(39, "Severity", Severity.Warning);
            b.AddComponentParameter(40, "Variant", Variant.Outlined);
            b.AddAttribute(41, "ChildContent", (RenderFragment)(t => t.AddContent(42, "You do not have permission to view this.")));
            b.CloseComponent();
        }
        else if (_result is not null)
        {
            RenderResults(b);
        }
        b.CloseElement();
    }

    private void RenderSearchBar(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(2, "style", "gap:12px;");

        b.OpenComponent<DateField>(3);
        b.AddComponentParameter(4, "Label", "From");
        b.AddComponentParameter(5, "Clearable", true);
        b.AddComponentParameter(6, "Margin", Margin.Dense);
        b.AddComponentParameter(7, "Value", _from);
        b.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { _from = v; _eod = null; }));
        b.CloseComponent();

        b.OpenComponent<DateField>(9);
        b.AddComponentParameter(10, "Label", "To");
        b.AddComponentParameter(11, "Clearable", true);
        b.AddComponentParameter(12, "Margin", Margin.Dense);
        b.AddComponentParameter(13, "Value", _to);
        b.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { _to = v; _eod = null; }));
        b.CloseComponent();

        b.OpenComponent<MudButton>(15);
        b.AddComponentParameter(16, "Variant", Variant.Filled);
        b.AddComponentParameter(17, "Color", Color.Primary);
        b.AddComponentParameter(18, "StartIcon", Icons.Material.Filled.Search);
        b.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(20, "Disabled", _loading);
        b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(23);
        b.AddComponentParameter(24, "Variant", Variant.Text);
        b.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _from = _to = null; _eod = null; return LoadAsync(0); }));
        b.AddComponentParameter(26, "Disabled", _loading);
        b.AddAttribute(27, "ChildContent", (RenderFragment)(t => t.AddContent(28, "Reset")));
        b.CloseComponent();
        b.CloseElement();
    }

    private void RenderResults(RenderTreeBuilder b)
    {
        var result = _result!;
        var of = _eod is { } e
            ? $" in EOD #{e.eod_nr} ({VenueTime.Fmt(e.eod_started)} – {VenueTime.Fmt(e.eod_ended, empty: "now")})"
            : "";
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.subtitle2);
        b.AddComponentParameter(2, "Class", "mb-2");
        b.AddAttribute(3, "ChildContent", (RenderFragment)(t =>
            t.AddContent(4, $"{result.TotalCount} clock-in{(result.TotalCount == 1 ? "" : "s")}{of}")));
        b.CloseComponent();
        if (result.Items is not { Count: > 0 }) return;

        b.OpenComponent<EntityPager>(5);
        b.AddComponentParameter(6, "PageIndex", result.PageIndex);
        b.AddComponentParameter(7, "PageSize", _pageSize);
        b.AddComponentParameter(8, "TotalCount", result.TotalCount);
        b.AddComponentParameter(9, "Disabled", _loading);
        b.AddComponentParameter(10, "ShowPageSize", true);
        b.AddComponentParameter(11, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        b.AddComponentParameter(12, "PageSizeChanged", EventCallback.Factory.Create<int>(this, size => { _pageSize = size; return LoadAsync(0); }));
        b.CloseComponent();

        b.OpenComponent<EntityGrid<Clockin_Api>>(13);
        b.AddComponentParameter(14, "Items", result.Items);
        b.AddComponentParameter(15, "Columns", Columns);
        b.AddComponentParameter(16, "RowClick", EventCallback.Factory.Create<Clockin_Api>(this, OpenTimes));
        b.AddComponentParameter(17, "RowClickEnabled", CanEdit);
        b.CloseComponent();

        b.OpenComponent<EntityPager>(18);
        b.AddComponentParameter(19, "PageIndex", result.PageIndex);
        b.AddComponentParameter(20, "PageSize", _pageSize);
        b.AddComponentParameter(21, "TotalCount", result.TotalCount);
        b.AddComponentParameter(22, "Disabled", _loading);
        b.AddComponentParameter(23, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        b.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        if (EodId is { } eodId && !string.IsNullOrEmpty(Api.BearerToken))
        {
            // EOD History lists the newest EODs; the one it links to is among them.
            var eods = await Api.GetEodsAsync(new EntityListRequest_Api { SortBy = "eod_nr", SortDesc = true, PageSize = EodFind.PickerCap });
            _eod = eods.Value?.Items?.FirstOrDefault(x => x.eod_id == eodId);
            if (_eod is null)
            {
                _error = eods.Success ? "This EOD isn't among the latest ones." : eods.Error ?? "Couldn't load the EOD.";
                return;
            }
        }
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true; _result = null; _error = null;
            return;
        }
        _needsLogin = false;
        _loading = true; _error = null; StateHasChanged();
        var res = await Api.GetClockinsAsync(new ClockinListRequest_Api
        {
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            FromDate = _eod is { } e ? VenueTime.FromUnix(e.eod_started) : _from,
            // An EOD still open runs up to now.
            ToDate = _eod is { } f ? VenueTime.FromUnix(f.eod_ended) : _to,
        });
        if (res.Success && res.Value is not null) _result = res.Value;
        else _error = res.Error ?? "Couldn't load the clock-ins.";
        _loading = false; StateHasChanged();
    }

    private async Task OpenTimes(Clockin_Api c)
    {
        var dialog = await Dialog.ShowAsync<ClockinTimesDialog>("Edit clock-in times",
            new DialogParameters<ClockinTimesDialog> { { x => x.Clockin, c } },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        if (await dialog.Result is { Canceled: false })
        {
            Snackbar.Add("Clock-in times changed.", Severity.Success);
            await LoadAsync(_result?.PageIndex ?? 0);
        }
    }

    /// <summary>"8h 05m"; empty while still clocked in.</summary>
    private static string Duration(ulong? start, ulong? end) =>
        start is { } s && end is { } e && e >= s ? $"{(e - s) / 3600}h {(e - s) % 3600 / 60:00}m" : "";
}
