/*
 * Reply to a balance print: whether the slip was queued, the customer's name, and both balances.
 */
namespace JalsaLix.ApiContracts
{
    public class PrintCustomerBalanceResponse_Api : BaseApiResponse
    {
        public bool slip_queued { get; set; }
        public string customer_name { get; set; }
        public decimal balance { get; set; }
        public decimal balance_daily { get; set; }
    }
}
