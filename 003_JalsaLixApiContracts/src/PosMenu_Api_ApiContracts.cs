/*
 * Shapes for fetching the POS menu. PosMenuRequest_Api sends a price level, earlier menu and base
 * stamps, and mode filters. PosMenuResponse_Api returns new stamps with a not_modified flag, the
 * menu with its modifier templates, resolved prices, and lists of hidden category and button ids.
 * MenuButton_Api describes one button: its grid placement, its function, its link to another
 * category or article, its pricing, and optional style overrides. Most style and linkage fields
 * are nullable, so null marks a value that is not set.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One button on the menu grid. Position, page and spans place it, and the remaining fields
    /// hold what it does and how it looks.
    /// </summary>
    public class MenuButton_Api
    {
        public Guid button_id { get; set; }

        public string button_kind { get; set; }

        public int button_posx { get; set; }

        public int button_posy { get; set; }

        /// <summary>
        /// Spans measured in grid cells, added to button_posx and button_posy.
        /// </summary>
        public int button_rowspan { get; set; }

        public int button_colspan { get; set; }

        public int button_page { get; set; }

        public string button_name { get; set; }

        public string button_extraname { get; set; }

        public bool button_use_entity_name { get; set; }

        public bool button_use_entity_image { get; set; }

        public bool button_is_active { get; set; }

        /// <summary>
        /// The function number is sent together with its display name and up to three string
        /// arguments.
        /// </summary>
        public int button_fnnr { get; set; }

        public string button_fnnr_name { get; set; }

        public string button_fnarg1 { get; set; }

        public string button_fnarg2 { get; set; }

        public string button_fnarg3 { get; set; }

        public bool button_fnyesorno { get; set; }

        /// <summary>
        /// Nullable ids: null means no linked category, article, price level, template, display
        /// group or image.
        /// </summary>
        public Guid? button_linkmenucat_id { get; set; }

        public string button_linkmenucat_name { get; set; }

        public int button_link_mode { get; set; }

        public Guid? button_article_id { get; set; }

        public string button_article_name { get; set; }

        public decimal? button_price_brutto { get; set; }

        public decimal? button_payment_brutto { get; set; }

        public decimal? button_qty { get; set; }

        public bool button_isaddcost { get; set; }

        /// <summary>
        /// Three-valued: null is a separate state from false.
        /// </summary>
        public bool? button_is_out_of_stock { get; set; }

        public Guid? button_pricelvl_id { get; set; }

        public string button_pricelvl_name { get; set; }

        public Guid? button_modiftemp_id { get; set; }

        public string button_modiftemp_name { get; set; }

        public bool button_is_modiftemp { get; set; }

        public bool? button_is_print { get; set; }

        public bool? button_is_kitchen_print { get; set; }

        public bool button_is_print_add_cost { get; set; }

        /// <summary>
        /// Nullable style values, so null leaves the style unset rather than sending zero. Colors
        /// are ints and font sizes are decimals.
        /// </summary>
        public int? button_backcolor { get; set; }

        public int? button_bordercolor { get; set; }

        public int? button_borderwidth { get; set; }

        public int? button_fontcolor { get; set; }

        public decimal? button_fontsize { get; set; }

        public int? button_fontstyle { get; set; }

        public int? button_extrafontcolor { get; set; }

        public decimal? button_extrafontsize { get; set; }

        public int? button_extrafontstyle { get; set; }

        public Guid? button_displaygroup_id { get; set; }

        public Guid? button_image_id { get; set; }

        /// <summary>
        /// Separate from button_image_id, so the image actually shown can differ from the one set
        /// on the button. The same split applies to the template and brutto fields below.
        /// </summary>
        public Guid? button_effective_image_id { get; set; }

        public decimal? button_resolved_brutto { get; set; }

        public Guid? button_effective_modiftemp_id { get; set; }
    }

    public class PosMenuRequest_Api
    {
        /// <summary>
        /// Null sends no price level.
        /// </summary>
        public Guid? pricelevel_id { get; set; }

        /// <summary>
        /// Unsigned stamps from an earlier response. The response answers with menu_modified_unix,
        /// base_modified_unix and not_modified.
        /// </summary>
        public ulong prev_menu_modified_unix { get; set; }
        public int? ctrlmode { get; set; }
        public int? menu_type { get; set; }
        public bool split { get; set; }
        public ulong prev_base_modified_unix { get; set; }
    }

    public class PosMenuResponse_Api : BaseApiResponse
    {
        public Guid menu_id { get; set; }
        public ulong menu_modified_unix { get; set; }
        /// <summary>
        /// When true, the menu and price lists may be left unfilled, so check this flag before
        /// reading them.
        /// </summary>
        public bool not_modified { get; set; }
        public Menu_Api menu { get; set; }
        public List<ModifierTemplate_Api> modifier_templates { get; set; }
        public ulong base_modified_unix { get; set; }
        /// <summary>
        /// Prices as id and brutto pairs, separate from the prices on the buttons.
        /// </summary>
        public List<PosMenuPrice_Api> prices { get; set; }
        /// <summary>
        /// Ids only. The client must match them against the categories and buttons in menu.
        /// </summary>
        public List<Guid> hidden_category_ids { get; set; }
        public List<Guid> hidden_button_ids { get; set; }
    }

    public class PosMenuPrice_Api
    {
        public Guid id { get; set; }

        public decimal brutto { get; set; }
    }
}
