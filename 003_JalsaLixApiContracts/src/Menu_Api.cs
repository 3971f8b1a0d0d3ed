/*
 * Describes a menu: its ctrlmode and type codes alongside their display names, active and default
 * flags, a security profile, ordering weights, and its categories. The categories appear twice,
 * once as a count with a summary string and once as a full list of MenuCategoryEdit_Api, and this
 * class does not keep the two in step.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class Menu_Api
    {
        public class SortFields
        {
            public const string menu_name = "menu_name";
            public const string menu_ctrlmode = "menu_ctrlmode";
            public const string menu_type = "menu_type";
            public const string menu_is_active = "menu_is_active";
            /// <summary>
            /// The sort key menu_default does not equal the property name menu_is_default, unlike
            /// the other keys here, so key-to-field mapping can't assume equal names.
            /// </summary>
            public const string menu_default = "menu_default";
        }

        public Guid menu_id { get; set; }
        public string menu_name { get; set; }
        public string menu_descr { get; set; }
        public int menu_ctrlmode { get; set; }
        public string menu_ctrlmode_name { get; set; }
        public int menu_type { get; set; }
        public string menu_type_name { get; set; }
        public bool menu_is_active { get; set; }
        public bool menu_is_default { get; set; }
        public Guid? menu_secprofile_id { get; set; }
        public string menu_secprofile_name { get; set; }
        public int menu_display_weight { get; set; }
        /// <summary>
        /// menu_set_display_weight is nullable while menu_display_weight is not, so only the first
        /// can be left unset.
        /// </summary>
        public int? menu_set_display_weight { get; set; }
        public int menu_category_count { get; set; }
        public string menu_categories_summary { get; set; }
        public List<MenuCategoryEdit_Api> menu_categories { get; set; }
    }
}
