// Stand-in for the Windows platform part of the MAUI app (Platforms/Windows: its entry point, WinUI
// application and window), which plain net10.0 lacks. It starts 001 as Windows would:
// VelopackApp.Build().Run(), TillScreen.Init(), MauiProgram.CreateMauiApp() on a UI thread with
// MAUI's dispatcher over it, the app's window (IApplication.CreateWindow), the window's
// OnWindowCreated lifecycle event, and the page's BlazorWebView - whose stand-in serves the page on
// 127.0.0.1 for a browser to show. The address is printed; the program ends when the app quits
// (Application.Quit) or on Ctrl+C. The command line goes to the app as it is (--till, --waiter,
// --choose, --screen backoffice, ...). Two options are the host's own: --directory <url> (or the
// environment variable JALSALIX_DIRECTORY) points the app at another sign-in Directory, e.g. the
// local stand-in http://127.0.0.1:3930/api/, through its setting directory.base; --port <n>
// serves the page on that port instead of the copy's own, and a relaunched copy keeps it (the app's
// relaunch passes only its own flags, so the port goes on through the environment, JALSALIX_PORT).
// A pairing link on the command line (https://pair.jalsalix.app/pair#c=…) is handed to the app's
// PairingLinkInbox, as Windows hands the app the link it was opened with.
using JalsaLix.Host;
using JalsaLix.Waiter.App;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Velopack;

VelopackApp.Build().Run();
NativeStandIns.Install(typeof(MauiProgram).Assembly);
HostPlatform.Install();
TillScreen.Init();

var opened = false;
AppDomain.CurrentDomain.ProcessExit += (_, _) =>
{
    // The app may end itself before its page opens: a second copy of a role gives way, a copied
    // pairing is removed, a screen name is wrong.
    if (!opened)
    {
        Console.Error.WriteLine($"The app ended before its page opened (exit code {Environment.ExitCode}); its log: {Path.Combine(TillHost.Folder, "till.log")}");
    }
};

using var ui = new UiThread();
DispatcherProvider.SetCurrent(new UiDispatcherProvider(ui));
var ended = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
MauiApp? maui = null;
BlazorWebView? view = null;

ui.Post(async () =>
{
    try
    {
        maui = MauiProgram.CreateMauiApp();
        var services = maui.Services;
        // Windows saves a report's download and prints it (ReportExport/ReportPrint check
        // OperatingSystem.IsWindows()); this host stands in for Windows, so it says the same.
        foreach (var (type, name) in new[] { (typeof(ReportExport), nameof(ReportExport.CanDownload)), (typeof(ReportPrint), nameof(ReportPrint.CanPrint)) })
        {
            type.GetProperty(name)!.SetValue(services.GetRequiredService(type), true);
        }
        if ((Option(args, "--directory") ?? Environment.GetEnvironmentVariable("JALSALIX_DIRECTORY")) is { Length: > 0 } directory)
        {
            services.GetRequiredService<IAppStorage>().SetString(DirectorySitesService.BaseKey, directory);
        }
        foreach (var arg in args) PairingLinkInbox.Offer(arg);
        var app = (Application)services.GetRequiredService<IApplication>();
        app.Handler = new ApplicationHandler(() => ui.Post(async () => await QuitAsync(0)));
        var window = (Microsoft.Maui.Controls.Window)((IApplication)app).CreateWindow(new ActivationState(new MauiContext(services)));
        var native = new Microsoft.UI.Xaml.Window();
        window.Handler = new WindowHandler(native);
        services.GetRequiredService<ILifecycleEventService>().InvokeEvents<WindowsLifecycle.OnWindowCreated>(
            nameof(WindowsLifecycle.OnWindowCreated), created => created(native));
        view = (window.Page as ContentPage)?.Content as BlazorWebView
            ?? throw new InvalidOperationException("The app's page holds no BlazorWebView.");
        var port = Option(args, "--port") ?? Environment.GetEnvironmentVariable("JALSALIX_PORT");
        Environment.SetEnvironmentVariable("JALSALIX_PORT", port);
        var address = await StartAsync(view, services, port);
        opened = true;
        Console.WriteLine($"{window.Title}: open {address}");
        Console.WriteLine($"  window: {(native.AppWindow.PresenterKind == Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen ? "full screen" : "a window")}; "
            + $"browser profile: {TillHost.WebViewDataFolder}; log: {Path.Combine(TillHost.Folder, "till.log")}");
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine("The app could not start: " + ex);
        await QuitAsync(1);
    }
});

Console.CancelKeyPress += (_, e) =>
{
    // Ctrl+C is the window's close button: a kiosk till asks on its page first (TillHost.CloseRequested).
    e.Cancel = true;
    ui.Post(async () =>
    {
        if (maui?.Services.GetService<TillHost>() is { } till && MauiProgram.TillMode && !till.CloseRequested())
        {
            Console.WriteLine("This till is a kiosk: it closes through its Exit on the page.");
            return;
        }
        await QuitAsync(0);
    });
};

// A system stop (SIGTERM) closes the app without asking.
using var terminate = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, e =>
{
    e.Cancel = true;
    ui.Post(async () => await QuitAsync(0));
});

return await ended.Task;

// Each copy keeps one address (the page's origin, and so its stored data, stays the same from one
// start to the next): 5080 for the copy without a screen name, then one port per screen name. A
// relaunch finds its predecessor still closing, so a taken port is tried again for a while before
// any free port is used.
static async Task<string> StartAsync(BlazorWebView view, IServiceProvider services, string? portOption)
{
    var names = TillScreen.AllRoleCopyNames().ToList();
    var port = int.TryParse(portOption, out var given) ? given : 5080 + (TillScreen.Name is { } name ? names.IndexOf(name) + 1 : 0);
    for (var attempt = 0; ; attempt++)
    {
        try
        {
            return await view.StartAsync(services, attempt < 40 ? $"http://127.0.0.1:{port}" : "http://127.0.0.1:0");
        }
        catch (IOException) when (attempt < 40)
        {
            await Task.Delay(250);
        }
    }
}

/// <summary>The value of <c>--name value</c> or <c>--name=value</c> on the command line; null when not given.</summary>
static string? Option(string[] args, string name)
{
    for (var i = 0; i < args.Length; i++)
    {
        if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
        {
            return i + 1 < args.Length ? args[i + 1] : null;
        }
        if (args[i].StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
        {
            return args[i][(name.Length + 1)..];
        }
    }
    return null;
}

async Task QuitAsync(int code)
{
    if (view is not null)
    {
        await view.StopAsync();
    }
    ended.TrySetResult(code);
}

/// <summary>The application's platform handler: all the app asks of it here is to quit.</summary>
internal sealed class ApplicationHandler(Action quit) : IElementHandler
{
    /// <summary>The command Application.Quit() sends its handler (MAUI's ApplicationHandler.TerminateCommandKey, internal).</summary>
    private const string TerminateCommand = "Terminate";

    public object? PlatformView => null;

    public IElement? VirtualView { get; private set; }

    public IMauiContext? MauiContext { get; private set; }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => VirtualView = view;

    public void UpdateValue(string property)
    {
    }

    public void Invoke(string command, object? args = null)
    {
        if (command == TerminateCommand)
        {
            quit();
        }
    }

    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>The window's platform handler: it holds the native (WinUI stand-in) window.</summary>
internal sealed class WindowHandler(Microsoft.UI.Xaml.Window native) : IElementHandler
{
    public object? PlatformView => native;

    public IElement? VirtualView { get; private set; }

    public IMauiContext? MauiContext { get; private set; }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => VirtualView = view;

    public void UpdateValue(string property)
    {
    }

    public void Invoke(string command, object? args = null)
    {
    }

    public void DisconnectHandler() => VirtualView = null;
}
