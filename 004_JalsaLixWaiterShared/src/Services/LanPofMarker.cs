namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A platform with no storage for a pairing.</summary>
public sealed class NullTabletStore : ITabletStore
{
    /// <summary>
    /// False tells callers that nothing saved here will come back after a restart.
    /// </summary>
    public bool Supported => false;
    /// <summary>
    /// The name a pairing made here would go under.
    /// </summary>
    public string DeviceName => "JalsaLix";
    /// <summary>
    /// Always null, and LastReadFailed stays false, so callers see "never paired" rather than a
    /// failed read.
    /// </summary>
    public Task<TabletConfig?> LoadAsync() => Task.FromResult<TabletConfig?>(null);
    public bool LastReadFailed => false;
    /// <summary>
    /// Saving and clearing do nothing and finish at once; a saved pairing does not outlive this
    /// object.
    /// </summary>
    public Task SaveAsync(TabletConfig cfg) => Task.CompletedTask;
    public Task ClearAsync() => Task.CompletedTask;
}
