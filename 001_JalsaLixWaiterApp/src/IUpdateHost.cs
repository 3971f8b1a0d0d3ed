namespace JalsaLix.Waiter.App;

/// <summary>
/// What the self-update asks of the copy it runs in (<see cref="TillUpdater.OnSignedInAsync"/>):
/// whether now is a bad moment, how the service is reached, and a pause of the copy's own work
/// while the update is fetched and applied.
/// </summary>
public interface IUpdateHost
{
    /// <summary>Why an update must wait now (e.g. an operator is signed in); null when it may go ahead.</summary>
    string? UpdateBlocker();

    /// <summary>The service is reached over the internet relay, where the update file is not served.</summary>
    bool ViaInternet { get; }

    /// <summary>Whether this copy goes back to an older version when the service was rolled back.</summary>
    bool FollowsRollback { get; }

    /// <summary>Stops the copy's background work before the update closes it, waiting at most <paramref name="bound"/>.</summary>
    Task StopWorkerForUpdateAsync(TimeSpan bound);

    /// <summary>Starts the background work again when the update did not happen.</summary>
    void ResumeWorker();
}
