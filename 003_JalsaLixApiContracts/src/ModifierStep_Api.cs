/*
 * Describes one step of a modifier template: selection limits, grid size, display flags, optional
 * brutto limits and quantity cap, and the buttons it contains as ModifierButton_Api items.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class ModifierStep_Api
    {
        public Guid step_id { get; set; }
        public string step_name { get; set; }
        public bool step_is_active { get; set; }
        /// <summary>
        /// The selection limits are plain ints that start at 0 on a new instance. The brutto limits
        /// and step_max_qty below are nullable, so only those can be left unset.
        /// </summary>
        public int step_min_selected { get; set; }
        public int step_max_selected { get; set; }
        public int step_columns { get; set; }
        public int step_rows { get; set; }
        public bool step_is_print_name { get; set; }
        public bool step_go_to_next_if_all { get; set; }
        public string step_descr { get; set; }
        public decimal? step_fixed_one_brutto { get; set; }
        public decimal? step_total_brutto_min { get; set; }
        public decimal? step_total_brutto_max { get; set; }
        public decimal? step_max_qty { get; set; }
        public bool step_add_no_if_unselected { get; set; }
        public Guid? step_image_id { get; set; }
        /// <summary>
        /// step_buttons starts null, so readers must handle a null list as well as an empty one.
        /// </summary>
        public List<ModifierButton_Api> step_buttons { get; set; }
    }
}
