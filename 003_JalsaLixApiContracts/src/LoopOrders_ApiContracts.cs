using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    #region Loop delivery orders (loop_order)

    /// <summary>
    /// One order waiting for or sent to courier dispatch. Times are local strings, not epoch
    /// values.
    /// </summary>
    public class LoopOrder_Api
    {
        public Guid order_id { get; set; }
        public int order_nr { get; set; }
        public string order_number { get; set; }
        /// <summary>
        /// Local datetime string ("yyyy-MM-dd HH:mm:ss"); null when the order has
        /// no scheduled time.
        /// </summary>
        public string trigger_time { get; set; }
        /// <summary>
        /// POS order-status int.
        /// </summary>
        public int order_status { get; set; }
        public string pricelevel { get; set; }
        public string customer { get; set; }
        public string address { get; set; }
        public string loop_orderid { get; set; }
        /// <summary>
        /// Courier-side status and order id. Both are empty until an order has been created with
        /// the courier.
        /// </summary>
        public string loop_status { get; set; }
        public bool autocreate { get; set; }
        public bool cancelled { get; set; }
        public string last_error { get; set; }
        /// <summary>"yyyy-MM-dd HH:mm:ss" or null if never attempted.</summary>
        public string last_attempt { get; set; }
        /// <summary>
        /// The Loop window currently in effect permits autocreate for this order.
        /// </summary>
        public bool in_window { get; set; }
        /// <summary>
        /// True when the client should attempt/show a dispatch action for this order.
        /// </summary>
        public bool valid_for_create { get; set; }
    }

    /// <summary>
    /// Dispatch detail for a single order. The attempts are read from the POS, while live is
    /// fetched from the courier and may be null.
    /// </summary>
    public class LoopOrderInfoResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// The Loop automation is on at all — independent of whether this particular
        /// order has a Loop order attached.
        /// </summary>
        public bool loop_enabled { get; set; }
        public bool queue_enabled { get; set; }
        public bool offline { get; set; }
        /// <summary>
        /// The order's own POS order number.
        /// </summary>
        public string order_number { get; set; }
        public string loop_orderid { get; set; }
        public string loop_status { get; set; }
        public bool autocreate { get; set; }
        public bool cancelled { get; set; }
        public bool in_window { get; set; }
        /// <summary>Same gate as LoopOrder_Api.valid_for_create, for this single order.</summary>
        public bool valid_for_create { get; set; }
        public string last_error { get; set; }
        public string last_attempt { get; set; }
        public string customer { get; set; }
        public string address { get; set; }
        /// <summary>
        /// Loop push attempts for this order.
        /// </summary>
        public List<LoopAttempt_Api> attempts { get; set; }
        /// <summary>
        /// Live data fetched from Loop — null when unavailable.
        /// </summary>
        public LoopLiveOrder_Api live { get; set; }
        /// <summary>
        /// Explains why live is missing, or any note about it.
        /// </summary>
        public string live_note { get; set; }
    }

    public class LoopAttempt_Api
    {
        /// <summary>Unique row id.</summary>
        public Guid out_id { get; set; }
        /// <summary>Unix epoch ms.</summary>
        public ulong? created { get; set; }
        /// <summary>
        /// Message type and state names, already resolved to text for display.
        /// </summary>
        public string msgname { get; set; }
        public string msgtype_name { get; set; }
        public string status_name { get; set; }
        public string exstatus_name { get; set; }
        public bool is_error { get; set; }
        /// <summary>The result/error message.</summary>
        public string descr { get; set; }
    }

    public class LoopLiveOrder_Api
    {
        public string status { get; set; }
        /// <summary>Unix epoch ms.</summary>
        public ulong? created_at { get; set; }
        /// <summary>
        /// Milliseconds since the Unix epoch, null when the courier has not set them.
        /// </summary>
        public ulong? collection_time { get; set; }
        public ulong? delivery_time { get; set; }
        public bool recreated { get; set; }
        public List<LoopLiveHistory_Api> history { get; set; }
    }

    public class LoopLiveHistory_Api
    {
        public string status { get; set; }
        /// <summary>
        /// Unix epoch ms.
        /// </summary>
        public ulong? timestamp { get; set; }
    }

    /// <summary>Optional date/time windowing for the orders query.</summary>
    public class LoopOrdersRequest_Api
    {
        /// <summary>Inclusive date range — either bound optional.</summary>
        public DateTime? from { get; set; }
        public DateTime? to { get; set; }
        /// <summary>Inclusive time-of-day window ("HH:mm") — either bound optional.</summary>
        public string from_time { get; set; }
        public string to_time { get; set; }
        /// <summary>
        /// Inclusive EOD window — either bound optional. Null = no EOD filter.
        /// </summary>
        public int? from_eod_nr { get; set; }
        public int? to_eod_nr { get; set; }
        /// <summary>
        /// Filters by sent state. Null applies no such filter.
        /// </summary>
        public int? sent { get; set; }
        public int max_rows { get; set; }
    }

    public class LoopOrdersResponse_Api : BaseApiResponse
    {
        public bool queue_enabled { get; set; }
        public bool loop_enabled { get; set; }
        public List<LoopOrder_Api> orders { get; set; }
        /// <summary>
        /// True when the time and/or EOD filters narrowed this page beyond the date range.
        /// </summary>
        public bool time_eod_filters_applied { get; set; }
    }
    #endregion

    #region Label popup

    /// <summary>
    /// Label choices for an item. When enabled is false, clients should not show the popup.
    /// </summary>
    public class LabelPopupResponse_Api : BaseApiResponse
    {
        public bool enabled { get; set; }
        public List<LabelPopupGroup_Api> groups { get; set; }
    }

    /// <summary>
    /// Groups are shown by display weight. group_required means a label must be picked, and
    /// group_max_qty caps how many can be picked.
    /// </summary>
    public class LabelPopupGroup_Api
    {
        public Guid group_id { get; set; }
        public string group_name { get; set; }
        public int group_displayweight { get; set; }
        public bool group_required { get; set; }
        public int group_max_qty { get; set; }
        public List<LabelArticle_Api> labels { get; set; }
    }

    public class LabelArticle_Api
    {
        public Guid article_id { get; set; }
        public string article_name { get; set; }
        public string article_receipt_name { get; set; }
        public bool article_is_open_name { get; set; }
    }
    #endregion

    #region LAN POS Info (site name + REST port)

    // Host name, addresses and REST port/path so a device can find the POS on the LAN.
    public class LanInfoResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// A host can have several addresses. The client tries each one with api_port and api_path.
        /// </summary>
        public string host_name { get; set; }
        public List<string> host_ips { get; set; }
        public int api_port { get; set; }
        public string api_path { get; set; }
    }
    #endregion

    #region New order screen
    // Options for the new-order screen: price levels (tab, table), delete codes,
    // label groups, guest quantity defaults and desk defaults.
    public class NewOrderDeskDefault_Api
    {
        /// <summary>
        /// The desk this default belongs to.
        /// </summary>
        public int desk_nr { get; set; }
        /// <summary>null when unknown.</summary>
        public int? guests { get; set; }
        /// <summary>
        /// The desk definition's own short name — the default seat tag.
        /// </summary>
        public string tag { get; set; }
    }

    public class NewOrderOptions_Api : BaseApiResponse
    {
        public List<PriceLevel_Api> tab_pricelevels { get; set; }
        public List<PriceLevel_Api> table_pricelevels { get; set; }
        public List<DeleteCode_Api> delete_codes { get; set; }
        public List<LabelPopupGroup_Api> label_groups { get; set; }
        /// <summary>
        /// Default guest qty.
        /// </summary>
        public int guestqty_default { get; set; }
        /// <summary>Guest qty edit cap; 0 when unlimited/unset.
        /// </summary>
        public int guestqty_max { get; set; }
        /// <summary>
        /// Desk definitions' own defaults (guests + tag).
        /// </summary>
        public List<NewOrderDeskDefault_Api> desk_defaults { get; set; }
    }
    #endregion

    #region Order customers - place an order
    // Customer search for the order screen (search = optional partial name,
    // '#nnnn' exact number, or '*' all).
    public class OrderCustomerSearchRequest_Api
    {
        /// <summary>
        /// Search text. Empty or partial text matches names, '#nnnn' matches one customer number,
        /// and '*' lists all customers.
        /// </summary>
        public string search { get; set; }
    }

    /// <summary>
    /// One customer summary row — search results, the picked-customer bar.
    /// </summary>
    public class OrderCustomer_Api
    {
        public Guid customer_id { get; set; }
        public string customer_name { get; set; }
        public string customer_phone { get; set; }
        public int? customer_nr { get; set; }
        /// <summary>
        /// Saved-address count for the list badge.
        /// </summary>
        public int customer_address_count { get; set; }
    }

    public class OrderCustomersResponse_Api : BaseApiResponse
    {
        public List<OrderCustomer_Api> customers { get; set; }
        /// <summary>
        /// Tells the client whether to offer add and edit actions on customers.
        /// </summary>
        public bool customers_editable { get; set; }
    }

    /// <summary>
    /// The order-window address picker lists short rows only.
    /// </summary>
    public class OrderCustomerAddressesRequest_Api
    {
        public Guid customer_id { get; set; }
    }

    public class OrderCustomerAddressPick_Api
    {
        public Guid address_id { get; set; }
        /// <summary>
        /// short label; order window shows the full line when empty
        /// </summary>
        public string address_name { get; set; }
        /// <summary>
        /// full one-line address text
        /// </summary>
        public string address_text { get; set; }
        /// <summary>
        /// The address pre-selected in the picker.
        /// </summary>
        public bool address_is_default { get; set; }
    }

    public class OrderCustomerAddressesResponse_Api : BaseApiResponse
    {
        public Guid customer_id { get; set; }
        public string customer_name { get; set; }
        public List<OrderCustomerAddressPick_Api> addresses { get; set; }
    }

    /// <summary>
    /// One customer address (read shape).
    /// </summary>
    public class OrderCustomerAddress_Api
    {
        public Guid address_id { get; set; }
        public string address_name { get; set; }
        public string address_line1 { get; set; }
        public string address_line2 { get; set; }
        public string address_city { get; set; }
        public string address_zip { get; set; }
        public string address_state { get; set; }

        public string address_tel_areacode { get; set; }
        public string address_tel { get; set; }
        public string address_email { get; set; }
        public string address_special_request { get; set; }

        public bool address_is_active { get; set; }
        public bool address_is_default { get; set; }
    }

    /// <summary>
    /// Full customer read for placing an order.
    /// </summary>
    public class OrderCustomerDetail_Api
    {
        public Guid customer_id { get; set; }
        public int? customer_nr { get; set; }
        /// <summary>
        /// customer name
        /// </summary>
        public string customer_name { get; set; }
        /// <summary>
        /// all saved addresses
        /// </summary>
        public List<OrderCustomerAddress_Api> addresses { get; set; }
    }

    /// <summary>
    /// Reading a customer's full detail can need an override PIN or user.
    /// </summary>
    public class GetOrderCustomerRequest_Api : IOverridable_Api
    {
        public Guid customer_id { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    /// <summary>
    /// Creates a new customer when customer_id is empty.
    /// </summary>
    public class SaveOrderCustomerRequest_Api : IOverridable_Api
    {
        public OrderCustomerDetail_Api customer { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
        /// <summary>
        /// Per-save idempotency key: the client keeps sending the same one until
        /// the answer lands, so a retried save is not applied twice.
        /// </summary>
        public Guid op_id { get; set; }
    }

    public class OrderCustomerDetailResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Result code of the save or read, for the client to act on.
        /// </summary>
        public string code { get; set; }
        public OrderCustomerDetail_Api customer { get; set; }
        public OrderCustomer_Api summary { get; set; }          // for order-window list bars
        /// <summary>
        /// True when the server recognized this save as a replay of an op already
        /// done and answered with the saved result without applying the write twice.
        /// </summary>
        public bool replayed { get; set; }
    }

    /// <summary>
    /// Resolves a typed code to a card, price-level code or customer phone number.
    /// </summary>
    public class ResolveTypedCodeRequest_Api
    {
        /// <summary>
        /// The typed text to resolve. kind in the response says which kind it matched.
        /// </summary>
        public string card { get; set; }
        public int? customer_nr { get; set; }
        /// <summary>
        /// Resolving for an order, rather than only for a lookup.
        /// </summary>
        public bool for_order { get; set; }
    }

    public class ResolveTypedCodeResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// card | pl_code | customer_tel | unknown_tel | none
        /// </summary>
        public string kind { get; set; }
        /// <summary>
        /// customer_tel only — the one hit, shaped like the picked row
        /// </summary>
        public OrderCustomer_Api customer { get; set; }
        /// <summary>
        /// pl_code only — the price level the code matched
        /// </summary>
        public PriceLevel_Api pricelevel { get; set; }
        /// <summary>
        /// pl_code only — the discount the code matched
        /// </summary>
        public Discount_Api discount { get; set; }
    }
    #endregion

    /// <summary>
    /// One entry in the POS app's own menubar. Always match/dispatch on function_nr,
    /// never on the name string.
    /// </summary>
    public class MenuFunction_Api
    {
        /// <summary>
        /// The POS key-button number — the stable handle.
        /// </summary>
        public int function_nr { get; set; }
        /// <summary>
        /// Display label — not a stable identifier.
        /// </summary>
        public string function_name { get; set; }
        /// <summary>
        /// The function group, used as the client's filter key.
        /// </summary>
        public string function_group { get; set; }
        /// <summary>
        /// Arguments for the function, passed through unchanged. What they mean depends on
        /// function_nr.
        /// </summary>
        public string function_arg1 { get; set; }
        public string function_arg2 { get; set; }
        public string function_arg3 { get; set; }
    }

    #region Recipe browser
    /// <summary>
    /// Row for the recipe browser. SortFields lists the column names the server accepts for
    /// sorting.
    /// </summary>
    public class Recipe_Api
    {
        public Guid recipe_id { get; set; }
        public string recipe_name { get; set; }
        public string recipe_descr { get; set; }
        /// <summary>
        /// Each constant equals its property name, so a rename keeps the sort key in step.
        /// </summary>
        public class SortFields
        {
            public const string recipe_name = nameof(recipe_name);
        }
    }
    #endregion

    #region Label browser
    /// <summary>
    /// Row for the label browser. Sorting is allowed only on the names in SortFields.
    /// </summary>
    public class Label_Api
    {
        public Guid label_id { get; set; }
        public string label_name { get; set; }
        public int? label_plu { get; set; }
        public bool label_is_open_name { get; set; }
        public string label_receiptname { get; set; }
        public bool label_is_active { get; set; }
        public Guid? label_group_id { get; set; }         // null = ungrouped
        public string label_group_name { get; set; }
        public List<Guid> label_printer_group_ids { get; set; }
        public string label_printer_groups_display { get; set; }  // resolved names, semicolon-joined
        public string label_kitchen_name { get; set; }
        public string label_button_text { get; set; }
        public int label_display_weight { get; set; }
        public Guid? label_image_id { get; set; }
        /// <summary>
        /// Whether an image is set. Null means this was not reported.
        /// </summary>
        public bool? label_image_set { get; set; }
        public class SortFields
        {
            public const string label_name = nameof(label_name);
            public const string label_plu = nameof(label_plu);
            public const string label_display_weight = nameof(label_display_weight);
        }
    }
    #endregion
}
