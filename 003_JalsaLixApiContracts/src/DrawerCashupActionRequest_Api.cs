using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// One declared total per tender, keyed by payment_id.
    /// </summary>
    public class DeclaredAmount_Api
    {
        public System.Guid payment_id { get; set; }
        public decimal amount { get; set; }
    }

    /// <summary>
    /// POST_PV_DrawerCashupAction. String action discriminator: checkin / verify / approve.
    /// </summary>
    public class DrawerCashupActionRequest_Api
        : IOverridable_Api
    {
        /// <summary>checkin | verify | approve.</summary>
        public string action { get; set; }

        public System.Guid cashup_id { get; set; }

        public DeclaredAmount_Api[] declared { get; set; }

        public string comment { get; set; }

        /// <summary>GUID, generated once per user action and reused on retry (op_id replay safety).</summary>
        public System.Guid op_id { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }
}
