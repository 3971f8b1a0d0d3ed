/*
 * Plain contracts for floors and desks. Desk_Api and Floor_Api are list rows with sort-key
 * constants, and Floor_Api says whether a layout exists. FloorLayout_Api carries that layout's
 * size, optional background colour and element list, together with parse feedback.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class Desk_Api
    {
        public Guid desk_id { get; set; }
        public int desk_nr { get; set; }
        public string desk_descr { get; set; }
        public string desk_location { get; set; }
        /// <summary>
        /// Nullable, so a desk can be sent without any guest count.
        /// </summary>
        public int? desk_guests_qty { get; set; }
        public bool desk_is_active { get; set; }
        public string desk_tag { get; set; }
        // sort fields
        public class SortFields
        {
            /// <summary>
            /// Each constant's value is exactly the property name it stands for, so a sort key
            /// string and the field name stay the same.
            /// </summary>
            public const string desk_nr = "desk_nr";
            public const string desk_descr = "desk_descr";
            public const string desk_location = "desk_location";
        }
    }

    public class Floor_Api
    {
        public Guid floor_id { get; set; }
        public string floor_name { get; set; }
        public string floor_descr { get; set; }
        public bool floor_is_active { get; set; }
        public int floor_display_weight { get; set; }
        public int floor_ctrl_mode { get; set; }
        public string floor_ctrl_mode_name { get; set; }
        public bool floor_has_layout { get; set; }

        // sort fields
        public class SortFields
        {
            public const string floor_name = "floor_name";
            public const string floor_display_weight = "floor_display_weight";
        }
    }

    public class FloorLayout_Api
    {
        public Guid floor_id { get; set; }
        public string floor_name { get; set; }
        public int floor_width { get; set; }
        public int floor_height { get; set; }
        /// <summary>
        /// Nullable, so a layout can arrive with no background colour at all.
        /// </summary>
        public int? floor_backcolor { get; set; }

        // Parse status so the client can surface feedback for floors whose layout
        // blob has a sub-structure the typed reader does not handle yet.
        public bool floor_has_layout { get; set; }
        public string floor_parse_note { get; set; }

        /// <summary>
        /// Initialised to an empty list, so a newly built layout with no elements yields an empty
        /// collection instead of null.
        /// </summary>
        public List<FloorElement_Api> floor_elements { get; set; } = new List<FloorElement_Api>();
    }
}
