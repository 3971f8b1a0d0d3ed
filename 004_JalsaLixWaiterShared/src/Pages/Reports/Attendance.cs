/*
 * Draws the Employee Attendance report on its own route: ReportPage does the fetching and page
 * frame, while this class only supplies the report's kind and title and passes the finished
 * response and site to AttendanceWebView.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>Employee Attendance: clock-ins, breaks and hours over the dates chosen.</summary>
[Layout(typeof(LoginLayout))]
[Route("/reports/attendance")]
public sealed class Attendance : ReportPage
{
    protected override string Kind => ReportKinds.Attendance;
    protected override string Title => "Employee Attendance";

    protected override void RenderReport(RenderTreeBuilder builder, CustomReportResponse report, string? site)
    {
        builder.OpenComponent<AttendanceWebView>(0);
        builder.AddComponentParameter(1, "Report", report);
        builder.AddComponentParameter(2, "Site", site);
        builder.CloseComponent();
    }
}
