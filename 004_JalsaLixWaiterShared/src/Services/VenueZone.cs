namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Where a venue's time zone came from, as the service sent it: serialized zone rules, a zone id
/// and a fixed UTC offset, tried in that order (<see cref="VenueTime"/>). Kept with a report
/// snapshot so a shared report shows the venue's own clock.
/// </summary>
public sealed record VenueZone(string? Rules, string? Id, int? UtcOffsetMin);
