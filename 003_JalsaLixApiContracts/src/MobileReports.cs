using System;
using System.Collections.Generic;
using System.Linq;
using StandardPure;

namespace JalsaLix.ApiContracts;

/// <summary>
/// Container for the mobile reports payloads. Each nested row type carries a SortProperties class
/// whose constants equal the property names they sort by.
/// </summary>
public class MobileReports
{
    public class Hello_Api
    {
        public string? app_name { get; set; }
        public string? app_version { get; set; }
        public string? app_current_date_string { get; set; }
        public ulong app_current_date { get; set; }

        public string? company_name { get; set; }

        public bool autoupdate_enabled { get; set; }
        public string? autoupdate_groupname { get; set; }

        public bool db_isconnected { get; set; }
        public string? db_connection_status { get; set; }
        public string? db_connection_error { get; set; }
        public string? db_checkdb_last_messagetext { get; set; }
        public int? db_checkdb_max_level { get; set; }
        public int? db_checkdb_max_state { get; set; }
        public bool db_checkdb_is_broken { get; set; }

        public string? wcfping_result { get; set; }

        public string? locale_symbol { get; set; }
        public string? os_machinename { get; set; }
        public string? os_version { get; set; }

        /// <summary>
        /// NOTE: RELEASE preview simply enables it always for all - not granulated per platform
        /// </summary>
        public bool can_pair_tablet { get; set; }

        /// <summary>
        /// This specifies if this server allow pairing at least one device
        /// This is to limit the view of Pairing in the Android Client as this class is shared
        /// </summary>
        public bool can_pair_any { get; set; }

        /// <summary>
        /// This specifies if this server allow pairing at least one Windows device
        /// This is to limit the view of Pairing in the iOS Client as this class is shared
        /// </summary>
        public bool can_pair_any_windows { get; set; }

        /// <summary>
        /// This specifies if this server allow pairing at least one iOS device
        /// This is to limit the view of Pairing in the Android Client as this class is shared
        /// </summary>
        public bool can_pair_any_ios { get; set; }

        public bool service_lock { get; set; }
    }

    public class Eods_Api
    {
        public class SortProperties
        {
            public const string eod_nr = "eod_nr";
            public const string eod_started = "eod_started";
            public const string eod_ended = "eod_ended";
        }

        public Guid eod_id { get; set; }
        public int eod_nr { get; set; }

        /// <summary>
        /// 'O' = Opened, 'C' = Closed
        /// </summary>
        public string eod_status { get; set; } = null!;

        public ulong eod_started { get; set; }
        public ulong? eod_ended { get; set; }

        public decimal total_brutto { get; set; }
        public decimal total_brutto_closed { get; set; }
        /// <summary>
        /// The opened share is derived as total minus closed, so it is never read from the wire and
        /// the empty setter only lets deserializers pass it by. Example: total 1200.00, closed
        /// 900.00 gives 300.00 still open.
        /// </summary>
        public decimal total_brutto_opened { get => total_brutto - total_brutto_closed; set { } }

        public decimal total_netto { get; set; }
        public decimal total_netto_closed { get; set; }
        public decimal total_netto_opened { get => total_netto - total_netto_closed; set { } }

        public int total_guest_qty { get; set; }
        public int total_guest_qty_closed { get; set; }
        public int total_guest_qty_opened { get => total_guest_qty - total_guest_qty_closed; set { } }
        public int total_receipts_qty { get; set; }

        /// <summary>
        /// Per-guest figures round to two decimals, and a zero guest count divides by 1 via
        /// MathHelper.Return1When0, so an empty day reports the raw total, not a divide-by-zero.
        /// Example: 1000.00 over 3 guests gives 333.33.
        /// </summary>
        public decimal total_brutto_per_guest { get => Math.Round(this.total_brutto / MathHelper.Return1When0(this.total_guest_qty), 2); set { } }
        public decimal total_netto_per_guest { get => Math.Round(this.total_netto / MathHelper.Return1When0(this.total_guest_qty), 2); set { } }

        /// <summary>
        /// Per-receipt figures follow the same rule as per-guest: zero receipts divide by 1, then
        /// the result is rounded to two decimals.
        /// </summary>
        public decimal total_brutto_per_receipt { get => Math.Round(this.total_brutto / MathHelper.Return1When0(this.total_receipts_qty), 2); set { } }
        public decimal total_netto_per_receipt { get => Math.Round(this.total_netto / MathHelper.Return1When0(this.total_receipts_qty), 2); set { } }
    }

    public class Group_ItemSales_Api
    {
        public class SortProperties
        {
            public const string group_name = "group_name";
            public const string group_total_brutto = "group_total_brutto";
            public const string group_total_netto = "group_total_netto";
            public const string group_total_taxamount = "group_total_taxamount";
            public const string group_total_measure = "group_total_measure";
            public const string group_total_cost_brutto = "group_total_cost_brutto";
            public const string group_total_gross_profit_brutto = "group_total_gross_profit_brutto";
            public const string group_total_stock = "group_total_stock";
        }

        public Guid group_id { get; set; }
        public string? group_name { get; set; }
        public decimal group_total_brutto { get; set; }
        public decimal group_total_netto { get; set; }
        public decimal group_total_taxamount { get; set; }
        public decimal group_total_measure { get; set; }
        public decimal group_total_cost_brutto { get; set; }
        public decimal group_total_stock { get; set; }
        /// <summary>
        /// Gross profit is brutto sales less brutto cost, computed on read so it always matches the
        /// two fields above it. Example: 500.00 sales with 320.00 cost gives 180.00.
        /// </summary>
        public decimal group_total_gross_profit_brutto { get => this.group_total_brutto - this.group_total_cost_brutto; set { } }
    }

    public class Article_ItemSales_Api
    {
        public class SortProperties
        {
            public const string item_name = "item_name";
            public const string item_total_brutto = "item_total_brutto";
            public const string item_total_netto = "item_total_netto";
            public const string item_total_taxamount = "item_total_taxamount";
            public const string item_total_measure = "item_total_measure";
            public const string item_total_cost_brutto = "item_total_cost_brutto";
            public const string item_total_gross_profit_brutto = "item_total_gross_profit_brutto";
            public const string item_total_stock = "item_total_stock";
        }

        public Guid item_id { get; set; }
        public string? item_name { get; set; }
        public decimal item_total_brutto { get; set; }
        public decimal item_total_netto { get; set; }
        public decimal item_total_taxamount { get; set; }
        public decimal item_total_measure { get; set; }
        public decimal item_total_cost_brutto { get; set; }
        public decimal item_total_stock { get; set; }
        /// <summary>
        /// Same derivation as the group row: item brutto less item cost brutto, recomputed on every
        /// read.
        /// </summary>
        public decimal item_total_gross_profit_brutto { get => this.item_total_brutto - this.item_total_cost_brutto; set { } }
    }

    public class Orders_Api
    {
        public class SortProperties
        {
            public const string receipt_created = "receipt_created";
            public const string receipt_closed = "receipt_closed";
            public const string receipt_table_nr = "receipt_table_nr";
            public const string receipt_total_brutto = "receipt_total_brutto";
            public const string receipt_username = "receipt_username";
        }

        public Guid receipt_id { get; set; }
        public string? receipt_number { get; set; }
        public string? receipt_type { get; set; }
        public string? receipt_status { get; set; }
        public string? receipt_username { get; set; }
        public string? receipt_descr { get; set; }
        public int? receipt_table_nr { get; set; }
        public int receipt_guest_qty { get; set; }
        public ulong receipt_created { get; set; }
        public ulong? receipt_closed { get; set; }
        public ulong receipt_duration_sec { get; set; }
        public decimal receipt_total_brutto { get; set; }
    }

    public class Users_Api
    {
        public class SortProperties
        {
            public const string user_name = "user_name";
        }

        public Guid user_id { get; set; }
        public string? user_name { get; set; }
        public bool user_isactive { get; set; }
        public bool user_isclockedin { get; set; }
        public string? user_clockedin_userjob_name { get; set; }
        public decimal total_brutto { get; set; }

        public decimal total_brutto_closed { get; set; }
        public decimal total_brutto_opened { get => total_brutto - total_brutto_closed; set { } }

        public int total_guest_qty { get; set; }
        public int total_guest_qty_closed { get; set; }
        public int total_guest_qty_opened { get => total_guest_qty - total_guest_qty_closed; set { } }

        public int total_receipts_qty { get; set; }
    }

    public class VoidItems_Api
    {
        public class SortProperties
        {
            public const string ritem_articlename = "ritem_articlename";
            public const string ritem_voided_date = "ritem_voided_date";
            public const string ritem_voideduser_name = "ritem_voideduser_name";
            public const string ritem_voidedexeuser_name = "ritem_voidedexeuser_name";
            public const string ritem_deletedcode_name = "ritem_deletedcode_name";
        }

        public Guid ritem_id { get; set; }
        public string? ritem_receipt_number { get; set; }
        public string? ritem_articlename { get; set; }
        public ulong ritem_voided_date { get; set; }
        public string? ritem_deletedcode_name { get; set; }
        public int ritem_total_qty { get; set; }
        public decimal ritem_total_brutto { get; set; }
        public string? ritem_voideduser_name { get; set; }
        public string? ritem_voidedexeuser_name { get; set; }
    }

    public class Cashups_Api
    {
        public class SortProperties
        {
            public const string cashup_nr = "cashup_nr";
            public const string cashup_counted = "cashup_counted";
            public const string cashup_checkedout = "cashup_checkedout";
        }

        public Guid cashup_id { get; set; }
        public int cashup_nr { get; set; }
        public string? cashup_name { get; set; }

        /// <summary>
        /// 'O' = Opened, 'C' = Closed
        /// </summary>
        public string? cashup_status { get; set; }

        public string? cashup_comment { get; set; }

        public int? cashup_eod_nr { get; set; }

        public ulong? cashup_checkedout { get; set; }

        public ulong? cashup_counted { get; set; }

        public string? cashup_created_by { get; set; }

        public string? cashup_checkedout_by { get; set; }

        public string? cashup_counted_by { get; set; }

        public decimal total_brutto { get; set; }
        public int total_guest_qty { get; set; }
        public int total_receipts_qty { get; set; }
        public decimal total_brutto_per_guest { get => Math.Round(this.total_brutto / MathHelper.Return1When0(this.total_guest_qty), 2); set { } }
        public decimal total_brutto_per_receipt { get => Math.Round(this.total_brutto / MathHelper.Return1When0(this.total_receipts_qty), 2); set { } }

        /// <summary>
        /// Marked non-null but starts as null, so every Sum-based total below throws if it is read
        /// before the list is filled. A deserializer must supply this list before the computed
        /// fields are touched.
        /// </summary>
        public IList<CashupPayments_Api> cashup_payments { get; set; } = null!;

        /// <summary>
        /// In report language/currency - in store deposits_total_brutto (not converted, so always by default currency)
        /// SUM of not converted (_brutto) in report language/currency of Calculated Cashup payments
        /// </summary>
        public decimal deposits_total_brutto { get => this.cashup_payments.Sum(p => p.payment_IsDefaultCurrency ? p.sales_total_brutto : p.payment_total_currency_brutto); set { } }

        /// <summary>
        /// In report language/currency
        /// SUM of not converted (declared_total_brutto) in report language/currency of Declared Cashup payments
        /// </summary>
        public decimal declared_total_brutto { get => this.cashup_payments.Sum(p => p.declared_total_brutto ?? 0M); set { } }

        /// <summary>
        /// In report language/currency
        /// SUM of not converted (diff_total_brutto) in report language/currency of Diff payments
        /// </summary>
        public decimal diff_total_brutto { get => this.cashup_payments.Sum(p => p.diff_total_brutto); set { } }

        /// <summary>
        /// In report language/currency - helper string to show diff number only (currency number) with description (short)/(over)
        /// </summary>
        public string? diff_info
        {
            get
            {
                decimal checkedDiffTotAmnt = this.diff_total_brutto;
                return
                    (
                        checkedDiffTotAmnt < 0 ? "(short) "
                        : checkedDiffTotAmnt > 0 ? "(over) "
                        : "") + checkedDiffTotAmnt.ToString("N2"
                    );
            }
            set { }
        }
    }

    /// <summary>
    /// One payment method's figures within a cashup. The computed members below derive sales,
    /// deposits and difference from the stored amounts.
    /// </summary>
    public class CashupPayments_Api
    {
        public Guid payment_id { get; set; }
        public string? payment_name { get; set; }
        public int payment_displayweight { get; set; }
        public bool payment_IsDefaultCurrency { get; set; }
        public decimal payment_base_bp_brutto { get; set; }
        public decimal payment_base_brutto { get; set; }
        public decimal payment_tip_brutto { get; set; }
        public decimal payment_cashback_brutto { get; set; }
        public decimal payment_total_brutto { get; set; }
        public decimal payment_total_currency_brutto { get; set; }

        /// <summary>Setup float; only on cash payment.</summary>
        public decimal? cash_cashuplogs_float_brutto { get; set; }

        /// <summary>Pay In/Out; only on cash payment.</summary>
        public decimal? cash_cashuplogs_total_paidinsouts_brutto { get; set; }

        /// <summary>In report language/currency - total amount of payment for sales on this cashup (no currency rate used)</summary>
        public decimal sales_total_brutto { get => this.payment_base_brutto + this.payment_base_bp_brutto + this.payment_tip_brutto + this.payment_cashback_brutto + (this.cash_cashuplogs_float_brutto ?? 0M) + (this.cash_cashuplogs_total_paidinsouts_brutto ?? 0M); set { } }

        /// <summary>In report language/currency - declared amount from user at cashup check (calculated by 'checkedAmnt - checkedChangeAmnt')</summary>
        public decimal? declared_total_brutto { get; set; }

        /// <summary>In report language/currency - total amount of payment for deposits on this cashup (no currency rate used)</summary>
        public decimal deposits_total_brutto { get => !this.payment_IsDefaultCurrency ? this.payment_total_currency_brutto : this.sales_total_brutto; set { } }

        /// <summary>In report language/currency - difference amount of payment for diff on this cashup (not converted, so taken by default currency)</summary>
        public decimal diff_total_brutto { get => (this.declared_total_brutto ?? 0M) - (!this.payment_IsDefaultCurrency ? this.payment_total_currency_brutto : this.sales_total_brutto); set { } }

        /// <summary>In report language/currency - helper string to show diff number only (currency number) with description (short)/(over)</summary>
        public string? diff_info
        {
            // Same labelling rule as the cashup-level diff_info, but applied to this single
            // payment's difference.
            get
            {
                decimal checkedDiffTotAmnt = this.diff_total_brutto;
                return
                    (
                        checkedDiffTotAmnt < 0 ? "(short) "
                        : checkedDiffTotAmnt > 0 ? "(over) "
                        : "") + checkedDiffTotAmnt.ToString("N2"
                    );
            }
            set { }
        }
    }
}
