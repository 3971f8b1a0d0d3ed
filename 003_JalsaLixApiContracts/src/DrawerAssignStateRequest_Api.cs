/*
 * Reads the drawer assignment state for one user, and the request may leave that user unset. The
 * reply gives the target's name, clock-in status, current drawer and till label. It also holds a
 * slots array, where each slot describes a drawer option with its configuration, public flag,
 * occupant and whether the target can be assigned to it.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class DrawerAssignStateRequest_Api
    {
        public System.Nullable<System.Guid> target_user_id { get; set; }
    }

    /// <summary>CashDrawerOption:
    /// 0 None 1 A 2 B 3 Both.</summary>
    public class DrawerSlot_Api
    {
        /// <summary>
        /// Same 0..3 CashDrawerOption value that AssignCashDrawerRequest_Api.option sends.
        /// </summary>
        public int option { get; set; }
        public string letter { get; set; }
        public string name { get; set; }
        public bool configured { get; set; }
        public bool is_public { get; set; }
        public string occupant { get; set; }
        public System.Nullable<System.Guid> occupant_user_id { get; set; }
        public bool can_assign { get; set; }
        public bool is_target_current { get; set; }
    }
    
    public class DrawerAssignStateResponse_Api : BaseApiResponse
    {
        public System.Guid target_user_id { get; set; }
        public string target_name { get; set; }
        public bool target_clocked_in { get; set; }
        public string target_drawer { get; set; }
        public string till_label { get; set; }
        public DrawerSlot_Api[] slots { get; set; }
    }
}
