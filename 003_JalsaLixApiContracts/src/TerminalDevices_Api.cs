using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    // Web UI "three-dot" Terminal Devices dialog (see api-devicehw.md).
    // Names keep the EG's own terms on purpose.

    // One selectable/assignable device row. Reused by the three per-type
    // Remote Printers tables; `printed_by` is the printers_setting_id the
    // device is assigned to ("" = unassigned) so one call can list printers
    // already assigned to other printed_by slots.
    public class DeviceCandidate_Api
    {
        /// <summary>
        /// Identity of one installed device configuration.
        /// </summary>
        public Guid    devconf_id           { get; set; }
        public string  devconf_name         { get; set; }
        public string  devconf_driver       { get; set; }
        public bool    devconf_is_simulator { get; set; }
        public bool    devconf_is_remote    { get; set; }   // printer talked to via SP-remoteprinter
        /// <summary>
        /// An empty string means unassigned, so the same list shows free printers and printers held
        /// by other slots.
        /// </summary>
        public string  devconf_printed_by   { get; set; }   // assigned slot key or "" (also on candidates, for labels elsewhere)
        /// <summary>
        /// Filled only when the device can be edited.
        /// </summary>
        public TerminalDevConf_Api devconf_editor { get; set; }   // SP-devconf open: full editor row when editable
    }

    // One hardware slot of the Selection tab. Printer slots carry `candidates` — compatible
    // installed printers where `printed_by` is the EG slot id or ""; plain device slots
    // (customer_display, dat_file, JSON-file) carry none.
    public class TerminalDeviceSlot_Api
    {
        /// <summary>
        /// Key used by the set, test and save requests to name this slot.
        /// </summary>
        public string  slot_key          { get; set; }   // this-till D-selector key
        public string  slot_label        { get; set; }
        /// <summary>
        /// Null when no device is assigned to the slot.
        /// </summary>
        public Guid?   assigned_devconf_id { get; set; } // egdev current value; null = none
        public bool    has_device_editor { get; set; }   // click the cell to edit, same as the compatible driver list
        /// <summary>
        /// Pre-filled editor used to create a new printer for this slot.
        /// </summary>
        public TerminalDevConf_Api new_devconf { get; set; } // pre-filled editor for "+ Add new receipt printer" (printer slots)
        public bool    can_test          { get; set; }   // "Test" enabled (SP-logotest / SP-kicktest exist for this slot)
        /// <summary>
        /// Empty for plain device slots, filled for printer slots.
        /// </summary>
        public List<DeviceCandidate_Api> candidates { get; set; } = new List<DeviceCandidate_Api>();
    }

    // Printer test = the EG's real receipt job (printer-cfg logo + external-output kick).
    public class TestTerminalDeviceRequest_Api
    {
        /// <summary>
        /// Terminal whose slot is tested.
        /// </summary>
        public Guid    cr_id      { get; set; }
        public string  slot_key   { get; set; }
        /// <summary>
        /// Lets the unsaved editor state be tested; it must be the device of that slot.
        /// </summary>
        public Guid?   devconf_id { get; set; }   // open editor super-test (unsaved changes) for hardware slots; must be that slot's device
    }

    public class TerminalDeviceTest_Api
    {
        // Empty job_id = PREPARE phase: the cell is not executable and printed_by still
        // identifies the slot so the client can fetch print_device_buffer over the
        // terminal's own port in parallel with this call.
        public Guid    job_id     { get; set; }   // Guid.Empty when prepare_only
        /// <summary>
        /// Empty means there is no device buffer to fetch.
        /// </summary>
        public string  printed_by { get; set; }   // EG printers id; "" for unassigned/open-editor (nothing to fetch)
    }

    // Editor row for one device (egspcore SP-printerconfig output set; all `option` SPs
    // return the full record, unused fields "" / 0).
    public class TerminalDevConf_Api
    {
        public Guid    devconf_id       { get; set; }
        /// <summary>
        /// Decides which capability flags and fields below apply.
        /// </summary>
        public string  devconf_type     { get; set; }   // external-device | printer | till-printer | ticket-printer | order-printer | ccp-payment
        public string  devconf_driver   { get; set; }   // TOF
        public string  devconf_name     { get; set; }
        /// <summary>
        /// A serial port name, tcp, a usb path or an awsuser.ini section name, depending on the
        /// device.
        /// </summary>
        public string  devconf_port     { get; set; }   // com1..com32 / tcp / usb:… / awsuser.ini section name
        /// <summary>
        /// The four serial settings apply only when has_serial_port is true; other devices return
        /// 0.
        /// </summary>
        public int     devconf_baudrate { get; set; }   // RS232
        public int     devconf_databits { get; set; }   // RS232
        public int     devconf_parity   { get; set; }   // RS232
        public int     devconf_stopbits { get; set; }   // RS232
        public string  devconf_logo_cmd { get; set; }   // printers
        public string  devconf_kick_cmd { get; set; }   // printers
        // Capability flags from egspcore SP-devconf "editor defs" output (the EG's own
        // devconf_typeonly/format_typeonly adaptations can only narrow them):
        public bool    can_rename          { get; set; }   // receipt/ticket printers only
        public bool    has_serial_port     { get; set; }   // has a serial port row (RS232 setup switch)
        public bool    has_eft_serial_number { get; set; } // ccp-payment only: full field set (EFT machine IP + serial number)
        public bool    has_logo_cmd        { get; set; }
        public bool    has_kick_cmd        { get; set; }
        /// <summary>
        /// When false the editor is shown as read-only with a note.
        /// </summary>
        public bool    can_edit            { get; set; }   // ** <driver> open edit available (otherwise read-only note)
        /// <summary>
        /// Delete also removes the device's entries in printers, awsuser.ini and devconf.ini.
        /// </summary>
        public bool    can_delete          { get; set; }   // SP-printerconfig printerdel at save (printers/awsuser.ini/devconf.ini cascade)
    }

    // cr_id only = create (SP-printerconfig printernew, devconf.ini section name
    // = devconf_td_{cr_id}); with devconf_id = update; slot_key also sets the
    // device for the selected cell.
    public class SaveTerminalDevConfRequest_Api
    {
        /// <summary>
        /// Terminal the device belongs to; a new devconf.ini section name is built from this id.
        /// </summary>
        public Guid   cr_id    { get; set; }
        /// <summary>
        /// Empty saves the device without changing any slot assignment.
        /// </summary>
        public string slot_key { get; set; }   // "" = save without (de)selecting
        public TerminalDevConf_Api devconf { get; set; }
    }

    public class DeleteTerminalDevConfRequest_Api
    {
        public Guid cr_id       { get; set; }
        /// <summary>
        /// Every slot using the device is unassigned before it is deleted.
        /// </summary>
        public Guid devconf_id  { get; set; }  // unassigns every slot using it first
    }

    /// <summary>
    /// All data for the Terminal Devices dialog of one terminal.
    /// </summary>
    public class TerminalDevices_Api
    {
        public Guid   cr_id          { get; set; }
        public string cr_label       { get; set; }
        public bool   is_service     { get; set; }  // service tier: no float, never network-booted
        /// <summary>
        /// Public drawer number used by this terminal.
        /// </summary>
        public int    public_drawer  { get; set; }
        public bool   fingerprint_use_first { get; set; }
        /// <summary>
        /// Remote printer sections are offered only when this is true.
        /// </summary>
        public bool   can_use_remote_printers { get; set; }
        // The first remote printers section (receipt->recpt_print, ticket->tkt_print,
        // order->ordr_print) is the real selection tab. `printed_by` on each candidate is
        // the EG slot id or "" (= takes its docs over to the terminal port), so one call
        // serves all three tables.
        public List<TerminalDeviceSlot_Api> slots { get; set; } = new List<TerminalDeviceSlot_Api>();
        /// <summary>
        /// Remote printers already set up for this terminal.
        /// </summary>
        public List<DeviceCandidate_Api> remote_printers { get; set; } = new List<DeviceCandidate_Api>();
        // egspcore SP-devconf candidates (printers, service year "+ Remote"), used by Remote Printers section 1 and additional sections.
        public List<DeviceCandidate_Api> remote_candidates { get; set; } = new List<DeviceCandidate_Api>();
        /// <summary>
        /// Initialised empty so clients always get a list.
        /// </summary>
        public List<TerminalOption_Api> options { get; set; } = new List<TerminalOption_Api>();
        // Kitchen Display setup tab (egspcore SP-servsite-kds-settings events block, "KDS" mode)
        public List<TerminalOption_Api> kds_options { get; set; } = new List<TerminalOption_Api>();
    }

    // label precedence: +promote > true annotation (_off/_touched/_soft/_int/<useful name>,
    // written into the #txt lines) > EG mapping table > comment > built-in. Only option_key
    // is exact; the first '-' inside the name always ends the prefix, promoted or not.
    public class TerminalOption_Api
    {
        /// <summary>
        /// Exact key; it is the only field used to match an option on write.
        /// </summary>
        public string option_key    { get; set; }   // full printed macro name
        public string option_label  { get; set; }
        public string option_group  { get; set; }
        /// <summary>
        /// True for options chosen from a list of choices.
        /// </summary>
        public bool   option_is_choice { get; set; }   // TRUE-picker candidate (untagged, or tagged exact/int/soft): `sync+da? P{cr} setlimits:…`
        /// <summary>
        /// Falls back to the default, or to the lowest choice when the stored value is out of
        /// range.
        /// </summary>
        public int    option_value  { get; set; }      // current setting value; default, or first ascending choice if out of range
        public bool   option_is_exact { get; set; }
        // Editable options nobody recognises: "scope" = untagged min..max int scale (the pre-existing unknown type);
        // "kern0{anything}" = open keystring — free text, the value is the rest of the key after "kern0".
        // Identified/tagged options leave this ""; everything else uses option_value + option_choices.
        public string option_kind    { get; set; }
        /// <summary>
        /// Scope options only; null for the other kinds.
        /// </summary>
        public int?   option_min     { get; set; }      // scope only: folder-defaults min (fallback general 1..10)
        public int?   option_max     { get; set; }
        public List<TerminalOptionChoice_Api> option_choices { get; set; } = new List<TerminalOptionChoice_Api>();
    }

    public class TerminalOptionChoice_Api
    {
        /// <summary>
        /// Written as-is when the choice is picked.
        /// </summary>
        public int    choice_value { get; set; }   // exact integer value written when chosen
        public string choice_label { get; set; }
    }

    public class AddRemotePrinterRequest_Api
    {
        public Guid cr_id              { get; set; }
        /// <summary>
        /// Must be a receipt printer from the candidates list.
        /// </summary>
        public Guid parent_devconf_id  { get; set; }   // a receipt-printer devconf_id (SP-devconf candidates)
    }

    public class DeleteRemotePrinterRequest_Api
    {
        public Guid cr_id      { get; set; }
        /// <summary>
        /// Remote printer to remove from the terminal.
        /// </summary>
        public Guid devconf_id { get; set; }
    }

    public class TerminalDevicesRequest_Api
    {
        /// <summary>
        /// Guid.Empty means the current till or processor.
        /// </summary>
        public Guid cr_id { get; set; }   // Guid.Empty = current till / processor
    }

    // `slot_key` is one of the slots returned by the GET (printer slots from the
    // EG printers-setting records; plain device slots unchanged); devconf_id =
    // null clears the assignment.
    public class SetTerminalDeviceRequest_Api
    {
        public Guid   cr_id      { get; set; }
        public string slot_key   { get; set; }
        /// <summary>
        /// Null clears the slot assignment.
        /// </summary>
        public Guid?  devconf_id { get; set; }
    }

    public class SetTerminalDeviceOptionRequest_Api
    {
        public Guid   cr_id    { get; set; }
        public string option_key { get; set; }
        /// <summary>
        /// Written as an integer; choice options expect one of the listed choice values.
        /// </summary>
        public int    option_value { get; set; }
    }

    // ============================================================
    // Uber Eats tab — only on the org's licensed Service till.
    // ============================================================

    public class UberEatsStatusRequest_Api
    {
    }

    /// <summary>
    /// State of the Uber Eats integration on the service till.
    /// </summary>
    public class UberEatsStatus_Api
    {
        public bool   enabled     { get; set; }   // JALSALIX_UBEREATS_ENABLED
        /// <summary>
        /// Blank when no token state is known yet.
        /// </summary>
        public string status_text { get; set; }   // token state: blank → unauthorized / interrupted / missing / valid + access-token expiry
    }

    // Connection actions.
    // change_notifications verbs: add | remove | list | send | sync | gone | delete | clear
    // get_menu_sync_status verbs: get | sync
    public class UberEatsActionRequest_Api
    {
        public string action { get; set; }   // authorise | accounts | simulate | change_notifications | get_menu_sync_status
        /// <summary>
        /// Meaning depends on action, as listed.
        /// </summary>
        public string id     { get; set; }   // accounts: name filter; CN add/remove: notification type; CN send/sync/gone/delete: event id; menu sync: cr_id
    }

    // Start process (menu push gated on confirm).
    public class UberEatsSendMenuRequest_Api
    {
        /// <summary>
        /// The menu is sent only when this is true, so a missing flag cannot push by mistake.
        /// </summary>
        public bool confirm     { get; set; }    // true required for send_menu
        /// <summary>
        /// When false, images are uploaded after the menu.
        /// </summary>
        public bool skip_images { get; set; }    // true = UE-UPLOAD-MENU-IMAGE-FILES "NO"; false = send images after menu
    }

    public class UberEatsAction_Api
    {
        /// <summary>
        /// Success flag; result_text carries the output or the error.
        /// </summary>
        public bool   ok { get; set; }
        public string result_text { get; set; }
    }

    // SnapScan connection actions (Service-till licence only).
    public class SnapScanActionRequest_Api
    {
        public string action { get; set; }   // authorise | accounts | fetch_details | set_details | deregister | create | listen
        /// <summary>
        /// Meaning depends on action; empty falls back to the defaults listed here.
        /// </summary>
        public string id     { get; set; }   // accounts: name filter (empty = all remote accounts); deregister: customer/installation id (default vsystem id); create: optional id= (payment-intent id / 99ZABCD); listen: optional listen id / 99ZABCD
    }

    public class SnapScanAction_Api
    {
        /// <summary>
        /// Success flag; result_text carries the output or the error.
        /// </summary>
        public bool   ok { get; set; }
        public string result_text { get; set; }
    }

    // Webhook status/config. integration boolean = the webhook master.
    public class UberEatsPosStatusRequest_Api
    {
    }

    public class UberEatsPosStatusUpdateRequest_Api
    {
        /// <summary>
        /// Overall webhook master; order release is a separate switch.
        /// </summary>
        public bool integration_enabled  { get; set; }
        public bool order_release_enabled { get; set; }   // integration_info_settings.release
    }

    public class UberEatsPosStatus_Api
    {
        /// <summary>
        /// Success flag; text names any blockers.
        /// </summary>
        public bool   ok                 { get; set; }
        public bool   integration_enabled { get; set; }   // currently configured / newly saved overall webhook master
        public bool   order_release_enabled { get; set; }   // separate order-release master (integration_info_settings.release)
        public string text               { get; set; }    // named blockers/state; on save also the POST response text
    }

    // Integration test tab. integration e.g. "SnapScan"; test_id e.g. "95" /
    // "97200" / "97300"; omit both for catalog_text. Master gates are checked
    // on the server.
    public class IntegrationTestRequest_Api
    {
        /// <summary>
        /// Leave both fields empty to get the catalogue of available tests.
        /// </summary>
        public string integration { get; set; }
        public string test_id     { get; set; }
    }

    public class IntegrationTest_Api
    {
        /// <summary>
        /// Success flag; result_text carries the output or the error.
        /// </summary>
        public bool   ok { get; set; }
        public string result_text { get; set; }
    }
}
