// Stand-in for the Windows implementations of MAUI Essentials' Preferences and FileSystem, which
// MAUI's plain net10.0 build lacks (every call throws NotImplementedInReferenceAssemblyException).
// They keep what the Windows ones keep, where they keep it: the app data folder
// (LocalAppData\<app>\Data), a cache folder beside it, and the preferences as Settings\preferences.dat
// in MAUI's own format (a JSON object of shared names, "" for the default, to their keys and values),
// the file the app's PreferencesCleanup reads. MAUI installs its platform implementations through
// internal hooks (Preferences.SetDefault, FileSystem.SetCurrent); having no public ones, this sets
// them by reflection, once, before the app starts.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace JalsaLix.Host;

internal static class HostPlatform
{
    /// <summary>The app's data folder, as the Windows FileSystem names it for an unpackaged app.</summary>
    public static string AppFolder { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalsaLix.Waiter.App");

    public static void Install()
    {
        SetHook(typeof(FileSystem), "SetCurrent", new HostFileSystem());
        SetHook(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(AppFolder, "Settings", "preferences.dat")));
    }

    private static void SetHook(Type type, string name, object implementation)
    {
        var hook = type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, name);
        hook.Invoke(null, [implementation]);
    }

    private sealed class HostFileSystem : IFileSystem
    {
        public string CacheDirectory => Created(Path.Combine(AppFolder, "Cache"));

        public string AppDataDirectory => Created(Path.Combine(AppFolder, "Data"));

        public Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

        private static string Created(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>Preferences in one JSON file, rewritten whole on every change, as the Windows ones are.</summary>
    private sealed class FilePreferences(string path) : IPreferences
    {
        private readonly object _gate = new();
        private Dictionary<string, Dictionary<string, string?>>? _sections;

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_gate)
            {
                return Section(sharedName).ContainsKey(key);
            }
        }

        public void Remove(string key, string? sharedName = null)
        {
            lock (_gate)
            {
                if (Section(sharedName).Remove(key))
                {
                    Save();
                }
            }
        }

        public void Clear(string? sharedName = null)
        {
            lock (_gate)
            {
                Section(sharedName).Clear();
                Save();
            }
        }

        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (_gate)
            {
                if (value is null)
                {
                    Section(sharedName).Remove(key);
                }
                else
                {
                    Section(sharedName)[key] = value switch
                    {
                        DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
                        DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
                        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                        _ => value.ToString(),
                    };
                }
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            string? text;
            lock (_gate)
            {
                if (!Section(sharedName).TryGetValue(key, out text) || text is null)
                {
                    return defaultValue;
                }
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object value = type == typeof(string) ? text
                    : type == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
                    : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return (T)value;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        private Dictionary<string, string?> Section(string? sharedName)
        {
            _sections ??= Load();
            var name = sharedName ?? "";
            if (!_sections.TryGetValue(name, out var section))
            {
                _sections[name] = section = new Dictionary<string, string?>(StringComparer.Ordinal);
            }
            return section;
        }

        private Dictionary<string, Dictionary<string, string?>> Load()
        {
            try
            {
                if (File.Exists(path))
                {
                    return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string?>>>(File.ReadAllBytes(path))
                        ?? new(StringComparer.Ordinal);
                }
            }
            catch (JsonException)
            {
                // An unreadable file starts empty; the next change writes it whole again.
            }
            return new(StringComparer.Ordinal);
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(_sections));
            File.Move(temp, path, overwrite: true);
        }
    }
}
