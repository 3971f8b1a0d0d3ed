/*
 * Describes a pending order for list views: identity and status, times, desk and guest data, the
 * total due, user and driver details, price level display values, many state flags, colour codes,
 * and the order's lines as PendingOrderItem_Api items. SortFields names three sort keys, each
 * equal to a property of this class.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class PendingOrder_Api
    {
        public class SortFields
        {
            public const string order_created = "order_created";
            public const string order_number = "order_number";
            public const string order_total_due = "order_total_due";
        }

        public Guid order_id { get; set; }
        /// <summary>
        /// order_number is a string while order_nr further down is a nullable int, and the two are
        /// kept as separate fields.
        /// </summary>
        public string order_number { get; set; }
        public int order_status { get; set; }
        public string order_status_name { get; set; }
        public string order_origin_name { get; set; }
        /// <summary>
        /// order_created is a non-nullable UInt64 and order_promised a nullable one, so only the
        /// promised time can be absent.
        /// </summary>
        public UInt64 order_created { get; set; }
        public UInt64? order_promised { get; set; }
        public string order_desk { get; set; }
        public Guid? order_desk_id { get; set; }
        public int order_guests { get; set; }
        public decimal order_total_due { get; set; }
        public string order_user_name { get; set; }
        public Guid? order_user_id { get; set; }
        public bool order_is_mine { get; set; }
        /// <summary>
        /// order_can_open is the only nullable bool among the order flags, so it alone can be unset
        /// while the others start false.
        /// </summary>
        public bool? order_can_open { get; set; }
        public string order_descr { get; set; }
        public Guid? order_pricelevel_id { get; set; }
        public string order_pricelevel_name { get; set; }
        public int? order_pricelevel_backcolor { get; set; }
        public int? order_pricelevel_type { get; set; }
        public int? order_pricelevel_display_weight { get; set; }
        public int? order_nr { get; set; }
        public string order_delivery_address { get; set; }
        public string order_delivery_mobile { get; set; }
        public string order_delivery_customer_name { get; set; }
        public string order_driver_name { get; set; }
        public bool order_driver_is_me { get; set; }
        public bool order_is_new { get; set; }
        public bool order_is_busy { get; set; }
        public bool order_is_printed { get; set; }
        public bool order_is_kitchen_hold { get; set; }
        public bool order_is_not_ack { get; set; }
        public bool order_is_balance { get; set; }
        public bool order_is_refund { get; set; }
        public bool order_is_splitted { get; set; }
        /// <summary>
        /// order_paid_state is a plain int code starting at 0. The colour fields next to it are
        /// nullable ints, so a missing colour is null rather than 0.
        /// </summary>
        public int order_paid_state { get; set; }
        public int? order_orderstate_backcolor { get; set; }
        public string order_orderstate_name { get; set; }
        public int? order_warn_backcolor { get; set; }
        /// <summary>
        /// order_items starts null on a new instance, so a reader must handle null as well as an
        /// empty list.
        /// </summary>
        public List<PendingOrderItem_Api> order_items { get; set; }
    }
}
