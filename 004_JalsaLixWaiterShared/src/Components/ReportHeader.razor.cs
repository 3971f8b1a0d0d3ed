using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The heading of a report's web view. <see cref="Site"/> is the store's name where the page
/// shows several stores, null for the one store the page is about.
/// </summary>
public partial class ReportHeader : ComponentBase
{
    [Parameter, EditorRequired] public CustomReportResponse? Report { get; set; }
    [Parameter] public string? Site { get; set; }
}
