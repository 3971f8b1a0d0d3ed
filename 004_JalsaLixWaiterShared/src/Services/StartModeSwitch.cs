using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Turns a till or tablet into the plain Back Office and Reports app (the web mode), after asking.
/// The pairing stays, so the device can be switched back.
/// </summary>
public static class StartModeSwitch
{
    /// <summary>
    /// Asks, then switches; null when switched or when the person changed their mind, else why the
    /// device cannot switch.
    /// </summary>
    public static async Task<string?> ToWebAsync(IAppStartMode mode, ITillShell till, WaiterSession session,
        IDialogService dialogs, ITabletShell tablet)
    {
        if (!mode.CanChoose) return "This device stays on its screen: it cannot switch to Back Office and Reports.";
        var device = tablet.Title ?? (till.IsTill ? "the till" : "this device");
        if (await PosDialogs.ConfirmAsync(dialogs, till, "Back Office and Reports",
                $"Use this device for Back Office and Reports over the internet? It stops working as {device} until it is switched back; the pairing is kept.") != true)
            return null;
        try
        {
            await mode.SwitchAsync(false);
        }
        catch (InvalidOperationException ex)
        {
            // The device refuses the switch (a kiosk or a screen role) and says why.
            return ex.Message;
        }
        // The device's own sign-in ends; the web mode signs in with an account.
        session.Logout();
        return null;
    }
}
