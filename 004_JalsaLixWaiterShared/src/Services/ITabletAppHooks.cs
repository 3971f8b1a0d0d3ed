using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>What a tablet host contributes beyond the shared pairing flow, without the shared code knowing the app by name.</summary>
public interface ITabletAppHooks
{
    /// <summary>True when the tablet's own updater takes care of installing new builds.</summary>
    bool UpdatesItself { get; }

    /// <summary>Runs after the pairing is saved.</summary>
    Task AfterSignInAsync(ITabletShell tablet);
}
