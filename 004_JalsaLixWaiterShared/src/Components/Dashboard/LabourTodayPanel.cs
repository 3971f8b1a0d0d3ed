/*
 * Builds a dashboard panel of hours worked in the current EOD from the attendance payload's
 * "LogSums" section. LoadAsync groups those logs by user, sums each user's worked time and sorts
 * the users longest first. It stores that list and its grand total in two fields, which RenderBody
 * reads. RenderBody shows the total and the staff count as two KPIs, then a capped list of names
 * with their hours.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Hours worked this EOD: each staff member's clocked time aggregated, sorted
/// longest-serving first. Two KPIs (total hours, staff count),
/// then a compact list built from the <c>LogSums</c> section of the attendance payload.
/// </summary>
public class LabourTodayPanel : DashboardPanelBase
{
    [Inject] private Services.JalsaLixApi Api { get; set; } = default!;

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // When the payload is null or the section is missing, the method returns early. It then
        // skips Ok() and leaves the previously loaded list and total untouched.
        var payload = await FetchAsync(Api.GetCurrentEodAttendanceAsync(ct));
        if (payload is null) return;
        if (!ReadSection(payload, "LogSums", out IReadOnlyList<AttendanceLogDto>? logs)) return;

        // Blank or whitespace user names are merged into one "—" entry. Users whose summed time is
        // not above zero are dropped, so they don't count as staff who worked. Example: logs A 2h,
        // A 1h30m, B 0 give [A 3h30m].
        _byEmployee = logs
            .GroupBy(l => string.IsNullOrWhiteSpace(l.User) ? "—" : l.User)
            .Select(g => new EmpHours(g.Key, g.Aggregate(TimeSpan.Zero, (s, l) => s + l.Worked)))
            .Where(e => e.Worked > TimeSpan.Zero)
            .OrderByDescending(e => e.Worked)
            .ToList();
        // The total covers only the kept entries, so it always equals the sum of the rows that can
        // be listed.
        _totalWorked = _byEmployee.Aggregate(TimeSpan.Zero, (s, e) => s + e.Worked);
        Ok();
    }

    private sealed record EmpHours(string Name, TimeSpan Worked);

    private List<EmpHours> _byEmployee = new();

    private TimeSpan _totalWorked;

    /// <summary>
    /// TotalHours is truncated rather than Hours used, so spans beyond a day keep their full hour
    /// count. For example, 26h15m gives "26h 15m" and 3h05m gives "3h 05m".
    /// </summary>
    private static string FormatHours(TimeSpan t)
        => $"{(int)t.TotalHours}h {t.Minutes:00}m";

    /// <summary>
    /// Wraps the body in PanelBody, passing the base class's load state and RetryAsync as the retry
    /// callback, with RenderBody as the child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PanelBody>(0);
        builder.AddComponentParameter(1, "Loaded", Loaded);
        builder.AddComponentParameter(2, "Error", Error);
        builder.AddComponentParameter(3, "Status", Status);
        builder.AddComponentParameter(4, "Fetched", Fetched);
        builder.AddComponentParameter(5, "OnRetry", EventCallback.Factory.Create(this, RetryAsync));
        builder.AddComponentParameter(6, "Noun", "labour");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder body)
    {
        body.OpenElement(8, "div");
        body.AddAttribute(9, "class", "kpi-row mb-3");

        body.OpenElement(10, "div");
        body.AddAttribute(11, "class", "kpi");
        body.OpenElement(12, "span");
        body.AddAttribute(13, "class", "kpi__value");
        body.AddContent(14, FormatHours(_totalWorked));
        body.CloseElement();
        body.AddMarkupContent(15, " ");
        body.AddMarkupContent(16, "<span class=\"kpi__label\">hours this EOD</span>");
        body.CloseElement();

        body.AddMarkupContent(17, " ");

        body.OpenElement(18, "div");
        body.AddAttribute(19, "class", "kpi");
        body.OpenElement(20, "span");
        body.AddAttribute(21, "class", "kpi__value");
        body.AddContent(22, _byEmployee.Count);
        body.CloseElement();
        body.AddMarkupContent(23, " ");
        body.AddMarkupContent(24, "<span class=\"kpi__label\">staff worked</span>");
        body.CloseElement();

        body.CloseElement();

        // The KPI row is always rendered, but a Rows value of zero or less hides both the list and
        // the empty-state alert.
        if (Rows <= 0) return;

        if (_byEmployee.Count == 0)
        {
            body.OpenComponent<MudAlert>(25);
            body.AddComponentParameter(26, "Severity", Severity.Info);
            body.AddComponentParameter(27, "Variant", Variant.Outlined);
            body.AddAttribute(28, "ChildContent", (RenderFragment)(alert => alert.AddContent(29, "No clock-ins in this EOD.")));
            body.CloseComponent();
            return;
        }

        body.OpenComponent<MudStack>(30);
        body.AddComponentParameter(31, "Spacing", 2);
        body.AddAttribute(32, "ChildContent", (RenderFragment)(stack =>
        {
            // The list is already sorted longest first, so Take(Rows) keeps the top workers. Each
            // iteration's lambdas capture their own e.
            foreach (var e in _byEmployee.Take(Rows))
            {
                stack.OpenElement(33, "div");
                stack.AddAttribute(34, "class", "d-flex align-center");
                stack.AddAttribute(35, "style", "gap:8px;");

                stack.OpenComponent<MudText>(36);
                stack.AddComponentParameter(37, "Typo", Typo.body2);
                stack.AddComponentParameter(38, "Class", "flex-grow-1");
                stack.AddComponentParameter(39, "Style", "overflow:hidden; text-overflow:ellipsis; white-space:nowrap;");
                stack.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, e.Name)));
                stack.CloseComponent();

                stack.AddMarkupContent(42, " ");

                stack.OpenComponent<MudText>(43);
                stack.AddComponentParameter(44, "Typo", Typo.body2);
                stack.AddComponentParameter(45, "Style", "font-weight:600;");
                stack.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, FormatHours(e.Worked))));
                stack.CloseComponent();

                stack.CloseElement();
            }
        }));
        body.CloseComponent();
    }
}
