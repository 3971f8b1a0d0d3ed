using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One cash register row; its fields carry LAN-only and print-health state alongside its
    /// identity.
    /// </summary>
    public class CashRegister_Api
    {
        public Guid cashregister_id { get; set; }
        public int cashregister_nr { get; set; }
        public string cashregister_descr { get; set; }
        public int cashregister_type { get; set; }
        public string cashregister_type_name { get; set; }
        /// <summary>
        /// Null when this register has no parent register.
        /// </summary>
        public Guid? cashregister_parent_cr_id { get; set; }
        public bool cashregister_lan_only { get; set; }
        /// <summary>
        /// Tells where the LAN-only value in cashregister_lan_only comes from.
        /// </summary>
        public string cashregister_lan_only_source { get; set; }
        public string cashregister_print_kind { get; set; }
        /// <summary>
        /// Seconds since the print side was last seen; null when it has never been seen.
        /// </summary>
        public long? cashregister_print_seen_ago_sec { get; set; }
        public string cashregister_print_unusable { get; set; }
    }

    /// <summary>
    /// One terminal row in the back office; several fields below are read-only status and are never
    /// saved back.
    /// </summary>
    public class Terminal_Api
    {
        /// <summary>
        /// Carries the SQL terminal_cr_id, not a separate terminal key.
        /// </summary>
        public Guid terminal_id { get; set; }            // maps to SQL terminal_cr_id
        public int terminal_nr { get; set; }
        public int terminal_type { get; set; }
        public string terminal_type_name { get; set; }
        public string terminal_descr { get; set; }
        public string terminal_kitchen_name { get; set; }
        public string terminal_receipt_name { get; set; }
        public Guid? terminal_revcenter_id { get; set; }
        public string terminal_revcenter_name { get; set; }
        /// <summary>
        /// Null when the terminal has no parent register; terminal_parent_name shows the parent for
        /// display.
        /// </summary>
        public Guid? terminal_parent_cr_id { get; set; }
        public string terminal_parent_name { get; set; }
        public bool terminal_is_active { get; set; }
        // Read-only health/status — never saved back (terminal_lan_only_mode is operationally
        // significant and egapp must round-trip it untouched, see _compile_all_changes).
        public int? terminal_lan_only_mode { get; set; }
        /// <summary>
        /// Site-wide LAN-only state, shown next to the terminal's own terminal_lan_only_mode.
        /// </summary>
        public bool terminal_site_lan_only { get; set; }
        public string terminal_hostname { get; set; }
        public string terminal_hostip { get; set; }
        public string terminal_appver { get; set; }
        /// <summary>
        /// Unsigned value; null when no login has been recorded.
        /// </summary>
        public ulong? terminal_last_login { get; set; }
        public bool terminal_is_current { get; set; }
        public bool terminal_till_paired { get; set; }
        /// <summary>
        /// Seconds since the terminal was last seen; null when unknown.
        /// </summary>
        public long? terminal_seen_ago_sec { get; set; }
        // Table Management > LAN Ordering > "Print station" (tabletop printer proposal) —
        // the station's print area, e.g. "POS.DBO" (the site-default POS printer) or
        // "POS.K.BAR"/"POS.K.KITCH" (kitchen/bar printers). NULL = follow the current
        // transaction's pos-terminal assignment instead.
        public Guid? terminal_print_area_cr_id { get; set; }
        /// <summary>
        /// Display title for terminal_print_area_cr_id.
        /// </summary>
        public string terminal_print_area_title { get; set; }
        // Display/reporting only — the real gate for kitchen-display access is the EG's
        // own KDS_APP license level (kds_app_level), not this field.
        public string terminal_till_platform { get; set; }
        // Web app · Downloads tab: whether this station has said "Done also — skip leaving
        // this app" (terminal_site_web_printing), so the download page doesn't keep
        // nagging it about the app being deprecated for web printing.
        public bool? terminal_site_web_printing { get; set; }
        // Read-only licence status (_till_license.ini) — never set by egapp, only shown.
        // Wire type is varchar(8) but semantically a date code (e.g. "20270131"), same as
        // TILL_LICENSE_VALIDITY / JALSALIX_LICENSE_VALIDITY — name has to follow that exact
        // __pos_licenses__.level_validity_name contract, so don't rename.
        public string terminal_license_expire { get; set; }
        /// <summary>
        /// Null when validity could not be worked out; shown together with terminal_license_expire.
        /// </summary>
        public bool? terminal_license_valid { get; set; }
        // Cloud Platform app-range start ports (editable). The runtime ranges are 10
        // consecutive ports from each start — pos = 40000..40009, service = 40010..40019 on
        // the default entry. NULL = no custom range (host default in effect); egapp must
        // round-trip it untouched unless explicitly set.
        public int? terminal_api_pos_port { get; set; }
        /// <summary>
        /// Start of the service range; with the default entry, 40010 gives 40010..40019.
        /// </summary>
        public int? terminal_api_service_port { get; set; }
        // Read-only, server-set missioncritical flag (see egsec.is_svc_clauses, egspcore
        // 99999a): TRUE = service tier (no float/robot input, service app, never double-booted).
        // Never saved back — the EG's eglic IsServiceOnly()/Conflicts() are the enforcers.
        public bool terminal_is_service { get; set; }
        // Read-only licence display — state name (corresponds to the enum ValidationState)
        // + human text. Column is ready; populates once the EG line mirrors license state.
        // Never saved back.
        public bool? terminal_licence_needed { get; set; }
        /// <summary>
        /// State name and human text shown together; when a licence is needed,
        /// terminal_licence_needed says so.
        /// </summary>
        public string terminal_licence_state { get; set; }
        public string terminal_licence_text { get; set; }
        // Read-only: when a refused state (Refused/UpgradeRequired) will arm enforcement
        // (within the grace window the state stays clean with this set). ISO local
        // "yyyy-MM-dd HH:mm", "" = no grace in effect / not computable.
        public string terminal_licence_grace_until { get; set; }
        // Read-only, server-derived gate: true while this EG's licence state refuses
        // OPERATING (LICENSE_REFUSE_TERMINAL=1 and the till is not inside its setup-grace
        // window). The server already told the EG to shut itself down — the UI renders
        // this row as a red shut-down warning and hides Shut down, same "can't reach it
        // to do its own blocking" reasoning as the reset class. Never saved back.
        public bool terminal_licence_refused { get; set; }
        // Read-only: TRUE when this cr_nr is also the number of a DIFFERENT till in the
        // same cashregister_type. The EG registry is keyed by terminal_type+nr, so the two
        // rows silently merge in the UI — the clients use this to block saving (the server
        // rejects it as well). Never saved back.
        public bool terminal_nr_clash { get; set; }
        /// <summary>
        /// Sort key accepted by EntityListRequest_Api.SortBy for terminal lists.
        /// </summary>
        public class SortFields
        {
            public const string terminal_nr = "terminal_nr";
        }
    }

    /// <summary>
    /// Licence payload for one terminal; terminal_nr is kept because POS calls address the till by
    /// number, not by id.
    /// </summary>
    public class TerminalLicense_Api
    {
        public Guid terminal_id { get; set; }     // terminal_cr_id
        public int terminal_nr { get; set; }       // for POS calls (<+cr_nr=>)
        /// <summary>
        /// Raw licence as base64; has_license says whether one is present at all.
        /// </summary>
        public string license_base64 { get; set; }
        public bool has_license { get; set; }
        public string company_name { get; set; }
        public string company_vat { get; set; }
        /// <summary>
        /// Register number read from the licence, to compare with terminal_nr; null when no licence
        /// is present.
        /// </summary>
        public int? license_crno { get; set; }
        public string license_expire { get; set; }
        /// <summary>
        /// Result of validation, with license_status giving the reason as text.
        /// </summary>
        public bool license_valid { get; set; }
        public string license_status { get; set; }
    }
}
