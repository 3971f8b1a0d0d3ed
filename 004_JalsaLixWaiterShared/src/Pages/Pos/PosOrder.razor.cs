using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    /// <summary>
    /// The order screen: one order's lines, the POS menu that adds to it, the typing box and keypad,
    /// the order screen's functions, and its settlement. <c>pos/order/new</c> opens a new order (a
    /// tab, or at the table the floor passes, with the customer picked there) and then stands at
    /// <c>pos/order/{id}</c>.
    /// </summary>
    [Route("/pos/order/new")]
    [Route("/pos/order/{OrderId:guid}")]
    public partial class PosOrder : ComponentBase, IDisposable
    {
        [Inject] private JalsaLixApi Api { get; set; } = default!;
        [Inject] private WaiterSession WaiterSession { get; set; } = default!;
        [Inject] private ITillShell Till { get; set; } = default!;
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private PosOpRunner Runner { get; set; } = default!;
        [Inject] private PosOrderSession Session { get; set; } = default!;
        [Inject] private PosMenuService Menus { get; set; } = default!;
        [Inject] private PosNavMenuService NavMenus { get; set; } = default!;
        [Inject] private PosRestaurantView View { get; set; } = default!;
        [Inject] private ImageCacheService Images { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>The order shown; empty on <c>pos/order/new</c>.</summary>
        [Parameter] public Guid OrderId { get; set; }

        /// <summary>What the floor passes for a new order: the table, the customer and their address.</summary>
        [SupplyParameterFromQuery(Name = "table")] public int? Table { get; set; }
        [SupplyParameterFromQuery(Name = "customer")] public Guid? Customer { get; set; }
        [SupplyParameterFromQuery(Name = "address")] public Guid? Address { get; set; }

        /// <summary>Shown when opening a new order gets no answer; the next tap opens the same order.</summary>
        private const string OpenUnknownText = "No answer from the POS — tap Retry: it won't open the order twice.";

        private bool _loading = true;
        private string? _error;
        private bool _busy;
        private Guid _shownId;
        /// <summary>The id a new order is opened under, kept so a retry asks for the same order.</summary>
        private Guid _newId;
        private bool _openAsked;
        private int _mode = PosCtrlMode.Order;
        private List<PendingOrder_Api> _pending = [];
        private PosMenuResponse_Api? _navBottom;
        private PosIdleWatch? _idleWatch;
        private int _idleSec;

        /// <summary>The order as the service last sent it, once it is the one this page shows.</summary>
        private OrderSnapshot_Api? Order => Session.Order is { } o && o.order_id == OrderId && OrderId != Guid.Empty ? o : null;

        /// <summary>Somebody works here: on a till or tablet an operator must be signed in.</summary>
        private bool SignedIn => WaiterSession.Current is not null
            && !((WaiterSession.IsTill || WaiterSession.IsTablet) && WaiterSession.Operator is null);

        private PosFnContext FnContext => new(_mode, SignedIn, null!, PosFnRules.OrderStateOf(Order),
            cap => BackOfficeCaps.Can(WaiterSession, cap));

        // ---------------- life cycle ----------------

        protected override void OnInitialized() => WaiterSession.OperatorChanged += OnOperatorChanged;

        protected override async Task OnParametersSetAsync()
        {
            if (!WaiterSession.CanEnterPos)
            {
                _loading = false;
                return;
            }
            if (OrderId == Guid.Empty)
            {
                if (_openAsked) return;
                _openAsked = true;
                await OpenNewAsync();
                return;
            }
            if (OrderId == _shownId) return;
            _shownId = OrderId;
            await LoadAsync();
        }

        public void Dispose()
        {
            WaiterSession.OperatorChanged -= OnOperatorChanged;
            _ = _idleWatch?.DisposeAsync().AsTask();
        }

        /// <summary>The operator went (signed out, or their idle time ran out): the order screen is
        /// left for the floor.</summary>
        private void OnOperatorChanged() => _ = InvokeAsync(() =>
        {
            if (!SignedIn) Nav.NavigateTo("pos/restaurant");
        });

        // ---------------- opening and loading ----------------

        /// <summary>Opens the new order the floor asked for; once the POS has it, the address
        /// becomes the order's own. Not clocked in: asks to clock in, and sends again with that
        /// consent.</summary>
        private async Task OpenNewAsync()
        {
            if (_newId == Guid.Empty) _newId = Guid.NewGuid();
            _loading = true;
            _error = null;
            var id = _newId;
            var allowClockIn = false;
            Task<PosOpResult> Send() => Runner.RunCreateAsync(OrderOpNames.OpenOrder, $"Open:{id:N}",
                (opId, ct) => Api.SendOrderOpAsync(id, new OrderOpCommand_Api
                {
                    Op = OrderOpNames.OpenOrder,
                    OpId = opId,
                    OpenOrder = new OpenOrderArgs_Api
                    {
                        table_nr = Table,
                        customer_id = Customer,
                        address_id = Address,
                        allow_clock_in = allowClockIn,
                    },
                }, allowOverridePrompt: true, ct: ct), default, OpenUnknownText);
            var result = await Send();
            if (PosClockAsk.Is(result.Envelope))
            {
                if (!await PosClockAsk.AskAsync(DialogService, Till, result.Envelope!))
                {
                    Nav.NavigateTo("pos/restaurant");
                    return;
                }
                allowClockIn = true;
                result = await Send();
            }
            if (result.Landed)
            {
                Nav.NavigateTo($"pos/order/{id}", replace: true);
                return;
            }
            _loading = false;
            _error = (result.Notice ?? PosOpNotice.For(result.Envelope))?.Text ?? result.Envelope?.Message ?? "The order could not be opened.";
            // Without an answer the same order is asked for again; a refusal starts afresh.
            if (result.Outcome is not (PosOpOutcome.NotSent or PosOpOutcome.Cancelled)) _newId = Guid.Empty;
        }

        private Task RetryAsync() => OrderId == Guid.Empty ? OpenNewAsync() : LoadAsync();

        /// <summary>The order, the menu it is sold from, the strips and the open orders (for the
        /// cheques at the table and the next order at the desk).</summary>
        private async Task LoadAsync()
        {
            _loading = true;
            _error = null;
            _selected.Clear();
            _mode = PosCtrlMode.Order;
            var loaded = await Session.LoadAsync(OrderId);
            if (loaded is not { Success: true, Value: { IsError: false, Order: { } order } })
            {
                _error = loaded.Value?.Message ?? ApiErrorText.Friendly(loaded.Error, httpStatus: loaded.HttpStatus);
                _loading = false;
                return;
            }
            await Task.WhenAll(LoadMenuAsync(order.order_pricelevel_id), LoadNavAsync(), LoadPendingAsync());
            _loading = false;
            await StartIdleWatchAsync();
        }

        private async Task LoadNavAsync() => (_navBottom, _) = await NavMenus.GetAsync(_mode);

        private async Task LoadPendingAsync()
        {
            var r = await Api.GetPendingOrdersAsync(new PendingOrderListRequest_Api
            {
                PageIndex = 0,
                PageSize = 300,
                SortBy = PendingOrder_Api.SortFields.order_created,
                AllOrders = true,
            });
            if (r is { Success: true, Value: { IsError: false } page }) _pending = page.Items ?? [];
        }

        // ---------------- header ----------------

        /// <summary>The order's cheques: the bills at its table, or its split's legs.</summary>
        private List<PendingOrder_Api> Checks => Order is { } o ? PosSeats.Checks(_pending, o) : [];

        private string Place(OrderSnapshot_Api o) =>
            !string.IsNullOrWhiteSpace(o.order_desk) ? "Table " + PosTableTile.TableOf(o.order_desk)
            : !string.IsNullOrWhiteSpace(o.order_descr) ? o.order_descr : "Tab";

        private string Caption(OrderSnapshot_Api o) => PosSeats.Caption(o, Checks.Count, 1);

        /// <summary>Previous or next cheque (functions 232 and 231).</summary>
        private void StepCheck(int dir)
        {
            if (PosSeats.Step(Checks.Select(c => c.order_id).ToList(), OrderId, dir) is { } next)
                Nav.NavigateTo($"pos/order/{next}");
            else
                Snackbar.Add("There is no other cheque.", Severity.Info);
        }

        private static string KeyStyle(string back) => $"background:{back};";

        /// <summary>A menu button's colours, and its place on the category's grid.</summary>
        private static string ItemStyle(MenuButton_Api b)
        {
            var back = MenuGridShared.CssColor(b.button_backcolor) ?? "#1565c0";
            var fore = MenuGridShared.CssColor(b.button_fontcolor)
                ?? (b.button_backcolor is { } argb && MenuGridShared.ContrastText(argb) is var c && c != "inherit" ? c : "#fff");
            return $"background:{back}; color:{fore}; grid-column:{b.button_posx + 1} / span {Math.Max(1, b.button_colspan)}; "
                + $"grid-row:{b.button_posy + 1} / span {Math.Max(1, b.button_rowspan)};";
        }

        // ---------------- running ops ----------------

        /// <summary>One order op through the runner; <paramref name="key"/> names the action, so a
        /// tap again after a lost answer is the same op. What did not land is told.</summary>
        private async Task<PosOpResult> RunOpAsync(string key, OrderOpCommand_Api cmd, TapApproval? tap = null)
        {
            var id = OrderId;
            var result = await Runner.RunAsync(new PosOpCall(id, cmd.Op, key, (opId, ct) =>
            {
                cmd.OpId = opId;
                return Api.SendOrderOpAsync(id, cmd, tap: tap, allowOverridePrompt: true, ct: ct);
            }));
            Tell(result);
            return result;
        }

        private void Tell(PosOpResult result)
        {
            if ((result.Notice ?? PosOpNotice.For(result.Envelope)) is { } n) Snackbar.Add(n.Text, n.Severity);
            else if (!result.Landed && result.Envelope is { IsError: true, Message.Length: > 0 } env) Snackbar.Add(env.Message, Severity.Warning);
        }

        // ---------------- idle sign-out ----------------

        /// <summary>With an operator signed in on a till or tablet, the order screen signs them out
        /// after the venue's idle time for an order, or for the settlement while it is open.</summary>
        private async Task StartIdleWatchAsync()
        {
            var sec = _mode == PosCtrlMode.Settlement ? WaiterSession.SettleIdleLogoutSec : WaiterSession.OrderIdleLogoutSec;
            if (WaiterSession.Operator is null || sec <= 0)
            {
                await StopIdleWatchAsync();
                return;
            }
            if (_idleWatch is { Running: true } && _idleSec == sec) return;
            await StopIdleWatchAsync();
            _idleSec = sec;
            _idleWatch = new PosIdleWatch(JS, async () =>
            {
                await InvokeAsync(() =>
                {
                    WaiterSession.ExpireOperator();
                    Nav.NavigateTo("pos/restaurant");
                });
                return true;
            });
            await _idleWatch.StartAsync(sec);
        }

        private async Task StopIdleWatchAsync()
        {
            if (_idleWatch is { } w) await w.DisposeAsync();
            _idleWatch = null;
        }

        private void TouchActivity() => _ = _idleWatch?.TouchAsync();
    }
}
