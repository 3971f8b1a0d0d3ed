/*
 * Request to write a paid-in, paid-out or float entry. It carries a log type, an amount and a
 * comment, a replace_float flag, an optional terminal id, an op_id and override credentials. The
 * reply echoes the recorded entry, the cashup it landed on and the current float. It also flags
 * whether a float was already set, whether a slip was queued and whether the call was a replay.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class PaidInOutFloatRequest_Api
        : IOverridable_Api
    {
        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
        public int log_type { get; set; }

        public decimal amount { get; set; }
        public string comment { get; set; }

        public bool replace_float { get; set; }
        public System.Nullable<Guid> acting_cr_id { get; set; }
        /// <summary>
        /// Same op_id pattern as the cashup actions: the reply's replayed flag reports a repeated
        /// op_id.
        /// </summary>
        public System.Guid op_id { get; set; }
    }
    
    public class PaidInOutFloatResponse_Api : BaseApiResponse
    {
        public bool float_already_set { get; set; }
        public string log_type_name { get; set; }
        public decimal amount { get; set; }
        public string comment { get; set; }
        public int cashup_nr { get; set; }          // -1 when the cashup_id no longer resolves to a register
        public string cashup_label { get; set; }
        public System.Nullable<decimal> float_amount { get; set; }
        public string float_comment { get; set; }
        public bool slip_queued { get; set; }

        public bool replayed { get; set; }
        public string code { get; set; }
    }

}
