/*
 * Counts returned for a bulk balance adjustment: customers matched, the summed change, a max
 * count, and how many were adjusted, skipped or failed.
 */
namespace JalsaLix.ApiContracts
{
    public class AdjustCustomerBalancesResponse_Api : BaseApiResponse
    {
        public int matched_count { get; set; }
        public decimal total_change { get; set; }
        public int max_count { get; set; }
        public int adjusted_count { get; set; }
        public int skipped_count { get; set; }
        public int failed_count { get; set; }
    }
}
