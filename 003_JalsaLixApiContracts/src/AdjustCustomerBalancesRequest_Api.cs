/*
 * Bulk form of the single adjustment: a customer-list filter, one balance and notes for the
 * matches, and a dry_run flag.
 */
namespace JalsaLix.ApiContracts
{
    public class AdjustCustomerBalancesRequest_Api
    {
        public CustomerListRequest_Api filter { get; set; }
        public decimal new_balance { get; set; }
        public string notes { get; set; }
        public bool dry_run { get; set; }
    }
}
