using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalsaLix.Waiter.Shared.Services
{
    // What the device remembers about reports' sets, per account and per report, kept in IAppStorage.
    //
    // Two kinds, two scopes:
    //   picks.{user}.{reportId}  — the picks applied for this report, kept per report for this account.
    //   recent.{user}            — the last few reports this device ran, account-wide (most recent first).
    public static class ReportSetsMemory
    {
        private const string PicksPrefix = "waiter.reportsets.picks.";
        private const string RecentPrefix = "waiter.reportsets.recent.";

        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits with no hyphens, so keys stay stable.
        /// </summary>
        public static string PicksKey(string user, Guid reportId) => $"{PicksPrefix}{user}.{reportId:N}";
        public static string RecentKey(string user) => RecentPrefix + user;
        public const int RecentMax = 5;   // a handful, not a history

        public static RememberedPicks Load(IAppStorage storage, string user, Guid reportId)
        {
            var raw = storage.GetString(PicksKey(user, reportId));
            if (string.IsNullOrWhiteSpace(raw)) return null;   // nothing stored → not remembered
            try
            {
                var picks = JsonSerializer.Deserialize<RememberedPicks>(raw, Json);
                // Only version 1 with some picks counts. Any other version, or empty picks, reads
                // as nothing remembered.
                return picks is { V: 1, IsEmpty: false } ? picks : null;
            }
            catch
            {
                return null;   // corrupt → behave as not remembered
            }
        }

        public static void Save(IAppStorage storage, string user, Guid reportId, RememberedPicks picks)
        {
            var p = picks.Normalized();
            // Empty picks after normalizing delete the key rather than store an empty record.
            storage.SetString(PicksKey(user, reportId), p.IsEmpty ? null : JsonSerializer.Serialize(p, Json));
        }

        public static void Forget(IAppStorage storage, string user, Guid reportId) => storage.SetString(PicksKey(user, reportId), null);

        public static List<Guid> Recent(IAppStorage storage, string user)
        {
            var raw = storage.GetString(RecentKey(user));
            if (string.IsNullOrWhiteSpace(raw)) return new List<Guid>();
            // Distinct keeps the first, most recent, occurrence. Take trims an over-long stored
            // list to RecentMax.
            try { return (JsonSerializer.Deserialize<List<Guid>>(raw, Json) ?? new List<Guid>()).Distinct().Take(RecentMax).ToList(); }
            catch { return new List<Guid>(); }
        }

        // Dedup-to-front, capped; returns the new list.
        public static List<Guid> PushRecent(IAppStorage storage, string user, Guid reportId)
        {
            var list = Recent(storage, user);
            // Recent() has already deduplicated, so this removes the only copy if there is one.
            list.Remove(reportId);
            list.Insert(0, reportId);
            // Example: [A,B,C,D,E] with F pushed becomes [F,A,B,C,D,E], then is trimmed to
            // [F,A,B,C,D]. Pushing C instead gives [C,A,B,D,E].
            if (list.Count > RecentMax) list.RemoveRange(RecentMax, list.Count - RecentMax);
            storage.SetString(RecentKey(user), JsonSerializer.Serialize(list, Json));
            return list;
        }

        /// <summary>
        /// Property names are read ignoring case, and null properties are left out when writing.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    }
}
