/*
 * Describes one article as a flat record: identity and naming fields, group and department links
 * with their display names, two price lists of ArticlePrice_Api items, and many optional settings.
 * The nested SortFields class holds string constants used as sort keys. Most optional references
 * are nullable Guids or ints. The group and department ids are plain Guid, so an unset value there
 * is Guid.Empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class Article_Api
    {
        /// <summary>
        /// Most of these constants equal the name of a property below. article_price and
        /// article_printer_group_name do not match any property of exactly that name, so code
        /// mapping a key to a field can't rely on the names being the same.
        /// </summary>
        public class SortFields
        {
            public const string article_name = "article_name";
            public const string article_plu = "article_plu";
            public const string article_created = "article_created";
            public const string article_barcode = "article_barcode";
            public const string article_group_name = "article_group_name";
            public const string article_department_name = "article_department_name";
            public const string article_price = "article_price";
            public const string article_modifier_template_name = "article_modifier_template_name";
            public const string article_printer_group_name = "article_printer_group_name";
        }

        public Guid article_id { get; set; }
        public string article_name { get; set; }
        public string article_display_name { get; set; }
        public string article_receipt_name { get; set; }
        public long? article_barcode { get; set; }
        public int? article_plu { get; set; }
        public int article_type { get; set; }
        public bool article_is_active { get; set; }
        public bool article_is_stock { get; set; }
        public int article_display_weight { get; set; }
        public Guid? article_image_id { get; set; }
        public Guid article_group_id { get; set; }
        public string article_group_name { get; set; }
        public Guid article_department_id { get; set; }
        public string article_department_name { get; set; }
        /// <summary>
        /// The created and modified times are non-nullable UInt64, so they can't be null or
        /// negative and read 0 until set.
        /// </summary>
        public UInt64 article_created { get; set; }
        public UInt64 article_modified { get; set; }
        /// <summary>
        /// Both price lists start null on a new instance, so code that reads them must handle null
        /// as well as an empty list.
        /// </summary>
        public List<ArticlePrice_Api> article_prices { get; set; }
        public List<ArticlePrice_Api> article_other_prices { get; set; }
        public bool article_open_text { get; set; }
        public bool article_is_scale { get; set; }
        public string article_online_code { get; set; }
        public string article_loyalty_code { get; set; }
        public decimal? article_recommended_price { get; set; }
        public bool article_is_master { get; set; }
        public string article_display_descr { get; set; }
        public string article_tag { get; set; }
        public bool article_tag_print { get; set; }
        public bool article_tag_kitchen_print { get; set; }
        public string article_kitchen_name { get; set; }
        public Guid? article_modifier_template_id { get; set; }
        public string article_modifier_template_name { get; set; }
        public int? article_free_modifier_max_qty { get; set; }
        /// <summary>
        /// The id list and the ready-made display string are separate properties, and nothing in
        /// this class keeps article_dev_groups_display in step with article_dev_group_ids.
        /// </summary>
        public List<Guid> article_dev_group_ids { get; set; }
        public string article_dev_groups_display { get; set; }
        /// <summary>
        /// These print and behaviour flags are nullable bools with three states: true, false and
        /// unset. The tag print flags above are plain bools, which start false instead.
        /// </summary>
        public bool? article_consolidate { get; set; }
        public bool? article_print { get; set; }
        public bool? article_kitchen_print { get; set; }
        public bool? article_display_print { get; set; }
        public bool? article_alcohol { get; set; }
        public bool? article_block_discount { get; set; }
        /// <summary>
        /// Of the comm settings, the three bools and the int start at false and 0. Only
        /// article_comm_value is nullable, so it is the only one that can be told apart as unset.
        /// </summary>
        public bool article_comm_enabled { get; set; }
        public int article_comm_priority { get; set; }
        public bool article_comm_override { get; set; }
        public bool article_comm_is_fixed { get; set; }
        public decimal? article_comm_value { get; set; }
        /// <summary>
        /// The stock quantities are nullable decimals held apart from the plain article_is_stock
        /// flag, so a quantity can be null while the flag is true.
        /// </summary>
        public decimal? article_stock_qty { get; set; }
        public decimal? article_stock_set_qty { get; set; }
        public int? article_restricted_order_type { get; set; }
        public Guid? article_recipe_id { get; set; }
        public string article_recipe_name { get; set; }
        public bool article_apply_extended { get; set; }
    }
}
