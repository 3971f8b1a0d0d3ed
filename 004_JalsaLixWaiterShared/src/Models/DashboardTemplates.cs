/*
 * Holds the fixed set of starting dashboards, each a JSON layout document, and the helpers that
 * pick among them and name the copies. All lists seven templates: four use the JSON constants
 * declared below it, and three carry their JSON inline. For filters that list by store count.
 * ForBuiltIn maps a built-in tab id to the template that copies it. FreeName makes a name that
 * does not clash with existing ones. Every member is static and reads only constants or the All
 * list.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalsaLix.Waiter.Shared.Models;

public static class DashboardTemplates
{
    /// <summary>
    /// These keys identify templates in All and are the values the Single lookups in ForBuiltIn
    /// compare against with exact, case-sensitive string equality.
    /// </summary>
    public const string TodayKey = "today";
    public const string StaffKey = "staff";
    public const string VoidsKey = "voids";
    /// <summary>
    /// Its template is the only one in All flagged AllStores, which is what lets For hide it when
    /// fewer than two stores exist.
    /// </summary>
    public const string StoresKey = "stores";

    // The two reports tabs a dashboard starts as a copy of, and a plain one to start from.
    public const string ReportsKey = "reports";
    /// <summary>
    /// "classic" is also the built-in tab id matched in ForBuiltIn and the Id inside the Classic
    /// template's JSON, so the three must stay equal.
    /// </summary>
    public const string ClassicKey = "classic";
    /// <summary>
    /// Its template is the only one in All created with Empty: true.
    /// </summary>
    public const string EmptyKey = "empty";

    /// <summary>
    /// This is the smallest layout the templates use: version 1 and an empty panel array, the same
    /// text the Empty template carries inline.
    /// </summary>
    public const string EmptyJson = "{ \"Version\": 1, \"Panels\": [] }";

    /// <summary>
    /// Seven entries, and the order here is the order For returns them. The first name is the
    /// template's title and the second is the name a copy starts with, for example "Reports"
    /// becoming "My reports". For hides only the entry with AllStores: true, so one store yields
    /// six templates and two or more yield all seven. ForBuiltIn's Single calls require the Reports
    /// and Classic keys to appear exactly once.
    /// </summary>
    public static readonly IReadOnlyList<DashboardTemplate> All = new[]
    {
        new DashboardTemplate(TodayKey,
            "Today's takings", "Today's takings",
            "Sales, the busy hours, payments and open orders",
            TodayJson, AllStores: false, Empty: false),

        new DashboardTemplate(StaffKey,
            "Staff", "Staff",
            "Who is on shift, hours worked and sales per person",
            StaffJson, AllStores: false, Empty: false),

        new DashboardTemplate(VoidsKey,
            "Voids and control", "Voids and control",
            "Voids, discounts, refunds, the audit trail and printing",
            VoidsJson, AllStores: false, Empty: false),

        new DashboardTemplate(StoresKey,
            "All my stores", "All my stores",
            "Every store's sales and printing side by side",
            StoresJson, AllStores: true, Empty: false),

        // A copy of the Reports tab, and of the Classic one, for people who would
        // rather make changes where they are already looking. The tab stays as it is.
        new DashboardTemplate(ReportsKey,
            "Reports", "My reports",
            "A copy of the Reports tab to change",
            """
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
            """,
            AllStores: false, Empty: false),

        new DashboardTemplate(ClassicKey,
            "Classic", "My Classic",
            "A copy of the Classic tab (the old app's view)",
            """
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
            """,
            AllStores: false, Empty: false),

        new DashboardTemplate(EmptyKey,
            "Empty", "My tab",
            "Start with nothing and add your own",
            "{ \"Version\": 1, \"Panels\": [] }",
            AllStores: false, Empty: true),
    };

    /// <summary>
    /// This and the three layouts after it are referenced by All above. That is legal because they
    /// are constants, fixed at compile time, not static fields initialised in order. Unlike the
    /// Reports and Classic copies, these have no Id field.
    /// </summary>
    public const string TodayJson = """
        {
          "Version": 1,
          "Panels": [
            { "Type": "TodaySales", "Size": "Large" },
            { "Type": "SalesByHour", "Size": "Normal" },
            { "Type": "SalesByPayment", "Size": "Normal" },
            { "Type": "ActiveOrders", "Size": "Normal" },
            {
              "Type": "ReportButtons",
              "Size": "Normal",
              "Title": "Reports",
              "ButtonsAsList": true,
              "Buttons": [
                { "Route": "reports/sales-summary-range", "ReportName": "Sales Summary — Date Range", "Label": "Sales summary (any dates)" },
                { "Route": "reports/eod-range", "ReportName": "Daily Range", "Label": "Day by day" },
                { "Route": "reports/cashups", "ReportName": "Cashups Summary", "Label": "Cash-ups" }
              ]
            }
          ]
        }
        """;

    /// <summary>
    /// This has the same Version and Panels shape as TodayJson. One button here sets only
    /// ReportName, and the other also gives a Label.
    /// </summary>
    public const string StaffJson = """
        {
          "Version": 1,
          "Panels": [
            { "Type": "OnShift", "Size": "Normal" },
            { "Type": "LabourToday", "Size": "Normal" },
            { "Type": "SalesByUser", "Size": "Normal" },
            {
              "Type": "ReportButtons",
              "Size": "Normal",
              "Title": "Reports",
              "ButtonsAsList": true,
              "Buttons": [
                { "Route": "reports/attendance", "ReportName": "Employee Attendance" },
                { "Route": "reports/classic/employees", "ReportName": "Employees", "Label": "Sales per employee" }
              ]
            }
          ]
        }
        """;

    /// <summary>
    /// The PrintQueue panel carries two alerts, each naming a metric, an AtLeast comparison and a
    /// threshold of 1. They match the alerts on the PrintQueue panel in the Reports copy.
    /// </summary>
    public const string VoidsJson = """
        {
          "Version": 1,
          "Panels": [
            { "Type": "DeletedToday", "Size": "Normal" },
            { "Type": "Discounts", "Size": "Normal" },
            { "Type": "Refunds", "Size": "Normal" },
            {
              "Type": "PrintQueue",
              "Size": "Normal",
              "Alerts": [
                { "Metric": "print.failing", "Op": "AtLeast", "Threshold": 1 },
                { "Metric": "print.abandoned", "Op": "AtLeast", "Threshold": 1 }
              ]
            },
            { "Type": "AuditTrail", "Size": "Large" }
          ]
        }
        """;

    /// <summary>
    /// This uses the multi-store panels and the stores.failing and stores.abandoned metrics in
    /// place of the single-store print ones. It is offered only when For is given a count of two or
    /// more.
    /// </summary>
    public const string StoresJson = """
        {
          "Version": 1,
          "Panels": [
            { "Type": "LiveSales", "Size": "Large" },
            {
              "Type": "PrintQueueStores",
              "Size": "Normal",
              "Alerts": [
                { "Metric": "stores.failing", "Op": "AtLeast", "Threshold": 1 },
                { "Metric": "stores.abandoned", "Op": "AtLeast", "Threshold": 1 }
              ]
            },
            {
              "Type": "ReportButtons",
              "Size": "Normal",
              "Title": "Reports",
              "ButtonsAsList": true,
              "Buttons": [
                { "Route": "reports/sales-comparison", "ReportName": "Sales Comparison" },
                { "Route": "reports/eod-range", "ReportName": "Daily Range" },
                { "Route": "reports/growth-comparison", "ReportName": "Growth Comparison" }
              ]
            }
          ]
        }
        """;

    /// <summary>
    /// The templates that belong at the given number of stores, so a second store appearing while a
    /// phone is in use means that type is offered.
    /// </summary>
    public static IReadOnlyList<DashboardTemplate> For(int storeCount)
        => All.Where(t => !t.AllStores || storeCount >= 2).ToList();

    /// <summary>
    /// The starting point for one of the two built-in tabs, or <see langword="null"/> for any other
    /// id.
    /// </summary>
    public static DashboardTemplate? ForBuiltIn(string id) => id switch
    {
        "main" => All.Single(t => t.Key == ReportsKey),
        ClassicKey => All.Single(t => t.Key == ClassicKey),
        _ => null,
    };

    /// <summary>
    /// A name that is not already taken, made by adding a number on the end if it is: the name a new
    /// dashboard is given and the name offered for a template are worked out here rather than in the
    /// phone (or the web form) that shows them, because "not taken" is the same in both.
    /// </summary>
    public static string FreeName(string name, IEnumerable<string> taken)
    {
        // Null entries are dropped before the set is built. The set compares case-insensitively,
        // so if "staff" is taken, "Staff" counts as taken too.
        var used = new HashSet<string>(taken.Where(n => n is not null), System.StringComparer.OrdinalIgnoreCase);
        // If the name is free, it comes back unchanged, with no number added.
        if (!used.Contains(name))
        {
            return name;
        }
        // The loop has no end condition. It still ends because the set is finite, so some numbered
        // candidate must be absent from it. The suffixes start at 2, leaving the bare name as the
        // implied first.
        for (var i = 2; ; i++)
        {
            // The candidate is built from the name passed in, not from the entry it clashed with,
            // so it keeps the caller's casing. For example, "Staff" with "staff" and "Staff 2"
            // taken fails at 2 and returns "Staff 3".
            var candidate = $"{name} {i}";
            if (!used.Contains(candidate))
            {
                // This is the first free numbered name, so the gaps are filled lowest first. If
                // "Staff 3" is taken but "Staff 2" is not, "Staff 2" is returned.
                return candidate;
            }
        }
    }
}
