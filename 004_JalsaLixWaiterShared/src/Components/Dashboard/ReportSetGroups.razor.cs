using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

public partial class ReportSetGroups : DashboardPanelBase
{
    private const string HeadingStyle = "display:block; opacity:0.75; line-height:1.8;";

    [Parameter] public string Class { get; set; }
    protected override TimeSpan MinRefresh => TimeSpan.FromMinutes(5);

    private List<ReportSet_Api> _sets = new();

    [Inject] private WaiterSession Session { get; set; }
    [Inject] private IAppStorage Storage { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private JalsaLixApi Api { get; set; }

    // The tab last viewed, per panel — read once in TabIndex, written in OnTabChanged.
    private string _tab;
    private bool _tabRead;
    private string TabKey => $"waiter.dashboard.settab.{Session.Current?.Id}.{Config.Title ?? "Report Sets"}";

    protected override async Task LoadAsync(CancellationToken ct)
    {
        var result = await FetchAsync(Api.GetReportSetsAsync(false, ct));
        if (result == null) return;

        _sets = result.Items ?? new();
        Ok();
    }

    // The sets this panel is configured for — by id first, by name where an id no longer
    // matches (a set recreated there, or the column predating ids). No selection at all
    // means every set.
    public static IEnumerable<ReportSet_Api> Pick(IEnumerable<ReportSet_Api> sets,
        IReadOnlyCollection<Guid> ids, IReadOnlyCollection<string> names)
    {
        // With neither ids nor names configured, every set shows; an empty list counts the same as
        // null.
        if ((ids == null || ids.Count == 0) && (names == null || names.Count == 0)) return sets;
        var idSet = new HashSet<Guid>(ids ?? Array.Empty<Guid>());
        // Names compare trimmed and case-insensitively, so "Bar " and "bar" match the same set.
        var nameSet = new HashSet<string>((names ?? Array.Empty<string>()).Select(n => n.Trim()), StringComparer.OrdinalIgnoreCase);
        return sets.Where(s => idSet.Contains(s.reportset_id)
                            || (s.reportset_name != null && nameSet.Contains(s.reportset_name.Trim())));
    }

    // The sets a ticked selection resolves to as they stand — its id, or its name where the id
    // has been lost. What the dialog marks, and what the name-matching above reconstitutes later.
    public static HashSet<Guid> Ticked(IEnumerable<ReportSet_Api> sets, IReadOnlyCollection<Guid> ids,
        IReadOnlyCollection<string> names)
    {
        var ticked = new HashSet<Guid>(ids ?? Array.Empty<Guid>());
        // Only the ids stored are kept when nothing matches by name; a set found only by its name
        // gets its current id added.
        if ((ids?.Count > 0) || (names?.Count > 0))
            foreach (var s in Pick(sets, ids, names)) ticked.Add(s.reportset_id);
        return ticked;
    }

    // What to write back. Ticked sets at this site are stored as ids and names; sets ticked
    // earlier that are not held here are kept as they were stored, carried over from the
    // old selection. Nothing ticked: back to "any report set".
    public static (List<Guid> Ids, List<string> Names) Selection(IReadOnlyCollection<ReportSet_Api> sets,
        IReadOnlyCollection<Guid> ticked, IReadOnlyCollection<Guid> oldIds, IReadOnlyCollection<string> oldNames)
    {
        var chosen = sets.Where(s => ticked.Contains(s.reportset_id)).ToList();
        // Nothing ticked returns nulls, not empty lists, which Pick reads as "every set".
        if (chosen.Count == 0) return (null, null);
        // The sets in hand this refresh — what is stored must not lose a set the panel didn't see
        // this time, so those are taken from the old selection as they were.
        var hereIds = sets.Select(s => s.reportset_id).ToHashSet();
        var hereNames = sets.Where(s => s.reportset_name != null)
                            .Select(s => s.reportset_name.Trim())
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Old ids not among this refresh's sets are carried over unchanged; Distinct keeps a set
        // ticked both ways from appearing twice.
        var ids = chosen.Select(s => s.reportset_id).Concat((oldIds ?? Array.Empty<Guid>()).Where(id => !hereIds.Contains(id))).Distinct().ToList();
        var names = chosen.Where(s => s.reportset_name != null)
                          .Select(s => s.reportset_name.Trim())
                          .Concat((oldNames ?? Array.Empty<string>()).Where(n => !hereNames.Contains(n.Trim())))
                          .Distinct(StringComparer.OrdinalIgnoreCase)
                          .ToList();
        return (ids, names);
    }

    // Why there is nothing to show — the difference matters, because one has a fix that the
    // other does not. "No reports set up" is the company's; the rest are the chosen sets'.
    private string EmptyText()
    {
        // This test repeats Pick's "no selection" rule: with nothing chosen every set shows, so an
        // empty list then means the site has none.
        if ((Config.ReportSetIds?.Count ?? 0) == 0 && (Config.ReportSetNames?.Count ?? 0) == 0)
            return "This site has no reports set up yet.";
        if (!Pick(_sets, Config.ReportSetIds, Config.ReportSetNames).Any())
            return "None of this panel's report sets are at this site.";
        return "The chosen report sets have no reports yet.";
    }

    // Opens the report in the back-office report sets page, by its id.
    private void Open(Report_Api report) => Nav.NavigateTo($"backoffice/sets?r={report.report_id}");

    // The reports this user has just opened, most recent first — only those that are in
    // the shown sets right now.
    private List<Report_Api> Recent(IReadOnlyList<ReportSet_Api> groups)
    {
        List<Guid> ids;
        // A storage failure reads as no recent row rather than failing the render.
        try { ids = ReportSetsMemory.Recent(Storage, Session.Current?.Id.ToString() ?? "default"); }
        catch { return new(); }

        // A report held by several shown sets would clash as a dictionary key; grouping by id
        // keeps its first copy.
        var listed = groups.SelectMany(s => s.reportset_reports ?? new()).GroupBy(r => r.report_id).ToDictionary(g => g.Key, g => g.First());
        // Ids from storage that are no longer in a shown set are dropped, keeping the stored
        // order.
        return ids.Where(listed.ContainsKey).Select(id => listed[id]).ToList();
    }

    private RenderFragment Grid(ReportSet_Api set, (int Columns, int Height, Size Size, bool Subtitle) m)
    {
        return Buttons(set.reportset_reports, m);
    }

    private int TabIndex(IReadOnlyList<ReportSet_Api> groups)
    {
        // Storage is read once per component instance; after that the value in _tab is used, and
        // OnTabChanged keeps it current.
        if (!_tabRead)
        {
            _tabRead = true;
            try { _tab = Storage.GetString(TabKey); } catch { _tab = null; }
        }
        if (string.IsNullOrEmpty(_tab)) return 0;

        // "id|name" — the id first; the name after it, so the set can still be found by name
        // when the id no longer matches, rather than snapping back to the first tab.
        var parts = _tab.Split('|', 2);
        // An unparseable or missing id falls through to the name lookup instead of failing.
        int i = Guid.TryParse(parts[0], out var id) ? groups.ToList().FindIndex(s => s.reportset_id == id) : -1;
        if (i >= 0) return i;

        var name = parts.Length > 1 ? parts[1] : null;
        // Math.Max turns "not found" (-1) into the first tab, so groups[ti] in the markup is
        // always in range while groups is non-empty.
        return Math.Max(name != null ? groups.ToList().FindIndex(s => string.Equals(s.reportset_name?.Trim(), name, StringComparison.OrdinalIgnoreCase)) : -1, 0);
    }

    private void OnTabChanged(IReadOnlyList<ReportSet_Api> groups, int index)
    {
        // A stale index from an earlier render is ignored rather than storing a wrong tab.
        if (index < 0 || index >= groups.Count) return;
        _tab = $"{groups[index].reportset_id}|{groups[index].reportset_name?.Trim()}";
        // A storage write failure is swallowed; the choice still holds in _tab for this instance.
        try { Storage.SetString(TabKey, _tab); } catch { }
    }
}
