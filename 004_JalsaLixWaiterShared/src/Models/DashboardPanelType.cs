namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// The panel building blocks — sales, labour and money figures, lists,
/// reporting panels (buttons or a report search) and live-sales panels.
/// Saved layouts depend on these, so new ones are appended at the end only.
/// </summary>
public enum DashboardPanelType
{
    /// <summary>
    /// Saved layouts depend on the order of these members, so a member is never moved, removed or
    /// slotted in between.
    /// </summary>
    ActiveOrders,
    AuditTrail,
    RecentEods,
    TodaySales,
    DeletedToday,
    Cashups,
    OnShift,
    SalesByPayment,
    SalesByDepartment,
    SalesByGroup,
    SalesByPriceLevel,
    LabourToday,
    RecentReceipts,
    SalesByUser,
    TopCustomers,
    OnAccount,
    CashDue,
    TaxBreakdown,
    Discounts,
    Refunds,
    CurrentEod,
    ReportSearch,
    ReportButtons,
    LiveSales,
    SalesTrend,
    SalesByHour,
    PrintQueue,
    PrintQueueStores,
}
