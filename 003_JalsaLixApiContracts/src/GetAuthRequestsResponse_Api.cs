using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Pending and Recent are ordered differently: oldest first for pending, newest first for
    /// recent.
    /// </summary>
    public class GetAuthRequestsResponse_Api : BaseApiResponse
    {
        /// <summary>Every pending request, oldest first (this drives the blocking answer prompt).</summary>
        public List<AuthRequestDto_Api> Pending { get; set; }

        /// <summary>Recent answered/ended requests, newest first.</summary>
        public List<AuthRequestDto_Api> Recent { get; set; }
    }
}
