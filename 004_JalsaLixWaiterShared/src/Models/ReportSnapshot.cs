using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// The stored data of one printed report: the replies each store returned,
/// so the report can be rendered again from the same payload. The wire is
/// plain JSON with snake_case names.
/// </summary>
public sealed class ReportSnapshot
{
    /// <summary>
    /// Identifies the payload type on the "format" field and is paired with Version on
    /// "format_version".
    /// </summary>
    public const string FormatName = "jalsalix-report-data";

    /// <summary>The current snapshot format version.</summary>
    public const int Version = 1;

    /// <summary>
    /// These are expected to hold FormatName and Version when the snapshot is written.
    /// </summary>
    [JsonPropertyName("format")]
    public string Format { get; set; }

    [JsonPropertyName("format_version")]
    public int FormatVersion { get; set; }

    [JsonPropertyName("venue_time")]
    public VenueZone? VenueTime { get; set; }

    [JsonPropertyName("app_version")]
    public string AppVersion { get; set; }

    [JsonPropertyName("generated_at")]
    public string GeneratedAt { get; set; }

    [JsonPropertyName("took_ms")]
    public int? TookMs { get; set; }

    /// <summary>The title's date line, resolved once when the report was
    /// produced.</summary>
    [JsonPropertyName("period")]
    public string Period { get; set; }

    [JsonPropertyName("stores_text")]
    public string StoresText { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; } = "";

    [JsonPropertyName("report")]
    public string Report { get; set; } = "";

    /// <summary>The identity key of the report this snapshot belongs to.</summary>
    [JsonPropertyName("route_key")]
    public string? RouteKey { get; set; }

    /// <summary>The page's own filter state, kept verbatim.</summary>
    [JsonPropertyName("params")]
    public JsonElement? Params { get; set; }

    /// <summary>One entry per store.</summary>
    [JsonPropertyName("stores")]
    public List<ReportSnapshotStore> Stores { get; set; } = [];
}

/// <summary>One store's slice of a report snapshot.</summary>
public sealed class ReportSnapshotStore
{
    /// <summary>The version the store's POS reported; null when it is not
    /// known.</summary>
    [JsonPropertyName("pos_version")]
    public string? PosVersion { get; set; }

    /// <summary>The site this slice was fetched from.</summary>
    [JsonPropertyName("site_id")]
    public string SiteId { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    /// <summary>Every part the slice holds.</summary>
    [JsonPropertyName("parts")]
    public List<ReportSnapshotPart> Parts { get; set; } = [];

    /// <summary>The named part, or null when this slice never carried it.</summary>
    public ReportSnapshotPart? Part(string key) =>
        Parts.FirstOrDefault(p => p.Key == key);
}

/// <summary>
/// One named piece of a store's fetch: EITHER a <see cref="Reply"/> payload
/// (with the sections it was asked for) OR a transport <see cref="Error"/>
/// with its HTTP status.
/// </summary>
public sealed class ReportSnapshotPart
{
    [JsonPropertyName("key")]
    public string Key { get; set; } = "";

    [JsonPropertyName("reply")]
    public CustomReportResponse? Reply { get; set; }

    [JsonPropertyName("requested_sections")]
    public List<string>? RequestedSections { get; set; }

    [JsonPropertyName("error")]
    public string? Error { get; set; }

    /// <summary>Null when the request never reached the server.</summary>
    [JsonPropertyName("http_status")]
    public int? HttpStatus { get; set; }

    /// <summary>
    /// A part counts as a success only when Success is true and Value is non-null. A success that
    /// has no value is stored as an error with an empty message.
    /// </summary>
    public static ReportSnapshotPart Of(string key, ApiResult<CustomReportResponse> r) =>
        r.Success && r.Value is { } reply
            ? new ReportSnapshotPart
            {
                Key = key,
                Reply = reply,
                RequestedSections = reply.RequestedSections?.ToList(),
            }
            : new ReportSnapshotPart { Key = key, Error = r.Error ?? "", HttpStatus = r.HttpStatus };

    /// <summary>
    /// Rebuilds the result from whichever side was stored, the reply taking priority, so a loaded
    /// snapshot renders through the same path as a live fetch. A part with neither a reply nor an
    /// error comes back as a failure with "" and no status.
    /// </summary>
    public ApiResult<CustomReportResponse> ToResult() =>
        Reply is { } reply
            ? ApiResult<CustomReportResponse>.Ok(reply)
            : ApiResult<CustomReportResponse>.Fail(Error ?? "", HttpStatus);
}

/// <summary>The report kinds a snapshot can hold — a closed set.</summary>
public static class ReportKinds
{
    /// <summary>
    /// These strings are written into stored snapshots, so renaming one would orphan the snapshots
    /// that already use the old value.
    /// </summary>
    public const string ProductMix = "product-mix";
    public const string GrowthComparison = "growth-comparison";
    public const string SalesComparison = "sales-comparison";
    public const string ReportSets = "report-sets";
    public const string EodRange = "eod-range";
    public const string Attendance = "attendance";
    public const string SalesSummaryRange = "sales-summary-range";
    public const string AuditTrail = "audit-trail";
    public const string DeletedItems = "deleted-items";
    public const string EodSummary = "eod-summary";
    public const string CashupDetail = "cashup-detail";

    /// <summary>
    /// The page route for a kind. Null for an unknown kind or for a detail
    /// kind whose <paramref name="routeKey"/> (the id) does not parse.
    /// </summary>
    public static string? Route(string kind, string? routeKey) => kind switch
    {
        ProductMix => "reports/product-mix",
        GrowthComparison => "reports/growth-comparison",
        SalesComparison => "reports/sales-comparison",
        ReportSets => "backoffice/sets",
        EodRange => "reports/eod-range",
        Attendance => "reports/attendance",
        SalesSummaryRange => "reports/sales-summary-range",
        AuditTrail => "reports/audit-trail",
        DeletedItems => "reports/deleted-items",
        // the route carries the parsed id, not the raw text
        EodSummary => Guid.TryParse(routeKey, out var eodId) ? $"reports/eods/{eodId}" : null,
        CashupDetail => Guid.TryParse(routeKey, out var cashupId) ? $"reports/cashups/{cashupId}" : null,
        _ => null,
    };

    /// <summary>The page component that renders a kind.</summary>
    public static Type? Page(string kind) => kind switch
    {
        ProductMix => typeof(Pages.Reports.ProductMix),
        GrowthComparison => typeof(Pages.Reports.GrowthComparison),
        SalesComparison => typeof(Pages.Reports.SalesComparison),
        ReportSets => typeof(Pages.Reports.ReportSets),
        EodRange => typeof(Pages.Reports.EodRange),
        Attendance => typeof(Pages.Reports.Attendance),
        SalesSummaryRange => typeof(Pages.Reports.SalesSummaryRange),
        AuditTrail => typeof(Pages.Reports.AuditTrail),
        DeletedItems => typeof(Pages.Reports.DeletedItems),
        EodSummary => typeof(Pages.Reports.EodSummary),
        CashupDetail => typeof(Pages.Reports.CashupDetail),
        _ => null,
    };

    /// <summary>The component parameters for a kind's page: the id, as a
    /// Guid, for the detail kinds (null when it does not parse), empty for
    /// every other kind.</summary>
    public static Dictionary<string, object?>? PageParameters(string kind, string? routeKey) => kind switch
    {
        EodSummary => Guid.TryParse(routeKey, out var eodId)
            ? new() { ["EodId"] = eodId }
            : null,
        CashupDetail => Guid.TryParse(routeKey, out var cashupId)
            ? new() { ["CashupId"] = cashupId }
            : null,
        _ => [],
    };

    /// <summary>False for the kinds whose payload carries no <c>names</c>
    /// table: ProductMix, GrowthComparison and EodRange.</summary>
    public static bool HasNames(string kind) =>
        kind != ProductMix && kind != GrowthComparison && kind != EodRange;

    /// <summary>Range text for a report's title line, with or without the
    /// times of day.</summary>
    public static string RangeText(DateTime from, DateTime to, bool withTimes) =>
        withTimes ? $"{from:d} {from:HH:mm} – {to:d} {to:HH:mm}" : $"{from:d} – {to:d}";

    /// <summary>Shows the times of day only when the range is not whole days
    /// (00:00 → 23:59).</summary>
    public static string RangeText(DateTime from, DateTime to) =>
        RangeText(from, to, from.TimeOfDay != TimeSpan.Zero || to.TimeOfDay != new TimeSpan(23, 59, 0));
}

/// <summary>
/// Timings reported with a report reply: the wait on the request and the
/// time spent queued.
/// </summary>
public sealed class ReportTiming
{
    public long WaitMs { get; set; }

    public int? QueuedSeconds { get; set; }

    /// <summary>Human time: seconds under a minute, minutes and seconds under
    /// an hour, otherwise hours and minutes.</summary>
    public static string Format(TimeSpan t)
    {
        // Anything under one second, zero included, prints this text rather than "0 s".
        if (t < TimeSpan.FromSeconds(1))
            return "under 1 s";

        // Rounds half away from zero, so 59.5 s becomes 60 and moves into the minutes branch as "1
        // m".
        var secs = (long)Math.Round(t.TotalSeconds, MidpointRounding.AwayFromZero);
        if (secs < 60)
            return $"{secs} s";
        if (secs < 3_600)
            return secs % 60 == 0 ? $"{secs / 60} m" : $"{secs / 60} m {secs % 60} s";
        // Rounds to the nearest minute before splitting, so 7,170 s (1 h 59 m 30 s) becomes 120
        // minutes and prints "2 h", not "1 h 60 m".
        var min = (secs + 30) / 60; // minute-rounded: a zero remainder is a bare hour
        return min % 60 == 0 ? $"{min / 60} h" : $"{min / 60} h {min % 60} m";
    }

    /// <summary>
    /// Joins the POS time and, when non-zero, the queued time into one display
    /// line; empty when neither is known.
    /// </summary>
    public static string Detail(int? posSeconds, int? queuedSeconds)
    {
        var parts = new List<string>(2);
        // POS time is shown even when it is zero, whereas queue time is shown only when it is
        // positive.
        if (posSeconds is { } pos)
            parts.Add("POS " + Format(TimeSpan.FromSeconds(pos)));
        if (queuedSeconds is { } q && q > 0)
            parts.Add("queue " + Format(TimeSpan.FromSeconds(q)));
        // Joins with " · ", so the result is "" when neither part is present.
        return string.Join(" · ", parts);
    }

    /// <summary>One store's share of a round's replies: POS times, queued
    /// times and waits are each summed. Null when no reply carried
    /// timings.</summary>
    public static StoreTook? Store(string name, IEnumerable<CustomReportResponse> replies)
    {
        // Replies that are null or carry no Timing are dropped, so the later Timing! accesses only
        // ever see stamped replies.
        var stamped = replies.Where(r => r?.Timing is not null).ToList();
        if (stamped.Count == 0)
            return null;
        // Stays null unless at least one reply reported a POS duration; replies without one count
        // as zero in the sum. For example, durations 4, null and 6 give 10, while null, null and
        // null give null, which Detail then leaves out.
        var posSeconds = stamped.Any(r => r.GenerateDurationSeconds is not null)
            ? stamped.Sum(r => r.GenerateDurationSeconds ?? 0)
            : (int?)null;
        // Follows the same rule for queued seconds. A total of zero is kept as a value here but is
        // still left out of the line, because Detail requires q > 0.
        var queued = stamped.Any(r => r.Timing!.QueuedSeconds is not null)
            ? stamped.Sum(r => r.Timing!.QueuedSeconds ?? 0)
            : (int?)null;
        // The Took value is the sum of the waits across the stamped replies, for example 1,200 ms
        // plus 800 ms gives 2 s.
        return new StoreTook(
            name,
            TimeSpan.FromMilliseconds(stamped.Sum(r => r.Timing!.WaitMs)),
            Detail(posSeconds, queued));
    }
}

/// <summary>One store's fetch: its name, the time taken and the timing
/// detail line.</summary>
public sealed record StoreTook(string Name, TimeSpan Took, string? Detail);
