using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Signing a person out of this app (not a till or tablet, which only end their operator's
/// session, see <see cref="TillSignOut"/>): the POS sign-in ends, the site switch is forgotten,
/// the directory sign-in goes too when asked, and the app returns to its sign-in page.
/// </summary>
public static class AccountSignOut
{
    /// <param name="wasLocal">The app runs on the venue's own host, whose sign-in is the local
    /// login page rather than the directory sign-in.</param>
    /// <param name="rerunLan">Start the app again, so it finds out afresh whether the site is on
    /// the local network.</param>
    /// <param name="keepDevice">Keep the directory's "keep this device" sign-in; false forgets it
    /// with the rest of the directory sign-in.</param>
    /// <param name="signOutCloud">Also sign out of the directory.</param>
    public static Task RunAsync(NavigationManager nav, WaiterSession session, DirectorySession dir,
        DirectorySitesService dirSites, SiteSwitch siteSwitch, bool wasLocal,
        bool rerunLan = false, bool keepDevice = true, bool signOutCloud = false)
    {
        session.Logout();
        siteSwitch.Reset();
        // Forgetting the device means the directory sign-in it kept goes as well.
        if (signOutCloud || !keepDevice) dir.Clear();
        // A full load starts the app from the top, where the local-network check runs.
        nav.NavigateTo(wasLocal ? "login" : "signin", forceLoad: rerunLan, replace: true);
        return Task.CompletedTask;
    }
}
