/*
 * Carries one price level between the API and its clients as plain settable properties with no
 * logic of its own. The nested constants name the fields a list of levels may be sorted by.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a price level (a set of prices, e.g. happy hour or delivery). Charge and
    /// discount amounts apply only while their flag is set.
    /// </summary>
    public class PriceLevel_Api
    {
        public Guid pricelevel_id { get; set; }
        public string pricelevel_name { get; set; }
        /// <summary>
        /// The article dialog compares this against its modifier and cost level kinds; any other
        /// value gets no kind.
        /// </summary>
        public int pricelevel_type { get; set; }
        public string pricelevel_type_name { get; set; }
        /// <summary>
        /// Null when the level stands alone. The parent's name travels alongside, and the article
        /// dialog shows it as "A level under …".
        /// </summary>
        public Guid? pricelevel_parent_id { get; set; }
        public string pricelevel_parent_name { get; set; }
        public string pricelevel_descr { get; set; }
        /// <summary>
        /// The article dialog reads this as an ARGB colour for its swatches and level labels. Null
        /// gives no colour.
        /// </summary>
        public int? pricelevel_backcolor { get; set; }
        public bool pricelevel_ask_table { get; set; }
        public bool pricelevel_ask_tab { get; set; }
        public bool pricelevel_ask_customer { get; set; }
        public bool pricelevel_customer_required { get; set; }
        public bool pricelevel_customer_fees { get; set; }
        public bool pricelevel_print_guest_check { get; set; }
        public bool pricelevel_print_sales_receipt { get; set; }
        public bool pricelevel_print_kitchen { get; set; }
        public bool pricelevel_is_charge { get; set; }
        public decimal? pricelevel_charge_pct { get; set; }
        public decimal? pricelevel_charge_fixed { get; set; }
        public bool pricelevel_is_discount { get; set; }
        public decimal? pricelevel_discount_pct { get; set; }
        public decimal? pricelevel_discount_fixed { get; set; }
        public bool pricelevel_asktag_close_tab { get; set; }
        public bool pricelevel_asktag_close_table { get; set; }
        public bool pricelevel_asktag_start_tab { get; set; }
        public bool pricelevel_asktag_start_table { get; set; }
        public decimal? pricelevel_comm_pct { get; set; }
        public int? pricelevel_comm_prio { get; set; }
        public Guid? pricelevel_secprofile_id { get; set; }
        public string pricelevel_secprofile_name { get; set; }
        public bool pricelevel_loop_autocreate { get; set; }
        /// <summary>
        /// The article dialog offers only active levels for new prices, but it keeps rows for
        /// inactive levels an article already has.
        /// </summary>
        public bool pricelevel_is_active { get; set; }
        public bool pricelevel_is_system { get; set; }
        /// <summary>
        /// The article dialog asks for levels sorted by this weight and lists price rows in that
        /// order.
        /// </summary>
        public int pricelevel_display_weight { get; set; }
        public bool? pricelevel_foc { get; set; }
        public string pricelevel_vipcard { get; set; }

        /// <summary>
        /// Each constant equals its property's name, so it can be passed as a list request's
        /// SortBy.
        /// </summary>
        public class SortFields { public const string pricelevel_name = "pricelevel_name"; public const string pricelevel_display_weight = "pricelevel_display_weight"; }
    }
}
