namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One row in the admin support inbox list, shaped for templates:
/// identifier, who filed it, which site, status, summary, the
/// short plain-English line and the attachment counts. Property
/// names mirror the wire contract.
/// </summary>
public sealed record SupportTicketRow(
    string Id,
    string SiteId,
    string SiteName,
    string Status,
    string Summary,
    string FiledBy,
    DateTimeOffset CreatedUtc,
    DateTimeOffset UpdatedUtc,
    int PhotoCount,
    bool? HasFinding = null,
    int VoiceCount = 0,
    string? Type = null,
    int VideoCount = 0,
    string? InShort = null,
    int? Number = null,
    bool? Archived = null);

/// <summary>
/// A page off the inbox — <c>Total</c> is the match count,
/// <c>Items</c> is the page itself. Counts per status band ride
/// <see cref="Counts"/>.
/// </summary>
public sealed record SupportTicketPage(
    int Total,
    List<SupportTicketRow> Items,
    SupportInboxCounts? Counts = null);

/// <summary>
/// Per-status counts for the support tablist badges.
/// </summary>
public sealed record SupportInboxCounts(
    int New,
    int Investigating,
    int Waiting,
    int Answered,
    int Closed,
    int Archived);

/// <summary>
/// Bulk archive/unarchive request.
/// </summary>
public sealed record SupportArchiveSet(List<string> Ids, bool Archive);

/// <summary>Archive response — rows actually changed.</summary>
public sealed record SupportArchiveResult(int Changed);
