using System.Text.Json;
using Microsoft.UI.Windowing;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The till's window: full screen or an ordinary window, remembered per copy (window.json in its
/// folder) so the next start opens the way the last one was left.
/// </summary>
public static class TillWindow
{
    private const string FileName = "window.json";

    private static Microsoft.UI.Xaml.Window? _window;

    /// <summary>A developer runs the till windowed (JALSALIX_TILL_WINDOWED=1), kiosk or not.</summary>
    public static bool DevWindowed => Environment.GetEnvironmentVariable("JALSALIX_TILL_WINDOWED") == "1";

    /// <summary>The till was last left in an ordinary window, or runs windowed for a developer.</summary>
    public static bool StartWindowed => DevWindowed || Saved() is { FullScreen: false };

    /// <summary>A placement was remembered for this copy, so it opens where it was left.</summary>
    public static bool HasPin => Saved() is not null;

    /// <summary>Opens an ordinary window.</summary>
    public static void Place(Microsoft.UI.Xaml.Window window)
    {
        _window = window;
        window.AppWindow.SetPresenter(AppWindowPresenterKind.Overlapped);
    }

    /// <summary>Opens the window full screen where it was left.</summary>
    public static void StartFullScreen(Microsoft.UI.Xaml.Window window)
    {
        _window = window;
        window.AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
    }

    /// <summary>Between full screen and an ordinary window; the choice is remembered.</summary>
    public static void ToggleFullScreen()
    {
        if (_window is not { } window)
        {
            return;
        }
        window.AppWindow.SetPresenter(window.AppWindow.PresenterKind == AppWindowPresenterKind.FullScreen
            ? AppWindowPresenterKind.Overlapped
            : AppWindowPresenterKind.FullScreen);
        Remember();
    }

    /// <summary>Puts the till behind other windows; a full screen till leaves full screen for it.</summary>
    public static void Minimize()
    {
        if (_window is not { } window)
        {
            return;
        }
        Remember();
        window.AppWindow.SetPresenter(AppWindowPresenterKind.Default);
        TillHost.Log("Minimized");
    }

    /// <summary>Keeps how the till's window is now, for its next start (a relaunch, a switch of mode and back).</summary>
    public static void Remember()
    {
        if (_window is not { } window || !MauiProgram.TillMode)
        {
            return;
        }
        try
        {
            Directory.CreateDirectory(TillHost.Folder);
            File.WriteAllText(Path.Combine(TillHost.Folder, FileName), JsonSerializer.Serialize(new Placement
            {
                FullScreen = window.AppWindow.PresenterKind == AppWindowPresenterKind.FullScreen,
            }));
        }
        catch (IOException ex)
        {
            TillHost.Log("Could not remember the window: " + ex.Message);
        }
    }

    private static Placement? Saved()
    {
        try
        {
            var path = Path.Combine(TillHost.Folder, FileName);
            return File.Exists(path) ? JsonSerializer.Deserialize<Placement>(File.ReadAllText(path)) : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return null;
        }
    }

    private sealed class Placement
    {
        public bool FullScreen { get; set; }
    }
}
