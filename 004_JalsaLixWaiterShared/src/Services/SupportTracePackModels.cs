/*
 * Records for trace pack listings: each row describes one pack, and a page pairs a Total with its
 * rows.
 */
namespace JalsaLix.Waiter.Shared.Services;

public sealed record TracePackRow(
    string Id,
    string? SiteName,
    string? CompanyName,
    string Container,
    string Prefix,
    string? Reason,
    string? PcHostname,
    int? CrNr,
    DateTimeOffset CreatedUtc);

public sealed record TracePackPageWire(
    int Total,
    List<TracePackRow> Items);
