using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Drops this tablet's session when the service reports its identity is refused: logs out and goes back to the tablet page.
/// </summary>
public partial class TabletIdentityGuard : ComponentBase, IDisposable
{
    protected override void OnInitialized()
    {
        Tablet.IdentityRefused += OnIdentityRefused;
    }

    private void OnIdentityRefused()
    {
        // The event may be raised off the renderer's thread, so logout and navigation are
        // marshalled onto it.
        InvokeAsync(() =>
        {
            Session.Logout();
            // Replaces the history entry so going back does not return to the refused session's
            // page.
            Nav.NavigateTo("tablet", forceLoad: false, replace: true);
        });
    }

    public void Dispose()
    {
        Tablet.IdentityRefused -= OnIdentityRefused;
    }
}
