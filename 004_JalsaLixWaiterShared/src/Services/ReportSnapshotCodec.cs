using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The bytes of a shared report: the <see cref="ReportSnapshot"/> as UTF-8 JSON (its own
/// snake_case names), gzip-compressed. The snapshot carries its format name and version, so a
/// reader knows what it holds before it lays it on a page.
/// </summary>
public static class ReportSnapshotCodec
{
    public const string Damaged = "The shared report is damaged or incomplete.";
    public const string NotAReport = "This link doesn't hold a shared report.";
    public const string TooNew = "This report was shared from a newer version of the app — reload to update.";

    static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    /// <summary>
    /// Packs a snapshot, stamping it with the current format and version on the way.
    /// </summary>
    public static async Task<byte[]> EncodeAsync(ReportSnapshot snapshot, CancellationToken ct = default)
    {
        snapshot.Format = ReportSnapshot.FormatName;
        snapshot.FormatVersion = ReportSnapshot.Version;
        using var ms = new MemoryStream();
        await using (var gz = new GZipStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            await JsonSerializer.SerializeAsync(gz, snapshot, Json, ct);
        return ms.ToArray();
    }

    /// <summary>
    /// Unpacks a snapshot, or says why it can't: bytes that aren't gzip or JSON are damaged, a
    /// foreign format is not a report, a later version needs a newer app. Each reply gets back
    /// the sections it was asked with, which the JSON of a reply leaves out.
    /// </summary>
    public static async Task<(ReportSnapshot? Snapshot, string? Error)> DecodeAsync(byte[]? bytes, CancellationToken ct = default)
    {
        if (bytes is not { Length: > 0 }) return (null, Damaged);
        ReportSnapshot? s;
        try
        {
            using var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
            s = await JsonSerializer.DeserializeAsync<ReportSnapshot>(gz, Json, ct);
        }
        catch (Exception e) when (e is JsonException or InvalidDataException or NotSupportedException)
        {
            return (null, Damaged);
        }
        if (s is null) return (null, Damaged);
        if (s.Format != ReportSnapshot.FormatName) return (null, NotAReport);
        if (s.FormatVersion > ReportSnapshot.Version) return (null, TooNew);
        s.Stores ??= [];
        foreach (var part in s.Stores.SelectMany(x => x.Parts ??= []))
            if (part.Reply is { } reply) reply.RequestedSections = part.RequestedSections;
        return (s, null);
    }

    /// <summary>
    /// When a report was answered, for <see cref="ReportSnapshot.GeneratedAt"/>: the venue's
    /// wall clock with its UTC offset, ISO 8601, so any reader shows the venue's time.
    /// </summary>
    public static string Stamp(DateTime utc)
    {
        var u = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        return new DateTimeOffset(VenueTime.FromUtc(u), VenueTime.Zone.GetUtcOffset(u))
            .ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    }

    /// <summary>A page's filter state as <see cref="ReportSnapshot.Params"/>; null stays null.</summary>
    public static JsonElement? ToParams<T>(T value)
        => value is null ? null : JsonSerializer.SerializeToElement(value, Json);

    /// <summary>
    /// A page's filter state back from <see cref="ReportSnapshot.Params"/>, or default when there
    /// is none. A shape that doesn't fit throws JsonException, which the page's apply turns into
    /// "damaged".
    /// </summary>
    public static T? FromParams<T>(JsonElement? value)
        => value is not { ValueKind: not (JsonValueKind.Null or JsonValueKind.Undefined) } e
            ? default
            : e.Deserialize<T>(Json);
}
