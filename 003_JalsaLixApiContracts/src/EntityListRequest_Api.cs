using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Paging and filter input for entity list calls; PagedResult_Api echoes PageIndex and PageSize
    /// back so the client can tell which page a result belongs to.
    /// </summary>
    public class EntityListRequest_Api
    {
        public string Search { get; set; }
        /// <summary>
        /// Expected to match one of the SortFields constants declared on the listed contract type.
        /// </summary>
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        /// <summary>
        /// Paired with PageSize to select one page of the sorted list, as echoed in
        /// PagedResult_Api.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public bool IncludeInactive { get; set; }
        public bool IncludeService { get; set; } // Article Maintenance: also list service articles
    }

    /// <summary>
    /// One page of a list; TotalCount counts every matching row, not just Items, so clients can
    /// work out the page count from it.
    /// </summary>
    public class PagedResult_Api<T> : BaseApiResponse
    {
        public List<T> Items { get; set; }
        /// <summary>
        /// Page count is the ceiling of TotalCount over PageSize, e.g. 45 rows at 20 per page gives
        /// 3 pages.
        /// </summary>
        public int TotalCount { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        // Set true when an extended (time/category/PLU prefix) search filtered
        // this page; null for plain search. Lets clients surface "no match
        // found" rather than a misleading empty list. Only used by the
        // terminal-side transaction lookup search.
        public bool? ExtendedFiltersApplied { get; set; }
        // Set true when a time-based (hour) filter was part of an extended
        // search; null otherwise. While this holds, the Transactions tab skips
        // its usual recent_daystoshow cutoff — the time window alone defines
        // the range. Only used by the terminal-side transaction lookup search.
        public bool? TimeFiltersApplied { get; set; }
    }
}
