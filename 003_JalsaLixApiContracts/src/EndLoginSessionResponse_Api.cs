namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// ended tells the two successes apart; neither is an error.
    /// </summary>
    public class EndLoginSessionResponse_Api : BaseApiResponse
    {
        /// <summary>true = this call ended the session; false =
        /// already gone (harmless no-count, still OK).</summary>
        public bool ended { get; set; }
    }
}
