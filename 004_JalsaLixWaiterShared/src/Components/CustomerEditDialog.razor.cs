using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>Desktop sin CustomerForm: alta/edición con pestañas (Datos / Direcciones, inc. e-mail / Cuenta) y NEXT.</summary>
public partial class CustomerEditDialog : IAsyncDisposable, IHardwareBackAware
{
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public Customer_Api? Customer { get; set; }
    [Parameter] public string? InitialTel { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IDialogService Dialogs { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private int _tab = 0;
    private string _name = null!;
    private int? _nr;
    private string? _vipcard;
    private bool _vipCaptured;
    private string? _nip;
    private string? _descr;
    private decimal? _creditMax, _creditMaxDaily;
    private bool _isActive = true;
    private bool _extrasKnown;                 // false: aún no se ha leído el detalle; no escribir compañía/cumple/fees
    private Guid? _companyId;
    private DateTime? _birthday;
    private decimal? _balanceDaily;            // lo muestra read-only
    private List<CustomerChargeArticle_Api> _charges = new();
    private List<Company_Api> _companies = new();
    private Article_Api? _articlePick;
    private string? _articlesError;
    private Company_Api? _storedCompany;       // la guardada, aunque esté inactiva, para poder verla y repetirla
    private List<CustomerAddress_Api> _addresses = new();
    private string? _nextError;
    private bool _addressesLoaded;
    private bool _addrLoading;
    private bool _busy;
    private string? _error;

    private string[]? _saved;                  // una firma por pestaña, para los badges y el "descartar"
    private bool _asking;                      // hay un díalogo "¿descartar?" abierto (no se cierra de nuevo)
    private bool _closed;
    private bool _disposed;

    private ElementReference _head;
    private IJSObjectReference? _escModule;
    private IJSObjectReference? _escHandle;
    private DotNetObjectReference<CustomerEditDialog>? _selfRef;

    public static DialogOptions Options => new()
    {
        CloseButton = false,                 // los dos botones de salir son nuestros
        CloseOnEscapeKey = false,            // y Escape tampoco cierra sin preguntar (se mira abajo)
        BackdropClick = true,
        MaxWidth = MaxWidth.Medium,
        FullWidth = true,
    };

    public static Task<IDialogReference> ShowAsync(IDialogService dialogs, string title, Customer_Api? customer = null, string? initialTel = null)
        => dialogs.ShowAsync<CustomerEditDialog>(title,
            new DialogParameters<CustomerEditDialog>
            {
                { x => x.Customer, customer },
                { x => x.InitialTel, initialTel },
            }, Options);

    /// <summary>
    /// A Customer with an empty id is a prefilled new customer, so it is created, not updated.
    /// </summary>
    private bool IsEdit => Customer is not null && Customer.customer_id != Guid.Empty;

    protected override async Task OnInitializedAsync()
    {
        if (Customer is not null)
        {
            _name = Customer.customer_name;
            _nr = Customer.customer_nr;
            _vipcard = Customer.customer_vipcard;
            _nip = Customer.customer_nip;
            _descr = Customer.customer_descr;
            _creditMax = Customer.customer_creditmax;
            _creditMaxDaily = Customer.customer_creditmax_daily;
            // Copying from a prefilled new customer still starts it as active.
            _isActive = IsEdit ? Customer.customer_is_active : true;
        }

        // Start the company list before awaiting the detail so both requests run at once. It is
        // awaited only after the detail.
        var companiesTask = Api.GetCompaniesAsync(new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true, SortBy = "company_name" });

        // En alta: el tel. desambiguado llega como parámetro y es el primer domicilio (desktop: addressFields["txtTel"] = tel).
        // En edición: los domicilios vienen en el detalle del cliente.
        if (IsEdit)
        {
            _addrLoading = true;
            // Render now so the address tab shows its spinner during the await. OnInitializedAsync
            // would otherwise render only at its first await.
            StateHasChanged();
            try
            {
                var det = await Api.GetCustomerAsync(Customer!.customer_id);
                if (det.Success && det.Value?.Item is { } c)
                {
                    _addresses = c.customer_addresses ?? new();
                    _addressesLoaded = true;
                    // The detail only counts as complete when it carries a birthday field at all.
                    // A null birthday means these fields weren't read, so company, birthday and
                    // fees stay hidden and are sent as null. A saved "no birthday" travels as "",
                    // not null, so it still counts as known.
                    _extrasKnown = c.customer_birthday is not null;
                    if (_extrasKnown)
                    {
                        // An empty id from the POS means no company, the same as null.
                        _companyId = c.customer_company_id is { } g && g != Guid.Empty ? g : null;
                        if (_companyId is not null)
                        {
                            // Keep the stored company apart from the list, so it can still be
                            // shown and re-saved even if it is inactive or missing from the
                            // 1000-row page.
                            _storedCompany = new Company_Api
                            {
                                company_id = _companyId.Value, company_name = c.customer_company_name,
                                company_is_active = true,
                                company_creditmax = c.customer_company_creditmax, company_creditmax_daily = c.customer_company_creditmax_daily,
                            };
                        }
                        // A birthday that doesn't parse as yyyy-MM-dd shows as blank rather than
                        // failing the load.
                        _birthday = DateTime.TryParseExact(c.customer_birthday, "yyyy-MM-dd",
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out var b) ? b : null;
                        _charges = c.customer_charge_articles ?? new();
                        _balanceDaily = c.customer_balance_daily;
                    }
                }
            }
            finally { _addrLoading = false; }
        }
        else
        {
            _addressesLoaded = true;
            _extrasKnown = true;            // alta nueva: nada que no saber
            if (!string.IsNullOrWhiteSpace(InitialTel))
                _addresses.Add(new CustomerAddress_Api { address_name = "Main", address_tel = InitialTel.Trim() });
        }

        // Las empresas se preseleccionan también en edición (el consumer ya las carga para la Combo).
        var companies = await companiesTask;
        if (companies.Success && companies.Value?.Items is not null)
            _companies = companies.Value.Items;

        // Take the snapshot last, after the detail and the companies have filled the fields.
        // Otherwise the loaded values would read as unsaved changes. Indexes 0..2 match the three
        // tabs.
        _saved = Enumerable.Range(0, 3).Select(TabPrint).ToArray();
    }

    private IEnumerable<Company_Api> CompanyOptions()
    {
        // Inactive companies are offered only when they are the current choice, so an existing
        // link stays visible without allowing new ones.
        var list = _companies.Where(c => c.company_is_active || c.company_id == _companyId).ToList();
        // Put the stored company first if the loaded list doesn't contain it, for example when the
        // company list failed to load.
        if (_storedCompany is not null && list.All(c => c.company_id != _storedCompany.company_id))
            list.Insert(0, _storedCompany);
        return list;
    }

    private Company_Api? SelectedCompany()
    {
        if (_companyId is not { } id) return null;
        // Prefer the fresh list entry, since its limits are current, and fall back to the stored
        // copy only for the same id.
        return _companies.FirstOrDefault(c => c.company_id == id) ?? (_storedCompany?.company_id == id ? _storedCompany : null);
    }

    private string? CompanyName() => SelectedCompany()?.company_name;

    private decimal? CompanyLimit() => SelectedCompany()?.company_creditmax;

    private decimal? CompanyDailyLimit() => SelectedCompany()?.company_creditmax_daily;

    // El límite con el que PUEDE contar. El campo vacío significa "el de la empresa"
    // (CustomerCreditLimitPolicy hace el mismo encadenado en el consumer).
    private decimal? LimitInForce() => _creditMax ?? CompanyLimit();

    private string CompanyHelper()
    {
        var c = SelectedCompany();
        if (c is null) return "The customer's limits apply on their own.";
        return $"Company limits: {c.company_creditmax?.ToString("N2") ?? "none"} / daily {c.company_creditmax_daily?.ToString("N2") ?? "none"} - the customer's own win.";
    }

    // Autocompletado de items contra el backend (la lista completa serían 300+).
    // Se excluyen los que ya están (desktop: listSelectArticles + AddUnique).
    private async Task<IEnumerable<Article_Api>> SearchArticlesAsync(string? value, CancellationToken ct)
    {
        var r = await Api.GetArticlesAsync(new ArticleListRequest_Api
        {
            Search = value?.Trim(), PageSize = 30, IncludeInactive = false,
        }, ct);
        if (!r.Success)
        {
            _articlesError = r.Error ?? "Couldn't search the items.";
            return Enumerable.Empty<Article_Api>();
        }
        _articlesError = null;
        // Hide items already in the fees so they can't be offered twice.
        return (r.Value?.Items ?? new()).Where(a => _charges.All(c => c.article_id != a.article_id));
    }

    private void OnArticlePicked(Article_Api? a)
    {
        // Clear the picker so the next search starts empty. Blazor reads the field after the
        // handler returns.
        _articlePick = null;                // desktop: newOrderList.SelectedItem = null
        // A null pick comes from clearing the box, and duplicates are ignored, so each item
        // appears only once.
        if (a is null || _charges.Any(c => c.article_id == a.article_id)) return;
        _charges.Add(new CustomerChargeArticle_Api
        {
            article_id = a.article_id, article_name = a.article_name, article_is_active = a.article_is_active,
        });
    }

    private void RemoveCharge(Guid id) => _charges.RemoveAll(c => c.article_id == id);

    // ------- NEXT (desktop: currentSaleBtnPOS_Click + ContractApiService.GetCustomerNextNr; el POS asigna el candado) -------

    private async Task NextNumber()                   // desktop: Refresh_Click → db.GetStringMax("customers","true") + 1
    {
        _nextError = null;
        var r = await Api.GetCustomerNextNrAsync();
        // A 404 means the POS has no NEXT endpoint, which is worded differently from a real
        // failure.
        if (r.Success && r.Value?.Item?.customer_nr is { } n)
            _nr = n;
        else if (r.HttpStatus == 404)
            _nextError = "This POS is older than this app (no NEXT).";
        else
            _nextError = r.Error ?? "Couldn't read the next number.";
    }

    // ------- VIP card (desktop: OnPreviewKeyDown en vipCardField: Enter y el botón de "Read" marcan vipFlag) -------

    private void OnVipKey(KeyboardEventArgs e) { if (e.Key == "Enter" && !string.IsNullOrEmpty(_vipcard)) _vipCaptured = true; }

    private CustomerPreview.CustomerAddressPreview? PreviewAddress()
    {
        var a = _addresses.FirstOrDefault();
        return a is null ? null : new(a.address_name, a.address_line1, a.address_line2, a.address_city, a.address_tel_areacode, a.address_tel, a.address_special_request);
    }

    // ------- Domicilios (desktop tabla 3: listAddrs; GridAdd/GridDel/ChgDefaultBtn) -------

    private void AddAddress() => _addresses.Add(new CustomerAddress_Api { address_name = _addresses.Count == 0 ? "Main" : null });

    private void RemoveAddress(int index)
    {
        // Ignore an index made stale by a removal that rendered in between.
        if (index < 0 || index >= _addresses.Count) return;
        _addresses.RemoveAt(index);
    }

    private static string AddressTitle(CustomerAddress_Api a, int index)
        => !string.IsNullOrWhiteSpace(a.address_name) ? a.address_name! : $"Address {index + 1}";

    private void MakeDefault(int index)                  // desktop: ChgDefaultBtn_Click (mueve la fila a la 1ª posición)
    {
        // Index 0 is already the default, and out-of-range indexes come from stale clicks, so both
        // are ignored.
        if (index <= 0 || index >= _addresses.Count) return;
        var a = _addresses[index];
        _addresses.RemoveAt(index);
        _addresses.Insert(0, a);
    }

    // ----------------- Cambios sin guardar -----------------

    /// <summary>La firma de cada pestaña: lo que cambia respecto a lo que hay guardado.</summary>
    private string TabPrint(int tab) => tab switch
    {
        0 => string.Join("|", _name, _nr, _vipcard, _nip, _descr, _isActive),
        1 => string.Join("¦", _addresses.Select(a => string.Join("|", a.address_id, a.address_name, a.address_line1, a.address_line2, a.address_city,
            a.address_zip, a.address_state, a.address_tel_areacode, a.address_tel, a.address_email, a.address_special_request))),
        _ => string.Join("|", _companyId, _creditMax, _creditMaxDaily, _birthday?.ToString("yyyy-MM-dd"),
            string.Join(",", _charges.Select(c => c.article_id).OrderBy(x => x))),
    };

    /// <summary>
    /// While the detail is still loading, the fields are half-filled and no snapshot exists, so no
    /// tab reports changes yet.
    /// </summary>
    private bool TabDirty(int tab) => _saved is not null && !_addrLoading && TabPrint(tab) != _saved[tab];

    private bool IsDirty => _saved is not null && !_addrLoading && Enumerable.Range(0, 3).Any(TabDirty);

    private async Task TryClose()
    {
        // Don't open a second prompt, don't close mid-save, and don't cancel a dialog that is
        // already closed.
        if (_asking || _busy || _closed) return;
        if (IsDirty && !await ConfirmDiscard()) return;
        // Mark it closed before Cancel, so an Escape or back press that arrives during the close
        // does nothing.
        _closed = true;
        MudDialog!.Cancel();
    }

    /// <summary>Pregunta antes de perder lo escrito (el alta pierde hasta la captura; la edición, también lo ya añadido).</summary>
    private async Task<bool> ConfirmDiscard()
    {
        // _asking is reset in finally, so a failed message box can't leave the dialog unable to
        // close.
        _asking = true;
        try
        {
            return await Dialogs.ShowMessageBoxAsync(
                "Discard your changes?",
                "You've changed this customer. Close without saving and lose the changes?",
                yesText: "Discard", cancelText: "Keep editing") == true;
        }
        finally { _asking = false; }
    }

    // ----------------- Escape y botón atrás (desktop: CustomerForm.Form_KeyPreview + Back) -----------------

    [JSInvokable] public Task OnEscape() => InvokeAsync(TryClose);
    public Task OnHardwareBackAsync() => InvokeAsync(TryClose);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            _selfRef = DotNetObjectReference.Create(this);
            var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/editDialog.js");
            var handle = await module.InvokeAsync<IJSObjectReference>("watchEscape", _head, _selfRef, nameof(OnEscape));
            // The component was disposed during the awaits above, so release the JS watcher now.
            // DisposeAsync has already run and won't see these references.
            if (_disposed)
            {
                try { await handle.InvokeVoidAsync("dispose"); } catch { }
                await handle.DisposeAsync();
                await module.DisposeAsync();
                return;
            }
            _escModule = module;
            _escHandle = handle;
            // On phones, the dialog is switched to full screen once. Options builds a new
            // instance, so `with` doesn't affect other dialogs.
            if (await module.InvokeAsync<bool>("isPhone"))
                await MudDialog!.SetOptionsAsync(Options with { FullScreen = true });
        }
        catch { /* sin JS la caja igual funciona (Escape/atrás, sin preguntar) */ }
    }

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // Each step is wrapped on its own, so a lost circuit in one doesn't skip the rest. The
        // watcher is removed before its handle and module are released.
        try { if (_escHandle is not null) await _escHandle.InvokeVoidAsync("dispose"); } catch { }
        try { if (_escHandle is not null) await _escHandle.DisposeAsync(); } catch { }
        try { if (_escModule is not null) await _escModule.DisposeAsync(); } catch { }
        _selfRef?.Dispose();
    }

    /// <summary>Backdrop, botones y Escape pasan por TryClose; la navegación interna por la NavigationLock de arriba.</summary>
    private async Task ConfirmLeave(LocationChangingContext context)
    {
        if (!IsDirty) return;
        // While a prompt is already open, further navigation is blocked without asking again.
        if (_asking || !await ConfirmDiscard()) context.PreventNavigation();
    }

    // ----------------- Guardar -----------------

    internal Customer_Api BuildPayload()
    {
        // In edit, null tells the POS to leave the stored addresses alone. That matters when the
        // detail failed to load, because sending the empty list would wipe them. In create, an
        // empty list is sent as null too.
        var addresses = IsEdit
            ? (_addressesLoaded ? _addresses : null)                 // null: no se tocan (cargar falló)
            : (_addresses.Count > 0 ? _addresses : null);

        return new Customer_Api
        {
            customer_id = IsEdit ? Customer!.customer_id : Guid.Empty,
            customer_name = _name,
            customer_nr = _nr,
            customer_vipcard = string.IsNullOrWhiteSpace(_vipcard) ? null : _vipcard.Trim(),
            customer_nip = string.IsNullOrWhiteSpace(_nip) ? null : _nip.Trim(),
            customer_descr = string.IsNullOrWhiteSpace(_descr) ? null : _descr.Trim(),
            customer_creditmax = _creditMax,
            customer_creditmax_daily = _creditMaxDaily,
            customer_is_active = _isActive,
            customer_addresses = addresses,
            // Compañía / cumple / fees: solo si la tarjeta se leyó entera; si no, null = no tocar
            // (el desktop no carga la compañía en edición, así que un guardado no debe borrarla).
            customer_company_id = _extrasKnown ? (_companyId ?? Guid.Empty) : null,
            customer_birthday = _extrasKnown ? (_birthday?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? "") : null,
            customer_charge_article_ids = _extrasKnown ? _charges.Select(c => c.article_id).ToList() : null,
        };
    }

    private async Task Save()
    {
        _error = null;
        // Render before the await so the buttons disable and show "Saving…" at once.
        _busy = true;
        StateHasChanged();
        try
        {
            var payload = BuildPayload();
            var r = IsEdit
                ? await Api.UpdateCustomerAsync(payload)
                : await Api.CreateCustomerAsync(payload);

            // Set _closed before Close, so a close request arriving in between doesn't ask about
            // changes that are already saved.
            if (r.Success) { _closed = true; MudDialog!.Close(DialogResult.Ok(true)); return; }            _error = r.Error ?? (IsEdit ? "Couldn't save the customer." : "Couldn't create the customer.");
        }
        finally { _busy = false; }
    }
}
