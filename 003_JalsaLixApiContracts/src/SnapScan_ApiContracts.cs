/*
 * Defines the request and response shapes for a SnapScan payments browser that lists SnapScan
 * payments beside the POS orders and apply-queue entries they were matched to, plus a per-row
 * action call. A client sends SnapScanPaymentsRequest_Api and gets back rows with a totals
 * summary. It may then send SnapScanPaymentActionRequest_Api naming one row by its SnapScan
 * payment_id. The action response echoes the order and payment ids and the row's resulting
 * pos_state.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    #region Payments browser

    /// <summary>
    /// The filters combine a date range and a problems-only switch with two exact lookups: one by
    /// SnapScan id, one by POS order number.
    /// </summary>
    public class SnapScanPaymentsRequest_Api
    {
        public string from_date { get; set; }   // yyyy-MM-dd, optional (default today)
        public string to_date { get; set; }     // yyyy-MM-dd, optional (inclusive)
        public bool problems_only { get; set; }
        /// <summary>
        /// This is a plain int, so an omitted payment_id arrives as 0, which falls outside the
        /// "&gt; 0" lookup case.
        /// </summary>
        public int payment_id { get; set; }     // > 0 = lookup one SnapScan payment by its server id
        public string order_number { get; set; } // exact receipt/order number lookup
        public bool include_pending { get; set; }
        public int max_rows { get; set; }
    }

    /// <summary>
    /// feed_count is a separate figure from summary.count, which counts only the rows in this
    /// response.
    /// </summary>
    public class SnapScanPaymentsResponse_Api : BaseApiResponse
    {
        public bool snapscan_enabled { get; set; }
        /// <summary>True when this call actually reached SnapScan, not the cache.</summary>
        public bool snapscan_checked { get; set; }
        public string snapscan_error { get; set; }     // feed fetch failure
        /// <summary>Site's SnapCode id.</summary>
        public string snap_code { get; set; }
        public bool apply_queue_enabled { get; set; }
        public bool truncated { get; set; }
        public int feed_count { get; set; }
        public List<SnapScanPaymentRow_Api> rows { get; set; }
        public SnapScanPaymentsSummary_Api summary { get; set; }
    }

    /// <summary>
    /// One reconciled payment. SnapScan-side fields come first, then the POS order and payment it
    /// matched, then the apply-queue entry, then the mismatch flags and the can_park, can_apply and
    /// can_import gates.
    /// </summary>
    public class SnapScanPaymentRow_Api
    {
        /// <summary>
        /// The action request addresses rows by this same SnapScan id.
        /// </summary>
        public int payment_id { get; set; }            // 0 = never sent/posted to SnapScan
        /// <summary>
        /// This is nullable, so a row with no SnapScan payment time carries null rather than 0;
        /// paid_at_text is its display form.
        /// </summary>
        public ulong? paid_at { get; set; }            // ms epoch
        public string paid_at_text { get; set; }
        public string snap_status { get; set; }
        public string snap_code { get; set; }
        public string snap_code_reference { get; set; }
        public string auth_code { get; set; }
        public string user_reference { get; set; }
        public string merchant_reference { get; set; }
        public string statement_reference { get; set; }
        public string device_serial { get; set; }
        public string transaction_type { get; set; }
        public string payment_type { get; set; }
        public bool snap_is_refund { get; set; }
        public string extra_text { get; set; }
        /// <summary>
        /// total, tip and required are the SnapScan amounts, and pos_total and pos_tip below hold
        /// the POS side, so each row carries both sets for comparison.
        /// </summary>
        public decimal total { get; set; }
        public decimal tip { get; set; }
        public decimal required { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public int order_status { get; set; }
        public bool is_refund_receipt { get; set; }
        public decimal pos_total { get; set; }
        public decimal pos_tip { get; set; }
        public string pos_status_name { get; set; }
        /// <summary>
        /// These two ids are Guid.Empty when the server leaves them unset.
        /// </summary>
        public Guid rpayment_id { get; set; }
        public Guid outpayment_id { get; set; }
        public ulong? received_at { get; set; }         // queue row created (ms)
        public string received_at_text { get; set; }
        public ulong? booked_at { get; set; }            // booked on the order (ms)
        public string queue_status_name { get; set; }
        public bool queue_error { get; set; }
        /// <summary>The error text stored with the queue entry.</summary>
        public string queue_descr { get; set; }
        public string pos_state { get; set; }
        public string pos_state_reason { get; set; }
        public bool amount_mismatch { get; set; }
        public bool order_paid_otherwise { get; set; }
        public bool duplicate_lines { get; set; }

        public bool can_park { get; set; }
        public bool can_apply { get; set; }
        public bool can_import { get; set; }
        /// <summary>
        /// raw_json is kept apart from the queue row's own verbatim copy below.
        /// </summary>
        public string raw_json { get; set; }
        public string queue_raw_json { get; set; }       // verbatim queue row
    }

    /// <summary>
    /// Money totals are decimals and every other field is an int counter.
    /// </summary>
    public class SnapScanPaymentsSummary_Api
    {
        public int count { get; set; }                   // rows in this response
        public decimal completed_total { get; set; }
        public decimal tips { get; set; }
        public decimal settled_total { get; set; }
        public decimal settlement_pending { get; set; }
        public decimal pos_booked { get; set; }
        public decimal stranded_total { get; set; }
        public decimal orphan_total { get; set; }
        public int problems { get; set; }
        public int booked { get; set; }
        public int stranded { get; set; }
        public int order_voided { get; set; }
        public int parked { get; set; }
        public int voided { get; set; }
        public int queued { get; set; }
        public int failed { get; set; }
        public int missing { get; set; }
        public int orphan { get; set; }
        public int declined { get; set; }
        public int scan_pending { get; set; }
        public int not_on_snapscan { get; set; }
        public int manual { get; set; }
        public int unverified { get; set; }
        public int amount_mismatch { get; set; }
        public int double_charged { get; set; }
    }

    #endregion

    #region Per-row action

    /// <summary>
    /// action is a free string and payment_id is the SnapScan id taken from
    /// SnapScanPaymentRow_Api.payment_id; reason travels as text with the action.
    /// </summary>
    public class SnapScanPaymentActionRequest_Api
    {
        public string action { get; set; }
        public int payment_id { get; set; }    // SnapScan payment_id
        public string reason { get; set; }
    }

    /// <summary>
    /// Alongside ok and already_done, this echoes the affected order's ids and number and the
    /// resulting pos_state.
    /// </summary>
    public class SnapScanPaymentActionResponse_Api : BaseApiResponse
    {
        public bool ok { get; set; }
        /// <summary>The row was already in the target state.</summary>
        public bool already_done { get; set; }
        public string result_text { get; set; }
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        public string pos_state { get; set; }
        public Guid outpayment_id { get; set; }
        public Guid rpayment_id { get; set; }
    }

    #endregion
}
