/*
 * Runs the order screen's function buttons and navigation taps against the current order.
 * FnButtons selects the buttons of the current mode from the fixed function screens. Every tap
 * goes through RunFnAsync, which refuses it while another function runs or when PosFnRules forbids
 * it, then sets _busy and dispatches by function number. The void, state and customer handlers
 * build an OrderOpCommand and pass it to RunOpAsync with a text key. LeaveAsync decides whether
 * new items must reach the kitchen before leaving, and the finally block always clears _busy and
 * re-renders.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    /// <summary>
    /// The order screen's functions: the buttons of the fixed order-screen pages
    /// (<see cref="MenuFunctionScreens"/>) that this screen runs, each live as
    /// <see cref="PosFnRules"/> says for the order; void, status, customer, kitchen send and
    /// resend, print, and leaving the order (sending what is new first).
    /// </summary>
    public partial class PosOrder
    {
        /// <summary>
        /// Screen names the order mode draws its buttons from; settlement mode uses only the screen
        /// named Settlement.
        /// </summary>
        private static readonly string[] OrderScreens = ["Order 1", "Order 2", "Order 3"];

        /// <summary>What the order screen runs, and what the settlement runs.</summary>
        private static readonly HashSet<int> OrderFns =
        [
            PosFn.Item_Void, PosFn.OrderState_Set, PosFn.Customer_Lookup, PosFn.Customer_Clear,
            PosFn.Order_KitchenSend, PosFn.Order_KitchenResend, PosFn.Order_GuestCheckPrint, PosFn.Settlement,
            PosFn.Logout, PosFn.Exit_NoLogout, PosFn.Exit_NoLogout_NoTimeout,
        ];
        /// <summary>
        /// In settlement, these plain buttons show, plus Payment_Add buttons whose tender TenderOf
        /// can resolve.
        /// </summary>
        private static readonly HashSet<int> SettleFns = [PosFn.GoTo_Order, PosFn.Finalize, PosFn.Order_GuestCheckPrint];

        /// <summary>The function buttons of the screen's fixed pages that it runs, each launch once.
        /// A tender button shows only for a tender the venue offers.</summary>
        private List<MenuScreenButton> FnButtons =>
            MenuFunctionScreens.All.Where(s => _mode == PosCtrlMode.Settlement ? s.Name == "Settlement" : OrderScreens.Contains(s.Name))
                .SelectMany(s => s.Buttons)
                .Where(b => _mode == PosCtrlMode.Settlement
                    ? b.FunctionId == PosFn.Payment_Add ? TenderOf(b.QatData) is not null : SettleFns.Contains(b.FunctionId) && b.QatData is null
                    : OrderFns.Contains(b.FunctionId) && b.QatData is null)
                .DistinctBy(b => (b.FunctionId, b.QatData, b.FtSerial)).ToList();

        /// <summary>
        /// Decides whether a button is enabled: off while a function runs, otherwise as PosFnRules
        /// allows for the current context.
        /// </summary>
        private bool FnLive(int fnnr) => !_busy && PosFnRules.IsAllowed(FnContext, fnnr);

        /// <summary>
        /// Screen buttons carry no third argument and no yes/no flag, so those go as null and
        /// false.
        /// </summary>
        private Task OnFnButton(MenuScreenButton b) =>
            RunFnAsync(new PosFnCall(b.FunctionId, b.QatData, b.FtSerial, null, false));

        private Task OnNavTap(MenuButton_Api b) =>
            RunFnAsync(new PosFnCall(b.button_fnnr, b.button_fnarg1, b.button_fnarg2, b.button_fnarg3, b.button_fnyesorno));

        private async Task RunFnAsync(PosFnCall call)
        {
            // Nothing runs without a loaded order or while another function is running.
            if (_busy || Order is null) return;
            // Checked again at tap time, because the order may have changed since the button
            // rendered.
            if (!PosFnRules.IsAllowed(FnContext, call.Fnnr))
            {
                Snackbar.Add("That function is not available now.", Severity.Info);
                return;
            }
            _busy = true;
            try
            {
                switch (call.Fnnr)
                {
                    case PosFn.Item_Void: await VoidItemsAsync(); break;
                    case PosFn.OrderState_Set: await SetStateAsync(call.Arg1); break;
                    case PosFn.Customer_Lookup: await PickCustomerAsync(call.Arg1); break;
                    case PosFn.Customer_Clear: await SetCustomerAsync(null, null); break;
                    case PosFn.Order_KitchenSend: await SendAsync(again: false); break;
                    case PosFn.Order_KitchenResend: await SendAsync(again: true); break;
                    case PosFn.Order_GuestCheckPrint: await PrintAsync(); break;
                    case PosFn.Order_Next: StepCheck(1); break;
                    case PosFn.Order_Prev: StepCheck(-1); break;
                    // All the leaving functions share LeaveAsync, which uses the number to choose
                    // logout, the no-timeout flag, or plain navigation.
                    case PosFn.Logout or PosFn.Exit_NoLogout or PosFn.Exit_NoLogout_NoTimeout or PosFn.GoTo_Restaurant:
                        await LeaveAsync(call.Fnnr);
                        break;
                    case PosFn.Settlement: await EnterSettlementAsync(); break;
                    // GoTo_Order and Payment_Add match only in settlement mode; in order mode they
                    // reach default.
                    case PosFn.GoTo_Order when _mode == PosCtrlMode.Settlement: await LeaveSettlementAsync(); break;
                    case PosFn.Finalize: await FinalizeAsync(); break;
                    case PosFn.Payment_Add when _mode == PosCtrlMode.Settlement:
                        // A tender that TenderOf cannot resolve from Arg1 does nothing; Arg2 is
                        // passed to PayAsync unchanged.
                        if (TenderOf(call.Arg1) is { } tender) await PayAsync(tender, call.Arg2);
                        break;
                    default:
                        Snackbar.Add("That function is not available on this screen.", Severity.Info);
                        break;
                }
            }
            finally
            {
                // Cleared and re-rendered whatever the handler did, including an early return or
                // an exception.
                _busy = false;
                StateHasChanged();
            }
        }

        // ---------------- void ----------------

        /// <summary>VOID ITEM on the picked lines: how many (one line of several), the confirmation,
        /// the reason (a line already sent or printed, or when the venue always asks), then the
        /// manager's approval at tap time where the POS asks for it, and the void.</summary>
        private async Task VoidItemsAsync()
        {
            var order = Order;
            // The picked lines that PosVoidRules accepts; an empty result means nothing can be
            // voided.
            var lines = PosVoidRules.Lines(order, _selected);
            if (lines.Count == 0)
            {
                Snackbar.Add("Pick the items to void first.", Severity.Info);
                return;
            }
            int? qty = null;
            // When a quantity is asked, that step stands in for the confirmation; the two are
            // exclusive.
            if (PosVoidRules.AsksQty(lines))
            {
                // The count is bounded from 1 to the first line's quantity, in whole numbers, and
                // starts at the full quantity.
                var n = await (await DialogService.ShowAsync<PosNumberDialog>("Void", new DialogParameters<PosNumberDialog>
                {
                    { x => x.Title, "Void " + lines[0].item_name },
                    { x => x.Label, "How many?" },
                    { x => x.Initial, lines[0].item_qty },
                    { x => x.Min, 1m },
                    { x => x.Max, lines[0].item_qty },
                    { x => x.WholeNumber, true },
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
                // Escape or cancel ends the void with nothing sent.
                if (n is not { Canceled: false, Data: decimal d }) return;
                // WholeNumber limits the dialog to integers, so the cast drops no fraction.
                qty = (int)d;
            }
            else if (PosVoidRules.ConfirmText(order, lines) is { } question
                     && await PosDialogs.ConfirmAsync(DialogService, Till, "Void", question) != true)
                return;

            PosVoidReasonDialog.Result? reason = null;
            if (PosVoidRules.AsksReason(order, lines))
            {
                // Reads the first 100 delete codes and offers only the active ones; a failed read
                // offers an empty list.
                var codes = await Api.GetDeleteCodesAsync(new EntityListRequest_Api { PageIndex = 0, PageSize = 100 });
                var picked = await (await DialogService.ShowAsync<PosVoidReasonDialog>("Void reason", new DialogParameters<PosVoidReasonDialog>
                {
                    { x => x.Codes, (codes.Value?.Items ?? []).Where(c => c.deletecode_is_active).ToList() },
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
                // A cancelled reason ends the void, so a void that needs a reason never goes out
                // without one.
                if (picked is not { Canceled: false, Data: PosVoidReasonDialog.Result r }) return;
                reason = r;
            }

            // Voids one line as ["void:a:"] when no quantity is asked, or as "void:a:2" when 2 is
            // picked.
            var ids = lines.Select(l => l.item_id).ToList();
            // The key holds the line ids and the quantity, so repeating the same void reuses its
            // OpId through Runner.OpIdFor, while a different quantity gets a new one. For ids a
            // and b with no quantity it reads "void:a,b:".
            var key = $"void:{string.Join(",", ids)}:{qty}";
            var cmd = new OrderOpCommand_Api
            {
                Op = OrderOpNames.VoidItems,
                OpId = Runner.OpIdFor(OrderId, key),
                VoidItems = new VoidItemsArgs_Api { item_ids = ids, qty_to_void = qty, delete_code_id = reason?.CodeId, comment = reason?.Comment },
            };
            // The gate decides before sending whether the void may go ahead and carries any
            // manager approval.
            var gate = await PosTapGate.AskAsync(Api, OrderId, cmd);
            // The notice shows even when the gate lets the void through.
            if (gate.Notice is { } notice) Snackbar.Add(notice, gate.NoticeIsError ? Severity.Error : Severity.Info);
            if (!gate.Go) return;
            // The selection is cleared only when the op landed, so a failed void keeps the lines
            // picked for a retry.
            if ((await RunOpAsync(key, cmd, gate.Approval)).Landed) _selected.Clear();
        }

        // ---------------- status, customer ----------------

        /// <summary>STATUS: the state picked from the venue's order states (or the one the button
        /// names).</summary>
        private async Task SetStateAsync(string? given)
        {
            int value;
            // A numeric button argument names the state directly and skips the dialog; null or
            // other text opens the picker.
            if (int.TryParse(given, out var named)) value = named;
            else
            {
                // Offers the first 100 order states, with the order's current state passed to the
                // dialog.
                var states = await Api.GetOrderStatesAsync(new EntityListRequest_Api { PageIndex = 0, PageSize = 100 });
                var picked = await (await DialogService.ShowAsync<PosOrderStateDialog>("Order status", new DialogParameters<PosOrderStateDialog>
                {
                    { x => x.States, states.Value?.Items ?? [] },
                    { x => x.Current, Order?.order_state_value },
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
                if (picked is not { Canceled: false, Data: int v }) return;
                value = v;
            }
            // The key follows the value, for example "state:5", so repeating one state reuses its
            // key.
            await RunOpAsync($"state:{value}", new OrderOpCommand_Api
            {
                Op = OrderOpNames.SetOrderState,
                SetOrderState = new SetOrderStateArgs_Api { orderstate_value = value },
            });
        }

        /// <summary>CUSTOMER: the lookup (and the address, for a customer with several); "None"
        /// takes the customer off the order.</summary>
        private async Task PickCustomerAsync(string? search)
        {
            // A null result means the lookup was cancelled, and the order is left as it is.
            if (await PosCustomerFlow.LookupAsync(DialogService, Api, search, allowNone: true,
                    currentAddressId: Order?.order_address_id) is not { } picked) return;
            if (PosCustomerFlow.IsNone(picked.Customer)) await SetCustomerAsync(null, null);
            else await SetCustomerAsync(picked.Customer.customer_id, picked.AddressId);
        }

        /// <summary>
        /// Clearing gives the key "customer::"; setting the same customer and address again gives
        /// the same key.
        /// </summary>
        private Task SetCustomerAsync(Guid? customerId, Guid? addressId) =>
            RunOpAsync($"customer:{customerId}:{addressId}", new OrderOpCommand_Api
            {
                Op = OrderOpNames.SetCustomer,
                SetCustomer = new SetCustomerArgs_Api { customer_id = customerId, address_id = addressId },
            });

        // ---------------- kitchen, print ----------------

        private async Task<PosOpResult> SendAsync(bool again)
        {
            // Read before the send, because once the send lands the order has nothing new. A plain
            // send toasts only when there was something to send; a resend always toasts.
            var news = PosLeaveRules.NeedsKitchenSend(Order);
            var result = await RunOpAsync(again ? "resend" : "send", again
                ? new OrderOpCommand_Api { Op = OrderOpNames.ResendToKitchen, ResendToKitchen = new ResendToKitchenArgs_Api() }
                : new OrderOpCommand_Api { Op = OrderOpNames.SendToKitchen, SendToKitchen = new SendToKitchenArgs_Api() });
            if (result.Landed && (again || news)) Snackbar.Add(again ? "Sent to the kitchen again." : "Sent to the kitchen.", Severity.Success);
            return result;
        }

        /// <summary>PRINT: the guest check.</summary>
        private async Task PrintAsync()
        {
            if ((await RunOpAsync("print", new OrderOpCommand_Api { Op = OrderOpNames.PrintGuestCheck, PrintGuestCheck = new PrintGuestCheckArgs_Api() })).Landed)
                Snackbar.Add("Guest check sent to the printer.", Severity.Success);
        }

        // ---------------- leaving ----------------

        /// <summary>Leaves the order for the floor. The SEND functions send what is new to the
        /// kitchen first; leaving plainly asks. A send that did not reach the kitchen asks whether to
        /// leave all the same.</summary>
        private async Task LeaveAsync(int fnnr)
        {
            // Only an order with unsent items goes through the send step before leaving.
            if (PosLeaveRules.NeedsKitchenSend(Order))
            {
                var send = true;
                // Only GoTo_Restaurant asks first; the other leaving functions send without
                // asking. Cancel returns null and stays on the order.
                if (fnnr == PosFn.GoTo_Restaurant)
                {
                    var asked = await PosDialogs.ConfirmAsync(DialogService, Till, "Leave the order",
                        "Some items were not sent to the kitchen. Send them now?", "Send", "Don't send", "Cancel");
                    if (asked is null) return;
                    send = asked.Value;
                }
                if (send)
                {
                    var sent = await SendAsync(again: false);
                    // A failed send asks only when KitchenStillOwed judges the kitchen still lacks
                    // the items; anything but Leave keeps the user on the order.
                    if (!sent.Landed && PosLeaveRules.KitchenStillOwed(sent.Outcome, sent.Envelope?.Code, Order)
                        && await PosDialogs.ConfirmAsync(DialogService, Till, "Kitchen not notified",
                            "The kitchen was not told of the new items. Leave the order all the same?", "Leave", "Stay") != true)
                        return;
                }
            }
            // The idle watch stops before leaving, so it cannot fire during navigation.
            await StopIdleWatchAsync();
            if (fnnr == PosFn.Logout)
            {
                // Logout signs out instead of returning to the board.
                TillSignOut.Run(Nav, WaiterSession);
                return;
            }
            // The restaurant board reads this flag when it starts and resets it, so the no-timeout
            // choice lasts one visit.
            View.NoTimeout = fnnr == PosFn.Exit_NoLogout_NoTimeout;
            Nav.NavigateTo("pos/restaurant");
        }
    }
}
