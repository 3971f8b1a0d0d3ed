using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

// "Forget this device" from the sign-in screen: a manager's PIN is asked for first, then the
// tablet is asked to forget its pairing.
public static class TabletForget
{
    public static string PinMessage(ITabletShell tablet) =>
        "A manager's PIN forgets " + tablet.Title +
        ": it then needs a new code from Back Office > POS Terminals.";

    // true = the pairing was removed; false = the manager walked away or the PIN was refused.
    public static async Task<bool> RunAsync(
        ITabletShell tablet, Func<string, Task<string?>> askPin,
        ISnackbar snackbar, NavigationManager nav)
    {
        var pin = await askPin(PinMessage(tablet));
        // Cancel or a blank PIN never reaches the tablet, and nothing is shown.
        if (string.IsNullOrWhiteSpace(pin))
        {
            return false;
        }

        string? error;
        try
        {
            error = await tablet.ForgetAsync(pin);
        }
        catch (Exception ex)
        {
            // A thrown error is shown like a refusal, so the caller only ever sees false.
            error = ex.Message;
        }
        if (error is not null)
        {
            snackbar.Add(error, Severity.Warning);
            return false;
        }
        snackbar.Add("This tablet is no longer paired.", Severity.Info);
        // replace keeps the signed-in page out of back history.
        nav.NavigateTo("tablet", replace: true);
        return true;
    }
}
