/*
 * Request and response shapes for applying SnapScan and Zapper payments and for sending an SMS pay
 * link. Each request is keyed by order_id. The responses report counts, amounts and text, and
 * SmsBalanceResponse_Api returns a balance with an ok flag.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class SnapScanApplyRequest_Api
    {
        public Guid order_id { get; set; }
    }

    public class SnapScanApplyResponse_Api : BaseApiResponse
    {
        public int applied_count { get; set; }
        public decimal applied_total_brutto { get; set; }

        /// <summary>
        /// Reports that the receipt was busy. A client can read it apart from applied_count being
        /// 0.
        /// </summary>
        public bool receipt_busy { get; set; }

        public string result_text { get; set; }
    }

    public class SmsPayLinkRequest_Api
    {
        public Guid order_id { get; set; }

        /// <summary>
        /// The phone number as a free string.
        /// </summary>
        public string tel { get; set; }

        /// <summary>
        /// Not nullable, so a missing value arrives as Guid.Empty.
        /// </summary>
        public Guid op_id { get; set; }
    }

    public class SmsPayLinkResponse_Api : BaseApiResponse
    {
        public bool ok { get; set; }

        public string result_text { get; set; }

        public decimal remaining_balance { get; set; }

        /// <summary>
        /// Flags a repeated request; the ok and balance fields are still sent with it.
        /// </summary>
        public bool replayed { get; set; }
    }

    public class SmsBalanceResponse_Api : BaseApiResponse
    {
        public bool ok { get; set; }
        public decimal balance { get; set; }
    }

    /// <summary>
    /// Carries only order_id.
    /// </summary>
    public class ZapperApplyRequest_Api
    {
        public Guid order_id { get; set; }
    }
}
