/*
 * Plain data contract for a label group, with constants naming its three sortable fields.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class LabelGroup_Api
    {
        public Guid labelgroup_id { get; set; }
        public string labelgroup_name { get; set; }
        /// <summary>
        /// Nullable, so an absent number stays distinct from zero; labelgroup_max_qty works the
        /// same way.
        /// </summary>
        public int? labelgroup_nr { get; set; }
        public string labelgroup_descr { get; set; }
        public bool labelgroup_show_report_section { get; set; }
        public bool labelgroup_show_popup_for_new { get; set; }
        public bool labelgroup_required { get; set; }
        public int? labelgroup_max_qty { get; set; }
        public int labelgroup_display_weight { get; set; }

        /// <summary>
        /// Each constant's value equals its property name exactly, so rename both together.
        /// </summary>
        public class SortFields { public const string labelgroup_name = "labelgroup_name"; public const string labelgroup_nr = "labelgroup_nr"; public const string labelgroup_display_weight = "labelgroup_display_weight"; }
    }
}
