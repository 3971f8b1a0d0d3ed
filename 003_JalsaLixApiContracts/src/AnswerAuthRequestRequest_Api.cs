/*
 * Request and reply for answering an authorization request by id with an approve flag; the reply
 * says whether it was answered and returns the request row.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class AnswerAuthRequestRequest_Api
    {
        public System.Guid Id { get; set; }
        public bool Approve { get; set; }
    }

    /// <summary>POST_BO_AuthRequestAnswer.</summary>
    public class AnswerAuthRequestResponse_Api : BaseApiResponse
    {
        public bool Answered { get; set; }
        public AuthRequestDto_Api Request { get; set; }
    }
}
