/*
 * Describes one order as the client sees it, in one flat object: header data, customer and
 * delivery fields, flags for prompts and limits, decimal money fields and three lists for items,
 * payments and split siblings. OrderOpsResponse_Api.Order carries it back after a batch of
 * operations. Coded values such as order_status and order_state_value travel with a matching name
 * field. order_created, order_paylink_sent_unix and each payment's created are ulong, and stamp
 * and content_stamp are long. Nothing here derives one field from another, so every value is
 * whatever the sender filled in.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class OrderSnapshot_Api
    {
        /// <summary>
        /// Equals the 52 that PosEnumLabels.ReceiptOrginType lists, so order_origin_type can be
        /// compared with it directly; keep the two in step if either changes.
        /// </summary>
        public const int OriginType_UberEats = 52;

        public Guid order_id
        {
            get;
            set;
        }

        public string order_number
        {
            get;
            set;
        }

        /// <summary>
        /// Sent with order_status_name beside it, so a client can show the status without mapping
        /// the int itself.
        /// </summary>
        public int order_status
        {
            get;
            set;
        }

        public string order_status_name
        {
            get;
            set;
        }

        public int order_receipt_type
        {
            get;
            set;
        }

        public string order_origin_name
        {
            get;
            set;
        }

        public int order_origin_type
        {
            get;
            set;
        }

        /// <summary>
        /// ulong, so it cannot hold a negative value; the type alone does not fix its unit.
        /// </summary>
        public ulong order_created
        {
            get;
            set;
        }

        public string order_desk
        {
            get;
            set;
        }

        /// <summary>
        /// A display string and a nullable id are sent for the desk separately; the types do not
        /// tie one to the other.
        /// </summary>
        public Guid? order_desk_id
        {
            get;
            set;
        }

        public int order_guests
        {
            get;
            set;
        }

        public string order_user_name
        {
            get;
            set;
        }

        public string order_descr
        {
            get;
            set;
        }

        /// <summary>
        /// The four price level fields are separate and each may be null on its own.
        /// </summary>
        public Guid? order_pricelevel_id
        {
            get;
            set;
        }

        public string order_pricelevel_name
        {
            get;
            set;
        }

        /// <summary>
        /// An int colour value or null; the int type alone says nothing about how the colour is
        /// packed.
        /// </summary>
        public int? order_pricelevel_backcolor
        {
            get;
            set;
        }

        public int? order_pricelevel_type
        {
            get;
            set;
        }

        public int? order_nr
        {
            get;
            set;
        }

        public string order_delivery_address
        {
            get;
            set;
        }

        public string order_delivery_mobile
        {
            get;
            set;
        }

        public string order_delivery_customer_name
        {
            get;
            set;
        }

        public string order_delivery_instructions
        {
            get;
            set;
        }

        public int? order_customer_nr
        {
            get;
            set;
        }

        public Guid? order_customer_id
        {
            get;
            set;
        }

        public string order_customer_name
        {
            get;
            set;
        }

        /// <summary>
        /// Both balances are decimal?, so a missing balance arrives as null, not 0.
        /// </summary>
        public decimal? order_customer_balance
        {
            get;
            set;
        }

        public decimal? order_customer_balance_daily
        {
            get;
            set;
        }

        public Guid? order_address_id
        {
            get;
            set;
        }

        public string order_loop_orderid
        {
            get;
            set;
        }

        public string order_loop_status
        {
            get;
            set;
        }

        public bool order_loop_pending
        {
            get;
            set;
        }

        public bool order_loop_offline
        {
            get;
            set;
        }

        public bool order_snapscan_active
        {
            get;
            set;
        }

        public string order_snapscan_qr_url
        {
            get;
            set;
        }

        public bool order_zapper_active
        {
            get;
            set;
        }

        public string order_paylink_tel
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable ulong: null when no send time is set.
        /// </summary>
        public ulong? order_paylink_sent_unix
        {
            get;
            set;
        }

        public int? order_state_value
        {
            get;
            set;
        }

        public string order_state_name
        {
            get;
            set;
        }

        public bool order_is_busy
        {
            get;
            set;
        }

        /// <summary>
        /// order_is_busy, order_held_by_me and order_busy_by are separate fields; the types do not
        /// force them to agree.
        /// </summary>
        public bool order_held_by_me
        {
            get;
            set;
        }

        public string order_busy_by
        {
            get;
            set;
        }

        public bool order_send_kitchen_after_finalize
        {
            get;
            set;
        }

        public bool order_autodelete_when_empty
        {
            get;
            set;
        }

        public bool order_ask_tag_at_close
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable limits: null means no value was sent, which a receiver must not read as 0.
        /// </summary>
        public decimal? order_max_multiplication
        {
            get;
            set;
        }

        public decimal? order_max_item_price
        {
            get;
            set;
        }

        /// <summary>
        /// A plain int, so it holds 0 when unset, unlike the nullable limits above.
        /// </summary>
        public int order_guestqty_max
        {
            get;
            set;
        }

        public int? order_afterguestcheckprint_behaviour
        {
            get;
            set;
        }

        public bool order_has_held_items
        {
            get;
            set;
        }

        public bool order_is_printed
        {
            get;
            set;
        }

        public bool order_is_kitchen_hold
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the plain bool flags around it, this one is nullable, so it can also carry "not
        /// set".
        /// </summary>
        public bool? order_confirm_items_void
        {
            get;
            set;
        }

        public bool order_void_reason_always
        {
            get;
            set;
        }

        /// <summary>
        /// stamp and content_stamp are two separate longs, and each OrderSplitSibling_Api carries
        /// its own stamp as well.
        /// </summary>
        public long stamp
        {
            get;
            set;
        }

        public long content_stamp
        {
            get;
            set;
        }

        /// <summary>
        /// Money fields are decimal and exact in base ten; none is computed here from the others.
        /// </summary>
        public decimal order_total_due
        {
            get;
            set;
        }

        public decimal order_paid_brutto
        {
            get;
            set;
        }

        public decimal order_rest_brutto
        {
            get;
            set;
        }

        public decimal order_gratuity_brutto
        {
            get;
            set;
        }

        public decimal order_owed_to_settle_brutto
        {
            get;
            set;
        }

        public decimal order_discount_brutto
        {
            get;
            set;
        }

        public bool order_discount_is_auto
        {
            get;
            set;
        }

        public decimal order_tip_brutto
        {
            get;
            set;
        }

        public decimal order_charge_brutto
        {
            get;
            set;
        }

        public decimal order_round_brutto
        {
            get;
            set;
        }

        public decimal order_subtotal_brutto
        {
            get;
            set;
        }

        public decimal order_tax_brutto
        {
            get;
            set;
        }

        public decimal order_goods_brutto
        {
            get;
            set;
        }

        public decimal order_loyalty_discount_brutto
        {
            get;
            set;
        }

        public string order_tip_text
        {
            get;
            set;
        }

        public string order_charge_text
        {
            get;
            set;
        }

        public string order_currency_symbol
        {
            get;
            set;
        }

        public string order_driver_name
        {
            get;
            set;
        }

        public bool order_driver_is_me
        {
            get;
            set;
        }

        public int order_rp_changed_qty
        {
            get;
            set;
        }

        public bool order_is_splitted
        {
            get;
            set;
        }

        /// <summary>
        /// Named like a number but typed Guid?, so it holds an id or null.
        /// </summary>
        public Guid? order_splitnr
        {
            get;
            set;
        }

        public int order_guest_nr
        {
            get;
            set;
        }

        /// <summary>
        /// One entry per sibling order, each with its own order_id, guest_nr, total_due and stamp.
        /// </summary>
        public List<OrderSplitSibling_Api> order_split_siblings
        {
            get;
            set;
        }

        public Guid? viewer_start_category_id
        {
            get;
            set;
        }

        public List<PendingOrderItem_Api> order_items
        {
            get;
            set;
        }

        public List<OrderPayment_Api> order_payments
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A slim view of another order listed in order_split_siblings.
    /// </summary>
    public class OrderSplitSibling_Api
    {
        public Guid order_id
        {
            get;
            set;
        }

        public int guest_nr
        {
            get;
            set;
        }

        public int? order_nr
        {
            get;
            set;
        }

        public decimal total_due
        {
            get;
            set;
        }

        public int items_count
        {
            get;
            set;
        }

        public bool is_busy
        {
            get;
            set;
        }

        public long stamp
        {
            get;
            set;
        }
    }

    /// <summary>
    /// rp_id and payment_id are separate ids, so several lines can share one payment_id while each
    /// keeps its own rp_id.
    /// </summary>
    public class OrderPayment_Api
    {
        public Guid rp_id
        {
            get;
            set;
        }

        public Guid payment_id
        {
            get;
            set;
        }

        public string payment_name
        {
            get;
            set;
        }

        public decimal base_brutto
        {
            get;
            set;
        }

        public decimal tip_brutto
        {
            get;
            set;
        }

        public decimal cashback_brutto
        {
            get;
            set;
        }

        public decimal total_brutto
        {
            get;
            set;
        }

        /// <summary>
        /// is_voided, is_parked and is_refunded are independent bools; the type does not stop more
        /// than one from being true.
        /// </summary>
        public bool is_voided
        {
            get;
            set;
        }

        public bool is_parked
        {
            get;
            set;
        }

        public bool is_refunded
        {
            get;
            set;
        }

        public bool zapper_refund_required
        {
            get;
            set;
        }

        public ulong created
        {
            get;
            set;
        }

        public string client_ref
        {
            get;
            set;
        }

        public string hms_room
        {
            get;
            set;
        }

        public string tender_note
        {
            get;
            set;
        }

        public bool total_locked
        {
            get;
            set;
        }

        public string customer_name
        {
            get;
            set;
        }

        /// <summary>
        /// The three currency fields are all nullable and may be null together.
        /// </summary>
        public decimal? currency_brutto
        {
            get;
            set;
        }

        public decimal? currency_rate
        {
            get;
            set;
        }

        public string currency_symbol
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable bools, so each can carry "not set" besides true and false.
        /// </summary>
        public bool? allow_cashback
        {
            get;
            set;
        }

        public bool? is_external
        {
            get;
            set;
        }
    }
}
