using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Services
{
    /// <summary>
    /// Lets the POS decide (and flip) whether <b>this</b> device runs as a <b>till</b> or purely as a
    /// <b>waiter</b> tablet.
    /// </summary>
    public interface IAppStartMode
    {
        /// <summary>
        /// True when this device may choose its role.
        /// </summary>
        bool CanChoose { get; }

        /// <summary>True when this device is currently running as the till.</summary>
        bool RunningAsTill { get; }

        /// <summary>
        /// True while the start decision is still being asked.
        /// </summary>
        bool Asking { get; }

        /// <summary>Human-readable pairing target shown on the takeover screen.</summary>
        string PairedTitle { get; }

        /// <summary>
        /// Flips the remembered role: true = run as the till, false = run as a waiter. Returns true when
        /// the page needs a reload to take effect.
        /// </summary>
        Task<bool> SwitchAsync(bool till);

        /// <summary>
        /// The venue service this device can pair with, or null when there is none.
        /// </summary>
        string? VenueService { get; }

        /// <summary>
        /// True when the venue can be used for pairing.
        /// </summary>
        bool CanUseVenue { get; }

        /// <summary>
        /// Looks for this company's POS services on the local network. Empty when nothing is found.
        /// </summary>
        Task<IReadOnlyList<FoundService>> FindServicesAsync(CancellationToken ct = default);

        /// <summary>
        /// Become a tablet for the given venue service.
        /// </summary>
        Task UseVenueAsync(FoundService venue);

        /// <summary>
        /// True when this device is paired as a waiter tablet. False by default.
        /// </summary>
        bool PairedAsTablet => false;
    }
}
