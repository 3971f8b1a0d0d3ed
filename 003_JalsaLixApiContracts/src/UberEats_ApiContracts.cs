/*
 * Defines request and response shapes for two order browsers that set incoming platform orders
 * beside the POS orders made from them. One browser covers Uber Eats and the other covers online
 * orders split by source. Both requests carry the same date, time-of-day and EOD windows, a
 * problems-only switch, exact lookups and a row cap. Both responses return an enabled flag, rows,
 * a summary of counts and time_eod_filters_applied. The online-orders response also lists its
 * sources, and their orgin_type values are what the request's source filter and each row's
 * orgin_type hold.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    #region Uber Eats orders (feed vs POS)

    /// <summary>
    /// Dates and times travel as strings and EOD numbers as nullable ints, so each bound can be
    /// left unset.
    /// </summary>
    public class UberEatsOrdersRequest_Api
    {
        public string from_date { get; set; }       // optional; defaults to today
        public string to_date { get; set; }         // optional; inclusive, defaults to from_date
        /// <summary>Time-of-day window (HH:mm).</summary>
        public string from_time { get; set; }
        public string to_time { get; set; }
        /// <summary>EOD-nr window; overrides the calendar dates.</summary>
        public int? from_eod_nr { get; set; }
        public int? to_eod_nr { get; set; }
        public bool problems_only { get; set; }
        /// <summary>Exact Uber id lookup.</summary>
        public string order_id { get; set; }
        /// <summary>Exact POS receipt/order-number lookup.</summary>
        public string order_number { get; set; }
        public int max_rows { get; set; }
    }

    public class UberEatsOrdersResponse_Api : BaseApiResponse
    {
        public bool ubereats_enabled { get; set; }   // kill-switch; when false the rest are just empty
        /// <summary>
        /// Uber store reference of this site.
        /// </summary>
        public string store_id { get; set; }
        public List<UberEatsOrderRow_Api> rows { get; set; }
        public UberEatsOrdersSummary_Api summary { get; set; }
        /// <summary>
        /// True when the time and/or EOD filters narrowed this page.
        /// </summary>
        public bool time_eod_filters_applied { get; set; }
    }

    /// <summary>
    /// One Uber order set beside its POS counterpart. Uber ids and state come first, then timing,
    /// then the POS cross-reference, then customer, amount, reason and journalling time.
    /// </summary>
    public class UberEatsOrderRow_Api
    {
        public string uber_order_id { get; set; }
        public string uber_display_id { get; set; }

        public string state { get; set; }
        public bool is_problem { get; set; }

        /// <summary>
        /// Times are ms epoch and nullable; each paired _text field holds the local "yyyy-MM-dd
        /// HH:mm" display form, and promised_at and journalled_at follow the same pairing.
        /// </summary>
        public ulong? placed_at { get; set; }         // ms epoch
        public string placed_at_text { get; set; }    // "yyyy-MM-dd HH:mm" local
        public ulong? promised_at { get; set; }
        public string promised_at_text { get; set; }
        public string order_type { get; set; }        // DELIVERY|PICKUP

        // POS cross-ref (0/empty when the POS never made the order)
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        /// <summary>
        /// order_status is nullable here, unlike order_nr, so a row with no POS order can carry a
        /// null status while order_nr stays 0.
        /// </summary>
        public int? order_status { get; set; }
        public bool acknowledged { get; set; }

        public string customer { get; set; }
        /// <summary>
        /// total is nullable as well, so a missing amount is told apart from a zero total.
        /// </summary>
        public decimal? total { get; set; }
        public string reason { get; set; }
        public ulong? journalled_at { get; set; }     // ms epoch
        public string journalled_at_text { get; set; }

        /// <summary>Verbatim order object.</summary>
        public string raw_json { get; set; }
    }

    /// <summary>
    /// Counts rows per outcome, with problems held as its own count.
    /// </summary>
    public class UberEatsOrdersSummary_Api
    {
        public int total { get; set; }
        public int landed { get; set; }
        public int not_acknowledged { get; set; }
        public int refused { get; set; }
        public int skipped { get; set; }
        public int unreadable { get; set; }
        public int voided { get; set; }
        public int overdue { get; set; }
        public int problems { get; set; }
    }

    #endregion

    #region Online orders

    /// <summary>
    /// Has the same window and lookup fields as UberEatsOrdersRequest_Api, with external_id in
    /// place of the Uber id lookup and an optional source filter.
    /// </summary>
    public class OnlineOrdersRequest_Api
    {
        public string from_date { get; set; }
        public string to_date { get; set; }
        public string from_time { get; set; }
        public string to_time { get; set; }
        public int? from_eod_nr { get; set; }
        public int? to_eod_nr { get; set; }
        public bool problems_only { get; set; }
        public string external_id { get; set; }
        public string order_number { get; set; }
        /// <summary>
        /// Takes an orgin_type value as listed in OnlineOrdersResponse_Api.sources; null leaves the
        /// source unset.
        /// </summary>
        public int? source { get; set; }             // orgin_type
        public int max_rows { get; set; }
    }

    public class OnlineOrdersResponse_Api : BaseApiResponse
    {
        public bool onlineorder_enabled { get; set; }
        public List<OnlineOrderSource_Api> sources { get; set; }
        public List<OnlineOrderRow_Api> rows { get; set; }
        public OnlineOrdersSummary_Api summary { get; set; }
        public bool time_eod_filters_applied { get; set; }
    }

    /// <summary>
    /// Pairs an orgin_type number with a display name.
    /// </summary>
    public class OnlineOrderSource_Api
    {
        public int orgin_type { get; set; }
        public string name { get; set; }
    }

    public class OnlineOrderRow_Api
    {
        /// <summary>
        /// This is a nullable int, while the request's external_id is a string, so a lookup sends
        /// the number as text.
        /// </summary>
        public int? external_id { get; set; }
        public int orgin_type { get; set; }
        public string source { get; set; }
        public string state { get; set; }
        public string error_code { get; set; }
        public bool is_problem { get; set; }
        public ulong? placed_at { get; set; }
        public string placed_at_text { get; set; }
        public ulong? promised_at { get; set; }
        public string promised_at_text { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public int? order_status { get; set; }
        public string customer { get; set; }
        public decimal? total { get; set; }
        public string reason { get; set; }
        public ulong? journalled_at { get; set; }
        public string journalled_at_text { get; set; }
        public string raw_json { get; set; }
    }

    /// <summary>
    /// Shares total, landed, voided, overdue, refused and problems with the Uber summary, and adds
    /// duplicate, rejected and unavailable counts.
    /// </summary>
    public class OnlineOrdersSummary_Api
    {
        public int total { get; set; }
        public int landed { get; set; }
        public int voided { get; set; }
        public int overdue { get; set; }
        public int refused { get; set; }
        public int duplicate { get; set; }
        public int rejected { get; set; }
        public int unavailable { get; set; }
        public int problems { get; set; }
    }

    #endregion
}
