using JalsaLix.Waiter.Shared.Components;
using MudBlazor;
using Filled = MudBlazor.Icons.Material.Filled;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The route table of the back office: which page each POS back office function number opens,
/// every page the menus can offer, the tiles of the two settings hubs and the pages of the
/// reports home. Only routes this application serves or links to are listed; a server button
/// whose function has no page here is not shown (see <see cref="BackOfficeNav"/>).
/// </summary>
public static class BackOfficeFnRoutes
{
    /// <summary>One page of the reports home: its route, its name and its MudBlazor icon.</summary>
    public sealed record ReportLink(string Route, string Title, string Icon);

    // ---- the back office pages, in the order the static grid shows them ----

    private static readonly BackOfficeLink Items = new("Items", "backoffice/menu/items", Filled.Fastfood, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Groups = new("Groups", "backoffice/groups", Filled.Sell, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Departments = new("Departments", "backoffice/departments", Filled.AccountBalance, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Menus = new("Menus", "backoffice/menus", Filled.MenuBook, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Modifiers = new("Modifiers", "backoffice/modifiertemplates", Filled.Tune, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Recipes = new("Recipes", "backoffice/recipes", Filled.Description, Color.Primary, BackOfficeCap.Items);
    private static readonly BackOfficeLink Companies = new("Companies", "backoffice/companies", Filled.Business, Color.Primary, BackOfficeCap.Customers);
    private static readonly BackOfficeLink Customers = new("Customers", "backoffice/customers", Filled.People, Color.Primary, BackOfficeCap.Customers);
    private static readonly BackOfficeLink Payments = new("Payments", "backoffice/payments", Filled.Payments, Color.Success, BackOfficeCap.Payments);
    private static readonly BackOfficeLink Currencies = new("Currencies", "backoffice/currencies", Filled.CurrencyExchange, Color.Success, BackOfficeCap.Payments);
    private static readonly BackOfficeLink Denominations = new("Denominations", "backoffice/denominations", Filled.Money, Color.Success, BackOfficeCap.Payments);
    private static readonly BackOfficeLink Discounts = new("Discounts", "backoffice/discounts", Filled.Discount, Color.Success, BackOfficeCap.Gratuity);
    private static readonly BackOfficeLink DeleteCodes = new("Deletion Codes", "backoffice/deletecodes", Filled.DeleteForever, Color.Success, BackOfficeCap.Gratuity);
    private static readonly BackOfficeLink StoreSettings = new("Store Settings", "backoffice/store-settings", Filled.Store, Color.Info, BackOfficeCap.StoreSettings);
    private static readonly BackOfficeLink RevenueCenters = new("Revenue Centers", "backoffice/revenuecenters", Filled.PieChart, Color.Info, BackOfficeCap.StoreSettings);
    private static readonly BackOfficeLink Permissions = new("Permissions", "backoffice/permissions", Filled.Lock, Color.Info, BackOfficeCap.StoreSettings);
    private static readonly BackOfficeLink SecProfiles = new("Security Profiles", "backoffice/secprofiles", Filled.LockOpen, Color.Info, BackOfficeCap.StoreSettings);
    private static readonly BackOfficeLink Terminals = new("POS Terminals", "backoffice/terminals", Filled.Computer, Color.Info, BackOfficeCap.PosTerminals);
    private static readonly BackOfficeLink Reports = new("Reports", "reports", Filled.Assessment, Color.Warning, BackOfficeCap.Reports);
    private static readonly BackOfficeLink EodHistory = new("EOD History", "backoffice/eod-history", Filled.History, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink CashupHistory = new("Cashup History", "backoffice/cashup-history", Filled.PointOfSale, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink Clockins = new("Clock In/Out History", "backoffice/clockins", Filled.AccessTime, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink LoginHistory = new("Login History", "backoffice/login-history", Filled.Login, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink OrderHistory = new("Order History", "backoffice/receipts", Filled.ReceiptLong, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink TicketHistory = new("Ticket History", "backoffice/kitchen-tickets", Filled.Receipt, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink AuditTrail = new("Audit Trail History", "reports/audit-trail", Filled.ManageSearch, Color.Warning, BackOfficeCap.AuditTrail);
    private static readonly BackOfficeLink ReportSets = new("Report Sets", "backoffice/reportsets", Filled.ViewList, Color.Warning, BackOfficeCap.ReportsEdit);
    private static readonly BackOfficeLink PriceLevels = new("Price Levels", "backoffice/pricelevels", Filled.PriceChange, Color.Secondary, BackOfficeCap.FloorDesigner);
    private static readonly BackOfficeLink KitchenNotes = new("Kitchen Notes", "backoffice/kitchennotes", Filled.StickyNote2, Color.Secondary, BackOfficeCap.FloorDesigner);
    private static readonly BackOfficeLink LabelGroups = new("Label Groups", "backoffice/labelgroups", Filled.Label, Color.Secondary, BackOfficeCap.FloorDesigner);
    private static readonly BackOfficeLink Labels = new("Labels", "backoffice/labels", Filled.LabelImportant, Color.Secondary, BackOfficeCap.FloorDesigner);
    private static readonly BackOfficeLink SupportSettings = new("Support Settings", "backoffice/support-settings", Filled.Settings, Color.Tertiary, BackOfficeCap.SupportSettings);
    private static readonly BackOfficeLink Taxes = new("Taxes", "backoffice/taxes", Filled.Percent, Color.Tertiary, BackOfficeCap.Taxes);
    private static readonly BackOfficeLink Updater = new("Updater", "backoffice/updater", Filled.SystemUpdateAlt, Color.Tertiary, BackOfficeCap.Debug);
    private static readonly BackOfficeLink Help = new("Help", "backoffice/help", Filled.Help, Color.Default, BackOfficeCap.None);

    /// <summary>Every back office page the menus can offer, each once, in display order.</summary>
    public static readonly IReadOnlyList<BackOfficeLink> AllPages =
    [
        Items, Groups, Departments, Menus, Modifiers, Recipes, Companies, Customers,
        Payments, Currencies, Denominations, Discounts, DeleteCodes,
        StoreSettings, RevenueCenters, Permissions, SecProfiles, Terminals,
        Reports, EodHistory, CashupHistory, Clockins, LoginHistory, OrderHistory, TicketHistory, AuditTrail, ReportSets,
        PriceLevels, KitchenNotes, LabelGroups, Labels,
        SupportSettings, Taxes, Updater, Help,
    ];

    /// <summary>
    /// The page each back office function number opens: the numbers of the POS's own Back Office
    /// screen (see <see cref="MenuFunctionScreens"/>) that have a page here.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, BackOfficeLink> ByFnnr = new Dictionary<int, BackOfficeLink>
    {
        [95200] = Items,
        [95201] = Groups,
        [95202] = Recipes,
        [95204] = Customers,
        [95205] = Companies,
        [95207] = Modifiers,
        [95220] = Menus,
        [95221] = Labels,
        [95224] = PriceLevels,
        [95227] = KitchenNotes,
        [95228] = TicketHistory,
        [95230] = Payments,
        [95231] = Currencies,
        [95232] = DeleteCodes,
        [95233] = Discounts,
        [95235] = Denominations,
        [95241] = Terminals,
        [95250] = Reports,
        [95252] = LoginHistory,
        [95253] = OrderHistory,
        [95254] = AuditTrail,
        [95255] = Clockins,
        [95256] = EodHistory,
        [95257] = CashupHistory,
        [95270] = StoreSettings,
        [95275] = Departments,
        [95276] = RevenueCenters,
        [95277] = Permissions,
        [95290] = SupportSettings,
        [95292] = SecProfiles,
        [95293] = Taxes,
    };

    /// <summary>
    /// The static path of the icon the POS shows on the function's button, for an
    /// <c>img</c>; null when the POS screens give the function none.
    /// </summary>
    public static string? IconFile(int fnnr) =>
        MenuFunctionScreens.All.SelectMany(s => s.Buttons).FirstOrDefault(b => b.FunctionId == fnnr)?.ChildImage
            is { Length: > 0 } file ? "_content/JalsaLix.Waiter.Shared/img/fnicons/" + file : null;

    /// <summary>
    /// The page a route sits under: its settings hub for a hub's tile, otherwise the deepest
    /// other page whose route covers it; null for a top-level page.
    /// </summary>
    public static string? ParentOf(string route)
    {
        if (StoreSettingsTiles.Any(t => Covers(t.Route, route))) return StoreSettings.Route;
        if (SupportSettingsTiles.Any(t => Covers(t.Route, route))) return SupportSettings.Route;
        return AllPages.Select(p => p.Route)
            .Where(r => r.Length < route.Length && Covers(r, route))
            .MaxBy(r => r.Length);
    }

    // The route itself or a route beneath it (BackOfficeNav.Covers, kept here so the table does
    // not lean on the service built on it).
    private static bool Covers(string route, string path) =>
        path.Equals(route, StringComparison.OrdinalIgnoreCase)
        || path.StartsWith(route + "/", StringComparison.OrdinalIgnoreCase);

    // ---- the settings hubs ----

    /// <summary>The pages of the Store Settings hub; the hub's own capability comes on top.</summary>
    public static readonly SettingsTile[] StoreSettingsTiles =
    [
        Store("End Of Day", "backoffice/store-settings/eod"),
        Store("Drawer Cashup", "backoffice/store-settings/cashup"),
        Store("Restaurant Screen", "backoffice/store-settings/restaurant"),
        Store("Order Screen", "backoffice/store-settings/orderscreen"),
        Store("Settlement Screen", "backoffice/store-settings/settlement"),
        Store("Back Office Screen", "backoffice/store-settings/backoffice"),
        Store("Audit Trail", "backoffice/audit-trail"),
        Store("Commission", "backoffice/store-settings/commission"),
        Store("Order States", "backoffice/orderstates"),
        Store("ODS", "backoffice/store-settings/orderstates"),
        Store("Uber Eats Opening Hours", "backoffice/ubereats-hours"),
        Store("Uber Eats Diagnostics", "backoffice/ubereats-diagnostics"),
        Store("Uber Eats Orders", "backoffice/ubereats-orders"),
        Store("SnapScan Diagnostics", "backoffice/snapscan-diagnostics"),
        Store("Custom Barcode Formats", "backoffice/store-settings/barcode"),
        Store("Line Display", "backoffice/store-settings/linedisplay"),
        Store("Secondary Display", "backoffice/store-settings/secdisplay"),
        Store("Keyboard", "backoffice/store-settings/keyboard"),
        Store("Company Details", "backoffice/store-settings/company"),
        Store("All Receipts", "backoffice/store-settings/allreceipts"),
        Store("Guest Check", "backoffice/store-settings/guestcheck"),
        Store("Guest Check Lines", "backoffice/receipt-lines/guestcheck"),
        Store("Sales Receipt", "backoffice/store-settings/salesreceipt"),
        Store("Sales Receipt Lines", "backoffice/receipt-lines/salesreceipt"),
        Store("Kitchen Slip", "backoffice/store-settings/kitchenslip"),
        Store("Kitchen Slip Lines", "backoffice/receipt-lines/kitchen"),
        Store("Other Slips", "backoffice/store-settings/otherslips"),
    ];

    /// <summary>
    /// The pages of the Support Settings hub. The integration logs and the SQL runner show raw
    /// data, so they need the debug right as well.
    /// </summary>
    public static readonly SettingsTile[] SupportSettingsTiles =
    [
        Support("Maintenance", "backoffice/support-settings/maintenance"),
        Support("Devices", "backoffice/support-settings/devices"),
        Support("Endpoints", "backoffice/apiauths"),
        new("External Orders", "backoffice/outorders", BackOfficeCap.Debug),
        new("External Payments", "backoffice/outpayments", BackOfficeCap.Debug),
        Support("Mobile App", "backoffice/support-settings/mobileapp"),
        Support("Online Order", "backoffice/support-settings/onlineorder"),
        Support("Zapper", "backoffice/support-settings/zapper"),
        Support("SnapScan", "backoffice/support-settings/snapscan"),
        Support("Uber Eats", "backoffice/support-settings/ubereats"),
        Support("Loop", "backoffice/support-settings/loop"),
        Support("OneScan", "backoffice/support-settings/onescan"),
        Support("Q2B", "backoffice/support-settings/q2b"),
        Support("SMS Factory", "backoffice/support-settings/smsfactory"),
        Support("Google", "backoffice/support-settings/google"),
        new("Run SQL", "backoffice/sql-runner", BackOfficeCap.Debug),
        Support("Wipe Out Old Orders", "backoffice/wipeout"),
        Support("Multisite", "backoffice/support-settings/multisite"),
        Support("Multisite Sites", "backoffice/multisite-sites"),
        Support("Multisite Actions", "backoffice/multisite-actions"),
        Support("Multisite Logs", "backoffice/multisite-logs"),
        Support("Import from JSON", "backoffice/import-json"),
        Support("Web POS", "backoffice/support-settings/webpos"),
        Support("Print Queue", "backoffice/support-settings/printqueue"),
    ];

    private static SettingsTile Store(string title, string route) => new(title, route, BackOfficeCap.StoreSettings);
    private static SettingsTile Support(string title, string route) => new(title, route, BackOfficeCap.SupportSettings);

    /// <summary>
    /// The settings group the API knows a hub page by, from what follows the hub's prefix in its
    /// route: the first segment, unescaped and lower-cased ("eod/x?s=1" → "eod").
    /// </summary>
    public static string ApiGroupFromUrl(string urlSegment)
    {
        var segment = urlSegment ?? "";
        var cut = segment.IndexOfAny(['/', '?', '#']);
        if (cut >= 0) segment = segment[..cut];
        return Uri.UnescapeDataString(segment).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// The Maintenance settings the Updater page owns (automatic update on or off, and the
    /// update group), left out of the Maintenance form when the Updater is open to the operator.
    /// </summary>
    public static readonly IReadOnlySet<string> UpdaterSettings =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "autoupdate_enabled", "autoupdate_groupname" };

    // ---- the reports home ----

    /// <summary>Every built-in report page this application has, for the reports home.</summary>
    public static readonly IReadOnlyList<ReportLink> ReportsHomePages =
    [
        new("reports/sales-summary-range", "Sales Summary — Date Range", Filled.DateRange),
        new("reports/eods", "EOD Sales Summary", Filled.Today),
        new("reports/eod-list", "EOD List", Filled.ListAlt),
        new("reports/eod-range", "Daily Range", Filled.CalendarMonth),
        new("reports/product-mix", "Product Mix", Filled.Category),
        new("reports/attendance", "Employee Attendance", Filled.AccessTime),
        new("reports/deleted-items", "Deleted Items", Filled.RemoveShoppingCart),
        new("reports/audit-trail", "Audit Trail", Filled.ManageSearch),
        new("reports/cashups", "Cashups Summary", Filled.PointOfSale),
        new("reports/sales-comparison", "Sales Comparison", Filled.CompareArrows),
        new("reports/growth-comparison", "Growth Comparison", Filled.TrendingUp),
        new("reports/classic/employees", "Employees", Filled.People),
        new("reports/classic/eods", "Sales Summary", Filled.Summarize),
        new("reports/classic/voids", "Voids", Filled.RemoveShoppingCart),
        new("reports/classic/groups", "Item Groups", Filled.Category),
        new("reports/classic/cashups", "Cashup Summary", Filled.PointOfSale),
        new("backoffice/sets", "Report Sets", Filled.ViewList),
        new("reports/shared", "Shared Reports", Filled.Share),
    ];

    /// <summary>Words a report page is also found by in the reports search, besides its name
    /// and the directory's own words, by route.</summary>
    public static readonly IReadOnlyDictionary<string, string> SearchKeywords =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["reports/sales-summary-range"] = "financial period x read",
            ["reports/eod-list"] = "end of day closed days",
            ["reports/eod-range"] = "per day trend",
            ["reports/product-mix"] = "pmix quantities",
            ["reports/attendance"] = "labour hours worked",
            ["reports/deleted-items"] = "refunds waste",
            ["reports/audit-trail"] = "security log who",
            ["reports/cashups"] = "reconciliation variance over short",
            ["reports/orders"] = "running bills tabs",
            ["reports/live-sales"] = "now today realtime",
            ["reports/sales-comparison"] = "branches side by side",
            ["reports/growth-comparison"] = "year on year previous period",
            ["reports/classic/employees"] = "waiters staff",
            ["reports/shared"] = "links passwords",
        };

    /// <summary>The report type of the Sales Summary.</summary>
    private const int SalesSummaryType = 20;

    /// <summary>The icon of a venue report of this type.</summary>
    public static string ReportTypeIcon(int reportType) =>
        reportType == SalesSummaryType ? Filled.Summarize : Filled.Assessment;

    /// <summary>The words a venue report of this type is found by, besides its name.</summary>
    public static string ReportTypeWords(int reportType) =>
        reportType == SalesSummaryType ? "sales summary takings turnover" : "";
}
