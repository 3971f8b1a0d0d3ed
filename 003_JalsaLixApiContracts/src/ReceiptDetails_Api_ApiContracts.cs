/*
 * Shapes for one receipt's detail view, requested by receipt_id. The response bundles the receipt
 * number, two rendered text bodies, label and value sections, item lines, payments, kitchen
 * tickets, security log entries, out-order and out-payment records and print jobs. Nearly every
 * field is a string or a nullable decimal, so values arrive preformatted, and an absent amount
 * stays null rather than becoming 0.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class ReceiptDetailsRequest_Api
    {
        public Guid receipt_id { get; set; }
    }

    /// <summary>
    /// A group of label and value pairs. Sections keep their list order.
    /// </summary>
    public class ReceiptDetailSection_Api
    {
        public List<ReceiptDetailField_Api> fields { get; set; }
    }

    public class ReceiptDetailField_Api
    {
        public string label { get; set; }

        public string value { get; set; }
    }

    public class ReceiptDetailItem_Api
    {
        /// <summary>
        /// A plain int weight used for ordering. A missing value reads as 0.
        /// </summary>
        public int display_weight { get; set; }

        /// <summary>
        /// Type and status are strings, not codes, so compare them as text.
        /// </summary>
        public string type { get; set; }

        public string status { get; set; }

        public string name { get; set; }

        public string kitchen_name { get; set; }

        /// <summary>
        /// Holds the parent line's name rather than an id. Together with modifiers_count it ties
        /// modifier lines to their parent.
        /// </summary>
        public string parent_name { get; set; }

        public int modifiers_count { get; set; }

        /// <summary>
        /// Amounts are nullable, so a line without a price keeps null. Summing them needs null
        /// handling.
        /// </summary>
        public decimal? qty { get; set; }

        public decimal? one_brutto { get; set; }

        public decimal? total_brutto { get; set; }

        public string price_level { get; set; }

        public string ringup_user { get; set; }

        public string ringup_pos { get; set; }

        /// <summary>
        /// Times and user or POS references here are all preformatted strings.
        /// </summary>
        public string printed { get; set; }

        public string kitchen_printed { get; set; }

        public string voided { get; set; }

        public string voided_by { get; set; }

        public string voided_mgr { get; set; }

        public string void_reason { get; set; }

        public string void_comment { get; set; }

        /// <summary>
        /// Three discount amounts, a brutto value, a rate and a max brutto, each nullable
        /// independently of the others.
        /// </summary>
        public decimal? discount_brutto { get; set; }

        public decimal? discount_rate { get; set; }

        public decimal? discount_maxbrutto { get; set; }

        public string discount_name { get; set; }

        public string discount_by { get; set; }

        public decimal? comm_total { get; set; }

        public string comm_user { get; set; }

        public string created { get; set; }
    }

    /// <summary>
    /// One payment. Type and status are strings, and the tip, cashback and rate are separate
    /// nullable decimals.
    /// </summary>
    public class ReceiptDetailPayment_Api
    {
        public string status { get; set; }

        public string payment_type { get; set; }

        public string name { get; set; }

        public decimal? total_brutto { get; set; }

        public decimal? tip_brutto { get; set; }

        public decimal? cashback_brutto { get; set; }

        public decimal? currency_rate { get; set; }

        public string customer { get; set; }

        public string hms_room { get; set; }

        /// <summary>
        /// Separate status strings for the pay call and the void call.
        /// </summary>
        public string api_status_pay { get; set; }

        public string api_status_void { get; set; }

        public string printed { get; set; }

        public string descr { get; set; }

        public string created { get; set; }
    }

    /// <summary>
    /// A generic log entry. info_a, info_b and info_t are untyped strings whose meaning depends on
    /// type and function.
    /// </summary>
    public class ReceiptSecLog_Api
    {
        public string type { get; set; }

        public string function { get; set; }

        public string created { get; set; }

        public string pos { get; set; }

        public string employee { get; set; }

        public string manager { get; set; }

        public string info_a { get; set; }

        public string info_b { get; set; }

        public string info_t { get; set; }

        public string comment { get; set; }
    }

    /// <summary>
    /// All detail lists sit side by side at the top level, so each one must be checked for null on
    /// its own.
    /// </summary>
    public class ReceiptDetailsResponse_Api : BaseApiResponse
    {
        public string receipt_number { get; set; }

        /// <summary>
        /// Two prebuilt text bodies, sent ready to display.
        /// </summary>
        public string guest_check_text { get; set; }

        public string sales_receipt_text { get; set; }

        public List<ReceiptDetailSection_Api> sections { get; set; }

        public List<ReceiptDetailItem_Api> items { get; set; }

        public List<ReceiptDetailPayment_Api> payments { get; set; }

        public List<KTicket_Api> ktickets { get; set; }

        public List<ReceiptSecLog_Api> seclogs { get; set; }

        public List<OutOrder_Api> outorders { get; set; }
        public List<OutPayment_Api> outpayments { get; set; }

        public List<PrintJob_Api> print_jobs { get; set; }
    }
}
