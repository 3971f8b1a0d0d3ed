/*
 * Lets a user correct the start and, for an ended clock-in, the end of a clock-in. OnInitialized
 * splits the stored times into separate date and minute-precision time fields and keeps the
 * combined originals, which Dirty and Preview compare the edited fields against. Preview turns the
 * old and new ranges into CSS left/width strings on one shared scale and adds warnings. Save joins
 * the fields into "yyyy-MM-dd HH:mm" strings, sends them and closes the dialog with the returned
 * value on success. CancelAsync asks before discarding edits.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

// Corrects the start and end of a clock-in whose times are wrong.
public partial class ClockinTimesDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [Parameter] public Clockin_Api Clockin { get; set; } = default!;

    DateTime? _startDate; TimeSpan? _startTime;
    DateTime? _endDate; TimeSpan? _endTime;
    bool _busy;
    string? _error;
    // Untouched from the API - Dirty and the preview's old bar compare against these.
    DateTime? _oldStart;
    DateTime? _oldEnd;

    protected override void OnInitialized()
    {
        // The local text is used when it parses in exactly this format; otherwise the Unix
        // timestamp is converted. Split then drops the seconds.
        var s = Split(Local(Clockin.clockin_started_local)
            ?? VenueTime.FromUnix(Clockin.clockin_started));
        _startDate = s.Date; _startTime = s.Time;
        // An open clock-in leaves the end fields null, so _oldEnd stays null too.
        if (Clockin.clockin_ended is not null)
        {
            var e = Split(Local(Clockin.clockin_ended_local)
                ?? VenueTime.FromUnix(Clockin.clockin_ended));
            _endDate = e.Date; _endTime = e.Time;
        }
        _oldStart = Combine(_startDate, _startTime);
        _oldEnd = Combine(_endDate, _endTime);
    }

    /// <summary>
    /// Seconds are dropped, so 09:15:42 and 09:15 compare equal and a seconds-only difference never
    /// makes the dialog Dirty.
    /// </summary>
    static DateTime? Combine(DateTime? date, TimeSpan? time) =>
        date is null || time is null ? null : date.Value.Date.Add(new TimeSpan(time.Value.Hours, time.Value.Minutes, 0));

    internal bool Dirty => Combine(_startDate, _startTime) != _oldStart || Combine(_endDate, _endTime) != _oldEnd;

    // Preview bars both the old and the new range, drawn on the SAME minute scale: a
    // clock-out edited by a day has to read as a 16-hour bar, not a 1% nudge. A bar is
    // never drawn narrower than 1.5% - the axis labels carry the exact times.
    internal ShiftPreview Preview()
    {
        var now = VenueTime.Now;
        var start = Combine(_startDate, _startTime);
        // For an open clock-in the new bar runs up to now, whatever the end fields hold.
        var end = Clockin.clockin_ended is null ? now : Combine(_endDate, _endTime);
        // Clearing any date or time field yields no preview at all.
        if (_oldStart is not { } oldStartValue || start is not { } startValue || end is not { } endValue)
            return null;
        var oldEnd = _oldEnd ?? now;
        var warnings = new List<string>();
        if (endValue < startValue)
            warnings.Add("The end is before the start - the POS refuses this.");
        else if (endValue - startValue > TimeSpan.FromHours(24))
            warnings.Add($"A {Dur(endValue - startValue)} shift - check the dates.");
        if (startValue > now)
            warnings.Add("The start is in the future.");

        var lo = new[] { oldStartValue, oldEnd, startValue, endValue }.Min();
        var hi = new[] { oldStartValue, oldEnd, startValue, endValue }.Max();
        // The one-minute floor avoids dividing by zero when all four points coincide.
        var span = Math.Max(1, (hi - lo).TotalMinutes);
        // Ordered inside the bar, so an inverted pair (end before start) draws a
        // tiny sliver instead of a negative width; the warning names the problem.
        string Style(DateTime a, DateTime b)
        {
            var p = a <= b ? a : b;
            var q = a <= b ? b : a;
            // Example: lo 08:00, hi 00:00 next day gives a span of 960 minutes; a bar from 08:00
            // to 16:00 gets left 0% and width 50%, while a 10-minute bar (about 1.04%) is widened
            // to 1.5%.
            var left = (p - lo).TotalMinutes / span * 100;
            var width = Math.Max(1.5, (q - p).TotalMinutes / span * 100);
            // Width is clipped so that left plus width never passes 100%.
            return FormattableString.Invariant($"left:{left:0.##}%; width:{Math.Min(width, 100 - left):0.##}%;");
        }
        return new ShiftPreview(Style(oldStartValue, oldEnd), Style(startValue, endValue),
            Dur(oldEnd - oldStartValue),
            endValue < startValue ? "—" : Dur(endValue - startValue),
            lo.ToString("dd MMM HH:mm"), hi.ToString("dd MMM HH:mm"),
            warnings.Count > 0 && endValue < startValue, warnings);
    }

    internal sealed record ShiftPreview(string OldStyle, string NewStyle,
        string OldDuration, string NewDuration, string From, string To,
        bool Bad, List<string> Warnings);

    /// <summary>
    /// Hours are not wrapped at 24, so one day, two hours and five minutes prints "26h 05m".
    /// </summary>
    static string Dur(TimeSpan t) => t < TimeSpan.Zero ? "—" : $"{(int)t.TotalHours}h {t.Minutes:00}m";

    async Task CancelAsync()
    {
        // A stray click must not lose a typed change.
        if (Dirty && await DialogService.ShowMessageBoxAsync("Edit clock-in times",
                "Discard the changed times?", yesText: "Discard", cancelText: "Keep editing") != true)
            return;
        MudDialog.Cancel();
    }

    static DateTime? Local(string? text) =>
        DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    static (DateTime? Date, TimeSpan? Time) Split(DateTime? d) =>
        d is null ? (null, null) : (d.Value.Date, new TimeSpan(d.Value.Hour, d.Value.Minute, 0));

    static string? Join(DateTime? date, TimeSpan? time) =>
        date is null || time is null ? null
            : date.Value.Date.Add(new TimeSpan(time.Value.Hours, time.Value.Minutes, 0))
                  .ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    async Task Save()
    {
        _error = null;
        var start = Join(_startDate, _startTime);
        // An open clock-in always sends a null end.
        var end = Clockin.clockin_ended is null ? null : Join(_endDate, _endTime);
        if (start is null || (Clockin.clockin_ended is not null && end is null))
        { _error = "Enter a date and a time."; return; }
        _busy = true;
        try
        {
            var r = await Api.UpdateClockinTimesAsync(Clockin.clockin_id, start, end);
            // Success needs the call to succeed, a value to come back and that value not to be
            // flagged as an error.
            if (r is { Success: true, Value: { } v } && !v.IsError)
            { MudDialog.Close(DialogResult.Ok(v)); return; }
            // The value's message is preferred over the call's own error text.
            _error = r.Value?.Message ?? r.Error ?? "Couldn't change the clock-in.";
        }
        finally { _busy = false; }
    }
}
