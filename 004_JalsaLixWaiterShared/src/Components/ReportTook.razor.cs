/*
 * Shows a small "Took …" caption inside a MudBlazor tooltip whose popup lists timing detail lines.
 * OnParametersSet computes the shown duration and the lines from one of two sources: an explicit
 * Total with per-store timings, or otherwise the Timing block of Reply. BuildRenderTree only reads
 * that cached state, so the component renders nothing until parameters yield a duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

public class ReportTook : ComponentBase
{
    [Parameter]
    public CustomReportResponse? Reply { get; set; }

    [Parameter]
    public TimeSpan? Total { get; set; }

    [Parameter]
    public IEnumerable<StoreTook>? Stores { get; set; }

    private TimeSpan? _took;
    private List<string> _lines = new();

    protected override void OnParametersSet()
    {
        // Rebuilt on every parameter set so lines from an earlier report never carry over.
        _lines = new List<string>();
        if (Total is { } t)
        {
            _took = t;
            // Null Stores counts as empty, OfType also drops null entries, and stores are listed
            // slowest first.
            foreach (var s in (Stores ?? Enumerable.Empty<StoreTook>()).OfType<StoreTook>().OrderByDescending(s => s.Took))
                _lines.Add(string.IsNullOrEmpty(s.Detail)
                    ? $"{s.Name}: {ReportTiming.Format(s.Took)}"
                    : $"{s.Name}: {ReportTiming.Format(s.Took)} ({s.Detail})");
            // Returning here gives Total precedence, so Reply is ignored whenever Total is set.
            return;
        }
        if (Reply?.Timing is var timing && timing is not null)
        {
            // WaitMs is milliseconds, so a value of 1500 becomes 1.5 seconds.
            _took = TimeSpan.FromMilliseconds(timing.WaitMs);
            var detail = ReportTiming.Detail(Reply.GenerateDurationSeconds, timing.QueuedSeconds);
            // An empty detail adds no line, which leaves the tooltip disabled below.
            if (detail.Length > 0)
            {
                _lines.Add(detail);
            }
        }
        else
        {
            _took = null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null duration means neither source applied, so nothing is rendered at all.
        if (_took is not { } took)
        {
            return;
        }

        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, nameof(MudTooltip.Placement), Placement.Top);
        // With no lines the tooltip stays off and only the caption shows.
        builder.AddComponentParameter(2, nameof(MudTooltip.Disabled), _lines.Count == 0);
        builder.AddComponentParameter(3, nameof(MudTooltip.Class), "report-took");
        builder.AddComponentParameter(4, nameof(MudTooltip.ChildContent), (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(5);
            content.AddComponentParameter(6, nameof(MudText.Typo), Typo.caption);
            content.AddComponentParameter(7, nameof(MudText.Style), "opacity:0.8;");
            content.AddComponentParameter(8, nameof(MudText.ChildContent), (RenderFragment)(text =>
            {
                text.AddContent(9, "Took ");
                text.AddContent(10, ReportTiming.Format(took));
            }));
            content.CloseComponent();
        }));
        builder.AddComponentParameter(11, nameof(MudTooltip.TooltipContent), (RenderFragment)(tip =>
        {
            // Each line gets its own left-aligned div, so they stack in the popup.
            foreach (var line in _lines)
            {
                tip.OpenElement(12, "div");
                tip.AddAttribute(13, "style", "text-align:left;");
                tip.AddContent(14, line);
                tip.CloseElement();
            }
        }));
        builder.CloseComponent();
    }
}
