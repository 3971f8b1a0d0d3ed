/*
 * Renders a list of EOD records that can be reached under two routes, and the URL prefix decides
 * the page title, the breadcrumbs and where tapping a record leads. The render tree is built by
 * hand: a header with back and refresh buttons, then either a permission warning or a ReportList
 * whose Loader turns a page index and page size into an offset request to the API. RenderRow draws
 * each record as a tappable card, and RenderStat emits its label and value pairs. The list
 * instance is captured after creation so the refresh button can reload it. On initialization the
 * page redirects to site selection when the API has no site chosen.
 */
using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

[Layout(typeof(LoginLayout))]
[Route("/reports/eods")]
[Route("/reports/classic/eods")]
public class EodsSummary : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this class opens itself, but not to
    /// components, so all of those elements carry the same marker. It is a constant because the
    /// static RenderStat needs it too.
    /// </summary>
    private const string ScopeId = "b-ito7us4eol";

    /// <summary>
    /// Raw SVG markup passed as the refresh button's Icon.
    /// </summary>
    private const string RefreshIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// Raw SVG markup for the chevron shown at the right of each card.
    /// </summary>
    private const string ChevronRightIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Set by the reference capture once the list is rendered. It stays null while the permission
    /// warning is shown, so Refresh must tolerate null.
    /// </summary>
    private ReportList<Eods_Api>? _list;

    /// <summary>
    /// Worked out from the current URL each time it is read, ignoring case. For example,
    /// "reports/classic/eods" yields true and "reports/eods" yields false.
    /// </summary>
    private bool IsClassic => Nav.ToBaseRelativePath(Nav.Uri)
        .StartsWith("reports/classic/", StringComparison.OrdinalIgnoreCase);

    private string PageName => IsClassic ? "Sales Summary" : "EOD Sales Summary";

    private void Open(Eods_Api eod)
    {
        // In the non-classic route, the detail link alone carries the EOD.
        if (!IsClassic) { Nav.NavigateTo(EodRoutes.DetailHref(eod)); return; }
        // /reports/classic/eods carries no query params, so the hub needs the
        // eod passed ambiently.
        ClassicRoutes.Remember(eod);
        Nav.NavigateTo(ClassicRoutes.EodHub(eod));
    }

    /// <summary>
    /// Shared by all instances. Index 0 (EOD #) is the default through DefaultClientSortIndex, and
    /// with DefaultDescending the highest number comes first.
    /// </summary>
    private static readonly ClientSortOption<Eods_Api>[] _sortOptions =
    [
        new("EOD #",         e => e.eod_nr),
        new("Date",          e => e.eod_started),
        new("Sales (Total)",  e => e.total_brutto),
        new("Sales (Closed)", e => e.total_brutto_closed),
        new("Guests",        e => e.total_guest_qty),
        new("Orders",        e => e.total_receipts_qty),
    ];

    protected override void OnInitialized()
    {
        // The relative "sites" resolves against the app's base URI.
        if (!Api.IsSiteSelected)
            Nav.NavigateTo("sites");
    }

    /// <summary>
    /// The comparison ignores case, so "Closed" also matches. A null or any other status counts as
    /// not closed.
    /// </summary>
    private static bool IsClosed(Eods_Api eod)
        => string.Equals(eod.eod_status, "closed", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Delegates to VenueTime.Fmt with the "g" pattern and "—" as its alternate text. How the
    /// seconds become local time is decided there.
    /// </summary>
    private static string FormatUnix(ulong unixSeconds) => VenueTime.Fmt(unixSeconds, "g", "—");

    /// <summary>
    /// Sequence numbers must stay constant per call site, including those inside child-content
    /// lambdas, so the renderer can match frames between renders. Any renumbering must keep them
    /// fixed and unique within each builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, PageName)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "report-page");
        builder.AddAttribute(5, ScopeId);

        builder.OpenComponent<AppBreadcrumbs>(6);
        // Classic pages get a crumb built from the page name with no extra items. The other route
        // uses the fixed EOD crumbs.
        builder.AddComponentParameter(7, "Items",
            IsClassic ? Crumbs.Classic(PageName, Array.Empty<BreadcrumbItem>()) : Crumbs.Eods());
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex align-center mb-3");
        builder.AddAttribute(10, "style", "gap:8px;");
        builder.AddAttribute(11, ScopeId);

        builder.OpenComponent<BackButton>(12);
        builder.AddComponentParameter(13, "IconOnly", true);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.h6);
        builder.AddComponentParameter(16, "Class", "flex-grow-1");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(18, PageName)));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(19);
        builder.AddComponentParameter(20, "Icon", RefreshIcon);
        // Before the list exists, or when it is not rendered, the handler returns a completed
        // task, so a click does nothing.
        builder.AddComponentParameter(21, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this,
                () => _list?.ReloadAsync() ?? Task.CompletedTask));
        builder.AddComponentParameter(22, "aria-label", "Refresh");
        builder.CloseComponent();

        builder.CloseElement();

        // Without report permission only the warning renders, so no loader runs and no reference
        // is captured.
        if (!Session.CanViewReports)
        {
            builder.OpenComponent<MudAlert>(23);
            builder.AddComponentParameter(24, "Severity", Severity.Warning);
            builder.AddComponentParameter(25, "Variant", Variant.Outlined);
            builder.AddAttribute(26, "ChildContent",
                (RenderFragment)(b => b.AddContent(27, "You do not have permission to view reports.")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ReportList<Eods_Api>>(28);
            builder.AddComponentParameter(29, "EmptyText", "No EODs to show.");
            builder.AddComponentParameter(30, "PageSize", 500);
            builder.AddComponentParameter(31, "ClientSortOptions", (IReadOnlyList<ClientSortOption<Eods_Api>>)_sortOptions);
            builder.AddComponentParameter(32, "DefaultClientSortIndex", 0);
            builder.AddComponentParameter(33, "DefaultDescending", true);
            // Converts the page index to a row offset. For example, page 2 at size 500 requests
            // offset 1000 and count 500. The sort string passes through unchanged, and no
            // cancellation token is supplied.
            builder.AddComponentParameter(34, "Loader",
                new Func<int, int, string, Task<ApiResult<List<Eods_Api>>>>(
                    (pageIdx, pageSize, sort) => Api.GetEodsSummaryAsync(pageIdx * pageSize, pageSize, sort, default)));
            // Each item becomes a fragment that draws its card through RenderRow.
            builder.AddAttribute(35, "Row", (RenderFragment<Eods_Api>)(eod => b => RenderRow(b, eod)));
            // The capture runs when ReportList is created, so _list is still null while this
            // method runs for the first time.
            builder.AddComponentReferenceCapture(36, value => _list = (ReportList<Eods_Api>)value);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one card. The whole card is clickable and hands the captured record to Open.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, Eods_Api eod)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 report-card--tappable");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddComponentParameter(3, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(eod)));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "d-flex align-center mb-1");
            b.AddAttribute(7, "style", "gap:8px;");
            b.AddAttribute(8, ScopeId);

            b.OpenComponent<MudText>(9);
            b.AddComponentParameter(10, "Typo", Typo.subtitle1);
            b.AddComponentParameter(11, "Class", "flex-grow-1");
            b.AddAttribute(12, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(13, "EOD #");
                t.AddContent(14, eod.eod_nr);
            }));
            b.CloseComponent();

            b.OpenComponent<MudChip<string>>(15);
            b.AddComponentParameter(16, "Size", (Size?)Size.Small);
            // Closed records get the default colour and all others get Success.
            b.AddComponentParameter(17, "Color", (Color?)(IsClosed(eod) ? Color.Default : Color.Success));
            b.AddAttribute(18, "ChildContent", (RenderFragment)(t => t.AddContent(19, eod.eod_status)));
            b.CloseComponent();

            b.OpenComponent<MudIcon>(20);
            b.AddComponentParameter(21, "Icon", ChevronRightIcon);
            b.AddComponentParameter(22, "Size", Size.Small);
            b.CloseComponent();

            b.CloseElement();

            b.OpenComponent<MudText>(23);
            b.AddComponentParameter(24, "Typo", Typo.caption);
            b.AddComponentParameter(25, "Style", "display:block; opacity:0.7;");
            b.AddAttribute(26, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(27, "Open: ");
                t.AddContent(28, FormatUnix(eod.eod_started));
            }));
            b.CloseComponent();

            b.OpenComponent<MudText>(29);
            b.AddComponentParameter(30, "Typo", Typo.caption);
            b.AddComponentParameter(31, "Style", "display:block; opacity:0.7;");
            b.AddAttribute(32, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(33, "Closed: ");
                // eod_ended is nullable. An EOD with no end time shows "---" without calling
                // FormatUnix.
                t.AddContent(34, eod.eod_ended is { } ended ? FormatUnix(ended) : "---");
            }));
            b.CloseComponent();

            b.OpenElement(35, "div");
            b.AddAttribute(36, "class", "report-stats mt-2");
            b.AddAttribute(37, ScopeId);

            // Each RenderStat call reuses sequence numbers 0–9, so every call sits in its own
            // region. Without regions, the six stats would share sequence numbers and confuse the
            // diff.
            b.OpenRegion(38);
            // "N2" gives two decimals with group separators for the current culture. For example,
            // 1234.5 becomes "1,234.50" under en-US.
            RenderStat(b, "Sales (Total)", eod.total_brutto.ToString("N2"));
            b.CloseRegion();

            b.OpenRegion(39);
            RenderStat(b, "Sales (Closed)", eod.total_brutto_closed.ToString("N2"));
            b.CloseRegion();

            b.OpenRegion(40);
            // Counts use plain ToString with no format.
            RenderStat(b, "Guests", eod.total_guest_qty.ToString());
            b.CloseRegion();

            b.OpenRegion(41);
            RenderStat(b, "Orders", eod.total_receipts_qty.ToString());
            b.CloseRegion();

            b.OpenRegion(42);
            // Per-guest and per-order values are read from the record, not computed here.
            RenderStat(b, "Per guest", eod.total_brutto_per_guest.ToString("N2"));
            b.CloseRegion();

            b.OpenRegion(43);
            RenderStat(b, "Per order", eod.total_brutto_per_receipt.ToString("N2"));
            b.CloseRegion();

            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a div holding a label span and then a value span. Its sequence numbers start at 0 and
    /// rely on the caller's region to stay distinct.
    /// </summary>
    private static void RenderStat(RenderTreeBuilder builder, string label, string value)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, ScopeId);

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "report-stats__label");
        builder.AddAttribute(4, ScopeId);
        builder.AddContent(5, label);
        builder.CloseElement();

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "report-stats__val");
        builder.AddAttribute(8, ScopeId);
        builder.AddContent(9, value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
