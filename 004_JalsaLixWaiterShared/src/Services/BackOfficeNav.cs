using System.Text.Json;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The back office navigation: the server's categories and buttons, each checked
/// against this operator's own capabilities, plus the open document tabs.</summary>
public sealed class BackOfficeNav : IDisposable
{
  private readonly JalsaLixApi _api;
  private readonly WaiterSession _session;
  private readonly ConnectionMonitor _monitor;

  public BackOfficeNav(JalsaLixApi api, WaiterSession session, ConnectionMonitor monitor)
  {
    _api = api;
    _session = session;
    _monitor = monitor;
    _monitor.Changed += OnMonitorChanged;
    _session.OperatorChanged += OnOperatorChanged;
  }

  // ---- the hierarchy: categories, each with its doors, FnRoutes order ----

  /// <summary>The categories and their pages, icons and colours as the server tiles them.
  /// Null before the first load, or when the server sends no category with a known button.</summary>
  public IReadOnlyList<Area>? Areas { get; private set; }

  /// <summary>One button of a category.</summary>
  /// <param name="Link">The page the button opens.</param>
  /// <param name="Label">The button's own wording: the server's or, absent one, the route's default.</param>
  /// <param name="BackHex">The background colour as a hex colour.</param>
  /// <param name="ForeHex">The text colour that reads best on the background.</param>
  /// <param name="IconFile">The icon file for the button's function.</param>
  /// <param name="Allowed">Whether this operator may open the page.</param>
  public sealed record Button(
    BackOfficeLink Link,
    string Label,
    string? BackHex,
    string? ForeHex,
    string? IconFile,
    bool Allowed);

  /// <summary>One category of the navigation.</summary>
  /// <param name="Name">The category's name.</param>
  /// <param name="TabHex">The category swatch as a hex colour.</param>
  /// <param name="Buttons">The category's buttons in the server's order, each flagged whether
  /// this operator may open it.</param>
  public sealed record Area(
    string Name,
    string? TabHex,
    IReadOnlyList<Button> Buttons);

  public bool Loaded { get; private set; }
  public bool Loading => _load is { IsCompleted: false };

  public event Action? Changed;

  /// <summary>Loads the navigation for the current server and operator, once;
  /// <paramref name="force"/> re-asks. A new token or a changed operator also re-asks, so a new
  /// sign-in picks up tiles the previous operator couldn't see.</summary>
  public Task LoadAsync(bool force = false)
  {
    // The key joins server address and operator id; a change in either clears everything loaded
    // for the old pair, open tabs included.
    var key = $"{_api.EffectiveBaseUrl}|{_api.EffectiveUserId:N}";
    if (_key != key)
    {
      // A different server or operator: the old answer belongs to something else entirely.
      _key = key;
      _load = null;
      Areas = null;
      NavLabels = null;
      Loaded = false;
      _allowedRoutes = new(StringComparer.OrdinalIgnoreCase);
      _tabs.Clear();
    }
    else if (_token != _api.BearerToken || _stale)
    {
      force = true;
    }
    _token = _api.BearerToken;
    _stale = false;
    // Forcing only replaces a load that has finished; a load still running is returned as is, so
    // callers never start two requests at once.
    if (force && _load is { IsCompleted: true })
      _load = null;  // drop a finished load; a live one just runs on
    if (_load == null)
    {
      _load = FetchAsync(key);
      Changed?.Invoke();
    }
    return _load;
  }

  private async Task FetchAsync(string key)
  {
    var result = await _api.GetAdminNavigationAsync();
    // Compares against the key captured at start, so a late answer for a previous server or
    // operator is discarded rather than shown to the new one.
    if (_key != key) return; // the server or the operator changed while this was in flight
    if (result.Success)
    {
      var (areas, labels, allowed) = Build(result.Value?.Categories);
      _allowedRoutes = allowed;
      NavLabels = labels;
      Areas = areas; Loaded = true;
    }
    else
    {
      // Nothing came back: drop the load so a later attempt asks again.
      _load = null;
    }
    Changed?.Invoke();
  }

  private void OnMonitorChanged()
  {
    // Retries only after a first LoadAsync set the key, with no answer yet and none running, and a
    // token present; reconnecting never starts the very first load.
    if (_monitor.Status == ConnStatus.Online && _key != null && !Loaded && !Loading
        && !string.IsNullOrEmpty(_api.BearerToken) && _session.CanEnterBackOffice)
      _ = LoadAsync();
  }

  // An operator signs out or another one signs in: the next load must re-ask, not answer from memory.
  private void OnOperatorChanged() { _stale = true; }

  private (List<Area>? Areas, Dictionary<string, (string Title, string Category)>? Labels, HashSet<string> Allowed) Build(List<AdminNavCategory_Api>? source)
  {
    var areas = new List<Area>();
    var labels = new Dictionary<string, (string Title, string Category)>(StringComparer.OrdinalIgnoreCase);
    var allowed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var c in source ?? [])
    {
      var shown = new List<Button>();
      foreach (var b in c.category_buttons ?? [])
      {
        // Buttons whose function number has no known route are dropped entirely, and a category
        // left with none is not shown.
        if (!BackOfficeFnRoutes.ByFnnr.TryGetValue(b.button_fnnr, out var link)) continue;
        // A button the operator may not use is still tiled, flagged not allowed, but gets no label
        // entry and stays out of the allowed routes.
        var allow = BackOfficeCaps.Can(_session, link.Cap);      // each client's own gate
        var label = string.IsNullOrWhiteSpace(b.button_label) ? link.Title : b.button_label;
        if (allow)
        {
          labels[link.Route] = (label, c.category_name ?? "");// the server's label and category
          allowed.Add(link.Route);
        }
        // The button's own colour wins; without one it takes the category's, and the text colour
        // follows whichever was chosen.
        var back = b.button_backcolor ?? c.category_backcolor;
        shown.Add(new Button(
          Link: link, Label: label,
          BackHex: HexColor(back), ForeHex: back is { } v ? ForeHex(v) : null,
          IconFile: BackOfficeFnRoutes.IconFile(b.button_fnnr),
          Allowed: allow));
      }
      if (shown.Count > 0)
        areas.Add(new Area(
          Name: string.IsNullOrWhiteSpace(c.category_name) ? "—" : c.category_name!,
          TabHex: HexColor(c.category_backcolor),
          Buttons: shown));
    }
    // Empty results become null so callers can test for "nothing to show"; the allowed set is
    // always returned, possibly empty.
    return (areas.Count > 0 ? areas : null, labels.Count > 0 ? labels : null, allowed);
  }

  /// <summary>The server's label and category for each route this operator may open.</summary>
  public IReadOnlyDictionary<string, (string Title, string Category)>? NavLabels { get; private set; }

  // ---- the document tabs: the back office working several documents at once ---------------
  public IReadOnlyList<DocTab> Tabs => _tabs;

  /// <summary>Opens the tab for <paramref name="route"/>, or updates the existing one with the
  /// new URL and title. The least-recently-used tab beyond <see cref="MaxTabs"/> is closed —
  /// never the one just opened.</summary>
  public DocTab OpenTab(string route, string url, string title)
  {
    var tab = _tabs.FirstOrDefault(t => string.Equals(t.Route, route, StringComparison.OrdinalIgnoreCase));
    if (tab == null)
    {
      tab = new DocTab(route);
      _tabs.Add(tab);
    }
    tab.Url = url;
    tab.Title = title;
    // A counter rather than a time, so two opens in quick succession still order strictly.
    tab.Used = ++_tabClock;
    while (_tabs.Count > MaxTabs)
      _tabs.Remove(_tabs.Where(t => t != tab).MinBy(t => t.Used)!);
    return tab;
  }

  /// <summary>Closes the tab for <paramref name="route"/> and returns the tab now at its place
  /// (or the last one); null when no tab is left or none had that route.</summary>
  public DocTab? CloseTab(string route)
  {
    var i = _tabs.FindIndex(t => string.Equals(t.Route, route, StringComparison.OrdinalIgnoreCase));
    if (i < 0) return null;
    _tabs.RemoveAt(i);
    // The neighbour that moved into the closed tab's place, or the new last tab when the last one
    // was closed; closing index 3 of 5 returns the tab formerly at 4.
    return _tabs.Count > 0 ? _tabs[Math.Min(i, _tabs.Count - 1)] : null;
  }

  /// <summary>The allowed pages no button of the server's nav opens — the overflow menu's
  /// contents, in the routes' own order — leaving out those whose parent page is on the nav.</summary>
  public IEnumerable<BackOfficeLink> MorePages() =>
    BackOfficeFnRoutes.AllPages.Where(p =>
      BackOfficeCaps.Can(_session, p.Cap) && !_allowedRoutes.Contains(p.Route)
      && (BackOfficeFnRoutes.ParentOf(p.Route) is not { } parent || !_allowedRoutes.Contains(parent)));

  private HashSet<string> _allowedRoutes = new(StringComparer.OrdinalIgnoreCase);

  /// <summary>A base-relative location's path: query and fragment cut off, slashes trimmed.</summary>
  public static string PathOf(string baseRelativeUri)
  {
    // Whichever of query or fragment comes first ends the path.
    var p = baseRelativeUri;
    // For "backoffice/x?a=1#b" the cut is at '?', leaving "backoffice/x".
    var cut = p.IndexOfAny(['?', '#']);
    if (cut >= 0) p = p[..cut];
    return p.Trim('/');
  }

  public static bool IsBackOfficePath(string path) =>
    path.Equals("backoffice", StringComparison.OrdinalIgnoreCase)
    || path.StartsWith("backoffice/", StringComparison.OrdinalIgnoreCase)
    || BackOfficeFnRoutes.ByFnnr.Values.Any(l => Covers(l.Route, path));

  /// <summary>The route itself or any route beneath it.</summary>
  public static bool Covers(string route, string path) =>
    path.Equals(route, StringComparison.OrdinalIgnoreCase)
    || path.StartsWith(route + "/", StringComparison.OrdinalIgnoreCase);

  /// <summary>One open document tab.</summary>
  public sealed class DocTab(string route)
  {
    public string Url { get; internal set; } = "";
    public string Title { get; internal set; } = "";
    internal long Used;
    public string Route { get; } = route;
  }

  /// <summary>The colour's RGB part as #RRGGBB; null for no colour.</summary>
  public static string HexColor(int? argb) =>
    argb is { } v ? $"#{v & 0xFF_FFFF:X6}" : null!;

  /// <summary>Black or white text, whichever reads better on the colour.</summary>
  public static string ForeHex(int argb)
  {
    var r = (argb >> 16) & 0xFF;
    var g = (argb >> 8) & 0xFF;
    var b = argb & 0xFF;
    // Weighted brightness from 0 to 255; pure red scores 0.299 × 255 ≈ 76, below 150, so it gets
    // white text, while yellow scores about 226 and gets black.
    return 0.299 * r + 0.587 * g + 0.114 * b > 150 ? "#000000" : "#FFFFFF";
  }

  public const int MaxTabs = 10;

  private long _tabClock;
  private readonly List<DocTab> _tabs = new();
  private string? _key;
  private string? _token;
  private bool _stale;
  private Task? _load;

  public void Dispose()
  {
    // Unhooks from the monitor and session so they no longer hold this instance or call into it
    // after disposal.
    _monitor.Changed -= OnMonitorChanged;
    _session.OperatorChanged -= OnOperatorChanged;
  }
}
