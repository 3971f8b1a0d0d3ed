using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One page of a classic summary list (the MobileReports rows: EODs, cash-ups, and the
    /// groups, items, orders, staff and voids of one EOD or cash-up). offset and fetch count rows,
    /// not pages; sort_key is a SortProperties name with an optional "_DESC" suffix, e.g.
    /// "eod_nr_DESC".
    /// </summary>
    public class SummaryListRequest_Api
    {
        /// <summary>
        /// The EOD or the cash-up the rows belong to; both null for the EOD and cash-up lists
        /// themselves.
        /// </summary>
        public Guid? eod_id { get; set; }
        public Guid? cashup_id { get; set; }
        /// <summary>Only for the items list: the group whose items are listed.</summary>
        public Guid? group_id { get; set; }
        /// <summary>Only for the orders list: "tables" or "tabs".</summary>
        public string orders_mode { get; set; }
        public int offset { get; set; }
        public int fetch { get; set; }
        public string sort_key { get; set; }
    }
}
