using System;
using System.Collections.Generic;
using System.Linq;
using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Whether the till can be updated <b>without interrupting anyone's work</b>. It carries a headline, the facts that
/// were seen, and advice on what to do.
///
/// It is read from data a till already has: sign-ins (<see cref="Session_Api"/>) and open orders.
/// </summary>
/// <param name="Facts">What was seen: who is signed in, and whether any orders are open.</param>
/// <param name="Advice">What that means for the next few minutes, and what the person is being asked to do.</param>
public sealed record UpdateReadiness(ReadinessLevel Level, string Headline, string Facts, string Advice)
{
    /// <summary>A session that is a started login.</summary>
    public static bool IsSignedIn(Session_Api s) => s.session_type == SessionTypeT.Login && s.session_status == SessionStatusT.Started;

    /// <summary>
    /// Where somebody is <b>working</b>. This is the cash register, with the PC name added when there is one.
    /// Without a register it is the PC name alone.
    /// </summary>
    public static string Where(Session_Api s)
    {
        // A blank or whitespace host name is treated as missing so it never shows up as empty
        // brackets.
        var hostname = string.IsNullOrWhiteSpace(s.session_hostname) ? null : s.session_hostname.Trim();

        // Register 7 on host "BAR1" gives "POS #7 (BAR1)"; register 7 with no host gives "POS #7".
        if (s.session_cash_register_nr is { } register)
            return hostname is null ? $"POS #{register}" : $"POS #{register} ({hostname})";

        return hostname ?? "a PC";
    }
    
    /// <summary>
    /// Decides readiness from three things: who is signed in, how many orders are open on a screen, and how many
    /// orders are open at all. A null list or count means it could not be read.
    /// </summary>
    public static UpdateReadiness Evaluate(IReadOnlyList<Session_Api>? signedIn, string? signInsError,
        int? openOrders, int busyOrders, string? ordersError)
    {
        var facts = new List<string>();

        // An empty list is read as nobody, but a null list adds no fact here; the unreadable case
        // is reported further down.
        if (signedIn is { Count: > 0 } people)
            facts.Add(SignedInText(people));
        else if (signedIn is not null)
            facts.Add("nobody is signed in");
        
        // busyOrders is not nullable, so it is always trusted, even when the open-order count
        // could not be read.
        if (busyOrders > 0)
            facts.Add(busyOrders == 1 ? "1 order is open on a screen" : $"{busyOrders} orders are open on a screen");

        if (openOrders is { } open)
            facts.Add(open switch { 1 => "1 open order", 0 => "no open orders", var n => $"{n} open orders" });

        // Someone signed in means Wait.
        if (signedIn is { Count: > 0 })
        {
            return new(ReadinessLevel.Wait, "Wait - someone is working", Join(facts),
                "A PC where someone is signed in is skipped unless you tick Force, and Force closes JalsaLix in front of them.");
        }

        // An order open on a screen also means Wait.
        if (busyOrders > 0)
        {
            return new(ReadinessLevel.Wait, "Wait - someone is working", Join(facts),
                "Whoever has it open is signed in: their PC is skipped unless you tick Force, and Force closes JalsaLix in front of them.");
        }

        // Either half unreachable means we do not KNOW - and "clear to update" is the one claim this page must not
        // make on a guess.
        if (signedIn is null || openOrders is null)
        {
            if (signedIn is null)
                facts.Add("sign-ins couldn't be read (" + (signInsError ?? "no answer") + ")");
            if (openOrders is null)
                facts.Add("open orders couldn't be read (" + (ordersError ?? "no answer") + ")");

            return new(ReadinessLevel.Unknown, "Can't tell", Join(facts), "Check with the venue before you install.");
        }

        // By now openOrders is known to be non-null, so this only separates trading from idle.
        if (openOrders is > 0)
        {
            return new(ReadinessLevel.Trading, "OK, but the venue is trading", Join(facts),
                "Open orders are saved and stay open, but each PC is out for 1-2 minutes, and the whole site for about 2 minutes while the service PC updates.");
        }

        // Clear carries empty advice on purpose; Note and Severity still describe it.
        return new(ReadinessLevel.Clear, "Clear to update", Join(facts), "");
    }

    private static string SignedInText(IReadOnlyList<Session_Api> people)
    {
        if (people.Count == 1)
            return Name(people[0]) + " is signed in at " + Where(people[0]);

        // Three names at most, and then a count.
        var names = string.Join(", ", people.Take(3).Select(s => Name(s) + " at " + Where(s)));

        if (people.Count > 3) names += $" and {people.Count - 3} more";

        return $"{people.Count} people are signed in: {names}";
    }

    internal static string Name(Session_Api s) => string.IsNullOrWhiteSpace(s.session_user_name)
        ? "someone" : s.session_user_name.Trim();

    private static string Join(List<string> facts)
    {
        var sentence = string.Join(" · ", facts);
        // Only the first character is capitalised, so "nobody is signed in · no open orders"
        // becomes "Nobody is signed in · no open orders". An empty list stays empty rather than
        // indexing past the end.
        return sentence.Length == 0 ? sentence : char.ToUpperInvariant(sentence[0]) + sentence[1..];
    }

    /// <summary>
    /// Unknown and any other level map to Info.
    /// </summary>
    public Severity Severity => Level switch
    {
        ReadinessLevel.Wait     => Severity.Error,
        ReadinessLevel.Trading  => Severity.Warning,
        ReadinessLevel.Clear    => Severity.Success,
        _                       => Severity.Info,
    };

    /// <summary>What was seen when this was decided.</summary>
    public string Note => "Right now: " + Facts + ".";
}

/// <summary>
/// The venue's time zone, and conversions between server UTC times and venue wall-clock time.
/// Until a zone is set, the local zone is used.
/// </summary>
public static class VenueTime
{
    /// <summary>
    /// _isSet is kept apart from _zone, because _zone falls back to Local even when nothing was
    /// set.
    /// </summary>
    private static bool _isSet;
    private static VenueZone? _source;
    private static TimeZoneInfo _zone = TimeZoneInfo.Local;
    internal static TimeProvider Clock = TimeProvider.System;

    /// <summary>True when a venue zone has been set, or a shared one is in use.</summary>
    public static bool IsSet => _shared is not null || _isSet;

    /// <summary>Where the zone came from: the shared one when present, otherwise the one last set.</summary>
    public static VenueZone? Source => _shared?.source ?? _source;

    /// <summary>
    /// Sets the venue zone. It tries serialized rules first, then a zone id, then a fixed UTC offset. When none of
    /// them resolves, the local zone is used and the zone counts as not set.
    /// </summary>
    public static void Set(string? timeZoneRules, string? timeZoneId, int? utcOffsetMin)
    {
        var zone = Resolve(timeZoneRules, timeZoneId, utcOffsetMin);
        // A failed Set replaces any earlier venue zone with Local; it does not keep the last good
        // one.
        _zone = zone ?? TimeZoneInfo.Local;
        _isSet = zone is not null;
        // Only a resolved zone keeps its inputs, so Source stays null when Set fell back to Local.
        _source = zone is not null ? new VenueZone(timeZoneRules, timeZoneId, utcOffsetMin) : null;
    }

    /// <summary>Back to the local zone, not set.</summary>
    public static void Reset()
    {
        _zone = TimeZoneInfo.Local;
        _isSet = false;
        _source = null;
    }

    private static TimeZoneInfo? Resolve(string? timeZoneRules, string? timeZoneId, int? utcOffsetMin)
    {
        TimeZoneInfo? zone = null;

        if (!string.IsNullOrWhiteSpace(timeZoneRules))
        {
            // Any parse failure drops through to the next source instead of throwing.
            try { zone = TimeZoneInfo.FromSerializedString(timeZoneRules); }
            catch (Exception) { zone = null; }
        }

        if (zone is null && !string.IsNullOrWhiteSpace(timeZoneId))
        {
            try { zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId); }
            catch (Exception) { zone = null; }
        }

        if (zone is null && utcOffsetMin is { } minutes)
        {
            var offset = TimeSpan.FromMinutes(minutes);
            // Offset -360 gives a zone named "Venue UTC-06:00" with no daylight-saving rules.
            // CreateCustomTimeZone throws for offsets outside what TimeZoneInfo allows, and this
            // step has no catch.
            zone = TimeZoneInfo.CreateCustomTimeZone("Venue " + OffsetLabel(offset), offset, OffsetLabel(offset), OffsetLabel(offset));
        }

        return zone;
    }

    // The zone carried by the current page's shared snapshot, and where it came from.
    private static (TimeZoneInfo zone, VenueZone source)? _shared;

    /// <summary>Page counter, bumped in <c>EndShared</c>. <see cref="UseShared"/> ignores a zone handed in for an
    /// earlier page.</summary>
    public static int Page { get; private set; }


    /// <summary>Replaces <see cref="Zone"/>/<see cref="Source"/> with the shared snapshot's zone. Nothing happens
    /// when <paramref name="page"/> is no longer the current page. A zone that does not resolve clears the shared
    /// one.</summary>
    public static void UseShared(VenueZone? zone, int page)
    {
        // A snapshot resolved for an earlier page arrives after EndShared has bumped Page, and it
        // is dropped so it cannot overwrite the newer page's state.
        if (page != Page) return;

        var parsed = zone is null ? null : Resolve(zone.Rules, zone.Id, zone.UtcOffsetMin);

        // An unresolved zone clears _shared, so Zone falls back to the zone from Set rather than
        // keeping a stale shared one.
        _shared = parsed is null ? null : (parsed, zone!);
    }


    /// <summary>Drops the shared zone and moves on to the next page.</summary>
    public static void EndShared()
    {
        _shared = null;
        // Bumping Page makes every outstanding UseShared call for the page just ended a no-op.
        Page++;
    }

    /// <summary>
    /// The shared snapshot wins over the zone from Set whenever one is present.
    /// </summary>
    public static TimeZoneInfo Zone => _shared?.zone ?? _zone;

    // ---- Conversion -----------------------------------------------------------------
    //
    // Orders, reservations and notes carry UTC unix seconds. These render them as
    // venue wall-clock time.
    
    /// <summary>Venue-local time for a ulong UTC-unix-seconds value - the timestamps the orders and
    /// reservations carry. Null when unset (0 / null), so a caller can fall back the same as it
    /// always has.</summary>
    public static DateTime? FromUnix(ulong? unixSeconds) =>
        unixSeconds is null or 0 ? null : FromUtc(DateTime.UnixEpoch.AddSeconds(unixSeconds.Value));


    /// <summary>venue time, <paramref name="empty"/> when unset - what every page wanted writing around it the same way, so it is asked once.</summary>
    public static string Fmt(this ulong? unixSeconds, string format = "g", string empty = "") =>
        FromUnix(unixSeconds)?.ToString(format) ?? empty;


    /// <summary>Venue-local time for signed UTC-unix seconds. Null when unset (0 / null).</summary>
    public static DateTime? FromUnix(long? unixSeconds) =>
        unixSeconds is null or 0 ? null : FromUtc(DateTime.UnixEpoch.AddSeconds(unixSeconds.Value));


    /// <summary>Venue time for signed unix seconds, <paramref name="empty"/> when unset.</summary>
    public static string Fmt(long? unixSeconds, string format = "g", string empty = "") =>
        FromUnix(unixSeconds)?.ToString(format) ?? empty;


    /// <summary>Venue wall-clock time (kind Unspecified) for a clock reading that came from the server as UTC.</summary>
    public static DateTime FromUtc(DateTime utc) => DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), Zone), DateTimeKind.Unspecified);

    /// <summary>Venue now, read from <see cref="Clock"/>.</summary>
    public static DateTime Now => FromUtc(Clock.GetUtcNow().UtcDateTime);

    /// <summary>Venue date today - the start of today's range, 00:00:00.</summary>
    public static DateTime Today => Now.Date;

    /// <summary>
    /// Converts venue wall-clock time to UTC unix seconds. A time inside a daylight-saving gap is converted with
    /// the offset in force an hour earlier.
    /// </summary>
    public static long ToUnix(DateTime venueWallClock)
    {
        // Forced to Unspecified so ConvertTimeToUtc reads it as Zone wall time, whatever Kind the
        // caller passed.
        var wall = DateTime.SpecifyKind(venueWallClock, DateTimeKind.Unspecified);
        // In a gap, ConvertTimeToUtc would throw. Subtracting the offset from an hour before,
        // which is the pre-gap offset, maps for example 02:30 in a spring-forward gap at UTC+1 to
        // 01:30 UTC.
        var utc = Zone.IsInvalidTime(wall)
            ? wall - Zone.GetUtcOffset(wall.AddHours(-1))
            : TimeZoneInfo.ConvertTimeToUtc(wall, Zone);

        // Whole seconds, truncated toward zero by the cast.
        return (long)(utc - DateTime.UnixEpoch).TotalSeconds;
    }


    /// <summary>True when a venue zone is set and its current offset differs from the local one.</summary>
    public static bool DiffersFromBrowser => IsSet && Zone.GetUtcOffset(DateTime.UtcNow) != TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
    
    /// <summary>The venue's current offset, e.g. <i>"UTC-06:00"</i>.</summary>
    public static string CurrentOffsetLabel => OffsetLabel(Zone.GetUtcOffset(DateTime.UtcNow));
    /// <summary>
    /// Duration drops the sign so it is written once by hand; -5:30 gives "UTC-05:30", and zero
    /// gives "UTC+00:00".
    /// </summary>
    private static string OffsetLabel(TimeSpan offset)
        => $"UTC{(offset < TimeSpan.Zero ? "-" : "+")}{offset.Duration():hh\\:mm}";
}
