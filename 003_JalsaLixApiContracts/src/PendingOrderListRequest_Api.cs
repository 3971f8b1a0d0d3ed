/*
 * Holds the paging, sort and scope options for listing pending orders. It does not inherit
 * EntityListRequest_Api.
 */
namespace JalsaLix.ApiContracts
{
    public class PendingOrderListRequest_Api
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        public bool AllOrders { get; set; }
        public bool DeliveryOnly { get; set; }
        /// <summary>
        /// IncludeAvailable starts true, while the other bools start false.
        /// </summary>
        public bool IncludeAvailable { get; set; } = true;
        /// <summary>
        /// This is a nullable count of seconds that can be left unset.
        /// </summary>
        public int? release_held_older_than_sec { get; set; }
    }
}
