/*
 * Lists the selected site's cash-ups as tappable cards in a ReportList. It loads up to 500 per
 * page through GetCashupsSummaryAsync and sorts them on the client, highest cash-up number first.
 * One component serves two routes, and IsClassic reads the URL each time to choose the page name,
 * the breadcrumbs and where a card leads. A user without report permission sees a warning instead
 * of the list. A visitor with no site selected is sent to the site picker during initialization.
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

/// <summary>
/// The drawer cash-ups, newest first, one card each with its figures; a card opens the cash-up's
/// report, or on the classic route (<c>/reports/classic/cashups</c>) its classic hub. The cash-up
/// twin of <see cref="EodsSummary"/>.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/cashups")]
[Route("/reports/classic/cashups")]
public class CashupsSummary : ComponentBase
{
    /// <summary>
    /// SVG markup handed directly to MudIcon as each card's trailing icon.
    /// </summary>
    private const string ChevronRightIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Set by the component-reference capture in BuildRenderTree so the header's Refresh button can
    /// ask the list to reload. It is null until the list has rendered, and during that time the
    /// refresh handler returns a completed task and does nothing.
    /// </summary>
    private ReportList<Cashups_Api>? _list;

    /// <summary>Read from the current URL on every access, so it always matches the route shown.</summary>
    private bool IsClassic => Nav.ToBaseRelativePath(Nav.Uri)
        .StartsWith("reports/classic/", StringComparison.OrdinalIgnoreCase);

    private string PageName => IsClassic ? "Cashup Summary" : "Cashups Summary";

    /// <summary>
    /// On the normal route a card opens the page CashupRoutes.Href builds for the cash-up. On the
    /// classic route it opens the classic hub scoped to the cash-up's id and number.
    /// </summary>
    private void Open(Cashups_Api cashup)
    {
        if (!IsClassic) { Nav.NavigateTo(CashupRoutes.Href(cashup)); return; }
        // The classic hub shows the row it was opened from without looking it up again.
        ClassicRoutes.Remember(cashup);
        Nav.NavigateTo(new ClassicRoutes.Scope(ClassicRoutes.ScopeKind.Cashup, cashup.cashup_id, cashup.cashup_nr, null, null).HubHref());
    }

    /// <summary>
    /// Each option pairs a label with a sort key, and the list applies them on the client. A
    /// cash-up with no EOD number sorts as 0, so when sorted descending those rows come last.
    /// Option 0, the cash-up number, is the default set in BuildRenderTree.
    /// </summary>
    private static readonly ClientSortOption<Cashups_Api>[] _sortOptions =
    [
        new("Cash-up #",     c => c.cashup_nr),
        new("EOD #",         c => c.cashup_eod_nr ?? 0),
        new("Sales (Total)", c => c.total_brutto),
        new("Guests",        c => c.total_guest_qty),
        new("Orders",        c => c.total_receipts_qty),
    ];

    /// <summary>
    /// With no site selected there is nothing to list, so the page moves on to the site picker.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!Api.IsSiteSelected)
            Nav.NavigateTo("sites");
    }

    /// <summary>'C' is closed (counted); anything else is still open.</summary>
    private static bool IsClosed(Cashups_Api c) => string.Equals(c.cashup_status, "C", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Formats a Unix-seconds value with the "g" format through VenueTime.Fmt, with "---" as the
    /// text for a missing time. It is used for the checked-out and counted captions.
    /// </summary>
    private static string FormatUnix(ulong? unixSeconds) => VenueTime.Fmt(unixSeconds, "g", "---");

    /// <summary>
    /// Builds the page title, breadcrumbs and a header row (back button, page name, refresh), then
    /// either the permission warning or the list. The sequence numbers are fixed per call site so
    /// the renderer can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, PageName)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "report-page");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items",
            IsClassic ? Crumbs.Classic(PageName, Array.Empty<BreadcrumbItem>()) : Crumbs.Cashups());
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
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, PageName)));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(17);
        builder.AddComponentParameter(18, "Icon", Icons.Material.Filled.Refresh);
        builder.AddComponentParameter(19, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => _list?.ReloadAsync() ?? Task.CompletedTask));
        builder.AddComponentParameter(20, "aria-label", "Refresh");
        builder.CloseComponent();

        builder.CloseElement();

        // The header still renders without report permission; only the list is replaced by the
        // warning.
        if (!Session.CanViewReports)
        {
            builder.OpenComponent<MudAlert>(21);
            builder.AddComponentParameter(22, "Severity", Severity.Warning);
            builder.AddComponentParameter(23, "Variant", Variant.Outlined);
            builder.AddAttribute(24, "ChildContent",
                (RenderFragment)(b => b.AddContent(25, "You do not have permission to view reports.")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ReportList<Cashups_Api>>(26);
            builder.AddComponentParameter(27, "EmptyText", "No cash-ups to show.");
            builder.AddComponentParameter(28, "PageSize", 500);
            builder.AddComponentParameter(29, "ClientSortOptions", (IReadOnlyList<ClientSortOption<Cashups_Api>>)_sortOptions);
            // The highest cash-up number first.
            builder.AddComponentParameter(30, "DefaultClientSortIndex", 0);
            builder.AddComponentParameter(31, "DefaultDescending", true);
            // ReportList passes a page index, page size and sort text, and the API expects an
            // offset. For example, page 2 at size 500 asks for rows starting at 1000. The last
            // argument is left at its default.
            builder.AddComponentParameter(32, "Loader",
                new Func<int, int, string, Task<ApiResult<List<Cashups_Api>>>>(
                    (pageIdx, pageSize, sort) => Api.GetCashupsSummaryAsync(pageIdx * pageSize, pageSize, sort, default)));
            // Each loaded cash-up becomes one card drawn by RenderRow.
            builder.AddAttribute(33, "Row", (RenderFragment<Cashups_Api>)(cashup => b => RenderRow(b, cashup)));
            // Keeps a handle on the rendered list for the Refresh button.
            builder.AddComponentReferenceCapture(34, value => _list = (ReportList<Cashups_Api>)value);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// One card per cash-up, and a click anywhere on the paper calls Open. The card shows a heading
    /// with a status chip and chevron, three caption lines, then a wrapping row of totals.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, Cashups_Api cashup)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 report-card--tappable");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddComponentParameter(3, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(cashup)));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "d-flex align-center mb-1");
            b.AddAttribute(7, "style", "gap:8px;");

            b.OpenComponent<MudText>(8);
            b.AddComponentParameter(9, "Typo", Typo.subtitle1);
            b.AddComponentParameter(10, "Class", "flex-grow-1");
            b.AddAttribute(11, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(12, "Cash-up #");
                t.AddContent(13, cashup.cashup_nr);
                // The name is added only when it has visible text, so an unnamed cash-up reads
                // just "Cash-up #12".
                if (!string.IsNullOrWhiteSpace(cashup.cashup_name)) t.AddContent(14, " · " + cashup.cashup_name);
            }));
            b.CloseComponent();

            b.OpenComponent<MudChip<string>>(15);
            b.AddComponentParameter(16, "Size", (Size?)Size.Small);
            // A status of "C" in any letter case gives a default-coloured "closed" chip. Any other
            // status, including null, gives a success-coloured "open" chip.
            b.AddComponentParameter(17, "Color", (Color?)(IsClosed(cashup) ? Color.Default : Color.Success));
            b.AddAttribute(18, "ChildContent", (RenderFragment)(t => t.AddContent(19, IsClosed(cashup) ? "closed" : "open")));
            b.CloseComponent();

            b.OpenComponent<MudIcon>(20);
            b.AddComponentParameter(21, "Icon", ChevronRightIcon);
            b.AddComponentParameter(22, "Size", Size.Small);
            b.CloseComponent();

            b.CloseElement();

            // For example, EOD number 7 with no creator gives "EOD #7 · Created by ---". With no
            // EOD number the "EOD #… · " prefix is dropped.
            Caption(b, 23, (cashup.cashup_eod_nr is { } eod ? $"EOD #{eod} · " : "") + "Created by " + (cashup.cashup_created_by ?? "---"));
            Caption(b, 24, "Checked out: " + FormatUnix(cashup.cashup_checkedout));
            Caption(b, 25, "Counted: " + FormatUnix(cashup.cashup_counted));

            b.OpenElement(26, "div");
            b.AddAttribute(27, "class", "report-stats mt-2 d-flex flex-wrap");
            b.AddAttribute(28, "style", "gap:4px 16px;");
            // N2 uses the current culture's group separator and two decimals. In en-US, 1234.5
            // becomes "1,234.50", and the per-guest and per-order figures are formatted the same
            // way.
            Stat(b, 29, "Sales (Total)", cashup.total_brutto.ToString("N2"));
            Stat(b, 30, "Guests", cashup.total_guest_qty.ToString());
            Stat(b, 31, "Orders", cashup.total_receipts_qty.ToString());
            Stat(b, 32, "Per guest", cashup.total_brutto_per_guest.ToString("N2"));
            Stat(b, 33, "Per order", cashup.total_brutto_per_receipt.ToString("N2"));
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a region so the inner sequence numbers 0–4 can repeat on every call without clashing.
    /// The caller gives each caption its own outer number (23, 24, 25).
    /// </summary>
    private static void Caption(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.caption);
        builder.AddComponentParameter(2, "Style", "display:block; opacity:0.7;");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same region pattern as Caption so each stat can reuse sequences 0–6. The label gets
    /// a trailing space so it doesn't run into the value.
    /// </summary>
    private static void Stat(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddAttribute(2, "class", "report-stats__label");
        builder.AddContent(3, label + " ");
        builder.CloseElement();
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "report-stats__val");
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
