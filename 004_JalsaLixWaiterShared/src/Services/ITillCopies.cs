using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Copies of the TILL on one device, each with its own pairing.</summary>
public interface ITillCopies
{
    /// <summary>True where adding a copy can work.</summary>
    bool CanAdd { get; }

    /// <summary>Asks the device to create a copy of the TILL. Ok is whether the device has taken the request; the code says why not.</summary>
    Task<(bool Ok, string Code)> AddAsync();

    /// <summary>The pairing was forgotten on this device.</summary>
    void PairingForgotten();
}
