/*
 * Declares the request and response shapes the API exchanges for entity import, log tracing and
 * diagnostics, terminal status and updates, data wipeout, report jobs, multisite sync, article
 * bulk edits, end-of-day closing, and the kitchen and order display boards. Almost every type
 * holds data only. The one piece of logic is ImportEntityTypes.IsKnown, which checks a table name
 * against the fixed All list. Most property names are lower snake case. Several types nest string
 * constant sets (SortFields, EntityKeys, Actions, gate and action codes) whose values are meant to
 * be compared with the matching string properties.
 */
using System;
using System.Collections.Generic;


namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Carries one import batch. table_name picks the target table and can be checked with
    /// ImportEntityTypes.IsKnown. json stays raw text and is not parsed by this type.
    /// </summary>
    public class ImportEntitiesRequest_Api
    {
        public string table_name { get; set; }
        public string json { get; set; }

    }

    public class ImportEntityResult_Api
    {
        public string result { get; set; }    // "OK" or "FAIL"
        public string message { get; set; }

    }

    public class ImportSummary_Api
    {
        // Aggregate: {"ok_count":N, "fail_count":M, "items":[...]}
        public int ok_count { get; set; }
        /// <summary>
        /// items has no initialiser, so it stays null until a list is assigned. Readers should not
        /// assume an empty list.
        /// </summary>
        public int fail_count { get; set; }
        public List<ImportEntityResult_Api> items { get; set; }

    }

    public class ImportEntityType_Api
    {
        public string table_name { get; set; }
        public string display_name { get; set; }

    }

    /// <summary>
    /// Holds the fixed catalogue of importable tables and the lookup against it.
    /// </summary>
    public static class ImportEntityTypes
    {

        // True if table_name is one the worker imports.
        public static bool IsKnown(string tableName)
        {
            // Null, empty and whitespace-only names return false before any scan, so callers need
            // no pre-check of their own.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            // The scan is linear over All and stops at the first match. The == comparison is
            // ordinal and case sensitive. So "articles" matches, but "Articles" or " articles"
            // with a leading space returns false.
            foreach (ImportEntityType_Api k in All)
            {
                if (k.table_name == tableName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Although declared after IsKnown, this static initializer runs before any member of the
        /// class is first used, so IsKnown never sees a null list. readonly fixes only the
        /// reference. The list itself stays mutable, so adding or removing entries at runtime
        /// changes what IsKnown accepts for every caller. Each entry pairs the table_name key with
        /// a display_name label.
        /// </summary>
        public static readonly List<ImportEntityType_Api> All = new List<ImportEntityType_Api>
        {
            new ImportEntityType_Api { table_name = "articles", display_name = "Articles (Items)" },
            new ImportEntityType_Api { table_name = "groups", display_name = "Groups (Item Categories)" },
            new ImportEntityType_Api { table_name = "departments", display_name = "Departments" },
            new ImportEntityType_Api { table_name = "menus", display_name = "Menus" },
            new ImportEntityType_Api { table_name = "modiftemps", display_name = "Modifier Templates" },
            new ImportEntityType_Api { table_name = "modifacts", display_name = "Modifier Actions" },
            new ImportEntityType_Api { table_name = "recipes", display_name = "Recipes" },
            new ImportEntityType_Api { table_name = "pricelvls", display_name = "Price Levels" },
            new ImportEntityType_Api { table_name = "displaygroups", display_name = "Display Groups" },
            new ImportEntityType_Api { table_name = "periods", display_name = "Periods" },
            new ImportEntityType_Api { table_name = "orderstates", display_name = "Order States" },
            new ImportEntityType_Api { table_name = "devgroups", display_name = "Device Groups" },
            new ImportEntityType_Api { table_name = "users", display_name = "Users (Employees)" },
            new ImportEntityType_Api { table_name = "userjobs", display_name = "User Jobs" },
            new ImportEntityType_Api { table_name = "desks", display_name = "Desks (Tables)" },
            new ImportEntityType_Api { table_name = "secprofiles", display_name = "Security Profiles" },
            new ImportEntityType_Api { table_name = "customers", display_name = "Customers" },
            new ImportEntityType_Api { table_name = "currencies", display_name = "Currencies" },
            new ImportEntityType_Api { table_name = "images", display_name = "Images" },
            new ImportEntityType_Api { table_name = "imagelibs", display_name = "Image Libraries" },
            new ImportEntityType_Api { table_name = "companies", display_name = "Companies" },
            new ImportEntityType_Api { table_name = "sites", display_name = "Sites" }
        };
    }

    /// <summary>
    /// Asks for the tail of one log. The cr_id to send can be taken from a TraceLogSource_Api entry
    /// in an earlier reply's sources list.
    /// </summary>
    public class TraceLogRequest_Api
    {
        public bool errors { get; set; }     // false = debug log, true = errors-only log
        public int max_lines { get; set; }      // tail this many lines (0 = service default)
        public bool hide_routine { get; set; }  // hide common success/heartbeat lines
        public Guid? cr_id { get; set; }         // which CR/terminal's POS log to read (null = the service)

    }

    /// <summary>
    /// truncated and hidden_count report what max_lines and hide_routine removed from text. sources
    /// lists the logs that can be asked for next.
    /// </summary>
    public class TraceLog_Api
    {
        public string file_name { get; set; }
        public string text { get; set; }
        public int line_count { get; set; }
        public bool truncated { get; set; }     // true when max_lines cut older lines off
        public int hidden_count { get; set; }   // routine lines hidden (when hide_routine)
        public string source_name { get; set; }   // which log was read (service CR name, or the terminal's CR name)
        public List<TraceLogSource_Api> sources { get; set; }
        public string fetch_error { get; set; }
        public bool can_pack_terminal { get; set; }

    }

    /// <summary>
    /// Shared by TraceLog_Api and Diagnostics_Api as the entries a caller picks a log source from.
    /// </summary>
    public class TraceLogSource_Api
    {
        public Guid cr_id { get; set; }
        public string name { get; set; }
        public string hostname { get; set; }
        public string kind { get; set; }      // "service" | "terminal"

    }

    /// <summary>
    /// Asks for log files to be packed. Each flag widens the default selection described in its
    /// trailing comment.
    /// </summary>
    public class TracePackRequest_Api
    {
        public bool all_pos { get; set; }    // false = only the newest POS log(s)
        public bool all_logs { get; set; }   // false = only today's service log
        public Guid? cr_id { get; set; }     // which CR/terminal's POS log(s) to pack (null = the service)
    }

    public class TraceFile_Api
    {
        public string file_name { get; set; }
        /// <summary>
        /// Base64 turns every 3 bytes into 4 characters, so a 3,000-byte file arrives as a
        /// 4,000-character string.
        /// </summary>
        public string content_base64 { get; set; }   // the file's bytes (base64)
        public long size_bytes { get; set; }          // uncompressed size, displayed before download
        public string fetch_error { get; set; }       // set when neither service served it

    }

    public class TraceSendResult_Api
    {
        /// <summary>
        /// lines has no initialiser and is null until assigned.
        /// </summary>
        public List<string> lines { get; set; }   // a line or two of result text

    }

    /// <summary>
    /// cr_id is nullable like the trace requests' cr_id. Diagnostics_Api.sent reports back whether
    /// send_to_support was set.
    /// </summary>
    public class DiagnosticsRequest_Api
    {

        public Guid? cr_id { get; set; }
        public bool send_to_support { get; set; }
        public string note { get; set; }
        public string sent_by { get; set; }

    }

    /// <summary>
    /// devices and system each pair free text with a kinds list. Nothing here initialises them, so
    /// either can be null. checked_at is a plain string, so its format is set by whatever fills it.
    /// </summary>
    public class Diagnostics_Api
    {
        public string source_name { get; set; }       // the CR that served (the service vs a terminal)
        public string hostname { get; set; }
        public List<TraceLogSource_Api> sources { get; set; }
        public string fetch_error { get; set; }
        public string checked_at { get; set; }
        public int seconds { get; set; }               // the capture window asked for
        public DiagnosticsText_Api devices { get; set; }
        public DiagnosticsText_Api system { get; set; }
        public bool sent { get; set; }                 // the request asked to open a support ticket (option on)
    }

    public class DiagnosticsText_Api
    {
        public string text { get; set; }
        public List<string> kinds { get; set; }
    }

    public class TerminalStatusRequest_Api
    {
        /// <summary>
        /// Leaving cr_id without a value asks for every terminal, per the trailing comment. A Guid
        /// picks one.
        /// </summary>
        public Guid? cr_id { get; set; }   // null = all

    }

    /// <summary>
    /// service_version sits beside the per-terminal app_version values, so a reader can compare
    /// each terminal's version against the service's.
    /// </summary>
    public class TerminalStatusList_Api
    {
        public string service_version { get; set; }
        public List<TerminalStatus_Api> terminals { get; set; }

    }

    public class TerminalStatus_Api
    {
        public Guid cr_id { get; set; }
        public string name { get; set; }
        public string hostname { get; set; }
        public string kind { get; set; }           // "service" | "terminal"
        /// <summary>
        /// reachable has three states: true, false and null. Null means never probed, not
        /// unreachable, so treating null as offline would mislabel fresh entries. response_ms and
        /// last_seen_ago_sec are nullable too and may carry no value.
        /// </summary>
        public bool? reachable { get; set; }    // null = never probed
        public string app_version { get; set; }
        public int? response_ms { get; set; }
        public string problem { get; set; }
        public string last_seen { get; set; }
        public long? last_seen_ago_sec { get; set; }
        public string last_seen_source { get; set; }
        public List<string> commands { get; set; }
        public string via { get; set; }
    }

    public class InstallUpdatesRequest_Api
    {
        /// <summary>
        /// cr_ids has no initialiser, so an omitted list arrives as null rather than empty.
        /// </summary>
        public List<Guid> cr_ids { get; set; }
        public bool force { get; set; }

    }

    public class InstallUpdatesResult_Api
    {
        public string version { get; set; } // the service's installed version (for the status line)
        public bool service_pc_next { get; set; }
        public List<InstallUpdateLine_Api> lines { get; set; }

    }

    /// <summary>
    /// Each result line groups one pc with its registers text and the cr_ids it covers. service_pc
    /// marks the line for the background service's own machine.
    /// </summary>
    public class InstallUpdateLine_Api
    {
        public string pc { get; set; }
        public string registers { get; set; }
        public List<Guid> cr_ids { get; set; }
        public string result { get; set; }
        public string text { get; set; }
        public bool service_pc { get; set; }    // true when this line is for the PC the background service is on

    }

    /// <summary>
    /// Declares no members. The update status call carries no parameters.
    /// </summary>
    public class UpdateStatusRequest_Api
    {

    }

    public class UpdateStatus_Api
    {
        public bool enabled { get; set; }
        public bool checkins_enabled { get; set; }
        public string service_pc { get; set; }
        public string service_version { get; set; }
        public string service_holds { get; set; }
        public string target_version { get; set; }
        /// <summary>
        /// service uses the same TerminalUpdateState_Api shape as each entry of terminals, so one
        /// renderer can show both.
        /// </summary>
        public TerminalUpdateState_Api service { get; set; }
        public string run_by { get; set; }
        public long? run_started_unix { get; set; }
        public List<TerminalUpdateState_Api> terminals { get; set; }

    }

    /// <summary>
    /// Per-register update state. state, reason and detail are free strings, and can_install and
    /// reboot_pending are plain flags.
    /// </summary>
    public class TerminalUpdateState_Api
    {
        public Guid cr_id { get; set; }
        public string state { get; set; }
        public string version { get; set; }
        public string reason { get; set; }
        public string detail { get; set; }
        public string text { get; set; }
        public long? updated_unix { get; set; }
        public bool reboot_pending { get; set; }
        public bool can_install { get; set; }
        public string pc { get; set; }

    }

    /// <summary>
    /// years_to_keep and batch_size are nullable, so a request that gives no value can be told
    /// apart from one that sends zero. confirm_execute, skip_backup and shrink_data default to
    /// false.
    /// </summary>
    public class WipeoutStartRequest_Api
    {
        public bool confirm_execute { get; set; }
        public int? years_to_keep { get; set; }
        public int? batch_size { get; set; }
        public bool skip_backup { get; set; }
        public bool shrink_data { get; set; }

    }

    public class WipeoutStatusRequest_Api
    {
        /// <summary>
        /// from_line pairs with the response's log_from_line, log_total_lines and log_lines. A
        /// poller can then ask for the log from a given line instead of the whole log each time.
        /// For example, after receiving 50 lines it can send 50.
        /// </summary>
        public int from_line { get; set; }

    }

    public class WipeoutCount_Api
    {
        public string table { get; set; }
        public long rows { get; set; }

    }

    /// <summary>
    /// Inherits BaseApiResponse. success is a nullable bool, so the reply can carry true, false or
    /// no value at all.
    /// </summary>
    public class WipeoutStatusResponse_Api : BaseApiResponse
    {
        public bool is_running { get; set; }
        public bool is_dry_run { get; set; }
        public bool stop_requested { get; set; }
        public bool? success { get; set; }
        public string phase { get; set; }
        public string error { get; set; }          // the final result line when a pass ended in error
        public string started { get; set; }
        public string finished { get; set; }
        public int elapsed_seconds { get; set; }
        /// <summary>
        /// A fraction can be derived from this pair. For example, 250 deleted of 1,000 total is 25
        /// percent. When receipts_total is 0 there is nothing to divide by.
        /// </summary>
        public long receipts_total { get; set; }    // receipts-drop phase progress
        public long receipts_deleted { get; set; }
        /// <summary>
        /// Both count lists use WipeoutCount_Api, one row total per table name. They have no
        /// initialiser and can be null.
        /// </summary>
        public List<WipeoutCount_Api> dry_run_counts { get; set; }
        public List<WipeoutCount_Api> deleted_counts { get; set; }
        public int log_total_lines { get; set; }
        public int log_from_line { get; set; }
        public List<string> log_lines { get; set; }

    }

    public class ReportJobRequest_Api
    {
        public string job_id { get; set; }

    }

    /// <summary>
    /// Inherits BaseApiResponse. percent is nullable and separate from rows_done and rows_total.
    /// For example, 30 of 120 rows is 25, but the reply may leave percent without a value.
    /// started_unix, finished_unix and result_bytes are nullable as well.
    /// </summary>
    public class ReportJobStatus_Api : BaseApiResponse
    {
        public string job_id { get; set; }
        public string state { get; set; }    // queued | running | done | error | gone (unknown/expired id)
        public string reason { get; set; }
        public bool joined { get; set; }
        public string lane { get; set; }
        public int queue_position { get; set; }  // while queued: jobs ahead of it in that lane
        public string phase { get; set; }
        public int pass { get; set; }
        public int passes { get; set; }
        public int rows_done { get; set; }
        public int rows_total { get; set; }
        public int? percent { get; set; }
        public int queued_seconds { get; set; }
        public int elapsed_seconds { get; set; }
        public long submitted_unix { get; set; }
        public long? started_unix { get; set; }
        public long? finished_unix { get; set; }
        public long? result_bytes { get; set; }

    }

    public class MultisiteSite_Api
    {
        public Guid site_id { get; set; }
        public string site_name { get; set; }
        public string site_subscription { get; set; }
        public string site_descr { get; set; }
        public int site_priority { get; set; }
        public bool site_is_active { get; set; }
        public bool site_is_this_site { get; set; }
        /// <summary>
        /// site_modified and site_created are ulong, not DateTime, so their unit is set by whatever
        /// fills them.
        /// </summary>
        public ulong site_modified { get; set; }
        public ulong site_created { get; set; }
        public string site_namespace { get; set; }

        /// <summary>
        /// Each constant's value equals the name of the property it sorts by.
        /// </summary>
        public static class SortFields
        {
            public const string site_priority = "site_priority";
            public const string site_name = "site_name";
        }

    }

    /// <summary>
    /// site_priority and site_is_active are nullable, so a request can carry one and leave the
    /// other without a value.
    /// </summary>
    public class MultisiteSiteUpdateRequest_Api
    {
        public Guid site_id { get; set; }
        public int? site_priority { get; set; }
        public bool? site_is_active { get; set; }
        public bool dry_run { get; set; }
    }

    public class MultisiteSiteUpdate_Api
    {
        public MultisiteSite_Api site { get; set; }    // the row after the change
        public bool dry_run { get; set; }
        /// <summary>
        /// changed and dry_run together separate three outcomes: a change made, a change only
        /// simulated, and a request that matched the current value.
        /// </summary>
        public bool changed { get; set; }    // false = the mirror already had the requested value
        public int other_sites { get; set; }
        public List<string> notes { get; set; }        // explanations

    }

    public class MultisiteSyncAllRequest_Api
    {
        /// <summary>
        /// entity takes one of the EntityKeys values. These differ from ImportEntityTypes table
        /// names ("items" against "articles", "pricelevels" against "pricelvls", "modiftemplates"
        /// against "modiftemps"), so the two sets are not interchangeable.
        /// </summary>
        public string entity { get; set; }
        public Guid? to_site_id { get; set; }
        public bool broadcast { get; set; }
        public bool dry_run { get; set; }

        public static class EntityKeys
        {
            public const string items = "items";
            public const string groups = "groups";
            public const string departments = "departments";
            public const string orderstates = "orderstates";
            public const string pricelevels = "pricelevels";
            public const string customers = "customers";
            public const string modiftemplates = "modiftemplates";
            public const string currencies = "currencies";
            public const string menus = "menus";
            public const string pos_menus = "pos_menus";
            public const string online_menus = "online_menus";
            public const string online_menus_images = "online_menus_images";
            public const string nav_menus = "nav_menus";
        }

    }

    /// <summary>
    /// Reports what a sync-all request queued. queued and queued_deletes are counted apart, and
    /// sites_reached gives how many sites the request covered.
    /// </summary>
    public class MultisiteSyncAll_Api
    {
        public string entity { get; set; }
        public string to_site_name { get; set; }
        public bool dry_run { get; set; }
        public int queued { get; set; }
        public int queued_deletes { get; set; }
        public int sites_reached { get; set; }
        public int this_site_priority { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Unlike the rest of the file, these properties use PascalCase. SortBy can take a
    /// Sync_Api.SortFields value. Status is nullable, so a request can leave it without a value.
    /// </summary>
    public class SyncListRequest_Api
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        public int RootType { get; set; }
        public Guid? ParentId { get; set; }
        public int? Status { get; set; }
        public string Search { get; set; }

    }

    /// <summary>
    /// Each numeric code (root type, type, status, exstatus) comes with a _name string beside it,
    /// so readers need no lookup table. sync_parent_id and sync_children_qty let rows form a
    /// parent-child tree.
    /// </summary>
    public class Sync_Api
    {
        public Guid sync_id { get; set; }
        public long sync_idx { get; set; }
        public int sync_root_type { get; set; }
        public string sync_root_type_name { get; set; }
        public int sync_type { get; set; }
        public string sync_type_name { get; set; }
        public int sync_status { get; set; }
        public string sync_status_name { get; set; }
        public int? sync_exstatus { get; set; }
        public string sync_exstatus_name { get; set; }
        public string sync_table { get; set; }
        public Guid? sync_entity_id { get; set; }
        public string sync_descr { get; set; }
        public string sync_from_site_name { get; set; }
        public string sync_to_site_name { get; set; }
        public string sync_appver { get; set; }

        public Guid? sync_node_uuid { get; set; }
        public Guid? sync_parent_id { get; set; }
        public int sync_children_qty { get; set; }
        public ulong sync_modified { get; set; }
        public ulong sync_created { get; set; }

        /// <summary>
        /// Each value equals the name of the Sync_Api property it sorts by.
        /// </summary>
        public static class SortFields
        {
            public const string sync_idx = "sync_idx";
            public const string sync_created = "sync_created";
            public const string sync_table = "sync_table";
            public const string sync_status = "sync_status";
        }

    }

    public class GroupDeleteRequest_Api
    {
        public Guid Id { get; set; }
        /// <summary>
        /// move_to_id is nullable, so a delete request may or may not name a target group.
        /// </summary>
        public Guid? move_to_id { get; set; }
    }

    public class ItemDefaultsRequest_Api
    {
        /// <summary>
        /// The explicit empty constructor behaves like the implicit default one, and the type
        /// carries no fields.
        /// </summary>
        public ItemDefaultsRequest_Api() { }
    }

    /// <summary>
    /// Each nullable next number sits beside an incremental flag: next_plu with plu_incremental,
    /// and next_group_nr with group_nr_incremental.
    /// </summary>
    public class ItemDefaults_Api
    {
        public bool plu_incremental { get; set; }
        public int? next_plu { get; set; }

        public bool group_nr_incremental { get; set; }
        public int? next_group_nr { get; set; }
        public int next_group_display_weight { get; set; }
    }

    public class ArticleBulkEditRequest_Api
    {
        public List<Guid> article_ids { get; set; }
        /// <summary>
        /// action picks one of Actions, and the trailing comments tie each field to the action it
        /// serves. For example, "group" reads group_id. "eatin_tax" and "takeaway_tax" both read
        /// tax_id, where null means no tax. "printer_groups" replaces the whole set with
        /// dev_group_ids.
        /// </summary>
        public string action { get; set; }
        public List<Guid> dev_group_ids { get; set; }   // printer_groups
        public int? slot { get; set; }                   // printer_group_slot
        public Guid? dev_group_id { get; set; }
        public Guid? modifier_template_id { get; set; }   // modifier_template
        public Guid? department_id { get; set; }
        public Guid? group_id { get; set; }               // group
        public Guid? tax_id { get; set; }                 // eatin_tax / takeaway_tax (null = No tax)
        public bool? is_scale { get; set; }                // scale

        public static class Actions
        {
            public const string PrinterGroups = "printer_groups";            // replace the printer groups wholesale
            public const string PrinterGroupSlot = "printer_group_slot";
            public const string ModifierTemplate = "modifier_template";
            public const string Department = "department";
            public const string Group = "group";
            public const string EatInTax = "eatin_tax";
            public const string TakeawayTax = "takeaway_tax";
            public const string Scale = "scale";
        }
    }

    /// <summary>
    /// Sends articles to a menu. menu_category_id and modifier_step_id are nullable, alongside the
    /// as_free_modifier flag.
    /// </summary>
    public class ArticleSendToMenuRequest_Api
    {
        public List<Guid> article_ids { get; set; }
        public Guid? menu_category_id { get; set; }
        public bool as_free_modifier { get; set; }
        public Guid? modifier_step_id { get; set; }
    }

    public class ArticleBulkResult_Api
    {
        public int changed { get; set; }
        public int skipped { get; set; }
        /// <summary>
        /// Starts as an empty list, unlike most lists in this file, so entries can be added without
        /// a null check.
        /// </summary>
        public List<string> failed { get; set; } = new List<string>();
        public string target_name { get; set; }
    }

    public class RestaurantDefaultsRequest_Api
    {
        public RestaurantDefaultsRequest_Api() { }
    }

    /// <summary>
    /// next_label_plu is nullable, beside the label_plu_incremental flag.
    /// </summary>
    public class RestaurantDefaults_Api
    {
        public int guestqty_max { get; set; }
        public bool label_plu_incremental { get; set; }
        public int? next_label_plu { get; set; }
    }

    /// <summary>
    /// Every type here that implements IOverridable_Api declares the same pair, override_pin and
    /// override_user_id.
    /// </summary>
    public class EodStateRequest_Api : IOverridable_Api
    {
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    /// <summary>
    /// Inherits BaseApiResponse. Each pending group comes as a count, a names array and ignore_ or
    /// auto_ flags. For example, clocked_in pairs with clocked_in_names and auto_empl_clockout, and
    /// uncounted_cashups pairs with uncounted_cashup_names, ignore_notcounted_cashups and the
    /// auto_cashup flags. The arrays have no initialiser and can be null.
    /// </summary>
    public class EodState_Api : BaseApiResponse
    {
        public bool allowed { get; set; }
        public string denied_reason { get; set; }   // string key (ui/lang)
        public string code { get; set; }            // AUTH_REQUIRED + auth codes
        public bool has_open_eod { get; set; }
        public int eod_nr { get; set; }
        public ulong? eod_started { get; set; }
        public string eod_duration { get; set; }     // server-formatted HH:MM:SS
        public int pending_orders { get; set; }
        public int pending_tables { get; set; }
        public int pending_tabs { get; set; }
        public bool ignore_open_receipts { get; set; }
        public int clocked_in { get; set; }
        public string[] clocked_in_names { get; set; }
        public bool auto_empl_clockout { get; set; }
        public int uncounted_cashups { get; set; }
        public string[] uncounted_cashup_names { get; set; }
        public bool ignore_notcounted_cashups { get; set; }
        public bool auto_cashup_checkout { get; set; }
        public bool auto_cashup_count { get; set; }
        public int open_usercashups { get; set; }
        public string[] open_usercashup_names { get; set; }
        public bool ignore_open_usercashups { get; set; }
        public bool auto_settle { get; set; }
        public string auto_settle_payment { get; set; }
        public bool auto_settle_blocks_web { get; set; }
        public int auto_settle_orders { get; set; }
        public bool can_close { get; set; }
        public string[] blockers { get; set; }
        public string[] consequences { get; set; }
    }

    public class CloseEodRequest_Api : IOverridable_Api
    {
        public int eod_nr { get; set; }             // confirm param — the open EOD
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    public class CloseEodResponse_Api : BaseApiResponse
    {
        public bool closed { get; set; }
        public bool eod_changed { get; set; }
        public int closed_eod_nr { get; set; }
        public string next_eod_note { get; set; }
        /// <summary>
        /// Embeds a full EodState_Api, so one reply carries both the close result and the state
        /// that follows.
        /// </summary>
        public EodState_Api state { get; set; }     // fresh state (next open EOD)
        public bool report_offer { get; set; }
        public string code { get; set; }            // CLOSE_FAILED etc.
    }

    public class PrintClosedEodReportRequest_Api : IOverridable_Api
    {
        public int eod_nr { get; set; }             // the EOD the screen just closed
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    public class PrintReportSlipsResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// code is a plain string, parallel to the code fields on the EOD responses.
        /// </summary>
        public string[] queued_names { get; set; }  // the jobs the trigger(s) reported queued (null = one unnamed)
        public string code { get; set; }
    }

    /// <summary>
    /// items starts as an empty list, so a ticket with no lines still serialises a list. sent is a
    /// ulong stamp whose unit is set by the producer.
    /// </summary>
    public class KdsTicket_Api
    {
        public Guid ticket_id { get; set; }
        public string ticket_number { get; set; }
        public Guid receipt_id { get; set; }
        public int? receipt_nr { get; set; }
        public string status { get; set; }
        public ulong sent { get; set; }
        public int wait_seconds { get; set; }
        public string desk_name { get; set; }
        public string pricelevel_name { get; set; }
        public int? pricelevel_backcolor { get; set; }
        public string warning_color { get; set; }
        public int type_value { get; set; }
        public string type_name { get; set; }
        public string receipt_status { get; set; }
        public string tag { get; set; }
        public string table { get; set; }
        public List<KdsItem_Api> items { get; set; } = new List<KdsItem_Api>();

    }

    /// <summary>
    /// modifiers starts empty, while lines has no initialiser and can be null. status and kind are
    /// free strings.
    /// </summary>
    public class KdsItem_Api
    {
        public Guid item_id { get; set; }
        public string name { get; set; }
        public int qty { get; set; }
        public int seat { get; set; }
        public string status { get; set; }
        public bool is_void { get; set; }
        public List<string> lines { get; set; }
        public string kind { get; set; }
        public bool is_voided { get; set; }
        public string status_symbol { get; set; }
        public List<string> modifiers { get; set; } = new List<string>();

    }

    /// <summary>
    /// Names a ticket and the cash register acting on it, plus the override pair.
    /// </summary>
    public class KdsTicketRequest_Api : IOverridable_Api
    {
        public Guid ticket_id { get; set; }
        public Guid cashregister_id { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    public class KdsRecallLastRequest_Api : IOverridable_Api
    {
        public Guid cashregister_id { get; set; }
        /// <summary>
        /// op_id is a required Guid, so it cannot be left without a value the way the nullable
        /// override_user_id can.
        /// </summary>
        public Guid op_id { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }

    public class KdsSetItemsRequest_Api : IOverridable_Api
    {
        /// <summary>
        /// action holds one of the four constants declared on this type. item_ids starts empty, so
        /// an omitted list reads as no items rather than null.
        /// </summary>
        public const string Cooking = "cooking";
        public const string Prepared = "prepared";
        public const string RecallCooking = "recall_cooking";
        public const string RecallSent = "recall_sent";
        public Guid ticket_id { get; set; }
        public string action { get; set; }
        public Guid cashregister_id { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
        public List<Guid> item_ids { get; set; } = new List<Guid>();

    }

    /// <summary>
    /// tickets starts as an empty list.
    /// </summary>
    public class KdsRecallList_Api : BaseApiResponse
    {
        public List<KdsBumpedTicket_Api> tickets { get; set; } = new List<KdsBumpedTicket_Api>();

    }

    public class KdsBumpedTicket_Api
    {
        public Guid ticket_id { get; set; }
        public string ticket_number { get; set; }
        /// <summary>
        /// bumped is a ulong stamp. bumped_cr_nr is nullable and can carry no value.
        /// </summary>
        public ulong bumped { get; set; }
        public int? bumped_cr_nr { get; set; }
        public bool is_this_station { get; set; }
        public string type_name { get; set; }
        public string pricelevel_name { get; set; }
        public int? pricelevel_backcolor { get; set; }
        public string table { get; set; }
        public List<string> items { get; set; } = new List<string>();

    }

    public class KdsActionResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// code on this response is compared against these three values.
        /// </summary>
        public const string PinRequired = "PIN_REQUIRED";
        public const string PinWrong = "PIN_WRONG";
        public const string Forbidden = "FORBIDDEN";
        public string code { get; set; }
        public Guid ticket_id { get; set; }
        public string ticket_number { get; set; }
    }

    /// <summary>
    /// config, gates and tickets start as fresh instances, so a new board already carries the
    /// default configuration and open gates.
    /// </summary>
    public class KdsBoard_Api : BaseApiResponse
    {
        public ulong server_time { get; set; }
        public Guid station_id { get; set; }
        public int? station_nr { get; set; }
        public string station_name { get; set; }
        public bool is_kitchen_screen { get; set; }
        public KdsBoardConfig_Api config { get; set; } = new KdsBoardConfig_Api();
        public KdsBoardGates_Api gates { get; set; } = new KdsBoardGates_Api();
        public List<KdsTicket_Api> tickets { get; set; } = new List<KdsTicket_Api>();
    }

    /// <summary>
    /// The defaults are a grid of 4 columns by 2 rows, 8 cells in all, and a poll every 3 seconds.
    /// Warning thresholds rise through 180, 360 and 600 seconds, which is 3, 6 and 10 minutes. The
    /// three colour strings have no default and start null.
    /// </summary>
    public class KdsBoardConfig_Api
    {
        public bool show_all_tickets { get; set; }
        public bool show_all_ticket_items { get; set; }
        public string warn_color_1 { get; set; }
        public string warn_color_2 { get; set; }
        public string warn_color_3 { get; set; }
        public bool new_ticket_sound { get; set; }
        public int columns { get; set; } = 4;
        public int rows { get; set; } = 2;
        public int warn_seconds_1 { get; set; } = 180;
        public int warn_seconds_2 { get; set; } = 360;
        public int warn_seconds_3 { get; set; } = 600;
        public int poll_seconds { get; set; } = 3;
        /// <summary>
        /// exit_checks_permission is nullable, so it can be left without a value rather than forced
        /// to false.
        /// </summary>
        public bool? exit_checks_permission { get; set; }
    }

    public class KdsBoardGates_Api
    {
        /// <summary>
        /// Every gate defaults to the literal "allowed", equal to Allowed. Pin is the other value
        /// declared here.
        /// </summary>
        public const string Allowed = "allowed";
        public const string Pin = "pin";
        public string bump { get; set; } = "allowed";
        public string recall { get; set; } = "allowed";
        public string cook { get; set; } = "allowed";
        public string recall_item { get; set; } = "allowed";
    }

    public class OdsOrder_Api
    {
        public Guid order_id { get; set; }
        public int? order_nr { get; set; }
        public string order_number { get; set; }
        public Guid orderstate_id { get; set; }
        public string orderstate_name { get; set; }
        public int? orderstate_value { get; set; }
        public ulong created { get; set; }
        public string desk_name { get; set; }
        public string customer_name { get; set; }
        /// <summary>
        /// column is a plain int with no default beyond 0.
        /// </summary>
        public int column { get; set; }
    }

    /// <summary>
    /// gallery and gates start as fresh instances, and poll_seconds defaults to 3, the same as
    /// KdsBoardConfig_Api.
    /// </summary>
    public class OdsBoard_Api : BaseApiResponse
    {
        public string col1_name { get; set; }
        public string col2_name { get; set; }
        public List<OdsOrder_Api> orders { get; set; } = new List<OdsOrder_Api>();
        public ulong server_time { get; set; }
        public int poll_seconds { get; set; } = 3;
        public bool is_ods_screen { get; set; }
        public OdsGallery_Api gallery { get; set; } = new OdsGallery_Api();
        public OdsBoardGates_Api gates { get; set; } = new OdsBoardGates_Api();
        public int? station_nr { get; set; }
        public string station_name { get; set; }
    }
}
