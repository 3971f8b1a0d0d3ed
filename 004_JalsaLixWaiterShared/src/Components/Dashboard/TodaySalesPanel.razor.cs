/*
 * Fetches the current EOD and shows its number, status, open and close times and six sales KPIs,
 * or an info alert when there is no EOD yet. LoadAsync stores the EOD in _eod and reports success
 * or failure through Ok or Fail. BuildRenderTree and AlertValues both read _eod, so a null EOD
 * gives the empty-state alert and no alert metrics. An error whose text is exactly "No EODs yet."
 * counts as success with no data, not as a failure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static JalsaLix.ApiContracts.MobileReports; // Eods_Api
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Dashboard card with the sales KPIs of the current EOD: totals, orders,
/// guests and averages, plus the EOD's number, status and open/close times.
/// </summary>
public class TodaySalesPanel : DashboardPanelBase
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private Eods_Api? _eod;

    /// <summary>
    /// This is null while no EOD is loaded. eod.hours is measured from eod_started only while the
    /// EOD has no end time and a nonzero start; otherwise it is 0.
    /// </summary>
    protected override IReadOnlyDictionary<string, decimal>? AlertValues => _eod is null
        ? null
        : new Dictionary<string, decimal>
        {
            ["sales.total"] = _eod.total_brutto,
            ["eod.hours"] = _eod.eod_ended is null && _eod.eod_started > 0
                ? PanelAlertMetrics.HoursSince(_eod.eod_started) : 0,
        };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        ApiResult<Eods_Api> r = await Api.GetCurrentEodAsync(ct);
        if (r.Success)
        {
            _eod = r.Value;
            Ok();
        }
        else if (r.Error == "No EODs yet.")
        {
            // This branch runs only when the error text matches exactly. Any other wording of the
            // same condition falls through to Fail.
            _eod = null;
            Ok(); // success, but no data: render the "No EODs yet." empty-state
        }
        else
        {
            // Fail receives both the message and the HTTP status; _eod is not reset here, so it
            // keeps its last value.
            Fail(r.Error, r.HttpStatus);
        }
    }

    /// <summary>
    /// The Unix-second values are formatted with the "g" date/time pattern, and an em dash is
    /// passed as the fallback text.
    /// </summary>
    private static string FormatUnix(ulong s) => VenueTime.Fmt(s, "g", "—");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "today's sales");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            // Returning from the fragment lambda ends this content after the alert, so the caption
            // and the KPI row below can rely on a non-null _eod.
            if (_eod is null)
            {
                content.OpenComponent<MudAlert>(8);
                content.AddComponentParameter(9, "Severity", Severity.Info);
                content.AddComponentParameter(10, "Variant", Variant.Outlined);
                content.AddAttribute(11, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(12, "No EODs yet.")));
                content.CloseComponent();
                return;
            }

            content.OpenComponent<MudText>(13);
            content.AddComponentParameter(14, "Typo", Typo.caption);
            content.AddComponentParameter(15, "Class", "d-block mb-2");
            content.AddComponentParameter(16, "Style", "opacity:0.7;");
            content.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
            {
                // eod_ended is nullable, and the pattern match appends the closed time only when
                // it has a value. An open EOD reads "EOD #12 (status) · opened <time>", with no
                // closed part.
                string closed = _eod.eod_ended is ulong ended ? " · closed " + FormatUnix(ended) : "";
                text.AddContent(18,
                    $"EOD #{_eod.eod_nr} ({_eod.eod_status}) · opened {FormatUnix(_eod.eod_started)}{closed}");
            }));
            content.CloseComponent();

            // The two sales totals and the two averages use N2 formatting, while the order and
            // guest counts use plain ToString.
            content.OpenElement(19, "div");
            content.AddAttribute(20, "class", "kpi-row");
            AddKpi(content, 21, _eod.total_brutto.ToString("N2"), "sales (total)");
            AddKpi(content, 22, _eod.total_brutto_closed.ToString("N2"), "sales (closed)");
            AddKpi(content, 23, _eod.total_receipts_qty.ToString(), "orders");
            AddKpi(content, 24, _eod.total_guest_qty.ToString(), "guests");
            AddKpi(content, 25, _eod.total_brutto_per_receipt.ToString("N2"), "avg sale / order");
            AddKpi(content, 26, _eod.total_brutto_per_guest.ToString("N2"), "avg sale / guest");
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This builds the same kpi markup as the tax panel's AddKpi. The region restarts the inner
    /// sequence numbers at 0 on each call.
    /// </summary>
    private static void AddKpi(RenderTreeBuilder builder, int sequence, string value, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "kpi");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "kpi__value");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "kpi__label");
        builder.AddContent(8, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
