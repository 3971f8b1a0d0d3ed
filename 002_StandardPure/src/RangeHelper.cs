using System;
using System.Collections.Generic;
using System.Linq;

namespace StandardPure
{
    /// <summary>
    /// Merges day-relative time ranges and date ranges into non-overlapping sets, and drops records
    /// with repeated ids.
    /// </summary>
    public static class RangeHelper
    {
        private const int MinutesPerDay = 24 * 60; // 1440

        /// <summary>
        /// when a list of time ranges wraps or overlaps, this replaces them with one or more non-overlapping time ranges covering the same advertised hours
        /// in other words, merges ranges that overlap or abut at the same instant (e.g. 21:00–04:00 with 03:00–08:00 → 21:00–08:00).
        /// A range that wraps past midnight is treated as a closing + opening part of the day
        /// </summary>
        public static IList<(DateTime? from, DateTime? to)> DisjointTimeRanges(
            IList<(DateTime? from, DateTime? to)> values,
            Func<DateTime, DateTime>? toUtc = null)
        {
            // Null, empty or single-item input comes back as the same instance, unchanged.
            if (values is null || values.Count <= 1)
                return values;

            toUtc ??= (d) => d.ToUniversalTime();
            // One flag per minute of the day; a range marks the minutes [start, end) in UTC
            // minute-of-day terms.
            bool[] marked = new bool[MinutesPerDay];
            // The first original value seen for each boundary minute is kept, so results reuse
            // caller values instead of building new DateTimes.
            var startTimes = new Dictionary<int, DateTime>();
            var endTimes = new Dictionary<int, DateTime>();
            bool overlapping = false;
            bool fullDay = false;
            foreach (var v in values)
            {
                // A range with both ends open covers the whole day.
                if (!v.from.HasValue && !v.to.HasValue)
                {
                    fullDay = true;
                    overlapping |= Mark(marked, 0, MinutesPerDay);
                    continue;
                }
                DateTime? startUtc = v.from.HasValue ? toUtc(v.from.Value) : (DateTime?)null;
                DateTime? endUtc = v.to.HasValue ? toUtc(v.to.Value) : (DateTime?)null;
                // An open start counts as minute 0 and an open end as 1440, so (null, 08:00) marks
                // minutes 0 to 479.
                int startMin = startUtc.HasValue ? Minute(startUtc.Value) : 0;
                int endMin = endUtc.HasValue ? Minute(endUtc.Value) : MinutesPerDay;
                if (v.from.HasValue && !startTimes.ContainsKey(startMin))
                    startTimes[startMin] = v.from.Value;
                if (v.to.HasValue && !endTimes.ContainsKey(endMin))
                    endTimes[endMin] = v.to.Value;
                // Example: 21:00–04:00 marks 1260..1439 and then 0..239.
                if (startUtc.HasValue && endUtc.HasValue && startUtc.Value.TimeOfDay > endUtc.Value.TimeOfDay) // wraps past midnight → split into closing + opening part
                {
                    overlapping |= Mark(marked, startMin, MinutesPerDay);
                    overlapping |= Mark(marked, 0, endMin);
                    continue;
                }
                overlapping |= Mark(marked, startMin, endMin);
            }
            // Without any overlap the caller's list is returned untouched, even if ranges merely
            // abut.
            if (!overlapping)
                return values;
            if (fullDay)
                return new List<(DateTime? from, DateTime? to)> { (null, null) };
            var runs = new List<(int from, int to)>();
            for (int m = 0; m < MinutesPerDay; m++)
            {
                if (!marked[m])
                    continue;
                int from = m;
                // Scans to the end of a marked run; m stops on the first unmarked minute, which
                // becomes the exclusive end.
                while (m < MinutesPerDay && marked[m])
                    m++;
                runs.Add((from, m));
            }
            // Marks that cover all 1440 minutes without a fully open input come back as a pair of
            // open ranges split at the first value's instant.
            if (runs.Count == 1 && runs[0].from == 0 && runs[0].to == MinutesPerDay) // whole day covered → two open-ended ranges meeting at the same instant
            {
                DateTime day = values[0].from ?? values[0].to!.Value;
                return new List<(DateTime? from, DateTime? to)> { (day, null), (null, day) };
            }
            // A run starting at 00:00 and a run ending at 24:00 are one range across midnight, so
            // the first run's end becomes the end of the last run.
            if (runs.Count > 1 && runs[0].from == 0 && runs[runs.Count - 1].to == MinutesPerDay) // one run touching time 00:00 and one touching 23:59 → join into a wrap-around range
            {
                runs[runs.Count - 1] = (runs[runs.Count - 1].from, runs[0].to);
                runs.RemoveAt(0);
            }
            var result = new List<(DateTime? from, DateTime? to)>();
            foreach (var (from, to) in runs)
            {
                DateTime fromTime = default, toTime = default;
                // A boundary that matches no input start or end cannot be rebuilt as a DateTime,
                // so the original list is returned instead.
                if (from != 0 && !startTimes.TryGetValue(from, out fromTime))
                    return values;
                if (to != MinutesPerDay && !endTimes.TryGetValue(to, out toTime))
                    return values;
                // Minute 0 and minute 1440 map back to open ends.
                result.Add((from == 0 ? null : fromTime, to == MinutesPerDay ? null : toTime));
            }
            return result;
        }

        /// <summary>
        /// when a list of date ranges overlaps, merges the overlapping ones into one or more non-overlapping date ranges covering the same time period.
        /// Used when you need no overlapping ones
        /// </summary>
        public static IList<(DateTime? from, DateTime? to)> DisjointDateRanges(
            IList<(DateTime? from, DateTime? to)> values,
            Func<DateTime, long> key)
        {
            if (values is null || values.Count <= 1)
                return values;
            // Open ends become long.MinValue and long.MaxValue; empty or reversed ranges (start >=
            // end) are dropped from the merge.
            var normalized = values
                .Select(v => (from: v.from, to: v.to, start: v.from.HasValue ? key(v.from.Value) : long.MinValue, end: v.to.HasValue ? key(v.to.Value) : long.MaxValue))
                .Where(r => r.start < r.end)
                .OrderBy(r => r.start)
                .ToList();
            bool overlapping = false;
            // A sweep over start-sorted ranges: any start before the largest end seen so far is an
            // overlap. Merely touching ranges do not count.
            long covered = long.MinValue;
            foreach (var r in normalized)
            {
                if (r.start < covered)
                {
                    overlapping = true;
                    break;
                }
                covered = Math.Max(covered, r.end);
            }
            if (!overlapping)
                return values;
            if (values.Any(v => !v.from.HasValue && !v.to.HasValue))
                return new List<(DateTime? from, DateTime? to)> { (null, null) };
            var merged = new List<(DateTime? from, DateTime? to)>();
            var current = normalized[0];
            foreach (var r in normalized.Skip(1))
            {
                // Touching ranges (start == previous end) are merged as well once any real overlap
                // has been found.
                if (r.start <= current.end)  // adjacent or overlapping → merge
                {
                    if (r.end > current.end)
                        current = (current.from, r.to, current.start, r.end);
                }
                else
                {
                    merged.Add((current.from, current.to));
                    current = r;
                }
            }
            merged.Add((current.from, current.to));
            // Merging open starts with open ends can give one unbounded range, which is returned
            // as two half-open ranges meeting at an anchor date.
            if (merged.Count == 1 && merged[0].from is null && merged[0].to is null) // every range is open-ended → make it NOT open-ended
            {
                var dates = values.SelectMany(v => new DateTime?[] { v.from, v.to }).Where(b => b.HasValue).Select(b => b!.Value).ToList();
                // Prefers a date with a year strictly between 1753 and 9999 and falls back to the
                // first bounded date in the input.
                var anchor = dates.FirstOrDefault(b => b.Year > 1753 && b.Year < 9999);
                if (anchor == default) anchor = dates[0];
                return new List<(DateTime? from, DateTime? to)> { (null, anchor), (anchor, null) };
            }
            return merged;
        }

        /// <summary>
        /// returns the collection unchanged unless at least two values share the same <c>id</c> — then it returns a new <see cref="List{T}"/> with later duplicates removed.
        /// Items whose <c>id</c> is null are always kept
        /// </summary>
        public static IList<T> DistinctById<T>(IList<T> values, Func<T, Guid?> id)
        {
            if (values is null || values.Count <= 1)
                return values;
            // Only the first item for each id is kept, in input order.
            var seen = new HashSet<Guid>();
            var result = values.Where(v =>
            {
                var key = id(v);
                return !key.HasValue || seen.Add(key.Value); // a null id never collides with anything
            }).ToList();
            // A new list is returned only when something was removed; otherwise the caller's
            // instance comes back.
            if (result.Count != values.Count)
                return result;
            return values;
        }

        /// <summary>
        /// Minute of the day, 0..1439; seconds are ignored.
        /// </summary>
        private static int Minute(DateTime d) => (d.Hour * 60) + d.Minute;

        /// <summary>
        /// Marks [from, to) and reports whether any of those minutes was already marked.
        /// </summary>
        private static bool Mark(bool[] marked, int from, int to)
        {
            bool overlapping = false;
            for (int m = from; m < to; m++)
            {
                overlapping |= marked[m];
                marked[m] = true;
            }
            return overlapping;
        }
    }
}
