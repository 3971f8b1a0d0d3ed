/*
 * Describes one line of a pending order: quantity and money amounts, modifier links, send, print
 * and kitchen state, seat and split data, and measure values.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class PendingOrderItem_Api
    {
        public Guid item_id { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// item_qty is an int while item_measure and item_one_measure are decimals, so fractional
        /// amounts can be held only in the measure fields.
        /// </summary>
        public int item_qty { get; set; }
        public decimal item_price { get; set; }
        public decimal item_total { get; set; }
        public decimal item_unit_brutto { get; set; }
        public bool item_is_modifier { get; set; }
        public bool item_is_voided { get; set; }
        public string item_descr { get; set; }
        public int item_row_type { get; set; }
        public bool item_is_sent { get; set; }
        /// <summary>
        /// item_sent_unix is nullable and sits beside the plain item_is_sent flag, so an item
        /// marked sent can still lack a time.
        /// </summary>
        public UInt64? item_sent_unix { get; set; }
        public bool item_is_printed { get; set; }
        public bool item_is_kitchen_print { get; set; }
        public bool item_is_kitchen_hold { get; set; }
        /// <summary>
        /// The parent and modifier links are nullable Guids, so a line with none of them has all
        /// three null. item_split_nr is typed Guid?, not a number.
        /// </summary>
        public Guid? item_parent_id { get; set; }
        public Guid? item_modiftemp_id { get; set; }
        public Guid? item_modifitem_id { get; set; }
        public decimal? item_modifier_open_qty { get; set; }
        public int item_seat_nr { get; set; }
        public Guid? item_split_nr { get; set; }
        public decimal item_measure { get; set; }
        public decimal item_one_measure { get; set; }
        public bool item_is_scale { get; set; }
        public int item_display_weight { get; set; }
        public string item_pricelevel_name { get; set; }
    }
}
