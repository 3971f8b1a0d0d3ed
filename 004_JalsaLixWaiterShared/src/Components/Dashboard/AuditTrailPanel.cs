using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The risky and cautionary events of the audit trail over today and the <c>AuditDaysBack</c>
/// days before, newest first, read as the Audit Trail page reads them (its report's
/// <c>AuditSums</c>, whole days of the dates).
/// </summary>
public class AuditTrailPanel : ListPanelBase
{
    private int _risky;

    protected override string Noun => "the audit trail";
    protected override string EmptyText => "Nothing risky or cautionary was logged.";
    protected override string[] Headings => ["When", "Function", "Employee", "Kind"];

    protected override object ReloadKey => Config.AuditDaysBack;

    protected override IReadOnlyDictionary<string, decimal>? AlertValues => new Dictionary<string, decimal> { ["audit.risky"] = _risky };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        var (times, today) = (new ReportTimes(), VenueTime.Today);
        var span = (times.Start(today.AddDays(-Math.Max(Config.AuditDaysBack, 0))), times.End(today));
        if (await FetchAsync(Api.GetDateRangeReportAsync("Audit Trail", 0, [span], ct: ct)) is not { } report
            || !ReadSection(report, "AuditSums", out IReadOnlyList<AuditSumDto> rows)) return;
        var marked = rows.Select(r => (Row: r, Kind: AuditSeverityClassifier.Classify(r))).Where(x => x.Kind != AuditSeverity.Routine).ToList();
        _risky = marked.Count(x => x.Kind == AuditSeverity.Risky);
        // The panel's switches leave a kind out of the figures and the list; the alert still counts every risky event.
        Figures = [];
        if (Config.ShowRisky) Figures.Add((_risky.ToString(), "risky"));
        if (Config.ShowCaution) Figures.Add((marked.Count(x => x.Kind == AuditSeverity.Caution).ToString(), "caution"));
        Items = [.. marked.Where(x => x.Kind == AuditSeverity.Risky ? Config.ShowRisky : Config.ShowCaution).OrderByDescending(x => x.Row.Created)
            .Select(x => new ListRow([x.Row.Created.DateTime.ToString("g"), x.Row.Function ?? "", x.Row.User ?? "", x.Kind.ToString()],
                Class: AuditSeverityClassifier.CssClass(x.Row)))];
        Ok();
    }
}
