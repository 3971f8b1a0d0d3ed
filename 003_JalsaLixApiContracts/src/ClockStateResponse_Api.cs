using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class UserJobLookup_Api
    {
        public System.Guid userjob_id { get; set; }
        public string userjob_name { get; set; }
    }

    /// <summary>
    /// Self-service read backing the clock in/out dialog state.
    /// </summary>
    public class ClockStateResponse_Api : BaseApiResponse
    {
        /// <summary>
        /// clock_state is a string code; compare it as sent.
        /// </summary>
        public string clock_state { get; set; }

        /// <summary>
        /// clockin_started and break_started are epoch milliseconds and null when not running.
        /// </summary>
        public System.Nullable<ulong> clockin_started { get; set; }

        public System.Nullable<ulong> break_started { get; set; }

        public string userjob_name { get; set; }

        public string clock_display { get; set; }

        public int pending_orders { get; set; }

        public string clock_message { get; set; }

        public List<UserJobLookup_Api> jobs { get; set; } = new List<UserJobLookup_Api>();

        /// <summary>
        /// When true, clockout_clockin_id gives the row to pass to the clock-out summary print.
        /// </summary>
        public bool clockout_summary_offer { get; set; }

        /// <summary>Id of that clock-out timeclock row for POST_PV_ClockOutSummaryPrint; null otherwise.</summary>
        public Guid? clockout_clockin_id { get; set; }

        /// <summary>Display name of operator the offer was for.</summary>
        public string clockout_user_name { get; set; }

        public string code { get; set; }
    }
}
