using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    #region Quick apply (confirmed QR payments) + head poll

    /// <summary>
    /// Result of applying a site's confirmed QR payments to one receipt. The counts and totals
    /// cover only this call, so a repeat call that finds nothing new reports zero, not the
    /// receipt's running totals.
    /// </summary>
    public class ZapperApplyResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// How many confirmed QR payments were applied to the receipt this call.
        /// </summary>
        public int applied_count { get; set; }

        /// <summary>Sum of the order lines added for those payments.</summary>
        public decimal applied_total_brutto { get; set; }

        /// <summary>
        /// True while a zapper payment is parked waiting. Gating state — clients
        /// just read it.
        /// </summary>
        public bool receipt_busy { get; set; }

        /// <summary>
        /// True when this call finished the order (fully settled). Lets the
        /// client force-print regardless of the auto-print setting.
        /// </summary>
        public bool order_finished { get; set; }

        /// <summary>
        /// Cash actually applied by this call's zapper lines (negative for refund
        /// receipts). 0 when nothing was applied.
        /// </summary>
        public decimal zapper_paid_brutto { get; set; }

        /// <summary>
        /// The applier's result text, verbatim, for the client's result box
        /// (may be empty).
        /// </summary>
        public string result_text { get; set; }
    }

    #endregion

    #region Generate payment QR

    /// <summary>
    /// Asks the server to make a payment code for one order. The server takes the amount from the
    /// order, which is why the request carries no amount.
    /// </summary>
    public class ZapperPayQrRequest_Api
    {
        /// <summary>The order to pay.</summary>
        public Guid order_id { get; set; }
    }

    /// <summary>
    /// The code is sent as plain text so that each client can draw its own QR image. amount_brutto
    /// is the amount the code asks for and can be shown next to it.
    /// </summary>
    public class ZapperPayQrResponse_Api : BaseApiResponse
    {
        /// <summary>Payment code string — data only, the client renders it as a QR.</summary>
        public string code { get; set; }
        public decimal amount_brutto { get; set; }
        /// <summary>The consumer app link for the same payment.</summary>
        public string app_link { get; set; }
    }

    #endregion

    #region Payments browser

    /// <summary>
    /// Dates travel as strings and the server fills in missing ones. With neither set the query
    /// covers today only; with only from_date set it covers that single day.
    /// </summary>
    public class ZapperPaymentsRequest_Api
    {
        public string from_date { get; set; }   // optional; defaults to today
        public string to_date { get; set; }     // optional; inclusive, defaults to from_date
        public bool problems_only { get; set; }
        public string zapper_id { get; set; }   // optional hint/search
        /// <summary>
        /// The server caps the number of rows by this value. The shown code sets no default for it
        /// here.
        /// </summary>
        public int max_rows { get; set; }
    }

    /// <summary>
    /// Payment list for one date range, joining the provider's feed with the POS's own lines. When
    /// zapper_checked is false the rows come from data the server already held.
    /// </summary>
    public class ZapperPaymentsResponse_Api : BaseApiResponse
    {
        /// <summary>Kill-switch state. When false the rest are just 0/empty.</summary>
        public bool zapper_enabled { get; set; }
        /// <summary>Platform switch for this site.</summary>
        public bool new_platform { get; set; }
        /// <summary>True when the server reached into Zapper for this response.</summary>
        public bool zapper_checked { get; set; }
        public int site_id { get; set; }
        public string feed_status { get; set; }
        /// <summary>
        /// Text of a failed feed fetch. The rows can still hold POS-side data when this is set.
        /// </summary>
        public string zapper_error { get; set; }
        public List<ZapperPaymentRow_Api> rows { get; set; }
        public ZapperPaymentsSummary_Api summary { get; set; }
    }

    /// <summary>
    /// One provider payment matched against the POS. The POS cross-reference fields stay empty when
    /// no order matches.
    /// </summary>
    public class ZapperPaymentRow_Api
    {
        public string zapper_id { get; set; }
        /// <summary>
        /// Milliseconds since the Unix epoch, null when the feed has no time. paid_at_text is the
        /// same moment already formatted in local time, so clients need not convert it.
        /// </summary>
        public ulong? paid_at { get; set; }          // ms epoch
        public string paid_at_text { get; set; }     // "yyyy-MM-dd HH:mm" local
        public int merchant_site_id { get; set; }
        public string merchant_site_name { get; set; }
        public string customer { get; set; }
        public string payment_method { get; set; }
        public string payment_status { get; set; }

        public decimal bill_amount { get; set; }
        public decimal customer_bill { get; set; }
        public decimal tip { get; set; }
        public decimal service_charge { get; set; }
        public decimal processed { get; set; }
        public decimal customer_paid { get; set; }
        public decimal voucher_merchant { get; set; }
        public decimal voucher_zapper { get; set; }
        public string vouchers_text { get; set; }

        public decimal fee { get; set; }
        public decimal fee_tax { get; set; }
        public decimal settlement { get; set; }
        public string settlement_status { get; set; }   // "settled" / "pending"
        public ulong? settled_at { get; set; }

        // POS cross-ref
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public int order_status { get; set; }
        public bool is_refund_receipt { get; set; }
        public decimal pos_total { get; set; }
        public decimal pos_tip { get; set; }
        public string pos_status_name { get; set; }
        /// <summary>
        /// The POS payment line this row matched. When several lines share one provider id, the
        /// full list is in pos_lines.
        /// </summary>
        public Guid rpayment_id { get; set; }
        public Guid outpayment_id { get; set; }
        public string pos_state { get; set; }
        public string pos_state_reason { get; set; }
        public bool refund_failed { get; set; }

        /// <summary>
        /// These flags only mark the row as a problem. Clients show them and do not derive them
        /// again.
        /// </summary>
        public bool order_mismatch { get; set; }
        public bool amount_mismatch { get; set; }

        /// <summary>
        /// Backend action gates — what the client may offer.
        /// </summary>
        public bool can_import { get; set; }
        public bool can_refund { get; set; }
        /// <summary>
        /// Zapper lines on the order, with line state. Several POS lines can
        /// share one Zapper id.
        /// </summary>
        public List<ZapperPaymentPosLine_Api> pos_lines { get; set; }
        /// <summary>
        /// The provider's own object, passed through unchanged for display or diagnosis.
        /// </summary>
        public string raw_json { get; set; }   // verbatim Zapper object
    }

    /// <summary>
    /// One POS payment line carrying a given provider id. Two or more such lines for the same id
    /// show that the payment was booked more than once.
    /// </summary>
    public class ZapperPaymentPosLine_Api
    {
        public Guid rpayment_id { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public decimal pos_total { get; set; }
        public string pos_status_name { get; set; }
        public string pos_state { get; set; }
        public bool is_refund_receipt { get; set; }
    }

    /// <summary>
    /// Totals and per-state counts over the returned rows. Each int counts rows in one
    /// reconciliation state, and problems counts all rows flagged as problems.
    /// </summary>
    public class ZapperPaymentsSummary_Api
    {
        public int count { get; set; }
        public decimal processed { get; set; }
        public decimal fees { get; set; }
        public decimal voucher_merchant { get; set; }
        public decimal voucher_zapper { get; set; }
        public decimal settlement { get; set; }
        public decimal settlement_pending { get; set; }
        public decimal pos_booked { get; set; }
        public decimal pos_refunded { get; set; }
        public decimal adjustments { get; set; }

        public int problems { get; set; }
        public int booked { get; set; }
        public int parked { get; set; }
        public int voided { get; set; }
        public int order_voided { get; set; }
        public int queued { get; set; }
        public int failed { get; set; }
        public int missing { get; set; }
        public int orphan { get; set; }
        public int declined { get; set; }
        public int not_on_zapper { get; set; }
        public int refunded { get; set; }
        public int unverified { get; set; }
        public int amount_mismatch { get; set; }
    }

    #endregion

    #region Import / refund

    /// <summary>
    /// Books a provider payment that has no POS line onto its order. Sending it again is reported
    /// through already_imported, not booked a second time.
    /// </summary>
    public class ZapperImportRequest_Api
    {
        public string zapper_id { get; set; }
    }

    public class ZapperImportResponse_Api : BaseApiResponse
    {
        public bool ok { get; set; }
        public bool already_imported { get; set; }
        public string result_text { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public string pos_state { get; set; }
        public Guid outpayment_id { get; set; }
    }

    /// <summary>
    /// Refunds one POS payment line. It carries a manager PIN or user for an override when the
    /// caller lacks the right.
    /// </summary>
    public class ZapperRefundRequest_Api : IOverridable_Api
    {
        public Guid rpayment_id { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    public class ZapperRefundResponse_Api : BaseApiResponse
    {
        public bool refunded { get; set; }
        public string result_text { get; set; }
    }

    #endregion
}
