using System.Diagnostics;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Adding another screen copy on a Windows PC. 25.02.2026
/// </summary>
public sealed class WindowsTillCopies : ITillCopies
{
    /// <summary>
    /// Only a POS or KDS role can spawn further copies.
    /// </summary>
    public bool CanAdd => TillScreen.Role is TillRole.Pos or TillRole.Kds;

    /// <summary>Starts another copy of this PC's screens in its own window and names it.</summary>
    public async Task<(bool Ok, string Code)> AddAsync()
    {
        try
        {
            if (!CanAdd) return (false, "Only a POS or KDS copy can add another screen.");

            var name = TillScreen.NextFreeNumbered();
            // NextFreeNumbered returns null once the numbered copies are all in use, and the
            // message counts nine.
            if (name is null) return (false, "This PC already has nine " + TillScreen.CopyRole + " screens.");

            var exe = Environment.ProcessPath;
            if (exe is null) return (false, "The app's path is unknown.");

            // The copy's shortcuts are written before it is started.
            var shortcutError = await TillShortcuts.EnsureCopy(name);

            // The new process gets the copy's name through the --screen argument.
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false, ArgumentList = { "--screen", name } });
            TillHost.Log("Add another screen: " + TillScreen.TitleOf(name) + " started");

            var done = TillScreen.TitleOf(name) + " opened in its own window: pair it there.";
            // A shortcut failure does not stop the copy: it still counts as done, and the error is
            // appended.
            return (true, shortcutError is null ? done : done + " Its shortcuts could not be written: " + shortcutError);
        }
        catch (Exception ex)
        {
            TillHost.Log("Add another screen: " + ex.Message);
            return (false, "Could not start another screen: " + ex.Message);
        }
    }

    /// <summary>
    /// Passes a forgotten pairing on to the updater.
    /// </summary>
    public void PairingForgotten() => TillUpdater.OnPairingForgotten();
}
