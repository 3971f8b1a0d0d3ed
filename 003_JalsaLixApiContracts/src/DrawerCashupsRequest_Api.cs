namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_DrawerCashups.
    /// </summary>
    public class DrawerCashupsRequest_Api
    {
        /// <summary>True = admin sees checked-out cashups as well.</summary>
        public bool include_checked_out { get; set; }
    }
}
