/*
 * Carries one customer id, the target balance and notes for an adjustment.
 */
namespace JalsaLix.ApiContracts
{
    public class AdjustCustomerBalanceRequest_Api
    {
        public System.Guid customer_id { get; set; }
        public decimal new_balance { get; set; }   /* FINAL balance */
        public string notes { get; set; }
    }
}
