using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Back Office form of the cashup action; op_id keeps retries from applying an action twice.
    /// </summary>
    public class BackOfficeCashupActionRequest_Api
    {
        /// <summary>checkin | verify | approve.</summary>
        public string action { get; set; }
        public System.Guid cashup_id { get; set; }
        public DeclaredAmount_Api[] declared { get; set; }
        public string comment { get; set; }
        /// <summary>Optional status gate.</summary>
        public Nullable<int> expected_status { get; set; }
        /// <summary>GUID; generated once per user action and reused on retry.</summary>
        public System.Guid op_id { get; set; }
    }
}
