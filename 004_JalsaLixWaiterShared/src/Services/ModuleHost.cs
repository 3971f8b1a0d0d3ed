namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One deployment, many front doors: the appliance answers on a labelled
/// hostname and the first DNS label picks which module it serves:
///
/// <list type="bullet">
///   <item><description><c>bo.&lt;appliance&gt;/</c> → the back office.</description></item>
///   <item><description><c>pos.&lt;appliance&gt;/</c> → the operator POS (<c>/pos/restaurant</c>).</description></item>
///   <item><description><c>kds.&lt;appliance&gt;/</c> → the kitchen display system.</description></item>
///   <item><description><c>ods.&lt;appliance&gt;/</c> → the order display.</description></item>
///   <item><description><c>manager.&lt;appliance&gt;/</c> → Manager Authorization (<c>/authorize</c>).</description></item>
///   <item><description><c>dashboard.&lt;appliance&gt;/</c> → the reports station (<c>/reports</c>).</description></item>
///   <item><description><c>help.&lt;appliance&gt;/</c> → support.</description></item>
/// </list>
///
/// Off a labelled host every module is available.
/// </summary>
public static class ModuleHost
{
    /// <summary>A labelled host, its login title, landing page and reach.</summary>
    public sealed record Host(
        string Label,
        string Title,
        string Landing,
        string[] Opens,
        string[] Paths,
        string[]? AlsoAllows = null,
        bool DeviceOpensAll = false);

    /// <summary>
    /// An additional label onto a real host; it inherits that host's landing
    /// and permissions.
    /// </summary>
    public sealed record Alias(string Label, string Title, Host Of);

    public static readonly Host Dashboard = new(
        "dashboard", "JalsaLix Dashboard", "reports", ["reports"],
        ["reports", "s", "backoffice/sets", "backoffice/reportsets", "backoffice/receipts", "backoffice/print-jobs"]);

    public static readonly Host BackOffice = new(
        "bo", "JalsaLix Back Office", "backoffice",
        ["backoffice"],
        ["backoffice", "reports/audit-trail", "reports/cashups", "reports/shared"],
        AlsoAllows: ["reports"]);

    public static readonly Host Pos = new(
        "pos", "JalsaLix POS", "pos/restaurant", ["pos"],
        ["tablet", "pos", "my-cash"],
        DeviceOpensAll: true);

    public static readonly Host Kds = new("kds", "JalsaLix KDS", "kds", ["kds"], ["kds"]);
    /// <summary>
    /// ODS opens the "kds" module but reaches only the "ods" path, so module and path checks differ
    /// on this host.
    /// </summary>
    public static readonly Host Ods = new("ods", "JalsaLix ODS", "ods", ["kds"], ["ods"]);

    public static readonly Host Manager = new(
        "manager", "JalsaLix Manager", "authorize",
        ["authorize"], ["authorize", "backoffice/auth-requests"]);

    /// <summary>
    /// Opens is empty, so on this host AllowsModule is false for every module while the "support"
    /// path is still reachable.
    /// </summary>
    public static readonly Host Support = new("help", "JalsaLix Help", "support", [], ["support"]);

    public static readonly IReadOnlyList<Host> All = [Dashboard, BackOffice, Pos, Kds, Ods, Manager, Support];
    /// <summary>
    /// An alias returns the same Host instance, so Dashboard-specific checks by reference still
    /// work.
    /// </summary>
    public static readonly IReadOnlyList<Alias> Aliases = [new("support", "JalsaLix Support", Support)];
    private static readonly string[] Everywhere = ["signin", "sites", "login", "mode", "support"];
    public static Host? Current { get; private set; }
    public static bool IsActive => Current is not null;

    /// <summary>
    /// Read the hostname once at bootstrap. Only a root URL picks a module:
    /// the first DNS label, compared case-insensitively
    /// (<see cref="Host.Label"/>).
    /// </summary>
    public static void Init(string? baseAddress)
    {
        // Any path beyond "/" leaves Current null, so every module and path stays open. Real hosts
        // are tried before aliases, in list order, and the label must be followed by a dot, so
        // "bo" does not match "boss.x".
        Current = Uri.TryCreate(baseAddress, UriKind.Absolute, out var u) && u.AbsolutePath == "/"
            ? All.FirstOrDefault(h => u.Host.StartsWith(h.Label + ".", StringComparison.OrdinalIgnoreCase))
                ?? Aliases.FirstOrDefault(a => u.Host.StartsWith(a.Label + ".", StringComparison.OrdinalIgnoreCase))?.Of
            : null;
    }

    /// <summary>
    /// May the shell show this module's surface? Off a labelled host
    /// everything is offered; on one, only the modules it opens or also
    /// allows — or everything for a device on a host that opens all to devices.
    /// </summary>
    public static bool AllowsModule(string? module, bool device = false)
    {
        switch (Current)
        {
            // Case order matters: the device override is checked before the host lists, and a null
            // Current falls to default, which allows all.
            case Host host when device && host.DeviceOpensAll:
                return true;
            case Host host when Has(host.Opens, module) || Has(host.AlsoAllows, module):
                return true;
            case not null:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Unlike AllowsModule, this ignores AlsoAllows and the device override.
    /// </summary>
    public static bool Opens(string? module) => Current is null || Has(Current.Opens, module);

    /// <summary>
    /// May this path be shown on the current host? Query and fragment are
    /// ignored; the path must equal or lie under one of the host's paths or
    /// the paths reachable everywhere. Off a labelled host nothing is gated.
    /// </summary>
    public static bool AllowsPath(string? relativePath, bool device = false)
    {
        var host = Current;
        if (host is null || (device && host.DeviceOpensAll)) return true;
        var path = relativePath ?? string.Empty;
        var cut = path.IndexOfAny(['?', '#']);
        // "pos/x?y#z" is cut to "pos/x" before matching.
        if (cut >= 0) path = path[..cut];
        // Leading and trailing slashes are ignored, so "/pos/" equals "pos".
        path = path.Trim('/');
        // Prefix matching needs a following slash, so "posx" does not fall under "pos" but "pos/x"
        // does.
        return EverywhereOn(host).Concat(host.Paths).Any(p =>
            path.Equals(p, StringComparison.OrdinalIgnoreCase)
            || path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Dashboard alone loses the shared "support" path; compared by reference to the static
    /// instance.
    /// </summary>
    private static IEnumerable<string> EverywhereOn(Host h) => h == Dashboard ? Everywhere.Where(p => p != "support") : Everywhere;

    private static bool Has(string[]? modules, string? module) =>
        modules is not null && modules.Contains(module, StringComparer.OrdinalIgnoreCase);
}
