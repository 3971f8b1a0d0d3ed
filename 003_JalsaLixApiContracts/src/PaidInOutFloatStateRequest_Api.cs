/*
 * Request and reply for the state of the money dialogs, where the request optionally names a log
 * type. The reply says whether the caller may proceed and why not, and gives their clock-in and
 * drawer status. It also says whether a float is allowed and which comments are required per
 * action. Finally it gives the current cashup and float, and whether op_id is supported.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_PaidInOutFloatState — entry gate and context for the paid-in/out and float dialogs.
    ///
    /// JWT resolves the CALLING operator; override_pin/override_user_id resolve the WRITER at an
    /// override point.
    /// </summary>
    public class PaidInOutFloatStateRequest_Api
        : IOverridable_Api
    {
        public System.Nullable<int> log_type { get; set; }
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
    
    public class PaidInOutFloatState_Api : BaseApiResponse
    {
        public bool allowed { get; set; }
        public string denied_reason { get; set; }
        public string code { get; set; }
        public bool clocked_in { get; set; }
        public bool has_drawer { get; set; }
        public string drawer_name { get; set; }

        public bool float_allowed { get; set; }
        public bool float_comment_required { get; set; }
        public bool paid_in_comment_required { get; set; }
        public bool paid_out_comment_required { get; set; }
        public System.Nullable<int> cashup_nr { get; set; }
        public string cashup_label { get; set; }

        public bool float_is_set { get; set; }
        public System.Nullable<decimal> float_amount { get; set; }
        public string float_comment { get; set; }
        /// <summary>
        /// Tells the client whether the op_id field of PaidInOutFloatRequest_Api is supported.
        /// </summary>
        public bool op_id_supported { get; set; }
    }
}
