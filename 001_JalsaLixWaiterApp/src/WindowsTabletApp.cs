using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Update hooks of the waiter shell on Windows: a PC installed as a till updates itself
/// after sign-in.
/// </summary>
internal sealed class WindowsTabletApp : ITabletAppHooks, IUpdateHost
{
    private readonly JalsaLixApi _api;
    private readonly WaiterSession _session;
    private ITabletShell? _tablet;

    public WindowsTabletApp(JalsaLixApi api, WaiterSession session)
    {
        _api = api;
        _session = session;
        // Keeps the till's demo flag in step with the session each time the session's demo state
        // changes.
        _session.DemoChanged += () => TillDemo.Set(_session.Demo);
    }

    /// <summary>True when this PC is installed as a till.</summary>
    public bool UpdatesItself => TillUpdater.InstalledAsTill;

    /// <summary>Remembers the shell and hands over to the updater.</summary>
    public Task AfterSignInAsync(ITabletShell tablet)
    {
        // The shell is stored before the updater runs, so ViaInternet already reflects this tablet
        // when the updater asks.
        _tablet = tablet;
        return TillUpdater.OnSignedInAsync(_api, this);
    }

    /// <summary>
    /// An update is held off while an operator is signed in.
    /// </summary>
    public string? UpdateBlocker() =>
        _session.Operator is not null ? "an operator is signed in" : null;

    /// <summary>
    /// False while no shell has been handed over yet, that is before the first sign-in.
    /// </summary>
    public bool ViaInternet => _tablet?.ViaInternet == true;

    public bool FollowsRollback => false;

    /// <summary>
    /// The worker is not stopped for an update here.
    /// </summary>
    public Task StopWorkerForUpdateAsync(TimeSpan bound) => Task.CompletedTask;

    public void ResumeWorker()
    {
    }
}
