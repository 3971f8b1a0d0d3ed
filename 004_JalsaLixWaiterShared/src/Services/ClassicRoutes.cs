using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The routes of the classic reports (the old app's lists), each scoped to one EOD or one
/// cash-up. The scope travels in the query (eodId or cashupId, nr, started, ended), so a list
/// opened from a hub, a bookmark or a shared link shows the same report.
/// </summary>
public static class ClassicRoutes
{
    /// <summary>What a classic report is about.</summary>
    public enum ScopeKind { Eod, Cashup }

    /// <summary>
    /// One EOD or one cash-up, with the number and times it is shown with. Times are Unix
    /// seconds; a cash-up scope carries none.
    /// </summary>
    public sealed record Scope(ScopeKind Kind, Guid Id, int? Nr, long? Started, long? Ended)
    {
        public Guid? EodId => Kind == ScopeKind.Eod ? Id : null;
        public Guid? CashupId => Kind == ScopeKind.Cashup ? Id : null;

        /// <summary>"EOD #12" or "Cashup #3"; without a number just the kind.</summary>
        public string Label => (Kind == ScopeKind.Eod ? "EOD" : "Cashup") + (Nr is { } n ? $" #{n}" : "");

        /// <summary>The classic hub of this EOD or cash-up.</summary>
        public string HubHref() =>
            (Kind == ScopeKind.Eod ? $"reports/classic/eods/{Id}" : $"reports/classic/cashups/{Id}")
            + Query(Parts(this, withId: false));

        public static Scope Of(Eods_Api e) =>
            new(ScopeKind.Eod, e.eod_id, e.eod_nr, (long)e.eod_started, (long?)e.eod_ended);
    }

    /// <summary>
    /// The scope named by a page's query; null when it names neither an EOD nor a cash-up. A
    /// cash-up id wins over an EOD id, being the narrower of the two.
    /// </summary>
    public static Scope? Parse(Guid? eodId, Guid? cashupId, int? nr, long? started, long? ended)
    {
        if (cashupId is { } c && c != Guid.Empty) return new Scope(ScopeKind.Cashup, c, nr, null, null);
        if (eodId is { } e && e != Guid.Empty) return new Scope(ScopeKind.Eod, e, nr, started, ended);
        return null;
    }

    /// <summary>One classic list ("employees", "voids", "groups", "orders", "payments") for the
    /// scope; without a scope the list shows the current EOD.</summary>
    public static string List(string view, Scope? scope) =>
        $"reports/classic/{view}" + (scope is null ? "" : Query(Parts(scope, withId: true)));

    /// <summary>The items of one item group, titled with the group's name.</summary>
    public static string GroupItems(Guid groupId, string? groupName, Scope scope)
    {
        var parts = Parts(scope, withId: true);
        if (!string.IsNullOrWhiteSpace(groupName)) parts.Insert(0, "name=" + Uri.EscapeDataString(groupName));
        return $"reports/classic/groups/{groupId}" + Query(parts);
    }

    /// <summary>The classic hub of one EOD.</summary>
    public static string EodHub(Eods_Api e) => Scope.Of(e).HubHref();

    // The summary row last opened, kept so its hub shows the figures without a lookup. Only the
    // latest of each kind is kept: it is the one the next page is about.
    private static Eods_Api? _eod;
    private static Cashups_Api? _cashup;

    /// <summary>Keeps the EOD row that is being opened for the hub that shows it.</summary>
    public static void Remember(Eods_Api e) => _eod = e;

    /// <summary>Keeps the cash-up row that is being opened for the hub that shows it.</summary>
    public static void Remember(Cashups_Api c) => _cashup = c;

    public static Eods_Api? RememberedEod(Guid id) => _eod is { } e && e.eod_id == id ? e : null;

    public static Cashups_Api? RememberedCashup(Guid id) => _cashup is { } c && c.cashup_id == id ? c : null;

    private static List<string> Parts(Scope s, bool withId)
    {
        var q = new List<string>();
        if (withId) q.Add((s.Kind == ScopeKind.Eod ? "eodId=" : "cashupId=") + s.Id);
        if (s.Nr is { } nr) q.Add($"nr={nr}");
        if (s.Started is { } st) q.Add($"started={st}");
        if (s.Ended is { } en) q.Add($"ended={en}");
        return q;
    }

    private static string Query(List<string> parts) => parts.Count == 0 ? "" : "?" + string.Join("&", parts);
}
