// Stand-in for the venue POS service (see Program.cs). Operations of the next part, answered 404 for now.
namespace VenueService;

/// <summary>
/// Operations the client sends that belong to the next part of this stand-in (orders and order
/// ops, cash drawers, cash-ups, EODs, clock-ins, printing of orders and reports). Until that part
/// is written they answer 404, which the client reads as "this service does not have it".
/// </summary>
public static class NotYet
{
    public static readonly string[] Names =
    [
        // Orders and order ops
        "order-op", "GetOrder", "GetReceipts", "GetHistoryOrders", "GetPendingOrders", "GetPendingOrder",
        "GetOrderSettleOptions", "GetDriverDaySummary", "LearnOrderOps", "GetOrderCustomerAddresses",
        "SaveOrderCustomer", "GetKitchenTickets", "GetPrintJobs", "GetPrintJobText", "GetPosPrintStatus",
        "BackOfficeReceiptPrint", "GetZapperPayQr", "GetItemStockQty", "SetItemStockQty", "ClearAllItemStockQty",
        "AdjustCustomerBalance", "AdjustCustomerBalances", "GetFloorLayout", "SaveFloorLayout",
        "ExportFloorLayout", "ImportFloorLayout", "MergeTable", "UnmergeTable",
        // Cash drawers and cash-ups
        "AssignCashDrawer", "GetDrawerAssignState", "OpenTillDrawerSlot", "GetDrawerHistory",
        "GetDrawerCashups", "GetDrawerCashupCount", "DrawerCashupAction", "PrintDrawerCashupReport",
        "GetCashups", "GetCashupsFiltered", "GetCashupsSummary", "GetCashupLogs", "GetCashupOrders",
        "ReprintCashupLog", "GetBackOfficeCashupCount", "BackOfficeCashupAction", "GetUserCashup", "UserCashupAction",
        // EODs
        "GetCurrentEodPair", "GetEods", "GetEodsSummary", "GetEodState", "PrintClosedEodReport",
        // Clock-ins
        "GetClockins", "UpdateClockinTimes", "GetEmployeesClockState", "PrintClockOutSummary",
        // Reports
        "GetCustomReport", "PrintReportSlip", "GetGroupsSummary", "GetItemsSummary", "GetOrdersSummary",
        "GetUsersSummary", "GetVoidItemsSummary",
    ];

    public static void Map(OpRegistry ops)
    {
        foreach (var name in Names)
            ops.AddOpen(name, _ => Reply.Refuse(404, $"{name} is not in this stand-in yet."));
    }
}
