namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// The Standard dashboard tab is just a layout, not a screen built in code.
/// Kept apart from <see cref="DashboardLayout"/> so a layout nobody has saved
/// still has somewhere real to fall back to. Edit here to change the default
/// Standard look; a saved layout for the tab always wins.
/// </summary>
public static class StandardDashboard
{
    /// <summary>
    /// The tab's built-in dashboard, built from generic blocks a user can swap
    /// out or rearrange. Referencing the enums from a markup block is awkward,
    /// hence this being plain text.
    /// </summary>
    public const string Json = """
    {
      "Version": 1,
      "Id": "main",
      "Panels": [
        { "Type": "ReportSearch", "Size": "Compact" },
        { "Type": "CurrentEod", "Size": "Compact" },
        {
          "Type": "PrintQueue",
          "Size": "Compact",
          "Alerts": [
            { "Metric": "print.failing", "Op": "AtLeast", "Threshold": 1 },
            { "Metric": "print.abandoned", "Op": "AtLeast", "Threshold": 1 }
          ]
        },
        { "Type": "SalesTrend", "Size": "Normal", "TrendDays": 7 },
        { "Type": "SalesByHour", "Size": "Normal" },
        {
          "Type": "ReportButtons",
          "Size": "Normal",
          "Title": "Reports",
          "ButtonSize": "Compact",
          "ShowReportSets": true
        },
        {
          "Type": "ReportButtons",
          "Size": "Normal",
          "Title": "Compare sites",
          "Subtitle": "Live and date-range reports across one or more sites",
          "Buttons": [
            { "Route": "reports/live-sales", "ReportName": "Live Sales", "Color": "#EF6C00" },
            { "Route": "reports/sales-comparison", "ReportName": "Sales Comparison", "Color": "#00838F" },
            { "Route": "reports/eod-range", "ReportName": "Daily Range", "Color": "#283593" },
            { "Route": "reports/attendance", "ReportName": "Employee Attendance", "Color": "#558B2F" },
            { "Route": "reports/growth-comparison", "ReportName": "Growth Comparison", "Color": "#AD1457" },
            { "Route": "reports/product-mix", "ReportName": "Product Mix", "Color": "#4E342E" }
          ]
        }
      ]
    }
    """;
}
