using System.Collections.Generic;
using System.Linq;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services
{
    // Matching reports against a request's text: every report of every set is paired with its set, and a pair matches when
    // every term of the text is contained in the report's name together with its set's name.
    //
    // The haystack is lowercased before the comparison; the terms come from PeriodPhrase.Words.
    public static class ReportSetSearch
    {
        // sets: the report-set list to search; term: the user's raw text for one phrase (one or several terms to AND).
        // A pair matches when EVERY term is contained in it; no terms → nothing matched (the lookup simply comes back empty).
        // Returned in the catalogue's own order.
        public static List<(ReportSet_Api Set, Report_Api Report)> Match(IEnumerable<ReportSet_Api> sets, string term)
        {
            var words = PeriodPhrase.Words(term);
            // Empty or blank text returns no matches rather than every report.
            if (words.Length == 0) return new List<(ReportSet_Api, Report_Api)>();
            return sets
                .SelectMany(s => (s.reportset_reports ?? new List<Report_Api>()).Select(r => (Set: s, Report: r)))
                .Where(x =>
                {
                    // The space keeps the two names apart, so a term only matches across them if
                    // it contains a space itself. Matching ignores case only as far as the terms
                    // arrive lowercase.
                    var haystack = (x.Report.report_name + " " + x.Set.reportset_name).ToLowerInvariant();
                    return words.All(haystack.Contains);   // ALL terms within this ONE report and its set
                })
                .ToList();
        }
    }
}
