// Stand-in for BlazorWebView of Microsoft.AspNetCore.Components.WebView.Maui, which is not served on
// NuGet for plain net10.0 (its Windows handler needs WebView2, Windows-only). The host program
// starts it with StartAsync and opens the address it returns in a browser (LoopbackWebView).
using System.Collections.ObjectModel;
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>A view that shows Razor components in a web page.</summary>
public class BlazorWebView : View
{
    private LoopbackWebView? _view;

    /// <summary>The host page, relative to the app's folder, e.g. wwwroot/index.html; its folder is the web root.</summary>
    public string? HostPage { get; set; }

    /// <summary>The app path the page opens at, e.g. /till.</summary>
    public string StartPath { get; set; } = "/";

    /// <summary>The components rendered into the host page; read when the view starts.</summary>
    public ObservableCollection<RootComponent> RootComponents { get; } = new();

    /// <summary>Raised before the web view starts, to choose its profile folder.</summary>
    public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;

    /// <summary>Raised when the web view is ready, before the page opens.</summary>
    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    /// <summary>
    /// Stand-in only (the real view starts with its handler): starts serving the page with the app's
    /// services on <paramref name="url"/> (default http://127.0.0.1:0, any free port; a fixed port
    /// keeps the page's origin, and so the browser's stored data, from one start to the next) and
    /// returns the address to open, e.g. http://127.0.0.1:5080/till. Raises BlazorWebViewInitializing
    /// and BlazorWebViewInitialized on the way; the browser's profile folder is then
    /// <c>e.WebView.CoreWebView2.Environment.UserDataFolder</c>. Call it from the UI thread and await it.
    /// </summary>
    public async Task<string> StartAsync(IServiceProvider services, string? url = null)
    {
        if (_view != null)
        {
            throw new InvalidOperationException("The web view has started already.");
        }
        var hostPage = HostPage ?? throw new InvalidOperationException("HostPage is not set.");
        var initializing = new BlazorWebViewInitializingEventArgs();
        BlazorWebViewInitializing?.Invoke(this, initializing);
        // Without a folder from the app, the variable the WebView2 runtime reads, then a folder of the app's own.
        var appName = AppName();
        var folder = initializing.UserDataFolder
            ?? Environment.GetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName, "WebView2");
        Directory.CreateDirectory(folder);
        var webRoot = Path.GetDirectoryName(hostPage) ?? "";
        _view = await LoopbackWebView.StartAsync(services, url ?? "http://127.0.0.1:0", appName,
            Path.GetFullPath(webRoot, AppContext.BaseDirectory), Path.GetRelativePath(webRoot, hostPage), folder, Post);
        foreach (var root in RootComponents)
        {
            await _view.Dispatcher.InvokeAsync(() => _view.AddRootComponentAsync(root.ComponentType!, root.Selector!, ParameterView.Empty));
        }
        var initialized = new BlazorWebViewInitializedEventArgs(new WebView2(_view.Core));
        await OnUiThreadAsync(() => BlazorWebViewInitialized?.Invoke(this, initialized));
        return new Uri(_view.BaseUri, StartPath.TrimStart('/')).ToString();
    }

    /// <summary>Stand-in only: closes the page and stops serving it.</summary>
    public async Task StopAsync()
    {
        if (_view != null)
        {
            await _view.DisposeAsync();
            _view = null;
        }
    }

    /// <summary>The app whose static web assets are served: the one whose page holds this view.</summary>
    private string AppName()
    {
        Element? element = this;
        while (element != null && element is not Page)
        {
            element = element.Parent;
        }
        return (element?.GetType().Assembly ?? Assembly.GetEntryAssembly()!).GetName().Name!;
    }

    private void Post(Action action)
    {
        if (Dispatcher is { IsDispatchRequired: true } dispatcher)
        {
            dispatcher.Dispatch(action);
        }
        else
        {
            action();
        }
    }

    private Task OnUiThreadAsync(Action action)
    {
        if (Dispatcher is { IsDispatchRequired: true } dispatcher)
        {
            return dispatcher.DispatchAsync(action);
        }
        action();
        return Task.CompletedTask;
    }
}
