using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The till's counterpart of <see cref="TabletIdentityGuard"/>: when the service refuses this
/// till's terminal sign-in or its device licence, the session is dropped and the till goes back
/// to its start page, which pairs or signs it in again.
/// </summary>
public class TillIdentityGuard : ComponentBase, IDisposable
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    protected override void OnInitialized()
    {
        Api.TerminalLoginRefused += OnLoginRefused;
        Api.DeviceLicenceRefused += OnLicenceRefused;
    }

    private void OnLoginRefused() => Leave("The POS service no longer accepts this till. Pair it again.");

    private void OnLicenceRefused(string why) => Leave(why);

    private void Leave(string why)
    {
        // A tablet has its own guard; only a till session is ended here.
        if (!Till.IsTill || Session.IsTablet) return;
        // Raised from the API's call path, off the renderer's thread.
        _ = InvokeAsync(() =>
        {
            Session.Logout();
            Snackbar.Add(why, Severity.Error);
            Nav.NavigateTo("till", forceLoad: false, replace: true);
        });
    }

    public void Dispose()
    {
        Api.TerminalLoginRefused -= OnLoginRefused;
        Api.DeviceLicenceRefused -= OnLicenceRefused;
    }
}
