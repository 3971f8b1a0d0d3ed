using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>POST_BO_AuthRequestsList.</summary>
    public class AuthRequestDto_Api
    {
        /// <summary>
        /// Status uses the numbers below; StatusText is only its display form and must not be
        /// parsed.
        /// </summary>
        public System.Guid Id { get; set; }

        /// <summary>0 = Pending, 1 = Approved, 2 = Rejected, 3 = Cancelled, 4 = Expired.</summary>
        public int Status { get; set; }
        public string StatusText { get; set; }

        public string ActionDescr { get; set; }
        public string Detail { get; set; }
        public string SecProfileName { get; set; }
        /// <summary>
        /// RequiredLevel is the security level an approver needs for this action.
        /// </summary>
        public int RequiredLevel { get; set; }

        public string RequestedByName { get; set; }
        public string RegisterName { get; set; }

        // InProgress-order context; null when the request is not tied to an order.
        public string OrderCode { get; set; }
        public System.Guid? OrderId { get; set; }

        // Ages: raw seconds + client-formatted strings (clients display the STRINGS).
        public int AgeSec { get; set; }           // age since created
        /// <summary>
        /// Counts down to zero and then goes negative, so a value of zero or less means the request
        /// has expired.
        /// </summary>
        public int ExpiresInSec { get; set; }     // negative once expired
        public string AnsweredByName { get; set; }
        /// <summary>
        /// Only meaningful for answered rows; unanswered rows leave it unused.
        /// </summary>
        public int AnsweredAgoSec { get; set; }   // age since the answer, for recent rows
        public string CreatedStr { get; set; }
        public string AnsweredStr { get; set; }   // formatted age since answer
    }
}
