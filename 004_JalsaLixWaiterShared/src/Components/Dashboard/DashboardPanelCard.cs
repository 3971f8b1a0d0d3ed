/*
 * Maps each dashboard card type to the words and menu place the card is shown with, using pure
 * static lookups that keep no state, so the calls can be made in any order. Group hands back an
 * entry of Groups by its index, so reordering or inserting headings in that array moves whole sets
 * of cards to other headings. ViewAllLabel and ViewAllHint test IsCurrentEodReport before their
 * own cases, so every card fed by this EOD's sales summary gets the Sales Summary wording. A type
 * with no case of its own falls through: an empty description, the last heading ("Reports"), and
 * the generic "View all" wording.
 */
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// What each kind of dashboard card is called, what it says about itself and where its "View all"
/// menu leads — one place, so the card, its settings and the "add to tab" menu name it alike.
/// </summary>
public static class DashboardPanelCard
{
    /// <summary>
    /// The headings the "add to tab" menu sorts cards under, in the order shown. The last one holds
    /// the search and report lists, and is headed "Search" there.
    /// </summary>
    public static readonly string[] Groups =
        ["Trading", "Sales breakdown", "Money and staff", "Receipts and printing", "Reports"];

    /// <summary>
    /// Card title by type; a type with no case here gets its enum member name from ToString, so it
    /// still shows a title rather than an empty heading.
    /// </summary>
    public static string DefaultTitle(DashboardPanelType type) => type switch
    {
        DashboardPanelType.ActiveOrders => "Open orders",
        DashboardPanelType.AuditTrail => "Audit trail",
        DashboardPanelType.RecentEods => "Recent EODs",
        DashboardPanelType.TodaySales => "Today's sales",
        DashboardPanelType.DeletedToday => "Deleted items",
        DashboardPanelType.Cashups => "Cash-ups",
        DashboardPanelType.OnShift => "On shift",
        DashboardPanelType.SalesByPayment => "Sales by payment",
        DashboardPanelType.SalesByDepartment => "Sales by department",
        DashboardPanelType.SalesByGroup => "Sales by group",
        DashboardPanelType.SalesByPriceLevel => "Sales by price level",
        DashboardPanelType.LabourToday => "Hours worked",
        DashboardPanelType.RecentReceipts => "Recent receipts",
        DashboardPanelType.SalesByUser => "Sales by employee",
        DashboardPanelType.TopCustomers => "Top customers",
        DashboardPanelType.OnAccount => "On account",
        DashboardPanelType.CashDue => "Cash due",
        DashboardPanelType.TaxBreakdown => "Tax",
        DashboardPanelType.Discounts => "Discounts",
        DashboardPanelType.Refunds => "Refunds",
        DashboardPanelType.CurrentEod => "This EOD",
        DashboardPanelType.ReportSearch => "Find a report",
        DashboardPanelType.ReportButtons => "Reports",
        DashboardPanelType.LiveSales => "Live sales",
        DashboardPanelType.SalesTrend => "Sales trend",
        DashboardPanelType.SalesByHour => "Sales by hour",
        DashboardPanelType.PrintQueue => "Printing",
        DashboardPanelType.PrintQueueStores => "Printing in my stores",
        _ => type.ToString(),
    };

    /// <summary>One line on what the card shows, for the "add to tab" menu.</summary>
    public static string Description(DashboardPanelType type) => type switch
    {
        DashboardPanelType.ActiveOrders => "The orders still open, and the oldest of them",
        DashboardPanelType.AuditTrail => "Risky and cautionary events of the last days",
        DashboardPanelType.RecentEods => "The last EODs with their totals",
        DashboardPanelType.TodaySales => "This EOD's sales, orders, guests and averages",
        DashboardPanelType.DeletedToday => "Items voided in this EOD",
        DashboardPanelType.Cashups => "The cash-ups of this EOD",
        DashboardPanelType.OnShift => "Who is clocked in now",
        DashboardPanelType.SalesByPayment => "This EOD's takings per payment type",
        DashboardPanelType.SalesByDepartment => "This EOD's sales per department",
        DashboardPanelType.SalesByGroup => "This EOD's sales per item group",
        DashboardPanelType.SalesByPriceLevel => "This EOD's sales per price level",
        DashboardPanelType.LabourToday => "Hours worked this EOD, per person",
        DashboardPanelType.RecentReceipts => "The latest receipts",
        DashboardPanelType.SalesByUser => "This EOD's sales per employee",
        DashboardPanelType.TopCustomers => "The customers who spent most this EOD",
        DashboardPanelType.OnAccount => "Sales put on account this EOD",
        DashboardPanelType.CashDue => "The cash the drawers should hold",
        DashboardPanelType.TaxBreakdown => "This EOD's tax per rate",
        DashboardPanelType.Discounts => "Discounts given this EOD",
        DashboardPanelType.Refunds => "Refunds made this EOD",
        DashboardPanelType.CurrentEod => "The EOD now open: its number and when it started",
        DashboardPanelType.ReportSearch => "Type what you want to see, e.g. \"sales last week\"",
        DashboardPanelType.ReportButtons => "Buttons for the reports you open most",
        DashboardPanelType.LiveSales => "Sales so far in each of your stores",
        DashboardPanelType.SalesTrend => "Sales day by day over the last days",
        DashboardPanelType.SalesByHour => "This EOD's sales per hour",
        DashboardPanelType.PrintQueue => "Slips waiting, failing or given up",
        DashboardPanelType.PrintQueueStores => "Printing trouble in each of your stores",
        _ => "",
    };

    /// <summary>The heading of <see cref="Groups"/> the card is listed under.</summary>
    public static string Group(DashboardPanelType type) => type switch
    {
        DashboardPanelType.TodaySales or DashboardPanelType.CurrentEod or DashboardPanelType.SalesTrend
            or DashboardPanelType.ActiveOrders or DashboardPanelType.RecentEods or DashboardPanelType.Cashups => Groups[0],
        DashboardPanelType.LiveSales or DashboardPanelType.SalesByHour or DashboardPanelType.SalesByPayment
            or DashboardPanelType.SalesByDepartment or DashboardPanelType.SalesByGroup or DashboardPanelType.SalesByUser
            or DashboardPanelType.SalesByPriceLevel or DashboardPanelType.TopCustomers => Groups[1],
        DashboardPanelType.OnAccount or DashboardPanelType.CashDue or DashboardPanelType.TaxBreakdown
            or DashboardPanelType.Discounts or DashboardPanelType.Refunds or DashboardPanelType.OnShift
            or DashboardPanelType.LabourToday or DashboardPanelType.DeletedToday or DashboardPanelType.AuditTrail => Groups[2],
        DashboardPanelType.RecentReceipts or DashboardPanelType.PrintQueue or DashboardPanelType.PrintQueueStores => Groups[3],
        _ => Groups[4],
    };

    /// <summary>
    /// Cards whose figures come from this EOD's sales summary, so their full version is that
    /// report for this EOD, an earlier one or a period.
    /// </summary>
    public static bool IsCurrentEodReport(DashboardPanelType type) => type
        is DashboardPanelType.TodaySales or DashboardPanelType.CurrentEod or DashboardPanelType.SalesByHour
        or DashboardPanelType.SalesByPayment or DashboardPanelType.SalesByDepartment or DashboardPanelType.SalesByGroup
        or DashboardPanelType.SalesByUser or DashboardPanelType.SalesByPriceLevel or DashboardPanelType.TopCustomers
        or DashboardPanelType.OnAccount or DashboardPanelType.CashDue or DashboardPanelType.TaxBreakdown
        or DashboardPanelType.Discounts or DashboardPanelType.Refunds;

    /// <summary>The label of the card's "View all" menu: the report it opens.</summary>
    public static string ViewAllLabel(DashboardPanelType type) => type switch
    {
        _ when IsCurrentEodReport(type) => "Sales summary",
        DashboardPanelType.DeletedToday => "Deleted items",
        DashboardPanelType.OnShift or DashboardPanelType.LabourToday => "Attendance",
        DashboardPanelType.AuditTrail => "Audit trail",
        DashboardPanelType.SalesTrend => "Day by day",
        _ => "View all",
    };

    /// <summary>The line at the top of the "View all" menu: what the links below open.</summary>
    public static string ViewAllHint(DashboardPanelType type) => type switch
    {
        _ when IsCurrentEodReport(type) => "The full Sales Summary: for this EOD, the one before, or a period.",
        DashboardPanelType.DeletedToday => "Every deleted item, with who deleted it and why.",
        DashboardPanelType.OnShift or DashboardPanelType.LabourToday => "Clock-ins and hours worked, per employee.",
        DashboardPanelType.AuditTrail => "Every event of the audit trail, for the days you choose.",
        DashboardPanelType.SalesTrend => "The sales of each day of a period, side by side.",
        _ => "The report behind this card.",
    };
}
