/*
 * Runs the restaurant board. It loads navigation menus, look settings, floors and open orders,
 * then re-reads the orders every TickMs and counts failed ticks until the board is marked stale.
 * Rebuild turns the last order list into desk lookups, filter chips, cards and group headings; it
 * runs after every load and every filter change, so all derived fields follow _orders. Taps on
 * cards, floor tables and the typing box go through OpenOrderOrLeg, DeskTapAsync and RunFnAsync.
 * Merge and move are a small state machine held in _mergeMode, _mergeMasterNr, _moveIsTable and
 * _moveSourceId. The filters are copied from and back to the shared PosRestaurantView, so they
 * survive a visit to an order.
 */
using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    /// <summary>
    /// The restaurant board's logic: the open orders as cards (filtered by state, group, tables,
    /// tabs and the operator's own) or on a floor plan, refreshed on a timer that tells when the
    /// board can no longer refresh; the navigation strips and the typing box run the POS functions
    /// that make sense off an order (merge and move tables, receipt copy and re-order, stock,
    /// drawers, customer).
    /// </summary>
    public partial class PosRestaurant
    {
        [Inject] private JalsaLixApi Api { get; set; } = default!;
        [Inject] private WaiterSession WaiterSession { get; set; } = default!;
        [Inject] private ITillShell Till { get; set; } = default!;
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private PosOpRunner Runner { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private PosRestaurantView View { get; set; } = default!;
        [Inject] private PosNavMenuService NavMenus { get; set; } = default!;

        /// <summary>One filter chip: an order state or a group, with its count and colour.</summary>
        private sealed record Chip(string Key, string Label, int Count, int? Backcolor);

        /// <summary>How often the board re-reads the open orders.</summary>
        private const int TickMs = 5000;
        /// <summary>The newest open orders the board shows at most.</summary>
        private const int MaxOrders = 300;

        /// <summary>
        /// True from the start, so the spinner shows until the first Reload. While it is set, timer
        /// ticks are skipped.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Stops a tick from starting while the previous one is still waiting on the service.
        /// </summary>
        private bool _ticking;
        /// <summary>
        /// The raw list from the last good read; every derived field comes from it through Rebuild.
        /// </summary>
        private List<PendingOrder_Api> _orders = [];
        private List<Chip> _states = [];
        private List<Chip> _groups = [];
        /// <summary>
        /// One entry per table or tab, after the filters and the sort; a split table appears once.
        /// </summary>
        private List<PendingOrder_Api> _cards = [];
        /// <summary>
        /// For a split table, maps the card's first-leg id to all of the table's legs in desk
        /// order. Single-bill tables have no entry.
        /// </summary>
        private readonly Dictionary<Guid, List<PendingOrder_Api>> _legs = new();
        /// <summary>
        /// Card id to the heading drawn above it, filled only when sorting by employee or price
        /// level.
        /// </summary>
        private readonly Dictionary<Guid, string> _groupHeads = new();
        private List<Floor_Api> _floors = [];
        /// <summary>
        /// Floor layouts by floor id. Only floors whose layout was read have an entry, and
        /// selecting a floor requires one.
        /// </summary>
        private readonly Dictionary<Guid, FloorLayout_Api> _layouts = new();
        /// <summary>Element pictures; the floor layout the service sends carries none yet.</summary>
        private IReadOnlyDictionary<Guid, string>? _floorImages;
        /// <summary>
        /// Keyed by the table part of order_desk and built from all orders before any filter, so
        /// table lookups and floor counts see every open order.
        /// </summary>
        private readonly Dictionary<string, List<PendingOrder_Api>> _ordersByDesk = new();
        /// <summary>
        /// Totals show by default; only a setting of exactly "false" hides them.
        /// </summary>
        private bool _floorShowTotal = true;
        private bool _showTables = true, _showTabs = true;
        /// <summary>
        /// Takes effect only while an operator is signed in, as MyAreaOn shows.
        /// </summary>
        private bool _myArea;
        private PosSortMode _sortBy = PosSortMode.OpenTime;
        /// <summary>
        /// Floor zoom factor, kept between 0.5 and 4 by ZoomFloor.
        /// </summary>
        private double _zoom = 1d;
        /// <summary>The new order ids of re-orders not yet confirmed, by source receipt, so a retry
        /// asks for the same order.</summary>
        private readonly Dictionary<Guid, Guid> _reorderIds = new();

        /// <summary>
        /// The values _mergeMode takes; null means neither merge nor unmerge is in progress.
        /// </summary>
        private const int MergeMode = 1, UnmergeMode = 2;

        // ---------------- life cycle ----------------

        protected override async Task OnInitializedAsync()
        {
            // A new dispatcher per visit with the drawer functions registered first, so RunFnAsync
            // offers each call to them before its own switch.
            _fn = new PosFnDispatcher(DialogService);
            DrawerPosFunctions.Register(_fn, Till);
            // Removed again in Dispose, so a page that is gone does not keep reacting to the
            // session.
            WaiterSession.OperatorChanged += OnOperatorChanged;
            // The view as it was left when an order was opened.
            (_floorId, _groupBy, _groupKey, _stateKey, _sortBy) = (View.FloorId, View.GroupBy, View.GroupKey, View.StateKey, View.SortBy);
            (_showTables, _showTabs, _myArea, _noTimeoutThisVisit) = (View.ShowTables, View.ShowTabs, View.MyArea, View.NoTimeout);
            // The no-timeout request lasts one visit: it is copied to _noTimeoutThisVisit and then
            // reset in the shared view.
            View.NoTimeout = false;
            // Without POS access the board loads nothing and starts no timer or idle watch.
            if (!WaiterSession.CanEnterPos)
            {
                _loading = false;
                return;
            }
            await Reload(false);
            // Each tick runs on the renderer's context; the first comes TickMs after the initial
            // load, then every TickMs.
            _timer = new Timer(_ => _ = InvokeAsync(TickAsync), null, TickMs, TickMs);
            await StartIdleWatchAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Focus runs once, in the render after the floor is maximised, because the element
            // exists only after that render. A failure is ignored.
            if (!_floorMaxFocusPending) return;
            _floorMaxFocusPending = false;
            try { await _floorMaxRef.FocusAsync(); } catch { /* gone again */ }
        }

        public void Dispose()
        {
            // Checked by ticks already queued, so they neither reload nor re-render after
            // disposal.
            _disposed = true;
            _timer?.Dispose();
            (View.FloorId, View.GroupBy, View.GroupKey, View.StateKey, View.SortBy) = (_floorId, _groupBy, _groupKey, _stateKey, _sortBy);
            (View.ShowTables, View.ShowTabs, View.MyArea) = (_showTables, _showTabs, _myArea);
            WaiterSession.OperatorChanged -= OnOperatorChanged;
            // The idle watch is released without awaiting, since Dispose is synchronous.
            _ = _idleWatch?.DisposeAsync().AsTask();
        }

        /// <summary>
        /// My area depends on who is signed in, and the idle watch starts or stops with the
        /// operator, so both are redone here.
        /// </summary>
        private void OnOperatorChanged() => _ = InvokeAsync(async () =>
        {
            Rebuild();
            await StartIdleWatchAsync();
            StateHasChanged();
        });

        // ---------------- loading ----------------

        /// <summary>Reads everything the board shows; <paramref name="quiet"/> keeps the board up
        /// instead of the spinner.</summary>
        private async Task Reload(bool quiet)
        {
            // A quiet reload keeps the board and any error on screen; a full one shows the spinner
            // and clears the error.
            if (!quiet)
            {
                _loading = true;
                _error = null;
            }
            // Menus, look and floors load side by side. Orders load after floors, so Rebuild
            // counts taken tables on the current floor.
            await Task.WhenAll(LoadNavAsync(), LoadLookAsync(), LoadFloorsAsync());
            // Only a good order read resets the stale state; a failed one leaves the previous
            // counters as they were.
            if (await LoadOrdersAsync(tick: false)) MarkFresh();
            _loading = false;
        }

        private async Task LoadNavAsync()
        {
            (_navBottom, _navRight) = await NavMenus.GetAsync(PosCtrlMode.Restaurant);
            _navLoaded = true;
        }

        /// <summary>The board's look from the restaurant settings, and the venue's currency.</summary>
        private async Task LoadLookAsync()
        {
            // Both requests start before either is awaited, so they run at the same time.
            var settings = Api.GetSettingsAsync("restaurant");
            var currencies = Api.GetCurrenciesAsync(new EntityListRequest_Api { PageIndex = 0, PageSize = 100 });
            // A failed settings read leaves the current look unchanged.
            if (await settings is { Success: true, Value.Item.items: { } items })
            {
                string? Get(string name) => items.FirstOrDefault(i => i.setting_name == name)?.setting_value;
                int? Int(string name) => int.TryParse(Get(name), out var v) ? v : null;
                // Tile sizes are clamped: a width of 500 becomes 400 and 30 becomes 60. A missing
                // or non-numeric setting gives null, which TileGridStyle turns into 160 by 100.
                _tileW = Int("tabtable_btn_width") is { } w ? Math.Clamp(w, 60, 400) : null;
                _tileH = Int("tabtable_btn_height") is { } h ? Math.Clamp(h, 40, 300) : null;
                // The order number and the customer name show only when their setting is exactly
                // "true".
                _floorShowOrderNr = Get("show_order_no_on_tabtable_btn") == "true";
                _floorShowCustomerName = Get("show_customer_name_on_tabtable_btn") == "true";
                _floorShowTotal = Get("show_order_total_on_tabtable_btn") != "false";
            }
            // Uses the symbol of the currency marked default; with none marked, the symbol stays
            // null and amounts show without one.
            if (await currencies is { Success: true, Value.Items: { } list })
                _currencySymbol = list.FirstOrDefault(c => c.currency_is_default)?.currency_symbol;
        }

        /// <summary>The floors with a layout, each layout read once (the area tabs count from them).</summary>
        private async Task LoadFloorsAsync()
        {
            // Reads the first 100 floors by display weight.
            var r = await Api.GetFloorsAsync(new EntityListRequest_Api
            {
                SortBy = Floor_Api.SortFields.floor_display_weight,
                PageIndex = 0,
                PageSize = 100,
            });
            // A failed read keeps the floors and layouts already held.
            if (r is not { Success: true, Value: { IsError: false } page }) return;
            _floors = (page.Items ?? []).Where(f => f.floor_is_active && f.floor_has_layout).ToList();
            // Layouts are read one by one. A floor whose layout read fails stays in _floors but
            // has no entry in _layouts.
            foreach (var f in _floors)
                if (await Api.GetFloorViewAsync(f.floor_id) is { Success: true, Value: { } layout })
                    _layouts[f.floor_id] = layout;
            // A floor that went away leaves the board on the cards.
            if (_floorId is { } id && !_layouts.ContainsKey(id)) _floorId = null;
            // Refreshes _floor from the newly read layout, so the floor plan and Rebuild's counts
            // use it.
            _floor = _floorId is { } shown ? _layouts[shown] : null;
        }

        /// <summary>Re-reads the open orders. On a timer tick the service also lets go of orders
        /// held open on a screen for longer than <see cref="ReleaseTickAgeSec"/>.</summary>
        private async Task<bool> LoadOrdersAsync(bool tick)
        {
            // Newest first and at most MaxOrders. AllOrders asks for every operator's orders, and
            // My area is then filtered locally in Rebuild.
            var r = await Api.GetPendingOrdersAsync(new PendingOrderListRequest_Api
            {
                PageIndex = 0,
                PageSize = MaxOrders,
                SortBy = PendingOrder_Api.SortFields.order_created,
                SortDesc = true,
                AllOrders = true,
                release_held_older_than_sec = tick ? ReleaseTickAgeSec : null,
            });
            // On success the whole list is replaced and everything derived is rebuilt.
            if (r is { Success: true, Value: { IsError: false } page })
            {
                _orders = page.Items ?? [];
                _totalOrders = page.TotalCount;
                _error = null;
                Rebuild();
                return true;
            }
            // Kept for the stale strip. A null status there reads as "no answer".
            _failStatus = r.HttpStatus;
            // A failed tick keeps the board as it was; only a first load shows the error.
            if (!tick && _orders.Count == 0) _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
            return false;
        }

        private async Task TickAsync()
        {
            // A tick is skipped while the previous one runs, after disposal, during a function, or
            // during a full load.
            if (_ticking || _disposed || _busy || _loading) return;
            _ticking = true;
            try
            {
                // Each failed tick adds to _streak, and the board turns stale on the StaleAfter-th
                // failure in a row. One good read resets both the count and the flag.
                if (await LoadOrdersAsync(tick: true)) MarkFresh();
                else _stale = ++_streak >= StaleAfter;
                if (!_disposed) StateHasChanged();
            }
            finally { _ticking = false; }
        }

        private void MarkFresh()
        {
            _streak = 0;
            _stale = false;
            _failStatus = null;
            // Local wall-clock time, shown in the stale strip as the moment of the last good read.
            _lastGoodLocal = DateTime.Now;
        }

        // ---------------- what the board shows ----------------

        private static bool IsTable(PendingOrder_Api o) => !string.IsNullOrWhiteSpace(o.order_desk);

        /// <summary>
        /// Null in the None mode. A missing name becomes "", so those orders group together under
        /// "(none)".
        /// </summary>
        private string? GroupKeyOf(PendingOrder_Api o) => _groupBy switch
        {
            PosGroupMode.PriceLevel => o.order_pricelevel_name ?? "",
            PosGroupMode.Employee => o.order_user_name ?? "",
            _ => null,
        };

        /// <summary>Works the cards, chips, legs and counts out of the orders read last.</summary>
        private void Rebuild()
        {
            // Desk lookups and the table and tab counts come from all orders, ahead of every
            // filter.
            _ordersByDesk.Clear();
            foreach (var g in _orders.Where(IsTable).GroupBy(o => PosTableTile.TableOf(o.order_desk)))
                _ordersByDesk[g.Key] = g.OrderBy(o => o.order_desk).ToList();
            _tableCount = _ordersByDesk.Count;
            _tabCount = _orders.Count(o => !IsTable(o));

            // The section toggles apply first, then My area, and only with an operator signed in.
            var visible = _orders.Where(o => IsTable(o) ? _showTables : _showTabs)
                .Where(o => !MyAreaOn || o.order_is_mine).ToList();
            // One chip per state name in the visible orders, coloured by the first order of that
            // state.
            _states = visible.Where(o => !string.IsNullOrWhiteSpace(o.order_orderstate_name))
                .GroupBy(o => o.order_orderstate_name)
                .Select(g => new Chip(g.Key, g.Key, g.Count(), g.First().order_orderstate_backcolor)).ToList();
            // A chosen state that no longer appears falls back to all states.
            if (_stateKey != null && _states.All(s => s.Key != _stateKey)) _stateKey = null;
            var byState = visible.Where(o => _stateKey == null || o.order_orderstate_name == _stateKey).ToList();

            // Group chips are counted after the state filter, so their counts match what that
            // state shows. GroupKeyOf is non-null in both grouping modes.
            _groups = _groupBy == PosGroupMode.None ? [] : byState.GroupBy(o => GroupKeyOf(o)!)
                .Select(g => new Chip(g.Key, g.Key.Length > 0 ? g.Key : "(none)", g.Count(),
                    _groupBy == PosGroupMode.PriceLevel ? g.First().order_pricelevel_backcolor : null))
                .OrderBy(c => c.Label).ToList();
            // A chosen group that no longer appears falls back to all groups.
            if (_groupKey != null && _groups.All(g => g.Key != _groupKey)) _groupKey = null;
            var shown = byState.Where(o => _groupKey == null || GroupKeyOf(o) == _groupKey).ToList();

            // A split table is one card: its first leg stands for the table.
            _legs.Clear();
            var cards = new List<PendingOrder_Api>();
            // Each table's legs are ordered by the full desk text. The first leg becomes the card,
            // and with several legs all of them go into _legs under its id.
            foreach (var table in shown.Where(IsTable).GroupBy(o => PosTableTile.TableOf(o.order_desk)))
            {
                var legs = table.OrderBy(o => o.order_desk).ToList();
                if (legs.Count > 1) _legs[legs[0].order_id] = legs;
                cards.Add(legs[0]);
            }
            // Tabs are never split, so each one is its own card.
            cards.AddRange(shown.Where(o => !IsTable(o)));
            // By table number, tables come before tabs and sort numerically, so 2 comes before 10;
            // a table part that is not a number goes after the numbered ones. The other modes
            // break ties by open time.
            _cards = (_sortBy switch
            {
                PosSortMode.TableNumber => cards.OrderBy(o => IsTable(o) ? 0 : 1)
                    .ThenBy(o => int.TryParse(PosTableTile.TableOf(o.order_desk), out var n) ? n : int.MaxValue)
                    .ThenBy(o => o.order_desk).ThenBy(o => o.order_nr),
                PosSortMode.Employee => cards.OrderBy(o => o.order_user_name).ThenBy(o => o.order_created),
                PosSortMode.PriceLevel => cards.OrderBy(o => o.order_pricelevel_name).ThenBy(o => o.order_created),
                _ => cards.OrderBy(o => o.order_created),
            }).ToList();

            // Sorted by employee or price level, each run gets its heading.
            _groupHeads.Clear();
            // A heading goes on the first card of each run of equal names. The first card always
            // gets one because last starts as null, and an empty name heads as "(none)".
            if (_sortBy is PosSortMode.Employee or PosSortMode.PriceLevel)
            {
                string? last = null;
                foreach (var o in _cards)
                {
                    var head = (_sortBy == PosSortMode.Employee ? o.order_user_name : o.order_pricelevel_name) ?? "";
                    if (last != null && head == last) continue;
                    _groupHeads[o.order_id] = head.Length > 0 ? head : "(none)";
                    last = head;
                }
            }

            // Counts the tables drawn on the current floor and how many of them have an open
            // order; both are 0 with no floor shown.
            _floorTableCount = _floor?.floor_elements?.Count(e => e.table_nr != null) ?? 0;
            _floorTakenCount = _floor == null ? 0 : TakenOn(_floor);
        }

        /// <summary>
        /// Compares each element's table number with the _ordersByDesk keys in invariant culture,
        /// so only a desk key that is that plain number counts as taken.
        /// </summary>
        private int TakenOn(FloorLayout_Api layout) =>
            (layout.floor_elements ?? []).Count(e => e.table_nr is { } nr && _ordersByDesk.ContainsKey(nr.ToString(CultureInfo.InvariantCulture)));

        private bool HasNavRight => _navRight?.menu?.menu_categories?.Any(c => c.category_buttons?.Count > 0) == true;

        /// <summary>A till or tablet is signed in as itself: somebody must sign in to work.</summary>
        private bool RequireOperatorSignIn => (WaiterSession.IsTill || WaiterSession.IsTablet) && WaiterSession.Operator == null;

        private bool Stale => _stale;

        /// <summary>
        /// My area needs an operator, so a till left without one shows every order.
        /// </summary>
        private bool MyAreaOn => _myArea && WaiterSession.Operator != null;

        /// <summary>
        /// True when either navigation strip has an active button for that function.
        /// </summary>
        private bool NavHasFn(int fnnr) =>
            new[] { _navBottom, _navRight }.Any(m => m?.menu?.menu_categories?
                .Any(c => c.category_buttons?.Any(b => b.button_is_active && b.button_fnnr == fnnr) == true) == true);

        private bool NavHasNewOrder => NavHasFn(PosFn.GoTo_Order) || NavHasFn(PosFn.Tab_OpenBy_ID);

        private string GroupCaption => _groupBy switch
        {
            PosGroupMode.PriceLevel => "Price Level",
            PosGroupMode.Employee => "Employee",
            _ => "None",
        };

        private string SortCaption => _sortBy switch
        {
            PosSortMode.TableNumber => "Table Number",
            PosSortMode.Employee => "Employee",
            PosSortMode.PriceLevel => "Price Level",
            _ => "Open Time",
        };

        /// <summary>
        /// CSS variables carry the tile size into the grid; each column is at least one tile wide.
        /// </summary>
        private string TileGridStyle =>
            $"--tb-w:{_tileW ?? 160}px; --tb-h:{_tileH ?? 100}px; display:grid; gap:8px; " +
            "grid-template-columns:repeat(auto-fill, minmax(var(--tb-w), 1fr));";

        private double FloorZoom => _zoom;

        private string AllAreasCaption => "All areas";

        private string AllAreasCount => $"{_orders.Count} open";

        /// <summary>
        /// A floor without a read layout counts 0 taken.
        /// </summary>
        private int FloorTakenCount(Floor_Api f) => _layouts.TryGetValue(f.floor_id, out var l) ? TakenOn(l) : 0;

        private string SplitTableTitle(PendingOrder_Api o) => "T" + PosTableTile.TableOf(o.order_desk);

        /// <summary>
        /// Without a colour the chip keeps its default style; with one, the text colour is chosen
        /// to contrast with it.
        /// </summary>
        private static string ChipColors(int? backcolor) =>
            MenuGridShared.CssColor(backcolor) is { } back
                ? $"background:{back}; color:{MenuGridShared.ContrastText(backcolor!.Value)};"
                : "";

        private static string LegendSwatch(string color) =>
            $"display:inline-block; width:12px; height:12px; border-radius:2px; background:{color};";

        /// <summary>
        /// Shows nothing until enough ticks have failed in a row, then the last HTTP status and the
        /// time of the last good read.
        /// </summary>
        private RenderFragment StaleStrip => builder =>
        {
            if (!_stale) return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-board-stale-strip");
            builder.AddContent(2, "Can't refresh the board" + (_failStatus is { } s ? $" (HTTP {s})" : " (no answer)")
                + (_lastGoodLocal is { } at ? $" — as of {at:HH:mm:ss}" : "") + ".");
            builder.CloseElement();
        };

        /// <summary>The strip that says which table tap a merge or move waits for, with Cancel.</summary>
        private RenderFragment MergeBanner => builder =>
        {
            // Merge first asks for the table the others join, then for each table to join it. Move
            // first asks for the source while _moveSourceId is empty, then for the target. With
            // neither active the banner does not show.
            var text = _mergeMode switch
            {
                MergeMode when _mergeMasterNr is { } m => $"Merge into table {m}: tap the table to join it.",
                MergeMode => "Merge tables: tap the table the others join.",
                UnmergeMode => "Unmerge: tap the table to separate.",
                _ => _moveIsTable switch
                {
                    null => null,
                    _ when _moveSourceId == Guid.Empty => "Move: tap the order to move.",
                    _ => "Move: tap the table to move it to.",
                },
            };
            if (text == null) return;
            builder.OpenComponent<MudAlert>(0);
            builder.AddAttribute(1, "Severity", Severity.Info);
            builder.AddAttribute(2, "Dense", true);
            builder.AddAttribute(3, "Class", "mb-2");
            builder.AddAttribute(4, "ShowCloseIcon", true);
            // Closing the banner drops whatever merge or move was waiting.
            builder.AddAttribute(5, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, CancelDeskMode));
            // While a merge or move request runs, the banner shows "Working…" instead of its
            // instruction.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, _mergeBusy ? "Working…" : text)));
            builder.CloseComponent();
        };

        // ---------------- filters, sort, floors ----------------

        private void SelectState(string? key) { _stateKey = key; Rebuild(); }

        private void SelectGroup(string? key) { _groupKey = key; Rebuild(); }

        private void ToggleSection(bool tables)
        {
            // Rebuild runs after the toggle, so chips and counts follow the sections shown.
            if (tables) _showTables = !_showTables;
            else _showTabs = !_showTabs;
            Rebuild();
        }

        private void ToggleMyArea()
        {
            _myArea = !_myArea;
            Rebuild();
        }

        private async Task ChooseGroupBy()
        {
            // Labels are paired with modes by position.
            var modes = new[] { PosGroupMode.None, PosGroupMode.PriceLevel, PosGroupMode.Employee };
            var labels = new[] { "None", "Price Level", "Employee" };
            var pick = await PosDialogs.ChooseAsync(DialogService, "Group by",
                modes.Select((m, i) => new TillChoice.Option(labels[i], "", "#4466dd", m == _groupBy)).ToList());
            if (pick is not { } i) return;
            _groupBy = modes[i];
            // The old group key belongs to the old grouping, so the filter is reset.
            _groupKey = null;
            Rebuild();
        }

        private async Task ChooseSortBy()
        {
            // Labels are paired with Enum.GetValues by position, and that call lists the values in
            // ascending numeric order.
            var modes = Enum.GetValues<PosSortMode>();
            var labels = new[] { "Open Time", "Table Number", "Employee", "Price Level" };
            var pick = await PosDialogs.ChooseAsync(DialogService, "Sort by",
                modes.Select((m, i) => new TillChoice.Option(labels[i], "", "#4466dd", m == _sortBy)).ToList());
            if (pick is not { } i) return;
            _sortBy = modes[i];
            Rebuild();
        }

        private void SelectFloor(Guid? floorId)
        {
            // An unknown or unread floor id falls back to the cards.
            _floorId = floorId is { } id && _layouts.ContainsKey(id) ? id : null;
            _floor = _floorId is { } shown ? _layouts[shown] : null;
            // Each floor opens at 1x zoom.
            _zoom = 1d;
            Rebuild();
        }

        /// <summary>
        /// Clamps each step: 3 × 1.5 = 4.5 is kept at 4.
        /// </summary>
        private void ZoomFloor(double factor) => _zoom = Math.Clamp(_zoom * factor, 0.5, 4d);

        private void ZoomFloorReset() => _zoom = 1d;

        private void EnterFloorMax()
        {
            _floorMax = true;
            // OnAfterRenderAsync focuses the maximised floor after the next render.
            _floorMaxFocusPending = true;
        }

        private void ExitFloorMax() => _floorMax = false;

        // ---------------- opening orders ----------------

        /// <summary>The bills on the order's table (a split table has several), or the order alone.</summary>
        private List<PendingOrder_Api> LegsOf(PendingOrder_Api o) =>
            IsTable(o) && _ordersByDesk.TryGetValue(PosTableTile.TableOf(o.order_desk), out var legs) ? legs : [o];

        /// <summary>A card or table tap: picks the source of a move, or opens the order (asking
        /// which bill on a split table). Without somebody signed in, or where the order may not be
        /// opened here, it is only shown.</summary>
        private async Task OpenOrderOrLeg(PendingOrder_Api o)
        {
            // A tab, or a table with no entry in the desk lookup, gives a single leg.
            var legs = LegsOf(o);
            // While a move waits for its source, a tap picks the order to move instead of opening
            // it.
            if (_moveIsTable != null && _moveSourceId == Guid.Empty)
            {
                await PickMoveSourceAsync(legs);
                return;
            }
            // During merge or unmerge, a card tap counts as a desk tap when its table part is a
            // number; otherwise the tap does nothing.
            if (_mergeMode != null)
            {
                if (int.TryParse(PosTableTile.TableOf(o.order_desk), out var nr)) await DeskTapAsync(nr);
                return;
            }
            var order = legs[0];
            if (legs.Count > 1)
            {
                // A split table asks which bill, showing each bill's amount due; cancelling opens
                // nothing.
                var pick = await PosDialogs.ChooseAsync(DialogService, SplitTableTitle(o),
                    legs.Select((l, i) => new TillChoice.Option($"Bill {i + 1}",
                        (_currencySymbol ?? "") + l.order_total_due.ToString("N2", CultureInfo.CurrentCulture), "#4466dd")).ToList(),
                    "Which bill?");
                if (pick is not { } i) return;
                order = legs[i];
            }
            // Without an operator, or when the service says the order may not be opened, it is
            // only shown in a read-only dialog.
            if (RequireOperatorSignIn || order.order_can_open == false)
            {
                await DialogService.ShowAsync<OrderViewDialog>(PosOrderCard.Title(order),
                    new DialogParameters<OrderViewDialog> { { x => x.OrderId, order.order_id } },
                    new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Small, FullWidth = true });
                return;
            }
            Nav.NavigateTo($"pos/order/{order.order_id}");
        }

        /// <summary>The order screen for a new order: a tab, or at <paramref name="table"/>; the
        /// customer picked on the board rides along.</summary>
        private void StartOrder(int? table)
        {
            // A till or tablet with nobody signed in starts no order.
            if (RequireOperatorSignIn) return;
            var query = new List<string>();
            // Builds addresses such as "pos/order/new?table=12&customer=…"; with no table and no
            // customer it is plain "pos/order/new".
            if (table is { } t) query.Add("table=" + t);
            if (_startupCustomer is { } c) query.Add("customer=" + c.customer_id);
            if (_startupAddressId is { } a) query.Add("address=" + a);
            _newOrderStarted = true;
            Nav.NavigateTo("pos/order/new" + (query.Count > 0 ? "?" + string.Join("&", query) : ""));
        }

        private void NewOrder() => StartOrder(null);

        private void OpenNewOrderOnTable(FloorElement_Api el) => StartOrder(el.table_nr);

        /// <summary>Typed "12": the order at table 12, or a new one there.</summary>
        private async Task OpenTableAsync(int table)
        {
            // An open order at the table opens as a tap would, so a split table still asks which
            // bill.
            if (_ordersByDesk.TryGetValue(table.ToString(CultureInfo.InvariantCulture), out var legs))
                await OpenOrderOrLeg(legs[0]);
            else if (WaiterSession.CanStartAnyDesk)
                StartOrder(table);
            else
                Snackbar.Add($"Table {table} has no open order.", Severity.Info);
        }

        private void OpenOperatorPin() => Nav.NavigateTo("login");

        // ---------------- merge and move ----------------

        private void CancelDeskMode()
        {
            // Resets every merge and move field, whatever step the mode had reached.
            _mergeMode = null;
            _mergeMasterNr = null;
            _moveIsTable = null;
            _moveSourceId = Guid.Empty;
            _moveLegIds = null;
        }

        /// <summary>
        /// A floor element without a table number is ignored.
        /// </summary>
        private Task HandleDeskModeTap(FloorElement_Api el) =>
            el.table_nr is { } nr ? DeskTapAsync(nr) : Task.CompletedTask;

        private async Task DeskTapAsync(int table)
        {
            // Ignored while a merge, unmerge or move request is running.
            if (_mergeBusy) return;
            // Move takes precedence over merge; CancelDeskMode runs before either mode starts, so
            // they are never both set.
            if (_moveIsTable != null)
            {
                if (_moveSourceId == Guid.Empty)
                {
                    // While picking the source, a tap on a table with no open order is ignored.
                    if (_ordersByDesk.TryGetValue(table.ToString(CultureInfo.InvariantCulture), out var legs))
                        await PickMoveSourceAsync(legs);
                    return;
                }
                // The target tap moves the order; _moveLegIds carries all the bills of a split
                // table.
                await MoveAsync(new MoveOrderArgs_Api { to_table_nr = table, leg_ids = _moveLegIds });
                return;
            }
            // The first merge tap only chooses the table the others join.
            if (_mergeMode == MergeMode && _mergeMasterNr is null)
            {
                _mergeMasterNr = table;
                return;
            }
            // Tapping the chosen table again does nothing.
            if (_mergeMode == MergeMode && table == _mergeMasterNr) return;
            _mergeBusy = true;
            try
            {
                var merge = _mergeMode == MergeMode;
                // Unmerge sends only the tapped table, so master stays 0 there.
                var master = _mergeMasterNr ?? 0;
                Task<ApiResult<MergeTableResult_Api>> Send(string? pin) => merge
                    ? Api.MergeTableAsync(table, master, pin)
                    : Api.UnmergeTableAsync(table, pin);
                // The first try goes without a PIN.
                var r = await Send(null);
                // A table the user may not touch takes a manager's PIN.
                if (r.HttpStatus == 403 && await TillGate.AskManagerPinAsync(DialogService, Till, r.Value?.Message ?? NoPermissionText) is { } pin)
                    r = await Send(pin);
                // On success the mode ends and the board reloads quietly. A 403 that remains,
                // because the PIN was declined or refused again, shows no dialog; other failures
                // do.
                if (r is { Success: true, Value.IsError: false })
                {
                    Snackbar.Add(merge ? $"Table {table} joined table {master}." : $"Table {table} separated.", Severity.Success);
                    CancelDeskMode();
                    await Reload(true);
                }
                else if (r.HttpStatus != 403)
                    await PosDialogs.InfoAsync(DialogService, Till, merge ? "Merge tables" : "Unmerge table",
                        r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus), isError: true);
            }
            finally { _mergeBusy = false; }
        }

        /// <summary>The order (and the other bills of its table) to move; a tab move asks the new
        /// tab's name at once, and a table move off the floor asks the table's number.</summary>
        private async Task PickMoveSourceAsync(List<PendingOrder_Api> legs)
        {
            // The first leg is the order moved. Leg ids go along only when the table has several
            // bills.
            _moveSourceId = legs[0].order_id;
            _moveLegIds = legs.Count > 1 ? legs.Select(l => l.order_id).ToList() : null;
            // A tab move needs no target tap: it asks for the name now and sends at once, or drops
            // the mode on cancel.
            if (_moveIsTable == false)
            {
                var name = await (await DialogService.ShowAsync<PosTagDialog>("Move to tab", new DialogParameters<PosTagDialog>
                {
                    { x => x.Title, "Move to tab" },
                    { x => x.Label, "Tab name:" },
                    { x => x.Current, null },
                    { x => x.Hint, null },
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
                if (name is { Canceled: false, Data: string tab })
                    await MoveAsync(new MoveOrderArgs_Api { to_tab = true, to_tab_name = tab.Trim(), leg_ids = _moveLegIds });
                else CancelDeskMode();
                return;
            }
            if (_floor != null) return;     // the next table tap on the floor is the target
            // With no floor shown, the target table is typed in, whole numbers from 1.
            var target = await (await DialogService.ShowAsync<PosNumberDialog>("Move to table", new DialogParameters<PosNumberDialog>
            {
                { x => x.Title, "Move to table" },
                { x => x.Label, "Table number" },
                { x => x.WholeNumber, true },
                { x => x.Min, 1m },
            }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
            if (target is { Canceled: false, Data: decimal nr })
                await MoveAsync(new MoveOrderArgs_Api { to_table_nr = (int)nr, leg_ids = _moveLegIds });
            else CancelDeskMode();
        }

        private async Task MoveAsync(MoveOrderArgs_Api args)
        {
            // Taken before any await, because CancelDeskMode resets _moveSourceId on success.
            var orderId = _moveSourceId;
            _mergeBusy = true;
            try
            {
                // The runner gets a stable key per source order, "Move:" and the id in N format,
                // and supplies the opId the command carries.
                var result = await Runner.RunAsync(new PosOpCall(orderId, OrderOpNames.MoveOrder, $"Move:{orderId:N}",
                    (opId, ct) => Api.SendOrderOpAsync(orderId, new OrderOpCommand_Api
                    {
                        Op = OrderOpNames.MoveOrder,
                        OpId = opId,
                        MoveOrder = args,
                    }, allowOverridePrompt: true, ct: ct)));
                // Only a landed move ends the mode; a failure keeps it so the user can tap another
                // target.
                if (result.Landed)
                {
                    Snackbar.Add(args.to_tab ? $"Moved to tab {args.to_tab_name}." : $"Moved to table {args.to_table_nr}.", Severity.Success);
                    CancelDeskMode();
                    await Reload(true);
                }
                else if ((result.Notice ?? PosOpNotice.For(result.Envelope)) is { } n)
                    await PosDialogs.InfoAsync(DialogService, Till, "Move", n.Text, n.Severity == Severity.Error);
            }
            finally { _mergeBusy = false; }
        }

        // ---------------- functions ----------------

        /// <summary>A navigation button: what the registered handlers (drawers) run, else the
        /// board's own functions.</summary>
        private Task OnNavTap(MenuButton_Api b) =>
            RunFnAsync(new PosFnCall(b.button_fnnr, b.button_fnarg1, b.button_fnarg2, b.button_fnarg3, b.button_fnyesorno));

        private async Task RunFnAsync(PosFnCall call)
        {
            // One function at a time; _busy also pauses timer ticks.
            if (_busy) return;
            _busy = true;
            try
            {
                // True means a registered handler, such as a drawer function, took the call, so
                // the board's switch is skipped.
                if (await _fn.RunAsync(call)) return;
                switch (call.Fnnr)
                {
                    case PosFn.Login or PosFn.Login_Popup: OpenOperatorPin(); break;
                    case PosFn.Logout: TillSignOut.Run(Nav, WaiterSession); break;
                    case PosFn.GoTo_Order or PosFn.Tab_OpenBy_ID: NewOrder(); break;
                    // GoTo_Restaurant on the board itself just reloads quietly.
                    case PosFn.GoTo_Restaurant: await Reload(true); break;
                    case PosFn.GoTo_Admin: Nav.NavigateTo("backoffice"); break;
                    case PosFn.GoTo_KDS: Nav.NavigateTo("kds"); break;
                    // Stops the idle watch for this visit only; OnOperatorChanged and
                    // StartIdleWatchAsync respect the flag.
                    case PosFn.Exit_NoLogout_NoTimeout: _noTimeoutThisVisit = true; await StopIdleWatchAsync(); break;
                    case PosFn.Table_OpenBy_No:
                        // A table argument that is not a number does nothing.
                        if (int.TryParse(call.Arg1, out var table)) await OpenTableAsync(table);
                        break;
                    case PosFn.Table_Merge or PosFn.Table_Unmerge:
                        CancelDeskMode();
                        // Merging is done by tapping tables on a floor, so it is refused without
                        // one.
                        if (_floor == null) { Snackbar.Add("Open a floor to pick the tables.", Severity.Info); break; }
                        _mergeMode = call.Fnnr == PosFn.Table_Merge ? MergeMode : UnmergeMode;
                        break;
                    case PosFn.Table_Move or PosFn.Tab_Move:
                        CancelDeskMode();
                        // A table move waits for a source tap; a tab move does too, then asks for
                        // the tab name.
                        _moveIsTable = call.Fnnr == PosFn.Table_Move;
                        break;
                    case PosFn.Receipt_Copy:
                        // A missing argument goes as an empty string.
                        await PosReceiptCopy.RunAsync(DialogService, Till, Api, Runner, Snackbar, call.Arg1 ?? "");
                        break;
                    case PosFn.Receipt_ReOrder or PosFn.Receipt_Customer_ReOrder:
                        await ReorderAsync(call.Fnnr == PosFn.Receipt_Customer_ReOrder, call);
                        break;
                    case PosFn.Item_Qty_Edit or PosFn.Item_Qty_Edit_Click:
                        if (await PosStockEdit.PickItemAsync(DialogService) is { } item)
                            await PosStockEdit.EditQtyAsync(DialogService, Till, Api, Snackbar, item);
                        break;
                    case PosFn.Item_Qty_ClearAll:
                        await PosStockEdit.ClearAllAsync(DialogService, Till, Api, Snackbar);
                        break;
                    case PosFn.Customer_Lookup: await PickStartupCustomerAsync(call.Arg1); break;
                    case PosFn.Customer_Clear: ClearStartupCustomer(); break;
                    case PosFn.UserCashup_My: Nav.NavigateTo("my-cash"); break;
                    case PosFn.UserCashup_Manage: await ManageStaffCashAsync(); break;
                    case PosFn.Minimize_Application: await TillExitFlow.MinimizeAsync(Api, DialogService, Till, Snackbar); break;
                    case PosFn.Exit_Application: await TillExitFlow.ExitAsync(Api, DialogService, Till, Snackbar); break;
                    default:
                        Snackbar.Add("That function is not available on this screen.", Severity.Info);
                        break;
                }
            }
            finally
            {
                _busy = false;
                StateHasChanged();
            }
        }

        /// <summary>Re-order: the past receipt to copy, then a new order with its items, which
        /// opens on the order screen. A lost answer keeps the same new order for the next tap.</summary>
        private async Task ReorderAsync(bool customerFirst, PosFnCall call)
        {
            // A null pick means the user cancelled choosing the receipt.
            var pick = await PosReorder.PickSourceAsync(DialogService, Till, Api, customerFirst,
                call.Arg1, call.Arg2, _startupCustomer?.customer_id);
            if (pick is null) return;
            // An id is made the first time a receipt is re-ordered and reused until the re-order
            // lands or fails after sending, so a retry after a lost answer asks for the same new
            // order.
            if (!_reorderIds.TryGetValue(pick.SourceId, out var newId)) _reorderIds[pick.SourceId] = newId = Guid.NewGuid();
            // Captured by Send, so changing it before the second call sends the clock-in consent.
            var allowClockIn = false;
            Task<PosOpResult> Send() => Runner.RunCreateAsync(OrderOpNames.ReorderAsNewOrder, $"Reorder:{pick.SourceId:N}",
                (_, ct) => Api.ReorderAsNewOrderAsync(newId, pick.SourceId, allowClockIn, ct, pick.ManagerPin),
                default, ReorderUnknownText);
            var result = await Send();
            // Not on shift: ask to clock in now, and send again with that consent; a no ends it.
            if (PosClockAsk.Is(result.Envelope))
            {
                // A no ends the re-order and keeps the id for the next tap.
                if (!await PosClockAsk.AskAsync(DialogService, Till, result.Envelope!)) return;
                allowClockIn = true;
                result = await Send();
            }
            if (result.Landed)
            {
                // The new order exists, so its id is dropped and the order screen opens on it.
                _reorderIds.Remove(pick.SourceId);
                Nav.NavigateTo($"pos/order/{newId}");
                return;
            }
            // Only NotSent keeps the id; after any other outcome the next tap starts with a new
            // one.
            if (result.Outcome != PosOpOutcome.NotSent) _reorderIds.Remove(pick.SourceId);
            if ((result.Notice ?? PosOpNotice.For(result.Envelope)) is { } n)
                await PosDialogs.InfoAsync(DialogService, Till, PosReorder.Title, n.Text, n.Severity == Severity.Error);
        }

        /// <summary>A staff cash-up: opened (or found) for the employee picked, then a cash in or
        /// cash out on it if one is wanted.</summary>
        private async Task ManageStaffCashAsync()
        {
            // Offers the first 500 employees; a failed read offers none.
            var employees = await Api.GetEmployeesAsync(new EntityListRequest_Api { PageIndex = 0, PageSize = 500 });
            var open = await (await DialogService.ShowAsync<StaffCashMoveDialog>("Staff cash-up", new DialogParameters<StaffCashMoveDialog>
            {
                { x => x.Mode, StaffCashMoveDialog.ModeOpen },
                { x => x.Employees, employees.Value?.Items ?? [] },
            }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
            // Continues only when the dialog returned a cash-up that was opened or found.
            if (open is not { Canceled: false, Data: UserCashupActionResponse_Api { cashup: { } cashup } }) return;
            // CASH IN selects the first mode and CASH OUT the second, by the index of the choice.
            var modes = new[] { StaffCashMoveDialog.ModeDrop, StaffCashMoveDialog.ModeFloat };
            var pick = await PosDialogs.ChooseAsync(DialogService, "Staff cash-up",
                [new TillChoice.Option("CASH IN", "", "#008000"), new TillChoice.Option("CASH OUT", "", "#a52a2a")],
                $"Cash-up #{cashup.nr} of {cashup.user_name}");
            if (pick is not { } i) return;
            var moved = await (await DialogService.ShowAsync<StaffCashMoveDialog>(i == 0 ? "Cash in" : "Cash out", new DialogParameters<StaffCashMoveDialog>
            {
                { x => x.Mode, modes[i] },
                { x => x.UserCashupId, cashup.user_cashup_id },
                { x => x.Intro, $"Cash-up #{cashup.nr} of {cashup.user_name}" },
            }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
            // The success toast depends only on the dialog not being cancelled.
            if (moved is { Canceled: false }) Snackbar.Add(i == 0 ? "Cash in booked." : "Cash out booked.", Severity.Success);
        }

        /// <summary>The customer new orders from the board start with.</summary>
        private async Task PickStartupCustomerAsync(string? search)
        {
            if (await PosCustomerFlow.LookupAsync(DialogService, Api, search, allowNone: true,
                    currentAddressId: _startupAddressId) is not { } picked) return;
            // "None" clears both the customer and the address, so the next new order starts
            // without either.
            if (PosCustomerFlow.IsNone(picked.Customer)) ClearStartupCustomer();
            else (_startupCustomer, _startupAddressId) = (picked.Customer, picked.AddressId);
        }

        private void ClearStartupCustomer()
        {
            _startupCustomer = null;
            _startupAddressId = null;
        }

        // ---------------- typing box and keys ----------------

        /// <summary>What was typed or scanned on the board: a function code, a customer code, or a
        /// table number.</summary>
        private async Task OnTypedAsync(string typed)
        {
            // Parsed with the board's rules, not the order screen's.
            var code = PosTypedCodes.Parse(typed, orderScreen: false);
            switch (code.Kind)
            {
                case PosTypedCodes.Kind.Function: await RunFnAsync(code.Call!); break;
                case PosTypedCodes.Kind.Customer: await PickStartupCustomerAsync("#" + code.Number); break;
                case PosTypedCodes.Kind.CustomerLookup: await PickStartupCustomerAsync(code.Text); break;
                case PosTypedCodes.Kind.Unknown: Snackbar.Add("This function code is not known here.", Severity.Warning); break;
                // Plain text that is a whole number opens that table, as in "12"; other text only
                // gets a message.
                case PosTypedCodes.Kind.Text when int.TryParse(code.Text, out var table): await OpenTableAsync(table); break;
                case PosTypedCodes.Kind.Text: Snackbar.Add($"Nothing matches \"{code.Text}\".", Severity.Info); break;
            }
            StateHasChanged();
        }

        private void OnTypeEscape()
        {
            // Escape first drops a pending merge or move; only with none pending does it leave the
            // maximised floor.
            if (_mergeMode != null || _moveIsTable != null) CancelDeskMode();
            else if (_floorMax) ExitFloorMax();
        }

        /// <summary>
        /// Each activity resets the idle countdown; without a watch it does nothing.
        /// </summary>
        private void TouchActivity() => _ = _idleWatch?.TouchAsync();

        private async Task OnTillKey(string key, bool ctrl)
        {
            switch (key)
            {
                case "Escape": OnTypeEscape(); break;
                case "F5": await Reload(true); break;
                case "F11": await Till.ToggleFullScreenAsync(); break;
            }
            StateHasChanged();
        }

        // ---------------- idle sign-out ----------------

        /// <summary>With somebody signed in on a till or tablet, the board signs them out after the
        /// venue's idle time (unless this visit asked for no timeout).</summary>
        private async Task StartIdleWatchAsync()
        {
            // Stops instead when nobody is signed in, when this visit asked for no timeout, or
            // when the venue's idle time is 0 or less.
            if (WaiterSession.Operator == null || _noTimeoutThisVisit || WaiterSession.BoardIdleLogoutSec <= 0)
            {
                await StopIdleWatchAsync();
                return;
            }
            // A running watch is kept as it is, not restarted.
            if (_idleWatch is { Running: true }) return;
            // On expiry the operator is signed out on the renderer's context, and the callback
            // reports true.
            _idleWatch = new PosIdleWatch(JS, async () =>
            {
                await InvokeAsync(WaiterSession.ExpireOperator);
                return true;
            });
            await _idleWatch.StartAsync(WaiterSession.BoardIdleLogoutSec);
        }

        private async Task StopIdleWatchAsync()
        {
            // Cleared even when no watch existed, so the next start always builds a fresh one.
            if (_idleWatch is { } w) await w.DisposeAsync();
            _idleWatch = null;
        }
    }
}
