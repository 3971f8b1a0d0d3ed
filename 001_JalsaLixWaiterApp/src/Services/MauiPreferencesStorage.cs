using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App.Services;

/// <summary>
/// The app's settings in MAUI Preferences; its caches (a menu runs to megabytes, which made the
/// preferences file slower to read at every start, see PreferencesCleanup) as one file per key in a
/// cache folder, where a missing file is a missing value; per-window state in memory, as the app
/// has one window. <see cref="FolderStorage"/> keeps the settings in a role's own folder instead.
/// </summary>
public class MauiPreferencesStorage : IAppStorage
{
    private readonly string _cacheFolder;
    private readonly ConcurrentDictionary<string, string> _session = new(StringComparer.Ordinal);

    public MauiPreferencesStorage() : this(Path.Combine(FileSystem.CacheDirectory, "cache"))
    {
    }

    public MauiPreferencesStorage(string cacheFolder) => _cacheFolder = cacheFolder;

    /// <summary>An empty value reads as none, as <see cref="SetString"/> never keeps one.</summary>
    public virtual string? GetString(string key)
    {
        var value = Preferences.Default.Get<string?>(key, null);
        return string.IsNullOrEmpty(value) ? null : value;
    }

    public virtual void SetString(string key, string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            Preferences.Default.Remove(key);
        }
        else
        {
            Preferences.Default.Set(key, value);
        }
    }

    public string? GetCacheString(string key)
    {
        try
        {
            var path = CachePath(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (IOException)
        {
            // A cache that cannot be read is a cache miss.
            return null;
        }
    }

    public void SetCacheString(string key, string? value)
    {
        var path = CachePath(key);
        try
        {
            if (string.IsNullOrEmpty(value))
            {
                File.Delete(path);
                return;
            }
            Directory.CreateDirectory(_cacheFolder);
            // Written aside and moved over, so a reader never sees half a value.
            var temp = path + ".tmp";
            File.WriteAllText(temp, value);
            File.Move(temp, path, overwrite: true);
        }
        catch (IOException ex)
        {
            TillHost.Log("Could not keep a cached value: " + ex.Message);
        }
    }

    public string? GetSessionString(string key) => _session.TryGetValue(key, out var value) ? value : null;

    public void SetSessionString(string key, string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            _session.TryRemove(key, out _);
        }
        else
        {
            _session[key] = value;
        }
    }

    /// <summary>A key's file: its SHA-256 in hex, as keys may hold characters or lengths a file name cannot.</summary>
    private string CachePath(string key)
        => Path.Combine(_cacheFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))));
}
