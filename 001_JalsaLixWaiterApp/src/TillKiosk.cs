using System.Text.Json;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The kiosk: a till that stays on its screen (Back Office > Devices > Terminal Options), kept in
/// this copy's kiosk.json, and run by a watchdog that starts it again when it ends (TillWatchdogPolicy).
/// </summary>
public static class TillKiosk
{
    private const string FileName = "kiosk.json";

    /// <summary>The argument the watchdog starts a till again with.</summary>
    public const string RestartArg = "--restarted";

    /// <summary>This till is a kiosk (read at start).</summary>
    public static bool On { get; private set; }

    /// <summary>This launch is the watchdog starting the till again.</summary>
    public static bool Restarted => Environment.GetCommandLineArgs().Skip(1)
        .Any(a => string.Equals(a, RestartArg, StringComparison.OrdinalIgnoreCase));

    /// <summary>Reads the kiosk setting; a missing or unreadable file is no kiosk.</summary>
    public static void LoadAtStart()
    {
        try
        {
            var path = Path.Combine(TillHost.Folder, FileName);
            On = File.Exists(path) && JsonSerializer.Deserialize<Setting>(File.ReadAllText(path)) is { On: true };
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            On = false;
        }
        if (On)
        {
            TillHost.Log("Kiosk: on" + (Restarted ? " (started again by its watchdog)" : ""));
        }
    }

    /// <summary>The kiosk keeps the till's window on top and full screen; the window closes only through the till's Exit.</summary>
    public static void AttachWindow(Microsoft.UI.Xaml.Window window)
    {
        if (On)
        {
            TillWindow.StartFullScreen(window);
        }
    }

    private sealed class Setting
    {
        public bool On { get; set; }
    }
}
