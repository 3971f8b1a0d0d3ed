namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// The fixed Classic dashboard as a layout — kept here so the app can render
/// it and settings can offer it without the two drifting apart. Referencing
/// these classes from a razor markup block is awkward, hence the plain string.
/// </summary>
public static class ClassicDashboard
{
    /// <summary>
    /// Every key here must match a DashboardLayout property and every enum value a member name, or
    /// this layout stops reading back; the Classic tab has one compact end-of-day panel and a
    /// full-width list of six report buttons.
    /// </summary>
    public const string Json = """
    {
      "Version": 1,
      "Id": "classic",
      "Panels": [
        { "Type": "CurrentEod", "Size": "Compact" },
        {
          "Type": "ReportButtons",
          "Size": "Large",
          "Title": "Reports",
          "ButtonsAsList": true,
          "Buttons": [
            { "Route": "reports/classic/employees", "Label": "Employees" },
            { "Route": "reports/classic/eods", "Label": "Sales Summary" },
            { "Route": "reports/classic/voids", "Label": "Voids" },
            { "Route": "reports/orders", "Label": "Active Orders" },
            { "Route": "reports/classic/groups", "Label": "Item Groups" },
            { "Route": "reports/classic/cashups", "Label": "Cashup Summary" }
          ]
        }
      ]
    }
    """;
}
