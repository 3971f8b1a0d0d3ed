namespace JalsaLix.Waiter.Shared.Services
{
    /// <summary>
    /// The routes a pairing settled on: the LAN base, the internet base, the machine
    /// that answered, and whether the LAN route was confirmed.
    /// </summary>
    public sealed record PairingRoutes(string LanBase, string? InternetBase, string? Machine, bool LanConfirmed);
}
