using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The app's sign-in with the venue's POS service: who it is signed in as (<see cref="Current"/>),
/// the operator working on it, and the rights the service granted. A till or tablet signs in as
/// its terminal; <see cref="DirectorySession"/> holds the separate directory sign-in.
/// </summary>
public sealed class WaiterSession
{
    private readonly JalsaLixApi _api;
    private LoginResponse_Api? _login;
    private bool _tablet;
    // The sign-in of the operator working on a till or tablet: their rights apply until they sign out.
    private LoginResponse_Api? _operator;
    // While a screen entry's pass or an operator's own token is in use: the token from before it,
    // put back when the operator signs out.
    private bool _inPass;
    private string? _beforePass;

    public WaiterSession(JalsaLixApi api) => _api = api;

    /// <summary>Who the app is signed in as: a person, or the till or tablet itself; null when
    /// signed out.</summary>
    public WaiterUser? Current { get; private set; }

    /// <summary>The person working on a till or tablet right now; null when nobody is signed in
    /// on it.</summary>
    public WaiterUser? Operator { get; private set; }

    /// <summary>An operator signed in or out.</summary>
    public event Action? OperatorChanged;

    /// <summary>The operator's sign-in ran out (idle too long); pages the operator had open should
    /// be left.</summary>
    public event Action? OperatorExpired;

    /// <summary><see cref="Demo"/> changed.</summary>
    public event Action? DemoChanged;

    /// <summary>The service runs this device unlicensed, in demo mode.</summary>
    public bool Demo => _login?.Demo == true;

    /// <summary>Signed in as a paired tablet.</summary>
    public bool IsTablet => Current is not null && _tablet;

    /// <summary>Signed in as a till terminal.</summary>
    public bool IsTill => Current is not null && !_tablet && _login?.TerminalCrType is not null;

    /// <summary>The internet address the service grants a tablet; null or empty when the tablet
    /// may only be used on the venue network.</summary>
    public string? TabletRelayBaseUrl => IsTablet ? _login!.RelayBaseUrl : null;

    public bool RemoteAuthEnabled => Rights?.RemoteAuthEnabled == true;
    public bool CanAuthorize => Rights?.CanAuthorize == true;
    public bool CanWrite => Rights?.CanWrite == true;
    public bool CanReadPii => Rights?.CanReadPii == true;
    public bool CanReadDebug => Rights?.CanReadDebug == true;
    public bool PosNeedsPairedDevice => Rights?.PosNeedsPairedDevice == true;

    // The per-area rights below are null from a service that predates them; such a service
    // checks each call itself, so null opens the screen and the service still has the last word.
    public bool CanEnterBackOffice => Granted(Rights?.CanEnterBackOffice);
    public bool CanEnterPos => Granted(Rights?.CanEnterPos);
    public bool CanViewReports => Granted(Rights?.CanViewReports);
    public bool CanAccessStoreSettings => Granted(Rights?.CanAccessStoreSettings);
    public bool CanAccessSupportSettings => Granted(Rights?.CanAccessSupportSettings);
    public bool CanAccessCustomers => Granted(Rights?.CanAccessCustomers);
    public bool CanAccessAuditTrail => Granted(Rights?.CanAccessAuditTrail);
    public bool CanAccessItems => Granted(Rights?.CanAccessItems);
    public bool CanAccessFloorDesigner => Granted(Rights?.CanAccessFloorDesigner);
    public bool CanAccessPayments => Granted(Rights?.CanAccessPayments);
    public bool CanAccessGratuity => Granted(Rights?.CanAccessGratuity);
    public bool CanAccessTaxes => Granted(Rights?.CanAccessTaxes);
    public bool CanAccessPosTerminals => Granted(Rights?.CanAccessPosTerminals);
    public bool CanAccessMenuExpert => Granted(Rights?.CanAccessMenuExpert);
    public bool CanStartAnyDesk => Granted(Rights?.CanStartAnyDesk);

    /// <summary>The tables this sign-in may start orders on when it may not start any.</summary>
    public IReadOnlyList<Guid> StartDeskIds => Rights?.StartDeskIds ?? [];

    /// <summary>Seconds of no use after which the POS board signs the operator out; 0 for never.</summary>
    public int BoardIdleLogoutSec => _login?.TillIdleLogout?.board_sec is > 0 and var s ? s : _login?.OperatorIdleLogoutSec ?? 0;

    /// <summary>The same inside an order, and in its settlement; as on the board, the operator's
    /// idle time stands in for a service that sends no times of its own.</summary>
    public int OrderIdleLogoutSec => _login?.TillIdleLogout?.order_sec is > 0 and var s ? s : _login?.OperatorIdleLogoutSec ?? 0;
    public int SettleIdleLogoutSec => _login?.TillIdleLogout?.settle_sec is > 0 and var s ? s : _login?.OperatorIdleLogoutSec ?? 0;

    private bool Granted(bool? right) => Current is not null && right != false;

    /// <summary>Whose rights apply: the operator's while one works on the till or tablet, else the sign-in's.</summary>
    private LoginResponse_Api? Rights => _operator ?? _login;

    /// <summary>
    /// True when a device licence the service reported keeps the device from running as licensed:
    /// refused, or in any state but valid or in its grace days. No licence reported is not bad.
    /// </summary>
    public static bool IsLicenceBad(DeviceLicence_Api? licence) =>
        licence is not null && (licence.refused || licence.state is not ("valid" or "grace"));

    /// <summary>
    /// Signs this tablet in as its terminal at the service the API points at. On success the
    /// session and the API carry the terminal's sign-in (the API renews it when the service turns
    /// the token down); on failure the error is the service's own wording (for example "Invalid
    /// terminal id or secret.").
    /// </summary>
    public async Task<ApiResult<WaiterUser>> TabletSignInAsync(Guid crId, string secret)
    {
        var r = await _api.TerminalSignInAsync(crId, secret);
        if (!r.Success || r.Value is null)
            return ApiResult<WaiterUser>.Fail(r.Error ?? "The site service did not answer.", r.HttpStatus);
        if (r.Value.IsError || string.IsNullOrEmpty(r.Value.Token))
            return ApiResult<WaiterUser>.Fail(r.Value.Message ?? "The site service refused the sign-in.", r.HttpStatus);
        Begin(r.Value, tablet: true);
        return ApiResult<WaiterUser>.Ok(Current!);
    }

    /// <summary>
    /// Signs this till in as its terminal at the service the API points at, as
    /// <see cref="TabletSignInAsync"/> does for a tablet. The answer is the service's own; on
    /// success the session and the API carry the terminal's sign-in.
    /// </summary>
    public async Task<ApiResult<LoginResponse_Api>> TillSignInAsync(Guid crId, string secret)
    {
        var r = await _api.TerminalSignInAsync(crId, secret);
        if (r is { Success: true, Value: { IsError: false, Token.Length: > 0 } login })
            Begin(login, tablet: false);
        return r;
    }

    /// <summary>Signs a person in with their PIN; see <see cref="SignInAsync"/>.</summary>
    public Task<ApiResult<WaiterUser>> PinSignInAsync(string pin) => SignInAsync(_api.PinLoginAsync(pin));

    /// <summary>Signs a person in with their user name and password; see <see cref="SignInAsync"/>.</summary>
    public Task<ApiResult<WaiterUser>> PasswordSignInAsync(string userName, string password)
        => SignInAsync(_api.LoginAsync(userName, password));

    /// <summary>A web sign-in at the selected site through the Directory's POS token.</summary>
    public Task<ApiResult<WaiterUser>> DirectorySignInAsync(string posToken) => SignInAsync(_api.DirectoryLoginAsync(posToken));

    /// <summary>
    /// A person's sign-in at the selected site. On a signed-in till or tablet they become its
    /// <see cref="Operator"/>: calls carry their token and their rights apply until they sign out,
    /// when the device's own sign-in takes over again. Anywhere else they become
    /// <see cref="Current"/>. On failure the error is the service's own wording ("Wrong PIN.").
    /// </summary>
    private async Task<ApiResult<WaiterUser>> SignInAsync(Task<ApiResult<LoginResponse_Api>> call)
    {
        var r = await call;
        if (!r.Success || r.Value is null)
            return ApiResult<WaiterUser>.Fail(r.Error ?? "The site service did not answer.", r.HttpStatus);
        if (r.Value.IsError || string.IsNullOrEmpty(r.Value.Token))
            return ApiResult<WaiterUser>.Fail(r.Value.Message ?? "The site service refused the sign-in.", r.HttpStatus);
        var login = r.Value;
        var person = new WaiterUser(login.UserId, login.UserName, login.UserNr);
        var atDevice = IsTill || IsTablet;
        if (atDevice)
        {
            if (!_inPass) _beforePass = _api.BearerToken;
            _inPass = true;
            _operator = login;
            Operator = person;
            _api.OperatorUserId = login.UserId;
        }
        else
        {
            Begin(login, tablet: false);
            _api.UserId = login.UserId;
        }
        _api.BearerToken = login.Token;
        _api.OperatorTokenExpiryUnix = login.TokenExpiryUnix;
        if (atDevice) OperatorChanged?.Invoke();
        return ApiResult<WaiterUser>.Ok(person);
    }

    /// <summary>
    /// Enters a protected screen with the pass the service granted for it: calls carry the pass
    /// until the operator signs out.
    /// </summary>
    public void BeginScreenEntry(string screen, string token)
    {
        // A second entry keeps the token from before the first, so signing out goes back to it.
        if (!_inPass) _beforePass = _api.BearerToken;
        _inPass = true;
        _api.BearerToken = token;
    }

    /// <summary>The operator's idle time ran out: signs the operator out and raises
    /// <see cref="OperatorExpired"/> (the idle watch calls this).</summary>
    public void ExpireOperator()
    {
        OperatorLogout();
        OperatorExpired?.Invoke();
    }

    /// <summary>Signs the operator out; the till or tablet stays signed in, back on its own
    /// sign-in's token.</summary>
    public void OperatorLogout()
    {
        var changed = Operator is not null || _inPass;
        if (_operator is not null) _api.OperatorTokenExpiryUnix = null;
        Operator = null;
        _operator = null;
        _api.OperatorUserId = null;
        if (_inPass)
        {
            _inPass = false;
            _api.BearerToken = _beforePass;
        }
        if (changed) OperatorChanged?.Invoke();
    }

    /// <summary>Ends the sign-in altogether: the API forgets the token and the venue clock goes
    /// back to this device's own.</summary>
    public void Logout()
    {
        var hadOperator = Operator is not null;
        var wasDemo = Demo;
        _login = null;
        _tablet = false;
        _inPass = false;
        Current = null;
        Operator = null;
        _operator = null;
        _api.SignOut();
        _api.OperatorTokenExpiryUnix = null;
        VenueTime.Reset();
        if (hadOperator) OperatorChanged?.Invoke();
        if (wasDemo) DemoChanged?.Invoke();
    }

    private void Begin(LoginResponse_Api login, bool tablet)
    {
        var hadOperator = Operator is not null;
        var wasDemo = Demo;
        _login = login;
        _tablet = tablet;
        _inPass = false;
        Operator = null;
        _operator = null;
        _api.OperatorTokenExpiryUnix = null;
        Current = new WaiterUser(login.UserId, login.UserName, login.UserNr);
        // The venue's own clock, so times read as the venue's wall clock wherever this device is.
        VenueTime.Set(login.VenueTimeZoneRules, login.VenueTimeZoneId, login.VenueUtcOffsetMin);
        if (hadOperator) OperatorChanged?.Invoke();
        if (wasDemo != Demo) DemoChanged?.Invoke();
    }
}
