/*
 * Shapes the reply to a batch of order operations. OrderOpsResponse_Api returns one
 * OrderOpResult_Api per operation, each tagged with an OpId. It also returns the order as an
 * OrderSnapshot_Api, the list of supported operation names and extra state: Code, an auth request
 * id with its expiry, OpenInput, and the override and gate fields. GetOrderRequest_Api adds a
 * read_committed flag to the by-id request it extends.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class GetOrderRequest_Api : EntityByIdRequest_Api
    {
        public bool read_committed
        {
            get;
            set;
        }
    }

    public class OrderOpsResponse_Api : BaseApiResponse
    {
        public List<OrderOpResult_Api> Results
        {
            get;
            set;
        }

        public OrderSnapshot_Api Order
        {
            get;
            set;
        }

        public List<string> SupportedOps
        {
            get;
            set;
        }

        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// AuthRequestId is nullable but AuthExpiresInSec is a plain int, so 0 is also what the
        /// seconds hold when no auth request is set.
        /// </summary>
        public Guid? AuthRequestId
        {
            get;
            set;
        }

        public int AuthExpiresInSec
        {
            get;
            set;
        }

        // line the cashier must weigh and/or price before the op can go on
        public OpenInput_Api OpenInput
        {
            get;
            set;
        }

        // non-blocking notices the batch surfaces to the client
        public List<string> Notices
        {
            get;
            set;
        }

        public bool? override_accepted
        {
            get;
            set;
        }

        public int? gate_required_level
        {
            get;
            set;
        }
    }

    public class OpenInput_Api
    {
        public int line_index
        {
            get;
            set;
        }

        public string article_name
        {
            get;
            set;
        }

        /// <summary>
        /// needs_weight, needs_price and needs_name are independent flags, so one line can ask for
        /// weight and price together.
        /// </summary>
        public bool needs_weight
        {
            get;
            set;
        }

        public bool needs_price
        {
            get;
            set;
        }

        /// <summary>
        /// the dialog asks for the item name instead of keeping the default name
        /// </summary>
        public bool needs_name
        {
            get;
            set;
        }

        public string default_name
        {
            get;
            set;
        }

        /// <summary>the line is weighed on the scale</summary>
        public bool is_scale
        {
            get;
            set;
        }
    }

    public class OrderOpResult_Api
    {
        public Guid OpId
        {
            get;
            set;
        }

        /// <summary>
        /// Status and Error are free strings; nothing here restricts their values.
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        public string Error
        {
            get;
            set;
        }
    }
}
