using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>Audit Trail: who did what at the tills, and when, over the dates or EODs chosen. A row
/// opens the log line with its details.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/audit-trail")]
public sealed class AuditTrail : ReportPage
{
    [Inject] private IDialogService Dialog { get; set; } = null!;

    private static readonly SectionColumn<AuditSumDto>[] Columns =
    [
        SectionColumn<AuditSumDto>.Date("Date", x => x.Created.DateTime, "g"),
        SectionColumn<AuditSumDto>.Text("Function", x => x.Function),
        SectionColumn<AuditSumDto>.Text("Employee", x => x.User),
        SectionColumn<AuditSumDto>.Text("Manager", x => x.ExeUser),
        SectionColumn<AuditSumDto>.Text("Order #", x => x.Receipt),
        SectionColumn<AuditSumDto>.Text("Item", x => x.Article),
        SectionColumn<AuditSumDto>.Text("Info", x => x.Info),
        SectionColumn<AuditSumDto>.Text("Comment", x => x.Comment),
    ];

    protected override string Kind => ReportKinds.AuditTrail;
    protected override string Title => "Audit Trail";

    /// <summary>The audit log is for those allowed to read it, not for every report reader.</summary>
    protected override bool Allowed => Session.CanAccessAuditTrail;

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        var rows = report.Section<AuditSumDto>("AuditSums").OrderBy(x => x.Created).ToList();
        RenderFrame(builder, report, site, rows.Count == 0 ? "Nothing was logged in this period." : null, content =>
        {
            content.AddContent(0, Tiles([
                ("Entries", rows.Count.ToString()),
                ("Employees", rows.Select(x => x.User).Distinct().Count().ToString()),
            ]));
            // A shared copy has no venue to ask for a line's details.
            content.AddContent(1, Table($"Audit Trail ({rows.Count})", rows, Columns,
                IsShared ? default : EventCallback.Factory.Create<AuditSumDto>(this, OpenAsync)));
        });
    }

    private Task OpenAsync(AuditSumDto row) => Dialog.ShowAsync<AuditLogDialog>(row.Function ?? Title,
        new DialogParameters<AuditLogDialog> { { x => x.Row, row } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true });
}
