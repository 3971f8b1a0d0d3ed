using System.Net.NetworkInformation;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A site service that answered its hello: its address, the site and machine it names,
/// and where it sits, for the pick lists and for telling one till apart from another.</summary>
public sealed record FoundService(string BaseUrl, string Name, string Where, string? Version, string Machine)
{
    /// <summary>Local marks the service on this PC, so the list names it so rather than by address.</summary>
    public static FoundService From(string baseUrl, Hello_Api hello, bool local = false)
    {
        var at = baseUrl.TrimEnd('/');
        var machine = hello.os_machinename?.Trim() ?? "";
        var host = Uri.TryCreate(at, UriKind.Absolute, out var uri) ? uri.Host : at;
        var name = string.IsNullOrWhiteSpace(hello.company_name) ? (machine.Length > 0 ? machine : host) : hello.company_name.Trim();
        return new FoundService(at, name, local ? "this PC" : host,
            string.IsNullOrWhiteSpace(hello.app_version) ? null : hello.app_version.Trim(), machine);
    }

    /// <summary>What to tell the user when a service answers its hello but not the pairing call.</summary>
    public static string TooOldToPairText(string? version) =>
        "The site's service" + (version is null ? "" : " (v" + version + ")") +
        " is too old to pair devices. Update it on the till, then try again.";
}

/// <summary>
/// Used where there is no local network search; it always answers with an empty list and never
/// looks at savedBase or the token.
/// </summary>
public sealed class NullServiceFinder : IServiceFinder
{
    /// <summary>
    /// The empty array is returned even when savedBase is set, so the saved address is not offered
    /// back.
    /// </summary>
    public Task<IReadOnlyList<FoundService>> FindAsync(string? savedBase, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<FoundService>>(Array.Empty<FoundService>());
}
