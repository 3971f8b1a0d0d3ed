using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Ищет службу касс: на этом компьютере, по сохранённому адресу и в подсетях своих адаптеров.
/// 23.02.2026
/// </summary>
internal static class ServiceFinder
{
    /// <summary>Сколько адресов пробуется одновременно в обычном проходе.</summary>
    private const int Parallel = 128;

    /// <summary>
    /// Сколько ждать, пока порт ответит, в обычном проходе. 16.03.2026
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Таймаут повторного, медленного прохода: он идёт, если просили тщательный поиск,
    /// а обычный проход ничего не нашёл. 22.03.2026
    /// </summary>
    private static readonly TimeSpan SlowConnectTimeout = TimeSpan.FromMilliseconds(2500);
    private const int SlowParallel = 64;

    /// <summary>Виртуальные адаптеры: их подсети не сканируются. 16.03.2026</summary>
    private static readonly string[] VirtualAdapters =
        ["Hyper-V", "vEthernet", "WSL", "VirtualBox", "VMware", "TAP-", "Wintun", "WireGuard", "Tailscale", "ZeroTier", "AnyConnect"];

    public static async Task<IReadOnlyList<FoundService>> FindAsync(JalsaLixApi api, string? savedBase, CancellationToken ct, bool thorough = false)
    {
        // Listing the adapters is synchronous, so it runs off the calling thread.
        var own = await Task.Run(OwnAddresses, ct);
        var ownIps = own.Select(o => o.Ip).ToHashSet();
        // Loopback is always tried first and is the only candidate marked Local.
        var candidates = new List<(string Base, bool Local)> { (TillServiceAddress.For("127.0.0.1"), true) };
        if (!string.IsNullOrWhiteSpace(savedBase) && Uri.IsWellFormedUriString(savedBase, UriKind.Absolute)
            && !IsThisPc(savedBase, ownIps))
            candidates.Add((savedBase.TrimEnd('/'), false));
        candidates.AddRange(LanHosts(own, ownIps).Select(ip => (TillServiceAddress.For(ip.ToString()), false)));
        // Removes duplicates case-insensitively, so a saved address equal to a scanned one is
        // probed only once.
        candidates = candidates.DistinctBy(c => c.Base, StringComparer.OrdinalIgnoreCase).ToList();
        var found = await ProbeAsync(api, candidates, ConnectTimeout, Parallel, ct);
        // The slow pass retries the same candidates with a 2.5 s timeout and 64 at once, but only
        // when thorough is set and nothing was found.
        return found.Count == 0 && thorough && !ct.IsCancellationRequested ? await ProbeAsync(api, candidates, SlowConnectTimeout, SlowParallel, ct) : found;
    }

    /// <summary>Пройти по списку и оставить тех, кто ответил кассой; отвечающий дважды — один раз.</summary>
    private static async Task<IReadOnlyList<FoundService>> ProbeAsync(
        JalsaLixApi api, List<(string Base, bool Local)> candidates, TimeSpan timeout, int parallel, CancellationToken ct)
    {
        using var gate = new SemaphoreSlim(parallel);
        var hits = await Task.WhenAll(candidates.Select(async c =>
        {
            await gate.WaitAsync(ct);
            try
            {
                // Сам запрос идёт только на адрес, где порт открыт. 16.05.2026
                if (!await PortOpenAsync(new Uri(c.Base), timeout, ct)) return null;
            }
            finally
            {
                gate.Release();
            }
            var hello = await api.GetHelloAtAsync(c.Base, ct, null); // не ответил кассой — не показываем
            return hello is null ? null : FoundService.From(c.Base, hello, c.Local);
        }));
        // Одна касса по нескольким адресам — одна запись: ключ — машина и имя, без машины — адрес.
        return hits.OfType<FoundService>().DistinctBy(f => string.IsNullOrEmpty(f.Machine) ? f.BaseUrl : f.Machine + "|" + f.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>Смотрит ли за этим адресом кто-то вообще. Отказ и тишина — «нет»: разница им не нужна. 16.05.2026</summary>
    private static async Task<bool> PortOpenAsync(Uri uri, TimeSpan timeout, CancellationToken ct)
    {
        try
        {
            // The per-port timeout is linked to the caller's token, so cancelling still stops a
            // pending connect.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeout);
            using var client = new TcpClient();
            await client.ConnectAsync(uri.Host, uri.Port, cts.Token);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Адрес указывает на этот же компьютер: loopback или один из своих IPv4-адресов. 16.03.2026
    /// </summary>
    private static bool IsThisPc(string baseUrl, HashSet<uint> ownIps)
    {
        if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri)) return false;
        if (uri.IsLoopback) return true;
        if (!IPAddress.TryParse(uri.Host, out var ip) || ip.AddressFamily != AddressFamily.InterNetwork) return false;
        return ownIps.Contains(ToUInt(ip));
    }

    private static uint ToUInt(IPAddress ip)
    {
        var b = ip.GetAddressBytes();
        return (uint)((b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3]);
    }

    private static List<(uint Ip, int Prefix)> OwnAddresses()
    {
        var list = new List<(uint Ip, int Prefix)>();
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                if (nic.NetworkInterfaceType is NetworkInterfaceType.Ppp or NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel) continue;
                if (VirtualAdapters.Any(v => nic.Name.Contains(v, StringComparison.OrdinalIgnoreCase)
                    || nic.Description.Contains(v, StringComparison.OrdinalIgnoreCase))) continue;
                foreach (var a in nic.GetIPProperties().UnicastAddresses)
                {
                    if (a.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    var ip = ToUInt(a.Address);
                    if (ip >> 16 == 0xA9FEu) continue; // APIPA

                    list.Add((ip, a.PrefixLength));
                }
            }
        }
        catch (Exception ex)
        {
            TillHost.Log("Service search: could not list the network adapters: " + ex.Message);
        }
        return list;
    }

    /// <summary>Все адреса подсетей своих адаптеров, каждая не шире /24. 16.03.2026</summary>
    private static List<IPAddress> LanHosts(List<(uint Ip, int Prefix)> own, HashSet<uint> ownIps)
    {
        var list = new List<IPAddress>();
        var seen = new HashSet<uint>();
        foreach (var (ip, prefix) in own)
        {
            // A /16 adapter is scanned as its own /24, which is 254 hosts rather than 65534.
            var p = Math.Clamp(prefix, 24, 32); // шире /24 не сканируем никогда
            // The p == 32 branch avoids shifting by 32, which C# would mask to a shift by 0.
            var mask = p == 32 ? uint.MaxValue : ~(uint.MaxValue >> p);
            var network = ip & mask;
            var broadcast = network | ~mask;
            // Network and broadcast addresses are skipped; for /31 and /32 the loop does not run.
            for (var h = network + 1; h < broadcast; h++)
            {
                if (ownIps.Contains(h) || !seen.Add(h)) continue; // свои адреса и уже добавленные пропускаем
                list.Add(new IPAddress(new[] { (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h }));
            }
        }
        return list;
    }
}
