/*
 * Clock-out request carrying only a printer terminal id and the IOverridable_Api override fields.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ClockOutRequest_Api
        : IOverridable_Api
    {
        /// <summary>Destination printer ONLY.</summary>
        public Guid? acting_cr_id { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
