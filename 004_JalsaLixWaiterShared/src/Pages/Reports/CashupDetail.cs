/*
 * Shows the Sales Summary for one cash-up, picked by the GUID in the route. It overrides the
 * ReportPage defaults so the report has no date range, is keyed by the cash-up id and is fetched
 * through GetCashupReportAsync. FullSummaryView then draws the response.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>The Sales Summary of one cash-up, made as soon as the page opens.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/cashups/{CashupId:guid}")]
public sealed class CashupDetail : ReportPage
{
    [Parameter] public Guid CashupId { get; set; }

    protected override string Kind => ReportKinds.CashupDetail;
    /// <summary>
    /// When Nr has a value the title reads like "Cashup #12"; otherwise it is just "Cashup".
    /// PeriodText repeats whichever one applies.
    /// </summary>
    protected override string Title => Nr is { } nr ? $"Cashup #{nr}" : "Cashup";
    protected override string ReportName => "Sales Summary";
    protected override int ReportType => 20;
    protected override string? RouteKey => CashupId.ToString();
    protected override bool HasDates => false;
    protected override object? Params => new { CashupId, Nr };
    protected override string PeriodText => Title;

    protected override Task<ApiResult<CustomReportResponse>> FetchAsync(JalsaLixApi api, ReportJobOptions job)
        => api.GetCashupReportAsync(ReportName, ReportType, CashupId, job);

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        builder.OpenComponent<FullSummaryView>(0);
        builder.AddComponentParameter(1, "Report", report);
        builder.AddComponentParameter(2, "Site", site);
        builder.CloseComponent();
    }
}
