/*
 * Self clock-in request carrying an optional job choice, a printer terminal id and the
 * IOverridable_Api override fields.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class ClockInRequest_Api
        : IOverridable_Api
    {
        public System.Nullable<System.Guid> userjob_id { get; set; }

        /// <summary>Destination printer ONLY.</summary>
        public Guid? acting_cr_id { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
