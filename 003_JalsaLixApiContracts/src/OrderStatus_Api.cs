namespace JalsaLix.ApiContracts
{
    /// <summary>
    /// Values of an order's order_status, as in PosEnumLabels.ReceiptStatus: an order still open on
    /// the till is "Pending" (0).
    /// </summary>
    public static class OrderStatus_Api
    {
        public const int Open = 0;
    }
}
