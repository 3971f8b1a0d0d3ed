/*
 * Request to print a clock-out summary for one timeclock row, with override credentials.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class PrintClockOutSummaryRequest_Api
        : IOverridable_Api
    {
        public System.Guid clockin_id { get; set; }   // timeclock id, from the state response

        public string override_pin { get; set; }

        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
