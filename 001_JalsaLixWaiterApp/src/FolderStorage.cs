using System.Text.Json;
using JalsaLix.Waiter.App.Services;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Preferences in a file of their own under the copy's folder. MAUI Preferences is one file per AppIdentifier,
/// and every till and venue on the PC would share it (a second venue's service URL would overwrite the
/// first's). A copy's own file keeps the till's settings and the venues' caches with that copy alone. The
/// file is this folder's JSON object of keys and values, rewritten whole on every change.
/// </summary>
public sealed class FolderStorage : MauiPreferencesStorage
{
    private readonly string _path;
    private readonly Dictionary<string, string> _values;
    private readonly object _lock = new();

    public FolderStorage(string folder) : base(Path.Combine(folder, "cache"))
    {
        _path = Path.Combine(folder, "settings.json");
        _values = Load();
    }

    public override string? GetString(string key)
    {
        lock (_lock)
        {
            // A stored empty value reads as null, matching SetString, which never keeps an empty
            // value.
            return _values.TryGetValue(key, out var value) && value.Length > 0 ? value : null;
        }
    }

    public override void SetString(string key, string? value)
    {
        lock (_lock)
        {
            // Removing a key that is absent writes nothing; only a real removal reaches Save.
            if (string.IsNullOrEmpty(value))
            {
                // Null and empty are the same for the caller (IAppStorage's contract): file absence is cache absence.
                if (!_values.Remove(key))
                {
                    return;
                }
            }
            else if (_values.TryGetValue(key, out var current) && current == value)
            {
                return;
            }
            else
            {
                _values[key] = value;
            }

            // Save runs inside the lock so two writers cannot interleave the temp file and the
            // move.
            Save();
        }
    }

    private Dictionary<string, string> Load()
    {
        try
        {
            if (File.Exists(_path))
            {
                // A file holding JSON null yields an empty map rather than a null dictionary.
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new(StringComparer.Ordinal);
            }
        }
        catch (Exception ex)
        {
            // An unreadable file starts from empty settings; the next change overwrites it whole.
            TillHost.Log($"Could not read settings.json: {ex.Message}");
        }

        return new(StringComparer.Ordinal);
    }

    private void Save()
    {
        var temp = _path + ".tmp";
        try
        {
            // Writing a temp file and then moving it over settings.json means a failed write
            // leaves the old file intact. A role's folder may not exist yet on its first start.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(temp, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, _path, overwrite: true);
        }
        catch (Exception ex)
        {
            TillHost.Log($"Could not save a setting: {ex.Message}");
            // The temp file is removed on failure; an error during that cleanup is ignored.
            try { File.Delete(temp); } catch { }
        }
    }
}
