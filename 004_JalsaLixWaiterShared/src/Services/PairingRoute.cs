/*
 * Records where pairing reached a store and gives a short display form of that address.
 */
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;
/// <summary>
/// Where a store answered during pairing. It holds the address Hello answered at, whether
/// that address was reached over the internet, the Hello reply and the store's routes.
/// </summary>
public sealed record PairingRoute(
        string At,
        bool ViaInternet,
        Hello_Api Hello,
        PairingRoutes Routes)
{
    /// <summary>For display — the address the device's state now answers on, without the
    /// scheme's noise.</summary>
    public string Host
    {
        get
        {
            return System.Uri.TryCreate(At, System.UriKind.Absolute, out var u)
                ? u.IsDefaultPort || u.Port == TillServiceAddress.DefaultPort ? u.Host : $"{u.Host}:{u.Port}"
                : At;
        }
    }
}
