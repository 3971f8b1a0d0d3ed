/*
 * Drawer history reply grouped by register. Each register carries its id, number, title, whether
 * it is the caller's, and a slots array. Each slot describes one drawer option with its cashup,
 * note, cash figures, float, cashback, status text, and flags for orders and logs.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class DrawerHistorySlot_Api
    {
        /// <summary>
        /// Same 0..3 drawer option numbering as DrawerSlot_Api.option.
        /// </summary>
        public int option { get; set; }
        public string letter { get; set; }
        public bool is_public { get; set; }
        /// <summary>non-null only when occupied - fields below are null when unoccupied.</summary>
        public System.Nullable<System.Guid> cashup_id { get; set; }
        public string note { get; set; }
        public System.Nullable<decimal> current_cash { get; set; }
        /// <summary>
        /// cash_orders and cashback are not nullable, unlike the amounts around them, so an
        /// unoccupied slot still reports a number: 0 unless set.
        /// </summary>
        public decimal cash_orders { get; set; }
        public System.Nullable<decimal> paid_in_out { get; set; }
        public string float_label { get; set; }
        public System.Nullable<decimal> float_amount { get; set; }
        public decimal cashback { get; set; }
        public string status { get; set; }
        public bool has_orders { get; set; }
        public bool has_logs { get; set; }
    }

    public class DrawerHistoryRegister_Api
    {
        public System.Guid cr_id { get; set; }
        public int cr_nr { get; set; }
        public string title { get; set; }
        public bool is_this_register { get; set; }
        public DrawerHistorySlot_Api[] slots { get; set; }
    }

    public class DrawerHistoryResponse_Api : BaseApiResponse
    {
        public DrawerHistoryRegister_Api[] registers { get; set; }
    }
}
