using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// A terminal's poll: its session, its log and its answers, carried in one call.
    /// </summary>
    public class TillPrintClaimRequest_Api
    {
        /// <summary>Who is asking.</summary>
        public Guid? session_id { get; set; }

        /// <summary>Devices with work still in flight on this session's other terminals.</summary>
        public List<Guid> busy_device_ids { get; set; }

        /// <summary>The terminal's log tail, when it uploads one.</summary>
        public string log { get; set; }

        /// <summary>
        /// Left null when the terminal does not name a channel.
        /// </summary>
        public int? channel { get; set; }

        /// <summary>What this terminal's service can do.</summary>
        public List<string> can { get; set; }

        /// <summary>What the terminal answered.</summary>
        public List<TerminalAnswer_Api> answers { get; set; }
    }

    public class TillPrintJob_Api
    {
        /// <summary>
        /// Echoed back in TillPrintCompleteRequest_Api.job_id to close this job.
        /// </summary>
        public Guid job_id { get; set; }
        /// <summary>The DocumentType as integer.</summary>
        public int doctype { get; set; }
        /// <summary>The leg's human label.</summary>
        public string doctype_name { get; set; }
        public string title { get; set; }
        /// <summary>
        /// True for a drawer-kick job, whose payload pulses the drawer rather than printing.
        /// </summary>
        public bool is_kick { get; set; }

        /// <summary>Base64 ESC/POS.</summary>
        public string payload { get; set; }
        /// <summary>
        /// Code page the ESC/POS payload was encoded for; the device must select it before printing
        /// or non-ASCII text comes out wrong.
        /// </summary>
        public int code_page { get; set; }
        /// <summary>Plain text the job carried, or null.</summary>
        public string text_preview { get; set; }
        public Guid device_id { get; set; }
        public string device_name { get; set; }
        public int device_driver { get; set; }
        /// <summary>
        /// How many times the job has been handed out already, which lets the device judge a
        /// give_up.
        /// </summary>
        public int attempts { get; set; }
    }

    public class TillPrintClaimResponse_Api : BaseApiResponse
    {
        /// <summary>The next job this terminal should run, or null.</summary>
        public TillPrintJob_Api job { get; set; }
        /// <summary>
        /// Null leaves the terminal on its current polling interval; any value is read as whole
        /// seconds.
        /// </summary>
        public int? poll_seconds { get; set; }

        /// <summary>Did this poll's log upload take?</summary>
        public bool log_taken { get; set; }

        /// <summary>Commands for the terminal's service.</summary>
        public List<TerminalCommand_Api> commands { get; set; }

        /// <summary>The device's own switches.</summary>
        public bool? kiosk { get; set; }

        public bool? demo { get; set; }
    }

    public class TillPrintCompleteRequest_Api
    {
        public Guid job_id { get; set; }
        /// <summary>
        /// When ok is false, give_up tells the server whether handing the job out again is worth
        /// it.
        /// </summary>
        public bool ok { get; set; }
        /// <summary>Error text as the device reported it.</summary>
        public string error { get; set; }
        /// <summary>The device cannot usefully retry the job.</summary>
        public bool give_up { get; set; }

        /// <summary>
        /// Wire text for a job whose print call has not returned; any side that matches on it must
        /// use this same string.
        /// </summary>
        public const string HungCallReason = "the print is still running";
    }
    /// <summary>
    /// A till's request to open a cash drawer.
    /// </summary>
    public class TillOpenDrawerRequest_Api : IOverridable_Api
    {
        /// <summary>The drawer as DrawerOption.</summary>
        public int? drawer_option { get; set; }
        public string comment { get; set; }

        /// <summary>
        /// Filled only when a manager approves in place of the cashier; the pin and the user id
        /// travel together as the IOverridable_Api pair.
        /// </summary>
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
        /// <summary>
        /// Idempotency key for the drawer kick. Resending the same op_id after a lost reply should
        /// come back with replayed set rather than open the drawer twice, so a retry must reuse the
        /// id and a new request must use a new one.
        /// </summary>
        public Guid op_id { get; set; }
    }
    public class TillOpenDrawerResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// Null when no kick job was queued, for example when a code refused the request.
        /// </summary>
        public Guid? job_id { get; set; }
        public string drawer_name { get; set; }

        /// <summary>
        /// Holds a refusal word such as PIN_REQUIRED, PIN_WRONG or FORBIDDEN from CashupCodes, so
        /// the till can ask for an override and send the call again.
        /// </summary>
        public string code { get; set; }

        /// <summary>The opId was already known.</summary>
        public bool replayed { get; set; }
    }

    /// <summary>
    /// The till host's station authorisation.
    /// </summary>
    public class TillAuthorizeRequest_Api : IOverridable_Api
    {
        /// <summary>The station task, e.g. exit_app or change_board_view.</summary>
        public string action { get; set; }

        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }

        /// <summary>
        /// Asks the till host to minimise instead of closing once the action is authorised.
        /// </summary>
        public bool minimize { get; set; }
    }
    public class TillAuthorizeResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// These three words match CashupCodes exactly; the till may switch on either set, so
        /// changing one means changing both.
        /// </summary>
        public const string PinRequired = "PIN_REQUIRED";
        public const string PinWrong = "PIN_WRONG";
        public const string Forbidden = "FORBIDDEN";
        public string code { get; set; }

        /// <summary>Who approved.</summary>
        public string approved_by { get; set; }
    }

    /// <summary>
    /// The till's device report.
    /// </summary>
    public class TillDevicesReport_Api
    {
        public bool simulated { get; set; }
        public bool queues_unavailable { get; set; }
        /// <summary>
        /// Starts as an empty list, so a report that lists no printers serialises as [] rather than
        /// null.
        /// </summary>
        public List<string> windows_printers { get; set; } = new List<string>();
    }
    public class TillDevicesReportResponse_Api : BaseApiResponse
    {
        public int devices { get; set; }
        public string receipt_printer { get; set; }
        public string cash_drawer_a { get; set; }
    }

    /// <summary>
    /// The till's own log-out.
    /// </summary>
    public class TillLogoutRequest_Api
    {
        public Guid session_id { get; set; }
    }

    /// <summary>
    /// The field till's update check.
    /// </summary>
    public class TillUpdateRequest_Api
    {
        public string app_version { get; set; }
    }
    public class TillUpdateResponse_Api : BaseApiResponse
    {
        /// <summary>What the service believes is running.</summary>
        public string service_version { get; set; }

        /// <summary>The fresh file is here: TillUpdateFile_Api may serve it.</summary>
        public bool ready { get; set; }

        /// <summary>What to fetch.</summary>
        public string file_name { get; set; }
        /// <summary>
        /// Hex digest of the file named in file_name; the till should check it and size before
        /// installing.
        /// </summary>
        public string sha256 { get; set; }
        public long size { get; set; }
        public string reason { get; set; }

        /// <summary>
        /// Set when the service wants the till to go back to an older build, so a lower version is
        /// not treated as a skip.
        /// </summary>
        public bool follow_rollback { get; set; }
    }

    /// <summary>
    /// The till's update pull.
    /// </summary>
    public class TillUpdateFileRequest_Api
    {
        /// <summary>Must match the service's fresh file.</summary>
        public string file_name { get; set; }
    }
    /// <summary>
    /// PUT "/till/board/{doc}/view".
    /// </summary>
    public class TillBoardView_Api
    {
        public int group_by { get; set; }
        public int sort_by { get; set; }
        public int view { get; set; }
        public bool my_area { get; set; }
    }

    /// <summary>
    /// POST "/till/board/transfer" — move every open order the acting cashier owns across to
    /// another user.
    /// </summary>
    public class BulkTransferRequest_Api : IOverridable_Api
    {
        public Guid from_user_id { get; set; }
        public Guid to_user_id { get; set; }
        /// <summary>Sign the target in first if they are not working yet.</summary>
        public bool allow_clock_in { get; set; }

        /// <summary>"all" or "area".</summary>
        public string scope { get; set; }
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }
    }
    public class BulkTransferResponse_Api : BaseApiResponse
    {
        public int transferred { get; set; }
        public string to_name { get; set; }

        /// <summary>True when the target was not working yet and "allow_clock_in" was false.</summary>
        public bool not_clocked_in { get; set; }

        /// <summary>
        /// Refusal word as in CashupCodes when an override is needed.
        /// </summary>
        public string code { get; set; }
    }

    /// <summary>
    /// A till's cashup request.
    /// </summary>
    public class UserCashupRequest_Api
    {
        /// <summary>
        /// Pick one cashup by id, or name a user and eod_nr to find theirs; which one wins is
        /// decided by the server.
        /// </summary>
        public Guid? user_cashup_id { get; set; }
        public Guid? user_id { get; set; }
        public int? eod_nr { get; set; }
        public bool include_payments { get; set; }
    }

    /// <summary>
    /// One payment-type row of the cashup breakdown, ready for display.
    /// </summary>
    public class UserCashupTender_Api
    {
        public Guid payment_id { get; set; }
        public string payment_name { get; set; }
        public bool is_cash { get; set; }
        public int count { get; set; }
        public decimal base_brutto { get; set; }
        public decimal tip_brutto { get; set; }
        public decimal cashback_brutto { get; set; }
        public decimal total_brutto { get; set; }

        /// <summary>Foreign cash; currency_code holds its ISO letters.</summary>
        public bool is_foreign_cash { get; set; }

        public string currency_code { get; set; }
    }

    /// <summary>
    /// Foreign cash the cashier holds, and what they declared once counted.
    /// </summary>
    public class UserCashupForeignCash_Api
    {
        public Guid payment_id { get; set; }
        public string payment_name { get; set; }
        public string currency_code { get; set; }
        public int count { get; set; }
        public decimal expected { get; set; }
        /// <summary>
        /// Null until the cashier has counted; variance stays null with it.
        /// </summary>
        public decimal? declared { get; set; }
        public decimal? variance { get; set; }
    }

    /// <summary>One foreign-cash amount as the cashier counted it, in the tender's own currency.</summary>
    public class UserCashupDeclaredForeign_Api
    {
        public Guid payment_id { get; set; }
        public decimal amount { get; set; }
    }

    /// <summary>
    /// The computed structure of a cashup: drawer cash, tips, cashback, till movements
    /// and every tender on the receipts.
    /// </summary>
    public class UserCashupBreakdown_Api
    {
        public decimal cash_net { get; set; }
        public decimal cash_tips { get; set; }
        public decimal card_tips { get; set; }
        public decimal other_cashback { get; set; }
        public decimal float_total { get; set; }
        public decimal drops_total { get; set; }
        public decimal breakage_fee { get; set; }
        public decimal commission { get; set; }
        public decimal paid_inout { get; set; }
        public decimal tips_kept { get; set; }

        /// <summary>
        /// An enum sent as int; its meaning lives with the server.
        /// </summary>
        public int tips_payout_mode { get; set; }

        /// <summary>
        /// CashupCashSource as int, as on the response types.
        /// </summary>
        public int cash_source { get; set; }
        /// <summary>
        /// The cash the cashier must hand in, worked out from the fields above it; declared cash is
        /// compared against this figure.
        /// </summary>
        public decimal expected_hand_in { get; set; }
        public int payments_count { get; set; }
        public int orders_count { get; set; }
        /// <summary>
        /// Start as empty lists so a cashup with no tenders or foreign cash still serialises as [].
        /// </summary>
        public List<UserCashupTender_Api> tenders { get; set; } = new List<UserCashupTender_Api>();

        /// <summary>Foreign cash the cashier holds.</summary>
        public List<UserCashupForeignCash_Api> foreign_cash { get; set; } = new List<UserCashupForeignCash_Api>();
    }

    /// <summary>
    /// One cashup log entry.
    /// </summary>
    public class UserCashupLog_Api
    {
        public Guid log_id { get; set; }
        public int log_type { get; set; }
        public string log_type_name { get; set; }
        public decimal amount { get; set; }
        public string comment { get; set; }
        public string created_by { get; set; }
        /// <summary>
        /// ulong timestamp; null when not recorded. The same form is used by created and reconciled
        /// elsewhere.
        /// </summary>
        public ulong? created { get; set; }
    }

    /// <summary>
    /// A payment on the cashup's own receipts.
    /// </summary>
    public class UserCashupPayment_Api
    {
        public Guid rpayment_id { get; set; }
        public Guid receipt_id { get; set; }
        public string receipt_number { get; set; }
        public string payment_name { get; set; }
        public bool is_active { get; set; }
        public string status_name { get; set; }
        public decimal base_brutto { get; set; }
        public decimal tip_brutto { get; set; }
        public decimal cashback_brutto { get; set; }
        public decimal total_brutto { get; set; }
        public ulong? created { get; set; }
    }

    /// <summary>
    /// One cashup, full shape.
    /// </summary>
    public class UserCashup_Api
    {
        /// <summary>
        /// Accepted values for UserCashupListRequest_Api.SortBy.
        /// </summary>
        public class SortFields
        {
            public const string nr = "nr";
            public const string created = "created";
        }

        public Guid user_cashup_id { get; set; }
        public int nr { get; set; }
        public int status { get; set; }
        public string status_name { get; set; }
        public Guid user_id { get; set; }
        public string user_name { get; set; }
        public int? eod_nr { get; set; }

        public ulong? created { get; set; }
        public string opened_by { get; set; }
        public decimal? expected_cash_brutto { get; set; }
        public decimal? declared_cash_brutto { get; set; }

        /// <summary>The tips kept.</summary>
        public decimal tips_kept_brutto { get; set; }

        /// <summary>
        /// Null until a declared amount exists to compare with the expected one.
        /// </summary>
        public decimal? variance_brutto { get; set; }
        public string comment { get; set; }
        public ulong? reconciled { get; set; }
        public string reconciled_by { get; set; }
        public UserCashupBreakdown_Api breakdown { get; set; }
        public List<UserCashupLog_Api> logs { get; set; }
        public List<UserCashupPayment_Api> payments { get; set; }
    }

    /// <summary>
    /// The cashup as the till shows it, in one reply.
    /// </summary>
    public class UserCashupResponse_Api : BaseApiResponse
    {
        public bool enabled { get; set; }

        /// <summary>CashupCashSource.</summary>
        public int cash_source { get; set; }

        /// <summary>
        /// False when the user has no cashup yet; cashup is then expected to be null.
        /// </summary>
        public bool exists { get; set; }

        /// <summary>True when the shown cashup is the acting user's own.</summary>
        public bool is_self { get; set; }

        public bool can_manage { get; set; }
        public bool can_move_cash { get; set; }
        public bool allow_review_orders { get; set; }
        public UserCashup_Api cashup { get; set; }
    }

    public class UserCashupsRequest_Api
    {
        public int? eod_nr { get; set; }
    }

    /// <summary>
    /// Query for the shift's cashups.
    /// </summary>
    public class UserCashupListRequest_Api
    {
        /// <summary>
        /// PageIndex and PageSize page the rows; SortBy takes a UserCashup_Api.SortFields name.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? UserId { get; set; }
        public int? EodNr { get; set; }
        public int? Status { get; set; }
    }

    /// <summary>
    /// The list of cashups for review.
    /// </summary>
    public class UserCashupsResponse_Api : BaseApiResponse
    {
        public bool enabled { get; set; }

        /// <summary>CashupCashSource.</summary>
        public int cash_source { get; set; }

        public int? eod_nr { get; set; }
        public bool can_manage { get; set; }
        public bool can_move_cash { get; set; }
        public bool allow_review_orders { get; set; }
        public List<UserCashup_Api> rows { get; set; } = new List<UserCashup_Api>();
    }

    /// <summary>
    /// One cashup action for the till.
    /// </summary>
    public class UserCashupActionRequest_Api
    {
        /// <summary>
        /// One of DrawerCashupActions or BackOfficeCashupActions; the others are read only where
        /// that action needs them.
        /// </summary>
        public string action { get; set; }
        public Guid? user_cashup_id { get; set; }
        public Guid? user_id { get; set; }
        public decimal? amount { get; set; }
        public decimal? tips_kept { get; set; }
        public string comment { get; set; }

        /// <summary>The foreign cash as the cashier counted it.</summary>
        public List<UserCashupDeclaredForeign_Api> declared_foreign { get; set; }
        /// <summary>
        /// Null when the action is not tied to a particular cash register.
        /// </summary>
        public Guid? acting_cr_id { get; set; }
        /// <summary>
        /// Idempotency key as on the drawer call; a retried action must reuse it so the slip is not
        /// queued twice.
        /// </summary>
        public Guid op_id { get; set; }
    }
    public class UserCashupActionResponse_Api : UserCashupResponse_Api
    {
        /// <summary>True when this action queued the slip.</summary>
        public bool slip_queued { get; set; }

        /// <summary>The opId was already known.</summary>
        public bool replayed { get; set; }
    }

    /// <summary>
    /// The licensed features' wire names.
    /// </summary>
    public static class WebModules
    {
        public const string Pos = "pos";
        public const string Driver = "driver";
        public const string Reports = "reports";
        public const string BackOffice = "backoffice";
        public const string Kds = "kds";
        public const string Authorize = "authorize";
        public const string StockControl = "stockcontrol";

        /// <summary>Names suited to a list heading.</summary>
        public static readonly (string Name, string Code)[] All =
        {
            ("POS", Pos),
            ("Driver", Driver),
            ("Reports", Reports),
            ("Back Office", BackOffice),
            ("KDS / ODS displays", Kds),
            ("Remote Authorization", Authorize),
            ("Stock Control", StockControl)
        };
    }
    /// <summary>
    /// Decision status of a queued authorization request.
    /// </summary>
    public static class AuthRequestStatus_Api
    {
        /// <summary>
        /// Stored as ints, so values must never be renumbered; Consumed marks an approval that has
        /// already been used.
        /// </summary>
        public const int Pending = 0;
        public const int Approved = 1;
        public const int Denied = 2;
        public const int Cancelled = 3;
        public const int Expired = 4;
        public const int Consumed = 5;
    }
    public static class BackOfficeCashupActions
    {
        public const string Checkout = "checkout";
        public const string Count = "count";
        public const string CountAgain = "count_again";
        public const string BackToCheckout = "back_to_checkout";
        public const string Comment = "comment";
    }
    public static class BoEntityTypes
    {
        public const string Article = "article";
        public const string Group = "group";
        public const string PriceLevel = "pricelevel";
        public const string Payment = "payment";
        public const string User = "user";
        public const string Customer = "customer";
    }
    public static class CashupCodes
    {
        /// <summary>
        /// Same words as the TillAuthorizeResponse_Api codes; keep the two sets in step.
        /// </summary>
        public const string PinRequired = "PIN_REQUIRED";
        public const string PinWrong = "PIN_WRONG";
        public const string Forbidden = "FORBIDDEN";
    }

    /// <summary>
    /// Which mode the cashup form opens in.
    /// </summary>
    public static class CashupContexts
    {
        public const string Count = "count";
        public const string History = "history";
        public const string Reprint = "reprint";
    }

    public static class DeliveryField
    {
        public const int Address = 1;
        public const int Instructions = 2;
        public const int Mobile = 3;
        public const int CustomerName = 4;
    }
    public static class DrawerCashupActions
    {
        public const string Checkout = "checkout";
        public const string Count = "count";
        public const string Comment = "comment";
    }

    /// <summary>
    /// Override credentials on an operating call.
    /// </summary>
    public interface IOverridable_Api
    {
        string override_pin { get; set; }
        Guid? override_user_id { get; set; }
    }

    /// <summary>
    /// The install command's results.
    /// </summary>
    public static class InstallUpdateResults
    {
        public const string Accepted = "accepted";
        public const string ServiceNext = "service-next";
        public const string Skipped = "skipped";
        public const string Unavailable = "unavailable";
        public const string UpToDate = "up-to-date";
        public const string NotDownloaded = "not-downloaded";
        public const string Installing = "installing";
        public const string NotCheckedIn = "not-checked-in";
        public const string Older = "older";
        public const string Failed = "failed";
    }
    public static class OnlineOrderStates
    {
        public const string Landed = "landed";
        public const string Voided = "voided";
        public const string Overdue = "overdue";
        public const string Refused = "refused";
        public const string Duplicate = "duplicate";
        public const string Rejected = "rejected";
        public const string Unavailable = "unavailable";
    }
    public static class OrderOpNames
    {
        public const string AddPayment = "AddPayment";
        public const string EditPayment = "EditPayment";
        public const string VoidPayment = "VoidPayment";
        public const string SetOrderState = "SetOrderState";
        public const string SetCheckDiscount = "SetCheckDiscount";
        public const string SetCheckTip = "SetCheckTip";
        public const string SetItemDiscount = "SetItemDiscount";
        public const string ClaimOrder = "ClaimOrder";
        public const string OpenOrder = "OpenOrder";
        public const string CancelOrder = "CancelOrder";
        public const string AddItems = "AddItems";
        public const string VoidItems = "VoidItems";
        public const string ChangeItemQty = "ChangeItemQty";

        public const string SendToKitchen = "SendToKitchen";
        public const string FinalizeOrder = "FinalizeOrder";
        public const string AddFreeModifier = "AddFreeModifier";
        public const string SetOrderTag = "SetOrderTag";
        public const string SetItemTag = "SetItemTag";

        public const string ReorderItems = "ReorderItems";
        public const string SetItemTakeaway = "SetItemTakeaway";
        public const string SetOrderPriceLevel = "SetOrderPriceLevel";
        public const string SetItemPriceLevel = "SetItemPriceLevel";
        public const string SetGuestQty = "SetGuestQty";
        public const string SetHold = "SetHold";
        public const string SetServiceCharge = "SetServiceCharge";
        public const string EditItemPrice = "EditItemPrice";
        public const string SetCustomer = "SetCustomer";
        public const string SetDeliveryDetail = "SetDeliveryDetail";
        public const string VoidOrder = "VoidOrder";
        public const string AddKitchenNote = "AddKitchenNote";
        public const string RemoveFreeModifiers = "RemoveFreeModifiers";
        public const string EditItemModifiers = "EditItemModifiers";
        public const string ReorderFromReceipt = "ReorderFromReceipt";
        public const string AddLabels = "AddLabels";
        public const string MoveOrder = "MoveOrder";
        public const string TransferOrder = "TransferOrder";
        public const string ReorderAsNewOrder = "ReorderAsNewOrder";
        public const string SplitCheck = "SplitCheck";
        public const string TransferItems = "TransferItems";
        public const string PrintGuestCheck = "PrintGuestCheck";
        public const string ActivateOrder = "ActivateOrder";
        public const string ChangePayments = "ChangePayments";
        public const string PrintReceiptCopy = "PrintReceiptCopy";
        public const string ResendToKitchen = "ResendToKitchen";
        public const string SetItemSeat = "SetItemSeat";
        public const string SetOrderRefund = "SetOrderRefund";

        /// <summary>
        /// Not a change to the order; its name belongs on the same op channel as the others.
        /// </summary>
        public const string CheckGate = "CheckGate";
    }
    public static class OrderOpStatus
    {
        /// <summary>
        /// REPLAYED means the op_id was already applied and its earlier result is returned;
        /// NOT_EXECUTED means it was never attempted, for example after an earlier op in the batch
        /// failed.
        /// </summary>
        public const string OK = "OK";
        public const string REPLAYED = "REPLAYED";
        public const string FAILED = "FAILED";
        public const string NOT_EXECUTED = "NOT_EXECUTED";
    }

    /// <summary>
    /// Reasons for the report job poll.
    /// </summary>
    public static class ReportJobReasons
    {
        public const string User = "user";
        public const string NoWaiter = "no_waiter";
    }

    /// <summary>
    /// Status codes for GET "/report-jobs/{id}".
    /// </summary>
    public static class ReportJobResultCodes
    {
        /// <summary>
        /// Plain HTTP status numbers: 404 when no such job exists, 409 when it is not finished yet,
        /// so a client can keep polling on 409 and stop on 404.
        /// </summary>
        public const int NotFound = 404;
        public const int NotReady = 409;
    }

    /// <summary>
    /// The report job's states.
    /// </summary>
    public static class ReportJobStates
    {
        public const string Queued = "queued";
        public const string Running = "running";
        public const string Done = "done";
        public const string Failed = "failed";
        public const string Cancelled = "cancelled";

        /// <summary>
        /// The states after Cancelled are answers to a lookup rather than steps a running job
        /// passes through.
        /// </summary>
        public const string NotFound = "not_found";

        public const string Disabled = "disabled";

        public const string Rejected = "rejected";
    }
    public static class SnapScanActions
    {
        public const string Park = "park";
        public const string Apply = "apply";
        public const string Import = "import";
    }
    public static class SnapScanPosStates
    {
        public const string Booked = "booked";

        /// <summary>
        /// Payment-state words stored or compared as text; renaming one breaks any record that
        /// already holds the old word.
        /// </summary>
        public const string Stranded = "stranded";

        public const string OrderVoided = "order_voided";
        public const string Parked = "parked";
        public const string Voided = "voided";
        public const string Queued = "queued";
        public const string Failed = "failed";
        public const string Orphan = "orphan";
        public const string Missing = "missing";
        public const string Declined = "declined";
        public const string ScanPending = "scan_pending";
        public const string Refund = "refund";
        public const string NotOnSnapScan = "not_on_snapscan";
        public const string Manual = "manual";
        public const string Unverified = "unverified";
    }

    /// <summary>
    /// The statuses the agents report.
    /// </summary>
    public static class TerminalAnswerStatus
    {
        public const string Ok = "ok";
        public const string Error = "error";
        /// <summary>
        /// Sent when the agent does not know the command, so the server can tell an old agent from
        /// a failure.
        /// </summary>
        public const string Unsupported = "unsupported";
    }

    /// <summary>
    /// What the till's service can be asked over the poll.
    /// </summary>
    public static class TerminalCommandNames
    {
        public const string Diagnostics = "diagnostics";
        public const string LogTail = "log_tail";

        /// <summary>
        /// Names the server may send in commands; an agent answers each with a
        /// TerminalAnswerStatus.
        /// </summary>
        public const string SendLogs = "send_logs";

        public const string InstallUpdate = "install_update";
    }

    public static class TerminalInstallUpdateAnswers
    {
        /// <summary>
        /// The agent's first reply to install_update; later progress is described by
        /// InstallUpdateResults.
        /// </summary>
        public const string Accepted = "accepted";
        public const string Refused = "refused";
    }
    public static class TillAuthorizeActions
    {
        public const string ExitApp = "exit_app";
        public const string ChangeBoardView = "change_board_view";
    }

    /// <summary>
    /// kind values for POST "/till/typed-code".
    /// </summary>
    public static class TypedCodeKinds
    {
        public const string Customer = "customer";
        public const string PriceLevel = "pricelevel";
        public const string Discount = "discount";
    }

    /// <summary>
    /// Delivery order states.
    /// </summary>
    public static class UberEatsOrderStates
    {
        public const string Landed = "landed";
        public const string NotAcknowledged = "not_acknowledged";
        public const string Refused = "refused";
        public const string Skipped = "skipped";
        public const string Unreadable = "unreadable";
        public const string Voided = "voided";
        public const string Overdue = "overdue";
    }

    /// <summary>
    /// Override codes the till switches on.
    /// </summary>
    public static class UserOverrideCodes
    {
        /// <summary>
        /// Numeric twins of the PIN_REQUIRED and PIN_WRONG words, for calls that report an int; the
        /// till switches on these exact values.
        /// </summary>
        public const int PinRequired = 4281;
        public const int PinWrong = 4282;
    }

    /// <summary>
    /// Names in the vendor-keyed Setting table.
    /// </summary>
    public static class WebSettingNames
    {
        /// <summary>
        /// The key stored in the Setting table; changing it orphans saved layouts.
        /// </summary>
        public const string DashboardLayout = "webpos_dashboard_layout";
    }

    /// <summary>
    /// Zapper payment states.
    /// </summary>
    public static class ZapperPosStates
    {
        public const string Booked = "booked";
        public const string Refunded = "refunded";
        public const string Parked = "parked";
        public const string Voided = "voided";
        public const string OrderVoided = "order_voided";
        public const string Queued = "queued";
        public const string Failed = "failed";
        public const string Missing = "missing";
        public const string Orphan = "orphan";
        public const string Declined = "declined";
        public const string NotOnZapper = "not_on_zapper";
        public const string Manual = "manual";
        public const string Adjustment = "adjustment";
        public const string Unverified = "unverified";
    }
}
