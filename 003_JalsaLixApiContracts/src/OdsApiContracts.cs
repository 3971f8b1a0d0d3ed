using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts;

// =================================================================================================================
// =================================================================================================================

public class OdsGallery_Api
{
    public bool enabled { get; set; }
    public int seconds { get; set; } = 5;
    /// <summary>
    /// Starts empty rather than null, so a consumer can iterate it even when the payload omits it.
    /// </summary>
    public List<OdsGalleryImage_Api> images { get; set; } = new();
}

public class OdsGalleryImage_Api
{
    public Guid image_id { get; set; }
    /// <summary>
    /// Paired with image_id, presumably so a changed image can be told apart from a cached one with
    /// the same id.
    /// </summary>
    public long version { get; set; }
}

// =================================================================================================================
// =================================================================================================================

public class OdsBoardGates_Api
{
    /// <summary>"any" | "additional-only" | "disabled"</summary>
    public string? ready { get; set; }
    /// <summary>"any" | "additional-only" | "disabled"</summary>
    public string? collected { get; set; }
}

// =================================================================================================================
// =================================================================================================================

public class SetOrderStateRequest_Api : IOverridable_Api
{
    public Guid order_id { get; set; }
    /// <summary>
    /// Only the two values named in the trailing comment are listed here. Any other value is for
    /// the server to reject.
    /// </summary>
    public int orderstate_value { get; set; }   // 1000=Ready | 2000=Collected
    /// <summary>
    /// These override fields come from IOverridable_Api. They are sent when an earlier reply asked
    /// for OVERRIDE_REQUIRED.
    /// </summary>
    public string? override_pin { get; set; }
    public Guid? override_user_id { get; set; }
}

public class OdsActionResponse_Api : BaseApiResponse
{
    /// <summary>
    /// NONE | SUCCESS | OVERRIDE_REQUIRED | OVERRIDE_FAILED | RULE_BLOCKED
    /// | LOCK_BUSY | INVALID_INPUT | ORDER_NOT_FOUND | ORDER_NOT_ACTIVE
    /// | ORDERSTATE_NOT_EXISTS | DB_PROBLEM
    /// </summary>
    public string? code { get; set; }

    public Guid order_id { get; set; }
    public string? order_number { get; set; }
    public int? orderstate_value { get; set; }
    public string? orderstate_name { get; set; }
}

// =================================================================================================================
// =================================================================================================================

public class KTicketListRequest_Api
{
    public int PageIndex { get; set; }
    /// <summary>
    /// Defaults to 50 rows per page when the caller does not set it. PageIndex starts at 0 by
    /// default.
    /// </summary>
    public int PageSize { get; set; } = 50;

    /// <summary>
    /// An empty list adds no status condition to the query; it is not meant to match nothing.
    /// </summary>
    public List<int> StatusList { get; set; } = new();

    public ulong? FromFinalized { get; set; }
    public ulong? ToFinalized { get; set; }

    public Guid? FromEodId { get; set; }
    public Guid? ToEodId { get; set; }

    public bool IncludeItems { get; set; }

    public Guid? CrId { get; set; }
    public Guid? UserId { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? DeskId { get; set; }
    public Guid? PriceLevelId { get; set; }
    public Guid? TicketId { get; set; }
    public bool IncludeSlip { get; set; }
}

public class KTicket_Api
{
    public Guid ticket_id { get; set; }
    public string? ticket_number { get; set; }

    public ulong sent { get; set; }
    public string? type { get; set; }
    public string? status { get; set; }

    public int? created_cr_nr { get; set; }

    public ulong? bumped { get; set; }
    public int? bumped_cr_nr { get; set; }
    public string? bumped_user_name { get; set; }

    public ulong? recalled { get; set; }
    public int? recalled_cr_nr { get; set; }
    public string? recalled_user_name { get; set; }

    public string? receipt_number { get; set; }
    public string? receipt_type { get; set; }
    public string? receipt_status { get; set; }
    public string? pricelevel_name { get; set; }
    public decimal? receipt_total { get; set; }
    public Guid? receipt_id { get; set; }
    public string? devgroup_name { get; set; }

    public int? order_eod_nr { get; set; }
    public int? order_nr { get; set; }
    public string? order_tag { get; set; }

    public string? bumped_manager_name { get; set; }
    public string? recalled_manager_name { get; set; }

    /// <summary>
    /// Initialised empty, so even a ticket queried without IncludeItems carries an empty list,
    /// never null. Slips, by contrast, may be null.
    /// </summary>
    public List<KdsItem_Api> items { get; set; } = new(); // NEVER null
    public List<KTicketSlip_Api>? slips { get; set; }
}

public class KTicketSlip_Api
{
    public string? title { get; set; }
    public string? text { get; set; }
}

// =================================================================================================================
// =================================================================================================================

public class LoginRequest_Api
{
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? DirectoryToken { get; set; }
}

public class LoginResponse_Api : BaseApiResponse
{
    public Guid UserId { get; set; }
    public string? UserName { get; set; }
    public int? UserNr { get; set; }
    public int Level { get; set; }

    public bool CanWrite { get; set; }
    public bool CanReadPii { get; set; }
    public bool CanReadDebug { get; set; }

    public bool? CanLinkDirectory { get; set; }
    public bool? CanAccessStoreSettings { get; set; }
    public bool? CanAccessSupportSettings { get; set; }
    public bool? CanEnterBackOffice { get; set; }

    public bool? CanEnterKds { get; set; }

    public bool? CanAccessCustomers { get; set; }
    public bool? CanAccessAuditTrail { get; set; }
    public bool? CanViewReports { get; set; }
    public bool? CanEditReports { get; set; }
    public bool? CanAccessItems { get; set; }

    public bool? CanAccessFloorDesigner { get; set; }
    public bool? CanStartAnyDesk { get; set; }
    public List<Guid>? StartDeskIds { get; set; }

    public bool? CanAccessPayments { get; set; }
    public bool? CanAccessGratuity { get; set; }
    public bool? CanAccessTaxes { get; set; }
    public bool? CanAccessImages { get; set; }
    public bool? CanAccessUsers { get; set; }
    public bool? CanAccessPosTerminals { get; set; }
    public bool? CanAccessMenuExpert { get; set; }

    public bool? CanEnterPos { get; set; }
    public bool? CanEnterDriver { get; set; }
    /// <summary>
    /// Unlike the nullable Can* flags, this one always has a value, defaulting to false.
    /// </summary>
    public bool PosNeedsPairedDevice { get; set; }

    public bool? CanEnterStockControl { get; set; }
    public bool? CanAuthorize { get; set; }
    public bool? RemoteAuthEnabled { get; set; }

    public string? Token { get; set; }
    public long? TokenExpiryUnix { get; set; }

    /// <summary>
    /// The trailing comment lists the three login modes. The idle logout value next to it is in
    /// seconds.
    /// </summary>
    public int OperatorLoginMode { get; set; }   // 0=OpenBoard | 1=Pin | 2=UsernamePassword
    public int OperatorIdleLogoutSec { get; set; }

    public Guid? TillSessionId { get; set; }

    public TillBoardView_Api? TillBoardView { get; set; }
    public TillIdleLogout_Api? TillIdleLogout { get; set; }

    public bool? CanChangeBoardView { get; set; }

    public string? RelayBaseUrl { get; set; }

    public int? TerminalCrType { get; set; }
    public Guid? TabletPrintAreaId { get; set; }
    public string? TabletPrintAreaTitle { get; set; }

    public string? VenueTimeZoneRules { get; set; }
    public string? VenueTimeZoneId { get; set; }
    public int? VenueUtcOffsetMin { get; set; }

    /// <summary>
    /// True when the device is running unlicensed in demo mode — either a real server that refused it (device_licence.refused)
    /// or the companion app's local built-in demo. Only this flag tells the two apart, so the caption stays honest.
    /// </summary>
    public bool Demo { get; set; }

    /// <summary>True once this client has been switched to local/LAN-only mode. Data still flows; server licensing/update calls are not attempted.</summary>
    public bool LanOnly { get; set; }

    /// <summary>Server-supplied reason text for forced LAN-only (display strings - not a stable code).</summary>
    public string? LanOnlySource { get; set; }

    /// <summary>The server's verdict on a terminal device's own licence.</summary>
    public DeviceLicence_Api? DeviceLicence { get; set; }

    /// <summary>
    /// "issue" | "critical" | "warning" | "info" | "ok" | "offline" (offline is never sent by the server). null on older
    /// servers → so an un-upgraded terminal keeps showing no clock indicator. Earth/Offline/Sync_ok are derived from this plus
    /// ReadyClockOffline/ClockOutOfSyncCount on the client. See LoginResponse_Api.clock_state in JalsaLix.Server.Web.
    /// </summary>
    public string? clock_state { get; set; }
}

/// <summary>
/// Licence verdict for the terminal's own device. State and dates are strings as sent by the
/// server.
/// </summary>
public class DeviceLicence_Api
{
    /// <summary>
    /// Prefix every server-supplied refusal reason begins with whenever the server did not run the code it was handed (see
    /// JalsaLix.Server.Web ViewModel.LoginResponse_ViewModel.refused) - held here as the one agreed signal for both the
    /// Maui shell / terminal (where it was first matched against .Message) and JalsaLix.Client's own remote login
    /// (where ServiceCall_CodeOrMessage otherwise hides that same .Message). Keep this constant and the server's literal
    /// in sync.
    /// </summary>
    public const string RefusedPrefix = "No licence:";

    public string? state { get; set; }
    public string? title { get; set; }
    public string? text { get; set; }
    public string? expire { get; set; }
    public string? grace_until { get; set; }

    /// <summary>
    /// True when the server declined the device's own licence and ran it in demo mode without validating it in code
    /// (see device_licence_result.refused and JalsaLix.Server.Web ViewModel.LoginResponse_ViewModel.refused) - for example a
    /// SHARED licence on a seat the level does not cover. This is the ONLY field that separates that outcome from a
    /// licence that genuinely expired, so a consumer showing licence health must hold `text` back when this is true; see
    /// RefusedPrefix for the matching convention those consumers agreed on.
    /// </summary>
    public bool refused { get; set; }
}

public class PinLoginRequest_Api
{
    public string? Pin { get; set; }
}

public class OperatorTokenRenew_Api : BaseApiResponse
{
    public string? token { get; set; }
    /// <summary>
    /// Expiry is given in Unix seconds, matching TokenExpiryUnix on the login response.
    /// </summary>
    public long token_expiry_unix { get; set; }
}

public class TerminalLoginRequest_Api
{
    public Guid CrId { get; set; }
    public string? Secret { get; set; }

    /// <summary>The app's own version, generated into the app as AppVersion (see e.g. pos_maui/AppVersion.cs.tpp.t4).</summary>
    public string? app_version { get; set; }
}

public class TerminalOperatorLoginRequest_Api
{
    public Guid UserId { get; set; }
    public Guid SessionId { get; set; }
}

public class BackOfficeOperatorLoginRequest_Api
{
    public Guid UserId { get; set; }
    public Guid SessionId { get; set; }
    public string? Proof { get; set; }
}

public class TillIdleLogout_Api
{
    /// <summary>Board and settings list</summary>
    public int board_sec { get; set; }

    /// <summary>Inside an order. It has to be substantially longer than board.</summary>
    public int order_sec { get; set; }

    /// <summary>Inside the payment window</summary>
    public int settle_sec { get; set; }
}
