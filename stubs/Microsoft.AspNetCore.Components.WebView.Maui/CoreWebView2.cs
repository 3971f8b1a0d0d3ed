// Stand-in for WebView2's Microsoft.Web.WebView2.Core (CoreWebView2 and the members the app uses),
// which is Windows-only: the served package's types have no public constructors and need the
// Windows WebView2 runtime. Here the "browser" is any browser showing the loopback page of
// LoopbackWebView, and these events come from that page's WebSocket.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.Web.WebView2.Core
{
    using Windows.Foundation;

    /// <summary>The browser behind a web view: its profile, settings, page events and reload.</summary>
    public class CoreWebView2
    {
        private readonly LoopbackWebView _view;

        internal CoreWebView2(LoopbackWebView view, string userDataFolder)
        {
            _view = view;
            Environment = new CoreWebView2Environment(userDataFolder);
        }

        public CoreWebView2Environment Environment { get; }

        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The page finished loading (its load event fired).</summary>
        public event TypedEventHandler<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        /// <summary>
        /// The browser went away: its page's connection closed and no page came back within a few
        /// seconds (a reload or navigation reconnects at once).
        /// </summary>
        public event TypedEventHandler<CoreWebView2, CoreWebView2ProcessFailedEventArgs>? ProcessFailed;

        /// <summary>Asks the open page to load again; throws when no page is open.</summary>
        public void Reload() => _view.Reload();

        internal void OnNavigationCompleted() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));

        internal void OnProcessFailed(CoreWebView2ProcessFailedKind kind, CoreWebView2ProcessFailedReason reason, int exitCode)
            => ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs(kind, reason, exitCode));
    }

    public class CoreWebView2Environment
    {
        internal CoreWebView2Environment(string userDataFolder) => UserDataFolder = userDataFolder;

        /// <summary>The browser profile folder; the host starts the browser with it.</summary>
        public string UserDataFolder { get; }
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// When false, the page stops the browser's own keys (reload, find, print, zoom, developer
        /// tools, back/forward) from acting; the page itself still gets them. Read when the page loads.
        /// </summary>
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationCompletedEventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) => IsSuccess = isSuccess;

        public bool IsSuccess { get; }
    }

    public class CoreWebView2ProcessFailedEventArgs
    {
        internal CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind kind, CoreWebView2ProcessFailedReason reason, int exitCode)
        {
            ProcessFailedKind = kind;
            Reason = reason;
            ExitCode = exitCode;
        }

        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }

        public CoreWebView2ProcessFailedReason Reason { get; }

        /// <summary>The failed process's exit code; -1 when it is not known (a page that went away).</summary>
        public int ExitCode { get; }
    }

    public enum CoreWebView2ProcessFailedKind
    {
        BrowserProcessExited = 0,
        RenderProcessExited = 1,
        RenderProcessUnresponsive = 2,
        FrameRenderProcessExited = 3,
    }

    public enum CoreWebView2ProcessFailedReason
    {
        Unexpected = 0,
    }
}

namespace Microsoft.UI.Xaml.Controls
{
    /// <summary>Stand-in for the WinUI WebView2 control: here only the holder of its CoreWebView2.</summary>
    public class WebView2
    {
        internal WebView2(Microsoft.Web.WebView2.Core.CoreWebView2 core) => CoreWebView2 = core;

        public Microsoft.Web.WebView2.Core.CoreWebView2 CoreWebView2 { get; }
    }
}
