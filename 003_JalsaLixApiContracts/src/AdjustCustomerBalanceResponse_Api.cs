/*
 * Reply to one balance adjustment: whether it applied, the balance before and after, and their
 * difference.
 */
namespace JalsaLix.ApiContracts
{
    public class AdjustCustomerBalanceResponse_Api : BaseApiResponse
    {
        public System.Guid customer_id { get; set; }
        public bool adjusted { get; set; }
        public decimal old_balance { get; set; }
        public decimal new_balance { get; set; }
        public decimal difference { get; set; }
    }
}
