/*
 * Fetches the most recent end-of-day records, newest first, and renders them inside a PanelBody
 * wrapper that receives the base class's Loaded, Error, Status and Fetched state and a retry
 * callback. LoadAsync fills three fields in one pass: the record list, the chart labels and the
 * chart series. The render methods only read those fields. When Rows is 0 the panel shows a KPI
 * strip for the latest record. Otherwise it shows one clickable card per record, optionally
 * followed by a bar chart of totals. The panel's ReloadKey is FetchCount.
 */
using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

public class RecentEodsPanel : DashboardPanelBase
{
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Kept in the fetched order (eod_nr descending), so index 0 is always the latest EOD; the KPI
    /// branch depends on this.
    /// </summary>
    List<Eods_Api> _eods = new();
    string[] _chartLabels = Array.Empty<string>();
    List<ChartSeries<double>> _chartSeries = new();

    /// <summary>
    /// An explicit config value wins, and a null falls back to the size default. It is never true
    /// when Rows is 0, because that mode renders KPIs only.
    /// </summary>
    bool ShowChart => (Config.ShowChart ?? PanelMetrics.DefaultChart(Config.Size)) && Rows > 0;
    /// <summary>
    /// At least 1, so the KPI mode (Rows 0) still fetches the latest EOD: Rows 0 gives 1, Rows 5
    /// gives 5.
    /// </summary>
    int FetchCount => Math.Max(Rows, 1);

    protected override object ReloadKey => FetchCount;

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // On a null result the method returns before touching any field, so previously loaded data
        // stays in place and Ok is not called.
        var data = await FetchAsync(Api.GetEodsSummaryAsync(0, FetchCount, "eod_nr_DESC", ct));
        if (data is null) return;
        _eods = data.ToList();

        // chart wants oldest → newest
        var chronological = _eods.AsEnumerable().Reverse().ToList();
        _chartLabels = chronological.Select(e => $"#{e.eod_nr}").ToArray();
        _chartSeries = new List<ChartSeries<double>>
        {
            new()
            {
                Name = "EOD total",
                Data = chronological.Select(e => (double)e.total_brutto).ToArray()
            }
        };
        // Called only after the list, labels and series are all assigned, so a render never mixes
        // old chart data with new rows.
        Ok();
    }

    static string FormatUnix(ulong s) => VenueTime.Fmt(s, "g", "—");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        // PanelBody's retry button is wired to the base class's RetryAsync.
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "recent EODs");
        // The cast turns the method group into a RenderFragment, so PanelBody renders it as its
        // child content.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    void RenderContent(RenderTreeBuilder b)
    {
        // Checked first so the KPI branch below can index _eods[0] without going out of range.
        if (_eods.Count == 0)
        {
            b.OpenComponent<MudAlert>(8);
            b.AddComponentParameter(9, "Severity", Severity.Info);
            b.AddComponentParameter(10, "Variant", Variant.Outlined);
            b.AddComponentParameter(11, "ChildContent", (RenderFragment)(c => c.AddContent(12, "No EODs to show.")));
            b.CloseComponent();
            return;
        }

        // Compact mode shows the latest EOD's total, closed total and order count as three KPI
        // tiles instead of cards.
        if (Rows == 0)
        {
            var latest = _eods[0];
            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "kpi-row");

            b.OpenElement(15, "div");
            b.AddAttribute(16, "class", "kpi");
            b.OpenElement(17, "span");
            b.AddAttribute(18, "class", "kpi__value");
            b.AddContent(19, latest.total_brutto.ToString("N2"));
            b.CloseElement();
            b.OpenElement(20, "span");
            b.AddAttribute(21, "class", "kpi__label");
            b.AddContent(22, $"EOD #{latest.eod_nr} total");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "kpi");
            b.OpenElement(25, "span");
            b.AddAttribute(26, "class", "kpi__value");
            b.AddContent(27, latest.total_brutto_closed.ToString("N2"));
            b.CloseElement();
            b.AddMarkupContent(28, "<span class=\"kpi__label\">closed</span>");
            b.CloseElement();

            b.OpenElement(29, "div");
            b.AddAttribute(30, "class", "kpi");
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "kpi__value");
            b.AddContent(33, latest.total_receipts_qty);
            b.CloseElement();
            b.AddMarkupContent(34, "<span class=\"kpi__label\">orders</span>");
            b.CloseElement();

            b.CloseElement();
            return;
        }

        b.OpenElement(40, "div");
        // The bottom margin is added only when a chart will follow the cards.
        b.AddAttribute(41, "class", "eod-cards " + (ShowChart ? "mb-4" : ""));
        foreach (var eod in _eods)
        {
            b.OpenComponent<MudPaper>(42);
            b.AddComponentParameter(43, "Class", "pa-3 eod-card");
            b.AddComponentParameter(44, "Elevation", 0);
            b.AddComponentParameter(45, "Outlined", true);
            b.AddComponentParameter(46, "Style", "cursor:pointer;");
            // C# gives each foreach iteration its own eod variable, so every card's click handler
            // navigates to its own EOD's detail route.
            b.AddComponentParameter(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(EodRoutes.DetailHref(eod))));
            b.AddComponentParameter(48, "ChildContent", CardContent(eod));
            b.CloseComponent();
        }
        b.CloseElement();

        // The label check also hides the chart when no labels were produced, even if ShowChart is
        // true.
        if (ShowChart && _chartLabels.Length != 0)
        {
            b.OpenComponent<MudText>(50);
            b.AddComponentParameter(51, "Typo", Typo.subtitle2);
            b.AddComponentParameter(52, "GutterBottom", true);
            b.AddComponentParameter(53, "ChildContent", (RenderFragment)(c => c.AddContent(54, "EOD totals")));
            b.CloseComponent();

            b.OpenElement(55, "div");
            b.AddAttribute(56, "style", "width:100%; height:280px;");
            b.OpenComponent<MudChart<double>>(57);
            b.AddComponentParameter(58, "ChartType", ChartType.Bar);
            b.AddComponentParameter(59, "MatchBoundsToSize", true);
            b.AddComponentParameter(60, "ChartSeries", _chartSeries);
            b.AddComponentParameter(61, "ChartLabels", _chartLabels);
            b.CloseComponent();
            b.CloseElement();
        }
    }

    /// <summary>
    /// Returns a fragment that closes over one record. It renders into its own builder, which is
    /// why its sequence numbers can start at 70 independently of the caller's.
    /// </summary>
    RenderFragment CardContent(Eods_Api eod) => b =>
    {
        b.OpenComponent<MudText>(70);
        b.AddComponentParameter(71, "Typo", Typo.subtitle2);
        b.AddComponentParameter(72, "ChildContent", (RenderFragment)(c =>
        {
            c.AddContent(73, "EOD #");
            c.AddContent(74, eod.eod_nr);
        }));
        b.CloseComponent();

        b.OpenComponent<MudText>(75);
        b.AddComponentParameter(76, "Typo", Typo.caption);
        b.AddComponentParameter(77, "Style", "opacity:0.7;");
        b.AddComponentParameter(78, "ChildContent", (RenderFragment)(c =>
        {
            c.AddContent(79, FormatUnix(eod.eod_started));
            // When eod_ended is null the range suffix is an empty string, so only the start time
            // shows.
            c.AddContent(80, eod.eod_ended is { } ended ? " — " + FormatUnix(ended) : "");
        }));
        b.CloseComponent();

        b.OpenElement(81, "div");
        b.AddAttribute(82, "class", "report-stats mt-2");

        b.OpenElement(83, "div");
        b.AddMarkupContent(84, "<span class=\"report-stats__label\">Total</span>");
        b.OpenElement(85, "span");
        b.AddAttribute(86, "class", "report-stats__val");
        b.AddContent(87, eod.total_brutto.ToString("N2"));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(88, "div");
        b.AddMarkupContent(89, "<span class=\"report-stats__label\">Closed</span>");
        b.OpenElement(90, "span");
        b.AddAttribute(91, "class", "report-stats__val");
        b.AddContent(92, eod.total_brutto_closed.ToString("N2"));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(93, "div");
        b.AddMarkupContent(94, "<span class=\"report-stats__label\">Guests</span>");
        b.OpenElement(95, "span");
        b.AddAttribute(96, "class", "report-stats__val");
        b.AddContent(97, eod.total_guest_qty);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(98, "div");
        b.AddMarkupContent(99, "<span class=\"report-stats__label\">Orders</span>");
        b.OpenElement(100, "span");
        b.AddAttribute(101, "class", "report-stats__val");
        b.AddContent(102, eod.total_receipts_qty);
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    };
}
