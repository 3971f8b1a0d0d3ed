namespace JalsaLix.Waiter.Shared.Services;

public interface IServiceFinder
{
    /// <summary>
    /// Looks for reachable services, with savedBase as the address already known.
    /// </summary>
    /// <param name="savedBase">The address the device last paired with, if any.</param>
    Task<IReadOnlyList<FoundService>> FindAsync(string? savedBase, CancellationToken ct);
}
