using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Where a tablet keeps its pairing, apart from every other setting on the device.</summary>
public interface ITabletStore
{
    /// <summary>
    /// When false, the device keeps no tablet pairing.
    /// </summary>
    bool Supported { get; }
    string DeviceName { get; }
    /// <summary>
    /// Null means no pairing was loaded. Afterwards check LastReadFailed to tell an unreadable
    /// pairing from no pairing at all.
    /// </summary>
    Task<TabletConfig?> LoadAsync();

    /// <summary>True when the last LoadAsync could read nothing because the device's copy of the pairing could not be read, rather than because there is none.</summary>
    bool LastReadFailed { get; }

    Task SaveAsync(TabletConfig cfg);
    Task ClearAsync();
}
