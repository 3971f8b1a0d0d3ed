using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Report Sets: every report the venue has set up, by set, picked from the sets' tiles and run over
/// the dates or EODs chosen. A dashboard button opens it on one report (<c>?r=</c>); the back
/// office's Report Sets link opens it too, where a set is made or changed. A report whose type has
/// a web view of its own shows through it, a Sales Summary as the app shows one, any other report
/// as the printout and files the service makes of it.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/sets")]
[Route("/backoffice/reportsets")]
public sealed class ReportSets : ReportPage
{
    /// <summary>The report types that have a web view of their own, by the venue's name for the type.</summary>
    private static readonly Dictionary<string, Type> WebViews = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Customer Sales"] = typeof(CustomerSalesWebView),
        ["Items Transfer"] = typeof(ItemsTransferWebView),
        ["Payment Change"] = typeof(PaymentChangeWebView),
        ["Account Detail"] = typeof(AccountDetailWebView),
        ["Orders Detail"] = typeof(OrdersDetailWebView),
        ["Employee Attendance"] = typeof(AttendanceWebView),
    };

    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [SupplyParameterFromQuery(Name = "r")] public Guid? ReportQuery { get; set; }

    /// <summary>Every set, the switched-off ones too (they are changed here); <see cref="_sets"/>
    /// holds the active ones the reports are picked from.</summary>
    private List<ReportSet_Api>? _allSets;
    private List<ReportSet_Api>? _sets;
    private List<ReportTypeDef_Api> _types = [];
    private string? _setsError;
    private Report_Api? _report;
    /// <summary>The web view of the report last made, when its type has one.</summary>
    private Type? _view;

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
        var r = await Api.GetReportSetsAsync(includeInactive: true);
        if (!r.Success || r.Value is null)
        {
            _setsError = r.Error ?? "The report sets could not be read.";
            return;
        }
        _allSets = (r.Value.Items ?? []).OrderBy(s => s.reportset_display_weight).ToList();
        _sets = _allSets.Where(s => s.reportset_is_active).ToList();
        _types = r.Value.report_types ?? [];
        _report ??= Reports.FirstOrDefault(x => x.Report.report_id == ReportQuery).Report;
    }

    /// <summary>Makes a set (<paramref name="set"/> null) or changes one, then reads the sets again.</summary>
    private async Task EditSetAsync(ReportSet_Api? set)
    {
        var dialog = await Dialog.ShowAsync<ReportSetEditDialog>(set is null ? "New report set" : "Edit report set",
            new DialogParameters<ReportSetEditDialog> { { x => x.Set, set } },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        if (result is null || result.Canceled) return;
        Snackbar.Add(set is null ? "Report set created." : "Report set saved.", Severity.Success);
        await LoadSetsAsync();
    }

    /// <summary>Notes the web view of the report being made, so another pick doesn't change how
    /// this one shows.</summary>
    protected override Task<ApiResult<CustomReportResponse>> FetchAsync(JalsaLixApi api, ReportJobOptions job)
    {
        var type = _types.FirstOrDefault(t => t.report_type == _report?.report_type)?.report_type_name;
        _view = type is not null && WebViews.TryGetValue(type, out var view) ? view : null;
        return base.FetchAsync(api, job);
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
        // Those who may change the reports make and change the sets here.
        if (Session.CanWrite && _allSets is not null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "d-flex flex-wrap align-center mb-3");
            builder.AddAttribute(23, "style", "gap:8px;");
            foreach (var set in _allSets)
            {
                builder.OpenComponent<MudButton>(24);
                builder.SetKey(set.reportset_id);
                builder.AddComponentParameter(25, "Variant", Variant.Outlined);
                builder.AddComponentParameter(26, "Size", Size.Small);
                builder.AddComponentParameter(27, "Color", set.reportset_is_active ? Color.Primary : Color.Default);
                builder.AddComponentParameter(28, "StartIcon", Icons.Material.Filled.Edit);
                builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSetAsync(set)));
                builder.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, set.reportset_name)));
                builder.CloseComponent();
            }
            builder.OpenComponent<MudButton>(32);
            builder.AddComponentParameter(33, "Variant", Variant.Filled);
            builder.AddComponentParameter(34, "Size", Size.Small);
            builder.AddComponentParameter(35, "Color", Color.Primary);
            builder.AddComponentParameter(36, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSetAsync(null)));
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddContent(39, "New set")));
            builder.CloseComponent();
            builder.CloseElement();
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

        builder.OpenComponent<ReportPicker>(9);
        builder.AddComponentParameter(10, "Sets", (IReadOnlyList<ReportSet_Api>)(_sets ?? []));
        builder.AddComponentParameter(11, "SelectedId", _report?.report_id);
        builder.AddComponentParameter(12, "OnPick", EventCallback.Factory.Create<Report_Api>(this, (Report_Api picked) => { _report = picked; }));
        builder.CloseComponent();
        builder.OpenRegion(13);
        base.RenderFilters(builder);
        builder.CloseRegion();
    }

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        if (_view is { } view)
        {
            builder.OpenComponent(9, view);
            builder.AddComponentParameter(10, "Report", report);
            builder.AddComponentParameter(11, "Site", site);
            builder.CloseComponent();
            return;
        }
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
