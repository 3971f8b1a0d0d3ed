/*
 * Request to reprint one cashup log entry, with an optional terminal id and override credentials.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ReprintCashupLogRequest_Api
        : IOverridable_Api
    {
        public System.Guid cashuplog_id { get; set; }
        public System.Nullable<System.Guid> acting_cr_id { get; set; }
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
