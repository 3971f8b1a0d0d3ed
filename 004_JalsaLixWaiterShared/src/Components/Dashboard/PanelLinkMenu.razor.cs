using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The "View all" menu on every dashboard panel. It shows the panel's hint, then whichever links
/// the panel type earns - see <see cref="PanelLinks"/>.
///
/// <para>The links are built when the menu is opened, not on render, because the checks behind
/// them (the recent EODs and the venue's day start) are API calls.</para>
///
/// <para>Mirrors <c>NotificationBell</c>: the popover is anchored to the button's right edge, and
/// one mobile override keeps it from escaping the left edge of a narrow phone.</para>
/// </summary>
public class PanelLinkMenu : ComponentBase
{
    /// <summary>The report type of the Sales Summary report.</summary>
    private const int SalesSummaryReportType = 20;

    /// <summary>The panel's own configuration - which destinations it offers depends on its type.</summary>
    [Parameter] public DashboardPanel Config { get; set; } = default!;

    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] JalsaLixApi Api { get; set; } = default!;

    private IReadOnlyList<PanelLink> _links = [];
    private Eods_Api? _current;
    private bool _finding;
    private bool _busy;

    /// <summary>On every open, the links are first built synchronously from the day start the API
    /// already knows. When the panel type needs the recent EODs, or the day start is not yet known,
    /// they are then fetched and the links rebuilt.</summary>
    private async Task OnOpenChangedAsync(bool open)
    {
        if (!open) return;

        _current = null;
        _links = Build(_current, null, Api.DayStart);

        // Nothing to fetch: this panel type has no EOD links, and the day start is already known.
        if (!PanelLinks.NeedsEod(Config.Type) && Api.DayStart is not null) return;

        // The "Finding" row shows only when EODs are fetched, not for a day-start read alone.
        _finding = PanelLinks.NeedsEod(Config.Type);
        // Renders the synchronous links and the "Finding" row before the first await.
        StateHasChanged();
        try
        {
            // Started before the EOD call so both requests run together; reuses the known day
            // start instead of asking again.
            var dayStartTask = Api.DayStart is null
                ? Api.GetDayStartAsync()
                : Task.FromResult<TimeSpan?>(Api.DayStart);
            List<Eods_Api>? eods = null;
            if (PanelLinks.NeedsEod(Config.Type))
            {
                // The seven most recent EODs; the code takes the first as current and the second
                // as previous.
                var result = await Api.GetLastEodsAsync(7);
                // A failed call is treated like no EODs, and the links are still rebuilt with the
                // day start.
                eods = result.Success ? result.Value : null;
            }
            // Its own try: a failed day-start read only leaves the day start unknown.
            TimeSpan? dayStart;
            // An exception from the day-start task surfaces only when it is awaited, so it is
            // caught here, not by the outer catch.
            try { dayStart = await dayStartTask; } catch { dayStart = null; }
            // Kept so OpenAsync can put the same EOD's day into the Sales Summary deep link.
            _current = eods?.ElementAtOrDefault(0);
            _links = Build(_current, eods?.ElementAtOrDefault(1), dayStart, eods);
        }
        catch
        {
            // The links built from the known day start stay.
        }
        finally
        {
            // Cleared on every path so the "Finding" row never sticks after a failure.
            _finding = false;
        }
    }

    /// <summary>
    /// The business day comes from venue time and the day start; with a null day start, that
    /// reading is left to PanelLinks.BusinessDay.
    /// </summary>
    private IReadOnlyList<PanelLink> Build(
        Eods_Api? current, Eods_Api? previous, TimeSpan? dayStart, IReadOnlyList<Eods_Api>? recent = null) =>
        PanelLinks.For(Config, current, previous,
            PanelLinks.BusinessDay(VenueTime.Now, dayStart), dayStart, recent);

    /// <summary>Navigate to the link, or, for links that need the Sales Summary report, look up its
    /// report id and deep-link straight to it.
    /// Best-effort: if the report-sets call fails or finds no such report, falls back to the link's
    /// own href.</summary>
    async Task OpenAsync(PanelLink link)
    {
        if (!link.NeedsSalesSummaryReport)
        {
            Nav.NavigateTo(link.Href);
            return;
        }

        // Disables the button and relabels it while the report sets load, which blocks a second
        // click.
        _busy = true;
        try
        {
            var result = await Api.GetReportSetsAsync();
            // The first report of the Sales Summary type across all sets wins; sets or report
            // lists that are null count as empty.
            var report = result.Success
                ? result.Value?.Items?
                    .SelectMany(s => s.reportset_reports ?? [])
                    .FirstOrDefault(r => r.report_type == SalesSummaryReportType)
                : null;
            // Rebuilt here instead of navigating the static href, because sets need the day.
            Nav.NavigateTo(report is not null ? PanelLinks.SalesSummarySetsHref(report.report_id, _current) : link.Href);
        }
        catch
        {
            // Any failure still navigates, to the link's own href, so a click is never lost.
            Nav.NavigateTo(link.Href);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>The menu button is labelled by <see cref="DashboardPanelCard.ViewAllLabel"/>.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudMenu>(0);
        __builder.AddComponentParameter(1, "Label", _busy ? "Opening…" : DashboardPanelCard.ViewAllLabel(Config.Type));
        __builder.AddComponentParameter(2, "EndIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>");
        __builder.AddComponentParameter(3, "Variant", Variant.Text);
        __builder.AddComponentParameter(4, "Color", Color.Primary);
        __builder.AddComponentParameter(5, "Size", Size.Small);
        __builder.AddComponentParameter(6, "Dense", true);
        // Disabled while the report is being looked up.
        __builder.AddComponentParameter(7, "Disabled", _busy);
        // The popover's right edge follows the button's - both right-hand anchors - see
        // NotificationBell, the precedent.
        __builder.AddComponentParameter(8, "AnchorOrigin", (Origin?)Origin.BottomRight);
        // Paired with the bottom-right anchor, the popover opens below the button with their right
        // edges lined up.
        __builder.AddComponentParameter(9, "TransformOrigin", Origin.TopRight);
        // The class the mobile style rule below targets; the two must keep the same name.
        __builder.AddComponentParameter(10, "PopoverClass", "panel-links-list");
        __builder.AddComponentParameter(11, "OpenChanged", EventCallback.Factory.Create<bool>(this, OnOpenChangedAsync));
        __builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenElement(13, "div");
            __builder2.AddAttribute(14, "class", "px-4 pt-2 pb-1");
            __builder2.AddAttribute(15, "style", "max-width:280px;");
            __builder2.OpenComponent<MudText>(16);
            __builder2.AddComponentParameter(17, "Typo", Typo.caption);
            __builder2.AddComponentParameter(18, "Style", "opacity:0.7; display:block;");
            __builder2.AddAttribute(19, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddContent(20, DashboardPanelCard.ViewAllHint(Config.Type));
            }
            ));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(21, "\r\n    ");
            __builder2.OpenComponent<MudDivider>(22);
            __builder2.CloseComponent();
            if (_finding)
            {
                __builder2.OpenComponent<MudMenuItem>(23);
                __builder2.AddComponentParameter(24, "Disabled", true);
                __builder2.AddAttribute(25, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(26, "Finding this EOD…");
                }
                ));
                __builder2.CloseComponent();
            }
            foreach (var entry in _links)
            {
                // A local copy per iteration, so each click handler keeps its own link.
                var link = entry;
                // A divider before every Choose link sets it apart from the links above it.
                if (link.Kind == PanelLinkKind.Choose)
                {
                    __builder2.OpenComponent<MudDivider>(27);
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent<MudMenuItem>(28);
                // The handler is async, so a failed report lookup falls back inside OpenAsync and
                // does not reach the menu.
                __builder2.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(link)));
                __builder2.AddAttribute(30, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddContent(31, link.Label);
                    if (link.Caption is not null)
                    {
                        __builder3.OpenElement(32, "div");
                        __builder3.AddAttribute(33, "style", "font-size:.7rem; font-weight:400; opacity:.6;");
                        __builder3.AddContent(34, link.Caption);
                        __builder3.CloseElement();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(35, "\r\n\r\n");
        __builder.AddMarkupContent(36, "<style>\r\n    /* NotificationBell's rule: a popover anchored to a right-hand button is never shifted sideways,\r\n       so on a phone it would run off the left edge. Below 600px it spans the screen, 8px in. */\r\n    @media (max-width: 599.98px) {\r\n        .panel-links-list { left: 8px !important; right: 8px; }\r\n    }\r\n</style>");
    }
}
