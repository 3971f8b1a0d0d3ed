using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Utilities;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit a payment type: the fields of the payments list (type, currency, image,
/// colour, amount bounds, tip reduction, print copies, what happens to an excess, drawer,
/// cashback, rounding, card, visibility, security profile, active). A null <see cref="Payment"/>
/// creates one. What the form does not show (order, system flag, the per-drawer flags, PayFast)
/// is kept as it was. Closes with <c>DialogResult.Ok(saved payment)</c> once the API has
/// accepted it.
/// </summary>
public partial class PaymentEditDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>The payment to edit; null (or an empty id) for a new one.</summary>
    [Parameter] public Payment_Api? Payment { get; set; }

    private bool IsEdit => Payment is not null && Payment.payment_id != Guid.Empty;

    /// <summary>
    /// What an amount over the due does, as the list's Excess column reads it: mode 0 gives
    /// change on cash types that allow cashback and a gratuity otherwise.
    /// </summary>
    private static readonly (int Mode, string Name)[] ExcessModes =
        [(0, "Change due, else gratuity"), (1, "Gratuity"), (2, "Not allowed")];

    private string? _name;
    private int _type;
    private Guid? _currencyId;
    private Guid? _imageId;
    private MudColor? _color;
    private decimal? _min, _max, _tipReduction;
    private int? _printCopies;
    private int _excessMode;
    private bool _openDrawer, _cashback, _round, _cardRequired;
    private bool _visible = true;
    private bool _isActive = true;
    private Guid? _secProfileId;
    private bool _busy;
    private string? _error;

    /// <summary>
    /// The payment types the venue's payments already use, as the service names them; the
    /// client has no list of its own.
    /// </summary>
    private List<(int Type, string Name)> _types = new();
    private List<Currency_Api> _currencies = new();
    private List<SecProfile_Api> _profiles = new();

    protected override async Task OnInitializedAsync()
    {
        if (Payment is not null)
        {
            _name = Payment.payment_name;
            _type = Payment.payment_type;
            _currencyId = Payment.payment_currency_id is { } c && c != Guid.Empty ? c : null;
            _imageId = Payment.payment_image_id is { } i && i != Guid.Empty ? i : null;
            _color = ToColor(Payment.payment_backcolor);
            _min = Payment.payment_min_amount;
            _max = Payment.payment_max_amount;
            _tipReduction = Payment.payment_gratuity_reduction_pct;
            _printCopies = Payment.payment_print_copies;
            _excessMode = Payment.payment_excess_mode;
            _openDrawer = Payment.payment_open_cash_drawer;
            _cashback = Payment.payment_allow_cashback;
            _round = Payment.payment_is_round;
            _cardRequired = Payment.payment_vipcard_required;
            _visible = Payment.payment_is_visible;
            _isActive = !IsEdit || Payment.payment_is_active;
            _secProfileId = Payment.payment_secprofile_id is { } s && s != Guid.Empty ? s : null;
        }

        var all = new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true };
        var paymentsTask = Api.GetPaymentsAsync(all);
        var currenciesTask = Api.GetCurrenciesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "currency_name" });
        var profiles = await Api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 1000 });
        if (profiles.Success && profiles.Value?.Items is { } items)
            _profiles = SecProfileLabel.ByLevel(items);
        var currencies = await currenciesTask;
        if (currencies.Success && currencies.Value?.Items is { } cs)
            _currencies = cs;
        var payments = await paymentsTask;
        var known = (payments.Success ? payments.Value?.Items : null) ?? new List<Payment_Api>();
        if (Payment is not null) known.Add(Payment);
        _types = known.GroupBy(p => p.payment_type)
            .Select(g => (g.Key, g.Select(p => p.payment_type_name).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? g.Key.ToString()))
            .OrderBy(t => t.Key).ToList();
        // A new payment starts with the first type the venue uses.
        if (Payment is null && _types.Count > 0) _type = _types[0].Type;
    }

    /// <summary>The stored colour is an ARGB int; the picker works without alpha.</summary>
    private static MudColor? ToColor(int? argb) =>
        argb is { } c ? new MudColor((byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)255) : null;

    /// <summary>Back to ARGB, fully opaque, as the list's swatch reads it.</summary>
    private static int? ToArgb(MudColor? color) =>
        color is null ? null : unchecked((int)(0xFF000000u | (uint)(color.R << 16 | color.G << 8 | color.B)));

    private string TypeName(int type) => _types.FirstOrDefault(t => t.Type == type).Name ?? type.ToString();

    private string ExcessName(int mode) => ExcessModes.FirstOrDefault(m => m.Mode == mode).Name ?? mode.ToString();

    private string CurrencyName(Guid? id) => _currencies.FirstOrDefault(c => c.currency_id == id)?.currency_name ?? "";

    private string ProfileName(Guid? id) =>
        _profiles.FirstOrDefault(p => p.secprofile_id == id) is { } p ? SecProfileLabel.For(p) : "";

    private async Task Save()
    {
        _error = null;
        _busy = true;
        try
        {
            var payment = new Payment_Api
            {
                payment_id = IsEdit ? Payment!.payment_id : Guid.Empty,
                payment_name = _name?.Trim(),
                payment_type = _type,
                payment_currency_id = _currencyId,
                payment_image_id = _imageId,
                payment_backcolor = ToArgb(_color),
                payment_min_amount = _min,
                payment_max_amount = _max,
                payment_gratuity_reduction_pct = _tipReduction,
                payment_print_copies = _printCopies,
                payment_excess_mode = _excessMode,
                payment_open_cash_drawer = _openDrawer,
                payment_allow_cashback = _cashback,
                payment_is_round = _round,
                payment_vipcard_required = _cardRequired,
                payment_is_visible = _visible,
                payment_is_active = _isActive,
                payment_secprofile_id = _secProfileId,
                // Not on the form: kept from the payment being edited.
                payment_display_weight = Payment?.payment_display_weight ?? 0,
                payment_is_system = IsEdit && Payment!.payment_is_system,
                payment_open_drawer_a = Payment?.payment_open_drawer_a,
                payment_open_drawer_b = Payment?.payment_open_drawer_b,
                payment_open_drawer_c = Payment?.payment_open_drawer_c,
                payment_open_drawer_d = Payment?.payment_open_drawer_d,
                payment_payfast = Payment?.payment_payfast ?? false,
            };
            var r = IsEdit ? await Api.UpdatePaymentAsync(payment) : await Api.CreatePaymentAsync(payment);
            if (r is { Success: true, Value: { IsError: false } v })
            {
                MudDialog.Close(DialogResult.Ok(v.Item ?? payment));
                return;
            }
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the payment." : "Couldn't create the payment.");
        }
        finally { _busy = false; }
    }
}
