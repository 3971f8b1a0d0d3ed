using Velopack.Windows;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Gives each screen role its own installed, taskbar-pinnable shortcut.
/// Every shortcut starts the same till with "--screen &lt;role&gt;" and carries
/// its own AppUserModelID, so each role pins and groups as a separate
/// taskbar button.
/// </summary>
public static class TillShortcuts
{
    /// <summary>Mutex that serialises shortcut writes between till processes.</summary>
    private const string WriterMutex = "Local\\JalsaLix.Till.Shortcuts";

    /// <summary>The folders the shortcuts live in: the Start menu's Programs
    /// folder and the Desktop. A moved home gets its links under
    /// Home\links\Programs and Home\links\Desktop instead.</summary>
    private static IEnumerable<string> Folders()
    {
        if (TillHost.HomeMoved)
        {
            foreach (var sub in new[] { "Programs", "Desktop" })
            {
                var folder = Path.Combine(TillHost.Home, "links", sub);
                // The moved-home folders may not exist yet, so they are created before use; the
                // callers then find them present.
                Directory.CreateDirectory(folder);
                yield return folder;
            }
            // A moved home never also writes into the real Start menu or Desktop.
            yield break;
        }
        yield return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        yield return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    }

    /// <summary>pos / kds / backoffice — the base roles, always written as a
    /// full set.</summary>
    private static readonly string[] Base = ["pos", "kds", "backoffice"];

    /// <summary>The shortcut file of a role, named after the screen's title.</summary>
    private static string LinkPath(string folder, string name) =>
        Path.Combine(folder, TillScreen.TitleOf(name) + ".lnk");

    /// <summary>Write the base links once for this version. A marker file
    /// carrying the version records that the links were written; without it
    /// the three role links are written into every folder.</summary>
    public static void EnsureBase(string version)
    {
        string marker;
        try
        {
            // The marker name carries the version, so each new version writes the base links once
            // more. Any failure to check it skips the write for this start.
            marker = Path.Combine(TillHost.Home, "shortcuts-" + version + ".ok");
            if (File.Exists(marker)) return;
        }
        catch { return; }

        // STA background thread: the shell link COM objects need it and it
        // keeps the work off the UI thread.
        var thread = new Thread(() =>
        {
            try
            {
                var exe = Environment.ProcessPath;
                if (exe is null) return;
                using var writer = new Mutex(false, WriterMutex);
                var owns = false;
                // Another till process may be writing right now; off the UI
                // thread, so the wait is free.
                try { owns = writer.WaitOne(TimeSpan.FromSeconds(30)); } catch (AbandonedMutexException) { owns = true; }
                try
                {
                    // Checked again under the mutex: another till process may have written the
                    // links and the marker while this one waited, so the second check avoids a
                    // duplicate write.
                    if (File.Exists(marker)) return;
                    var wrote = 0;
                    foreach (var folder in Folders())
                    {
                        // A folder that is empty or absent is skipped, so on a machine without a
                        // Desktop only the Start menu links are written.
                        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                        foreach (var name in Base)
                        {
                            WriteLink(folder, name, exe);
                            wrote++;
                        }
                    }
                    // The marker is written only after every folder has been handled; an exception
                    // before this leaves no marker, so the next start tries again.
                    File.WriteAllText(marker, DateTime.UtcNow.ToString("o"));
                    TillHost.Log($"Shortcuts: {wrote} role shortcuts written (Start menu + Desktop) for {version}");
                }
                finally { if (owns) writer.ReleaseMutex(); }
            }
            catch (Exception ex) { TillHost.Log("Could not write the role shortcuts: " + ex.Message); }
        }) { IsBackground = true, Name = "TillShortcuts" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>One .lnk pointing at the running exe with the role's
    /// --screen argument, icon and title.</summary>
    private static void WriteLink(string folder, string name, string exe)
    {
        // Falls back to the app's base directory when the exe path has no directory part.
        var dir = Path.GetDirectoryName(exe) ?? AppContext.BaseDirectory;
        var ico = Path.Combine(AppContext.BaseDirectory, "JalsaLix_Till.ico");
        // Without the icon file beside the app, the exe's own icon is used.
        if (!File.Exists(ico)) ico = exe;
        using var link = new ShellLink
        {
            Target = exe,
            Arguments = "--screen " + name,
            WorkingDirectory = dir,
            IconPath = ico,
            Description = TillScreen.TitleOf(name)
        };
        // Its own AppUserModelID per role, so each role pins and groups as a
        // separate taskbar button.
        link.SetAppUserModelId("JalsaLix.Till." + name);
        link.Save(LinkPath(folder, name));
    }

    /// <summary>Write the shortcuts of a user copy of a screen into every
    /// folder. Only an installed till writes them. Returns a user-facing
    /// failure, null on success.</summary>
    public static async Task<string?> EnsureCopy(string name)
    {
        if (!TillUpdater.InstalledAsTill)
        {
            TillHost.Log("Shortcuts: not installed, none written for " + TillScreen.TitleOf(name));
            // Not being installed is not a failure: null is returned so the caller shows no error.
            return null;
        }

        // Continuations run asynchronously so the awaiting code does not resume on the STA worker
        // thread.
        var done = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try
            {
                var exe = Environment.ProcessPath;
                if (exe is null) { done.TrySetResult("the app's path is unknown"); return; }
                using var writer = new Mutex(false, WriterMutex);
                var owns = false;
                // Bounded wait: when it runs out the writes proceed unlocked.
                try { owns = writer.WaitOne(TimeSpan.FromSeconds(10)); }
                catch (AbandonedMutexException) { owns = true; }
                try
                {
                    foreach (var folder in Folders())
                    {
                        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                        WriteLink(folder, name, exe);
                    }
                }
                finally { if (owns) writer.ReleaseMutex(); }
                TillHost.Log("Shortcuts: " + TillScreen.TitleOf(name) + " written (Start menu + Desktop)");
                done.TrySetResult(null);
            }
            catch (Exception ex)
            {
                TillHost.Log("Could not write the shortcuts for " + TillScreen.TitleOf(name) + ": " + ex.Message);
                done.TrySetResult(ex.Message);
            }
        }) { IsBackground = true, Name = "TillShortcuts" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        try
        {
            // The caller stops waiting after 10 seconds, but the thread keeps running and may
            // still write the links later; its late result is dropped by TrySetResult.
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }
        catch (TimeoutException)
        {
            return "the shortcuts are taking too long to write";
        }
    }

    /// <summary>Drop a user copy's own shortcuts. Base role links can never go.</summary>
    public static void RemoveCopy(string name)
    {
        // Never the base roles — only copies (pos2, kds3, …) carry digits and
        // get a shortcut of their own.
        if (!name.Any(char.IsDigit)) return;
        var removed = 0;
        foreach (var folder in Folders())
        {
            try
            {
                var path = LinkPath(folder, name);
                // A missing link is skipped without counting, so removed counts only real
                // deletions and the log line appears only when something went.
                if (!File.Exists(path)) continue;
                File.Delete(path);
                removed++;
            }
            catch (Exception ex) { TillHost.Log("Could not remove the shortcut of " + TillScreen.TitleOf(name) + ": " + ex.Message); }
        }
        if (removed > 0) TillHost.Log($"Shortcuts: {TillScreen.TitleOf(name)} removed ({removed})");
    }

    /// <summary>Remove every role's and copy's shortcuts from all folders,
    /// quietly skipping any that cannot be deleted.</summary>
    public static void RemoveAll()
    {
        foreach (var folder in Folders())
        {
            // Unlike the writers this does not check that the folder exists; a missing one just
            // finds no files.
            if (string.IsNullOrEmpty(folder)) continue;
            foreach (var name in TillScreen.AllRoleCopyNames())
            {
                try
                {
                    var path = LinkPath(folder, name);
                    if (File.Exists(path)) File.Delete(path);
                }
                catch { }
            }
        }
    }
}
