using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One user group job with its drawer, breakage, transfer and login settings.
    /// </summary>
    public class UserJob_Api
    {
        public Guid    userjob_id                          { get; set; }
        public string  userjob_name                        { get; set; }
        public string  userjob_descr                       { get; set; }
        /// <summary>
        /// Numeric job type code.
        /// </summary>
        public int     userjob_type                        { get; set; }
        public bool    userjob_is_active                   { get; set; }
        public Guid?   userjob_menucat_id                  { get; set; }
        public string  userjob_menucat_name                { get; set; }
        // Drawer settings
        public int?    userjob_drawer_autoassign           { get; set; }
        public bool    userjob_allow_public_drawer         { get; set; }
        public bool    userjob_allow_drawer_abcd           { get; set; }
        public bool    userjob_allow_float                 { get; set; }
        public bool    userjob_assign_drawer_on_clockin    { get; set; }
        public bool    userjob_prompt_revenue_report       { get; set; }
        public bool    userjob_print_clockin_slip          { get; set; }
        public bool    userjob_print_clockout_slip         { get; set; }
        // Breakage settings
        public decimal? userjob_breakage_fixed             { get; set; }
        public decimal? userjob_breakage_percent           { get; set; }
        /// <summary>
        /// Minimum duration and minimum sales act as thresholds; null means the threshold is not
        /// set.
        /// </summary>
        public int?    userjob_breakage_min_duration       { get; set; }
        public decimal? userjob_breakage_min_sales         { get; set; }
        // Opening a Transfer Order on a different User — carried-forward trio.
        // Catalogue keys JALSALIX_USER_GROUP_* = egspcore pvars TRANSORDER_*.
        public bool    userjob_transfer_neword_to_seluser  { get; set; }  // map to: New Table Transfer to the Selected User
        public bool    userjob_allow_transfer_neword_to    { get; set; }  // map to: Allow Transfering to new To - User
        public bool    userjob_allow_anyuser_open          { get; set; }  // map to: Allow Opening on Any User
        // Login behaviour
        public bool    userjob_take_to_order_after_logon    { get; set; }  // map to: Take to New Order mode after log on
        // Environment Configuration — Desktop+Touch editions
        public bool    userjob_auto_login_after_dbswitch    { get; set; }  // map to: Necessarily Keep Logged On after Environment Switching (Environment Configuration mode, touch)
        // sort fields
        public class SortFields
        {
            /// <summary>
            /// Sort key accepted by EntityListRequest_Api.SortBy for user job lists.
            /// </summary>
            public const string userjob_name = "userjob_name";
        }
    }
}
