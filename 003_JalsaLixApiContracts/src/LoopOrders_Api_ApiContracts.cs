/*
 * Request and response pairs for a loop order action and for Uber order state and cancellation,
 * each keyed by a single order_id. The responses report outcomes through bools plus free text. The
 * cancel request also carries optional override credentials.
 */
using System;

namespace JalsaLix.ApiContracts
{
    public class LoopOrderRequest_Api
    {
        public Guid order_id { get; set; }
    }

    public class LoopOrderResponse_Api : BaseApiResponse
    {
        public bool ok { get; set; }
        public string result_text { get; set; }
        public string loop_orderid { get; set; }
        public string loop_status { get; set; }
        /// <summary>
        /// Separate from ok, so a reply can say offline and also give result_text.
        /// </summary>
        public bool offline { get; set; }
    }

    public class UberOrderStateRequest_Api
    {
        public Guid order_id { get; set; }
    }

    public class UberOrderStateResponse_Api : BaseApiResponse
    {
        public bool applicable { get; set; }

        public string state { get; set; }

        public string display_id { get; set; }

        public bool warn { get; set; }
        public string warn_text { get; set; }
    }

    /// <summary>
    /// Implements IOverridable_Api. Both override fields can be absent: the pin may be null, and
    /// the nullable user id may be null.
    /// </summary>
    public class CancelUberOrderRequest_Api : IOverridable_Api
    {
        public Guid order_id { get; set; }

        public string override_pin { get; set; }

        public Guid? override_user_id { get; set; }
    }

    public class CancelUberOrderResponse_Api : BaseApiResponse
    {
        public string code { get; set; }

        public bool ok { get; set; }
        /// <summary>
        /// Distinct from ok, so an order that was already cancelled can be told apart from a fresh
        /// cancel. The skipped flag adds a third outcome.
        /// </summary>
        public bool already_cancelled { get; set; }

        public bool skipped { get; set; }
        public string result_text { get; set; }
    }
}
