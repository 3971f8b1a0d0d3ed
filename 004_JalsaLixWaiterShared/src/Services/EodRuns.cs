using MobileReports = JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One <c>{n}Eods</c> date selection: the oldest/newest of the up-to-<c>n</c>
/// most-recent EODs, with the bounds snapped to the whole minute.
/// </summary>
public sealed record EodRun(MobileReports.Eods_Api Oldest, MobileReports.Eods_Api Newest, int Count)
{
    /// <summary>
    /// From a newest-first EOD list: oldest is the last element, newest the
    /// first; null when empty.
    /// </summary>
    public static EodRun? From(IReadOnlyList<MobileReports.Eods_Api>? newestFirst) =>
        newestFirst is { Count: > 0 } list ? new(list[^1], list[0], list.Count) : null;

    /// <summary>Option text.</summary>
    public string Label => Count == 1 ? $"EOD #{Newest.eod_nr}" : $"Last {Count} EODs";

    /// <summary>The dates description: <c>#oldest – #newest · start – end</c>.</summary>
    public string Caption => $"{(Count == 1 ? "" : $"#{Oldest.eod_nr} – #{Newest.eod_nr} · ")}"
        + $"{Format(Oldest.eod_started)} – {(Newest.eod_ended is > 0 ? Format(Newest.eod_ended.Value) : "now")}";

    /// <summary>The <c>{start/end}</c> bounds as venue-local DateTimes at minute
    /// resolution (seconds discarded), <see cref="MobileReports.Eods_Api"/>.<c>eod_started</c>
    /// of the oldest and <c>eod_ended</c> of the newest (when actually set).</summary>
    public DateTime Start => Minute(Oldest.eod_started);
    /// <summary>
    /// A zero or missing eod_ended means the newest EOD is still open, so End is null, and Caption
    /// shows "now" in its place.
    /// </summary>
    public DateTime? End => Newest.eod_ended is > 0 ? Minute(Newest.eod_ended.Value) : null;

    /// <summary>
    /// The stored values are Unix seconds in UTC and are converted to venue time before use; for
    /// example, 60 is one minute past the epoch in UTC.
    /// </summary>
    static DateTime Local(ulong s) => VenueTime.FromUtc(DateTime.UnixEpoch.AddSeconds(s));
    static DateTime Minute(ulong s)
    {
        var local = Local(s);
        // Flooring drops seconds and fractions, so 14:37:59.8 becomes 14:37:00 on the same date.
        return local.Date.AddMinutes(Math.Floor(local.TimeOfDay.TotalMinutes));
    }
    /// <summary>
    /// Zero prints a dash instead of the epoch date.
    /// </summary>
    static string Format(ulong s) => s == 0 ? "—" : Local(s).ToString("g");
}

/// <summary>
/// Resolves a <c>{n}Eods</c> selection to its bounding <see cref="EodRun"/>;
/// null when the selection isn't an Eods token or the lookup fails.
/// </summary>
public static class EodRuns
{
    /// <summary>
    /// <paramref name="eodQuery"/> is the link query carrying <c>{n}Eods</c>.
    /// </summary>
    public static async Task<EodRun?> ResolveAsync(JalsaLixApi api, string? eodQuery)
    {
        // Anything that isn't an {n}Eods token returns before any API call is made.
        if (LinkDates.ParseLastEods(eodQuery) is not { } n) return null;
        try
        {
            // Both an unsuccessful result and an exception yield null, so callers cannot tell a
            // failed lookup from an empty list.
            var r = await api.GetLastEodsAsync(n);
            return r.Success ? EodRun.From(r.Value) : null;
        }
        catch
        {
            return null;
        }
    }
}
