using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// POST_PV_CashupOrders.
    /// JWT resolves the calling operator on every call; override_pin/override_user_id resolve the WRITER at an override point.</summary>
    public class CashupOrdersRequest_Api
        : IOverridable_Api
    {
        public System.Guid cashup_id { get; set; }

        /// <summary>
        /// context names the screen making the call.
        /// </summary>
        public string context { get; set; }

        public string override_pin { get; set; }
        public System.Nullable<System.Guid> override_user_id { get; set; }
    }

    public class CashupOrderRow_Api
    {
        public System.Guid receipt_id { get; set; }
        public string number { get; set; }
        public string type_name { get; set; }
        public string status_name { get; set; }
        public System.Nullable<ulong> finalized { get; set; }
        public decimal total { get; set; }
        public string owner { get; set; }
        public string table { get; set; }
    }

    public class CashupOrdersResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        /// <summary>Empty = "no orders" success.</summary>
        public CashupOrderRow_Api[] orders { get; set; }
    }

}
