using System;
using System.Collections.Generic;
using System.Linq;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Rules for the Server PC's till <b>copies</b>. These are kept apart from <see cref="TillWatchdogPolicy"/> on purpose.
/// The watchdog decides whether a running copy is <i>healthy enough to keep</i>. This class decides whether a copy
/// duplicates an earlier one, and whether it <i>should start at all</i>.
/// <para>
/// The class is static because it reads nothing and changes nothing. Each method is a question with inputs, so it
/// gives the same answer twice and can be tested by calling it.
/// </para>
/// </summary>
public static class TillCopiesPolicy
{
    /// <summary>
    /// True when a copy listed in <paramref name="earlier"/> is the same copy as the one asked about. That means the
    /// same cash register id and the same protected secret. An empty <paramref name="crId"/> never matches, and
    /// neither does an empty <paramref name="secretProtected"/>.
    /// </summary>
    public static bool IsCopyOfEarlier(Guid crId, string secretProtected,
        IEnumerable<(Guid CrId, string SecretProtected)> earlier)
        => crId != Guid.Empty
            && !string.IsNullOrEmpty(secretProtected)
            && earlier.Any(e => e.CrId == crId
                && string.Equals(e.SecretProtected, secretProtected, StringComparison.Ordinal));

    /// <summary>
    /// Whether the plain till copy starts at logon:
    /// <list type="bullet">
    /// <item>left alone on a PC that is not a till;</item>
    /// <item>not started when the plain role is unpaired but another role is paired;</item>
    /// <item>started otherwise.</item>
    /// </list>
    /// </summary>
    public static PlainAtLogon PlainStartsAtLogon(bool tillPc, bool plainPaired, bool anyRolePaired)
        => !tillPc ? PlainAtLogon.Leave
            : !plainPaired && anyRolePaired ? PlainAtLogon.DoesNotStart
            : PlainAtLogon.Starts;

    /// <summary>
    /// Leave means the caller changes nothing on a PC that is not a till; DoesNotStart is an active
    /// decision not to start the plain copy.
    /// </summary>
    public enum PlainAtLogon { Leave, Starts, DoesNotStart }
}
