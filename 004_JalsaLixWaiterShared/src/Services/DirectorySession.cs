using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Directory login in the client. The signed-in account is kept in sessionStorage, obfuscated:
/// enough for a restart, gone with the tab, and the password never sits there in clear.
/// </summary>
public class DirectorySession
{
    const string Key = "waiter.dir";
    /// <summary>
    /// The same key must be used to read back what Persist wrote; a change makes every stored
    /// sign-in unreadable, which just means signing in again.
    /// </summary>
    const string ObfKey = "jalsalix.waiter.dir.v1";
    readonly IAppStorage _storage;
    string? _userName, _password;
    bool _restored;
    bool _localMode;
    List<string>? _webModules;
    bool _shareEnabled;
    bool? _isStaff;
    string? _kept;

    public DirectorySession(IAppStorage storage) => _storage = storage;

    /// <summary>The remembered user name of the directory sign in.</summary>
    public string? UserName { get { EnsureRestored(); return _userName; } }

    /// <summary>The password behind <see cref="UserName"/>.</summary>
    public string? Password { get { EnsureRestored(); return _password; } }

    /// <summary>
    /// The service session kept for this sign in, to be put back later. Null when there is none.
    /// </summary>
    public string? Kept { get { EnsureRestored(); return _kept; } }

    /// <summary>True when <see cref="Kept"/> names a session to put back.</summary>
    public bool IsKept => !string.IsNullOrEmpty(Kept);

    /// <summary>
    /// Moves on every <see cref="Set"/>/<see cref="Clear"/>: an older call's answer was about the
    /// session it asked with, and must not be taken for the one that is there after.
    /// </summary>
    public int Generation { get; private set; }

    /// <summary>True when the screen is signed in one way or the other: on the directory, or as a
    /// plain local screen (<see cref="EnterLocalMode"/>). Screen gates ask THIS.</summary>
    public bool IsSignedIn { get { EnsureRestored(); return _localMode || !string.IsNullOrEmpty(_userName); } }

    /// <summary>The screen chose to work as a plain local screen.</summary>
    public bool IsLocalMode => _localMode;
    /// <summary>
    /// Local mode is never persisted nor cleared by Clear, so it lasts only as long as this
    /// instance.
    /// </summary>
    public void EnterLocalMode() => _localMode = true;

    /// <summary>
    /// Back Office modules the signed-in directory level's branch is allowed to use; null before
    /// they are known.
    /// </summary>
    public List<string>? WebModules { get { EnsureRestored(); return _webModules; } }
    /// <summary>True when <paramref name="module"/> is known to be NOT among the level's enabled
    /// Back Office modules. False when it is, also when no modules are known yet.</summary>
    public bool HidesModule(string module) => WebModules is { Count: > 0 } a
        && !a.Contains(module, StringComparer.OrdinalIgnoreCase);

    /// <summary>Remember the modules the signed-in level may use.</summary>
    public void SetWebModules(List<string>? modules)
    {
        EnsureRestored();
        _webModules = modules;
        Persist();
    }

    /// <summary>
    /// Whether the site offers sharing a payment. Fail closed: false until an answer says yes.
    /// </summary>
    public bool ShareEnabled { get { EnsureRestored(); return _shareEnabled; } }

    /// <summary>Remember whether the site offers sharing a payment.</summary>
    public void SetShareEnabled(bool enabled)
    {
        EnsureRestored();
        // An unchanged value skips the storage write.
        if (_shareEnabled == enabled) return;
        _shareEnabled = enabled;
        Persist();
    }

    /// <summary>
    /// Whether the directory account holds a staff role. Null until an answer says so: the caller
    /// asks the service again then, we never assume.
    /// </summary>
    public bool? IsStaff { get { EnsureRestored(); return _isStaff; } }
    public void SetStaff(bool staff)
    {
        EnsureRestored();
        if (_isStaff == staff) return;
        _isStaff = staff;
        Persist();
    }

    /// <summary>
    /// Fires after a directory account is remembered or forgotten (sign in, and a directory sign
    /// out), which is how everything else using the service learns who is there now.
    /// </summary>
    public event Action<string?>? AccountChanged;

    /// <summary>Forget the directory sign in. <paramref name="notify"/> decides whether
    /// <see cref="AccountChanged"/> is raised when an account was signed in.</summary>
    public void Clear(bool notify = true)
    {
        EnsureRestored();
        var was = !string.IsNullOrEmpty(_userName);
        // Marked restored so a later read does not load the store that is being wiped here.
        _restored = true;
        // Every field is reset together with the stored copy, so nothing from the old account
        // survives into the next.
        _userName = null; _password = null; _kept = null; _webModules = null; _shareEnabled = false; _isStaff = null;
        // Raised even when nobody was signed in, so any call in flight is treated as stale.
        Generation++;
        _storage.SetSessionString(Key, null);
        // notify false forgets the account quietly, without telling listeners.
        if (was && notify) AccountChanged?.Invoke(null);
    }

    /// <summary>Remember a completed directory sign in, with the service session to put back
    /// (null when there is none). Persisted at once, so a refresh or a restart keeps it.</summary>
    public void Set(string userName, string password, string? keptSessionId = null)
    {
        // Set replaces whatever was stored, so the store is not read back first.
        _restored = true;
        _userName = userName;
        _password = password;
        // An empty session id is kept as null, so IsKept stays false for it.
        _kept = string.IsNullOrEmpty(keptSessionId) ? null : keptSessionId;
        _webModules = null;   // a new sign in: the previous account's modules must not show for the new one
        _shareEnabled = false;
        _isStaff = null;      // and its staff standing
        Generation++;
        Persist();
        AccountChanged?.Invoke(userName);
    }

    /// <summary>Remember a refreshed service session for the user, without a password.</summary>
    public void SetKept(string userName, string keptSessionId) => Set(userName, password: null!, keptSessionId);

    /// <summary>
    /// Every write stores the whole state, so the stored copy always matches the fields.
    /// </summary>
    void Persist() => _storage.SetSessionString(Key, SiteConfigCrypto.Encrypt(
        JsonSerializer.Serialize(new Persisted { U = _userName, P = _password, M = _webModules, S = _shareEnabled, T = _isStaff, K = _kept }), ObfKey));

    void EnsureRestored()
    {
        if (_restored) return;
        _restored = true;
        var raw = _storage.GetSessionString(Key);
        // Nothing stored means a fresh tab: everything stays at its signed-out defaults.
        if (string.IsNullOrEmpty(raw)) return;
        var json = SiteConfigCrypto.TryDecrypt(raw, ObfKey);
        if (string.IsNullOrEmpty(json)) return;  // unreadable store: sign in again, not a bug
        try
        {
            var p = JsonSerializer.Deserialize<Persisted>(json);
            // A stored entry with no user name is ignored as a whole, so no modules or staff flag
            // come back without an account.
            if (p is not null && !string.IsNullOrEmpty(p.U)) { _userName = p.U; _password = p.P; _webModules = p.M; _shareEnabled = p.S; _isStaff = p.T; _kept = p.K; }
        }
        catch { /* corrupt store: sign in again, not a bug */ }
    }

    // What is kept in sessionStorage; a missing property simply stays at its default.
    sealed class Persisted
    {
        /// <summary>
        /// Short property names keep the stored JSON small; renaming one silently drops that value
        /// from sessions already stored.
        /// </summary>
        public string? U { get; set; }
        public string? P { get; set; }
        public List<string>? M { get; set; }
        public bool S { get; set; }
        public bool? T { get; set; }
        public string? K { get; set; }
    }
}
