using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_BO_PrintJobsAction — bulk RETRY | DISCARD on a set of print_jobs queue rows.
    /// Retry/discard remain explicit operator actions.
    /// </summary>
    public class PrintJobsActionRequest_Api
    {
        /// <summary>
        /// These strings are the only values action accepts.
        /// </summary>
        public const string ActionRetry = "retry";
        public const string ActionDiscard = "discard";

        public string action { get; set; }
        /// <summary>
        /// Starts as an empty list; an empty list asks for no rows.
        /// </summary>
        public List<System.Guid> job_ids { get; set; } = new List<System.Guid>();
    }

    // POST_BO_PrintJobsAction response — one counts-shaped message like the other bulk panels.
    public class PrintJobsActionResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// asked is the number of ids sent; changed can be lower when some rows were left as they
        /// were.
        /// </summary>
        public int asked { get; set; }
        public int changed { get; set; }
        /// <summary>One outcome per queue row, in request order.</summary>
        public List<string> outcomes { get; set; } = new List<string>();
    }
}
