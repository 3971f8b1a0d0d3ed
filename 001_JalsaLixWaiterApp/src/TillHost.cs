using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// The till's own program on this PC: where each copy keeps its files (its folder under
/// <see cref="Home"/>), its log, and its pairing with the venue service (till.json, the secret
/// protected for the Windows user); and, as the till's shell, what the shared UI asks of the till.
/// </summary>
public sealed class TillHost : ITillShell, ITillPairing, IUpdateHost
{
    public const string PairingFile = "till.json";

    /// <summary>The variable that moves <see cref="Home"/> elsewhere (a second install, a test).</summary>
    public const string HomeVariable = "JALSALIX_HOME";

    /// <summary>Extra DPAPI entropy for the till's secret.</summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("JalsaLix.Till.v1");

    private static readonly object LogGate = new();

    private static readonly string AppVersion = typeof(TillHost).Assembly.GetName().Version?.ToString(3) ?? "?";

    private readonly JalsaLixApi _api;
    private readonly WaiterSession _session;
    private readonly DirectorySession _dir;
    private readonly SiteStore _sites;
    private readonly ITabletStore? _tablets;

    public TillHost(JalsaLixApi api, WaiterSession session, DirectorySession dir, SiteStore sites, ITabletStore? tablets = null)
    {
        _api = api;
        _session = session;
        _dir = dir;
        _sites = sites;
        _tablets = tablets;
    }

    // ---- Folders and files --------------------------------------------

    /// <summary>The base folder of every copy on this PC: AppData\Local\JalsaLix, unless moved.</summary>
    public static string Home { get; } = Environment.GetEnvironmentVariable(HomeVariable) is { Length: > 0 } moved
        ? Path.GetFullPath(moved)
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalsaLix");

    /// <summary>Home is not the usual folder, so nothing is written to the user's own Start menu or Desktop.</summary>
    public static bool HomeMoved => Environment.GetEnvironmentVariable(HomeVariable) is { Length: > 0 };

    /// <summary>This copy's folder: Home for the copy without a screen name, else Home\&lt;name&gt;.</summary>
    public static string Folder => TillScreen.FolderOf(TillScreen.Name);

    /// <summary>The browser profile of this copy, so copies never share cookies or storage.</summary>
    public static string? WebViewDataFolder => Path.Combine(Folder, "WebView2");

    /// <summary>Appends a line to this copy's till.log; a log that cannot be written loses the line.</summary>
    public static void Log(string line)
    {
        try
        {
            lock (LogGate)
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, "till.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    /// <summary>The till pairing kept in <paramref name="folder"/>, without reading its secret.</summary>
    public static (Guid CrId, string Title, int? CrType)? PairingIn(string folder)
        => Read(folder) is { } p ? (p.CrId, p.Title ?? "Till", p.CrType) : null;

    /// <summary>The identity in <paramref name="folder"/> as stored: a copied folder holds the same protected secret.</summary>
    public static (Guid Id, string Secret)? IdentityIn(string folder)
        => Read(folder) is { SecretProtected: { Length: > 0 } secret } p ? (p.CrId, secret) : null;

    /// <summary>The title of the device pairing in <paramref name="folder"/>: a till's, else a tablet's; null for none.</summary>
    public static string? DevicePairingIn(string folder)
        => PairingIn(folder)?.Title ?? WindowsTabletStore.PairingIn(folder)?.Title;

    /// <summary>Removes this copy's till pairing (a copy of another copy's).</summary>
    public static void DeleteCopiedPairing()
    {
        try
        {
            File.Delete(Path.Combine(Folder, PairingFile));
        }
        catch (IOException ex)
        {
            Log("Could not remove the copied pairing: " + ex.Message);
        }
    }

    /// <summary>This copy's device pairing title, till or tablet.</summary>
    public static string? SavedDeviceTitle => DevicePairingIn(Folder);

    /// <summary>The service address this copy's till pairing was made at.</summary>
    public static string? SavedServiceBase => Read(Folder)?.ServiceBase;

    /// <summary>This copy's folder holds a tablet pairing, so a plain Till start becomes a tablet.</summary>
    public static bool SavedTabletPairing => WindowsTabletStore.PairingIn(Folder) != null;

    /// <summary>This copy's till title; null while unpaired.</summary>
    public static string? SavedTitle => PairingIn(Folder)?.Title;

    // ---- ITillShell ---------------------------------------------------

    public bool IsTill => MauiProgram.TillMode;

    public bool Familiar => true;

    public bool IsKitchenScreen => TillScreen.Role is TillRole.Kds or TillRole.Ods;

    public bool HasWindow => true;

    public bool CanPair => true;

    /// <summary>The till reaches its service on the venue network only.</summary>
    public bool ViaInternet => false;

    public string? ServiceBase => SavedServiceBase;

    /// <summary>Not known: the screen's physical size is not asked for.</summary>
    public double? CssPxPerMm => null;

    public event Action<TillExitKind>? ExitRequested;

    /// <summary>The till's device worker (printing, the cash drawer) reports here; it does not run in this program, so nothing reports.</summary>
    public event Action<string, bool>? DeviceActivity { add { } remove { } }

    void ITillShell.Log(string line) => Log(line);

    public void NewTicketChime() => KitchenChime.Play();

    public Task ToggleFullScreenAsync() => Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(TillWindow.ToggleFullScreen);

    public async Task ExitAsync(TillExitKind kind)
    {
        if (kind == TillExitKind.Minimize)
        {
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(TillWindow.Minimize);
            return;
        }
        await ExitCoreAsync();
    }

    /// <summary>
    /// The window's close was asked for. Under the kiosk the till asks first (ExitRequested: a
    /// confirmation and the service's authorisation) and the window stays; returns whether it may close now.
    /// </summary>
    public bool CloseRequested()
    {
        if (!TillKiosk.On)
        {
            return true;
        }
        ExitRequested?.Invoke(TillExitKind.Exit);
        return false;
    }

    /// <summary>Leaves the till and closes the app (on the UI thread, wherever the request came from).</summary>
    public async Task ExitCoreAsync()
    {
        await LeaveAsync();
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() => Microsoft.Maui.Controls.Application.Current?.Quit());
    }

    /// <summary>Ends the till's sign-in before another copy or mode takes over this PC's screen.</summary>
    public Task LeaveAsync()
    {
        Log("Leaving the till" + (SavedTitle is { } title ? " (" + title + ")" : ""));
        _session.Logout();
        return Task.CompletedTask;
    }

    // ---- IUpdateHost --------------------------------------------------

    public string? UpdateBlocker() => _session.Operator is not null ? "an operator is signed in" : null;

    /// <summary>A till goes back with its service when the service was rolled back.</summary>
    public bool FollowsRollback => true;

    /// <summary>The till runs no background worker of its own here: there is nothing to stop.</summary>
    public Task StopWorkerForUpdateAsync(TimeSpan bound) => Task.CompletedTask;

    public void ResumeWorker()
    {
    }

    // ---- ITillPairing -------------------------------------------------

    public bool IsPaired => PairingIn(Folder) is not null;

    public string? Title => SavedTitle;

    public Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default)
        => ServiceFinder.FindAsync(_api, SavedServiceBase, ct);

    public async Task<string?> PairAsync(string serviceBase, string code)
    {
        var at = serviceBase.TrimEnd('/');
        var (kind, platform) = DevicePairing.KindFor(await _api.GetHelloAtAsync(at), DevicePairing.PlatformWindows) ?? (null, null);
        var spent = await DevicePairing.SpendAsync(_api, at, code, Environment.MachineName, AppVersion, kind, platform!);
        if (spent.Answer is not { } answer)
        {
            return spent.AnswerLost
                ? spent.Error + " If Back Office > POS Terminals shows this till paired, unpair it there and make a new code."
                : spent.Error;
        }
        var route = DevicePairing.RouteOf(kind, answer.cr_type, DevicePairing.PlatformWindows);
        if (route == DevicePairing.Route.Tablet)
        {
            return await BecomeTabletAsync(at, answer, spent.Secret);
        }
        // A screen role pairs only as its own kind: a KDS copy never keeps a POS number.
        if (route == DevicePairing.Route.Release
            || (TillScreen.ExpectedCrType is { } expected && (answer.cr_type ?? 0) != expected))
        {
            var released = await ReleaseAtAsync(at, answer.cr_id, spent.Secret);
            return route == DevicePairing.Route.Release
                ? DevicePairing.ReleasedText(kind, answer, released)
                : $"This code is for a {TillScreen.KindOf(answer.cr_type ?? 0)} ({answer.cr_title}), and this screen is {TillScreen.WindowTitle}. "
                  + (released ? "Nothing was kept." : $"Unpair {answer.cr_title} in Back Office > POS Terminals.");
        }
        try
        {
            Write(Folder, new PairingData
            {
                ServiceBase = at,
                CrId = answer.cr_id,
                CrNr = answer.cr_nr,
                Title = answer.cr_title,
                CrType = answer.cr_type,
                SiteName = answer.company_name,
                SecretProtected = Protect(spent.Secret),
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or PlatformNotSupportedException)
        {
            var released = await ReleaseAtAsync(at, answer.cr_id, spent.Secret);
            return $"This till could not keep its key ({ex.Message}). "
                + (released ? "Nothing was kept - try again." : $"Unpair {answer.cr_title} in Back Office > POS Terminals, then try again.");
        }
        Log($"Paired as {answer.cr_title} at {at}");
        return null;
    }

    public async Task<string?> StartAsync()
    {
        if (Read(Folder) is not { } pairing)
        {
            return "This till is not paired.";
        }
        string secret;
        try
        {
            secret = Unprotect(pairing.SecretProtected ?? "");
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or PlatformNotSupportedException)
        {
            return $"This till cannot read its key ({ex.Message}): unpair {pairing.Title} in Back Office > POS Terminals and pair it again.";
        }
        // The till's service is the venue's local site.
        _dir.EnterLocalMode();
        var site = new Site
        {
            Id = "local",
            Name = string.IsNullOrWhiteSpace(pairing.SiteName) ? new Uri(pairing.ServiceBase!).Host : pairing.SiteName,
            ReportsBaseUrl = pairing.ServiceBase,
        };
        _sites.Import(new[] { site });
        _sites.Apply(site, _api);
        var login = await _session.TillSignInAsync(pairing.CrId, secret);
        if (!login.Success || login.Value is null)
        {
            return $"Could not sign in {pairing.Title}: {login.Error ?? "the site service did not answer."}";
        }
        if (login.Value.IsError || string.IsNullOrEmpty(login.Value.Token))
        {
            return $"{pairing.Title} was refused: {login.Value.Message ?? "the site service refused the sign-in."}";
        }
        Log($"Signed in as {pairing.Title} at {pairing.ServiceBase}");
        _ = TillUpdater.OnSignedInAsync(_api, this);
        return null;
    }

    /// <summary>
    /// A tablet's code: the pairing goes to the tablet store, and the app starts again in device
    /// mode, where the saved tablet pairing makes it a tablet.
    /// </summary>
    private async Task<string?> BecomeTabletAsync(string at, JalsaLix.ApiContracts.TillPairResponse_Api answer, string secret)
    {
        string? error = null;
        if (_tablets is not { Supported: true } tablets || TillScreen.IsRole)
        {
            error = "A screen of this till cannot be a tablet.";
        }
        else
        {
            try
            {
                var hello = await _api.GetHelloAtAsync(at);
                await tablets.SaveAsync(new TabletConfig
                {
                    ServiceBase = at,
                    CrId = answer.cr_id,
                    CrNr = answer.cr_nr,
                    SiteName = string.IsNullOrWhiteSpace(answer.company_name) ? new Uri(at).Host : answer.company_name,
                    ServiceMachine = hello?.os_machinename?.Trim(),
                    Secret = secret,
                });
            }
            catch (Exception ex)
            {
                error = $"This device could not keep its key ({ex.Message}).";
            }
        }
        if (error is not null)
        {
            var released = await ReleaseAtAsync(at, answer.cr_id, secret);
            return error + " " + (released ? "Nothing was kept." : $"Unpair {answer.cr_title} in Back Office > POS Terminals.");
        }
        Log($"Paired as {answer.cr_title} (a tablet) at {at}");
        await LeaveAsync();
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() => AppStartMode.Relaunch(StartMode.Till, save: false));
        return null;
    }

    /// <summary>Signs in as the terminal at exactly this address and unpairs it there; false on any failure.</summary>
    private async Task<bool> ReleaseAtAsync(string at, Guid crId, string secret)
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            var login = await _api.TerminalLoginAtAsync(at, crId, secret, cts.Token);
            if (!login.Success || string.IsNullOrEmpty(login.Value?.Token))
            {
                return false;
            }
            var res = await _api.UnpairTillAtAsync(at, login.Value.Token, crId, cts.Token);
            return res.Success && res.Value is { IsError: false };
        }
        catch
        {
            return false;
        }
    }

    // ---- till.json ------------------------------------------------------

    private static PairingData? Read(string folder)
    {
        try
        {
            var path = Path.Combine(folder, PairingFile);
            var data = File.Exists(path) ? JsonSerializer.Deserialize<PairingData>(File.ReadAllText(path)) : null;
            return data is { CrId: var id } && id != Guid.Empty ? data : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static void Write(string folder, PairingData data)
    {
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, PairingFile);
        var temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        if (!OperatingSystem.IsWindows())
        {
            // Without DPAPI the secret is as safe as the file: this user's only.
            File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>DPAPI for the Windows user; elsewhere the file's permissions keep it (see <see cref="Write"/>).</summary>
    private static string Protect(string secret) => OperatingSystem.IsWindows()
        ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), Entropy, DataProtectionScope.CurrentUser))
        : "plain:" + secret;

    private static string Unprotect(string stored) => OperatingSystem.IsWindows()
        ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), Entropy, DataProtectionScope.CurrentUser))
        : stored.StartsWith("plain:", StringComparison.Ordinal) ? stored["plain:".Length..] : throw new CryptographicException("the key was protected on Windows");

    private sealed class PairingData
    {
        public string? ServiceBase { get; set; }
        public Guid CrId { get; set; }
        public int CrNr { get; set; }
        public string? Title { get; set; }
        public int? CrType { get; set; }
        public string? SiteName { get; set; }
        public string? SecretProtected { get; set; }
    }
}
