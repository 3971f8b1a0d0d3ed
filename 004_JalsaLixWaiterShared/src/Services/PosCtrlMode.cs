namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The POS CONTROL mode ids that decide whether a panel's buttons light in
/// each mode.
/// </summary>
public static class PosCtrlMode
{
    /// <summary>
    /// These ids have to match the POS's own mode numbers.
    /// </summary>
    public const int Order = 1;
    public const int Restaurant = 2;
    public const int Settlement = 3;

    /// <summary>The kitchen display (KDS) and order display (ODS) modes.</summary>
    public const int KDS = 20;
    /// <summary>
    /// KDS is 20 and ODS is 30.
    /// </summary>
    public const int ODS = 30;
}
