/*
 * Stores the tablet pairing as JSON under one secret-store key and provides the read and write
 * helpers that the till secret store also uses. A null from LoadAsync with LastReadFailed false
 * means nothing is stored. With the flag true, the store kept failing or held a value that is not
 * a usable credential. Saving makes up to four attempts, clearing more of the store before each.
 */
using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Services;

public class SecretTabletStore : ITabletStore
{
    public const string Key = "jalsalix.tablet.pairing";

    /// <summary>
    /// With two delays a read is tried three times: fail, wait 300 ms, fail, wait 1 s, fail, then
    /// give up.
    /// </summary>
    public static readonly TimeSpan[] ReadRetryDelays =
        [TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(1)];

    private readonly ISecretStore _secrets;
    private readonly Func<TimeSpan, Task> _delay;
    private readonly Func<string> _deviceName;

    public SecretTabletStore(ISecretStore secrets, Func<string> deviceName, Func<TimeSpan, Task>? delay = null)
    {
        _secrets = secrets;
        _deviceName = deviceName;
        // A caller-supplied delay replaces the real wait between read attempts.
        _delay = delay ?? (d => Task.Delay(d));
    }

    public bool Supported => true;

    public string DeviceName => _deviceName();

    public bool LastReadFailed { get; private set; }

    public async Task<TabletConfig?> LoadAsync()
    {
        // Reset first so a failure from an earlier load does not stick to a later one.
        LastReadFailed = false;
        var (raw, failed) = await ReadAsync(_secrets, Key, _delay);
        if (failed)
        {
            LastReadFailed = true;
            return null;
        }
        // Null or empty means no pairing is stored, so the flag stays false.
        if (string.IsNullOrEmpty(raw))
        {
            return null;
        }

        try
        {
            // A usable credential has an id and a secret; anything less is reported as
            // unreadable rather than as no pairing at all.
            var cfg = JsonSerializer.Deserialize<TabletConfig>(raw);
            if (cfg is null || cfg.CrId == Guid.Empty || string.IsNullOrEmpty(cfg.Secret))
            {
                LastReadFailed = true;
                return null;
            }
            return cfg;
        }
        catch
        {
            LastReadFailed = true;
            return null;
        }
    }

    public Task SaveAsync(TabletConfig cfg) =>
        WriteAsync(_secrets, Key, JsonSerializer.Serialize(cfg));

    public Task ClearAsync()
    {
        _secrets.Remove(Key);
        return Task.CompletedTask;
    }

    // Reads one key, waiting out each delay in ReadRetryDelays between attempts; failed is
    // true only when every attempt threw.
    // Internal so SecretTillStore shares the same read and write path.
    internal static async Task<(string? value, bool failed)> ReadAsync(
        ISecretStore secrets, string key, Func<TimeSpan, Task> delay)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return (await secrets.GetAsync(key), false);
            }
            catch (Exception)
            {
                // The attempt number is the index into ReadRetryDelays, so the throw after the
                // last delay ends the loop.
                if (attempt >= ReadRetryDelays.Length)
                {
                    return (null, true);
                }
                await delay(ReadRetryDelays[attempt]);
            }
        }
    }

    /// <summary>
    /// Each failed set escalates: remove this key and retry, then RemoveAll, which clears every
    /// entry in the store, then one last set whose exception reaches the caller.
    /// </summary>
    internal static async Task WriteAsync(ISecretStore secrets, string key, string value)
    {
        try
        {
            await secrets.SetAsync(key, value);
            return;
        }
        catch
        {
        }

        try
        {
            secrets.Remove(key);
        }
        catch
        {
        }
        try
        {
            await secrets.SetAsync(key, value);
            return;
        }
        catch
        {
        }

        try
        {
            secrets.RemoveAll();
        }
        catch
        {
        }
        await secrets.SetAsync(key, value);
    }
}
