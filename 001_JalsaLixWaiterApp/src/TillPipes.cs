using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.App;

/// <summary>
/// How the copies of the till on one PC find and talk to one another. Each copy
/// listens on a pipe whose name carries the arguments it was started with, so
/// finding the copies already open means matching names against the system's
/// list of pipes, and connecting to a copy's pipe asks that copy to close.
/// </summary>
public static class TillPipes
{
    /// <summary>
    /// Pipe names are listed by enumerating this directory as if it held files, which is why
    /// FindFirstFileW is used rather than a pipe API.
    /// </summary>
    const string PipeDir = @"\\.\pipe\";
    const string Prefix = "JalsaLix.Till [";
    const string Suffix = "] {";
    const string ShutdownSuffix = " shutdown";

    [DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern nint FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool FindNextFileW(nint hFindFile, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
    static extern bool FindClose(nint hFindFile);

    static readonly nint InvalidHandle = -1;

    /// <summary>
    /// Group 1 captures everything between the brackets, so arguments containing spaces such as
    /// "--screen kds2" come back whole; a pipe missing the guid or the " shutdown" tail is not a
    /// sibling.
    /// </summary>
    static readonly Regex ArgsPattern = new(@"^JalsaLix\.Till \[(.+)\] \{[0-9a-fA-F-]+\} shutdown$",
                                            RegexOptions.CultureInvariant);

    /// <summary>The name of the pipe this copy listens on for a request to close.</summary>
    static string _own;

    /// <summary>How long a copy may keep saying it is busy before it is no longer
    /// treated as busy.</summary>
    internal static readonly TimeSpan BusyCap = ReadBusyCap();
    static TimeSpan ReadBusyCap()
    {
        return TimeSpan.FromHours(24);
    }

    static readonly Dictionary<string, DateTime> BusySince = new();

    sealed class RelaunchFile
    {
        public DateTime utc { get; set; }
        public string by { get; set; }
        public List<string> args { get; set; }
    }

    static string RelaunchPath => Path.Combine(TillHost.Home, "relaunch.json");

    /// <summary>Opens this copy's shutdown pipe: a copy applying an update connects
    /// to it, and this copy then exits.</summary>
    public static void StartShutdownServer(Func<Task> exit)
    {
        // A second call keeps the first pipe, so one copy never listens on two names.
        if (_own != null) return;
        // The guid keeps two copies started with the same arguments from clashing on one pipe
        // name; the doubled braces print as literal braces around it.
        _own = $"{Prefix}{TillScreen.PipeArgs}] {{{Guid.NewGuid()}}}{ShutdownSuffix}";
        string name = _own;

        _ = Task.Run(async () =>
        {
            try
            {
                // One instance only: the first connection is the request to close, and nothing is
                // read from it.
                using var server = new System.IO.Pipes.NamedPipeServerStream(name,
                    System.IO.Pipes.PipeDirection.In, 1, System.IO.Pipes.PipeTransmissionMode.Byte,
                    System.IO.Pipes.PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync();
                TillHost.Log("Closing: " + TillScreen.UpdaterTitle + " applies an update");
                // Any failure is logged and swallowed, so a broken pipe leaves this copy running
                // rather than ending it.
                await exit();
            }
            catch (Exception ex) { TillHost.Log("Shutdown pipe: " + ex.Message); }
        });
    }

    // Names are parsed out of the pipes the copies listen on: "JalsaLix.Till
    // [--screen pos] {guid} shutdown".

    /// <summary>The sibling copies open on this PC, as their pipe name and the
    /// arguments each was started with.</summary>
    public static List<(string Pipe, string Args)> Siblings()
    {
        var list = new List<(string, string)>();
        try
        {
            foreach (string p in PipeNames())
            {
                // Our own pipe matches the pattern too, and without this check a copy would ask
                // itself to close.
                if (p == _own) continue;                    // our own
                Match m = ArgsPattern.Match(p);
                if (m.Success) list.Add((p, m.Groups[1].Value));
            }
        }
        catch (Exception ex) { TillHost.Log("Pipes: " + ex.Message); }
        return list;
    }

    static IEnumerable<string> PipeNames()
    {
        var names = new List<string>();
        // An invalid handle means no pipes could be listed, which reads the same as no siblings.
        nint handle = FindFirstFileW(PipeDir + "*", out WIN32_FIND_DATA data);
        if (handle == InvalidHandle) return names;
        try
        {
            do
            {
                // The prefix filter is ordinal and case-sensitive, matching how names are built in
                // StartShutdownServer.
                if (data.cFileName.StartsWith(Prefix, StringComparison.Ordinal)) names.Add(data.cFileName);
            } while (FindNextFileW(handle, out data));
        }
        finally { FindClose(handle); }
        return names;
    }

    /// <summary>
    /// Busy is counted from the first report, not the latest; a copy that reports busy without a
    /// break for BusyCap, e.g. 24 hours, stops counting as busy. Clearing the flag forgets the
    /// start time.
    /// </summary>
    static bool StillBusy(string name, bool set, DateTime now)
    {
        if (!set)
        {
            BusySince.Remove(name);
            return false;
        }
        if (!BusySince.TryGetValue(name, out DateTime since)) BusySince[name] = since = now;
        return now - since < BusyCap;
    }

    static string Describe(string args)
    {
        // "--screen kds" names a screen; "-" is a copy started without one.
        Match m = Regex.Match(args, @"^--screen\s+(\S+)$", RegexOptions.IgnoreCase);
        // A screen name gives its title, any other argument string is quoted as given, and "-"
        // gives the plain name.
        return m.Success ? TillScreen.TitleOf(m.Groups[1].Value.ToLowerInvariant())
             : args != "-" ? "the copy started with " + args
             : TillScreen.PlainRunValueName;
    }

    public static async Task CloseSiblingsAsync(TimeSpan wait)
    {
        List<(string Pipe, string Args)> open = Siblings();
        if (open.Count == 0) return;

        // Written before they are asked, because asking is what closes them, and
        // there is nobody left alive to remember which ones they were.
        try
        {
            File.WriteAllText(RelaunchPath, JsonSerializer.Serialize(new RelaunchFile
            {
                utc = DateTime.UtcNow,
                by = TillScreen.Name ?? "-",
                args = open.Select(s => s.Args).Distinct().ToList(),
            }, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex) { TillHost.Log("Could not write relaunch.json: " + ex.Message); }

        foreach (var (pipe, args) in open)
            {
            TillHost.Log("Closing " + Describe(args) + " for the update");
            try
            {
                using var c = new System.IO.Pipes.NamedPipeClientStream(".", pipe,
                    System.IO.Pipes.PipeDirection.Out);
                // Connecting is the whole request; a copy that does not accept within 2000 ms is
                // logged and the loop moves on to the next.
                await c.ConnectAsync(2000);
            }
            catch (Exception ex) { TillHost.Log("Could not reach " + Describe(args) + ": " + ex.Message); }
        }

        DateTime until = DateTime.UtcNow + wait;
        while (DateTime.UtcNow < until && Siblings().Count > 0) await Task.Delay(250);

        int still = Siblings().Count;
        TillHost.Log(still == 0 ? "The other copies closed"
                                : $"{still} other copies still open: the update stops them");
    }

    /// <summary>How old the relaunch file may be before it is no longer acted on.</summary>
    static readonly TimeSpan RelaunchWindow = TimeSpan.FromMinutes(10);

    /// <summary>How long the relaunch file is left for the copy that wrote it before
    /// another copy takes it over.</summary>
    static readonly TimeSpan TakeOverAfter = TimeSpan.FromMinutes(2);

    /// <summary>After an update, reopen the other copies: they were closed for it.
    ///
    /// Reads the file CloseSiblingsAsync wrote rather than the pipe names, because
    /// by now there are no pipes left to read. Removes the file so nothing later
    /// acts on it again, and checks it is fresh so a stale one from a run that never
    /// finished does not restart old copies.
    ///
    /// The file is for the copy that wrote it; another copy leaves it alone until
    /// it has sat unconsumed past TakeOverAfter, and then takes it over.</summary>
    public static void RelaunchSiblings()
    {
        try
        {
            if (!File.Exists(RelaunchPath)) return;
            RelaunchFile f;
            try { f = JsonSerializer.Deserialize<RelaunchFile>(File.ReadAllText(RelaunchPath)); }
            catch { f = null; }                              // unreadable: removed below
            string us = TillScreen.Name ?? "-";
            // A file from another copy under TakeOverAfter old is left for that copy; past that,
            // or when unreadable or unsigned, this copy takes it.
            if (f?.by is { } by && by != us && DateTime.UtcNow - f.utc < TakeOverAfter)
                return;                                      // someone else's restart, and it has not come for it yet
            // Deleted before the age check, so a stale file is removed as well as ignored.
            try { File.Delete(RelaunchPath); } catch { }
            if (f?.args == null || DateTime.UtcNow - f.utc > RelaunchWindow) return;

            string exe = Environment.ProcessPath;
            if (exe == null) return;

            foreach (string a in f.args)
            {
                // "-" is the copy started without --screen, which has none to give back.
                string name = a == "-" ? null :
                              Regex.Match(a, @"^--screen\s+(\S+)$", RegexOptions.IgnoreCase) is { Success: true } m
                                  ? m.Groups[1].Value.ToLowerInvariant()
                                  : null;
                // An entry that is neither "-" nor a plain "--screen name" is skipped rather than
                // guessed at.
                if (a != "-" && name == null) continue;
                // For the plain entry, name is null, so this skips it when this copy has no screen
                // name either.
                if (name == TillScreen.Name) continue;          // we are that copy
                if (TillScreen.IsRunning(name)) continue;       // already open

                var psi = new System.Diagnostics.ProcessStartInfo(exe) { UseShellExecute = false };
                // The plain copy is restarted with "--till", not with no arguments.
                if (name == null) psi.ArgumentList.Add("--till");
                else { psi.ArgumentList.Add(TillScreen.Arg); psi.ArgumentList.Add(name); }
                System.Diagnostics.Process.Start(psi);
                TillHost.Log("Restarted " + TillScreen.TitleOrPlain(name) + " after the update");
            }
        }
        catch (Exception ex) { TillHost.Log("Could not restart the other copies: " + ex.Message); }
    }

    // Set while this copy says it is busy; named after the screen, so the updater
    // can open it by name.
    static EventWaitHandle _busy;

    /// <summary>Publishes whether this copy is busy, where the updater can ask.</summary>
    public static void StartBusyLoop(Func<bool> busy)
    {
        if (_busy != null || TillScreen.Name == null) return;
        try
        {
            _busy = new EventWaitHandle(false, EventResetMode.ManualReset, TillScreen.BusyEventNameOf(TillScreen.Name));
            // Reset because an event of that name may already exist, set, from an earlier copy.
            _busy.Reset();
        }
        catch (Exception ex) { TillHost.Log("Busy event: " + ex.Message); return; }

        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    bool isBusy;
                    // A failing busy check counts as busy, so an updater never takes an unanswered
                    // question as leave to close it.
                    try { isBusy = busy(); }
                    catch { isBusy = true; }               // cannot ask: say so, the
                                                           // question is "is it safe"
                    if (isBusy) _busy.Set(); else _busy.Reset();
                }
                catch { }
                // The flag is refreshed once a second; a read may lag the real state by up to that
                // long.
                await Task.Delay(1000);
            }
        });
    }

    /// <summary>
    /// Field order and the 260- and 14-character buffers must match the Windows layout, or names
    /// are read from the wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
