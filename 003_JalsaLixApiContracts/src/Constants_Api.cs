namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Shared constants of the contracts, imported statically where they are used.
    /// </summary>
    public static class Constants_Api
    {
    }
}
