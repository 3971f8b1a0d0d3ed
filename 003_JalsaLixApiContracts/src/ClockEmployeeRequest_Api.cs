/*
 * Per-row staff action request: the target user, an action string, an optional job, an optional
 * terminal id, and override credentials.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>Back Office staff panel per-row action endpoint.</summary>
    public class ClockEmployeeRequest_Api
        : IOverridable_Api
    {
        public System.Guid target_user_id { get; set; }
        public string action { get; set; }
        public Guid? userjob_id { get; set; }

        public Guid? acting_cr_id { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
