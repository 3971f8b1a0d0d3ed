using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    /// <summary>
    /// The order's settlement: the amount (the rest due to start with) paid with the tenders the
    /// venue offers, any excess as change, cashback or a tip as <see cref="PosSettleRules"/> allow,
    /// the Zapper code for an order with Zapper on, and the finalising; after it, the desk's next
    /// order or the floor.
    /// </summary>
    public partial class PosOrder
    {
        private DriverSettleOptions_Api? _settle;
        private string _amount = "";

        /// <summary>The tenders offered; the Zapper tender too when it is not among them.</summary>
        private List<Payment_Api> Tenders =>
            (_settle?.payments ?? []).Concat(_settle?.zapper_tender is { } z && _settle.payments?.All(p => p.payment_id != z.payment_id) != false ? [z] : [])
                .ToList();

        private Payment_Api? TenderOf(string? id) =>
            Guid.TryParse(id, out var g) ? Tenders.FirstOrDefault(p => p.payment_id == g) : null;

        private static string AmountText(decimal v) => v.ToString("0.00", CultureInfo.CurrentCulture);

        private async Task EnterSettlementAsync()
        {
            if (_settle is null)
            {
                var r = await Api.GetOrderSettleOptionsAsync();
                if (r is not { Success: true, Value: { IsError: false } options })
                {
                    Snackbar.Add(r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus), Severity.Error);
                    return;
                }
                _settle = options;
            }
            _mode = PosCtrlMode.Settlement;
            _amount = AmountText(Math.Max(0, Order!.order_rest_brutto));
            await LoadNavAsync();
            await StartIdleWatchAsync();
        }

        private async Task LeaveSettlementAsync()
        {
            _mode = PosCtrlMode.Order;
            await LoadNavAsync();
            await StartIdleWatchAsync();
        }

        /// <summary>A tender tapped: the amount typed (or the button's own) is paid with it. More than
        /// is due goes as change or cashback where the tender gives it, else as a tip where the
        /// order takes one.</summary>
        private async Task PayAsync(Payment_Api tender, string? fixedAmount)
        {
            var o = Order!;
            if (tender.payment_id == _settle?.zapper_tender?.payment_id && o.order_zapper_active)
            {
                await DialogService.ShowAsync<PosZapperQrDialog>("Zapper", new DialogParameters<PosZapperQrDialog>
                {
                    { x => x.OrderId, o.order_id },
                    { x => x.Amount, o.order_rest_brutto },
                }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
                return;
            }
            var typed = fixedAmount ?? _amount;
            if (PosAmounts.Strict(typed) is not { } amount)
            {
                Snackbar.Add($"\"{typed}\" is not an amount: type it with at most two decimals.", Severity.Warning);
                return;
            }
            var tip = 0m;
            var rest = o.order_rest_brutto;
            if (rest > 0 && amount > rest && !PosSettleRules.TenderAllowsCashback(o, tender))
            {
                if (!PosSettleRules.TipAllowed(o))
                {
                    Snackbar.Add($"{tender.payment_name} cannot take more than the {rest:N2} due.", Severity.Warning);
                    return;
                }
                if (await PosDialogs.ConfirmAsync(DialogService, Till, tender.payment_name,
                        $"{amount - rest:N2} above the {rest:N2} due: is it a tip?", "Tip", "Cancel") != true)
                    return;
                (amount, tip) = (rest, amount - rest);
            }
            var pay = await RunOpAsync($"pay:{tender.payment_id:N}:{amount}:{tip}", new OrderOpCommand_Api
            {
                Op = OrderOpNames.AddPayment,
                AddPayment = new AddPaymentArgs_Api { payment_id = tender.payment_id, amount_brutto = amount, tip_brutto = tip },
            });
            if (pay.Landed) _amount = AmountText(Math.Max(0, Order!.order_rest_brutto));
        }

        /// <summary>FINALIZE: an earlier payment whose answer was lost is checked first, the settle
        /// question asked, items not yet sent sent (or left, as the cashier says), and the order
        /// closed. The desk's next order opens after it, or the floor.</summary>
        private async Task FinalizeAsync()
        {
            var id = OrderId;
            if (Runner.HasUnknownMoney(id) && await Runner.ReconcileAsync(id) is null)
            {
                Snackbar.Add(PosOpNotice.BlockedText, Severity.Error);
                return;
            }
            var o = Order!;
            if (_settle?.confirm_before_settle != false
                && await PosDialogs.ConfirmAsync(DialogService, Till, "Finalize", PosSettleRules.ConfirmText(o), "Yes", "No") != true)
                return;
            var unsent = false;
            if (PosLeaveRules.NeedsKitchenSend(o))
            {
                var send = await PosDialogs.ConfirmAsync(DialogService, Till, "Finalize",
                    "Some items were not sent to the kitchen. Send them now?", "Send", "Don't send", "Cancel");
                if (send is null) return;
                if (send == true && !(await SendAsync(again: false)).Landed) return;
                unsent = send == false;
            }
            var done = await RunOpAsync("finalize", new OrderOpCommand_Api
            {
                Op = OrderOpNames.FinalizeOrder,
                FinalizeOrder = new FinalizeOrderArgs_Api { allow_finalize_unsent = unsent },
            });
            if (!done.Landed) return;
            Snackbar.Add($"Order #{o.order_nr} is settled.", Severity.Success);
            await StopIdleWatchAsync();
            await LoadPendingAsync();
            var next = PosNextOrder.Remaining(_pending, o.order_desk_id, id);
            Nav.NavigateTo(next.Count > 0 ? $"pos/order/{next[0].order_id}" : "pos/restaurant");
        }
    }
}
