namespace JalsaLix.Waiter.Shared.Pages.Reports;

using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

[Layout(typeof(LoginLayout))]
[Route("/reports/classic/employees")]
[Route("/reports/classic/voids")]
[Route("/reports/classic/groups")]
[Route("/reports/classic/groups/{GroupId:guid}")]
[Route("/reports/classic/orders")]
[Route("/reports/classic/payments")]
public partial class ClassicList : ComponentBase
{
    /// <summary>Captured from /groups/{GroupId}; empty on the flat groups route.</summary>
    [Parameter] public Guid GroupId { get; set; }

    // Where the scope comes from: eodId/cashupId/nr/started/ended make up the report handle,
    // name is the group's name, shown as the title of its item list.
    [SupplyParameterFromQuery(Name = "eodId")] public Guid? EodIdQuery { get; set; }
    [SupplyParameterFromQuery(Name = "cashupId")] public Guid? CashupIdQuery { get; set; }
    [SupplyParameterFromQuery(Name = "nr")] public int? Nr { get; set; }
    [SupplyParameterFromQuery(Name = "started")] public long? Started { get; set; }
    [SupplyParameterFromQuery(Name = "ended")] public long? Ended { get; set; }
    [SupplyParameterFromQuery(Name = "name")] public string? GroupName { get; set; }

    /// <summary>Which list this page is, decided by the path.</summary>
    public enum View
    {
        Employees,
        Voids,
        Groups,
        Items,
        Orders,
        Payments
    }

    /// <summary>Sorts over the fields the endpoints expose.</summary>
    static readonly ClientSortOption<Users_Api>[] _userSorts =
    [
        new("Name", u => u.user_name),
        new("Sales (Total)", u => u.total_brutto),
        new("Sales (Closed)", u => u.total_brutto_closed),
        new("Orders", u => u.total_receipts_qty),
        new("Customers", u => u.total_guest_qty)
    ];

    static readonly ReportSortOption[] _voidSorts =
    [
        new("ritem_voided_date", "Date"),
        new("ritem_articlename", "Name"),
        new("ritem_deletedcode_name", "Reason"),
        new("ritem_voidedexeuser_name", "Allowed by"),
        new("ritem_voideduser_name", "Voided by"),
    ];

    static readonly ReportSortOption[] _groupSorts =
    [
        new("group_total_brutto", "Total"),
        new("group_name", "Name"),
        new("group_total_measure", "Qty"),
        new("group_total_netto", "Net"),
        new("group_total_gross_profit_brutto", "Profit"),
    ];

    static readonly ReportSortOption[] _itemSorts =
    [
        new("item_total_brutto", "Total"),
        new("item_name", "Name"),
        new("item_total_measure", "Qty"),
        new("item_total_netto", "Net"),
        new("item_total_gross_profit_brutto", "Profit"),
    ];

    static readonly ReportSortOption[] _orderSorts =
    [
        new("receipt_created", "Created"),
        new("receipt_closed", "Closed"),
        new("receipt_total_brutto", "Total"),
        new("receipt_table_nr", "Table #"),
        new("receipt_username", "Waiter")
    ];

    /// <summary>How many of the latest cash-ups are searched for the one being opened.</summary>
    const int CashupLookupPageSize = 500;

    [Inject] WaiterSession Session { get; set; } = default!;
    [Inject] AppCrumbs Crumbs { get; set; } = default!;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] JalsaLixApi Api { get; set; } = default!;

    View _view;
    ClassicRoutes.Scope? _scope;
    bool _resolving = true;
    bool _isCurrent;
    string? _currentStatus;
    bool _noEod;
    string? _error;
    int _reloads;
    string? _shownFor;

    /// Table-or-Tabs toggle state on Orders.
    string _ordersMode = "tables";

    // Payments, pre-resolved from the cashup in question.
    List<CashupPayments_Api>? _payments;

    /// Keys each list, so a change of view, scope, group, mode or a refresh rebuilds it.
    string ListKey => $"{_view}|{_scope?.Id}|{GroupId}|{_ordersMode}|{_reloads}";

    /// <summary>Switching the mode changes ListKey, so the list is rebuilt and loads the
    /// orders of the new mode.</summary>
    private void SetOrdersMode(string mode)
    {
        // The mode string is passed as-is to the orders request, so it must be "tables" or "tabs".
        _ordersMode = mode;
    }

    /// An order is named by its description, else by its receipt number.
    private static string OrderTitle(Orders_Api o)
    {
        // Blank descriptions count as missing. An order with neither a description nor a number
        // still gets a visible title.
        if (!string.IsNullOrWhiteSpace(o.receipt_descr)) return o.receipt_descr!;
        return string.IsNullOrWhiteSpace(o.receipt_number) ? "(no number)" : o.receipt_number!;
    }

    private static string OrderLine(Orders_Api o)
    {
        var parts = new List<string>();
        // The table is left out when the title already reads "Table 5", so it isn't shown twice.
        if (o.receipt_table_nr is int nr && !string.Equals(OrderTitle(o), $"Table {nr}", StringComparison.OrdinalIgnoreCase))
            parts.Add($"Table {nr}");
        // The receipt number is only added when the title isn't already that number.
        if (!string.IsNullOrWhiteSpace(o.receipt_number) && o.receipt_number != OrderTitle(o))
            parts.Add("Receipt " + o.receipt_number);
        // A missing or zero closed time means the order is still open, so no closing time is
        // shown.
        if (o.receipt_closed is { } c && c > 0) parts.Add("closed " + VenueTime.Fmt(c, "g"));
        if (o.receipt_duration_sec > 0) parts.Add(Duration(o.receipt_duration_sec));
        return string.Join(" · ", parts);
    }

    private static string Duration(ulong seconds)
    {
        var t = TimeSpan.FromSeconds(seconds);
        // Durations of an hour or more drop the seconds. For example, 3725 s reads "1h 2m" and 125
        // s reads "2m 5s".
        return t.TotalHours >= 1 ? $"{(int)t.TotalHours}h {t.Minutes}m" : $"{t.Minutes}m {t.Seconds}s";
    }

    // ---- Path → view -------------------------------------------------------------------------
    // Read from the path itself, since one component serves every list route; a group id after
    // /groups means the items of that group.
    public static View ViewOf(string relativePath)
    {
        // Query and fragment are stripped first. For example, "reports/classic/groups/abc?name=x"
        // splits into four segments, so it maps to Items. Without the third segment the view is
        // Employees.
        var seg = relativePath.Split(['?', '#'])[0].Trim('/').Split('/');
        return (seg.Length > 2 ? seg[2].ToLowerInvariant() : "") switch
        {
            "voids"                             => View.Voids,
            "groups" when seg.Length > 3        => View.Items,
            "groups"                            => View.Groups,
            "orders"                            => View.Orders,
            "payments"                          => View.Payments,
            _                                   => View.Employees,
        };
    }

    /// <summary>
    /// The Items title comes from the name query value, so it falls back to "Items" when that value
    /// is absent.
    /// </summary>
    string Title => _view switch
    {
        View.Voids    => "Voids",
        View.Groups   => "Item Groups",
        View.Items    => string.IsNullOrWhiteSpace(GroupName) ? "Items" : GroupName!,
        View.Orders   => "Orders",
        View.Payments => "Payments",
        _             => "Employees"
    };

    /// What the page is showing, said once: the report's label, its status when current, and
    /// when it opened and closed.
    string ScopeLine
    {
        get
        {
            if (_scope is null) return "";
            // A cash-up handle shows only its label, with no current status or dates.
            if (_scope.Kind == ClassicRoutes.ScopeKind.Cashup) return _scope.Label;
            var started = _scope.Started is { } a ? VenueTime.Fmt(a, "g") : null;
            var ended   = _scope.Ended is { } b ? VenueTime.Fmt(b, "g") : null;
            // Shows " · opened <start>" while the report is open, " · <start> – <end>" once it has
            // ended, and nothing without a start.
            var dates   = started is null ? "" : ended is null ? " · opened " + started : " · " + started + " – " + ended;
            return (_isCurrent ? "Current " : "") + _scope.Label
                 + (_isCurrent && !string.IsNullOrWhiteSpace(_currentStatus) ? $" ({_currentStatus})" : "")
                 + dates;
        }
    }

    /// <summary>The trail above the page: the report's hub when it isn't the current one, then
    /// Item Groups when inside one group's items.</summary>
    List<MudBlazor.BreadcrumbItem> Trail
    {
        get
        {
            var parents = new List<MudBlazor.BreadcrumbItem>();
            // The hub link is left out for the current report, since the page itself stands for
            // it.
            if (_scope is not null && !_isCurrent)
                parents.Add(AppCrumbs.Link(_scope.Label, _scope.HubHref()));
            if (_view == View.Items && _scope is not null)
                parents.Add(AppCrumbs.Link("Item Groups",
                    ClassicRoutes.List("groups", _isCurrent ? null : _scope)));
            return Crumbs.Classic(Title, parents.ToArray());
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Without a selected site no API call can run, so the page goes to site selection first.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites");
            return;
        }
        var path = Nav.ToBaseRelativePath(Nav.Uri);
        // The path keeps the query string, so a change of eodId, cashupId or name also counts as a
        // new page.
        var key = $"{path}|{GroupId}";
        // Only react when the page really changed; otherwise the same request would fire twice.
        if (key == _shownFor) return;
        _shownFor = key;
        _view = ViewOf(path);
        await ResolveAsync();
    }

    private async Task RefreshAsync()
    {
        // Bumping _reloads changes ListKey, so every list is rebuilt and refetched even when the
        // scope is the same.
        _reloads++;
        await ResolveAsync();
    }

    /// Work out which report the page is about. Explicit query params win; otherwise fall back to
    /// the current EOD. No EOD at all isn't a failure to load — it's a page with nothing in it.
    async Task ResolveAsync()
    {
        // Every resolve starts from a clean slate, so a stale error, EOD notice or payment list
        // from the previous scope never shows under the new one. Setting _payments to null is what
        // shows the Payments spinner.
        _resolving = true; _error = null; _noEod = false; _payments = null;
        _scope = ClassicRoutes.Parse(EodIdQuery, CashupIdQuery, Nr, Started, Ended);
        _isCurrent = false; _currentStatus = null;
        // Payments is a per-cashup listing, not a per-EOD report: the only valid scope is
        // a cashup handle. Anything else falls back to the hint to open a cash-up first.
        if (_view == View.Payments && _scope?.Kind != ClassicRoutes.ScopeKind.Cashup) _scope = null;
        // Payments never falls back to the current EOD. A null scope here leads to the "open a
        // cash-up" hint, not a lookup.
        if (_scope is null && _view is not View.Payments)
        {
            var cur = await Api.GetCurrentEodAsync();
            if (cur.Success && cur.Value is { } eod)
            {
                _scope = ClassicRoutes.Scope.Of(eod);
                _isCurrent = true; _currentStatus = eod.eod_status;
            }
            else if (cur.Error == "No EODs yet.")
            {
                // This matches the exact error text from the API. If that wording changes, a fresh
                // venue would show an error instead of the empty notice.
                _noEod = true;    // fresh venue: worth saying, not worth an error state
            }
            else
            {
                _error = cur.Error ?? "Couldn't find the current EOD.";
            }
        }
        // _resolving is cleared before payments load, so the page leaves the main spinner and the
        // Payments view shows its own spinner while _payments is still null.
        _resolving = false;
        if (_view is View.Payments && _scope?.Kind == ClassicRoutes.ScopeKind.Cashup)
            // Payments ride inside the cashup itself (cashup_payments); the cashup is found by id
            // among the latest ones.
            await LoadPaymentsAsync(_scope.Id);
    }

    async Task LoadPaymentsAsync(Guid cashupId)
    {
        // The remembered row is only used on the first load. Once Refresh has bumped _reloads, the
        // cash-up is re-read from the API so the figures are fresh.
        if (ClassicRoutes.RememberedCashup(cashupId) is { } cashup && _reloads == 0)
        {
            // The Cashup Summary row already carries the payments — no extra lookup. The Refresh
            // button still re-reads the lookup below, since that's what Refresh is for.
            _payments = (cashup.cashup_payments ?? []).OrderBy(p => p.payment_displayweight).ToList();
            return;
        }
        // Cash-ups are sorted newest first and only the first CashupLookupPageSize are fetched, so
        // an older cash-up is not found and ends in the error below.
        var res = await Api.GetCashupsSummaryAsync(0, CashupLookupPageSize, sort: "cashup_nr_DESC");
        if (!res.Success || res.Value is null) { _error = res.Error ?? "Couldn't load the cash-ups."; return; }
        var c = res.Value.FirstOrDefault(x => x.cashup_id == cashupId);
        if (c is null) { _error = "That cash-up isn't among the latest ones."; return; }
        _payments = (c.cashup_payments ?? []).OrderBy(p => p.payment_displayweight).ToList();
    }

    static string Named(string? name) => string.IsNullOrWhiteSpace(name) ? "(unnamed)" : name!;

    /// "—" rather than blank: in a mobile list an empty value reads as broken layout.
    static string Dash(string? s) => string.IsNullOrWhiteSpace(s) ? "—" : s!;

    /// <summary>Over/short rendered the way a cashier reads it: a negative difference is
    /// announced as short, a positive one as over. Zero reads plain.</summary>
    public static string DiffInfo(decimal diff) =>
        (diff < 0 ? "(short) " : diff > 0 ? "(over) " : "") + diff.ToString("N2");
}
