using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

public sealed class TabletHost : ITabletShell, IDisposable
{
    public const string DeviceKind = "tablet";
    public const int TabletCrType = 30;
    private readonly JalsaLixApi _api;
    private readonly WaiterSession _session;
    private readonly DirectorySession _dir;
    private readonly SiteStore _sites;
    private readonly ITabletStore _store;
    private readonly IServiceFinder _finder;
    private readonly LocalHostMode _local;
    private readonly ConnectionMonitor _monitor;
    private readonly ITabletAppHooks? _hooks;
    private TabletConfig? _cfg;
    private bool _loaded;
    private bool _lostKey;
    private bool _rerouting;
    private readonly TabletReconnect _reconnect;
    private SynchronizationContext? _ui;
    // The version a tablet reports in a pairing request: its own assembly version.
    private static readonly string AppVersion = typeof(TabletHost).Assembly.GetName().Version?.ToString(3) ?? "?";

    public TabletHost(JalsaLixApi api, WaiterSession session, DirectorySession dir, SiteStore sites, ITabletStore store,
        IServiceFinder finder, LocalHostMode local, ConnectionMonitor monitor, TimeProvider? clock = null,
        ITabletAppHooks? hooks = null, bool? internetOnly = null)
    {
        _reconnect = new TabletReconnect(clock, null);
        _hooks = hooks;
        _internetOnly = internetOnly;
        _api = api;
        _session = session;
        _dir = dir;
        _sites = sites;
        _store = store;
        _finder = finder;
        _local = local;
        _monitor = monitor;
        // These handlers are subscribed here and removed in Dispose. Without disposal, the API and
        // monitor keep this host alive.
        _api.TerminalLoginRefused += OnTerminalLoginRefused;
        _api.DeviceLicenceRefused += OnDeviceLicenceRefused;
        _monitor.Changed += OnMonitorChanged;
    }

    /// <summary>
    /// In the browser, pairing needs the local host. Other platforms only need a store that
    /// supports it.
    /// </summary>
    public bool CanPair => _store.Supported && (_local.IsActive || !OperatingSystem.IsBrowser());

    // Browser shell: this app is a tablet that reaches its service over the internet only.
    // An explicit value overrides the detection.
    public bool InternetOnly => _internetOnly ?? (_store.Supported && OperatingSystem.IsBrowser() && !_local.IsActive && (ModuleHost.Current is null || ModuleHost.Current == ModuleHost.Pos));

    private readonly bool? _internetOnly;
    // The name a pairing request carries in this shell.
    public const string InternetDeviceName = "Browser tablet (internet)";
    // Told when the service went silent mid-pairing over the internet.
    public const string LostAnswerText = "The answer did not arrive. If Back Office > POS Terminals shows this tablet paired, unpair it there";

    public bool IsPaired => _cfg is not null;
    /// <summary>
    /// For example, CrNr 3 with site "Cafe" gives "Tablet #3 · Cafe". With no site name, it gives
    /// "Tablet #3".
    /// </summary>
    public string? Title => _cfg is null ? null : $"Tablet #{_cfg.CrNr}{(string.IsNullOrWhiteSpace(_cfg.SiteName) ? "" : " · " + _cfg.SiteName)}";
    public int? Nr => _cfg?.CrNr;
    public string? ServiceBase => _cfg?.ServiceBase;
    public bool ViaInternet { get; private set; }
    public bool Refused { get; private set; }
    public string? RefusedReason { get; private set; }
    // A note on how this tablet's version relates to the service's. Browser tablets and a shell
    // with its own update flow show no note.
    public string? VersionNote { get; private set; }

    private void NoteVersion(string serviceVersion)
    {
        // Setting a note here only happens after a service answered. A browser or self-updating
        // shell leaves VersionNote unchanged.
        if (OperatingSystem.IsBrowser() || _hooks?.UpdatesItself == true) return;
        VersionNote = TabletVersionNote.For(AppVersion, serviceVersion);
    }

    private async Task SignedInAsync()
    {
        if (_hooks is null) return;
        // Failures of the hook are swallowed, so a sign-in that already succeeded still returns
        // success.
        try { await _hooks.AfterSignInAsync(this); } catch { }
    }

    /// <summary>The tablet identity was refused by its own service, or the device licence was refused
    /// during a tablet session - the app should forget this tablet.</summary>
    public event Action? IdentityRefused;

    /// <summary>The saved tablet config (if any) - without auto-login.</summary>
    public async Task<bool> LoadAsync()
    {
        // Loading runs once. Later calls answer from memory, and Kept and Forgotten keep that
        // memory current.
        if (_loaded) return _cfg is not null;
        _loaded = true;
        if (!_store.Supported) return false;
        try { _cfg = await _store.LoadAsync(); }
        catch { _cfg = null; }
        // A key counts as lost only when the store reports a failed read. A store that is simply
        // empty means "not paired" and is not refused.
        _lostKey = _cfg is null && _store.LastReadFailed;
        if (_lostKey) Refuse(LostKeyText);
        return _cfg is not null;
    }

    /// <summary>Site services that answer: in the local host, the host itself; otherwise whatever
    /// the finder reports, starting from the stored address.</summary>
    public async Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default)
    {
        if (_local.IsActive && _local.ApiBase is { } local)
        {
            var answer = await _api.GetHelloAtAsync(local, ct);
            return answer is null ? System.Array.Empty<FoundService>() : new[] { FoundService.From(local, answer, false) };
        }
        return await _finder.FindAsync(_cfg?.ServiceBase, ct);
    }

    /// <summary>Redeem a pairing code against a service (a found one, or a typed/pasted address).
    /// Null = paired and kept; otherwise the error text.</summary>
    public Task<string?> PairAsync(string serviceBase, string code) =>
        CanPair ? PairAtAsync(serviceBase.TrimEnd('/'), code, _store.DeviceName, ConfigOfAsync)
                : Task.FromResult<string?>("This app cannot be paired as a tablet here.");

    /// <summary>Redeem a pairing code over the venue's internet address. Same null-or-error
    /// contract as PairAsync.</summary>
    public Task<string?> PairOverInternetAsync(PairingRoute route, string code) =>
        InternetOnly && route.ViaInternet
            ? PairAtAsync(route.At.TrimEnd('/'), code, InternetDeviceName, (_, answer, secret) => Task.FromResult(ConfigOf(route.Routes, answer, secret)), LostAnswerText)
            : Task.FromResult<string?>("This app cannot be paired over the internet.");

    // Redeem the pairing code at a site service and keep the identity. `configOf` builds the config to store.
    private async Task<string?> PairAtAsync(
        string at, string code, string hostName,
        Func<string, TillPairResponse_Api, string, Task<TabletConfig>> configOf,
        string? lostAnswer = null)
    {
        // 32 random bytes become a 64-character hex secret. The service learns it only through
        // this request, and the device keeps it only if SaveAsync succeeds.
        var secret = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var res = await _api.PairTillAtAsync(at, new TillPairRequest_Api
        {
            code = code.Trim(),
            secret = secret,
            host_name = hostName,
            app_version = AppVersion,
            device_kind = DeviceKind
        });
        if (!res.Success || res.Value is null)
        {
            // On a 404 the service may be too old to pair: if it still answers its hello,
            // name its version instead of the bare error.
            var mayBeTooOld = res.HttpStatus == 404;
            Hello_Api? old = null;
            // The hello probe runs only on a 404. It picks the too-old message only when the
            // address still answers a hello.
            if (mayBeTooOld) { old = await _api.GetHelloAtAsync(at); mayBeTooOld = old is not null; }
            if (mayBeTooOld && old is not null)
                return FoundService.TooOldToPairText(FoundService.From(at, old, false).Version);
            // Only internet pairing passes lostAnswer. A LAN pairing with no answer falls through
            // to the generic error.
            if (res.NoAnswer && lostAnswer is not null) return lostAnswer;
            return res.Error ?? "Pairing failed.";
        }
        // The service has already registered this secret for a terminal of another type, so it is
        // released instead of being kept as a tablet.
        if (res.Value.cr_type != TabletCrType)      // the code is registered for a different terminal type
        {
            // Release that unintended registration so the service does not keep it.
            var released = await ReleaseAtAsync(at, res.Value.cr_id, secret);
            return $"This code is not a tablet's ({res.Value.cr_title}). " +
                (released ? "Nothing was kept. "
                          : $"Unpair {res.Value.cr_title} in Back Office > POS Terminals. ") +
                "Make a code on a Tablet terminal (a site service of this version or newer).";
        }
        var cfg = await configOf(at, res.Value, secret);
        try { await _store.SaveAsync(cfg); }
        catch (Exception ex)
        {
            // The service now points at this tablet, but the device could not keep the key:
            // release the registration right away if possible.
            var released = await ReleaseAtAsync(at, cfg.CrId, secret);
            return $"This device could not keep its key ({ex.Message}). " +
                (released ? "Nothing was kept - try again."
                          : $"Unpair Tablet #{cfg.CrNr} in Back Office > POS Terminals, then try again.");
        }
        Kept(cfg);
        // Null is the success value of the contract. Every failure path above returns text
        // instead.
        return null;
    }

    /// <summary>Keep a tablet whose pairing was already redeemed elsewhere. Null = kept; otherwise
    /// the error text.</summary>
    public async Task<string?> AdoptPairingAsync(TabletAdoption adoption)
    {
        if (!CanPair) return "This app cannot be paired as a tablet here.";
        if (adoption.Answer.cr_type != TabletCrType)
            return $"This code is not a tablet's ({adoption.Answer.cr_title}).";
        var at = adoption.ServiceBase.TrimEnd('/');
        // Routes from an adoption give the config directly. Without them, the service is asked for
        // its hello to get the machine name.
        var cfg = adoption.Routes is { } r
            ? ConfigOf(r, adoption.Answer, adoption.Secret)
            : await ConfigOfAsync(at, adoption.Answer, adoption.Secret);
        try { await _store.SaveAsync(cfg); }
        catch (Exception ex)
        {
            // The pairing was already redeemed elsewhere, so say which unpair to use.
            return $"This device could not keep its key ({ex.Message}). " +
                $"Unpair Tablet #{cfg.CrNr} in Back Office > POS Terminals, then make a new code.";
        }
        Kept(cfg);
        return null;
    }

    /// <summary>A tablet config for a service reached at `at`; the service machine name comes from
    /// its hello (null when it does not answer).</summary>
    private async Task<TabletConfig> ConfigOfAsync(string at, TillPairResponse_Api answer, string secret)
    {
        var cfg = new TabletConfig
        {
            ServiceBase = at,
            CrId = answer.cr_id,
            CrNr = answer.cr_nr,
            SiteName = string.IsNullOrWhiteSpace(answer.company_name) ? new Uri(at).Host : answer.company_name!,
            Secret = secret
        };
        var hello = await _api.GetHelloAtAsync(at);
        cfg.ServiceMachine = hello?.os_machinename?.Trim();
        return cfg;
    }

    /// <summary>A tablet config from the pairing routes: the LAN address, the internet address as
    /// relay (https only), and LanConfirmed false when the routes do not confirm the LAN, else
    /// open.</summary>
    private static TabletConfig ConfigOf(PairingRoutes routes, TillPairResponse_Api answer, string secret) => new()
    {
        ServiceBase = routes.LanBase.TrimEnd('/'),
        CrId = answer.cr_id,
        CrNr = answer.cr_nr,
        SiteName = string.IsNullOrWhiteSpace(answer.company_name) ? new Uri(routes.LanBase).Host : answer.company_name!,
        Secret = secret,
        ServiceMachine = routes.Machine,
        RelayBaseUrl = routes.InternetBase is { } i && i.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? i.TrimEnd('/') : null,
        LanConfirmed = routes.LanConfirmed ? null : false
    };

    private void Kept(TabletConfig cfg)
    {
        _cfg = cfg;
        // Without this, a later LoadAsync would read the store again and could replace the new
        // pairing.
        _loaded = true; // so the unlock screen sees the new pairing name
        _lostKey = false;
        Refused = false;
        RefusedReason = null;
        _reconnect.Reached();
    }

    /// <summary>The one-time sequence at the unlock screen: find the service (stored one first), switch
    /// to it, and sign in with the saved tablet key. Returns null on success, else the error text.</summary>
    public Task<string?> StartAsync(bool manual = false) =>
        _startRunning is { IsCompleted: false } running ? running : _startRunning = StartCoreAsync(manual);

    // At most one start at a time: a start still running is shared by later callers.
    private Task<string?>? _startRunning;

    private async Task<string?> StartCoreAsync(bool manual)
    {
        if (!await LoadAsync()) return _lostKey ? LostKeyText : "This tablet is not paired.";
        // Remember the UI context so OnUi can later post route swaps made on pool threads. A null
        // current context keeps the one captured earlier instead of clearing it.
        _ui = SynchronizationContext.Current ?? _ui;
        var cfg = _cfg!;
        Refused = false;  // a fresh attempt gets a fresh evaluation of the refusal
        RefusedReason = null;
        ViaInternet = false;
        if (InternetOnly) return await StartOverInternetAsync(cfg);

        // In the local host, the host's own API base is used instead of the stored address.
        var lan = _local.IsActive && _local.ApiBase is { } local ? local : cfg.ServiceBase;  // the host IS the service
        var hello = await _api.GetHelloAtAsync(lan);
        if (hello is not null && IsOurService(cfg, hello))
        {
            _reconnect.Reached();
            NoteVersion(hello.app_version);
            var s = await SignInAsync(cfg, lan);
            if (s.Success)
            {
                await RememberAsync(cfg, hello);
                await SignedInAsync();
                return null;
            }
            // Only this exact error text counts as a refused identity. Any other failure,
            // including one worded differently, is reported as a plain sign-in error and leaves
            // Refused false.
            return s.Error == "Invalid terminal id or secret." ? Refuse(RefusedText(cfg)) : "Could not sign in " + Title + ": " + s.Error;
        }

        // Nothing at the stored address: search for the service elsewhere on the network (unless the
        // LAN is known unconfirmed or the reconnect backoff says not yet), then try the venue's
        // internet address.
        if (!_local.IsActive)
        {
            // Counted as a miss before asking MaySearch, so the backoff sees this failed attempt.
            _reconnect.Missed();
            IReadOnlyList<FoundService> found = Array.Empty<FoundService>();
            // Searched is recorded before the search runs, so the backoff counts a search even if
            // it finds nothing.
            if (cfg.LanConfirmed is not false && _reconnect.MaySearch(manual))
            {
                _reconnect.Searched();
                found = await _finder.FindAsync(cfg.ServiceBase, CancellationToken.None);
            }
            // The stored address is excluded because its hello above already failed or named
            // another service. Only a different address that identifies as this tablet's service
            // is adopted.
            var alt = found.FirstOrDefault(f => f.BaseUrl != cfg.ServiceBase && IsOurService(cfg, f));
            if (alt is not null)
            {
                _reconnect.Reached();
                NoteVersion(alt.Version);
                cfg.ServiceBase = alt.BaseUrl;
                // Saved before signing in, so the new address is kept even if the sign-in below
                // fails.
                await SaveQuietlyAsync(cfg);          // remember where it answered
                var s = await SignInAsync(cfg, cfg.ServiceBase);
                if (s.Success) { await SignedInAsync(); return null; }
                return s.Error == "Invalid terminal id or secret." ? Refuse(RefusedText(cfg)) : "Could not sign in " + Title + ": " + s.Error;
            }
            if (await RelayIsOursAsync(cfg) is { } relay)
            {
                var s = await SignInAsync(cfg, relay);
                if (!s.Success)
                    return s.Error == "Invalid terminal id or secret." ? Refuse(RefusedText(cfg)) : "Could not sign in " + Title + " over the internet: " + s.Error;
                // The sign-in worked, but an empty or missing relay base from the session means
                // the service grants no internet access. So this route is undone below instead of
                // being used.
                if (_session.TabletRelayBaseUrl is { Length: > 0 })
                {
                    ViaInternet = true;
                    await SignedInAsync();
                    return null;
                }
                // The service no longer grants internet access: forget the relay address.
                cfg.RelayBaseUrl = null;
                await SaveQuietlyAsync(cfg);
                // The relay sign-in already succeeded, so the session must be logged out again
                // before returning an error.
                _session.Logout();
                return $"{Title} works on the venue network only, and the venue network does not reach the service at {Host(cfg.ServiceBase)}.";
            }
        }
        // No hello means nothing answered. A hello from a different service means the address now
        // belongs to another venue or machine.
        return hello is null
            ? $"The site service at {Host(lan)} does not answer. Check the Wi-Fi and that the service PC is on."
            : $"Another JalsaLix service answers at {Host(lan)} ({hello.os_machinename}), not this tablet's.";
    }

    // The browser shell's own route: the venue's internet address only.
    private async Task<string?> StartOverInternetAsync(TabletConfig cfg)
    {
        var route = await RelayIsOursAsync(cfg);
        if (route is null)
            return $"The venue's internet address ({Host(cfg.RelayBaseUrl ?? cfg.ServiceBase)}) does not answer, or another JalsaLix service answers there. Check this device's internet connection.";
        _reconnect.Reached();
        var s = await SignInAsync(cfg, route);
        if (!s.Success)
            return s.Error == "Invalid terminal id or secret." ? Refuse(RefusedText(cfg)) : "Could not sign in " + Title + " over the internet: " + s.Error;
        if (_session.TabletRelayBaseUrl is not { Length: > 0 })
        {
            _session.Logout();
            return $"{Title} is set to the venue network only (Back Office > POS Terminals > Tablet #{cfg.CrNr} > Web access): it can't be used " +
                "over the internet. Ask a manager to set Web access to Also over the internet, or use it on the venue's Wi-Fi.";
        }
        // When the service names a different internet address, adopt it.
        if (PairingLink.InternetBaseOrNull(_session.TabletRelayBaseUrl) is { } internetBase
            && !string.Equals(internetBase, route, StringComparison.OrdinalIgnoreCase))
        {
            cfg.ServiceBase = internetBase;
            cfg.RelayBaseUrl = internetBase;
            // Saved only while this config is still the current one. A forget that ran during the
            // awaits would otherwise write the identity back to the store.
            if (ReferenceEquals(_cfg, cfg)) await SaveQuietlyAsync(cfg);
        }
        ViaInternet = true;
        await SignedInAsync();
        return null;
    }

    /// <summary>Forget this tablet locally only, with no manager PIN - in the internet-only shell.</summary>
    public async Task ForgetLocallyAsync()
    {
        if (!InternetOnly || _cfg is null) return;
        try { await _store.ClearAsync(); } catch { }
        Forgotten();
    }

    /// <summary>Forget this tablet - releasing it on the service with a manager PIN unless its identity
    /// was already refused. Returns null on success, else the error text.</summary>
    public async Task<string?> ForgetAsync(string managerPin)
    {
        var cfg = _cfg;
        // Nothing is paired, so there is nothing to forget and this counts as success.
        if (cfg is null) return null;

        // A refused identity means the service no longer treats this device as a paired tablet -
        // forgetting locally is all there is left.
        if (!Refused)
        {
            if (string.IsNullOrWhiteSpace(managerPin)) return "A manager PIN is needed to forget this tablet.";
            var res = await _api.UnpairTabletSelfAsync(cfg.CrId, managerPin.Trim());
            if (!res.Success || res.Value is null) return res.Error ?? "Could not release the tablet on the site service.";
        }
        // A failure to clear the store is ignored. The tablet is forgotten in memory either way.
        try { await _store.ClearAsync(); } catch { }
        Forgotten();
        return null;
    }

    private void Forgotten()
    {
        _cfg = null;
        _lostKey = false;           // forgetting is the way out of a lost key
        Refused = false;
        RefusedReason = null;
        ViaInternet = false;
        _session.Logout();
    }

    private Task<ApiResult<WaiterUser>> SignInAsync(TabletConfig cfg, string baseUrl)
    {
        // Local mode is entered before the site is applied, so the sign-in goes to the address
        // applied here.
        _dir.EnterLocalMode();
        ApplySite(cfg, baseUrl);
        return _session.TabletSignInAsync(cfg.CrId, cfg.Secret);
    }

    private void ApplySite(TabletConfig cfg, string baseUrl)
    {
        var site = new Site { Id = "local", Name = cfg.SiteName ?? "JalsaLix", ReportsBaseUrl = baseUrl };
        // In the internet-only shell the site is applied without importing it into the stored
        // sites.
        if (InternetOnly)
        {
            // Only in memory: the stored sites stay as they are.
            _sites.ApplyTransient(site, _api);
            return;
        }
        _sites.Import(new[] { site });
        _sites.Apply(site, _api);
    }

    // Capture what identifies the service for later finds: its machine name, its company name and its
    // internet relay address (https only; cleared when the service reports none). A LAN that was
    // marked unconfirmed is opened again by this contact.
    private async Task RememberAsync(TabletConfig cfg, Hello_Api hello)
    {
        var dirty = false;
        var machine = hello.os_machinename?.Trim();
        if (!string.IsNullOrEmpty(machine) && machine != cfg.ServiceMachine)
        {
            cfg.ServiceMachine = machine;
            dirty = true;
        }
        // Adopt only a company name the service actually reports.
        if (!string.IsNullOrWhiteSpace(hello.company_name) && hello.company_name != cfg.SiteName)
        {
            cfg.SiteName = hello.company_name.Trim();
            dirty = true;
        }
        // Only an https relay is kept. Anything else, or a missing relay, clears the stored relay
        // address.
        string? relay = _session.TabletRelayBaseUrl is { } r && r.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? r.TrimEnd('/') : null;
        if (relay != cfg.RelayBaseUrl) { cfg.RelayBaseUrl = relay; dirty = true; }
        // Any successful contact over the LAN reopens an unconfirmed LAN.
        if (cfg.LanConfirmed == false) { cfg.LanConfirmed = null; dirty = true; }
        // Same rule as in StartOverInternetAsync: a config that was replaced or forgotten
        // meanwhile is changed in memory only and not saved.
        if (dirty && ReferenceEquals(_cfg, cfg)) await SaveQuietlyAsync(cfg);
    }

    private async Task SaveQuietlyAsync(TabletConfig cfg)
    {
        try { await _store.SaveAsync(cfg); } catch { }
    }

    // The relay address when it is https and answers as this tablet's service. Null = not ours.
    private async Task<string?> RelayIsOursAsync(TabletConfig cfg)
    {
        var relay = cfg.RelayBaseUrl;
        // A non-https relay is never contacted.
        if (relay is null || !relay.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
        var hello = await _api.GetHelloAtAsync(relay, default, PairingLink.InternetHelloTimeout);
        return hello is not null && IsOurService(cfg, hello) ? relay : null;
    }

    // This tablet's service, per its hello: the stored machine name, or the site name when no
    // machine is stored.
    private static bool IsOurService(TabletConfig cfg, Hello_Api hello)
    {
        // A config without a machine name compares site names instead, ignoring case, with the
        // hello's name trimmed.
        if (string.IsNullOrEmpty(cfg.ServiceMachine))
            return string.Equals(cfg.SiteName, hello.company_name?.Trim(), StringComparison.OrdinalIgnoreCase);
        return string.Equals(cfg.ServiceMachine, hello.os_machinename?.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsOurService(TabletConfig cfg, FoundService found)
    {
        if (string.IsNullOrEmpty(cfg.ServiceMachine))
            return string.Equals(cfg.SiteName, found.Name, StringComparison.OrdinalIgnoreCase);
        return string.Equals(cfg.ServiceMachine, found.Machine, StringComparison.OrdinalIgnoreCase);
    }

    // Log in as the terminal at exactly this address and unpair it there. False on any failure.
    private async Task<bool> ReleaseAtAsync(string baseUrl, Guid crId, string secret)
    {
        try
        {
            // One 8-second budget covers both the login and the unpair, not 8 seconds each.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(8));
            var login = await _api.TerminalLoginAtAsync(baseUrl, crId, secret, cts.Token);
            if (!login.Success || string.IsNullOrEmpty(login.Value?.Token)) return false;
            var res = await _api.UnpairTillAtAsync(baseUrl, login.Value.Token, crId, cts.Token);
            return res.Success && res.Value is not null && !res.Value.IsError;
        }
        catch { return false; }
    }

    private string Refuse(string reason)
    {
        Refused = true;
        RefusedReason = reason;
        return reason;
    }

    private string RefusedText(TabletConfig cfg) => InternetOnly
        ? $"Tablet #{cfg.CrNr} was unpaired, paired again or switched off in Back Office - or this browser lost its key. " +
          "Pair it again with a new link from Back Office > POS Terminals > Pair a device."
        : $"Tablet #{cfg.CrNr} was unpaired, paired again or switched off in Back Office - or this device lost its key. " +
          "Pair it again with a new code from Back Office > POS Terminals.";

    private string LostKeyText => InternetOnly
        ? "This browser lost its tablet key (its site data was cleared), or could not read it just now. " +
          "Unpair the tablet in Back Office > POS Terminals if it is still listed, then pair it again with a new link."
        : "This device lost its tablet key (its app data was cleared or moved), or could not read it just now. " +
          "Close and reopen the app first; if this stays, unpair the tablet in Back Office > POS Terminals if it is " +
          "still listed, then pair it again.";

    private static string Host(string baseUrl) => Uri.TryCreate(baseUrl, UriKind.Absolute, out var u) ? u.Host : baseUrl;

    // A refused terminal login during a tablet session: ask the current service whether it is still
    // this tablet's service. If so the identity is refused; otherwise terminal refresh resumes.
    private void OnTerminalLoginRefused()
    {
        // Run off the event raiser's thread, so the hello request does not block it.
        _ = Task.Run(async () =>
        {
            // Ignored outside a tablet session or after this tablet was forgotten.
            if (!_session.IsTablet || _cfg is not { } cfg) return;
            var hello = await _api.GetHelloAtAsync(_api.EffectiveBaseUrl);
            if (hello is not null && IsOurService(cfg, hello))
            {
                Refuse(RefusedText(cfg));
                IdentityRefused?.Invoke();
            }
            else
                _api.ResumeTerminalRefresh();   // transient flap: let the sessions re-bootstrap
        });
    }

    // A refused device licence during a tablet session refuses this tablet's identity too.
    private void OnDeviceLicenceRefused(string why)
    {
        // No extra check is made here: any refused licence in a tablet session raises
        // IdentityRefused.
        if (!_session.IsTablet || _cfg is null) return;
        IdentityRefused?.Invoke();
    }

    // When the connection goes offline during a tablet session, try the other route: over the
    // internet, the stored LAN address; on the LAN, the venue's internet address. One reroute at a
    // time; it is re-armed only once the monitor reads online again.
    private void OnMonitorChanged()
    {
        // Only on the offline transition, and never in the local host or the internet-only shell,
        // since those have no second route.
        if (!_rerouting && !_local.IsActive && !InternetOnly && _session.IsTablet && _cfg is { } cfg
            && _monitor.Status == ConnStatus.Offline)
        {
            // Set before the background task starts, so further Changed events cannot start a
            // second reroute in parallel.
            _rerouting = true;
            _ = Task.Run(async () =>
            {
                try
                {
                    if (ViaInternet)
                    {
                        var hello = await _api.GetHelloAtAsync(cfg.ServiceBase);
                        if (hello is not null && IsOurService(cfg, hello))
                            OnUi(() => { ApplySite(cfg, cfg.ServiceBase); ViaInternet = false; _ = ConfirmLanAsync(cfg); });
                    }
                    else
                    {
                        var relay = await RelayIsOursAsync(cfg);
                        if (relay is not null)
                            OnUi(() => { ApplySite(cfg, relay); ViaInternet = true; });
                    }
                }
                catch { }
                finally
                {
                    // Re-armed right away only if the monitor already reads online. Otherwise
                    // WaitOnlineAsync keeps the reroute off and re-arms it later.
                    if (_monitor.Status == ConnStatus.Online) _rerouting = false;
                    else _ = WaitOnlineAsync();
                }
            });
        }
    }

    // Reaching the LAN address again clears an unconfirmed LAN mark - only when the service reports
    // its LAN info, the tablet is not on the internet route and the config is still the current one.
    private async Task ConfirmLanAsync(TabletConfig cfg)
    {
        if (cfg.LanConfirmed is not false) return;
        try
        {
            var res = await _api.GetLanInfoAsync();
            if (!res.Success || res.Value is not { IsError: false } || ViaInternet || !ReferenceEquals(_cfg, cfg)) return;
            cfg.LanConfirmed = null;
            await SaveQuietlyAsync(cfg);
        }
        catch { }
    }

    // Run the swap on the UI context captured by StartAsync when called from another context.
    private void OnUi(Action swap)
    {
        // Posting runs the swap later, not before OnUi returns. Without a captured context, the
        // swap runs inline on the current thread.
        if (_ui is { } ui && SynchronizationContext.Current != ui) ui.Post(_ => swap(), null);
        else swap();
    }

    // Keep the reroute off until the monitor reads online, for at most 120 seconds.
    private async Task WaitOnlineAsync()
    {
        // Polls once a second, 120 times, so about two minutes at most. After that the reroute is
        // re-armed even if the monitor never reads online.
        for (var i = 0; i < 120 && _monitor.Status != ConnStatus.Online; i++)
            await Task.Delay(1000);
        _rerouting = false;
    }

    public void Dispose()
    {
        // Must mirror the subscriptions made in the constructor.
        _api.TerminalLoginRefused -= OnTerminalLoginRefused;
        _api.DeviceLicenceRefused -= OnDeviceLicenceRefused;
        _monitor.Changed -= OnMonitorChanged;
    }
}
