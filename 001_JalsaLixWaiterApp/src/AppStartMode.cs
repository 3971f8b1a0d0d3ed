using System.Diagnostics;
using System.Text.Json;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>What this program is for. Never both: it is a till, or a phone.</summary>
public enum StartMode { Ask, Till, BackOffice, Web }

/// <summary>
/// Decides and remembers the start mode, and restarts the program in another mode.
/// </summary>
public static class AppStartMode
{
    /// <summary>Command line first, then the saved choice, then how the PC
    /// was installed.</summary>
    public static StartMode Resolve() => Resolve(Environment.GetCommandLineArgs(), TillHost.Folder);

    /// <summary><see cref="Resolve()"/> for a given command line and folder.</summary>
    internal static StartMode Resolve(string[] args, string folder)
    {
        // --choose is tested first, so it wins over every other flag, the environment variable and
        // the saved choice.
        if (HasArg("--choose", args)) return StartMode.Ask;
        if (HasArg("--waiter", args) || HasArg("--web", args)) return StartMode.Web;
        // JALSALIX_TILL has to be exactly "1"; any other value is ignored.
        if (HasArg("--till", args) || Environment.GetEnvironmentVariable("JALSALIX_TILL") == "1")
            return StartMode.Till;

        // With no flags, the choice saved in start.json is what it goes on as.
        var saved = SavedIn(folder);
        if (saved is not null) return saved.Value;

        // A pairing written by a till built before start.json existed
        if (TillHost.DevicePairingIn(folder) != null) return StartMode.Till;

        // A PC installed as a till asks; anything else is the web app.
        if (TillUpdater.InstalledAsTill) return StartMode.Ask;
        // A PC not installed as a till, with nothing saved, runs as the web app.
        return StartMode.Web;
    }

    /// <summary>What this PC was set up as, read from its folder.</summary>
    public static StartMode PcMode => PcModeIn(TillHost.Folder);

    /// <summary>A pure reader of a folder, with no side effects.</summary>
    public static StartMode PcModeIn(string folder)
    {
        // The mode a PC was set up as wins over a pairing file left behind from
        // an older build, and a PC with a pairing but no mode is a till
        return SavedIn(folder) ?? (TillHost.DevicePairingIn(folder) != null ? StartMode.Till : StartMode.Ask);
    }

    /// <summary>This process was relaunched with "--switched" by
    /// Relaunch.</summary>
    public static bool Switched => HasArg("--switched");

    /// <summary>Starts this program again in the given mode and quits this
    /// copy, saving the choice first unless told not to.</summary>
    public static void Relaunch(StartMode mode, FoundService? venue = null, bool save = true)
    {
        // Relaunch with save false leaves start.json as it was, so the relaunched copy decides
        // from its flags and pairing.
        if (save) Save(mode, venue);

        string reason = mode == StartMode.Till
            ? (save ? "as the till" : "in device mode: its pairing decides - a till, or a tablet")
            : venue is not null
                ? $"to use on the venue network ({venue.Name} at {venue.BaseUrl})"
                : "to use over the internet (the web app)";
        TillHost.Log("Restarting " + reason);

        var startInfo = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
        // Every mode other than Till, including Ask and BackOffice, relaunches with --waiter.
        startInfo.ArgumentList.Add(mode == StartMode.Till ? "--till" : "--waiter");
        startInfo.ArgumentList.Add("--switched");
        // A role keeps its screen name across the relaunch, so it reopens as the same role and
        // takes the same mutex.
        if (TillScreen.IsRole)
        {
            startInfo.ArgumentList.Add("--screen");
            startInfo.ArgumentList.Add(TillScreen.Name);
        }

        // The window position is remembered before the new copy starts and this one quits.
        TillWindow.Remember();
        Process.Start(startInfo);
        Microsoft.Maui.Controls.Application.Current?.Quit();
    }

    // ------------------------------------------------------------------
    // A flag matches a whole argument, case-insensitively and without
    // culture rules.
    private static bool HasArg(string arg, string[]? args = null) =>
        (args ?? Environment.GetCommandLineArgs()).Any(a => string.Equals(a, arg, StringComparison.OrdinalIgnoreCase));

    // ---- Saved choice (AppData\JalsaLix\start.json) -------------------
    private static string FilePath => Path.Combine(TillHost.Folder, "start.json");

    private static StartConfig? Load() => Load(TillHost.Folder);

    /// <summary>Folder-parameterised, like TillHost.DevicePairingIn.</summary>
    private static StartConfig? Load(string folder)
    {
        try
        {
            var p = Path.Combine(folder, "start.json");
            // A missing, unreadable or malformed file counts as having no saved choice.
            return File.Exists(p) ? JsonSerializer.Deserialize<StartConfig>(File.ReadAllText(p)) : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Only Till and Web can come back from the file; any other text, BackOffice included, reads as
    /// not saved.
    /// </summary>
    private static StartMode? SavedIn(string folder) => Load(folder)?.Mode switch
    {
        nameof(StartMode.Till) => StartMode.Till,
        nameof(StartMode.Web) => StartMode.Web,
        _ => null
    };

    /// <summary>The server address restored with a saved Web choice, if
    /// any.</summary>
    public static (string Url, string Name)? Venue
    {
        get
        {
            var cfg = Load();
            // The URL is returned only for a saved Web choice with a non-empty address; the name
            // may be null.
            return cfg is { Mode: nameof(StartMode.Web), VenueService: { Length: > 0 } url }
                ? (url, cfg.VenueName!)
                : null;
        }
    }

    public static void Save(StartMode mode, FoundService? venue = null)
    {
        if (mode == StartMode.Ask) return; // asking again is not a saved choice
        // Choosing web on a non-role PC stops it starting at logon.
        if (mode == StartMode.Web && !TillScreen.IsRole) TillUpdater.RemoveRunAtLogon();

        var cfg = new StartConfig { Mode = mode.ToString() };
        if (mode == StartMode.Web && venue is not null)
        {
            cfg.VenueService = venue.BaseUrl;
            cfg.VenueName = venue.Name;
        }
        try
        {
            // A failure to write is logged and not thrown, so the relaunch still goes ahead
            // without the saved choice.
            File.WriteAllText(FilePath,
                JsonSerializer.Serialize(cfg, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex) { TillHost.Log("Could not save the start mode: " + ex.Message); }
    }

    /// <summary>
    /// The shape of start.json; the mode is stored as the enum name in text.
    /// </summary>
    private sealed class StartConfig
    {
        public string? Mode { get; set; }
        public string? VenueService { get; set; }
        public string? VenueName { get; set; }
    }
}
