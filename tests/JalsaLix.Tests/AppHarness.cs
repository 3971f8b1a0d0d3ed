using Bunit;
using System.Collections.Concurrent;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace JalsaLix.Tests;

/// <summary>
/// The app's services registered the way 001's MauiProgram registers them for a web launch that
/// starts on a saved venue (the stand-in): the site "local" seeded and applied, local mode entered.
/// The platform pieces 001 supplies (preferences, till shell, start mode) are the small doubles below.
/// </summary>
public static class AppHarness
{
    public static JalsaLixApi AddApp(this IServiceCollection services, VenueFixture venue, JalsaLixApi? api = null, Action<IServiceCollection>? platform = null)
    {
        api ??= venue.NewApi();
        var storage = new MemoryStorage();
        services.AddMudServices();
        services.AddSingleton<IAppStorage>(storage);
        services.AddSingleton(sp => new PosLook(sp.GetRequiredService<IAppStorage>(), false));
        services.AddSingleton(new HttpClient { Timeout = TimeSpan.FromSeconds(100) });
        services.AddSingleton(_ => new ReportHttpClient());
        services.AddSingleton(api);
        services.AddSingleton<ImageCacheService>();
        services.AddSingleton<SiteStore>();
        services.AddSingleton<PrintAreaService>();
        services.AddSingleton<DirectorySitesService>();
        services.AddSingleton<DirectorySession>();
        services.AddSingleton<AppCrumbs>();
        services.AddSingleton<PosMenuService>();
        services.AddSingleton<PosNavMenuService>();
        services.AddSingleton<PosRestaurantView>();
        services.AddSingleton<FloorDesignerClipboard>();
        services.AddSingleton<PosOrderSession>();
        services.AddSingleton<PosClientLog>();
        services.AddSingleton<PosOpRunner>();
        services.AddSingleton<WaiterSession>();
        services.AddSingleton<ConnectionMonitor>();
        services.AddSingleton<RemoteAuthMonitor>();
        services.AddSingleton<LanConnectionService>();
        services.AddSingleton<ITillShell, WebTillShell>();
        services.AddSingleton<ITabletShell, NullTabletShell>();
        services.AddSingleton<IAppStartMode, WebStartMode>();
        services.AddScoped(sp => new LocalHostMode(sp.GetRequiredService<NavigationManager>()));
        services.AddSingleton<LocaleService>();
        services.AddSingleton<CompareFilters>();
        services.AddSingleton<ReportShares>();
        services.AddSingleton<ReportPrint>();
        services.AddSingleton<ReportExport>();
        services.AddSingleton<DashboardLayoutService>();
        services.AddSingleton<DashboardAlertService>();
        services.AddSingleton<GridColumnLayoutService>();
        services.AddSingleton<BackOfficeSearchService>();
        services.AddSingleton<BackOfficeNav>();
        services.AddSingleton<SiteSwitch>();
        platform?.Invoke(services);
        return api;
    }

    /// <summary>What MauiProgram does after Build for a launch with a saved venue.</summary>
    public static void SeedVenue(this IServiceProvider sp, VenueFixture venue)
    {
        sp.GetRequiredService<DirectorySession>().EnterLocalMode();
        var site = new Site { Id = "local", Name = "Harbour Grill", ReportsBaseUrl = venue.BaseUrl };
        var sites = sp.GetRequiredService<SiteStore>();
        sites.Import([site]);
        sites.Apply(site, sp.GetRequiredService<JalsaLixApi>());
    }
}

/// <summary>Preferences in memory (001's MauiPreferencesStorage is not in the build yet).</summary>
public sealed class MemoryStorage : IAppStorage
{
    private readonly ConcurrentDictionary<string, string> _values = new(), _cache = new(), _session = new();
    public string GetString(string key) => _values.TryGetValue(key, out var v) ? v : null!;
    public void SetString(string key, string value) { if (value is null) _values.TryRemove(key, out _); else _values[key] = value; }
    public string? GetCacheString(string key) => _cache.TryGetValue(key, out var v) ? v : null;
    public void SetCacheString(string key, string value) => _cache[key] = value;
    public string? GetSessionString(string key) => _session.TryGetValue(key, out var v) ? v : null;
    public void SetSessionString(string key, string value) => _session[key] = value;
}

/// <summary>The web launch's till shell: not a till (001's NullTillShell is not in the build yet).</summary>
public sealed class WebTillShell : ITillShell
{
    public bool IsTill => false;
    public bool Familiar => false;
    public bool IsKitchenScreen => false;
    public bool HasWindow => false;
    public bool CanPair => false;
    public bool ViaInternet => false;
    public string? ServiceBase => null;
    public double? CssPxPerMm => null;
    public List<string> Lines { get; } = [];
    public void Log(string line) => Lines.Add(line);
    public Task ToggleFullScreenAsync() => Task.CompletedTask;
    public Task ExitAsync(TillExitKind kind) => Task.CompletedTask;
    public event Action<TillExitKind>? ExitRequested { add { } remove { } }
    public event Action<string, bool>? DeviceActivity { add { } remove { } }
}

/// <summary>The Windows app's start mode (001's WindowsAppStartMode), with the network search answering <see cref="Found"/>.</summary>
public sealed class WebStartMode : IAppStartMode
{
    public bool CanChoose => true;
    public bool RunningAsTill => false;
    public bool Asking => false;
    public string PairedTitle => "";
    public string? VenueService { get; set; }
    public bool CanUseVenue => true;
    public List<FoundService> Found { get; } = [];
    public List<FoundService> Used { get; } = [];
    public Task<bool> SwitchAsync(bool till) => Task.FromResult(false);
    public Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<FoundService>>(Found);
    public Task UseVenueAsync(FoundService venue) { Used.Add(venue); return Task.CompletedTask; }
}

/// <summary>Secrets in memory (the platform's secure storage).</summary>
public sealed class MemorySecrets : ISecretStore
{
    public Dictionary<string, string> Values { get; } = new();
    public Task<string> GetAsync(string key) => Task.FromResult(Values.TryGetValue(key, out var v) ? v : null!);
    public Task SetAsync(string key, string value) { Values[key] = value; return Task.CompletedTask; }
    public bool Remove(string key) => Values.Remove(key);
    public void RemoveAll() => Values.Clear();
}

/// <summary>A navigation manager at a fixed base, as the app's renderer has one.</summary>
public sealed class FixedNav : NavigationManager
{
    public FixedNav(string baseUri = "https://app.example/") => Initialize(baseUri, baseUri);
    protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
}

/// <summary>
/// Navigation as the app's web view does it: the address moves at once and the move is announced
/// afterwards, on the renderer's <see cref="Dispatcher"/>. (bunit's own announces it inside the
/// caller's render, where a page that navigates from OnParametersSet is handed its new query and
/// runs again.)
/// </summary>
public sealed class WebViewNav : NavigationManager
{
    public WebViewNav(string baseUri = "http://localhost/") => Initialize(baseUri, baseUri);
    public Microsoft.AspNetCore.Components.Dispatcher? Dispatcher { get; set; }
    protected override void SetNavigationLockState(bool value) { }

    protected override void NavigateToCore(string uri, NavigationOptions options)
    {
        Uri = ToAbsoluteUri(uri).ToString();
        var dispatcher = Dispatcher!;
        _ = Task.Run(() => dispatcher.InvokeAsync(() => NotifyLocationChanged(false)));
    }
}

/// <summary>
/// The network between the app and the stand-in: requests to <see cref="Lan"/> hosts reach
/// 127.0.0.1 (as a venue PC on the Wi-Fi would); <see cref="LoseAnswer"/> lets a request reach the
/// service and then drops its answer, <see cref="FailBefore"/> drops the request before it leaves.
/// </summary>
public sealed class VenueNetwork : DelegatingHandler
{
    public VenueNetwork() : base(new HttpClientHandler()) { }
    public HashSet<string> Lan { get; } = [];
    public Func<HttpRequestMessage, bool> LoseAnswer { get; set; } = _ => false;
    public Func<HttpRequestMessage, bool> FailBefore { get; set; } = _ => false;
    public List<string> Sent { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        if (request.RequestUri is { } u && Lan.Contains(u.Host))
            request.RequestUri = new UriBuilder(u) { Host = "127.0.0.1" }.Uri;
        lock (Sent) Sent.Add(request.RequestUri!.AbsolutePath.Split('/')[^1]);
        if (FailBefore(request)) throw new HttpRequestException("The network is down (test).");
        var response = await base.SendAsync(request, ct);
        if (LoseAnswer(request)) { response.Dispose(); throw new HttpRequestException("The answer was lost (test)."); }
        return response;
    }
}

/// <summary>
/// A bunit renderer with the app's services and a dialog host, for the jobs that run through
/// MudBlazor dialogs: start a flow with <see cref="Run{T}"/>, then answer its dialogs.
/// </summary>
public sealed class Ui : IAsyncDisposable
{
    public Bunit.BunitContext Ctx { get; } = new();
    public JalsaLixApi Api { get; }
    private Bunit.IRenderedComponent<MudBlazor.MudDialogProvider>? _dialogs;

    public Ui(VenueFixture venue, JalsaLixApi? api = null, Action<IServiceCollection>? platform = null)
    {
        Ctx.JSInterop.Mode = Bunit.JSRuntimeMode.Loose;
        Api = Ctx.Services.AddApp(venue, api, platform);
        var sites = Ctx.Services.GetRequiredService<SiteStore>();
        var site = new Site { Id = "local", Name = "Harbour Grill", ReportsBaseUrl = venue.BaseUrl };
        sites.Import([site]);
        sites.ApplyTransient(site, Api);
    }

    /// <summary>The manager signed in through the session, as the Login page does.</summary>
    public static async Task<Ui> ManagerAsync(VenueFixture venue)
    {
        var ui = new Ui(venue);
        var signedIn = await ui.Get<WaiterSession>().PasswordSignInAsync("manager", "manager1");
        Xunit.Assert.True(signedIn.Success, signedIn.Error);
        return ui;
    }

    public T Get<T>() where T : notnull => Ctx.Services.GetRequiredService<T>();
    public Bunit.IRenderedComponent<MudBlazor.MudDialogProvider> Dialogs => _dialogs ??= Ctx.Render<MudBlazor.MudDialogProvider>();

    /// <summary>Starts a flow on the renderer's dispatcher (dialogs need it) without waiting for it.</summary>
    public Task<T> Run<T>(Func<Task<T>> flow) { _ = Dialogs; return Ctx.Renderer.Dispatcher.InvokeAsync(flow); }
    public Task Run(Func<Task> flow) { _ = Dialogs; return Ctx.Renderer.Dispatcher.InvokeAsync(flow); }

    public void Type(string text, int input = 0) => Dialogs.WaitForAssertion(() => Dialogs.FindAll("input")[input].Input(text));
    /// <summary>Finds and clicks on the renderer's dispatcher, so no render in between drops the button's handler.</summary>
    public void Click(string label) => Dialogs.WaitForAssertion(() =>
        Dialogs.InvokeAsync(() => Dialogs.FindAll("button").First(b => b.TextContent.Trim() == label).Click()).GetAwaiter().GetResult());
    public void Sees(string text)
    {
        try { Dialogs.WaitForAssertion(() => Xunit.Assert.Contains(text, Dialogs.Markup), TimeSpan.FromSeconds(5)); }
        catch (Exception ex) { throw new Xunit.Sdk.XunitException($"Not shown: {text}\n{Dialogs.Markup}", ex); }
    }
    public IEnumerable<string> Snacks => Get<MudBlazor.ISnackbar>().ShownSnackbars.Select(s => s.Message?.ToString() ?? "");

    public ValueTask DisposeAsync() => Ctx.DisposeAsync();
}
