using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// Who is clocked in now: the shifts still open in the current EOD's Employee Attendance
/// (<c>LogSums</c>), longest first, with how many there are and the longest shift.
/// </summary>
public class OnShiftPanel : ListPanelBase
{
    private List<AttendanceLogDto> _on = [];

    protected override string Noun => "who is on shift";
    protected override string EmptyText => "Nobody is clocked in.";
    protected override string[] Headings => ["Employee", "Job", "Since", "On for"];

    protected override IReadOnlyDictionary<string, decimal>? AlertValues => new Dictionary<string, decimal>
    {
        ["staff.count"] = _on.Count,
        ["staff.longest"] = _on.Count > 0 ? PanelAlertMetrics.HoursSince((ulong)_on[0].Started.ToUnixTimeSeconds()) : 0,
    };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        if (await FetchAsync(Api.GetCurrentEodAttendanceAsync(ct)) is not { } payload
            || !ReadSection(payload, "LogSums", out IReadOnlyList<AttendanceLogDto> logs)) return;
        // A shift without an end is still running; each person counts once, from their earliest.
        _on = [.. logs.Where(l => l.IsClockInOut && l.Ended is null).GroupBy(l => l.UserId)
            .Select(g => g.MinBy(l => l.Started)!).OrderBy(l => l.Started)];
        var now = DateTimeOffset.Now;
        Figures = [(_on.Count.ToString(), "on shift now")];
        if (_on.Count > 0) Figures.Add((Hours(now - _on[0].Started), "longest shift"));
        Items = [.. _on.Select(l => new ListRow([l.User ?? l.UserName ?? "—", l.Job ?? "", l.Started.ToString("t"), Hours(now - l.Started)]))];
        Ok();
    }
}
