/*
 * Request to print one cashup with override credentials; the reply returns a code and the names of
 * what was queued.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class DrawerCashupPrintRequest_Api
        : IOverridable_Api
    {
        public System.Guid cashup_id { get; set; }
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
    
    public class DrawerCashupPrintResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        public string[] queued_names { get; set; }
    }
}
