using System;

namespace JalsaLix.ApiContracts
{
    public class CancelAuthRequestRequest_Api
    {
        /// <summary>
        /// Cancelling only withdraws a request that is still pending.
        /// </summary>
        public System.Guid Id { get; set; }
    }

    /// <summary>
    /// POST_BO_AuthRequestCancel.
    ///   * true  → Cancelled=true  (withdrawn)
    ///   * false → Cancelled=false (already approved or expired)
    /// </summary>
    public class CancelAuthRequestResponse_Api : BaseApiResponse
    {
        public bool Cancelled { get; set; }
    }
}
