using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_BO_ReceiptPrint — Back Office's row "Actions" menu (Order History and the
    /// Sales Report). One endpoint, `action` discriminator:
    ///   copy                — a receipt copy.
    ///   kitchen_resend      — resend the order to the kitchen printers.
    ///   zapper_confirmation — a Zapper transaction confirmation.
    /// </summary>
    public class BackOfficeReceiptPrintRequest_Api
    {
        /// <summary>
        /// These strings are the only valid values of action; keep them in step with the server.
        /// </summary>
        public const string ActionCopy = "copy";
        public const string ActionKitchenResend = "kitchen_resend";
        public const string ActionZapperConfirmation = "zapper_confirmation";

        /// <summary>receipt_queue.rcp_guid.</summary>
        public System.Guid receipt_id { get; set; }
        /// <summary>copy | kitchen_resend | zapper_confirmation.</summary>
        public string action { get; set; }
        /// <summary>
        /// Replaying the same op_id returns replayed=true and enqueues nothing, so keep it for
        /// retries of one click.
        /// </summary>
        public System.Guid op_id { get; set; }
        /// <summary>Printing terminal; omit this field
        /// entirely to print on the browsing terminal's own register.</summary>
        public System.Guid? acting_cr_id { get; set; }
        /// <summary>
        /// Needed only when the caller's own rights are not enough.
        /// </summary>
        public string override_pin { get; set; }
    }

    // POST_BO_ReceiptPrint responses vary by action (copy/zapper_confirmation → code; kitchen_resend → jobs count).
    // ONE flat shape
    public class BackOfficeReceiptPrintResponse_Api : BaseApiResponse
    {
        /// <summary>copy / zapper_confirmation: ReceiptPrintQueueCode.</summary>
        public string code { get; set; }
        /// <summary>op_id already recorded — unchanged, nothing enqueued.</summary>
        public bool replayed { get; set; }
        /// <summary>kitchen_resend: kitchen jobs queued.</summary>
        public int jobs { get; set; }
        /// <summary>
        /// Filled by the server; clients show it as is.
        /// </summary>
        public string printed_at { get; set; }
    }
}
