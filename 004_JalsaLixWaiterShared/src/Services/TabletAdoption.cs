using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// A tablet pairing redeemed elsewhere (the account page) and handed to the tablet shell to keep:
/// the service it was redeemed at, the service's answer, the secret the device sent, and the
/// routes the pairing link settled on when it came from one.
/// </summary>
public sealed record TabletAdoption(
    string ServiceBase,
    TillPairResponse_Api Answer,
    string Secret,
    PairingRoutes? Routes = null);
