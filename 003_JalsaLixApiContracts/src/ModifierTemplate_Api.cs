/*
 * Describes a modifier template with flags, a step count and a display string, and its steps as
 * ModifierStep_Api items. A template, its steps and their buttons form a three-level tree. It
 * sorts only by modifier_template_name.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class ModifierTemplate_Api
    {
        public class SortFields
        {
            public const string modifier_template_name = "modifier_template_name";
        }

        public Guid modifier_template_id { get; set; }
        public string modifier_template_name { get; set; }
        public bool modifier_template_is_active { get; set; }
        public bool modifier_template_is_defaults_only { get; set; }
        /// <summary>
        /// modifier_template_step_count is stored apart from the steps list, so the count can be
        /// set while the list is null.
        /// </summary>
        public int modifier_template_step_count { get; set; }
        public string modifier_template_descr { get; set; }
        public string modifier_template_steps_display { get; set; }
        public List<ModifierStep_Api> modifier_template_steps { get; set; }
    }
}
