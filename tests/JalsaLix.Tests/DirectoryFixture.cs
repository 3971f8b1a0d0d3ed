using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;

namespace JalsaLix.Tests;

/// <summary>
/// The Directory stand-in (stubs/DirectoryService), started once in this process through its own
/// entry point on a free 127.0.0.1 port, the way <see cref="VenueFixture"/> starts the venue. Its
/// seed is its own with the site's service pointed at the venue stand-in, so a POS token it mints
/// signs in there. The test project does not reference it, so its built assembly is loaded by path.
/// </summary>
public static class DirectoryFixture
{
    private static Task<string>? _started;
    private static readonly object Gate = new();

    /// <summary>The Directory's base URL ("http://127.0.0.1:port/api/"), the app setting directory.base.</summary>
    public static Task<string> StartAsync(VenueFixture venue)
    {
        lock (Gate) return _started ??= StartCoreAsync(venue);
    }

    private static async Task<string> StartCoreAsync(VenueFixture venue)
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "DirectoryService"))) root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var project = Path.Combine(root, "stubs", "DirectoryService");
        var dll = Path.Combine(project, "bin", "Debug", "net10.0", "DirectoryService.dll");
        if (!File.Exists(dll))
        {
            using var build = System.Diagnostics.Process.Start("dotnet", $"build \"{project}\" -nologo -v q")!;
            await build.WaitForExitAsync();
        }
        var seed = JsonNode.Parse(await File.ReadAllTextAsync(Path.Combine(project, "seed.json")))!;
        foreach (var site in seed["sites"]!.AsArray()) site!["reportsBaseUrl"] = venue.BaseUrl;
        var seedFile = Path.Combine(Path.GetTempPath(), $"directory-seed-{Guid.NewGuid():N}.json");
        await File.WriteAllTextAsync(seedFile, seed.ToJsonString());

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var entry = Assembly.LoadFrom(dll).EntryPoint!;
        var args = new[] { "--urls", $"http://127.0.0.1:{port}", "--SeedFile", seedFile, "--Logging:LogLevel:Default", "Warning" };
        new Thread(() => entry.Invoke(null, [args])) { IsBackground = true, Name = "directory stand-in" }.Start();
        var baseUrl = $"http://127.0.0.1:{port}/api/";
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(1) };
        for (var i = 0; i < 100; i++)
        {
            try { await http.PostAsync(baseUrl + "auth/signin", new StringContent("{}", System.Text.Encoding.UTF8, "application/json")); return baseUrl; }
            catch (Exception) { await Task.Delay(100); }
        }
        throw new InvalidOperationException("The directory stand-in did not start at " + baseUrl);
    }
}
