using System;

namespace JalsaLix.ApiContracts
{
    public class GetAuthRequestStatusRequest_Api
    {
        /// <summary>
        /// An unknown id is not an error here; the response Request is simply null.
        /// </summary>
        public System.Guid Id { get; set; }
    }

    /// <summary>
    /// POST_BO_AuthRequestStatus: called on the REQUESTER's session (Operator Screen) to see whether
    /// a request it filed has been answered.
    /// </summary>
    public class GetAuthRequestStatusResponse_Api : BaseApiResponse
    {
        /// <summary>null when the id is unknown.</summary>
        public AuthRequestDto_Api Request { get; set; }
    }
}
