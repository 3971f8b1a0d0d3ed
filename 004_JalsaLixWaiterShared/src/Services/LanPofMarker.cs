namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Persists this device's pairing.</summary>
public interface ITabletStore
{
    /// <summary>False where a pairing cannot be persisted.</summary>
    bool Supported { get; }
    /// <summary>
    /// Null means no pairing was loaded; LastReadFailed separates a failed read from an empty
    /// store.
    /// </summary>
    Task<TabletConfig?> LoadAsync();
    /// <summary>Whether the last load ended in a failure rather than finding nothing. Defaults false.</summary>
    bool LastReadFailed => false;
    /// <summary>
    /// Stores the whole record, not just the fields that changed.
    /// </summary>
    Task SaveAsync(TabletConfig cfg);
    /// <summary>
    /// Removes the saved pairing, so a later LoadAsync has nothing to return.
    /// </summary>
    Task ClearAsync();
}

/// <summary>A platform with no storage for a pairing.</summary>
public sealed class NullTabletStore : ITabletStore
{
    /// <summary>
    /// False tells callers that nothing saved here will come back after a restart.
    /// </summary>
    public bool Supported => false;
    /// <summary>
    /// Not part of ITabletStore, so code that holds only the interface cannot see it.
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
