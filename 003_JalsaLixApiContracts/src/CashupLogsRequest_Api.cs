/*
 * Request for cashup log rows, optionally narrowed by EOD number, cashup id or log type, with
 * context text and override credentials.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_CashupLogs.</summary>
    public class CashupLogsRequest_Api
        : IOverridable_Api
    {
        public System.Nullable<int> eod_nr { get; set; }
        public System.Nullable<System.Guid> cashup_id { get; set; }
        public System.Nullable<int> log_type { get; set; }

        public string context { get; set; }
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
