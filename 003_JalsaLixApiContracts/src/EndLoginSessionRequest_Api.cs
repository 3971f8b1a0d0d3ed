namespace JalsaLix.ApiContracts
{
    /// <summary>POST_BO_EndLoginSession. Idempotent: a double-end or an unknown id is a
    /// no-count success.</summary>
    public class EndLoginSessionRequest_Api
    {
        /// <summary>
        /// Ending twice or ending an unknown id still succeeds.
        /// </summary>
        public System.Guid session_id { get; set; }
    }
}
