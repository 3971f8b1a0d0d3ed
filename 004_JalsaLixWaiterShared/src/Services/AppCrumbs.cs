/*
 * Builds the breadcrumb list for each page as MudBlazor BreadcrumbItem values. Every page method
 * funnels through Trail, which puts the given parent links in order and then appends one disabled
 * crumb with no address for the page itself. The shared parents come from the private link
 * properties, so their text and addresses stay identical everywhere. The class holds no state, and
 * each call returns a new list that the caller may change freely.
 */
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The breadcrumb trail of each page (shown by the AppBreadcrumbs component), kept in one place so
/// every page names its parents and their addresses the same way. Parents are links; the page
/// itself comes last and is not.
/// </summary>
public sealed class AppCrumbs
{
    /// <summary>
    /// Addresses are relative, with no leading slash, so they resolve against the app's base
    /// address; changing one here moves every trail that links to it.
    /// </summary>
    private const string BackOfficeHref = "backoffice";
    private const string StoreSettingsHref = "backoffice/store-settings";
    private const string SupportSettingsHref = "backoffice/support-settings";
    private const string ReportsHref = "reports";
    private const string PosHref = "pos/restaurant";

    /// <summary>A parent crumb: a link to <paramref name="href"/>.</summary>
    public static BreadcrumbItem Link(string text, string? href) => new(text, href);

    /// <summary>
    /// The current page has no address and is disabled, so it renders as plain text rather than a
    /// link.
    /// </summary>
    private static BreadcrumbItem Here(string text) => new(text, null, disabled: true);

    /// <summary>
    /// Parents keep the order they are passed in, and the page goes last; with no parents the
    /// result is just the one current crumb. For example, Trail("Help", BackOfficeLink) gives Back
    /// Office as a link, then Help as text.
    /// </summary>
    private static List<BreadcrumbItem> Trail(string page, params BreadcrumbItem[] parents) => [.. parents, Here(page)];

    /// <summary>
    /// These are properties, not fields, so each use creates a new item and no two lists share one
    /// instance.
    /// </summary>
    private static BreadcrumbItem BackOfficeLink => Link("Back Office", BackOfficeHref);
    private static BreadcrumbItem StoreSettingsLink => Link("Store Settings", StoreSettingsHref);
    private static BreadcrumbItem SupportSettingsLink => Link("Support Settings", SupportSettingsHref);
    private static BreadcrumbItem ReportsLink => Link("Reports", ReportsHref);

    /// <summary>
    /// A root page has one current crumb and no links above it.
    /// </summary>
    public List<BreadcrumbItem> BackOffice() => [Here("Back Office")];
    public List<BreadcrumbItem> Help() => Trail("Help", BackOfficeLink);
    public List<BreadcrumbItem> Updater() => Trail("Updater", BackOfficeLink);

    // Back Office lists.
    public List<BreadcrumbItem> Companies() => Trail("Companies", BackOfficeLink);
    public List<BreadcrumbItem> Currencies() => Trail("Currencies", BackOfficeLink);
    public List<BreadcrumbItem> Customers() => Trail("Customers", BackOfficeLink);
    public List<BreadcrumbItem> DeleteCodes() => Trail("Delete Codes", BackOfficeLink);
    public List<BreadcrumbItem> Denominations() => Trail("Denominations", BackOfficeLink);
    public List<BreadcrumbItem> Departments() => Trail("Departments", BackOfficeLink);
    public List<BreadcrumbItem> Discounts() => Trail("Discounts", BackOfficeLink);
    public List<BreadcrumbItem> Groups() => Trail("Groups", BackOfficeLink);
    public List<BreadcrumbItem> Items() => Trail("Items", BackOfficeLink);
    public List<BreadcrumbItem> KitchenNotes() => Trail("Kitchen Notes", BackOfficeLink);
    public List<BreadcrumbItem> LabelGroups() => Trail("Label Groups", BackOfficeLink);
    public List<BreadcrumbItem> Labels() => Trail("Labels", BackOfficeLink);
    public List<BreadcrumbItem> Menus() => Trail("Menus", BackOfficeLink);
    /// <summary>
    /// Three levels: Back Office, then the Menus list, then the menu's own name as the current
    /// crumb, shown exactly as passed in.
    /// </summary>
    public List<BreadcrumbItem> MenuEditor(string menu) => Trail(menu, BackOfficeLink, Link("Menus", "backoffice/menus"));
    public List<BreadcrumbItem> ModifierTemplates() => Trail("Modifier Templates", BackOfficeLink);
    /// <summary>
    /// Same shape as MenuEditor: Back Office, the templates list, then the template's name.
    /// </summary>
    public List<BreadcrumbItem> ModifierTemplateEditor(string template) => Trail(template, BackOfficeLink, Link("Modifier Templates", "backoffice/modifiertemplates"));
    public List<BreadcrumbItem> Payments() => Trail("Payments", BackOfficeLink);
    public List<BreadcrumbItem> Permissions() => Trail("Permissions", BackOfficeLink);
    public List<BreadcrumbItem> PriceLevels() => Trail("Price Levels", BackOfficeLink);
    public List<BreadcrumbItem> Recipes() => Trail("Recipes", BackOfficeLink);
    public List<BreadcrumbItem> RevenueCenters() => Trail("Revenue Centers", BackOfficeLink);
    public List<BreadcrumbItem> SecProfiles() => Trail("Security Profiles", BackOfficeLink);
    public List<BreadcrumbItem> Taxes() => Trail("Taxes", BackOfficeLink);
    public List<BreadcrumbItem> Terminals() => Trail("POS Terminals", BackOfficeLink);
    public List<BreadcrumbItem> CashupHistory() => Trail("Cashup History", BackOfficeLink);
    public List<BreadcrumbItem> EodHistory() => Trail("EOD History", BackOfficeLink);
    public List<BreadcrumbItem> Clockins() => Trail("Clock In/Out History", BackOfficeLink);
    public List<BreadcrumbItem> OrderHistory() => Trail("Order History", BackOfficeLink);
    public List<BreadcrumbItem> TicketHistory() => Trail("Ticket History", BackOfficeLink);
    public List<BreadcrumbItem> LoginHistory() => Trail("Login History", BackOfficeLink);
    public List<BreadcrumbItem> UberEatsOrders() => Trail("Uber Eats Orders", BackOfficeLink);

    // Settings hubs and their pages.
    /// <summary>The trail of a page that is one of the store settings: up to the hub.</summary>
    public List<BreadcrumbItem> StoreSettings() => [BackOfficeLink, StoreSettingsLink];
    /// <summary>
    /// A page inside the store settings hub: Back Office, Store Settings, then the given title.
    /// StoreSettings above returns only those two links with no current crumb, while every other
    /// method here ends with one.
    /// </summary>
    public List<BreadcrumbItem> StoreSettingsGroup(string title) => Trail(title, BackOfficeLink, StoreSettingsLink);
    /// <summary>
    /// The support hub ends with its own crumb; its pages below take SupportSettingsLink as the
    /// middle step.
    /// </summary>
    public List<BreadcrumbItem> SupportSettings() => Trail("Support Settings", BackOfficeLink);
    public List<BreadcrumbItem> SupportSettingsGroup(string title) => Trail(title, BackOfficeLink, SupportSettingsLink);
    public List<BreadcrumbItem> OutPayments() => Trail("Out Payments", BackOfficeLink, SupportSettingsLink);
    public List<BreadcrumbItem> SqlRunner() => Trail("SQL Runner", BackOfficeLink, SupportSettingsLink);

    // Reports.
    public List<BreadcrumbItem> Eods() => Trail("EOD Sales Summary", ReportsLink);
    /// <summary>
    /// Report pages sit one level down, under the single Reports link.
    /// </summary>
    public List<BreadcrumbItem> Cashups() => Trail("Cashups Summary", ReportsLink);
    public List<BreadcrumbItem> SharedReports() => Trail("Shared Reports", ReportsLink);
    public List<BreadcrumbItem> EodList() => Trail("EODs", ReportsLink);
    public List<BreadcrumbItem> SalesSummaryRange() => Trail("Sales Summary — Date Range", ReportsLink);

    /// <summary>A classic report: Reports, then the hubs above it, then the report.</summary>
    public List<BreadcrumbItem> Classic(string title, params BreadcrumbItem[] parents) => Trail(title, [ReportsLink, .. parents]);

    // The POS side.
    public List<BreadcrumbItem> PosRestaurant() => [Here("Restaurant")];
    /// <summary>
    /// POS pages link back to the restaurant page at PosHref, whose own trail (PosRestaurant) is
    /// just the current crumb "Restaurant".
    /// </summary>
    public List<BreadcrumbItem> MyCash() => Trail("My Cash", Link("Restaurant", PosHref));
    public List<BreadcrumbItem> PosOrder() => Trail("Order", Link("Restaurant", PosHref));
}
