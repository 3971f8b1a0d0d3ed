/*
 * Names a customer and an optional acting terminal id for a balance print.
 */
namespace JalsaLix.ApiContracts
{
    public class PrintCustomerBalanceRequest_Api
    {
        public System.Guid customer_id { get; set; }
        public System.Guid? acting_cr_id { get; set; }
    }
}
