/*
 * Response and request shapes for three usage lookups: one for an article, one for a display group
 * and one for a modifier template. There is also a single-call HMS posting request. Each usage
 * response derives from BaseApiResponse and names the looked-up entity. It then carries lists of
 * flat rows, and each list has its own separate int total. Rows are denormalised: one row repeats
 * the menu and category columns next to the button columns, so a client rebuilds the menu,
 * category and button tree by grouping on menu_id and category_id. None of the types holds logic,
 * and no list property has an initializer, so every list stays null until something assigns it.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One flat row that joins a menu, a category and a button. Menu and category values repeat on
    /// every row that shares them, so two buttons in one category give two rows with identical
    /// menu_id and category_id.
    /// </summary>
    public class ArticleUsageMenu_Api
    {
        public Guid menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_screen { get; set; }
        public string menu_type { get; set; }
        public bool menu_is_basic { get; set; }

        public Guid category_id { get; set; }
        public string category_name { get; set; }
        public bool category_is_active { get; set; }

        public Guid button_id { get; set; }
        public string button_name { get; set; }
        public int button_page { get; set; }
        public int button_posx { get; set; }
        public int button_posy { get; set; }
        public bool button_is_active { get; set; }

        /// <summary>
        /// Nullable, so a row can carry no price at all. Treating null as 0 would show the button
        /// as free.
        /// </summary>
        public decimal? button_price_brutto { get; set; }
        public string button_pricelvl_name { get; set; }

        public string button_modiftemplate_name { get; set; }

        public decimal? button_qty { get; set; }
        public bool button_is_add_cost { get; set; }
        /// <summary>
        /// Three-valued: null is a separate state from false. Collapsing it with ?? false changes
        /// its meaning.
        /// </summary>
        public bool? button_is_print { get; set; }
        public bool? button_is_kitchen_print { get; set; }
    }

    /// <summary>
    /// One flat row that joins a modifier template, one of its steps and one item in that step.
    /// Template columns repeat on every row of the same template_id.
    /// </summary>
    public class ArticleUsageModifier_Api
    {
        public Guid template_id { get; set; }
        public string template_name { get; set; }
        public bool template_is_active { get; set; }

        /// <summary>
        /// These counts belong to the template, so each row of that template carries them again. A
        /// template whose three items give three rows would be counted three times if summed across
        /// rows.
        /// </summary>
        public int template_used_by_articles { get; set; }
        public int template_used_by_menu_buttons { get; set; }

        public Guid step_id { get; set; }
        public string step_name { get; set; }
        public bool step_is_active { get; set; }
        /// <summary>
        /// A plain int, so a row always has a weight; where it is missing it reads as 0.
        /// </summary>
        public int step_display_weight { get; set; }

        public Guid item_id { get; set; }
        public string item_name { get; set; }
        public bool item_is_active { get; set; }

        public decimal? item_brutto { get; set; }
        public decimal? item_qty { get; set; }
        public bool item_is_add_cost { get; set; }
        public bool item_is_selected { get; set; }
        public bool item_use_article_name { get; set; }
        public int item_posx { get; set; }
        public int item_posy { get; set; }
    }

    /// <summary>
    /// Describes the article itself rather than a place where it is used. It sits once on the
    /// response instead of being repeated per row.
    /// </summary>
    public class ArticleUsageSelf_Api
    {
        public List<ArticlePrice_Api> prices { get; set; }

        public List<string> printer_group_names { get; set; }

        public string group_name { get; set; }

        public string department_name { get; set; }

        public string recipe_name { get; set; }

        /// <summary>
        /// Null here stands for no template attached. The separate name string has no such marker
        /// of its own.
        /// </summary>
        public Guid? modiftemplate_id { get; set; }
        public string modiftemplate_name { get; set; }

        public bool is_stock { get; set; }

        /// <summary>
        /// Nullable next to the non-null is_stock flag, so a quantity can be absent even when
        /// is_stock is true.
        /// </summary>
        public decimal? qty_in_stock { get; set; }
    }

    /// <summary>
    /// Names the article at the top. It then holds two row lists, each beside its own total, plus a
    /// customers count that has no list, and the nested self block.
    /// </summary>
    public class ArticleUsageResponse_Api : BaseApiResponse
    {
        public Guid article_id { get; set; }
        public string article_name { get; set; }
        public int? article_plu { get; set; }
        public bool article_is_active { get; set; }
        public bool article_is_deleted { get; set; }

        public List<ArticleUsageMenu_Api> menus { get; set; }
        /// <summary>
        /// Sent separately from menus, so this value and menus.Count are two independent numbers.
        /// Code that displays a count should choose which one it means.
        /// </summary>
        public int menus_total { get; set; }

        public List<ArticleUsageModifier_Api> modifiers { get; set; }
        public int modifiers_total { get; set; }

        public int customers_total { get; set; }

        public ArticleUsageSelf_Api self { get; set; }

        /// <summary>
        /// One value on the response, not one per list.
        /// </summary>
        public int row_cap { get; set; }
    }

    /// <summary>
    /// A button row built like the article menu row but without price fields. It adds the button's
    /// article name and its fnnr number.
    /// </summary>
    public class DisplayGroupUsageButton_Api
    {
        public Guid menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_screen { get; set; }
        public string menu_type { get; set; }
        public bool menu_is_basic { get; set; }

        public Guid category_id { get; set; }
        public string category_name { get; set; }
        public bool category_is_active { get; set; }

        public Guid button_id { get; set; }
        public string button_name { get; set; }
        public string button_article_name { get; set; }
        public int button_fnnr { get; set; }
        public int button_page { get; set; }
        public int button_posx { get; set; }
        public int button_posy { get; set; }
        public bool button_is_active { get; set; }
    }

    /// <summary>
    /// One row per menu category. Unlike the button rows, it carries a visibility flag and a page
    /// count for the category.
    /// </summary>
    public class DisplayGroupUsageCategory_Api
    {
        public Guid menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_screen { get; set; }
        public string menu_type { get; set; }
        public bool menu_is_basic { get; set; }

        public Guid category_id { get; set; }
        public string category_name { get; set; }
        public bool category_is_active { get; set; }
        public bool category_is_visible { get; set; }
        public int category_pages { get; set; }
    }

    /// <summary>
    /// The display group's own fields, then three row lists. Each list has its own separate total.
    /// </summary>
    public class DisplayGroupUsageResponse_Api : BaseApiResponse
    {
        public Guid displaygroup_id { get; set; }
        public string displaygroup_name { get; set; }
        public bool displaygroup_is_active { get; set; }

        public List<DisplayGroupUsageButton_Api> buttons { get; set; }
        public int buttons_total { get; set; }

        public List<DisplayGroupUsageCategory_Api> categories { get; set; }
        public int categories_total { get; set; }

        public List<DisplayGroupUsagePriceLevel_Api> pricelevels { get; set; }
        public int pricelevels_total { get; set; }

        public int row_cap { get; set; }
    }

    /// <summary>
    /// Two separate flags: one for the price level itself and one for its link to the display
    /// group. Either can be false while the other is true.
    /// </summary>
    public class DisplayGroupUsagePriceLevel_Api
    {
        public Guid pricelevel_id { get; set; }
        public string pricelevel_name { get; set; }
        public bool pricelevel_is_active { get; set; }

        public bool link_is_active { get; set; }
    }

    /// <summary>
    /// An article row carrying its group and department names as plain strings rather than ids.
    /// </summary>
    public class ModifierTemplateUsageItem_Api
    {
        public Guid article_id { get; set; }
        public string article_name { get; set; }
        public int? article_plu { get; set; }
        public bool article_is_active { get; set; }
        public string group_name { get; set; }
        public string department_name { get; set; }
    }

    public class ModifierTemplateUsageButton_Api
    {
        public Guid menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_screen { get; set; }
        public string menu_type { get; set; }
        public bool menu_is_basic { get; set; }

        public Guid category_id { get; set; }
        public string category_name { get; set; }
        public bool category_is_active { get; set; }

        public Guid button_id { get; set; }
        public string button_name { get; set; }
        public string button_article_name { get; set; }
        public int button_page { get; set; }
        public int button_posx { get; set; }
        public int button_posy { get; set; }
        public bool button_is_active { get; set; }

        /// <summary>
        /// A per-button flag. Its count across buttons is reported separately as
        /// buttons_applied_total on the response.
        /// </summary>
        public bool button_override_applies { get; set; }
    }

    /// <summary>
    /// Template facts (active, defaults-only, step count) followed by the item and button row
    /// lists. The buttons list has two totals: all buttons, and those with button_override_applies
    /// set.
    /// </summary>
    public class ModifierTemplateUsageResponse_Api : BaseApiResponse
    {
        public Guid modifier_template_id { get; set; }
        public string modifier_template_name { get; set; }
        public bool modifier_template_is_active { get; set; }
        public bool modifier_template_is_defaults_only { get; set; }
        public int modifier_template_step_count { get; set; }

        public List<ModifierTemplateUsageItem_Api> items { get; set; }
        public int items_total { get; set; }

        public List<ModifierTemplateUsageButton_Api> buttons { get; set; }
        public int buttons_total { get; set; }
        public int buttons_applied_total { get; set; }

        public int row_cap { get; set; }
    }

    /// <summary>
    /// Carries only the rpayment_id; nothing else identifies what to post.
    /// </summary>
    public class HmsPostNowRequest_Api
    {
        public Guid rpayment_id { get; set; }
    }

    /// <summary>
    /// Pairs a bool outcome with a free-text description of it.
    /// </summary>
    public class HmsPostNowResponse_Api : BaseApiResponse
    {
        public bool posted { get; set; }
        public string result_text { get; set; }
    }
}
