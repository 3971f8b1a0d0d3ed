using MudBlazor.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.App.Services;
using System.Runtime.InteropServices;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.UI;
using Microsoft.UI.Windowing;     // AppWindowPresenterKind

namespace JalsaLix.Waiter.App;

/// <summary>
/// Builds the app for whichever start mode applies, after making sure only one copy of a device
/// role runs and that a copied pairing is not used.
/// </summary>
public static class MauiProgram
{
    // ---- Single-instance enforcement ---------------------------------------
    // The mutex is held by this process for its whole lifetime. A second
    // launch of the same role fails to acquire it, brings the existing
    // window to the foreground, and exits cleanly.

    private static Mutex? _tillMutex;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern nint FindWindow(string? className, string windowName);
    [DllImport("user32.dll")] private static extern bool ShowWindow(nint hWnd, int nCmdShow);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);

    /// <summary>
    /// A till proper: the Till start mode without a saved tablet pairing, or any till role.
    /// </summary>
    public static bool TillMode { get; private set; }

    /// <summary>This PC is set up as a tablet rather than being a till
    /// itself.</summary>
    public static bool TabletMode { get; private set; }

    /// <summary>Either kind of device: it runs the PC shell, not the phone
    /// app.</summary>
    public static bool DeviceMode => TillMode || TabletMode;

    /// <summary>No start mode has been chosen yet: the chooser asks which
    /// kind of device this is.</summary>
    public static bool AskMode { get; private set; }

    /// <summary>The venue-server address this build was pointed at at start,
    /// restored with a saved web choice.</summary>
    public static string? VenueService { get; private set; }

    public static MauiApp CreateMauiApp()
    {
        // The start mode, resolved here so everything built after this - the
        // window, WebView, DI registry - uses it.
        var mode = TillScreen.IsRole
            ? (TillScreen.IsBackOffice ? StartMode.BackOffice : StartMode.Till)
            : AppStartMode.Resolve();
        // A role launch is never a tablet, even with a tablet pairing saved in the folder; only a
        // plain Till start can become one.
        TabletMode = mode == StartMode.Till && !TillScreen.IsRole
                     && TillHost.SavedTabletPairing;
        TillMode = mode == StartMode.Till && !TabletMode;
        AskMode = mode == StartMode.Ask;
        // A role counts as a device for the single-copy check even when it is a back office, which
        // DeviceMode alone leaves out.
        bool deviceMode = DeviceMode || TillScreen.IsRole;

        // A relaunch after a switch or a kiosk restart can arrive while the
        // previous copy is still closing - so a short wait before deciding a
        // copy is a copy.
        if (deviceMode)
        {
            // The mutex name comes from the screen, so each role gets its own single copy while
            // sibling roles run side by side.
            _tillMutex = new Mutex(initiallyOwned: true, TillScreen.MutexName, out var tillReady);
            // Only a relaunch after a switch or a kiosk restart waits; an ordinary second launch
            // gives way at once.
            if (!tillReady && (AppStartMode.Switched || TillKiosk.Restarted))
            {
                // An abandoned mutex means the previous copy ended without releasing it, and this
                // thread now owns it, so startup goes on.
                try { tillReady = _tillMutex.WaitOne(TimeSpan.FromSeconds(10)); }
                catch (AbandonedMutexException) { tillReady = true; }
            }
            // Exit code 4 marks a kiosk restart that found a copy still running.
            if (!tillReady && TillKiosk.Restarted)
            {
                // A kiosk restart that still finds a copy running exits quietly.
                Environment.Exit(4);
            }
            if (!tillReady)
            {
                // The running copy may carry the demo suffix on its title, so both spellings are
                // tried before giving up on raising it.
                var title = TillScreen.WindowTitle ?? "JalsaLix Till";
                nint w = FindWindow(null, title);
                if (w == IntPtr.Zero) w = FindWindow(null, title + " - DEMO");
                // A show command of 9 restores the window if it is minimised before it is brought
                // to the front.
                if (w != IntPtr.Zero) { ShowWindow(w, 9); SetForegroundWindow(w); }
                Environment.Exit(0);
            }

            // A pairing that is a copy of one another role on this PC already
            // holds is removed, no longer starts at logon, and this launch exits.
            if (TillMode && TillScreen.IsRole)
            {
                // Both the pairing and the identity it belongs to are needed; without either,
                // nothing is treated as a copy.
                var paired = TillHost.PairingIn(TillHost.Folder);
                var owner = TillHost.IdentityIn(TillHost.Folder);
                if (paired != null && owner != null)
                {
                    string? copiedIn = TillScreen.CopiedEarlier(owner.Value.Item1, owner.Value.Item2);
                    if (copiedIn != null)
                    {
                        TillHost.Log($"{paired.Value.Title} here is a copy of {copiedIn}'s pairing on this PC: "
                            + "removed, this copy no longer starts at logon");
                        TillHost.DeleteCopiedPairing();

                        // A copy stays not-paired, so it must not start at the
                        // next sign-in either.
                        TillUpdater.RemoveRunAtLogon();
                        MessageBoxW(IntPtr.Zero, $"{paired.Value.Title} is already paired on this PC in {copiedIn}, and {TillScreen.WindowTitle} held a copy of that pairing. "
                            + $"The copy has been removed.\n\nTo use {TillScreen.WindowTitle} as well, open it again and pair it with a number of its own.",
                            TillScreen.WindowTitle, 0x10); // MB_ICONERROR
                        // Exit code 3 marks a launch that removed a copied pairing.
                        Environment.Exit(3);
                    }
                }
            }
        }

        // The back-office role is not DeviceMode, so it takes the web start path here.
        if (DeviceMode)
        {
            if (TillMode) TillKiosk.LoadAtStart();
            TillUpdater.OnTillStart();
        }
        else TillUpdater.OnWebStart();
        TillPipes.RelaunchSiblings();

        var builder = MauiApp.CreateBuilder();
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(w => w.OnWindowCreated(window =>
            {
                // A test till carries its own icon, so it reads as different at
                // a glance
                if (TillDemo.IconPath is { } icon) window.AppWindow.SetIcon(icon);
                if (TillMode) TillKiosk.AttachWindow(window);
                // Under the kiosk the developer windowed setting decides, otherwise the saved
                // start setting.
                bool devWindowed = TillKiosk.On ? TillWindow.DevWindowed : TillWindow.StartWindowed;
                // A non-role till that has no saved title yet is not paired, so it opens in an
                // ordinary placed window.
                if (TillMode && !devWindowed
                    && (!TillScreen.IsRole || TillHost.SavedTitle != null))
                {
                    // A till goes straight to full screen and stays there.
                    if (TillScreen.IsRole || TillWindow.HasPin)
                        TillWindow.StartFullScreen(window);
                    else
                        window.AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
                }
                else TillWindow.Place(window);
            }));
        });
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddMudServices(config =>
        {
            // Notifications stay at the bottom of a till screen, out of the
            // eye line.
            if (TillMode) config.SnackbarConfiguration.PositionClass = "mud-snackbar-location-bottom-center";
        });

        // A role keeps its own storage in its own folder, so a sibling role
        // cannot read, overwrite or clear what this role has recorded.
        if (TillScreen.IsRole)
        {
            builder.Services.AddSingleton<IAppStorage>(_ =>
                new FolderStorage(TillHost.Folder));
        }
        else
        {
            builder.Services.AddSingleton<IAppStorage, MauiPreferencesStorage>();
        }

        // PosLook depends on IAppStorage, so it reads whichever storage was chosen for this role
        // above.
        builder.Services.AddSingleton(sp => new PosLook(sp.GetRequiredService<IAppStorage>(), TillMode));

        builder.Services.AddSingleton<HttpClient>(_ => new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(100)
        });
        builder.Services.AddSingleton<ReportHttpClient>(_ => new ReportHttpClient());
        builder.Services.AddSingleton<JalsaLixApi>();
        builder.Services.AddSingleton<ImageCacheService>();
        builder.Services.AddSingleton<SiteStore>();
        builder.Services.AddSingleton<PrintAreaService>();

        builder.Services.AddSingleton<DirectorySitesService>();
        builder.Services.AddSingleton<DirectorySession>();
        builder.Services.AddSingleton<AppCrumbs>();

        builder.Services.AddSingleton<PosMenuService>();

        builder.Services.AddSingleton<PosNavMenuService>();

        builder.Services.AddSingleton<PosRestaurantView>();

        builder.Services.AddSingleton<FloorDesignerClipboard>();

        builder.Services.AddSingleton<PosOrderSession>();

        builder.Services.AddSingleton<PosClientLog>();
        builder.Services.AddSingleton<PosOpRunner>();

        builder.Services.AddSingleton<WaiterSession>();

        builder.Services.AddSingleton<ConnectionMonitor>();
        builder.Services.AddSingleton<RemoteAuthMonitor>();
        builder.Services.AddSingleton<LanConnectionService>();

        // The venue server this build reaches
        string? local = null;
        string? localName = null;
        // The saved web venue applies only to a plain web launch, never to a device or the
        // chooser.
        if (!DeviceMode && !AskMode && AppStartMode.Venue is { } venue)
        {
            VenueService = venue.Url;
            local = venue.Url;
            localName = venue.Name;
        }

        // A tablet does not use a saved venue server.
        if (TabletMode) local = null;

        if (TillMode)
        {
            builder.Services.AddSingleton<TillHost>();
            builder.Services.AddSingleton<ITillShell>(sp => sp.GetRequiredService<TillHost>());

            // A till with a saved service address uses it
            string? savedAddress = TillHost.SavedServiceBase;
            // A saved service address replaces the web venue for a till.
            if (savedAddress != null) local = savedAddress;
        }
        else if (TabletMode)
        {
            // A tablet has the till host, but no till shell of its own.
            builder.Services.AddSingleton<TillHost>();
            builder.Services.AddSingleton<ITillShell>(sp
                => new NullTillShell(() => sp.GetRequiredService<TillHost>()));
        }
        else
        {
            builder.Services.AddSingleton<ITillShell, NullTillShell>();
        }

        // Device settings. The web build has none.
        if (TabletMode || (TillMode && !TillScreen.IsRole))
        {
            // A till that is not a role only adopts tablet settings; a tablet owns them.
            bool adoptOnly = !TabletMode;
            builder.Services.AddSingleton<ITabletStore>(_
                => new WindowsTabletStore(TillHost.Folder, adoptOnly, null));
            builder.Services.AddSingleton<IServiceFinder, AppServiceFinder>();
            if (TabletMode) builder.Services.AddSingleton<ITabletAppHooks, WindowsTabletApp>();
            builder.Services.AddScoped<ITabletShell, TabletHost>();
        }
        else
        {
            builder.Services.AddSingleton<ITabletShell, NullTabletShell>();
        }

        // Which mode this launch runs in, and how to switch
        builder.Services.AddSingleton<IAppStartMode, WindowsAppStartMode>();
        builder.Services.AddSingleton<ITillCopies, WindowsTillCopies>();

        // The door the whole app is driven through. The till addresses the fixed
        // local service port; a web build the venue address it started with;
        // with neither, the app's own navigation. Scoped, so each renderer has
        // its own.
        string? localDoor = local ?? (TillMode ? "http://localhost:3928/apiv1http" : null);
        // An empty or blank door hands the app the renderer's own navigation manager instead.
        builder.Services.AddScoped(sp => new LocalHostMode(string.IsNullOrWhiteSpace(localDoor)
            ? sp.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>()
            : new PosDoorNavigation(localDoor)));

        builder.Services.AddSingleton<LocaleService>();
        builder.Services.AddSingleton<CompareFilters>();
        builder.Services.AddSingleton<ReportShares>();
        builder.Services.AddSingleton<ReportPrint>();
        builder.Services.AddSingleton<ReportExport>();
        builder.Services.AddSingleton<DashboardLayoutService>();
        builder.Services.AddSingleton<DashboardAlertService>();
        builder.Services.AddSingleton<GridColumnLayoutService>();
        builder.Services.AddSingleton<BackOfficeSearchService>();
        builder.Services.AddSingleton<BackOfficeNav>();
        builder.Services.AddSingleton<SiteSwitch>();

        // Client errors go to the error logger, unobserved task exceptions too.
        builder.Logging.AddProvider(new ClientErrorLoggerProvider());
        ClientErrorLoggerProvider.WatchUnobservedTasks();

        var app = builder.Build();

        // The locale has to be in effect before the first format string renders
        LocaleService.Apply(app.Services.GetRequiredService<IAppStorage>());

        // Seed the venue server this build is for - the remote door, or the one
        // on this machine - so the site list shows it on the first visit.
        if (!string.IsNullOrWhiteSpace(local))
        {
            app.Services.GetRequiredService<DirectorySession>().EnterLocalMode();
            var venueSite = new Site
            {
                Id = "local",
                Name = string.IsNullOrWhiteSpace(localName) ? new Uri(local).Host : localName,
                ReportsBaseUrl = local.TrimEnd('/'),
            };
            var sites = app.Services.GetRequiredService<SiteStore>();
            sites.Import(new[] { venueSite });
            sites.Apply(venueSite, app.Services.GetRequiredService<JalsaLixApi>());
        }

        if (deviceMode)
        {
            // Start the pipe server through which another launch can ask this
            // one to shut down.
            var host = TillMode ? app.Services.GetRequiredService<TillHost>() : null;
            TillPipes.StartShutdownServer(() =>
                Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (host is not null) await host.ExitCoreAsync();
                    else Microsoft.Maui.Controls.Application.Current?.Quit();
                }));

            // A role reports whether it is busy: an update blocker on a till,
            // otherwise someone signed in.
            if (TillScreen.IsRole)
            {
                var dir = app.Services.GetRequiredService<DirectorySession>();
                var session = app.Services.GetRequiredService<WaiterSession>();
                // Busy decides whether another launch may shut this one down or update it.
                TillPipes.StartBusyLoop(() => host is not null ? host.UpdateBlocker() is not null : dir.IsSignedIn || session.Current != null);
            }
        }

        return app;
    }

    private sealed class PosDoorNavigation : Microsoft.AspNetCore.Components.NavigationManager
    {
        public PosDoorNavigation(string apiBase)
        {
            var door = apiBase.TrimEnd('/') + "/app/";
            Initialize(door, door);
        }
    }
}
