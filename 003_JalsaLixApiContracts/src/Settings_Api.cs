using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One stored setting as seen for a given scope; setting_editable decides whether the UI lets
    /// it be changed.
    /// </summary>
    public class AppSetting_Api
    {
        public Guid setting_id { get; set; }
        public string setting_name { get; set; }         // macro key, e.g. "USE_TAILOR_LITE"
        public string setting_value { get; set; }         // current value, "0"/"1" for flags
        public string setting_value_type { get; set; }   // "F" flag, "N" number, "S" string, "J" json
        /// <summary>
        /// Scope "N" is terminal-site or user level, while the C/G/S/T values below narrow a
        /// client-level setting.
        /// </summary>
        public string setting_scope { get; set; }         // "N" terminal-site / user level, C/G/S/T client level
        public string setting_scope_type { get; set; }    // "C" client, "G" store group, "S" store, "T" terminal
        /// <summary>
        /// Identifies the client, store group, store or terminal that setting_scope_type names.
        /// </summary>
        public Guid? setting_scope_id { get; set; }
        /// <summary>
        /// Marks a value as secret, in addition to the protected and editable flags.
        /// </summary>
        public bool setting_is_secret { get; set; }
        public bool setting_is_protected { get; set; }
        public bool setting_editable { get; set; }       // false = read-only display
        // Phase 2: effective value shape for client UIs.
        // "flag" | "number" | "string" | "json"
        public string setting_value_kind { get; set; }
        // Linked Security Profile (only meaningful for flag-typed security settings).
        // Resolved per-terminal via the same PLUGIN_SECURITY_OVERRIDE > direct > group
        // chain the server uses at SP-load time.
        public Guid? setting_secprofile_id { get; set; }
        /// <summary>
        /// Display name for setting_secprofile_id, so the client does not need a second lookup.
        /// </summary>
        public string setting_secprofile_name { get; set; }
        // sort fields
        public class SortFields
        {
            /// <summary>
            /// Sort key accepted by EntityListRequest_Api.SortBy for this list.
            /// </summary>
            public const string setting_name = "setting_name";
        }
    }

    /// <summary>
    /// Single name/value setting returned together with the base response status.
    /// </summary>
    public class WebSetting_Api : BaseApiResponse
    {
        public string setting_name { get; set; }
        public string setting_value { get; set; }
    }
}
