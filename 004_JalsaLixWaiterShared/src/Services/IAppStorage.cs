namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Where this app's settings live. The web build keeps them in the browser;
/// other builds point this elsewhere.
/// </summary>
public interface IAppStorage
{
    /// <summary>
    /// Settings that persist; for cached and per-tab values use the calls below, since those may
    /// return null.
    /// </summary>
    string GetString(string key);
    void SetString(string key, string value);

    /// <summary>Cached settings. Where cached settings do not persist, returns null.</summary>
    string? GetCacheString(string key);

    /// <summary>
    /// Where cached settings do not persist, GetCacheString returns null, so what is written here
    /// may not come back.
    /// </summary>
    void SetCacheString(string key, string value);

    /// <summary>Per-tab UI state that should not outlive the tab; where no per-tab storage exists this may alias the persistent storage.</summary>
    string? GetSessionString(string key);

    /// <summary>
    /// Where there is no per-tab storage, a value written here may outlive the tab.
    /// </summary>
    void SetSessionString(string key, string value);
}
