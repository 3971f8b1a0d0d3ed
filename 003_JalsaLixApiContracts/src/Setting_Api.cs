using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One editable setting row in the web UI; setting_type decides which of the optional fields
    /// below apply.
    /// </summary>
    public class Setting_Api
    {
        public string           setting_name       { get; set; }
        public string           setting_label      { get; set; }
        public string           setting_descr      { get; set; }
        public string           setting_type       { get; set; }   // "text" | "number" | "select" | "boolean" | "file"
        public string           setting_value      { get; set; }
        /// <summary>
        /// False means the value still equals the default.
        /// </summary>
        public bool             setting_is_set     { get; set; }   // value has changed from default
        // File type only
        public string           setting_fk_target  { get; set; }   // file target: picture | softkey | printertemplate | order2pay_qrcode | receiptfontlogo | admin3logo
        /// <summary>
        /// Only meaningful when setting_type is "file".
        /// </summary>
        public string           setting_fk_name    { get; set; }   // picture: display name chosen; print: blank unless removeBackGround=false
        // Select type only
        public List<SettingOption_Api> setting_options { get; set; }
        // Optional behaviour flags
        public bool             setting_readonly   { get; set; }   // display only, never editable
        public string           setting_unit       { get; set; }   // display suffix e.g. "ms"
        /// <summary>
        /// For booleans the key must exist in 0/1 format, so an absent key is not treated as false.
        /// </summary>
        public bool             setting_required   { get; set; }   // boolean: key must exist in 0/1 format
        /// <summary>
        /// A checkbox can switch another key on or off; setting_toggle_on holds the value that
        /// counts as enabled.
        /// </summary>
        public string           setting_toggle     { get; set; }   // boolean: key to include/exclude based on this checkbox
        public string           setting_toggle_on  { get; set; }   // boolean: value of setting_toggle key that enables this checkbox
        public string           setting_toggle_off_label { get; set; } // boolean: label to show when toggle is off
        /// <summary>
        /// Checkboxes sharing one setting_toggle key exclude each other, like radio buttons.
        /// </summary>
        public bool             setting_radio      { get; set; }   // boolean: mutual exclusion group via setting_toggle
        public string           setting_blank_label{ get; set; }   // select: label to show when value is empty ""
        /// <summary>
        /// This row is hidden or disabled until the named boolean setting is on.
        /// </summary>
        public string           setting_enabled_by { get; set; }   // selectrow: name of boolean setting that must be enabled; visibleif not usable
        public bool             setting_advanced   { get; set; }   // hide from web UI
        public string           setting_link       { get; set; }   // json: URL prefix for linkvalues entries
    }

    /// <summary>
    /// Sets or clears the default for the menu given by Id; unset true removes the default instead
    /// of setting it.
    /// </summary>
    public class MenuSetDefaultRequest_Api
    {
        /// <summary>
        /// Identifies the menu whose default status is set or cleared.
        /// </summary>
        public Guid     Id                     { get; set; }
        public bool     unset                  { get; set; }
    }

    // Menu Editor defaults for new categories — an {M} tier override per the
    // settings/termsettings rule, NOT a device setting. Web API only (egadmin /
    // web admin); the terminal's in-app Menu Editor keeps its own control and
    // stores in MENU_EDITOR_INI (M_EDIT_SETTINGS INI).
    //
    // Item font sizes are stored PER SHAPE: a rectangle item is SHORTER than a
    // square one of the same width, so its text must be smaller to fit. When
    // set below they're written into both the square ({M} only — terminals
    // render on the larger corner shape, {S} remains overridable locally) and
    // rectangle ({R}) tiers.
    public class MenuEditorDefaultsRequest_Api
    {
    }

    public class MenuEditorDefaults_Api
    {
        /// <summary>
        /// Category grid columns and rows; modifier categories have their own pair below.
        /// </summary>
        public int      menucat_columns        { get; set; }
        public int      menucat_rows           { get; set; }
        public int      modifcat_columns       { get; set; }
        public int      modifcat_rows          { get; set; }
        /// <summary>
        /// Null means no {M} override is stored, so the terminal's own default applies.
        /// </summary>
        public decimal? menuitem_font_size     { get; set; }   // name font, px
        public decimal? menuitem_extra_font_size { get; set; } // extra-text font, px (square shape only)
        public decimal? modifitem_font_size    { get; set; }
        public decimal? modifitem_extra_font_size { get; set; }
    }

    // Set request: each value is null/absent = delete the {M} key, a number =
    // set it. Fonts write the square ({M}) and rectangle ({R}) tiers.
    public class MenuEditorDefaultsSet_Api
    {
        /// <summary>
        /// Null deletes the {M} key; a number sets it, as described above.
        /// </summary>
        public int?     menucat_columns        { get; set; }
        public int?     menucat_rows           { get; set; }
        public int?     modifcat_columns       { get; set; }
        public int?     modifcat_rows          { get; set; }
        /// <summary>
        /// Font values are written only when this is true, so null fonts with this false leave the
        /// stored fonts untouched.
        /// </summary>
        public bool     set_menuitem_fonts     { get; set; }   // true → write the two menuitem fonts
        public decimal? menuitem_font_size     { get; set; }
        public decimal? menuitem_extra_font_size { get; set; }
        /// <summary>
        /// Same rule as set_menuitem_fonts, applied to the two modifier-item fonts.
        /// </summary>
        public bool     set_modifitem_fonts    { get; set; }   // true → write the two modifitem fonts
        public decimal? modifitem_font_size    { get; set; }
        public decimal? modifitem_extra_font_size { get; set; }
    }

    /// <summary>
    /// Asks for master-key state of one settings group.
    /// </summary>
    public class SettingsStatusRequest_Api
    {
        public string settings_group { get; set; }   // group_name id, e.g. "field_labels"
    }

    /// <summary>
    /// State of one group's master key and any empty-valued keys.
    /// </summary>
    public class SettingsGroupStatus_Api
    {
        public string settings_group { get; set; }
        public bool   has_master     { get; set; }   // real master key present (somewhere - suppression read/set shapes are served on demand)
        public bool   enabled        { get; set; }   // master key is set to "1"
        /// <summary>
        /// Keys listed here are filled from the definitions on the next save.
        /// </summary>
        public List<string> missing  { get; set; }   // empty-valued keys (auto-filled from the definitions on save)
    }

    public class SettingsStatusResult_Api : BaseApiResponse
    {
        /// <summary>
        /// One entry per group that was asked about.
        /// </summary>
        public List<SettingsGroupStatus_Api> Items { get; set; }
    }

    // Option for setting_type == "select"
    public class SettingOption_Api
    {
        /// <summary>
        /// Stored value; label is only what the UI shows.
        /// </summary>
        public string value { get; set; }
        public string label { get; set; }
    }

    // Response: one full group of settings
    public class SettingsGroup_Api
    {
        public string settings_group       { get; set; }
        public string settings_group_title { get; set; }
        public List<Setting_Api> items     { get; set; }
    }

    // Array input may contain any number of the groups that are safe for ExecuteTerminalSettingsSync
    // and termsettings (implemented in one combined write): terminal_limitsbox_settings,
    // terminal_deviceoptions_settings, terminal_checklist_settings, terminal_icons_settings,
    // terminal_modifdialog_settings, terminal_eventdelete_settings, terminal_interlocking_settings,
    // terminal_hierarchy_settings, terminal_timeout_settings, terminal_misc_settings,
    // termset_dialog_settings. Definitions and current values are per group (single query);
    // the valid groups expand to all keys of the selected terminal.
    public class SettingsRequest_Api
    {
        /// <summary>
        /// Names one of the groups listed above; each valid group expands to all keys of the
        /// selected terminal.
        /// </summary>
        public string settings_group { get; set; }
    }

    /// <summary>
    /// One name/value pair to write; json: prefixed names are folded into one JSON value before the
    /// write, as described below.
    /// </summary>
    public class SettingAssignment_Api
    {
        public string setting_name  { get; set; }
        public string setting_value { get; set; }
    }

    // A setting whose value type is "J" (JSON object) renders as a group of
    // labelled checkbox rows in the web UI instead of a raw textarea. Rather
    // than introduce new top-level setting KINDS that every *_settings terminal
    // SP, the {M} resolution loops and Excel export would have to understand, a
    // per-device JSON object is FLATTENED at the Web API boundary into one
    // synthetic "boolean" row per member, reusing the existing checkbox/
    // setting_toggle/setting_toggle_on plumbing used by e.g. the refund dialog
    // groups. The synthetic bool name is the escape lexeme of the member's JSON
    // key alone prefixed with "json:" — never the full macro key — so it always
    // addresses exactly one sub-key of the JSON. Both directions compose/parse a
    // WHOLE, deterministic JSON object text in this fixed definition (file)
    // order, and replace every json:-prefixed value carried in the request with
    // that composed text (in first-occurrence position) before the normal
    // _write_keys path runs — so reading is a pure client-side JSON.parse and
    // the write never reparses existing member values.
    public class SettingsUpdateRequest_Api
    {
        /// <summary>
        /// Group that the items are written under.
        /// </summary>
        public string settings_group { get; set; }
        /// <summary>
        /// Order matters for json: rows, because the composed JSON text takes the position of the
        /// first occurrence.
        /// </summary>
        public List<SettingAssignment_Api> items { get; set; }
    }

    // Web UI search: the Settings page has no group list anymore — POST an
    // empty term to load the whole catalogue once, then search/filter locally.
    // The result rows carry IDENTICAL wire shapes for every setting kind
    // (including plain keys, which use the spMOW_SETTINGS_SET pattern too —
    // verified by the plain send/delete verification scripts), so the UI's
    // renderer/read/save code is fully shape-agnostic:
    //  * plain `** general.options-{DEVICE}`   → general / general_settings,
    //    label/descr/unit parsed as `<ident> [unit] description` (matching the
    //    EG's own set-options schema parser), one response per kind (print/eout)
    //  * JSON `** <group>.options-{DEVICE}`    → terminal_hierarchy_settings /
    //    terminal_limitsbox_settings (the sub-groups folded into the card),
    //    labels from "Label" + optional Excel literal marker "|Description",
    //    flags/numbers and their descriptions in the JSON itself (n-level)
    // search_term substring-matches name/label/descr (optional, empty = the
    // whole local catalogue).
    public class SettingsIndexRequest_Api
    {
        /// <summary>
        /// Empty returns the whole catalogue, so the client can search locally afterwards.
        /// </summary>
        public string search_term { get; set; }   // substring across name/label/descr (optional)
    }

    /// <summary>
    /// One catalogue row, with the same wire shape for every setting kind so the renderer needs no
    /// per-kind code.
    /// </summary>
    public class SettingsIndexItem_Api
    {
        public string settings_group       { get; set; }   // set id
        public string settings_group_title { get; set; }   // print/external-out kind label
        /// <summary>
        /// Keeps the literal {DEVICE} placeholder instead of a resolved device name.
        /// </summary>
        public string setting_name         { get; set; }   // macro node name, {DEVICE} literal
        public string setting_label        { get; set; }
        public string setting_descr        { get; set; }
        public string setting_type         { get; set; }   // wire value: get ? bool | number | select | textarea | json
        // true (default) = every terminal type may own the setting; false (Excel P prefix) = till-only,
        // offered in findings + display but never promoted onto a {M} device folder. {M} name scan only.
        public bool   setting_support      { get; set; }
        // true where no EG sync exists (plain `getting … readonly`): shown, never edited from anywhere.
        public bool   setting_readonly     { get; set; }
    }

    /// <summary>
    /// Catalogue plus the support and entity-search gates, read live on every call.
    /// </summary>
    public class SettingsIndexResult_Api : BaseApiResponse
    {
        public List<SettingsIndexItem_Api> items { get; set; }
        // reg-scoped Support Mode: whether support access is set at all and whether the
        // retailer's independent JALSALIX_SUPPORT_ENTITY_SEARCH_ENABLED gate is on. The proxy
        // only serves the cross-business entity finder when this is true; otherwise Global
        // Search stays as it is today (settings only). Translations never take a support gate.
        public bool is_support             { get; set; }
        /// <summary>
        /// Entity finder results are served only when this is true.
        /// </summary>
        public bool entity_search_enabled  { get; set; }
        // reg-scoped gates for the Global Search SP-EntitySearch finder block —
        // returned live with the index so the GLS* toggles take effect
        // without server restart. Entity finder per type:
        public bool entity_search_articles     { get; set; }  // GLSArticles  — article group/info matches (SPs 71/72 keep exact-id on top)
        public bool entity_search_groups       { get; set; }  // GLSGroups    — article-group entity matches
        public bool entity_search_pricelevels  { get; set; }  // GLSPriceLevels — pricelevel group/info matches
        public bool entity_search_payments     { get; set; }  // GLSPayments  — payment group/info matches
        public bool entity_search_users        { get; set; }  // GLSUsers     — user group/info matches
        public bool entity_search_customers    { get; set; }  // GLSCustomers — customer group/info matches
    }

    /// <summary>
    /// Cross-business entity search request.
    /// </summary>
    public class BoEntitySearchRequest_Api
    {
        /// <summary>
        /// Plain substring, case-insensitive, with no wildcard syntax.
        /// </summary>
        public string search_term { get; set; }                 // substring, case-insensitive, any position, no special syntax
        /// <summary>
        /// Unknown type names are ignored rather than rejected.
        /// </summary>
        public List<string> include_types { get; set; }         // user | customer | article | articlegroup | terminaldesk | pricelevel | payment — others ignored
        /// <summary>
        /// Values from 1 to 50 are used as given; 0 means the server default applies.
        /// </summary>
        public int max_per_type { get; set; }                   // 1-50; 0 = server default
    }

    /// <summary>
    /// One match; which name field feeds entity_name depends on entity_type.
    /// </summary>
    public class BoEntityHit_Api
    {
        public string entity_type { get; set; }                 // user | customer | article | articlegroup | terminaldesk | pricelevel | payment
        public string entity_name { get; set; }                 // user_initials / cust_name / · firstname lastname / al_name / terminaldesk_descr / pricelevel_name / autopay_name
        /// <summary>
        /// Null for types without a number, such as article groups and price levels.
        /// </summary>
        public int? entity_nr { get; set; }                     // user_nr / cust_nr / art_nr / terminaldesk_nr; null for article_group / pricelevel
        public Guid entity_id { get; set; }
    }

    /// <summary>
    /// Matches for one entity type.
    /// </summary>
    public class BoEntityGroup_Api
    {
        public string entity_type { get; set; }
        public List<BoEntityHit_Api> items { get; set; }
        /// <summary>
        /// True when the per-type cap cut off results, so narrowing the term may show more.
        /// </summary>
        public bool has_more { get; set; }                      // per-type cap hit — refine the term
    }

    /// <summary>
    /// Grouped search result; groups stay empty when the gate is off.
    /// </summary>
    public class BoEntitySearchResult_Api : BaseApiResponse
    {
        public List<BoEntityGroup_Api> groups { get; set; }
        /// <summary>
        /// When false, groups is empty, whatever the term.
        /// </summary>
        public bool enabled { get; set; }                       // echoes JALSALIX_SUPPORT_ENTITY_SEARCH_ENABLED — false ⇒ empty groups
    }
}
