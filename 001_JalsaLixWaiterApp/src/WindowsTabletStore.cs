using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Где планшет этого компьютера хранит пару: файл tablet.json в заданной папке. 28.02.2026
/// </summary>
public sealed class WindowsTabletStore : ITabletStore
{
    public const string FileName = "tablet.json";
    public const string UnreadableTitle = "Tablet (pairing unreadable)";

    /// <summary>
    /// Two retries on IOException, after 300 ms and then 1 s; a third IOException counts as a
    /// failed read.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays = [TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(1)];

    /// <summary>Дополнительная энтропия DPAPI для секрета. 28.02.2026</summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("JalsaLix.Tablet.v1");

    private readonly string _folder;
    /// <summary>Не читать сохранённую пару: LoadAsync сразу отвечает null. 16.03.2026</summary>
    private readonly bool _adoptOnly;
    private readonly Func<TimeSpan, Task> _delay;

    public WindowsTabletStore(string folder, bool adoptOnly = false, Func<TimeSpan, Task>? delay = null)
    {
        _folder = folder;
        _adoptOnly = adoptOnly;
        _delay = delay ?? Task.Delay;
    }

    public bool Supported => true;

    public string DeviceName => Environment.MachineName;

    /// <summary>
    /// Последний <see cref="LoadAsync"/> нашёл файл, но пару из него прочитать не смог.
    /// 02.03.2026
    /// </summary>
    public bool LastReadFailed { get; private set; }

    private string FilePath => Path.Combine(_folder, FileName);

    public async Task<TabletConfig?> LoadAsync()
    {
        LastReadFailed = false;
        // With adoptOnly set the file is never read, and LastReadFailed stays false.
        if (_adoptOnly) return null;
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                if (!File.Exists(FilePath)) return null;
                var f = JsonSerializer.Deserialize<TabletFile>(await File.ReadAllTextAsync(FilePath));
                // A file with no id or no protected secret counts as unreadable rather than
                // absent.
                if (f is null || f.CrId == Guid.Empty || string.IsNullOrEmpty(f.SecretProtected))
                {
                    LastReadFailed = true; // файл есть, данных в нём нет
                    return null;
                }
                return new TabletConfig
                {
                    ServiceBase = f.ServiceBase ?? "",
                    CrId = f.CrId,
                    CrNr = f.CrNr,
                    SiteName = f.SiteName,
                    ServiceMachine = f.ServiceMachine,
                    RelayBaseUrl = f.RelayBaseUrl,
                    Secret = Unprotect(f.SecretProtected)
                };
            }
            catch (IOException) when (attempt < RetryDelays.Length)
            {
                // Only IOException is retried, for example while the file is briefly locked; any
                // other error ends the load at once.
                await _delay(RetryDelays[attempt]);
            }
            catch
            {
                // This also covers a DPAPI or Base64 failure in Unprotect, such as a file written
                // under another Windows user.
                LastReadFailed = true; // файл есть, но не прочитался
                return null;
            }
        }
    }

    public async Task SaveAsync(TabletConfig cfg)
    {
        var f = new TabletFile
        {
            ServiceBase = cfg.ServiceBase,
            CrId = cfg.CrId,
            CrNr = cfg.CrNr,
            SiteName = cfg.SiteName,
            ServiceMachine = cfg.ServiceMachine,
            RelayBaseUrl = cfg.RelayBaseUrl,
            SecretProtected = Protect(cfg.Secret)
        };
        Directory.CreateDirectory(_folder);
        // A crash during the write leaves only the .tmp file behind, so the existing pairing file
        // is never left half written.
        var tmp = FilePath + ".tmp"; // сначала во временный файл, потом перенос на место
        await File.WriteAllTextAsync(tmp, JsonSerializer.Serialize(f, new JsonSerializerOptions { WriteIndented = true }));
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(tmp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        File.Move(tmp, FilePath, overwrite: true);
    }

    public Task ClearAsync()
    {
        if (File.Exists(FilePath)) File.Delete(FilePath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Who this PC is paired as, read from the file in <paramref name="folder"/>; null when
    /// there is no file. 25.02.2026
    /// </summary>
    public static (Guid CrId, string Title)? PairingIn(string folder)
    {
        var p = Path.Combine(folder, FileName);
        try
        {
            if (!File.Exists(p)) return null;
            var f = JsonSerializer.Deserialize<TabletFile>(File.ReadAllText(p));
            // The secret is not decrypted here, so this works without the DPAPI key of the user
            // who wrote the file.
            if (f is not null && f.CrId != Guid.Empty) return (f.CrId, TitleOf(f.CrNr, f.SiteName));
        }
        catch
        {
        }
        // The file is there but holds no readable pairing. 02.03.2026
        try { return File.Exists(p) ? (Guid.Empty, UnreadableTitle) : null; } catch { return null; }
    }

    /// <summary>
    /// Example: nr 3 and site "Terrace" give "Tablet #3 · Terrace"; a blank site gives "Tablet #3".
    /// </summary>
    private static string TitleOf(int nr, string? site) => $"Tablet #{nr}{(string.IsNullOrWhiteSpace(site) ? "" : " · " + site)}";

    /// <summary>
    /// Стирает файл; null — удалось, иначе текст ошибки.
    /// 25.02.2026
    /// </summary>
    public static string? Delete(string folder)
    {
        var p = Path.Combine(folder, FileName);
        try
        {
            if (File.Exists(p)) File.Delete(p);
            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>Секрет шифруется DPAPI для текущего пользователя Windows. 28.02.2026
    /// Elsewhere (no DPAPI) the file's permissions keep it, as TillHost keeps the till's key.</summary>
    private static string Protect(string secret) => OperatingSystem.IsWindows()
        ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(secret), Entropy, DataProtectionScope.CurrentUser))
        : "plain:" + secret;

    /// <summary>
    /// Throws when the data was protected under another user or with other entropy; LoadAsync
    /// catches this.
    /// </summary>
    private static string Unprotect(string protectedSecret) => OperatingSystem.IsWindows()
        ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedSecret), Entropy, DataProtectionScope.CurrentUser))
        : protectedSecret.StartsWith("plain:", StringComparison.Ordinal) ? protectedSecret["plain:".Length..] : throw new CryptographicException("the key was protected on Windows");

    private sealed class TabletFile
    {
        public string? ServiceBase { get; set; }
        public Guid CrId { get; set; }
        public int CrNr { get; set; }
        public string? SiteName { get; set; }
        public string? ServiceMachine { get; set; }
        public string? RelayBaseUrl { get; set; }
        public string? SecretProtected { get; set; }
    }
}
