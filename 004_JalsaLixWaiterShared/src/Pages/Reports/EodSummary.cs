using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The Sales Summary of one EOD, made as soon as the page opens. The link carries the EOD's
/// number and times (EodRoutes); a link without them has the EOD looked up among the latest.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/eods/{EodId:guid}")]
[Route("/reports/eods/{EodId:guid}/summary")]
public sealed class EodSummary : ReportPage
{
    /// <summary>How many of the latest EODs a link without times is looked up among.</summary>
    private const int LookupCount = 500;

    [Parameter] public Guid EodId { get; set; }

    private Eods_Api? _eod;

    protected override string Kind => ReportKinds.EodSummary;
    protected override string Title => (_eod?.eod_nr ?? Nr) is { } nr and > 0 ? $"EOD #{nr}" : "EOD";
    protected override string ReportName => "Sales Summary";
    protected override int ReportType => 20;
    protected override string? RouteKey => EodId.ToString();
    protected override bool HasDates => false;
    protected override object? Params => new { EodId, Nr = _eod?.eod_nr };
    protected override string PeriodText => _eod is { } e ? new EodRun(e, e, 1).Caption : "";

    protected override async Task<ApiResult<CustomReportResponse>> FetchAsync(JalsaLixApi api, ReportJobOptions job)
    {
        if ((_eod ??= EodOf(EodId)) is null)
        {
            var latest = await api.GetLastEodsAsync(LookupCount);
            if (!latest.Success) return ApiResult<CustomReportResponse>.Fail(latest.Error ?? "", latest.HttpStatus);
            _eod = latest.Value?.FirstOrDefault(e => e.eod_id == EodId);
            if (_eod is null) return ApiResult<CustomReportResponse>.Fail("This EOD isn't among the latest ones.");
        }
        return await api.GetEodRangeReportAsync(ReportName, ReportType, _eod, _eod, job: job);
    }

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        builder.OpenComponent<FullSummaryView>(0);
        builder.AddComponentParameter(1, "Report", report);
        builder.AddComponentParameter(2, "Site", site);
        builder.CloseComponent();
    }
}
