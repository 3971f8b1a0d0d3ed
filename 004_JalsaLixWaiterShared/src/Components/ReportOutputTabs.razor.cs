using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A report's own outputs, one tab each: the printable receipt text, and the PDF and Excel
/// files the service made. Tabs the caller adds (<see cref="ChildContent"/>, a Web view) come
/// first. With no output at all it says so.
/// </summary>
public partial class ReportOutputTabs : ComponentBase
{
    [Parameter] public string? ReceiptText { get; set; }
    [Parameter] public OutputUrls? Urls { get; set; }
    /// <summary>Leading tab panels of the caller's own.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private bool HasFiles => !string.IsNullOrWhiteSpace(Urls?.Pdf) || !string.IsNullOrWhiteSpace(Urls?.Xls);
}
