/*
 * Holds the settings hub's entries as two ordered arrays, one for support settings and one for
 * store settings. Each entry carries a category and a route, or a note in place of a route for
 * settings the hub shows but cannot open. Store is built in the static constructor so that each
 * receipt kind's grouped entry is followed by its Header, Middle and Footer lines. Layout pairs
 * these entries with a list's tiles, while Of, PathOf and GroupOf look up entries and hub groups
 * by route.
 */
namespace JalsaLix.Waiter.Shared.Services;

/// <summary>How the hub draws its tile spine and its category list, as data (not as code).
/// One entry per setting the hub shows, in the order it shows them, each with the category it
/// belongs to and the tile (if any) to draw for it.
/// </summary>
public static class SettingsHubLook
{
    /// <summary>
    /// Builds the three section entries for one receipt kind, all in Receipts, with routes that
    /// differ only in their section parameter. For example, kind "kitchen" gives
    /// backoffice/receipt-lines/kitchen?section=header, ?section=middle and ?section=footer, so all
    /// three share the path PathOf returns and pair with the same tile in Layout.
    /// </summary>
    private static HubEntry[] Lines(string name, string color, string kind, string noun)
        => new[]
        {
            new HubEntry(name, "Header", color, "Receipts", $"backoffice/receipt-lines/{kind}?section=header", null,
                $"Free-form lines at the top of {noun}, beside a slip preview."),
            new HubEntry(name, "Middle", color, "Receipts", $"backoffice/receipt-lines/{kind}?section=middle", null,
                $"The fixed middle block of {noun}: which order details print."),
            new HubEntry(name, "Footer", color, "Receipts", $"backoffice/receipt-lines/{kind}?section=footer", null,
                $"Free-form lines at the bottom of {noun}, beside a slip preview."),
        };

    /// <summary>
    /// Entries with a null route carry a Note and no page, so Layout pairs them with no tile. The
    /// two entries with Cap: BackOfficeCap.Debug also carry an icon and a description.
    /// </summary>
    public static readonly HubEntry[] Support =
    {
        new("Maintenance", null, "#FF8C00", "System", "backoffice/support-settings/maintenance"),
        new("Terminate Login Session", null, "#A52A2A", "System", null,
            Note: "On the POS for now (Back Office > Support Settings); Login History shows who is still signed in."),
        new("Devices", "Internal Settings", "#8A2BE2", "System", "backoffice/support-settings/devices"),
        new("Menus", "All Menus", "#006400", "System", null,
            Note: "The All Menus screen is on the POS (Back Office > Support Settings > Menus)."),
        new("Application", null, "#D2691E", "System", null,
            Note: "Machine settings (ports, timers, theme): on the POS, so a remote change can't cut the connection."),
        new("Azure", "API", "#008000", "API", null,
            Note: "Relay, blob storage and Directory keys: on the POS."),
        new("Endpoints", "API", "#006400", "API", "backoffice/apiauths"),
        new("External Orders", "API", "#808000", "API", "backoffice/outorders",
            "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H4.99c-1.11 0-1.98.9-1.98 2L3 19c0 1.1.88 2 1.99 2H19c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 12h-4c0 1.66-1.35 3-3 3s-3-1.34-3-3H4.99V5H19v10zM8 11h2v3h4v-3h2l-4-4-4 4z\"/>",
            "Messages to and from the integrations (Uber Eats, Loop, Q2B, online orders…), with their raw payloads.",
            Cap: BackOfficeCap.Debug),
        new("External Payments", "API", "#808000", "API", "backoffice/outpayments",
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>",
            "Payments the integrations sent or received (Zapper, SnapScan, OneScan…), with their raw payloads.",
            Cap: BackOfficeCap.Debug),
        new("Mobile App", "API", "#006400", "API", "backoffice/support-settings/mobileapp"),
        new("Online Order", "API", "#008000", "API", "backoffice/support-settings/onlineorder"),
        new("Zapper", "Payment", "#0000CD", "Payments", "backoffice/support-settings/zapper"),
        new("SnapScan", "Payment", "#0000CD", "Payments", "backoffice/support-settings/snapscan"),
        new("Uber Eats", "Web", "#483D8B", "Delivery & web", "backoffice/support-settings/ubereats"),
        new("Gloria Food", "Web", "#D2691E", "Delivery & web", null,
            Note: "On the POS until Gloria Food closes (30 April 2027)."),
        new("Loop", "Drivers", "#2431CE", "Delivery & web", "backoffice/support-settings/loop"),
        new("OneScan", "Credit Card", "#0078D7", "Other integrations", "backoffice/support-settings/onescan"),
        new("Q2B", "HMS", "#9400D3", "Other integrations", "backoffice/support-settings/q2b"),
        new("SMS Factory", "SMS Notification", "#4169E1", "Other integrations", "backoffice/support-settings/smsfactory"),
        new("Google", "APIs", "#B8860B", "Other integrations", "backoffice/support-settings/google"),
        new("Run SQL", null, "#D2691E", "Tools", "backoffice/sql-runner"),
        new("Wipe Out Old Orders", null, "#808000", "Tools", "backoffice/wipeout"),
        new("Multisite", null, "#008000", "Multisite", "backoffice/support-settings/multisite"),
        new("Multisite Sites", null, "#2E8B57", "Multisite", "backoffice/multisite-sites"),
        new("Multisite Actions", null, "#2E8B57", "Multisite", "backoffice/multisite-actions"),
        new("Multisite Logs", null, "#2E8B57", "Multisite", "backoffice/multisite-logs"),
        new("Import from JSON", "Import", "#4169E1", "Import", "backoffice/import-json"),
        new("Import Logs", null, "#4169E1", "Import", null, Note: "On the POS."),
        new("Web POS", "Web", "#455A64", "Web only", "backoffice/support-settings/webpos"),
        new("Print Queue", "Printing", "#455A64", "Web only", "backoffice/support-settings/printqueue"),
    };

    /// <summary>
    /// Filled once by the static constructor, because it mixes literal entries with the output of
    /// Lines.
    /// </summary>
    public static readonly HubEntry[] Store;

    static SettingsHubLook()
    {
        // The order of this list, including the appended section lines, is the order the hub shows
        // them, so new entries go where they should appear.
        var store = new List<HubEntry>
        {
            new("End Of Day", null, "#00008B", "Day & cash", "backoffice/store-settings/eod"),
            new("Drawer Cashup", null, "#9932CC", "Day & cash", "backoffice/store-settings/cashup"),

            new("Restaurant", "Screen", "#D2691E", "Screens", "backoffice/store-settings/restaurant"),
            new("Order", "Screen", "#0000FF", "Screens", "backoffice/store-settings/orderscreen"),
            new("Settlement", "Screen", "#006400", "Screens", "backoffice/store-settings/settlement"),
            new("Back Office", "Screen", "#8B0000", "Screens", "backoffice/store-settings/backoffice"),

            new("Audit Trail", null, "#DC143C", "Options", "backoffice/audit-trail"),
            new("Commission", null, "#B8860B", "Options", "backoffice/store-settings/commission"),
            new("Order States", "Ready, Collected, ...", "#808000", "Options", "backoffice/orderstates"),
            new("ODS", "Options", "#808000", "Options", "backoffice/store-settings/orderstates"),

            new("Uber Eats Menu", "Opening Hours", "#483D8B", "Web", "backoffice/ubereats-hours"),
            new("Uber Eats Menu", "Diagnostics", "#483D8B", "Web", "backoffice/ubereats-diagnostics"),
            new("Gloria Food Menu", "Web", "#D2691E", "Web", null,
                Note: "On the POS until Gloria Food closes (30 April 2027)."),
            new("SnapScan", "Payment", "#0000CD", "Web", "backoffice/snapscan-diagnostics"),

            new("Custom Barcode Formats", null, "#008B8B", "Devices", "backoffice/store-settings/barcode"),
            new("Line Display", null, "#008080", "Devices", "backoffice/store-settings/linedisplay"),
            new("Secondary Display", null, "#2E8B57", "Devices", "backoffice/store-settings/secdisplay"),
            new("Keyboard", null, "#4682B4", "Devices", "backoffice/store-settings/keyboard"),

            new("Company Details", "Receipts", "#455A64", "Receipts", "backoffice/store-settings/company"),
            new("All Receipts", "Options", "#C71585", "Receipts", "backoffice/store-settings/allreceipts"),
            new("Guest Check", "Options", "#0000FF", "Receipts", "backoffice/store-settings/guestcheck", Grouped: true),
        };
        // Added right after the grouped Guest Check entry so its three sections follow it; adding
        // them anywhere else would separate them from their group.
        store.AddRange(Lines("Guest Check", "#0000FF", "guestcheck", "guest checks"));

        // The same grouped-entry-then-sections pattern as Guest Check, with its own color and kind
        // passed to Lines.
        store.Add(new HubEntry("Sales Receipt", "Options", "#008000", "Receipts", "backoffice/store-settings/salesreceipt", Grouped: true));
        store.AddRange(Lines("Sales Receipt", "#008000", "salesreceipt", "sales receipts"));

        store.Add(new HubEntry("Kitchen Slip", "Options", "#8A2BE2", "Receipts", "backoffice/store-settings/kitchenslip", Grouped: true));
        store.AddRange(Lines("Kitchen Slip", "#8A2BE2", "kitchen", "kitchen slips"));

        // Other Slips gets no section lines, so it stands alone at the end of Receipts.
        store.Add(new HubEntry("Other Slips", "Options", "#8B008B", "Receipts", "backoffice/store-settings/otherslips", Grouped: true));
        // Copied to an array so the public field has a fixed length.
        Store = store.ToArray();
    }

    /// <summary>
    /// Keeps only what comes before the first '?', so
    /// backoffice/receipt-lines/guestcheck?section=header gives
    /// backoffice/receipt-lines/guestcheck, and a route without '?' comes back whole.
    /// </summary>
    public static string PathOf(string route) => route.Split('?', 2)[0];

    /// <summary>The category and tile data for one page, or null if it isn't part of the hub.
    /// </summary>
    public static HubEntry Of(string route)
        => Support.FirstOrDefault(e => string.Equals(e.Route, route, StringComparison.OrdinalIgnoreCase))
           ?? Store.FirstOrDefault(e => string.Equals(e.Route, route, StringComparison.OrdinalIgnoreCase));

    /// <summary>Pairs a list's tiles with the look its hub draws them in. The look drives the
    /// order, so a tile with no look entry still gets one (in "Web only") and goes last.
    /// </summary>
    public static List<(HubEntry Look, SettingsTile Tile)> Layout(HubEntry[] look, SettingsTile[] tiles)
    {
        // Every look entry gets exactly one row in its own order, then any tiles left over are
        // appended.
        var laid = new List<(HubEntry, SettingsTile)>();
        foreach (var entry in look)
        {
            // A tile matches on the entry's path without its query, so the three section entries
            // of one receipt kind all pair with the same tile. When several tiles share a route,
            // FirstOrDefault takes the first.
            var tile = entry.Route == null
                ? null
                : tiles.FirstOrDefault(t => string.Equals(t.Route, PathOf(entry.Route), StringComparison.OrdinalIgnoreCase));
            laid.Add((entry, tile));
        }

        // A tile counts as placed when any entry's path equals its route, so a tile already paired
        // by the first loop is never appended again. The tile's own route is compared as it
        // stands, without PathOf.
        foreach (var tile in tiles.Where(t => !look.Any(e => e.Route != null &&
            string.Equals(PathOf(e.Route), t.Route, StringComparison.OrdinalIgnoreCase))))
            laid.Add((new HubEntry(tile.Title, null, "#455A64", "Web only", tile.Route), tile));

        return laid;
    }

    /// <summary>Which of the two settings hubs a route belongs to, or null if it isn't one. The
    /// group is read from what follows the prefix (`backoffice/support-settings/{group}/…` and
    /// `backoffice/store-settings/{group}/…`).
    /// </summary>
    public static string? GroupOf(string? route)
    {
        // A null route belongs to neither hub.
        if (route == null) return null;
        foreach (var prefix in new[] { "backoffice/support-settings/", "backoffice/store-settings/" })
        {
            // At most one prefix can match, because the two prefixes differ after "backoffice/".
            if (!route.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
            // Passes on only what follows the prefix, so backoffice/store-settings/eod sends "eod"
            // to ApiGroupFromUrl, which decides the group.
            return BackOfficeFnRoutes.ApiGroupFromUrl(route[prefix.Length..]);
        }
        // A route under neither prefix, such as backoffice/sql-runner, gives null.
        return null;
    }
}
