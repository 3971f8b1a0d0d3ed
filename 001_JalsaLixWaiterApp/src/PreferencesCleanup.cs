using System.Text.Json;

namespace JalsaLix.Waiter.App;

/// <summary>
/// One-time housekeeping for the till's Preferences file on next startup. MAUI Preferences never expires values, and the till's
/// menu cache (the last clean POS or Web menu this PC rendered, kept for reading the menu later offline) was keyed per
/// session/user/branch: every new log-on added a key whose value sat in preferences.dat forever, and reading the file back
/// is slower every launch.
///
/// Removes the cache key prefixes and empty values (the cache values are expendable; the waiter's stored session lives under
/// a different prefix and is untouched). The prefixes MUST stay in sync with
/// JalsaLix.Waiter.Shared/Services/Session.cs.
/// </summary>
internal static class PreferencesCleanup
{
    private static readonly string[] CachePrefixes = ["waiter.posmenu.cache", "waiter.menu.cache", "waiter.posnavmenu.cache."];

    public static void Run()
    {
        try
        {
            // The path is the Settings folder next to AppDataDirectory's parent, where this code
            // reads preferences.dat.
            var stale = StaleKeys(Path.Combine(FileSystem.AppDataDirectory, "..", "Settings", "preferences.dat"));
            if (stale.Count == 0)
            {
                return;
            }

            foreach (var (key, _) in stale)
            {
                // Keys are removed through the Preferences API rather than by editing the file, so
                // MAUI's own copy stays consistent.
                Preferences.Default.Remove(key);
            }

            if (MauiProgram.TillMode)
            {
                // Size is the sum of value lengths in characters, divided by 1 048 576: roughly MB
                // of text.
                TillHost.Log(FormattableString.Invariant($"Preferences: removed {stale.Count} old cache keys ({stale.Sum(static s => (long)s.Length) / 1_048_576d:0.0} MB)"));
            }
        }
        catch (Exception ex)
        {
            // Cleanup is optional; any failure is logged on a till and otherwise ignored so
            // startup goes on.
            if (MauiProgram.TillMode)
            {
                TillHost.Log("Preferences cleanup: " + ex.Message);
            }
        }
    }

    /// Cache keys to remove, with the size their values take in the file; exposed for the tests, which read a copy of the
    /// real file without touching it.
    internal static List<(string Key, int Length)> StaleKeys(string path)
    {
        if (!File.Exists(path))
        {
            return [];
        }

        // Read while another writer may keep the file open: shared read and write.
        byte[] raw;
        using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            using var buffer = new MemoryStream();
            source.CopyTo(buffer);
            // GetBuffer can be longer than the written data; the next line trims it to Length.
            raw = buffer.GetBuffer();
            raw = raw.AsSpan(0, (int)buffer.Length).ToArray();
        }

        // MAUI's format: shared name ("" for the default) to its key/value map.
        var sections = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string?>>>(raw);
        if (sections == null || !sections.TryGetValue("", out var defaults) || defaults == null)
        {
            return [];
        }

        return defaults
            .Where(kv => string.IsNullOrEmpty(kv.Value) || CachePrefixes.Any(p => kv.Key.StartsWith(p, StringComparison.Ordinal)))
            .Select(kv => (Key: kv.Key, Length: kv.Value?.Length ?? 0))
            .OrderByDescending(static s => s.Length)
            .ToList();
    }
}
