using JalsaLix.Waiter.Shared.Services;
using Microsoft.Extensions.DependencyInjection;

namespace JalsaLix.Waiter.App;

/// <summary>
/// This MAUI app is one area in three places: the till, the waiter's web app on her phone, and the Back Office
/// that lives on the till only in venues where she does not use the till for payments. Three webviews of one
/// cashier front, one copy, switchable (one codebase, three projections): the saved mode opens on
/// launch, and the role choice is the ToolBar switch that sits next to the devices icon wherever Back Office
/// lives. Kiosks and screen roles stay on their screen.
/// </summary>
public sealed class WindowsAppStartMode : IAppStartMode
{
    private readonly IServiceProvider _services;

    public WindowsAppStartMode(IServiceProvider services) => _services = services;

    /// Asking unless the user has already answered this launch with an explicit switch.
    public bool Asking { get; private set; } = MauiProgram.AskMode;

    /// On the till PC or an ordinary tablet; kiosks and screen roles stay put.
    public bool CanChoose => !TillScreen.IsRole && !TillKiosk.On;

    /// The venue switch exists on a till backoffice PC or an ordinary till PC (POS on a tablet
    /// included); kiosks and screen roles stay on their screen.
    public bool CanUseVenue => (!TillScreen.IsRole || TillScreen.IsBackOffice) && !TillKiosk.On;

    public bool RunningAsTill => MauiProgram.DeviceMode;
    /// This PC's till name, empty off a till: the switch reads Back Office <till>.
    public string PairedTitle => TillHost.SavedDeviceTitle;
    /// The pairing is a TABLET's (the till diamond on the till tile).
    public bool PairedAsTablet => TillHost.SavedTabletPairing;

    /// <summary>
    /// Returns true only when a relaunch was started; false means this process already runs the
    /// chosen mode and only the saved choice changed.
    /// </summary>
    public async Task<bool> SwitchAsync(bool till)
    {
        if (TillScreen.IsRole)
        {
            throw new InvalidOperationException("This copy is this PC's " + TillScreen.LabelOf(TillScreen.Name) + " screen: it cannot switch.");
        }

        if (TillKiosk.On && !till)
        {
            throw new InvalidOperationException("This till is a kiosk (Back Office > Devices > Terminal Options): it stays the till.");
        }

        var mode = till ? StartMode.Till : StartMode.Web;
        // Same mode as this process: saving the choice and clearing Asking is all there is to do,
        // with no relaunch.
        if (till == RunningAsTill)
        {
            AppStartMode.Save(mode);
            Asking = false;
            return false;
        }

        if (RunningAsTill)
        {
            // GetService can return null when no TillHost is registered; the null-coalescing keeps
            // the await valid in that case.
            await (_services.GetService<TillHost>()?.LeaveAsync() ?? Task.CompletedTask);
        }

        // Relaunch comes after LeaveAsync so the till's locks are gone before the new copy starts.
        AppStartMode.Relaunch(mode);
        return true;
    }

    /// The venue this ordinary tablet serves only by being granted the service's URL (`-venue`): switching lands
    /// in that venue; a tablet without a grant has no service to switch to.
    public string VenueService => MauiProgram.VenueService;

    public Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default)
        => ServiceFinder.FindAsync(_services.GetRequiredService<JalsaLixApi>(), AppStartMode.Venue?.Url, ct);

    public async Task UseVenueAsync(FoundService venue)
    {
        // The kiosk check runs before CanUseVenue so a kiosk gets the kiosk message, not the
        // screen one.
        if (TillKiosk.On)
        {
            throw new InvalidOperationException("This till is a kiosk (Back Office > Devices > Terminal Options): it stays the till.");
        }

        if (!CanUseVenue)
        {
            throw new InvalidOperationException("This copy is this PC's " + TillScreen.LabelOf(TillScreen.Name) + " screen: it cannot switch.");
        }

        if (RunningAsTill)
        {
            // The till process's locks go before the venue's webview opens the same folder's stores.
            await (_services.GetService<TillHost>()?.LeaveAsync() ?? Task.CompletedTask);
        }

        // A venue always opens as Web; StartMode.Till is never relaunched with a venue.
        AppStartMode.Relaunch(StartMode.Web, venue);
    }
}
