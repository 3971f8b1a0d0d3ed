using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Data shape for a discount. It applies to items and/or the whole check; value, min, max and
    /// max total bound the amount, and the security profile names who may give it.
    /// </summary>
    public class Discount_Api
    {
        public Guid discount_id { get; set; }
        public int discount_display_weight { get; set; }
        public string discount_name { get; set; }
        public int discount_type { get; set; }
        public string discount_type_name { get; set; }
        public decimal? discount_value { get; set; }
        public decimal? discount_minvalue { get; set; }
        public decimal? discount_maxvalue { get; set; }
        public decimal? discount_maxtotal { get; set; }
        public bool discount_is_items { get; set; }
        public bool discount_is_receipt { get; set; }
        public bool discount_is_comment { get; set; }
        public bool discount_is_print_comment { get; set; }
        public string discount_receiptname { get; set; }
        public bool discount_is_print_name { get; set; }
        public Guid? discount_secprofile_id { get; set; }
        public string discount_secprofile_name { get; set; }
        public bool discount_is_active { get; set; }
        public string discount_descr { get; set; }
        public bool discount_is_ask_customer { get; set; }
        public bool discount_is_customer_required { get; set; }
        public string discount_vipcard { get; set; }
        public bool discount_vipcard_required { get; set; }

        public class SortFields { public const string discount_name = "discount_name"; public const string discount_display_weight = "discount_display_weight"; }
    }
}
