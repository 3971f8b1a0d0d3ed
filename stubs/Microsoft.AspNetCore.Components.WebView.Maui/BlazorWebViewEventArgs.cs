// Stand-in for the event arguments of BlazorWebView in Microsoft.AspNetCore.Components.WebView.Maui,
// which is not served on NuGet for plain net10.0. The real Windows arguments carry WebView2 objects;
// these carry the stand-ins in CoreWebView2.cs.
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.AspNetCore.Components.WebView;

/// <summary>Raised before the web view starts, so the app can choose its profile folder.</summary>
public class BlazorWebViewInitializingEventArgs : EventArgs
{
    /// <summary>
    /// The browser profile folder (cookies, local storage, cache). When no handler sets it, the
    /// WEBVIEW2_USER_DATA_FOLDER variable decides, as it does for the WebView2 runtime.
    /// </summary>
    public string? UserDataFolder { get; set; }
}

/// <summary>Raised once the web view is ready, before the first page loads.</summary>
public class BlazorWebViewInitializedEventArgs : EventArgs
{
    internal BlazorWebViewInitializedEventArgs(WebView2 webView) => WebView = webView;

    /// <summary>The web view control, whose CoreWebView2 gives the browser's events and settings.</summary>
    public WebView2 WebView { get; }
}
