/*
 * Edits one price level in a dialog. OnInitializedAsync copies the passed level, if any, into the
 * private fields and loads the parent-level and security-profile lists. Save then reads those
 * fields back into a new payload. IsEdit decides whether that payload is updated or created, and
 * the dialog closes only on a reply without error; otherwise the message is kept in _error and the
 * dialog stays open.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a price level with the settings the price-level list shows: parent, colour,
/// what the till asks for, which slips print the header, charge, discount and commission.
/// Closes with <c>Ok(true)</c> once the till has saved it, so the list reloads.
/// </summary>
public partial class PriceLevelEditDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>null for a new price level; the level being edited otherwise.</summary>
    [Parameter] public PriceLevel_Api? PriceLevel { get; set; }

    /// <summary>A level with an empty id prefills the fields but is created as a new one.</summary>
    private bool IsEdit => PriceLevel is not null && PriceLevel.pricelevel_id != Guid.Empty;

    /// <summary>
    /// Save trims name and description, and sends a blank or whitespace-only VIP card as null. The
    /// name is not checked for emptiness here.
    /// </summary>
    private string? _name, _descr, _vipcard;
    /// <summary>
    /// A null id is sent as null, meaning no parent or no security profile.
    /// </summary>
    private Guid? _parentId, _secProfileId;
    private bool _hasColor;
    /// <summary>
    /// This is used only when _hasColor is set. With the flag off, the colour is saved as null,
    /// whatever this holds.
    /// </summary>
    private string _color = "#ffffff";
    private bool _askTable, _askTab, _askCustomer, _customerRequired, _customerFees, _loopAutocreate;
    private bool _tagStartTab, _tagStartTable, _tagCloseTab, _tagCloseTable;
    /// <summary>
    /// This is nullable and passed through unchanged, so a level with no value keeps null rather
    /// than false.
    /// </summary>
    private bool? _foc;
    private bool _printGuestCheck, _printSalesReceipt, _printKitchen;
    private bool _isCharge, _isDiscount;
    /// <summary>
    /// These amounts go to the till as they are, null included. Nothing here ties a percentage or
    /// fixed amount to _isCharge or _isDiscount.
    /// </summary>
    private decimal? _chargePct, _chargeFixed, _discountPct, _discountFixed, _commPct;
    private int? _commPrio;
    /// <summary>
    /// This default counts only when no PriceLevel is passed; otherwise initialisation overwrites
    /// it.
    /// </summary>
    private bool _isActive = true;

    /// <summary>
    /// If a list fails to load, it stays as this empty list.
    /// </summary>
    private List<PriceLevel_Api> _levels = new();
    private List<SecProfile_Api> _profiles = new();
    private string? _listsError;
    private bool _busy;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        if (PriceLevel is { } p)
        {
            _name = p.pricelevel_name;
            _descr = p.pricelevel_descr;
            _vipcard = p.pricelevel_vipcard;
            _parentId = p.pricelevel_parent_id;
            _secProfileId = p.pricelevel_secprofile_id;
            _hasColor = p.pricelevel_backcolor.HasValue;
            // The mask drops the alpha byte so x6 gives exactly six hex digits. For example, ARGB
            // 0xFF336699 (a negative int) becomes 0x336699 and then "#336699". Unmasked, a
            // negative value would format as eight digits.
            if (p.pricelevel_backcolor is { } argb) _color = $"#{argb & 0xFFFFFF:x6}";
            _askTable = p.pricelevel_ask_table;
            _askTab = p.pricelevel_ask_tab;
            _askCustomer = p.pricelevel_ask_customer;
            _customerRequired = p.pricelevel_customer_required;
            _customerFees = p.pricelevel_customer_fees;
            _loopAutocreate = p.pricelevel_loop_autocreate;
            _tagStartTab = p.pricelevel_asktag_start_tab;
            _tagStartTable = p.pricelevel_asktag_start_table;
            _tagCloseTab = p.pricelevel_asktag_close_tab;
            _tagCloseTable = p.pricelevel_asktag_close_table;
            _foc = p.pricelevel_foc;
            _printGuestCheck = p.pricelevel_print_guest_check;
            _printSalesReceipt = p.pricelevel_print_sales_receipt;
            _printKitchen = p.pricelevel_print_kitchen;
            _isCharge = p.pricelevel_is_charge;
            _chargePct = p.pricelevel_charge_pct;
            _chargeFixed = p.pricelevel_charge_fixed;
            _isDiscount = p.pricelevel_is_discount;
            _discountPct = p.pricelevel_discount_pct;
            _discountFixed = p.pricelevel_discount_fixed;
            _commPct = p.pricelevel_comm_pct;
            _commPrio = p.pricelevel_comm_prio;
            // A new level always starts active.
            _isActive = !IsEdit || p.pricelevel_is_active;
        }
        // The pickers' lists: a failure leaves them empty and says so, the rest still saves.
        var levels = await Api.GetPriceLevelsAsync(new EntityListRequest_Api { SortBy = "pricelevel_name", PageSize = 1000, IncludeInactive = true });
        // The two requests run one after the other. Inactive parent levels are included so a level
        // already pointing at one can still show it. The profile request does not ask for inactive
        // profiles.
        var profiles = await Api.GetSecProfilesAsync(new EntityListRequest_Api { SortBy = "secprofile_name", PageSize = 1000 });
        if (levels.Success && levels.Value?.Items is { } l) _levels = l;
        if (profiles.Success && profiles.Value?.Items is { } s) _profiles = s;
        // The levels' error wins when both fail; the fixed text is used only when neither reply
        // names one.
        if (!levels.Success || !profiles.Success)
            _listsError = levels.Error ?? profiles.Error ?? "Couldn't load the parent levels or security profiles.";
    }

    private async Task Save()
    {
        // The previous attempt's message is cleared before each try.
        _error = null;
        _busy = true;
        // This repaints before the await, so the busy state shows while the request is in flight.
        StateHasChanged();
        try
        {
            // A fresh payload, so a failed save leaves the caller's row untouched. Type, system
            // flag and display order are the till's: they go back as they came.
            var payload = new PriceLevel_Api
            {
                pricelevel_id = IsEdit ? PriceLevel!.pricelevel_id : Guid.Empty,
                pricelevel_type = PriceLevel?.pricelevel_type ?? 0,
                pricelevel_is_system = PriceLevel?.pricelevel_is_system ?? false,
                pricelevel_display_weight = PriceLevel?.pricelevel_display_weight ?? 0,
                pricelevel_name = _name?.Trim(),
                pricelevel_descr = _descr?.Trim() ?? "",
                pricelevel_vipcard = string.IsNullOrWhiteSpace(_vipcard) ? null : _vipcard.Trim(),
                pricelevel_parent_id = _parentId,
                pricelevel_secprofile_id = _secProfileId,
                // The colour is kept as opaque ARGB, as the till stores it.
                pricelevel_backcolor = _hasColor ? unchecked((int)0xFF000000 | Convert.ToInt32(_color.TrimStart('#'), 16)) : null,
                pricelevel_ask_table = _askTable,
                pricelevel_ask_tab = _askTab,
                pricelevel_ask_customer = _askCustomer,
                pricelevel_customer_required = _customerRequired,
                pricelevel_customer_fees = _customerFees,
                pricelevel_loop_autocreate = _loopAutocreate,
                pricelevel_asktag_start_tab = _tagStartTab,
                pricelevel_asktag_start_table = _tagStartTable,
                pricelevel_asktag_close_tab = _tagCloseTab,
                pricelevel_asktag_close_table = _tagCloseTable,
                pricelevel_foc = _foc,
                pricelevel_print_guest_check = _printGuestCheck,
                pricelevel_print_sales_receipt = _printSalesReceipt,
                pricelevel_print_kitchen = _printKitchen,
                pricelevel_is_charge = _isCharge,
                pricelevel_charge_pct = _chargePct,
                pricelevel_charge_fixed = _chargeFixed,
                pricelevel_is_discount = _isDiscount,
                pricelevel_discount_pct = _discountPct,
                pricelevel_discount_fixed = _discountFixed,
                pricelevel_comm_pct = _commPct,
                pricelevel_comm_prio = _commPrio,
                pricelevel_is_active = _isActive,
            };
            // An empty id goes through CreatePriceLevelAsync, so a prefilled copy of an existing
            // level is created as a new one.
            var result = IsEdit ? await Api.UpdatePriceLevelAsync(payload) : await Api.CreatePriceLevelAsync(payload);
            // A successful call is not enough: the reply body can still carry IsError, and then
            // the dialog stays open.
            if (result.Success && result.Value is { IsError: false })
            {
                MudDialog.Close(DialogResult.Ok(true));
                return;
            }
            // The reply's own message comes first, then the transport error, then a generic text
            // worded for edit or create.
            _error = result.Value?.Message ?? result.Error ?? (IsEdit ? "Couldn't save the price level." : "Couldn't create the price level.");
        }
        finally
        {
            // This runs on failure, on an exception and after Close, so the busy state never
            // sticks.
            _busy = false;
        }
    }
}
