/*
 * Argument shapes for single order operations, one class per operation, with no behaviour of their
 * own. Most item-level operations name their targets by a List<Guid> item_ids, so one call can
 * touch several lines, while order-level ones carry only the order-wide value. The void-style
 * operations for items, free modifiers and the whole order share a nullable delete_code_id plus a
 * free-text comment. SendToKitchenArgs_Api, ResendToKitchenArgs_Api and PrintReceiptCopyArgs_Api
 * have no members, so their operation needs nothing beyond being named. CheckGateArgs_Api holds
 * one OrderOpCommand_Api.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class AddLabelsArgs_Api
    {
        /// <summary>
        /// Each AddLabelLine_Api pairs an article_id with a label_name, so several labels, even for
        /// the same article, can go in one call.
        /// </summary>
        public List<AddLabelLine_Api> labels
        {
            get;
            set;
        }
    }

    public class AddLabelLine_Api
    {
        public Guid article_id
        {
            get;
            set;
        }

        public string label_name
        {
            get;
            set;
        }
    }

    public class VoidItemsArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a caller can send no count at all (null) as distinct from a number such as
        /// 2; nothing here bounds it by an item's quantity.
        /// </summary>
        public int? qty_to_void
        {
            get;
            set;
        }

        /// <summary>
        /// Null when no delete code is picked; comment is free text kept apart from the code.
        /// </summary>
        public Guid? delete_code_id
        {
            get;
            set;
        }

        public string comment
        {
            get;
            set;
        }
    }

    public class ChangeItemQtyArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        /// <summary>
        /// A signed int, so the same operation can carry +1 or -1; no range is enforced here.
        /// </summary>
        public int delta
        {
            get;
            set;
        }
    }

    public class SendToKitchenArgs_Api
    {
    }

    public class ResendToKitchenArgs_Api
    {
    }

    public class SetItemSeatArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        /// <summary>
        /// A plain int with no range check here; one seat_nr is sent for all ids in item_ids.
        /// </summary>
        public int seat_nr
        {
            get;
            set;
        }
    }

    public class SetOrderRefundArgs_Api
    {
        public bool refund
        {
            get;
            set;
        }
    }

    public class PrintGuestCheckArgs_Api
    {
        /// <summary>
        /// A single string rather than a list; its format is not defined in these contracts.
        /// </summary>
        public string modes_str
        {
            get;
            set;
        }
    }

    public class FinalizeOrderArgs_Api
    {
        /// <summary>
        /// Five independent flags, each false unless the caller sets it.
        /// </summary>
        public bool allow_clock_in
        {
            get;
            set;
        }

        public bool skip_print
        {
            get;
            set;
        }

        public bool allow_finalize_unsent
        {
            get;
            set;
        }

        public bool allow_finalize_unapplied
        {
            get;
            set;
        }

        public bool allow_finalize_zapper_unapplied
        {
            get;
            set;
        }
    }

    public class ChangePaymentsArgs_Api
    {
        /// <summary>
        /// Voids and adds travel in one request as void ids plus new ChangePaymentAdd_Api lines;
        /// either list stays null when the caller does not set it.
        /// </summary>
        public List<Guid> void_rp_ids
        {
            get;
            set;
        }

        public List<ChangePaymentAdd_Api> adds
        {
            get;
            set;
        }

        public bool allow_clock_in
        {
            get;
            set;
        }

        public bool skip_print
        {
            get;
            set;
        }

        public bool allow_void_unrefunded
        {
            get;
            set;
        }
    }

    public class PrintReceiptCopyArgs_Api
    {
    }

    public class ChangePaymentAdd_Api
    {
        public Guid payment_id
        {
            get;
            set;
        }

        /// <summary>
        /// Amount and tip travel as two separate decimals rather than one combined figure.
        /// </summary>
        public decimal amount_brutto
        {
            get;
            set;
        }

        public decimal tip_brutto
        {
            get;
            set;
        }
    }

    public class AddFreeModifierArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        public Guid menuitem_id
        {
            get;
            set;
        }

        /// <summary>
        /// open_price_brutto and qty are nullable, so each can be left out independently of the
        /// other.
        /// </summary>
        public decimal? open_price_brutto
        {
            get;
            set;
        }

        public decimal? qty
        {
            get;
            set;
        }

        public string open_name
        {
            get;
            set;
        }

        public bool ask_open_input
        {
            get;
            set;
        }
    }

    public class SetOrderTagArgs_Api
    {
        public string tag
        {
            get;
            set;
        }
    }

    public class SetItemTagArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        public string tag
        {
            get;
            set;
        }
    }

    public class ReorderItemsArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }
    }

    public class SetItemTakeawayArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        public bool takeaway
        {
            get;
            set;
        }
    }

    public class SetOrderPriceLevelArgs_Api
    {
        /// <summary>
        /// A nullable price level id and a vipcard string; either or both may be null in one
        /// request.
        /// </summary>
        public Guid? pricelevel_id
        {
            get;
            set;
        }

        public string vipcard
        {
            get;
            set;
        }
    }

    public class SetItemPriceLevelArgs_Api
    {
        public List<Guid> item_ids
        {
            get;
            set;
        }

        public Guid? pricelevel_id
        {
            get;
            set;
        }
    }

    public class SetGuestQtyArgs_Api
    {
        public int guests
        {
            get;
            set;
        }
    }

    public class SetHoldArgs_Api
    {
        public bool hold
        {
            get;
            set;
        }

        public List<Guid> item_ids
        {
            get;
            set;
        }
    }

    public class SetServiceChargeArgs_Api
    {
        /// <summary>
        /// value is nullable and is_percentage is a separate flag, so the same number is sent
        /// either way and only the flag tells the two readings apart.
        /// </summary>
        public decimal? value
        {
            get;
            set;
        }

        public bool is_percentage
        {
            get;
            set;
        }
    }

    public class EditItemPriceArgs_Api
    {
        public Guid item_id
        {
            get;
            set;
        }

        public decimal one_brutto
        {
            get;
            set;
        }
    }

    public class SetCustomerArgs_Api
    {
        public Guid? customer_id
        {
            get;
            set;
        }

        public Guid? address_id
        {
            get;
            set;
        }
    }

    public class SetDeliveryDetailArgs_Api
    {
        /// <summary>
        /// A bare int; these contracts define no list of its values.
        /// </summary>
        public int field
        {
            get;
            set;
        }

        public string text
        {
            get;
            set;
        }
    }

    public class VoidOrderArgs_Api
    {
        public Guid? delete_code_id
        {
            get;
            set;
        }

        public string comment
        {
            get;
            set;
        }
    }

    public class AddKitchenNoteArgs_Api
    {
        public Guid article_id
        {
            get;
            set;
        }

        public string note_name
        {
            get;
            set;
        }
    }

    public class RemoveFreeModifiersArgs_Api
    {
        /// <summary>
        /// One item_id with many free_modifier_ids, the reverse of AddFreeModifierArgs_Api, which
        /// takes many item_ids and one menuitem_id.
        /// </summary>
        public Guid item_id
        {
            get;
            set;
        }

        public List<Guid> free_modifier_ids
        {
            get;
            set;
        }

        public Guid? delete_code_id
        {
            get;
            set;
        }

        public string comment
        {
            get;
            set;
        }
    }

    public class EditItemModifiersArgs_Api
    {
        public Guid item_id
        {
            get;
            set;
        }

        public List<AddItemModifier_Api> modifiers
        {
            get;
            set;
        }

        /// <summary>
        /// true when the cashier accepted the stock warning and wants the item
        /// added anyway
        /// </summary>
        public bool allow_out_of_stock
        {
            get;
            set;
        }
    }

    public class ReorderFromReceiptArgs_Api
    {
        public Guid source_receipt_id
        {
            get;
            set;
        }
    }

    public class CheckGateArgs_Api
    {
        public OrderOpCommand_Api command
        {
            get;
            set;
        }
    }
}
