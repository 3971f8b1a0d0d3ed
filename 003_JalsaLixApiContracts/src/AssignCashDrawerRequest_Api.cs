/*
 * Request naming a target user, a cash drawer option and an assign flag, plus the override PIN and
 * override user fields required by IOverridable_Api; the reply returns a code and the drawer name.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_AssignCashDrawer.
    /// </summary>
    public class AssignCashDrawerRequest_Api
        : IOverridable_Api
    {
        public System.Guid target_user_id { get; set; }

        /// <summary>CashDrawerOption 0..3.</summary>
        public int option { get; set; }
        public bool assign { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }

    public class AssignCashDrawerResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        public string drawer_name { get; set; }
    }
}
