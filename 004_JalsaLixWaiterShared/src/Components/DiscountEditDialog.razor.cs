/*
 * Backs the create/edit form for one discount. On init it copies the given discount into one field
 * per property, then loads security profiles and every discount, inactive ones included, to build
 * the type choices. Save rebuilds a Discount_Api from those fields and calls update or create
 * depending on IsEdit. The dialog closes only when the API accepts the discount; otherwise _error
 * is shown and the fields are kept.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a discount: the fields of the discounts list (type, value and its bounds,
/// items and/or check, receipt name, comment and customer prompts, VIP card, security profile,
/// description, active). A null <see cref="Discount"/> creates one. The order stays the list's to
/// change (its arrows). Closes with <c>DialogResult.Ok(saved discount)</c> once the API has
/// accepted it.
/// </summary>
public partial class DiscountEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The discount to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Discount_Api? Discount { get; set; }

    /// <summary>
    /// A discount passed with an empty id fills the form but is still saved as a new one through
    /// create.
    /// </summary>
    private bool IsEdit => Discount is not null && Discount.discount_id != Guid.Empty;

    private string? _name;
    private int _type;
    private decimal? _value, _min, _max, _maxTotal;
    private bool _isItems, _isReceipt;
    private bool _comment, _printComment;
    private string? _receiptName;
    private bool _printName;
    private Guid? _secProfileId;
    private bool _isActive = true;
    private string? _descr;
    private bool _askCustomer, _customerRequired;
    private string? _vipCard;
    private bool _cardRequired;
    private bool _busy;
    private string? _error;

    /// <summary>
    /// The discount types the venue's discounts already use, as the service names them; the
    /// client has no list of its own.
    /// </summary>
    private List<(int Type, string Name)> _types = new();
    private List<SecProfile_Api> _profiles = new();

    protected override async Task OnInitializedAsync()
    {
        if (Discount is not null)
        {
            _name = Discount.discount_name;
            _type = Discount.discount_type;
            _value = Discount.discount_value;
            _min = Discount.discount_minvalue;
            _max = Discount.discount_maxvalue;
            _maxTotal = Discount.discount_maxtotal;
            _isItems = Discount.discount_is_items;
            _isReceipt = Discount.discount_is_receipt;
            _comment = Discount.discount_is_comment;
            _printComment = Discount.discount_is_print_comment;
            _receiptName = Discount.discount_receiptname;
            _printName = Discount.discount_is_print_name;
            // An empty profile id is treated the same as no profile.
            _secProfileId = Discount.discount_secprofile_id is { } s && s != Guid.Empty ? s : null;
            // A passed discount that is not an edit (empty id) starts active, whatever its own
            // flag says.
            _isActive = !IsEdit || Discount.discount_is_active;
            _descr = Discount.discount_descr;
            _askCustomer = Discount.discount_is_ask_customer;
            _customerRequired = Discount.discount_is_customer_required;
            _vipCard = Discount.discount_vipcard;
            _cardRequired = Discount.discount_vipcard_required;
        }

        // The discounts request is started before the profiles are awaited, so both calls run at
        // once.
        var all = new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true };
        var discountsTask = Api.GetDiscountsAsync(all);
        var profiles = await Api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 1000 });
        // If the profiles fail to load, the list stays empty and ProfileName gives "" for every
        // id.
        if (profiles.Success && profiles.Value?.Items is { } items)
            _profiles = SecProfileLabel.ByLevel(items);
        var discounts = await discountsTask;
        // If the discounts fail to load, the type list is built only from the passed discount, if
        // any.
        var known = (discounts.Success ? discounts.Value?.Items : null) ?? new List<Discount_Api>();
        // Adding the edited discount guarantees its own type appears in the choices even when the
        // venue list lacks it.
        if (Discount is not null) known.Add(Discount);
        // Discounts are grouped by type, and each group takes its first non-blank type name,
        // falling back to the number as text. For example, type 3 named "" and "Percent" gives (3,
        // "Percent"). The result is sorted by type number.
        _types = known.GroupBy(d => d.discount_type)
            .Select(g => (g.Key, g.Select(d => d.discount_type_name).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? g.Key.ToString()))
            .OrderBy(t => t.Key).ToList();
        // A new discount starts with the first type the venue uses.
        if (Discount is null && _types.Count > 0) _type = _types[0].Type;
    }

    /// <summary>
    /// An unknown type yields the default tuple, whose Name is null, so the number is shown as
    /// text.
    /// </summary>
    private string TypeName(int type) => _types.FirstOrDefault(t => t.Type == type).Name ?? type.ToString();

    /// <summary>
    /// Returns "" when the id is null or not in the loaded profiles.
    /// </summary>
    private string ProfileName(Guid? id) =>
        _profiles.FirstOrDefault(p => p.secprofile_id == id) is { } p ? SecProfileLabel.For(p) : "";

    private async Task Save()
    {
        _error = null;
        // _busy is cleared in finally, so the form is re-enabled even if a call throws.
        _busy = true;
        try
        {
            // Text fields are trimmed. The display weight is carried over from the original (0 for
            // a new discount), because the order is not edited here.
            var discount = new Discount_Api
            {
                discount_id = IsEdit ? Discount!.discount_id : Guid.Empty,
                discount_display_weight = Discount?.discount_display_weight ?? 0,
                discount_name = _name?.Trim(),
                discount_type = _type,
                discount_value = _value,
                discount_minvalue = _min,
                discount_maxvalue = _max,
                discount_maxtotal = _maxTotal,
                discount_is_items = _isItems,
                discount_is_receipt = _isReceipt,
                discount_is_comment = _comment,
                discount_is_print_comment = _printComment,
                discount_receiptname = _receiptName?.Trim(),
                discount_is_print_name = _printName,
                discount_secprofile_id = _secProfileId,
                discount_is_active = _isActive,
                discount_descr = _descr?.Trim(),
                discount_is_ask_customer = _askCustomer,
                discount_is_customer_required = _customerRequired,
                discount_vipcard = _vipCard?.Trim(),
                discount_vipcard_required = _cardRequired,
            };
            var r = IsEdit ? await Api.UpdateDiscountAsync(discount) : await Api.CreateDiscountAsync(discount);
            // Success needs both a successful call and no API-level error. The dialog returns the
            // server's item, or the discount that was sent when the response has no item.
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? discount));
                return;
            }
            // The message is taken in this order: the API's message, then the transport error,
            // then a generic text that depends on edit or create.
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the discount." : "Couldn't create the discount.");
        }
        finally { _busy = false; }
    }
}
