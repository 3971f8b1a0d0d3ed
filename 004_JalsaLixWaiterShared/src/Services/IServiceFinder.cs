namespace JalsaLix.Waiter.Shared.Services;

public interface IServiceFinder
{
    /// <summary>
    /// Looks for reachable services, with savedBase as the address already known.
    /// </summary>
    Task<IReadOnlyList<FoundService>> FindAsync(string savedBase, CancellationToken ct);
}
