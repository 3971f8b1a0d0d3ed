using Microsoft.Maui.ApplicationModel;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The first environment: when the service runs in Demo mode, this PC's window marks that - the window
/// title and the title bar read DEMO, and the window icon and title bar emblem switch to their DEMO files. Live,
/// nothing is marked: the marks are for the inspector who must never confuse a sandbox window with the real one.
/// </summary>
public static class TillDemo
{
    public const string TitleSuffix = " - DEMO";

    private const string IconFile = "JalsaLix_Till.ico";
    private const string DemoIconFile = "JalsaLix_Till_Demo.ico";
    private const string EmblemFile = "till_appiconLogo.altform-unplated_targetsize-32.png";
    private const string DemoEmblemFile = "JalsaLix_Till_Demo_32.png";

    public static bool On { get; private set; }

    /// The window name without the DEMO mark: a screen role's own title (TillScreen) when it has one; otherwise
    /// the till's name on a till, or the waiter's name off one.
    public static string BaseTitle => TillScreen.WindowTitle
        ?? (MauiProgram.DeviceMode ? "JalsaLix Till" : "JalsaLix Waiter");

    /// <summary>
    /// The suffix is added only while On, so an empty BaseTitle still yields " - DEMO" in demo
    /// mode.
    /// </summary>
    public static string Title => On ? BaseTitle + TitleSuffix : BaseTitle;

    /// <summary>The DEMO window icon file next to the executable, or the ordinary till icon when it
    /// cannot be found.</summary>
    public static string? IconPath => Beside(On ? DemoIconFile : IconFile) ?? Beside(IconFile);

    /// <summary>The DEMO title bar emblem, or the ordinary one when it cannot be found.</summary>
    public static string? EmblemPath => Beside(On ? DemoEmblemFile : EmblemFile) ?? Beside(EmblemFile);

    private static string? Beside(string file)
    {
        var path = Path.Combine(AppContext.BaseDirectory, file);
        return File.Exists(path) ? path : null;
    }

    /// <summary>Sets the mode (startup, or the service found) and updates the window at once. Safe before the window exists.</summary>
    public static void Set(bool on)
    {
        // No change means no log entry and no window update.
        if (On == on)
        {
            return;
        }

        On = on;
        TillHost.Log(on
            ? "Demo mode: the service runs in Demo mode - the window says DEMO"
            : "Demo mode: off - the window is back to normal");

        // Window changes must run on the UI thread; Set may be called from any thread.
        MainThread.BeginInvokeOnMainThread(Apply);
    }

    private static void Apply()
    {
        try
        {
            var window = Application.Current?.Windows.FirstOrDefault();
            if (window == null)
            {
                // With no window yet nothing is marked here; a window created later has to read
                // Title and the icon paths itself.
                return;
            }

            // The window title, the title bar and its emblem, then the native window's icon.
            var title = Title;
            window.Title = title;
            if (window.TitleBar is TitleBar bar)
            {
                bar.Title = title;
                if (EmblemPath is { } emblem)
                {
                    bar.Icon = ImageSource.FromFile(emblem);
                }
            }

            // Only the WinUI window has an icon to set; on other platform views this step is
            // skipped.
            if (window.Handler?.PlatformView is Microsoft.UI.Xaml.Window native && IconPath is { } icon)
            {
                native.AppWindow.SetIcon(icon);
            }
        }
        catch (Exception ex)
        {
            TillHost.Log("Demo mode: could not mark the window: " + ex.Message);
        }
    }
}
