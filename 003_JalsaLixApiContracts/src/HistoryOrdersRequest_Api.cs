/*
 * Paged history query: the four nullable ids are alternative scopes, and PageIndex with PageSize
 * select the page of results.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>POST_BO_HistoryOrders — one of the four date-scope keys.</summary>
    public class HistoryOrdersRequest_Api
    {
        public System.Nullable<System.Guid> cashup_id { get; set; }
        public System.Nullable<System.Guid> clockin_id { get; set; }
        public System.Nullable<System.Guid> eod_id { get; set; }
        public System.Nullable<System.Guid> session_id { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
