using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>The PC's search for venue services (<see cref="ServiceFinder"/>) for the tablet shell.</summary>
public sealed class AppServiceFinder : IServiceFinder
{
    private readonly JalsaLixApi _api;

    public AppServiceFinder(JalsaLixApi api) => _api = api;

    public Task<IReadOnlyList<FoundService>> FindAsync(string? savedBase, CancellationToken ct)
        => ServiceFinder.FindAsync(_api, savedBase, ct);
}
