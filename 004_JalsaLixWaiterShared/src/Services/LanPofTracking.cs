using System.Net.NetworkInformation;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A service found on the network: its address, its machine name, and whether it was confirmed.</summary>
public sealed record FoundService(string Base, string Machine, bool Confirmed);

/// <summary>Finds services on the local network.</summary>
public interface IServiceFinder
{
    /// <param name="savedBase">The address the device last paired with, if any.</param>
    Task<IReadOnlyList<FoundService>> FindAsync(string? savedBase, CancellationToken ct);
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
