using JalsaLix.Waiter.Shared.Services;
using Velopack;
using Velopack.Locators;

namespace JalsaLix.Waiter.App;

/// <summary>
/// What an installed till does about its installation: its shortcuts and its start at logon, and
/// its self-update from the venue service after a sign-in (ServiceUpdateSource), applied by the
/// one copy on the PC that updates (TillScreen.Updater) once nothing blocks it.
/// </summary>
public static class TillUpdater
{
    /// <summary>The Velopack package id of the till's installer.</summary>
    public const string PackageId = "JalsaLix.Till";

    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    private static readonly string AppVersion = typeof(TillUpdater).Assembly.GetName().Version?.ToString(3) ?? "?";

    private static int _checking;

    /// <summary>This copy runs from the till's installation (not from a build folder).</summary>
    public static bool InstalledAsTill
    {
        get
        {
            try
            {
                return VelopackLocator.IsCurrentSet
                    && VelopackLocator.Current.CurrentlyInstalledVersion is not null
                    && string.Equals(VelopackLocator.Current.AppId, PackageId, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>A till start: the role shortcuts, and the start at logon as the policy says.</summary>
    public static void OnTillStart()
    {
        if (!InstalledAsTill)
        {
            return;
        }
        TillShortcuts.EnsureBase(AppVersion);
        bool starts = TillScreen.IsRole
            || TillCopiesPolicy.PlainStartsAtLogon(true, TillHost.PairingIn(TillHost.Home) != null, TillScreen.AnyRolePaired())
                == TillCopiesPolicy.PlainAtLogon.Starts;
        if (starts)
        {
            SetRunAtLogon();
        }
        else
        {
            RemoveRunAtLogon();
        }
    }

    /// <summary>A web start on an installed till PC keeps the role shortcuts there.</summary>
    public static void OnWebStart()
    {
        if (InstalledAsTill)
        {
            TillShortcuts.EnsureBase(AppVersion);
        }
    }

    /// <summary>This copy no longer starts when the Windows user signs in.</summary>
    public static void RemoveRunAtLogon()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }
        try
        {
            using var run = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
            run?.DeleteValue(TillScreen.RunValueName, throwOnMissingValue: false);
        }
        catch (Exception ex)
        {
            TillHost.Log("Could not stop the start at logon: " + ex.Message);
        }
    }

    /// <summary>A forgotten pairing: the copy no longer starts at logon, and a numbered copy's shortcuts go.</summary>
    public static void OnPairingForgotten()
    {
        RemoveRunAtLogon();
        if (TillScreen.Name is { } name)
        {
            TillShortcuts.RemoveCopy(name);
        }
    }

    /// <summary>
    /// After a sign-in: asks the service for a newer till, fetches it, closes the other copies and
    /// restarts into it. Only an installed till's updating copy does this, one check at a time, and
    /// not while <see cref="IUpdateHost.UpdateBlocker"/> says no.
    /// </summary>
    public static async Task OnSignedInAsync(JalsaLixApi api, IUpdateHost host)
    {
        if (!InstalledAsTill || !TillScreen.IsUpdater || Interlocked.Exchange(ref _checking, 1) == 1)
        {
            return;
        }
        try
        {
            var manager = new UpdateManager(new ServiceUpdateSource(api, () => AppVersion, () => host.ViaInternet, () => host.FollowsRollback));
            var update = await manager.CheckForUpdatesAsync();
            if (update is null)
            {
                return;
            }
            var version = update.TargetFullRelease.Version;
            if (host.UpdateBlocker() is { } waiting)
            {
                TillHost.Log($"Update to {version} waits: {waiting}");
                return;
            }
            await manager.DownloadUpdatesAsync(update);
            if (host.UpdateBlocker() is { } late)
            {
                TillHost.Log($"Update to {version} fetched; it waits: {late}");
                return;
            }
            await host.StopWorkerForUpdateAsync(TimeSpan.FromSeconds(30));
            try
            {
                await TillPipes.CloseSiblingsAsync(TimeSpan.FromSeconds(30));
                TillHost.Log($"Updating to {version}: JalsaLix Till restarts");
                manager.ApplyUpdatesAndRestart(update.TargetFullRelease, Environment.GetCommandLineArgs().Skip(1).ToArray());
            }
            catch
            {
                host.ResumeWorker();
                throw;
            }
        }
        catch (Exception ex)
        {
            TillHost.Log("Update: " + ex.Message);
        }
        finally
        {
            Interlocked.Exchange(ref _checking, 0);
        }
    }

    /// <summary>This copy starts when the Windows user signs in, with its own screen name.</summary>
    private static void SetRunAtLogon()
    {
        if (!OperatingSystem.IsWindows() || Environment.ProcessPath is not { } exe)
        {
            return;
        }
        try
        {
            using var run = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RunKey);
            run.SetValue(TillScreen.RunValueName, $"\"{exe}\" " + (TillScreen.IsRole ? TillScreen.PipeArgs : "--till"));
        }
        catch (Exception ex)
        {
            TillHost.Log("Could not set the start at logon: " + ex.Message);
        }
    }
}
