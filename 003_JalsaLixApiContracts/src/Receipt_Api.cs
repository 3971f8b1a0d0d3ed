/*
 * Describes one receipt as a flat list row: number, totals, status and type names, user, customer,
 * delivery, discount, comm, print, kitchen and payment-change data. Most time values are nullable
 * UInt64, so each can be absent. Counts such as receipt_print_qty and receipt_copies_qty are plain
 * Int32 and start at 0. SortFields lists four sort keys, each equal to a property name.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class Receipt_Api
    {
        public class SortFields
        {
            public const string receipt_finalized = "receipt_finalized";
            public const string receipt_nr = "receipt_nr";
            public const string receipt_total = "receipt_total";
            public const string receipt_created = "receipt_created";
        }

        public Guid receipt_id { get; set; }
        /// <summary>
        /// receipt_nr is a nullable Int32 and receipt_number a string, kept as two separate fields.
        /// </summary>
        public Int32? receipt_nr { get; set; }
        public string receipt_number { get; set; }
        /// <summary>
        /// receipt_finalized and receipt_created are both nullable UInt64, so a row can lack either
        /// time. Sorting by either key must handle nulls.
        /// </summary>
        public UInt64? receipt_finalized { get; set; }
        /// <summary>
        /// receipt_total is a non-nullable decimal, so an unset total reads as 0 rather than null.
        /// </summary>
        public decimal receipt_total { get; set; }
        public string receipt_type_name { get; set; }
        public string receipt_status_name { get; set; }
        /// <summary>
        /// receipt_eod_nr is a plain Int32 and starts at 0, while receipt_cashup_nr and
        /// receipt_customer_nr below are nullable.
        /// </summary>
        public Int32 receipt_eod_nr { get; set; }
        public string receipt_user_name { get; set; }
        public string receipt_price_level_name { get; set; }
        public Int32? receipt_price_level_backcolor { get; set; }
        public string receipt_desk { get; set; }
        /// <summary>
        /// receipt_orgin_id is a nullable Int32 with its type name beside it. receipt_orgin_guid
        /// further down is a separate Guid? field.
        /// </summary>
        public Int32? receipt_orgin_id { get; set; }
        public string receipt_orgin_type_name { get; set; }
        public UInt64? receipt_created { get; set; }
        public Int32? receipt_created_pos { get; set; }
        public Int32? receipt_closed_pos { get; set; }
        public String receipt_employee_name { get; set; }
        public string receipt_tag { get; set; }
        public Int32 receipt_guests { get; set; }
        /// <summary>
        /// The tip and discount amounts are plain decimals that start at 0. receipt_discount_max
        /// below is nullable.
        /// </summary>
        public decimal receipt_tip { get; set; }
        public decimal receipt_all_discounts { get; set; }
        public decimal receipt_discount { get; set; }
        public decimal receipt_discount_pct { get; set; }
        public string receipt_discount_comment { get; set; }
        public UInt64? receipt_printed { get; set; }
        public Int32 receipt_print_qty { get; set; }
        public Int32 receipt_copies_qty { get; set; }
        public Int32 receipt_ticket_nr { get; set; }
        /// <summary>
        /// These event times are nullable UInt64 values. receipt_payment_change_qty is a separate
        /// plain Int32 count, not derived from them in this class.
        /// </summary>
        public UInt64? receipt_kitchen_sent { get; set; }
        public UInt64? receipt_last_open { get; set; }
        public UInt64? receipt_modified { get; set; }
        public UInt64? receipt_split { get; set; }
        public UInt64? receipt_payment_changed { get; set; }
        public Int32 receipt_payment_change_qty { get; set; }
        public String receipt_customer_name { get; set; }
        public String receipt_customer_tel { get; set; }
        public String receipt_delivery_address { get; set; }
        public String receipt_delivery_instructions { get; set; }
        public String receipt_cashup_name { get; set; }
        public Int32? receipt_cashup_nr { get; set; }
        public string receipt_driver_name { get; set; }
        public string receipt_orgin_status_name { get; set; }
        public UInt64? receipt_orgin_ordered { get; set; }
        public Guid? receipt_orgin_guid { get; set; }
        public String receipt_loop_order_id { get; set; }
        public String receipt_loop_status { get; set; }
        public string receipt_preorder_type { get; set; }
        public UInt64? receipt_preordered { get; set; }
        /// <summary>
        /// receipt_status and receipt_type are nullable Int32 codes that sit beside the status and
        /// type name strings above, as separate fields.
        /// </summary>
        public Int32? receipt_status { get; set; }
        public Int32? receipt_type { get; set; }
        public String receipt_created_by { get; set; }
        public Int32? receipt_idx { get; set; }
        public UInt64? receipt_copied { get; set; }
        public Int32? receipt_customer_nr { get; set; }
        public Int32? receipt_open_seconds { get; set; }
        public string receipt_employee_job { get; set; }
        /// <summary>
        /// The first-print, first-reprint and first-payment-change times are separate fields from
        /// receipt_printed and receipt_payment_changed, so both values can be held at once.
        /// </summary>
        public UInt64? receipt_printed_first { get; set; }
        public UInt64? receipt_reprinted_first { get; set; }
        public string receipt_last_edit_by { get; set; }
        public string receipt_cash_drawer { get; set; }
        public UInt64? receipt_kitchen_void_printed { get; set; }
        public UInt64? receipt_kitchen_change_printed { get; set; }
        public UInt64? receipt_void_printed { get; set; }
        public UInt64? receipt_change_printed { get; set; }
        public UInt64? receipt_payment_changed_first { get; set; }
        public String receipt_order_state { get; set; }
        /// <summary>
        /// receipt_loop_autocreate is the only bool in this class, and it is nullable, so it can be
        /// left unset.
        /// </summary>
        public bool? receipt_loop_autocreate { get; set; }
        /// <summary>
        /// receipt_comm_total is a nullable decimal, while the comm user fields are plain strings.
        /// </summary>
        public decimal? receipt_comm_total { get; set; }
        public string receipt_comm_user { get; set; }
        public string receipt_comm_user_exe { get; set; }
        public string receipt_paylink_tel { get; set; }
        /// <summary>
        /// receipt_paylink_sent and receipt_calculated are nullable UInt64 like the other time
        /// fields.
        /// </summary>
        public UInt64? receipt_paylink_sent { get; set; }
        public UInt64? receipt_calculated { get; set; }
        /// <summary>
        /// The discount detail fields near the end are optional; receipt_discount_max is the only
        /// nullable one among the discount amounts.
        /// </summary>
        public decimal? receipt_discount_max { get; set; }
        public string receipt_discount_name { get; set; }
        public string receipt_discount_by { get; set; }
        public string receipt_discount_mgr { get; set; }
    }
}
