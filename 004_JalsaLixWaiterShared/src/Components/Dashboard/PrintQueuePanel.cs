using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The venue's print queue: slips waiting, failing and given up, and when the oldest slip not yet
/// printed was made. Its figures are what the Printing alert rules watch (print.failing,
/// print.abandoned, and print.waiting in minutes).
/// </summary>
public class PrintQueuePanel : DashboardPanelBase
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private PrintQueueStatusResponse_Api? _queue;

    protected override IReadOnlyDictionary<string, decimal>? AlertValues => _queue is null ? null : new Dictionary<string, decimal>
    {
        ["print.failing"] = _queue.failing,
        ["print.abandoned"] = _queue.abandoned,
        ["print.waiting"] = WaitingMinutes(_queue),
    };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        if (await FetchAsync(Api.GetPrintQueueStatusAsync(ct)) is not { } queue) return;
        _queue = queue;
        Ok();
    }

    /// <summary>A time the venue sent as text, on its own clock; null when there is none.</summary>
    internal static DateTime? When(string? text)
        => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>How long the oldest slip has waited by the venue's clock, in minutes; 0 when none waits.</summary>
    internal static decimal WaitingMinutes(PrintQueueStatusResponse_Api q)
        => When(q.oldest_waiting) is { } oldest && When(q.server_now) is { } now ? (decimal)Math.Max((now - oldest).TotalMinutes, 0) : 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "the print queue");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(8, "div");
            body.AddAttribute(9, "class", "kpi-row");
            TaxBreakdownPanel.AddKpi(body, 10, _queue!.waiting.ToString("N0"), "waiting");
            TaxBreakdownPanel.AddKpi(body, 11, _queue.failing.ToString("N0"), "failing");
            TaxBreakdownPanel.AddKpi(body, 12, _queue.abandoned.ToString("N0"), "given up");
            TaxBreakdownPanel.AddKpi(body, 13, When(_queue.oldest_waiting)?.ToString("t") ?? "—", "oldest waiting");
            body.CloseElement();
        }));
        builder.CloseComponent();
    }
}
