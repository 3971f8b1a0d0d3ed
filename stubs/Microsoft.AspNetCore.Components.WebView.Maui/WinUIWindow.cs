// Stand-in for the WinUI window (Microsoft.UI.Xaml.Window) and its AppWindow
// (Microsoft.UI.Windowing), which are Windows-only. Here the browser showing the page is the window,
// so these only keep what the app asks of it; the host reads PresenterKind and IconPath to open the
// browser full screen or not.
namespace Microsoft.UI.Xaml
{
    /// <summary>The native window behind a MAUI window (its handler's PlatformView on Windows).</summary>
    public class Window
    {
        public Windowing.AppWindow AppWindow { get; } = new();
    }
}

namespace Microsoft.UI.Windowing
{
    public enum AppWindowPresenterKind
    {
        Default = 0,
        CompactOverlay = 1,
        FullScreen = 2,
        Overlapped = 3,
    }

    /// <summary>The window's icon and presenter (full screen or an ordinary overlapped window).</summary>
    public class AppWindow
    {
        /// <summary>The presenter last set; Default until the app sets one.</summary>
        public AppWindowPresenterKind PresenterKind { get; private set; }

        /// <summary>The icon file last set, or null.</summary>
        public string? IconPath { get; private set; }

        public void SetIcon(string iconPath) => IconPath = iconPath;

        public void SetPresenter(AppWindowPresenterKind appWindowPresenterKind) => PresenterKind = appWindowPresenterKind;
    }
}
