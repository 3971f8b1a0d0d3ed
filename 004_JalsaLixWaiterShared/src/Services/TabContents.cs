using JalsaLix.Waiter.Shared.Components.Dashboard;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

// What the dashboard shows, read the way someone curating it sees it: the figures that hold one
// value and have no copies, because a second card of the same thing has no reason to exist.
// The lists you build yourself are where repeats live.
//
// Figures are shown all together, in the order of FigureOrder, sorted under the Groups headings
// the menu uses.
//
// Switching anything off hides the panel, it does not delete it. A customized panel and its
// alerts stay put for when it comes back.
public sealed class TabContents
{
    /// <summary>
    /// Title given to a Reports list that SetReport creates when no list is shown.
    /// </summary>
    public const string ListTitle = "Reports";

    private readonly DashboardLayout _original;
    private readonly List<string> _storeIds;
    private readonly IReadOnlyList<DashboardPanel> _lists;

    public TabContents(DashboardLayout tab, IReadOnlyList<string> storeIds)
    {
        _original = tab;
        // A copy, so a later change to the caller's list cannot alter what SetFigure hands a
        // cross-site panel.
        _storeIds = [.. storeIds];
        // Edits go to cloned panels while _original keeps the loaded ones, which is what Changed
        // compares against.
        Tab = new DashboardLayout
        {
            Version = tab.Version,
            Id = tab.Id,
            Name = tab.Name,
            Panels = [.. tab.Panels.Select(p => p.Clone())],
        };
        Figures = BuildFigures(Tab, _storeIds.Count);
        // Hidden lists that still hold buttons or report sets stay offered, so a manager can bring
        // them back; empty hidden ones drop out. The set is fixed here, so lists created later by
        // SetReport do not appear in it.
        _lists = [.. Tab.Panels.Where(p => p.Type == DashboardPanelType.ReportButtons && (p.Visible || HasContent(p)))];
    }

    // Every panel type that holds one value, in the order the screen presents it. You can
    // put a figure in once: a second card of the same thing would show the same number.
    // (A Figure is a Type with the heading it sits under and its title.)
    internal static readonly DashboardPanelType[] FigureOrder =
    [
        // How trade is going.
        DashboardPanelType.TodaySales,
        DashboardPanelType.CurrentEod,
        DashboardPanelType.SalesTrend,
        DashboardPanelType.ActiveOrders,
        DashboardPanelType.RecentEods,
        DashboardPanelType.Cashups,
        // How that trade is spread.
        DashboardPanelType.LiveSales,
        DashboardPanelType.SalesByHour,
        DashboardPanelType.SalesByPayment,
        DashboardPanelType.SalesByDepartment,
        DashboardPanelType.SalesByGroup,
        DashboardPanelType.SalesByUser,
        DashboardPanelType.SalesByPriceLevel,
        DashboardPanelType.TopCustomers,
        // How the money came in and what turns up to work it.
        DashboardPanelType.OnAccount,
        DashboardPanelType.CashDue,
        DashboardPanelType.TaxBreakdown,
        DashboardPanelType.Discounts,
        DashboardPanelType.Refunds,
        DashboardPanelType.OnShift,
        DashboardPanelType.LabourToday,
        DashboardPanelType.DeletedToday,
        DashboardPanelType.AuditTrail,
        // The printer and what was sold today.
        DashboardPanelType.RecentReceipts,
        DashboardPanelType.PrintQueue,
        DashboardPanelType.PrintQueueStores,
        // Everything, not today.
        DashboardPanelType.ReportSearch,
    ];

    public DashboardLayout Tab { get; }

    // The figures, with the panel on the tab: the default title if the layout has none of that type yet.
    public IReadOnlyList<Figure> Figures { get; }

    public sealed record Figure(DashboardPanelType Type, string Group, string Name, string Hint);

    // Every Reports list that is visible or still holds something.
    public IReadOnlyList<DashboardPanel> Lists => _lists;


    /// <summary>
    /// The last group is shown under the heading "Search" rather than its own name.
    /// </summary>
    public static string Heading(string group) =>
        group == DashboardPanelCard.Groups[^1] ? "Search" : group;

    // Figures that count one card's worth of something, in the order a manager meets them.
    private static IReadOnlyList<Figure> BuildFigures(DashboardLayout tab, int storeCount)
    {
        var figures = new List<Figure>();
        foreach (var type in FigureOrder)
        {
            // Figures across the selected sites mean nothing with one store selected,
            // unless the tab already shows one.
            if (IsCrossSite(type) && storeCount < 2 && !Shows(tab, type))
            {
                continue;
            }
            // A visible panel's title is preferred over a parked one of the same type.
            var panel = tab.Panels.FirstOrDefault(p => p.Type == type && p.Visible)
                ?? tab.Panels.FirstOrDefault(p => p.Type == type);
            var name = string.IsNullOrWhiteSpace(panel?.Title)
                ? DashboardPanelCard.DefaultTitle(type) : panel.Title.Trim();
            figures.Add(new(type, DashboardPanelCard.Group(type), name,
                DashboardPanelCard.Description(type)));
        }
        // OrderBy is stable, so within each heading FigureOrder still decides the order. A group
        // missing from Groups gets index -1 and sorts first.
        return [.. figures.OrderBy(r => Array.IndexOf(DashboardPanelCard.Groups, r.Group))];
    }

    // Across every store you select, so they have nothing to say when there is only one.
    private static bool IsCrossSite(DashboardPanelType t) =>
        t is DashboardPanelType.LiveSales or DashboardPanelType.PrintQueueStores;

    // A list has content when it holds buttons or shows report sets.
    private static bool HasContent(DashboardPanel list) =>
        list.Buttons is { Count: > 0 } || list.ShowReportSets == true;

    public bool Shows(DashboardPanelType type) => Shows(Tab, type);

    // The visible panel wins over a parked one: pairing can leave both.
    private static bool Shows(DashboardLayout tab, DashboardPanelType type) =>
        tab.Panels.Any(p => p.Visible && p.Type == type);

    // Shows or hides one figure, never deleting the panel: switching one off keeps a
    // customized title, size and alerts for when the manager puts it back.
    public void SetFigure(DashboardPanelType type, bool on)
    {
        if (!on)
        {
            foreach (var p in Tab.Panels.Where(
                p => p.Visible
                    && p.Type == type)
                .ToList())
            {
                Park(p);
            }
            return;
        }
        // Already visible: turning it on again must not add a second card.
        if (Shows(type))
        {
            return;
        }
        // Its own settings survive instead of being thrown away for the sake of one click.
        var panel = Tab.Panels.FirstOrDefault(
            p => !p.Visible
                && p.Type == type)
            ?? new DashboardPanel
                { Type = type, Size = type == DashboardPanelType.LiveSales ? PanelSize.Normal : PanelSize.Compact };
        // A cross-site panel with neither a site group nor sites of its own starts on the stores
        // selected now.
        if (IsCrossSite(type) && string.IsNullOrWhiteSpace(panel.SiteGroupId) &&
            panel.SiteIds is not { Count: >0 })
        {
            panel.SiteIds = [.. _storeIds];
        }
        panel.Visible = true;
        // Alerts a manager cleared to an empty list stay empty; only a panel with none gets the
        // defaults.
        panel.Alerts ??= PanelAlertMetrics.DefaultRules(type);
        // Removal first, so the insert index is worked out without the panel itself and it lands
        // once, after the last visible figure and ahead of any Reports lists.
        Tab.Panels.Remove(panel);
        Tab.Panels.Insert(Tab.Panels.FindLastIndex(p => p.Visible
            && p.Type != DashboardPanelType.ReportButtons) + 1, panel);
    }

    public static bool Shown(DashboardPanel list) => list.Visible;

    // Switching a Reports list off parks it for the same reason a figure is parked: it keeps
    // its name and buttons for when it comes back, placed after the last visible panel.
    public void SetList(DashboardPanel list, bool on)
    {
        if (!on)
        {
            if (list.Visible)
            {
                Park(list);
            }
            return;
        }
        if (list.Visible)
        {
            return;
        }
        list.Visible = true;
        Tab.Panels.Remove(list);
        // Unlike a figure, a list goes after every visible panel, Reports lists included.
        Tab.Panels.Insert(Tab.Panels.FindLastIndex(p => p.Visible) + 1, list);
    }

    // A button is judged by what it opens, not by how it reads: its route, else its report;
    // a button with a phrase and no route, or with nothing, has no key.
    public static string? KeyOf(ReportButton b) =>
        string.IsNullOrWhiteSpace(b.Route)
            ? string.IsNullOrWhiteSpace(b.Phrase)
                ? b.ReportId is { } id ? "report:" + id.ToString("N") : null
                : null
            : "page:" + b.Route;

    // Every Reports list that is actually on the screen: a manager can make more than one.
    private IEnumerable<DashboardPanel> ShownLists() =>
        Tab.Panels.Where(p => p.Visible && p.Type == DashboardPanelType.ReportButtons);

    // Is a button opening the same thing in a shown list somewhere.
    public bool Has(ReportButton report)
    {
        var key = KeyOf(report);
        return key is not null &&
               ShownLists().Any(l => l.Buttons?.Any(b => KeyOf(b) == key) == true);
    }

    // The label the matching button carries on this tab, or null when it has none.
    public string? LabelOnTab(ReportButton report)
    {
        var key = KeyOf(report);
        return key is null
            ? null
            : ShownLists().SelectMany(l => l.Buttons ?? [])
                .FirstOrDefault(
                    b => KeyOf(
                        b) == key
                    && !string.IsNullOrWhiteSpace(
                        b.Label))?.Label;
    }

    // The Reports list is started the moment the first report goes on, when no list is shown.
    public void SetReport(ReportButton report, bool on)
    {
        var key = KeyOf(report);
        if (key is null)
        {
            return;
        }
        if (on)
        {
            // A report that any shown list already opens is not added twice.
            if (Has(report))
            {
                return;
            }
            var list = ShownLists().FirstOrDefault();
            if (list is null)
            {
                list = new DashboardPanel
                {
                    Type = DashboardPanelType.ReportButtons,
                    ButtonsAsList = true,
                    Title = ListTitle,
                };
                Tab.Panels.Insert(Tab.Panels.FindLastIndex(p => p.Visible) + 1, list);
                // Tracked so that Panels() drops this new list again if it ends up holding
                // nothing.
                _touchedLists.Add(list);
            }
            (list.Buttons ??= []).Add(report.Clone());
            return;
        }
        // ToList because Park reorders Tab.Panels while the loop runs. Every shown list loses the
        // matching button, not only the first.
        foreach (var list in ShownLists().ToList())
        {
            if (list.Buttons is null || list.Buttons.RemoveAll(b => KeyOf(b) == key) == 0)
            {
                continue;
            }
            // A list left empty is parked, unless it still shows report sets.
            if (list.Buttons.Count <= 0)
            {
                // Null rather than an empty list, so an emptied list has no buttons to save.
                list.Buttons = null;
                if (list.ShowReportSets != true)
                {
                    Park(list);
                    _touchedLists.Add(list);
                }
            }
        }
    }

    // Lists this tab added or emptied are left out once they hold nothing; every other
    // panel is kept as it is.
    public List<DashboardPanel> Panels() =>
        [.. Tab.Panels.Where(p => !_touchedLists.Contains(p) || HasContent(p))];

    public bool Changed
    {
        get
        {
            // Compares what would be saved now with what the tab was loaded with.
            var original = DashboardLayoutService.Serialize(
                new DashboardLayout { Panels = _original.Panels },
                false);
            return original != DashboardLayoutService.Serialize(
                new DashboardLayout { Panels = Panels() },
                false);
        }
    }


    // "Hide" keeps the panel and its settings, moved to the end of the tab.
    private void Park(DashboardPanel panel)
    {
        panel.Visible = false;
        Tab.Panels.Remove(panel);
        // Moving it to the end keeps the hidden panels behind every shown one.
        Tab.Panels.Add(panel);
    }

    /// <summary>
    /// Reference equality: two lists with equal contents are still tracked separately.
    /// </summary>
    private readonly HashSet<DashboardPanel> _touchedLists =
        new(ReferenceEqualityComparer.Instance);
}
