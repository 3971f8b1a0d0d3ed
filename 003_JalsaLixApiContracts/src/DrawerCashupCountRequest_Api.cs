/*
 * Opens the count for one cashup. The request names the cashup, a kick flag and override
 * credentials. The reply describes the cashup's number, label, status and whether it is on this
 * register. It also gives flags for showing expected amounts, review, orders and logs, the tenders
 * with their expected and prefill amounts, the banknotes, and a kicked flag.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_DrawerCashupCount.
    /// </summary>
    public class DrawerCashupCountRequest_Api
        : IOverridable_Api
    {
        public System.Guid cashup_id { get; set; }
        public bool kick { get; set; }
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
    /// <summary>Expected/prefill from cashup_payment — preview-only by renderer, submitted totals are server-recomputed.</summary>
    public class CashupTender_Api
    {
        public System.Guid payment_id { get; set; }
        public string name { get; set; }
        public bool is_cash { get; set; }
        /// <summary>
        /// Both amounts are nullable, so a tender can arrive without an expected figure or a
        /// prefill, for example when show_expected is off on the reply.
        /// </summary>
        public decimal? expected { get; set; }
        public decimal? prefill { get; set; }
    }

    public class DrawerCashupCountResponse_Api : BaseApiResponse
    {
        public string code { get; set; }
        /// <summary>
        /// Echoes the requested cashup so the client can match the reply to the row it opened.
        /// </summary>
        public System.Guid cashup_id { get; set; }
        /// <summary>-1 when the drawer register no longer exists.</summary>
        public int cashup_nr { get; set; }
        public string label { get; set; }
        public int status { get; set; }
        public bool is_this_register { get; set; }
        public bool show_expected { get; set; }
        public bool allow_review { get; set; }
        public bool has_orders { get; set; }
        public bool has_logs { get; set; }
        public CashupTender_Api[] tenders { get; set; }
        public Banknote_Api[] banknotes { get; set; }
        public bool kicked { get; set; }
    }
}
