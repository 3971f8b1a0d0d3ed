/*
 * Request and response shapes for the management screens: groups, departments, revenue centers,
 * payments, companies, currencies, cash-ups, sessions, end-of-day runs, permissions, customers,
 * report sets and outbound order and payment messages. Every type is a bag of settable properties
 * with no behaviour, so all rules live with whoever fills or reads them. Many types carry a nested
 * SortFields class whose constants match property names, while the session and out-message list
 * requests declare their own paging, SortBy and filter fields. Several types nest others: report
 * sets hold reports, reports hold filters and settings, customers hold addresses and charge
 * articles, and the detail types extend their list-row types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using static JalsaLix.ApiContracts.Constants_Api;
using StandardPure;
using System.Text.RegularExpressions;

namespace JalsaLix.ApiContracts
{
    // ---- Group
    public class Group_Api
    {
        public Guid group_id { get; set; }
        public string group_name { get; set; }
        public int? group_nr { get; set; }
        /// <summary>
        /// An int code with no enum behind it here; it defaults to 0 when never set, whereas
        /// group_restricted_order_type below is nullable and can be left unset.
        /// </summary>
        public int group_type { get; set; }
        public int group_display_weight { get; set; }
        public string group_descr { get; set; }
        public bool group_consolidate { get; set; }
        public bool group_block_discount { get; set; }
        public bool group_alcohol { get; set; }
        public bool group_kitchen_print { get; set; }
        public bool group_receipt_print { get; set; }
        public bool group_display_print { get; set; }
        public string group_loyalty_code { get; set; }
        public int? group_restricted_order_type { get; set; }
        public bool group_apply_extended { get; set; }
        /// <summary>
        /// Nullable, so a response can leave the count out rather than report zero;
        /// department_item_count follows the same pattern.
        /// </summary>
        public int? group_item_count { get; set; }

        public class SortFields
        {
            /// <summary>
            /// Each SortFields constant's value equals the property name it refers to, e.g.
            /// "group_nr" for group_nr; renaming a property without its constant leaves the two out
            /// of step.
            /// </summary>
            public const string group_name = "group_name";
            public const string group_nr = "group_nr";
            public const string group_display_weight = "group_display_weight";
        }
    }

    // ---- Department
    public class Department_Api
    {
        /// <summary>
        /// department_is_active and department_display_weight are non-nullable, so they read false
        /// and 0 when never set.
        /// </summary>
        public Guid department_id { get; set; }
        public string department_name { get; set; }
        public bool department_is_active { get; set; }
        public int department_display_weight { get; set; }
        public string department_descr { get; set; }
        public int? department_item_count { get; set; }

        public class SortFields
        {
            public const string department_name = "department_name";
            public const string department_display_weight = "department_display_weight";
        }
    }

    public class DepartmentDeleteRequest_Api
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a delete request may omit a move target; Id is a plain Guid and holds
        /// Guid.Empty if never set.
        /// </summary>
        public Guid? move_to_id { get; set; }
    }

    // ---- RevenueCenter
    public class RevenueCenter_Api
    {
        /// <summary>
        /// The smallest entity here: id, name, description and an active flag, with a single sort
        /// constant.
        /// </summary>
        public Guid revcenter_id { get; set; }
        public string revcenter_name { get; set; }
        public string revcenter_descr { get; set; }
        public bool revcenter_is_active { get; set; }

        public class SortFields
        {
            public const string revcenter_name = "revcenter_name";
        }
    }

    // ---- Payment
    public class Payment_Api
    {
        public Guid payment_id { get; set; }
        public string payment_name { get; set; }
        public bool payment_is_active { get; set; }
        public int payment_display_weight { get; set; }
        public Guid? payment_image_id { get; set; }
        /// <summary>
        /// payment_type is the int code and payment_type_name its text; both travel together and
        /// nothing in this type keeps them consistent.
        /// </summary>
        public int payment_type { get; set; }
        public string payment_type_name { get; set; }
        public bool payment_is_system { get; set; }
        /// <summary>
        /// All four currency fields are nullable, so a payment with no currency can leave every one
        /// empty; the rate is a decimal, which avoids binary floating-point rounding.
        /// </summary>
        public Guid? payment_currency_id { get; set; }
        public string payment_currency_name { get; set; }
        public decimal? payment_currency_rate { get; set; }
        public string payment_currency_symbol { get; set; }
        public bool payment_is_visible { get; set; }
        public bool payment_allow_cashback { get; set; }
        public int payment_excess_mode { get; set; }
        public bool payment_is_round { get; set; }
        public bool payment_open_cash_drawer { get; set; }
        /// <summary>
        /// Unlike the plain bool payment_open_cash_drawer above, these four flags are bool? and so
        /// carry three states: true, false or unset.
        /// </summary>
        public bool? payment_open_drawer_a { get; set; }
        public bool? payment_open_drawer_b { get; set; }
        public bool? payment_open_drawer_c { get; set; }
        public bool? payment_open_drawer_d { get; set; }
        public Guid? payment_secprofile_id { get; set; }
        public string payment_secprofile_name { get; set; }
        /// <summary>
        /// Maximum and minimum are independent nullable bounds, so either can be given without the
        /// other.
        /// </summary>
        public decimal? payment_max_amount { get; set; }
        public decimal? payment_min_amount { get; set; }
        /// <summary>
        /// Nullable int, so having no value stays distinct from 0.
        /// </summary>
        public int? payment_backcolor { get; set; }
        public bool payment_vipcard_required { get; set; }
        public decimal? payment_gratuity_reduction_pct { get; set; }
        public int? payment_print_copies { get; set; }
        public bool payment_payfast { get; set; }

        public class SortFields
        {
            public const string payment_name = "payment_name";
            public const string payment_display_weight = "payment_display_weight";
        }
    }

    // ---- Company
    public class Company_Api
    {
        public Guid company_id { get; set; }
        public string company_name { get; set; }
        public bool company_is_active { get; set; }
        public string company_descr { get; set; }
        /// <summary>
        /// Both credit limits are nullable decimals, so a company can have one limit, both or
        /// neither.
        /// </summary>
        public decimal? company_creditmax { get; set; }
        public decimal? company_creditmax_daily { get; set; }

        public class SortFields
        {
            public const string company_name = "company_name";
        }

    }

    public class Currency_Api
    {
        public Guid currency_id { get; set; }
        public string currency_name { get; set; }
        public string currency_code { get; set; }
        public string currency_symbol { get; set; }
        /// <summary>
        /// Non-nullable, unlike Payment_Api.payment_currency_rate, so a currency always carries a
        /// rate, 0 if never set.
        /// </summary>
        public decimal currency_rate { get; set; }
        public bool currency_is_default { get; set; }
        public string currency_unit { get; set; }
        public string currency_fraction { get; set; }
        public bool currency_is_print_extra { get; set; }

        public class SortFields
        {
            public const string currency_name = "currency_name";
            public const string currency_code = "currency_code";
        }
    }

    // ---- Function
    public class Function_Api
    {        
        /// <summary>
        /// Identified by an int number rather than a Guid, and it has no SortFields class.
        /// </summary>
        public int function_nr { get; set; }
        public string function_name { get; set; }
    }

    // ---- Cashup
    public class Cashup_Api
    {
        public Guid cashup_id { get; set; }
        public int cashup_nr { get; set; }
        public string cashup_label { get; set; }
        /// <summary>
        /// Each status and drawer-option code comes with a matching name string; the sender must
        /// fill both, since neither is derived from the other here.
        /// </summary>
        public int cashup_status { get; set; }
        public string cashup_status_name { get; set; }
        public int cashup_drawer_option { get; set; }
        public string cashup_drawer_option_name { get; set; }
        public int? cashup_drawer_cr_nr { get; set; }
        public int? cashup_eod_nr { get; set; }
        public decimal? cashup_float_amount { get; set; }
        public string cashup_float_comment { get; set; }
        public string cashup_created_by { get; set; }
        public string cashup_checkedout_by { get; set; }
        public string cashup_counted_by { get; set; }
        /// <summary>
        /// cashup_created is a non-nullable ulong, while the checked-out and counted stamps are
        /// nullable, so a cash-up row can lack the later two.
        /// </summary>
        public ulong cashup_created { get; set; }
        public ulong? cashup_checkedout { get; set; }
        public ulong? cashup_counted { get; set; }
        public string cashup_comment { get; set; }
        public Guid? cashup_eod_id { get; set; }
        /// <summary>
        /// bool?, so the end-of-day open state can be unknown as well as true or false.
        /// </summary>
        public bool? cashup_eod_open { get; set; }

        public class SortFields
        {
            public const string cashup_nr = "cashup_nr";
        }
    }

    // ---- Session
    public class Session_Api
    {
        public Guid session_id { get; set; }
        public string session_user_name { get; set; }
        public int session_status { get; set; }
        public string session_status_name { get; set; }
        public int session_type { get; set; }
        public string session_type_name { get; set; }
        public ulong session_created { get; set; }
        public ulong? session_finished { get; set; }
        /// <summary>
        /// session_ping is non-nullable, like session_created, while session_finished above can be
        /// null.
        /// </summary>
        public ulong session_ping { get; set; }
        /// <summary>
        /// Nullable, so a session need not be tied to a register number; session_appmode below is
        /// nullable too.
        /// </summary>
        public int? session_cash_register_nr { get; set; }
        public string session_hostname { get; set; }
        public string session_hostip { get; set; }
        public string session_appver { get; set; }
        public int? session_appmode { get; set; }
        /// <summary>
        /// bool? on these two flags lets a session report clock-in and break state as unknown
        /// rather than false.
        /// </summary>
        public bool? session_user_clocked_in { get; set; }
        public bool? session_user_on_break { get; set; }
        public string session_user_job_name { get; set; }
        public string session_user_secprofile_name { get; set; }

        public class SortFields
        {
            public const string session_created = "session_created"; 
        }
    }

    public class SessionListRequest_Api
    {
        /// <summary>
        /// Paging and sorting fields are declared directly here rather than inherited from
        /// EntityListRequest_Api, unlike the customer and permission list requests in this file.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// A free string; Session_Api.SortFields holds a single constant, session_created.
        /// </summary>
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        /// <summary>
        /// Each filter is nullable and can be left out on its own, while PageIndex and PageSize are
        /// plain ints that default to 0.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? UserId { get; set; }
        public int? Status { get; set; }
        public int? CashRegisterNr { get; set; }
    }

    // ---- Eod
    public class Eod_Api
    {
        public Guid eod_id { get; set; }
        public int eod_nr { get; set; }
        public int eod_type { get; set; }
        public ulong eod_started { get; set; }
        public ulong? eod_ended { get; set; }
        /// <summary>
        /// Non-nullable int, while eod_ended can be null.
        /// </summary>
        public int eod_finalized_nr { get; set; }
        public string eod_created_by { get; set; }
        public string eod_closed_by { get; set; }

        public class SortFields
        {
            public const string eod_nr = "eod_nr";
            public const string eod_started = "eod_started";
            public const string eod_ended = "eod_ended";
        }
    }

    // ---- Permission
    /// <summary>
    /// One subscribable permission. The set is stable across DB clones — the same keys
    /// appear on every machine.
    /// </summary>
    public class Permission_Api
    {
        /// <summary>Stable identifier, e.g. "menu.manage". Also the key/code in the `permission` table.</summary>
        public string permission_key { get; set; }

        /// <summary>Where the action lives, e.g. "Admin ▸ Menu Items".</summary>
        public string permission_label { get; set; }
        /// <summary>
        /// Plain string with no fixed set of values in this type.
        /// </summary>
        public string permission_section { get; set; }

        /// <summary>
        /// Nullable, so a key can come back with no profile attached; secprofile_name travels
        /// alongside and is not checked against the id here.
        /// </summary>
        public Guid? secprofile_id { get; set; }
        public string secprofile_name { get; set; }

        /// <summary>
        /// Read-only, and not part of an update: true when this profile's position does
        /// not fall below the caller's. The client disables the control rather than
        /// letting them propose a change the server would refuse anyway.
        /// </summary>
        public bool above_caller { get; set; }
    }

    /// <summary>One row of a permission write. Writing more than once is an upsert.</summary>
    public class PermissionAssignment_Api
    {
        /// <summary>
        /// A subset of Permission_Api: only the key and the profile id, with no labels.
        /// </summary>
        public string permission_key { get; set; }
        public Guid? secprofile_id { get; set; }
    }

    public class PermissionsUpdateRequest_Api
    {
        /// <summary>
        /// A List defaults to null rather than empty when never assigned, so readers must handle
        /// both null and an empty list.
        /// </summary>
        public List<PermissionAssignment_Api> items { get; set; }
    }

    // ---- UserJobPermission (per-job override)
    public class UserJobPermissionsRequest_Api : EntityListRequest_Api
    {
        /// <summary>
        /// Adds the job id to the fields inherited from EntityListRequest_Api.
        /// </summary>
        public Guid userjob_id { get; set; }
    }

    public class UserJobPermission_Api
    {
        /// <summary>
        /// Key, label and section repeat the shape of Permission_Api; the remaining fields describe
        /// the inherited value and the job's own value.
        /// </summary>
        public string permission_key { get; set; }
        public string permission_label { get; set; }
        public string permission_section { get; set; }

        /// <summary>The secprofile the base permission grants — what an absent override means.</summary>
        public Guid? inherited_secprofile_id { get; set; }
        /// <summary>
        /// Each id here travels with its name, so each pair has to be filled together.
        /// </summary>
        public string inherited_secprofile_name { get; set; }

        /// <summary>Whether THIS job defines its own value for this key.</summary>
        public bool has_override { get; set; }
        /// <summary>
        /// Nullable even when has_override is true; has_override, not this field, says whether an
        /// override exists.
        /// </summary>
        public Guid? override_secprofile_id { get; set; }
        public string override_secprofile_name { get; set; }

        /// <summary>Read-only — the soft floor. Disable the control, never send the write.</summary>
        public bool above_caller { get; set; }
    }

    public class UserJobPermissionAssignment_Api
    {
        public string permission_key { get; set; }

        /// <summary>
        /// false = INHERIT (clears any override); true = secprofile_id is the job's own
        /// value. explicit, not inferred from the id being null.
        /// </summary>
        public bool has_override { get; set; }
        /// <summary>
        /// Example: has_override false with secprofile_id set to some profile still means inherit,
        /// because has_override decides and the id is not consulted for that choice.
        /// </summary>
        public Guid? secprofile_id { get; set; }
    }

    public class UserJobPermissionsUpdateRequest_Api
    {
        public Guid userjob_id { get; set; }
        /// <summary>
        /// The job id is given once for the whole batch, and each item names one key.
        /// </summary>
        public List<UserJobPermissionAssignment_Api> items { get; set; }
    }

    // ---- TerminalPermission (per-till override)
    public class TerminalPermissionsRequest_Api : EntityListRequest_Api
    {
        /// <summary>
        /// Mirrors UserJobPermissionsRequest_Api, with cr_id in place of userjob_id.
        /// </summary>
        public Guid cr_id { get; set; }
    }

    /// <summary>
    /// Reuses UserJobPermissionAssignment_Api from the job update, so any change to that type
    /// changes both request shapes.
    /// </summary>
    public class TerminalPermissionsUpdateRequest_Api
    {
        public Guid cr_id { get; set; }
        /// <summary>Same shape as UserJob's: INHERIT, or a concrete profile.</summary>
        public List<UserJobPermissionAssignment_Api> items { get; set; }
    }

    // ---- Customer
    public class CustomerListRequest_Api : EntityListRequest_Api
    {
        /// <summary>
        /// Text filters are plain strings; a null string leaves that filter out of the request.
        /// </summary>
        public string Address { get; set; }
        public string City { get; set; }
        public string Tel { get; set; }
        public Guid? CompanyId { get; set; }
        /// <summary>
        /// Each From/To pair is two independent nullable bounds, so either end of a range can be
        /// left open, e.g. BalanceFrom set with BalanceTo null.
        /// </summary>
        public decimal? BalanceFrom { get; set; }
        public decimal? BalanceTo { get; set; }
        public decimal? CreditLimitFrom { get; set; }
        public decimal? CreditLimitTo { get; set; }
        /// <summary>
        /// These bounds are ulong, the same type as Customer_Api.customer_created and
        /// customer_modified.
        /// </summary>
        public ulong? CreatedFrom { get; set; }
        public ulong? CreatedTo { get; set; }
        public ulong? ModifiedFrom { get; set; }
        public ulong? ModifiedTo { get; set; }
        /// <summary>
        /// Plain bools, so both default to false when not set.
        /// </summary>
        public bool IncludeAddress { get; set; }
        public bool LookupOnly { get; set; }
    }

    public class Customer_Api
    {
        public Guid customer_id { get; set; }
        public string customer_name { get; set; }
        /// <summary>
        /// Nullable number alongside the Guid id, so a customer can exist without one.
        /// </summary>
        public int? customer_nr { get; set; }
        public string customer_nip { get; set; }
        public string customer_descr { get; set; }
        public string customer_vipcard { get; set; }
        public decimal? customer_creditmax { get; set; }
        public decimal? customer_creditmax_daily { get; set; }
        /// <summary>
        /// Raw limits, effective limits and company limits are separate fields, and nothing in this
        /// type works one out from another.
        /// </summary>
        public decimal? customer_creditmax_effective { get; set; }
        public decimal? customer_creditmax_daily_effective { get; set; }
        public bool customer_is_active { get; set; }
        /// <summary>
        /// customer_balance and customer_balance_daily are both nullable decimals, so a response
        /// can omit either.
        /// </summary>
        public decimal? customer_balance { get; set; }
        public ulong customer_created { get; set; }
        public ulong customer_modified { get; set; }
        /// <summary>
        /// Single address and phone fields sit on the customer itself, separately from the
        /// customer_addresses list below, and this type does not link them.
        /// </summary>
        public string customer_address1 { get; set; }
        public string customer_address2 { get; set; }
        public string customer_city { get; set; }
        public string customer_state { get; set; }
        public string customer_tel_areacode { get; set; }
        public string customer_tel { get; set; }
        public Guid? customer_company_id { get; set; }
        public string customer_company_name { get; set; }
        public List<CustomerAddress_Api> customer_addresses { get; set; }
        public decimal? customer_company_creditmax { get; set; }
        public decimal? customer_company_creditmax_daily { get; set; }
        /// <summary>
        /// A string, so this type enforces no date format.
        /// </summary>
        public string customer_birthday { get; set; }
        /// <summary>
        /// Charge articles come both as bare ids and as CustomerChargeArticle_Api records; the two
        /// lists are independent properties and nothing here keeps them in step.
        /// </summary>
        public List<Guid> customer_charge_article_ids { get; set; }
        public List<CustomerChargeArticle_Api> customer_charge_articles { get; set; }
        public decimal? customer_balance_daily { get; set; }
        public string customer_email { get; set; }

        public class SortFields
        {
            public const string customer_name = "customer_name";
            public const string customer_nr = "customer_nr";
            public const string customer_created = "customer_created";
            public const string customer_modified = "customer_modified";
        }
    }

    public class CustomerChargeArticle_Api
    {
        public Guid article_id { get; set; }
        public string article_name { get; set; }
        public bool article_is_active { get; set; }
    }

    public class CustomerAddress_Api
    {
        /// <summary>
        /// Each address has its own Guid, so a customer's addresses can be told apart even when
        /// their text is identical.
        /// </summary>
        public Guid address_id { get; set; }
        public string address_name { get; set; }
        public string address_line1 { get; set; }
        public string address_line2 { get; set; }
        public string address_city { get; set; }
        public string address_zip { get; set; }
        public string address_state { get; set; }
        public string address_tel_areacode { get; set; }
        public string address_tel { get; set; }
        public string address_email { get; set; }
        public string address_special_request { get; set; }
        /// <summary>
        /// Non-nullable int, 0 if never set; the display_weight fields across these types share
        /// this shape.
        /// </summary>
        public int address_display_weight { get; set; }
    }

    // ---- ReportSet
    public class ReportSetsResult_Api : BaseApiResponse
    {
        /// <summary>
        /// Returns the report sets with the report-type and filter-type definitions in the same
        /// response.
        /// </summary>
        public List<ReportSet_Api> Items { get; set; }
        public List<ReportTypeDef_Api> report_types { get; set; }
        public List<ReportFilterTypeDef_Api> filter_types { get; set; }
    }

    public class ReportSet_Api
    {
        public Guid reportset_id { get; set; }
        public string reportset_name { get; set; }
        public string reportset_descr { get; set; }
        public int reportset_display_weight { get; set; }
        public bool reportset_is_active { get; set; }
        public bool reportset_run_visible { get; set; }
        /// <summary>
        /// Reports nest inside the set, and each report nests its own filters and settings, forming
        /// a three-level tree.
        /// </summary>
        public List<Report_Api> reportset_reports { get; set; }
        public Guid? reportset_secprofile_id { get; set; }
        public string reportset_secprofile_name { get; set; }
        //new in db v 5.0.0.36
        public bool reportset_is_editmode_only { get; set; }
        /// <summary>
        /// Plain bools at set level; Report_Api repeats these three as bool?, so a report can leave
        /// each one unset.
        /// </summary>
        public bool reportset_runat_eod { get; set; }
        public bool reportset_runat_clockout { get; set; }
        public bool reportset_runat_cashup { get; set; }
    }

    public class Report_Api
    {
        public Guid report_id { get; set; }
        public string report_name { get; set; }
        public string report_descr { get; set; }
        /// <summary>
        /// An int code that matches the int report_type field of ReportTypeDef_Api.
        /// </summary>
        public int report_type { get; set; }
        public int report_display_weight { get; set; }
        public bool report_is_active { get; set; }
        public bool report_run_visible { get; set; }
        public List<ReportFilter_Api> report_filters { get; set; }
        /// <summary>
        /// Non-nullable, so every report carries a set id, Guid.Empty if never assigned.
        /// </summary>
        public Guid report_reportset_id { get; set; }
        public Guid? report_secprofile_id { get; set; }
        public string report_secprofile_name { get; set; }
        //new in db v 5.0.0.36
        public bool? report_runat_eod { get; set; }
        public bool? report_runat_clockout { get; set; }
        public bool? report_runat_cashup { get; set; }
        /// <summary>
        /// bool? next to the plain bool report_run_visible, so the override can be absent.
        /// </summary>
        public bool? report_run_visible_override { get; set; }     
        //new in db v 5.0.0.36.A :: per-report booleans for report_type settings (Detailed Sales, Cash Variance)
        //Each key matches a setting_name from report_type_settings for the report's type.
        public List<ReportSetting_Api> report_settings { get; set; }
    }

    /// <summary>A per-report boolean setting. Value stored in report_settings.report_setting_value.</summary>
    public class ReportSetting_Api
    {
        public string setting_name { get; set; }
        /// <summary>
        /// Non-nullable, so a stored setting is always on or off; the three-state values appear
        /// only on ReportSettingDef_Api.
        /// </summary>
        public bool setting_value { get; set; }
    }

    public class ReportFilter_Api
    {
        public Guid reportfilter_id { get; set; }
        public int reportfilter_type { get; set; }
        /// <summary>
        /// Free text, so its format depends on reportfilter_type and is not checked here.
        /// </summary>
        public string reportfilter_value { get; set; }
        public int reportfilter_display_weight { get; set; }
        public bool reportfilter_is_active { get; set; }
    }

    public class ReportTypeDef_Api
    {
        /// <summary>
        /// Pairs an int code with its name, and lists the filter codes as ints.
        /// </summary>
        public int report_type { get; set; }
        public string report_type_name { get; set; }
        public List<int> filter_types { get; set; }
        //new in db v 5.0.0.36.A :: per-type setting definitions (drives client checkbox UI)
        public List<ReportSettingDef_Api> settings { get; set; }
    }

    /// <summary>Definition of a per-report setting for a report_type (drives ticked-by-default + section visibility + client UI).</summary>
    public class ReportSettingDef_Api
    {
        public string setting_name { get; set; }      //'detailed_sales_items'
        public string setting_label { get; set; }     //'Show Items'
        public string setting_parent { get; set; }    //'include_detailed_sales' - independent checkboxes have no parent
        /// <summary>
        /// bool? for each of the three columns, so a default can be ticked, unticked or not given.
        /// </summary>
        public bool? a4 { get; set; }                 //ticked-by-default for A4
        public bool? receipt { get; set; }            //ticked-by-default for Receipt
        public bool? detail { get; set; }             //ticked-by-default for Detail
    }

    public class ReportFilterTypeDef_Api
    {
        /// <summary>
        /// Int code with its display name, sent as a lookup list in ReportSetsResult_Api.
        /// </summary>
        public int filter_type { get; set; }
        public string filter_type_name { get; set; }
    }
    // ---- OutOrder_Api (Orders Out list row)

    public class OutOrder_Api
    {
        public Guid out_id { get; set; }
        /// <summary>
        /// Nullable ulong stamps, so a row may have no creation or message time.
        /// </summary>
        public ulong? out_created { get; set; }
        public string out_type_name { get; set; }
        public string out_status_name { get; set; }
        public string out_msgtype_name { get; set; }
        public string out_msgname { get; set; }
        public ulong? out_msgdate { get; set; }
        public string out_raw_id { get; set; }
        public string out_exstatus_name { get; set; }
        /// <summary>
        /// A plain bool, so a row is either flagged as an error or not.
        /// </summary>
        public bool out_is_error { get; set; }
        public int? out_eod_nr { get; set; }
        public string out_receipt_number { get; set; }
        public Guid? out_receipt_id { get; set; }
        public string out_rawdataformat { get; set; }
        /// <summary>
        /// Total and tip are nullable decimals, so rows without amounts can leave them empty.
        /// </summary>
        public decimal? out_total { get; set; }
        public decimal? out_tip { get; set; }
        public string out_descr { get; set; }
        public string out_http_status { get; set; }

        public class SortFields
        {
            public const string out_created = "out_created";
            public const string out_msgdate = "out_msgdate";
            public const string out_total = "out_total";
        }
    }

    /// <summary>
    /// Extends the list row, so a detail response carries every row field plus the raw body and
    /// HTTP fields; a field added to OutOrder_Api also appears here.
    /// </summary>
    public class OutOrderDetail_Api : OutOrder_Api
    {
        public string out_raw_pretty { get; set; }
        // Raw decoded body (XML/JSON) for the view + save buttons.
        public string out_raw { get; set; }
        // Only set for HTTP orders — for the HTTP Request details section. Empty for XML orders.
        public string out_http_url { get; set; }
        public string out_http_method { get; set; }
        public ulong? out_printed { get; set; }
        /// <summary>
        /// OutPaymentDetail_Api names its counterpart to this field out_rplinked, so the two detail
        /// types are not interchangeable.
        /// </summary>
        public ulong? out_rlinked { get; set; }
    }

    // ---- OutPayment_Api (Payments Out list row) — out-side mirror of OutOrder DTOs above.

    public class OutPayment_Api
    {
        /// <summary>
        /// Repeats OutOrder_Api field for field and adds out_rpayment_id and out_rpayment_name, but
        /// does not inherit from it, so a change to one row type must be copied to the other by
        /// hand.
        /// </summary>
        public Guid out_id { get; set; }
        public ulong? out_created { get; set; }
        public string out_type_name { get; set; }
        public string out_status_name { get; set; }
        public string out_msgtype_name { get; set; }
        public string out_msgname { get; set; }
        public ulong? out_msgdate { get; set; }
        public string out_raw_id { get; set; }
        public string out_exstatus_name { get; set; }
        public bool out_is_error { get; set; }
        public int? out_eod_nr { get; set; }
        public string out_receipt_number { get; set; }
        public Guid? out_receipt_id { get; set; }
        public string out_rawdataformat { get; set; }
        public decimal? out_total { get; set; }
        public decimal? out_tip { get; set; }
        public string out_descr { get; set; }
        public string out_http_status { get; set; }
        /// <summary>
        /// Nullable, so a payment row can have no linked payment id or name.
        /// </summary>
        public Guid? out_rpayment_id { get; set; }
        public string out_rpayment_name { get; set; }

        public class SortFields
        {
            public const string out_created = "out_created";
            public const string out_msgdate = "out_msgdate";
            public const string out_total = "out_total";
        }
    }

    public class OutPaymentDetail_Api : OutPayment_Api
    {
        public string out_raw_pretty { get; set; }
        // Raw decoded body (XML/JSON) for the view + save buttons.
        public string out_raw { get; set; }
        // Only set for HTTP payments — for the HTTP Request details section. Empty for XML payments.
        public string out_http_url { get; set; }
        public string out_http_method { get; set; }
        public ulong? out_printed { get; set; }
        public ulong? out_rplinked { get; set; }
    }

    // ---- Out order (POST /admin/outorder/list) ----

    public class OutOrderListRequest_Api
    {
        /// <summary>
        /// Paging and sort fields repeat those of SessionListRequest_Api rather than sharing a base
        /// type.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }

        // Date/time range filter. FromTime/ToTime use the format "HH:mm".
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        /// <summary>
        /// Strings, so nothing here checks the format: "09:30" and "9.30" are both accepted by this
        /// type.
        /// </summary>
        public string FromTime { get; set; }
        public string ToTime { get; set; }

        /// <summary>
        /// Nullable filter codes; null leaves that filter out of the request.
        /// </summary>
        public int? OrginType { get; set; }
        public int? MsgType { get; set; }
        /// <summary>
        /// A plain bool, false unless set.
        /// </summary>
        public bool ErrorsOnly { get; set; }

        // EOD / cash register
        public int? FromEodNr { get; set; }
        /// <summary>
        /// FromEodNr and ToEodNr form a range while NumberEodNr is a single value; all three are
        /// nullable and may be sent together, and this type does not say which wins.
        /// </summary>
        public int? ToEodNr { get; set; }
        public int? NumberEodNr { get; set; }   // exact eod_nr
        public int? NumberCrNr { get; set; }    // exact cash_register_nr

        // Exact id/number match
        public int? NumberNr { get; set; }
        /// <summary>
        /// SearchGuid and SearchNumber are nullable, so either can be sent without the other.
        /// </summary>
        public Guid? SearchGuid { get; set; }
        public int? SearchNumber { get; set; }

        // Free-text search
        public string SearchText { get; set; }

        /// <summary>
        /// Status and ExStatus are int codes, while the row types report them as the text fields
        /// out_status_name and out_exstatus_name.
        /// </summary>
        public int? Status { get; set; }
        public int? ExStatus { get; set; }
    }

    // ---- Out payment (POST /admin/outpayment/list) ----

    public class OutPaymentListRequest_Api
    {
        /// <summary>
        /// Same shape as OutOrderListRequest_Api except that PaymentType replaces OrginType; they
        /// are separate classes, so edits must be made to both.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }

        // Date/time range filter. FromTime/ToTime use the format "HH:mm".
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public string FromTime { get; set; }
        public string ToTime { get; set; }

        public int? PaymentType { get; set; }
        public int? MsgType { get; set; }
        public bool ErrorsOnly { get; set; }

        // EOD / cash register
        public int? FromEodNr { get; set; }
        /// <summary>
        /// Range, exact EOD number and exact register number are all nullable and independent, as
        /// in the order request.
        /// </summary>
        public int? ToEodNr { get; set; }
        public int? NumberEodNr { get; set; }   // exact eod_nr
        public int? NumberCrNr { get; set; }    // exact cash_register_nr

        // Exact id/number match
        public int? NumberNr { get; set; }
        public Guid? SearchGuid { get; set; }
        public int? SearchNumber { get; set; }

        // Free-text search
        public string SearchText { get; set; }

        public int? Status { get; set; }
        public int? ExStatus { get; set; }
    }
}
