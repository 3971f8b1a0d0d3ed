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
public class Clockins : ListPageFrame<Clockin_Api>
{
    /// <summary>The EOD whose time window the list starts narrowed to.</summary>
    [SupplyParameterFromQuery(Name = "eod")] public Guid? EodId { get; set; }

    private DateTime? _from, _to;
    // The EOD window in force; a date picked by hand replaces it.
    private Eod_Api? _eod;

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

    protected override string Title => "Clock In/Out History";
    protected override List<BreadcrumbItem> Trail => Crumbs.Clockins();
    protected override bool CanView => Session.CanAccessAuditTrail;
    protected override string LoadError => "Couldn't load the clock-ins.";
    protected override int FirstPageSize => 50;

    protected override void RenderSearchBar(RenderTreeBuilder b)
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
        b.AddComponentParameter(20, "Disabled", Loading);
        b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(23);
        b.AddComponentParameter(24, "Variant", Variant.Text);
        b.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _from = _to = null; _eod = null; return LoadAsync(0); }));
        b.AddComponentParameter(26, "Disabled", Loading);
        b.AddAttribute(27, "ChildContent", (RenderFragment)(t => t.AddContent(28, "Reset")));
        b.CloseComponent();
        b.CloseElement();
    }

    protected override void RenderResults(RenderTreeBuilder b, PagedResult_Api<Clockin_Api> result)
    {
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

        RenderPager(b, 5, result, top: true);

        b.OpenComponent<EntityGrid<Clockin_Api>>(13);
        b.AddComponentParameter(14, "Items", result.Items);
        b.AddComponentParameter(15, "Columns", Columns);
        b.AddComponentParameter(16, "RowClick", EventCallback.Factory.Create<Clockin_Api>(this, OpenTimes));
        b.AddComponentParameter(17, "RowClickEnabled", CanEdit);
        b.CloseComponent();

        RenderPager(b, 18, result, top: false);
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
                Error = eods.Success ? "This EOD isn't among the latest ones." : eods.Error ?? "Couldn't load the EOD.";
                return;
            }
        }
        await LoadAsync(0);
    }

    protected override Task<ApiResult<PagedResult_Api<Clockin_Api>>> FetchAsync(int pageIndex, int pageSize)
        => Api.GetClockinsAsync(new ClockinListRequest_Api
        {
            PageIndex = pageIndex,
            PageSize = pageSize,
            FromDate = _eod is { } e ? VenueTime.FromUnix(e.eod_started) : _from,
            // An EOD still open runs up to now.
            ToDate = _eod is { } f ? VenueTime.FromUnix(f.eod_ended) : _to,
        });

    private async Task OpenTimes(Clockin_Api c)
    {
        var dialog = await Dialog.ShowAsync<ClockinTimesDialog>("Edit clock-in times",
            new DialogParameters<ClockinTimesDialog> { { x => x.Clockin, c } },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        if (await dialog.Result is { Canceled: false })
        {
            Snackbar.Add("Clock-in times changed.", Severity.Success);
            await ReloadAsync();
        }
    }

    /// <summary>"8h 05m"; empty while still clocked in.</summary>
    private static string Duration(ulong? start, ulong? end) =>
        start is { } s && end is { } e && e >= s ? $"{(e - s) / 3600}h {(e - s) % 3600 / 60:00}m" : "";
}
