using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Report Sets: every report the venue has set up, by set, to run over the dates or EODs chosen.
/// A dashboard button opens it on one report (<c>?r=</c>). A Sales Summary is shown as the app
/// shows one; any other report as the printout and files the service makes of it.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/sets")]
public sealed class ReportSets : ReportPage
{
    [SupplyParameterFromQuery(Name = "r")] public Guid? ReportQuery { get; set; }

    private List<ReportSet_Api>? _sets;
    private string? _setsError;
    private Report_Api? _report;

    protected override string Kind => ReportKinds.ReportSets;
    protected override string Title => _report?.report_name ?? "Report Sets";
    protected override string ReportName => _report?.report_name ?? "";
    protected override int ReportType => _report?.report_type ?? 0;
    protected override Guid? ReportId => _report?.report_id;
    protected override bool Ready => _report is not null;
    protected override object? Params => new { Report = _report?.report_id, Span = base.Params };

    /// <summary>The sets are read first, so a link that runs at once has its report chosen.</summary>
    protected override async Task OnInitializedAsync()
    {
        if (!IsShared && Api.IsSiteSelected && Allowed) await LoadSetsAsync();
        await base.OnInitializedAsync();
    }

    private async Task LoadSetsAsync()
    {
        _setsError = null;
        var r = await Api.GetReportSetsAsync();
        if (!r.Success || r.Value is null)
        {
            _setsError = r.Error ?? "The report sets could not be read.";
            return;
        }
        _sets = (r.Value.Items ?? []).Where(s => s.reportset_is_active)
            .OrderBy(s => s.reportset_display_weight).ToList();
        _report ??= Reports.FirstOrDefault(x => x.Report.report_id == ReportQuery).Report;
    }

    /// <summary>Every active report of every set, in the sets' order, with the set it is in.</summary>
    private IEnumerable<(string Set, Report_Api Report)> Reports =>
        (_sets ?? []).SelectMany(s => (s.reportset_reports ?? [])
            .Where(r => r.report_is_active)
            .OrderBy(r => r.report_display_weight)
            .Select(r => (s.reportset_name ?? "", r)));

    protected override void RenderFilters(RenderTreeBuilder builder)
    {
        if (_setsError is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(0);
            builder.AddComponentParameter(1, "Error", _setsError);
            builder.AddComponentParameter(2, "OnRetry", EventCallback.Factory.Create(this, LoadSetsAsync));
            builder.AddComponentParameter(3, "Context", "the report sets");
            builder.CloseComponent();
            return;
        }
        if (_sets is { Count: 0 } || _sets is not null && !Reports.Any())
        {
            builder.OpenComponent<MudAlert>(4);
            builder.AddComponentParameter(5, "Severity", Severity.Info);
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, "This venue has no reports set up yet.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudSelect<Guid?>>(9);
        builder.AddComponentParameter(10, "Label", "Report");
        builder.AddComponentParameter(11, "Dense", true);
        builder.AddComponentParameter(12, "Margin", Margin.Dense);
        builder.AddComponentParameter(13, "Class", "mb-2");
        builder.AddComponentParameter(14, "Value", _report?.report_id);
        builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<Guid?>(this,
            (Guid? id) => { _report = Reports.FirstOrDefault(x => x.Report.report_id == id).Report; }));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var (set, report) in Reports)
            {
                items.OpenComponent<MudSelectItem<Guid?>>(17);
                items.SetKey(report.report_id);
                items.AddComponentParameter(18, "Value", (Guid?)report.report_id);
                items.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, $"{set} · {report.report_name}")));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.OpenRegion(21);
        base.RenderFilters(builder);
        builder.CloseRegion();
    }

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        // A Sales Summary comes with data sections; another report only with its printout.
        if (report.DataSections is { Count: > 0 })
        {
            builder.OpenComponent<FullSummaryView>(0);
            builder.AddComponentParameter(1, "Report", report);
            builder.AddComponentParameter(2, "Site", site);
            builder.CloseComponent();
            return;
        }
        builder.OpenComponent<ReportHeader>(3);
        builder.AddComponentParameter(4, "Report", report);
        builder.AddComponentParameter(5, "Site", site);
        builder.CloseComponent();
        builder.OpenComponent<ReportOutputTabs>(6);
        builder.AddComponentParameter(7, "ReceiptText", report.ReceiptOutput);
        builder.AddComponentParameter(8, "Urls", report.FullOutputUrl);
        builder.CloseComponent();
    }
}
