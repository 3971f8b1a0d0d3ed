using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// A person's sign-in at the selected site, with a PIN or a user name and password, then back to
/// the page that sent them here (<c>login?returnUrl=…</c>). On a till or tablet the person becomes
/// its operator and goes back to the floor; anywhere else the app works as them, by default in the
/// back office. With no site chosen yet, the site list comes first.
/// </summary>
public partial class Login
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;

    /// <summary>The page to go back to; only a page of the app's own is followed (<see cref="SignInReturn.ReturnPath"/>).</summary>
    [SupplyParameterFromQuery] public string? ReturnUrl { get; set; }

    private bool _usePassword, _busy;
    private string? _pin, _userName, _password, _error;

    /// <summary>A till or tablet signed in as itself: whoever signs in here works on it.</summary>
    private bool AtDevice => Session.IsTill || Session.IsTablet;

    private bool Complete => _usePassword
        ? !string.IsNullOrWhiteSpace(_userName) && !string.IsNullOrEmpty(_password)
        : !string.IsNullOrWhiteSpace(_pin);

    protected override void OnInitialized()
    {
        // The sign-in is at a site's service: without one, the site is chosen first and the
        // site list sends back here.
        if (!Api.IsSiteSelected)
            Nav.NavigateTo("sites" + ReturnQuery, replace: true);
    }

    private string ReturnQuery => SignInReturn.ReturnPath(ReturnUrl) is { } back ? "?returnUrl=" + Uri.EscapeDataString(back) : "";

    private void SwitchForm()
    {
        _usePassword = !_usePassword;
        _error = null;
    }

    private void OtherSite() => Nav.NavigateTo("sites" + ReturnQuery);

    private async Task SignInAsync()
    {
        if (_busy || !Complete)
            return;
        _busy = true;
        _error = null;
        try
        {
            var r = _usePassword
                ? await Session.PasswordSignInAsync(_userName!.Trim(), _password!)
                : await Session.PinSignInAsync(_pin!.Trim());
            if (!r.Success)
            {
                // The service's own wording, e.g. "Wrong PIN."; the secret is cleared for the next try.
                _error = r.Error;
                _pin = _password = null;
                return;
            }
        }
        catch (Exception ex)
        {
            _error = "Could not sign in: " + ex.Message;
            return;
        }
        finally
        {
            _busy = false;
        }
        // replace: Back from the page does not come back to the sign-in.
        Nav.NavigateTo(SignInReturn.ReturnPath(ReturnUrl) ?? (AtDevice ? "pos/restaurant" : "backoffice"), replace: true);
    }
}
