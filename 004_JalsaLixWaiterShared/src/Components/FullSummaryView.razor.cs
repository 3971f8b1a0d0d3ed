using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The whole Sales Summary reply: the web view of its sections first, then the outputs the
/// service printed (receipt text, PDF, Excel).
/// </summary>
public partial class FullSummaryView : ComponentBase
{
    [Parameter, EditorRequired] public CustomReportResponse? Report { get; set; }
    /// <summary>The store's name for a shared copy; null for a live report.</summary>
    [Parameter] public string? Site { get; set; }
}
