/*
 * Describes one button inside a modifier step. It covers the button's grid position, an optional
 * linked article, naming, print and selection flags, quantity and price settings, and appearance
 * values for colours, border and fonts. The appearance values are all nullable, so each one can be
 * left unset.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ModifierButton_Api
    {
        public Guid button_id { get; set; }
        /// <summary>
        /// The position is two plain ints, so a button whose position was never assigned sits at
        /// 0,0.
        /// </summary>
        public int button_posx { get; set; }
        public int button_posy { get; set; }
        public Guid? button_article_id { get; set; }
        public string button_article_name { get; set; }
        public string button_name { get; set; }
        /// <summary>
        /// button_use_article_name and button_name are separate fields, so the flag can be true
        /// while button_name still holds text.
        /// </summary>
        public bool button_use_article_name { get; set; }
        public bool button_is_active { get; set; }
        public bool? button_is_print { get; set; }
        public bool? button_is_kitchen_print { get; set; }
        public bool? button_is_display_print { get; set; }
        public bool button_is_selected { get; set; }
        public decimal? button_qty { get; set; }
        public bool button_is_open_qty { get; set; }
        public bool button_add_cost { get; set; }
        public decimal? button_brutto { get; set; }
        public bool button_is_print_add_cost { get; set; }
        public string button_extraname { get; set; }
        public int? button_backcolor { get; set; }
        public int? button_bordercolor { get; set; }
        public int? button_borderwidth { get; set; }
        public int? button_fontcolor { get; set; }
        public decimal? button_fontsize { get; set; }
        public int? button_fontstyle { get; set; }
        public int? button_extrafontcolor { get; set; }
        public decimal? button_extrafontsize { get; set; }
        public int? button_extrafontstyle { get; set; }
        public bool button_is_add_if_min { get; set; }
        public bool button_is_min_total_step { get; set; }
        public bool button_is_max_total_step { get; set; }
        /// <summary>
        /// These two bools start true, unlike every other bool in this class, which starts false.
        /// An instance built without assigning them keeps true.
        /// </summary>
        public bool button_use_free_weight { get; set; } = true;
        public bool button_use_article_image { get; set; } = true;
        public int? button_free_weight { get; set; }
        public Guid? button_image_id { get; set; }
        /// <summary>
        /// button_image_id and button_effective_image_id are separate fields, as are button_brutto
        /// and button_resolved_brutto. Nothing in this class derives the second of either pair from
        /// the first.
        /// </summary>
        public Guid? button_effective_image_id { get; set; }
        public decimal? button_resolved_brutto { get; set; }
    }
}
