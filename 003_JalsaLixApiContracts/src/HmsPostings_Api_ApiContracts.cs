/*
 * Shapes for listing HMS postings with filters and for reading one order's exchange log.
 * HmsPostingsRequest_Api filters by date, by clock time, by EOD number range or by status, and it
 * caps the rows. The response returns HmsPosting_Api rows along with switch flags and a flag
 * saying whether the time and EOD filters were applied. HmsExchangeRequest_Api takes one order_id,
 * and the response lists that order's exchange items under its order number.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class HmsPosting_Api
    {
        public Guid rpayment_id { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }

        /// <summary>
        /// Timestamps in these rows (finalized, last_attempt) are strings, not DateTime, so their
        /// format is whatever the sender wrote. Parse them with care.
        /// </summary>
        public string finalized { get; set; }

        public int payment_type { get; set; }
        public string payment_name { get; set; }
        public decimal amount { get; set; }

        public string room { get; set; }

        public string posting_ref { get; set; }

        /// <summary>
        /// The status is sent both as a raw int and as a display name. Filtering uses the int, as
        /// in the request's apistatus.
        /// </summary>
        public int apistatus { get; set; }
        public string apistatus_name { get; set; }
        public string last_error { get; set; }
        public string last_attempt { get; set; }

        public bool in_window { get; set; }
    }

    public class HmsPostingsRequest_Api
    {
        /// <summary>
        /// Every filter is nullable, so null means that filter is absent. The time filters are
        /// strings, separate from the DateTime date bounds.
        /// </summary>
        public DateTime? from { get; set; }
        public DateTime? to { get; set; }

        public string from_time { get; set; }
        public string to_time { get; set; }

        public int? from_eod_nr { get; set; }
        public int? to_eod_nr { get; set; }

        public int? apistatus { get; set; }

        /// <summary>
        /// Not nullable, so a missing value arrives as 0 rather than null.
        /// </summary>
        public int max_rows { get; set; }
    }

    public class HmsPostingsResponse_Api : BaseApiResponse
    {
        public bool queue_enabled { get; set; }

        public bool q2b_enabled { get; set; }
        public bool hotelier_enabled { get; set; }

        public List<HmsPosting_Api> postings { get; set; }

        /// <summary>
        /// Reports whether from_time, to_time and the EOD range took effect. A caller can use it to
        /// warn when they were ignored.
        /// </summary>
        public bool time_eod_filters_applied { get; set; }
    }

    public class HmsExchangeItem_Api
    {
        public string created { get; set; }

        public string msg_name { get; set; }

        public string msg_type { get; set; }

        public int payment_type { get; set; }

        public bool is_error { get; set; }

        public string payment_line { get; set; }

        /// <summary>
        /// Raw message payload kept as one string.
        /// </summary>
        public string data { get; set; }
    }

    public class HmsExchangeRequest_Api
    {
        public Guid order_id { get; set; }
    }

    public class HmsExchangeResponse_Api : BaseApiResponse
    {
        public string order_number { get; set; }

        public List<HmsExchangeItem_Api> items { get; set; }
    }
}
