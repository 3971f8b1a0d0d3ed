/*
 * Request and response shapes for reading, setting and clearing per-article stock quantities.
 * Reading and setting take an article_id and answer with the article name, an is_stock flag and a
 * nullable qty_left. Clearing takes a confirmation flag and reports how many items it cleared.
 * Both write requests implement IOverridable_Api, so they carry an override_pin and
 * override_user_id beside their own fields.
 */
using System;

namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// The "item stock" window: the stock quantity left of one article
    /// </summary>
    public class ItemStockQtyRequest_Api
    {
        public Guid article_id
        {
            get;
            set;
        }
    }

    public class ItemStockQtyResponse_Api : BaseApiResponse
    {
        public Guid article_id
        {
            get;
            set;
        }

        public string article_name
        {
            get;
            set;
        }

        public bool is_stock
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so "no quantity" (null) can be told apart from 0 left.
        /// </summary>
        public decimal? qty_left
        {
            get;
            set;
        }
    }

    public class SetItemStockQtyRequest_Api : IOverridable_Api
    {
        public Guid article_id
        {
            get;
            set;
        }

        /// <summary>
        /// null = stock off (unlimited); a number = stock on with that quantity
        /// </summary>
        public decimal? qty
        {
            // Under the rule above, 0 turns stock on with nothing left, while null turns stock
            // off, so the two values must stay distinct.
            get;
            set;
        }

        public string override_pin
        {
            get;
            set;
        }

        public Guid? override_user_id
        {
            get;
            set;
        }
    }

    public class SetItemStockQtyResponse_Api : BaseApiResponse
    {
        public string code
        {
            get;
            set;
        }

        public string article_name
        {
            get;
            set;
        }

        public bool is_stock
        {
            get;
            set;
        }

        public decimal? qty_left
        {
            get;
            set;
        }
    }

    public class ClearAllItemStockQtyRequest_Api : IOverridable_Api
    {
        /// <summary>
        /// the cashier's confirmation before the job runs
        /// </summary>
        public bool confirm
        {
            get;
            set;
        }

        public string override_pin
        {
            get;
            set;
        }

        public Guid? override_user_id
        {
            get;
            set;
        }
    }

    public class ClearAllItemStockQtyResponse_Api : BaseApiResponse
    {
        public string code
        {
            get;
            set;
        }

        /// <summary>
        /// A plain int count of the items the clear touched; 0 is also its default when unset.
        /// </summary>
        public int items_cleared
        {
            get;
            set;
        }
    }
}
