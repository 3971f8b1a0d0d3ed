/*
 * Shapes for polling stock levels: a request carries the previous unsigned stamp, and the response
 * returns a new stamp, a not_modified flag, a display flag and per-article quantity rows.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class StockLevelsRequest_Api
    {
        public ulong prev_stock_modified_unix { get; set; }
    }

    public class StockLevel_Api
    {
        public Guid article_id { get; set; }

        public decimal qty { get; set; }
    }

    public class StockLevelsResponse_Api : BaseApiResponse
    {
        public ulong stock_modified_unix { get; set; }

        /// <summary>
        /// When true, levels may be left unfilled, so read this flag first.
        /// </summary>
        public bool not_modified { get; set; }

        /// <summary>
        /// Whether quantities should be shown, sent alongside the levels themselves.
        /// </summary>
        public bool display_qty { get; set; }

        public List<StockLevel_Api> levels { get; set; }
    }
}
