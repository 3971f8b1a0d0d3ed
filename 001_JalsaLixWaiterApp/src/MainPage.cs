using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.WebView;

namespace JalsaLix.Waiter.App
{
    public partial class MainPage : global::Microsoft.Maui.Controls.ContentPage
    {
        private const string UserDataFolderVar = "WEBVIEW2_USER_DATA_FOLDER";   // what the WebView2 runtime reads

        /// <summary>
        /// Set only when this page set the variable, so only that value is cleared after start-up.
        /// </summary>
        private bool _webViewFolderSet;

        public MainPage()
        {
            this.InitializeComponent();
            if (MauiProgram.TillMode)
            {
                blazorWebView.StartPath = "/till";
            }
            else if (MauiProgram.TabletMode)
            {
                blazorWebView.StartPath = "/tablet";
            }
            else if (MauiProgram.AskMode)
            {
                // The start page asks which of them this computer is.
                blazorWebView.StartPath = "/start";
            }
            // Each running copy gets its own web view profile folder. The folder is chosen before the
            // web view starts, also through the variable the WebView2 runtime reads.
            blazorWebView.BlazorWebViewInitializing += (_, e) =>
            {
                var folder = TillHost.WebViewDataFolder;
                // A variable already set before the web view starts wins. Then neither the folder
                // nor the flag is touched, and the variable stays set after start-up.
                if (folder != null && Environment.GetEnvironmentVariable(UserDataFolderVar) == null)
                {
                    e.UserDataFolder = folder;
                    Environment.SetEnvironmentVariable(UserDataFolderVar, folder);
                    _webViewFolderSet = true;
                }
            };
            blazorWebView.BlazorWebViewInitialized += OnBlazorWebViewInitialized;
        }

        /// <summary>
        /// UTC times of page reloads, kept to the last five minutes.
        /// </summary>
        private readonly List<DateTime> _webViewReloads = new List<DateTime>();

        // In device mode the browser's own accelerator keys are off (F5 would reload the page, Ctrl+W
        // close the window), unless the till is set to run windowed.
        private void OnBlazorWebViewInitialized(object? sender, BlazorWebViewInitializedEventArgs e)
        {
            // The variable was needed only while the web view started; it is cleared again.
            if (_webViewFolderSet)
            {
                Environment.SetEnvironmentVariable(UserDataFolderVar, null);
                _webViewFolderSet = false;
                try { TillHost.Log("Web view profile: " + e.WebView.CoreWebView2.Environment.UserDataFolder); }
                catch { }
            }
            if (MauiProgram.DeviceMode && Environment.GetEnvironmentVariable("JALSALIX_TILL_WINDOWED") != "1")
            {
                e.WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            }
            if (MauiProgram.DeviceMode)
            {
                // A crashed web view process could otherwise leave the window white.
                e.WebView.CoreWebView2.ProcessFailed += OnWebViewProcessFailed;
            }
            if (TillScreen.IsRole)
            {
                return;
            }
            e.WebView.CoreWebView2.NavigationCompleted += CleanUpPreferences;
        }

        // In kiosk mode a failed renderer gets its page reloaded, at most three times in five minutes.
        // When that does not help, or the browser process itself has ended, the till ends so that its
        // watchdog starts it again.
        private void OnWebViewProcessFailed(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedEventArgs args)
        {
            var kind = args.ProcessFailedKind;
            // If reading the reason or exit code throws, only the kind is logged.
            try { TillHost.Log($"Web view: {kind} ({args.Reason}, exit code {args.ExitCode})"); }
            catch { TillHost.Log($"Web view: {kind}"); }
            if (!TillKiosk.On)
            {
                return;
            }
            bool browserExited = kind == Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedKind.BrowserProcessExited;
            bool renderer = kind == Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedKind.RenderProcessExited ||
                            kind == Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedKind.RenderProcessUnresponsive ||
                            kind == Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedKind.FrameRenderProcessExited;
            if (!browserExited && !renderer)
            {
                return;     // other processes: nothing to do here
            }
            var now = DateTime.UtcNow;
            // Reloads older than five minutes drop out. For example, failures at minutes 0, 2 and
            // 4 are each reloaded; one at 4:30 ends the till, but one at 5:30 is reloaded again.
            _webViewReloads.RemoveAll(t => now - t > TimeSpan.FromMinutes(5));
            if (!browserExited && _webViewReloads.Count < 3)
            {
                // The time is recorded before Reload, so a reload that throws still counts toward
                // the three.
                _webViewReloads.Add(now);
                TillHost.Log("Kiosk: loading the till's page again");
                try
                {
                    sender.Reload();
                    return;
                }
                catch (Exception ex)
                {
                    TillHost.Log("Kiosk: the page could not be loaded again (" + ex.GetType().Name + ")");
                }
            }
            // The web view cannot recover on its own: the process ends for the watchdog to restart it.
            TillHost.Log("Kiosk: the web view cannot recover - JalsaLix Till ends for its watchdog to start it again");
            // Reached for every browser-process exit. A renderer failure reaches here once three
            // reloads lie within five minutes, or when Reload throws.
            Environment.Exit(5);
        }

        private void CleanUpPreferences(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
        {
            // Unsubscribed at once, so the cleanup runs only after the first completed navigation.
            sender.NavigationCompleted -= CleanUpPreferences;
            Dispatcher.Dispatch(PreferencesCleanup.Run);
        }
    }
}
