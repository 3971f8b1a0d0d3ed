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
    // While a screen entry's pass is in use: the token from before it, put back when the
    // operator signs out.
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

    public bool RemoteAuthEnabled => _login?.RemoteAuthEnabled == true;
    public bool CanAuthorize => _login?.CanAuthorize == true;
    public bool CanWrite => _login?.CanWrite == true;
    public bool CanReadPii => _login?.CanReadPii == true;
    public bool CanReadDebug => _login?.CanReadDebug == true;
    public bool PosNeedsPairedDevice => _login?.PosNeedsPairedDevice == true;

    // The per-area rights below are null from a service that predates them; such a service
    // checks each call itself, so null opens the screen and the service still has the last word.
    public bool CanEnterBackOffice => Granted(_login?.CanEnterBackOffice);
    public bool CanEnterPos => Granted(_login?.CanEnterPos);
    public bool CanViewReports => Granted(_login?.CanViewReports);
    public bool CanAccessStoreSettings => Granted(_login?.CanAccessStoreSettings);
    public bool CanAccessSupportSettings => Granted(_login?.CanAccessSupportSettings);
    public bool CanAccessCustomers => Granted(_login?.CanAccessCustomers);
    public bool CanAccessAuditTrail => Granted(_login?.CanAccessAuditTrail);
    public bool CanAccessItems => Granted(_login?.CanAccessItems);
    public bool CanAccessFloorDesigner => Granted(_login?.CanAccessFloorDesigner);
    public bool CanAccessPayments => Granted(_login?.CanAccessPayments);
    public bool CanAccessGratuity => Granted(_login?.CanAccessGratuity);
    public bool CanAccessTaxes => Granted(_login?.CanAccessTaxes);
    public bool CanAccessPosTerminals => Granted(_login?.CanAccessPosTerminals);
    public bool CanAccessMenuExpert => Granted(_login?.CanAccessMenuExpert);
    public bool CanStartAnyDesk => Granted(_login?.CanStartAnyDesk);

    /// <summary>The tables this sign-in may start orders on when it may not start any.</summary>
    public IReadOnlyList<Guid> StartDeskIds => _login?.StartDeskIds ?? [];

    /// <summary>Seconds of no use after which the POS board signs the operator out; 0 for never.</summary>
    public int BoardIdleLogoutSec => _login?.TillIdleLogout?.board_sec is > 0 and var s ? s : _login?.OperatorIdleLogoutSec ?? 0;

    private bool Granted(bool? right) => Current is not null && right != false;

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
        Operator = null;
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
        _api.SignOut();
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
        Current = new WaiterUser(login.UserId, login.UserName, login.UserNr);
        // The venue's own clock, so times read as the venue's wall clock wherever this device is.
        VenueTime.Set(login.VenueTimeZoneRules, login.VenueTimeZoneId, login.VenueUtcOffsetMin);
        if (hadOperator) OperatorChanged?.Invoke();
        if (wasDemo != Demo) DemoChanged?.Invoke();
    }
}
