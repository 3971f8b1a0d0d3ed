// Stand-in for the venue POS service (see Program.cs). POST {base}/order-op: the batch engine, its checks and the order reads.
using System.Reflection;
using JalsaLix.ApiContracts;
using E = JalsaLix.ApiContracts.OrderOpErrors;
using N = JalsaLix.ApiContracts.OrderOpNames;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>A business refusal inside a batch: its OrderOpErrors code and the text the till shows.</summary>
public sealed class OpRefusal(string code, string message, OpenInput_Api? input = null) : Exception(message)
{
    public string Code { get; } = code;
    public OpenInput_Api? Input { get; } = input;
}

/// <summary>One batch as the op handlers see it.</summary>
public sealed class OrderCtx(OpCall call, OrderOpsRequest_Api req, VenueUser actor)
{
    public OpCall Call { get; } = call;
    public VenueStore Store => Call.Store;
    public Caller Caller => Call.Caller!;
    public OrderOpsRequest_Api Req { get; } = req;
    /// <summary>The cashier acting: the signed-in operator.</summary>
    public VenueUser Actor { get; } = actor;
    /// <summary>Who approved the batch when the actor could not alone.</summary>
    public VenueUser? Approver { get; set; }
    public VenueOrder? Order { get; set; }
    public Guid OpId { get; set; }
    public List<string> Notices { get; } = [];
    public Guid? CrId => Store.TillOf(Caller, Req.ActingCrId)?.terminal_id ?? Store.TillOf(Caller)?.terminal_id;
    public int? CrNr => Store.TillOf(Caller, Req.ActingCrId)?.terminal_nr ?? Store.TillOf(Caller)?.terminal_nr;

    public VenueOrder Need => Order ?? throw new OpRefusal(E.RECEIPT_NOT_FOUND, "There is no such order.");

    public static OpRefusal Fail(string message, string code = E.VALIDATION) => new(code, message);
}

/// <summary>
/// The order-op channel: one POST carries a batch of ops on one order. The batch is checked
/// first (the caller signed in as an operator, the order not held open elsewhere, the stamps the
/// till saw, a manager's approval where an op needs one); then each op runs in turn. An op that
/// is refused stops the batch (the ops after it are NOT_EXECUTED; the ones before it stay done).
/// An op id already applied is answered REPLAYED and not run again.
/// </summary>
public static partial class OrderOps
{
    private delegate void Handler(OrderCtx ctx, OrderOpCommand_Api cmd);

    private static readonly Dictionary<string, Handler> Handlers = new()
    {
        [N.OpenOrder] = OpenOrder, [N.ClaimOrder] = ClaimOrder, [N.CancelOrder] = CancelOrder,
        [N.AddItems] = AddItems, [N.VoidItems] = VoidItems, [N.ChangeItemQty] = ChangeItemQty,
        [N.SendToKitchen] = (c, _) => SendToKitchen(c, false), [N.ResendToKitchen] = (c, _) => SendToKitchen(c, true),
        [N.FinalizeOrder] = FinalizeOrder, [N.AddPayment] = AddPayment, [N.EditPayment] = EditPayment,
        [N.VoidPayment] = VoidPayment, [N.ChangePayments] = ChangePayments, [N.SetOrderState] = SetOrderState,
        [N.SetCheckDiscount] = SetCheckDiscount, [N.SetItemDiscount] = SetItemDiscount, [N.SetCheckTip] = SetCheckTip,
        [N.AddFreeModifier] = AddFreeModifier, [N.RemoveFreeModifiers] = RemoveFreeModifiers,
        [N.EditItemModifiers] = EditItemModifiers, [N.SetOrderTag] = (c, o) => { c.Need.Tag = Text(o.SetOrderTag?.tag); c.Need.Touch(); },
        [N.SetItemTag] = (c, o) => EachItem(c, o.SetItemTag?.item_ids, l => l.Tag = Text(o.SetItemTag!.tag)),
        [N.ReorderItems] = ReorderItems,
        [N.SetItemTakeaway] = (c, o) => EachItem(c, o.SetItemTakeaway?.item_ids, l => l.Takeaway = o.SetItemTakeaway!.takeaway),
        [N.SetOrderPriceLevel] = SetOrderPriceLevel, [N.SetItemPriceLevel] = SetItemPriceLevel, [N.SetGuestQty] = SetGuestQty,
        [N.SetHold] = SetHold, [N.SetServiceCharge] = SetServiceCharge, [N.EditItemPrice] = EditItemPrice,
        [N.SetCustomer] = SetCustomer, [N.SetDeliveryDetail] = SetDeliveryDetail, [N.VoidOrder] = VoidOrder,
        [N.AddKitchenNote] = AddKitchenNote, [N.ReorderFromReceipt] = ReorderFromReceipt, [N.AddLabels] = AddLabels,
        [N.MoveOrder] = MoveOrder, [N.TransferOrder] = TransferOrder, [N.ReorderAsNewOrder] = ReorderAsNewOrder,
        [N.SplitCheck] = SplitCheck, [N.TransferItems] = TransferItems, [N.PrintGuestCheck] = PrintGuestCheck,
        [N.ActivateOrder] = ActivateOrder, [N.PrintReceiptCopy] = PrintReceiptCopy,
        [N.SetItemSeat] = (c, o) => EachItem(c, o.SetItemSeat?.item_ids, l => l.Seat = o.SetItemSeat!.seat_nr),
        [N.SetOrderRefund] = SetOrderRefund,
    };

    /// <summary>Every op this service knows, CheckGate included: the till then checks at tap time.</summary>
    public static readonly List<string> Names = typeof(N).GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()!).ToList();

    /// <summary>Ops that make a new order under the request's ReceiptId.</summary>
    private static readonly HashSet<string> Creating = [N.OpenOrder, N.ReorderAsNewOrder];

    /// <summary>Ops allowed on an order that is no longer open.</summary>
    private static readonly HashSet<string> OnClosed = [N.ClaimOrder, N.SetOrderState, N.PrintReceiptCopy, N.ChangePayments, N.PrintGuestCheck, N.CheckGate];

    public static void Map(OpRegistry ops)
    {
        ops.Add("order-op", Run, R.Pos);
        ops.Add("GetOrder", GetOrder);
        ops.Add("LearnOrderOps", _ => Reply.Ok(new OrderOpsInfo_Api { ops = Names }));
    }

    private static Reply GetOrder(OpCall call)
    {
        var req = call.Body<GetOrderRequest_Api>();
        var o = call.Store.Order(req.Id);
        return o is null
            ? Reply.Error(new OrderOpsResponse_Api { Code = E.RECEIPT_NOT_FOUND }, "There is no such order.", 404)
            : Reply.Ok(new OrderOpsResponse_Api { Order = call.Store.Snapshot(o, call.Caller), Results = [] });
    }

    private static Reply Run(OpCall call)
    {
        var req = call.Body<OrderOpsRequest_Api>();
        var store = call.Store;
        var ops = req.Ops ?? [];
        var answer = new OrderOpsResponse_Api { Results = [], Notices = [] };
        Reply Refuse(string code, string message, int? level = null)
        {
            answer.Code = code;
            answer.gate_required_level = level;
            if (store.Order(req.ReceiptId) is { } o) answer.Order = store.Snapshot(o, call.Caller);
            answer.Results = ops.Select(op => new OrderOpResult_Api { OpId = op.OpId, Status = OrderOpStatus.NOT_EXECUTED }).ToList();
            return Reply.Error(answer, message);
        }
        if (ops.Count == 0) return Refuse(E.VALIDATION, "The request carries no ops.");
        if (ops.FirstOrDefault(o => o.Op is null || !Handlers.ContainsKey(o.Op) && o.Op != N.CheckGate) is { } unknown)
        {
            answer.SupportedOps = Names;
            return Refuse(E.UNKNOWN_OP, $"This service does not know the op \"{unknown.Op}\".");
        }
        if (store.UserOf(call.Caller!) is not { } actor) return Refuse(E.OPERATOR_REQUIRED, "Sign in with your own PIN first.");
        var ctx = new OrderCtx(call, req, actor) { Order = store.Order(req.ReceiptId) };

        if (ops.Count == 1 && ops[0].Op == N.CheckGate) return CheckGate(ctx, ops[0], answer);

        var fresh = ops.Where(o => !store.Replies.ContainsKey(o.OpId)).ToList();
        if (fresh.Count > 0)
        {
            if (ctx.Order is null && !Creating.Contains(fresh[0].Op)) return Refuse(E.RECEIPT_NOT_FOUND, "There is no such order.");
            if (ctx.Order is { } order)
            {
                var forced = fresh.Any(o => o.Op == N.ClaimOrder && o.ClaimOrder?.force == true);
                if (!forced && store.ClaimedByOther(order, call.Caller) is { } holder)
                    return Refuse(E.RECEIPT_BUSY, $"The order is open on another till ({holder}).");
                if (!order.IsOpen && fresh.FirstOrDefault(o => !OnClosed.Contains(o.Op) && !Creating.Contains(o.Op)) is { } closedOp)
                    return Refuse(E.RECEIPT_NOT_PENDING, $"Order {order.Number} is {OrderCodes.StatusName(order.Status).ToLowerInvariant()}: it cannot be changed ({closedOp.Op}).");
                if (req.Expect is { ExpectedStamp: { } stamp } expect && stamp != order.Stamp
                    && expect.ExpectedContentStamp != order.ContentStamp)
                    return Refuse(E.STATE_CHANGED, $"Order {order.Number} was changed elsewhere: it has been reloaded.");
            }
            // The strictest need of the batch decides; one approval covers the batch.
            var need = fresh.Select(o => NeedOf(ctx, o)).OfType<Need>()
                .OrderBy(n => store.Rank(ApprovalOps.ProfileFor(store, n))).FirstOrDefault();
            if (need is not null)
            {
                var subject = $"{req.ReceiptId}:{string.Join(",", fresh.Select(o => o.Op))}";
                var a = ApprovalOps.Check(call, need, req.OverridePin, req.RequestRemoteAuth, req.AuthRequestId, subject, ctx.Order);
                switch (a.Verdict)
                {
                    case Verdict.NeedsApproval:
                    case Verdict.NotAllowed:
                        return Refuse(E.PERMISSION, a.Message, a.Level);
                    case Verdict.WrongPin:
                    case Verdict.Denied:
                        return Refuse(E.OVERRIDE_DENIED, a.Message, a.Level);
                    case Verdict.Pending:
                        answer.AuthRequestId = a.Request!.Id;
                        answer.AuthExpiresInSec = a.Request.ExpiresIn;
                        return Refuse(E.AUTH_PENDING, a.Message, a.Level);
                }
                ctx.Approver = a.By;
                answer.override_accepted = a.By is not null && !string.IsNullOrWhiteSpace(req.OverridePin) && req.AuthRequestId is null;
            }
        }

        string? failCode = null, failMessage = null;
        foreach (var op in ops)
        {
            if (failCode is not null)
            {
                answer.Results.Add(new OrderOpResult_Api { OpId = op.OpId, Status = OrderOpStatus.NOT_EXECUTED });
                continue;
            }
            if (store.Replies.TryGetValue(op.OpId, out var done))
            {
                if (done is Guid orderId) ctx.Order ??= store.Order(orderId);
                answer.Results.Add(new OrderOpResult_Api { OpId = op.OpId, Status = OrderOpStatus.REPLAYED });
                continue;
            }
            try
            {
                ctx.OpId = op.OpId;
                Handlers[op.Op](ctx, op);
                store.Replies[op.OpId] = ctx.Order?.Id ?? req.ReceiptId;
                answer.Results.Add(new OrderOpResult_Api { OpId = op.OpId, Status = OrderOpStatus.OK });
                store.Log(call.Caller, op.Op, ctx.Order?.Number, ctx.Approver is { } by ? $"approved by {by.user_name}" : null, ctx.Order, ctx.Approver?.user_name);
            }
            catch (OpRefusal refusal)
            {
                failCode = refusal.Code;
                failMessage = refusal.Message;
                answer.OpenInput = refusal.Input!;
                answer.Results.Add(new OrderOpResult_Api { OpId = op.OpId, Status = OrderOpStatus.FAILED, Error = refusal.Message });
            }
        }
        if (ctx.Order is { } after)
        {
            // Working on an order one holds keeps the hold alive.
            if (after.ClaimSession == call.Caller!.SessionId) after.ClaimUnix = Wire.NowUnix;
            answer.Order = store.Snapshot(after, call.Caller);
        }
        answer.Notices = ctx.Notices;
        if (failCode is null) return Reply.Ok(answer);
        answer.Code = failCode;
        return Reply.Error(answer, failMessage!);
    }

    /// <summary>Whether a command may run, decided as a batch of it would be, without running it.</summary>
    private static Reply CheckGate(OrderCtx ctx, OrderOpCommand_Api gate, OrderOpsResponse_Api answer)
    {
        var cmd = gate.CheckGate?.command;
        answer.Results = [new OrderOpResult_Api { OpId = gate.OpId, Status = OrderOpStatus.OK }];
        if (cmd?.Op is null || !Handlers.ContainsKey(cmd.Op))
        {
            answer.SupportedOps = Names;
            answer.Code = E.UNKNOWN_OP;
            return Reply.Error(answer, $"This service does not know the op \"{cmd?.Op}\".");
        }
        if (ctx.Order is { } o) answer.Order = ctx.Store.Snapshot(o, ctx.Caller);
        if (NeedOf(ctx, cmd) is not { } need) return Reply.Ok(answer);
        var a = ApprovalOps.Check(ctx.Call, need, ctx.Req.OverridePin);
        answer.gate_required_level = a.Level;
        switch (a.Verdict)
        {
            case Verdict.Allowed:
                answer.override_accepted = a.By is not null;
                return Reply.Ok(answer);
            case Verdict.WrongPin:
                answer.Code = E.OVERRIDE_DENIED;
                return Reply.Error(answer, a.Message);
            default:
                answer.Code = E.PERMISSION;
                return Reply.Error(answer, a.Message);
        }
    }

    /// <summary>What an op needs beyond the actor's own rights; null when anyone at the till may run it.</summary>
    private static Need? NeedOf(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var store = ctx.Store;
        var o = ctx.Order;
        Need Authorize(string what) => new(R.Authorize, what);
        Need? DiscountNeed(Guid id) => store.Table<Discount_Api>().Find(id) is Discount_Api { discount_secprofile_id: { } p } d
            ? new Need(R.Authorize, $"give the discount {d.discount_name}", p) : null;
        var own = cmd.Op switch
        {
            N.VoidItems when o is not null && (cmd.VoidItems?.item_ids ?? []).Any(id => o.Lines.Any(l => l.Id == id && l.Sent))
                => Authorize("void items already sent to the kitchen"),
            N.VoidOrder when o is not null && (o.Live.Any(l => l.Sent) || o.LivePayments.Any()) => Authorize("void this order"),
            N.VoidPayment => Authorize("void a payment"),
            N.ChangePayments => Authorize("change the payments of an order"),
            N.EditItemPrice => Authorize("change a price"),
            N.SetOrderRefund => Authorize("make a refund"),
            N.PrintReceiptCopy => Authorize("print a copy of a receipt"),
            N.SetCheckDiscount when cmd.SetCheckDiscount is { discount_id: var d } && d != Guid.Empty => DiscountNeed(d),
            N.SetItemDiscount when cmd.SetItemDiscount is { discount_id: var d } && d != Guid.Empty => DiscountNeed(d),
            N.AddPayment when cmd.AddPayment is { } p && store.Table<Payment_Api>().Find(p.payment_id) is Payment_Api { payment_secprofile_id: { } prof } pay
                => new Need(R.Authorize, $"take {pay.payment_name}", prof),
            _ => null,
        };
        if (own is not null) return own;
        // Someone else's order: working on it needs the authorise right.
        if (o is not null && o.UserId != ctx.Actor.user_id && !Creating.Contains(cmd.Op) && cmd.Op is not (N.ClaimOrder or N.PrintGuestCheck))
            return Authorize($"work on {o.UserName}'s order");
        return null;
    }

    // ---------- Shared steps ----------

    private static string? Text(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Applies a change to each named live line of the order.</summary>
    private static void EachItem(OrderCtx ctx, List<Guid>? ids, Action<VenueLine> change)
    {
        var o = ctx.Need;
        var lines = Lines(o, ids);
        foreach (var l in lines) change(l);
        o.Touch();
    }

    private static List<VenueLine> Lines(VenueOrder o, List<Guid>? ids)
    {
        if (ids is not { Count: > 0 }) throw OrderCtx.Fail("Pick the items first.");
        return ids.Select(id => o.Lines.FirstOrDefault(l => l.Id == id && !l.Voided)
                                ?? throw OrderCtx.Fail("An item is no longer on the order: reload it.")).ToList();
    }

    /// <summary>
    /// The acting cashier (or the one an order is handed to) must be on shift when the venue asks
    /// for clock-ins; allow_clock_in is their consent to be clocked in now.
    /// </summary>
    private static void OnShift(OrderCtx ctx, VenueUser who, bool allowClockIn)
    {
        var store = ctx.Store;
        if (!store.ClockinRequired) return;
        if (store.OnBreak(who.user_id)) throw new OpRefusal(E.ON_BREAK, $"{who.user_name} is on a break: end the break or clock out first.");
        if (store.OpenShift(who.user_id) is not null) return;
        if (!allowClockIn) throw new OpRefusal(E.NOT_CLOCKED_IN, $"{who.user_name} is not clocked in.");
        store.ClockIn(who);
        ctx.Notices.Add($"{who.user_name} is now clocked in.");
    }

    /// <summary>A table number as orders use it: a table merged into another stands for that one.</summary>
    private static int? TableOf(OrderCtx ctx, int? nr)
    {
        if (nr is not { } n) return null;
        if (ctx.Store.Merges.TryGetValue(n, out var master)) n = master;
        if (ctx.Store.Desk(n) is not { } desk) throw OrderCtx.Fail($"There is no table {n}.");
        if (!desk.desk_is_active) throw OrderCtx.Fail($"{desk.desk_descr} is not in use.");
        return n;
    }

    /// <summary>A new open order in the current EOD, owned by <paramref name="owner"/>.</summary>
    private static VenueOrder NewOrder(OrderCtx ctx, Guid id, VenueUser owner, Guid? priceLevel, int? table, string? tag, int? guests)
    {
        var store = ctx.Store;
        if (id == Guid.Empty) id = Guid.NewGuid();
        if (store.Order(id) is not null) throw OrderCtx.Fail("An order with this id already exists.");
        var pl = store.PriceLevel(priceLevel)
                 ?? store.Table<PriceLevel_Api>().Of<PriceLevel_Api>().Where(p => p.pricelevel_is_active).MinBy(p => p.pricelevel_display_weight)
                 ?? throw OrderCtx.Fail("There is no price level to sell at.");
        var max = int.TryParse(SettingsOps.Value(store, "restaurant", "guestqty_max"), out var m) && m > 0 ? m : int.MaxValue;
        var g = guests ?? (table is null ? 1 : Math.Min(store.Desk(table)?.desk_guests_qty ?? 1, 2));
        if (g < 1 || g > max) throw OrderCtx.Fail($"Guests must be between 1 and {max}.");
        var eod = store.CurrentEod;
        var o = new VenueOrder
        {
            Id = id, EodNr = eod.Nr, EodId = eod.Id, Nr = store.NextOrderNr(eod.Nr), Status = OrderCodes.Pending,
            TableNr = table, Tag = Text(tag), Guests = g, UserId = owner.user_id, UserName = owner.user_name,
            PriceLevelId = pl.pricelevel_id, Created = VenueStore.Now, Modified = VenueStore.Now, CreatedCrNr = ctx.CrNr,
            SessionId = ctx.Caller.SessionId, ClockinId = store.OpenShift(owner.user_id)?.Id,
        };
        o.Number = $"{o.EodNr}:{o.Nr:0000}";
        store.Orders.Add(o);
        return o;
    }

    private static VenueUser UserNamed(OrderCtx ctx, Guid id)
        => ctx.Store.Users.FirstOrDefault(u => u.user_id == id && u.is_active) ?? throw OrderCtx.Fail("There is no such employee.");

    // ---------- Opening, holding, moving ----------

    private static void OpenOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.OpenOrder ?? new OpenOrderArgs_Api();
        OnShift(ctx, ctx.Actor, a.allow_clock_in);
        var o = NewOrder(ctx, ctx.Req.ReceiptId, ctx.Actor, a.pricelevel_id == Guid.Empty ? null : a.pricelevel_id, TableOf(ctx, a.table_nr), a.tag, a.guests);
        o.ServeType = a.receipt_type;
        if (a.customer_id is { } c) ApplyCustomer(ctx, o, c, a.address_id);
        o.ClaimSession = ctx.Caller.SessionId;
        o.ClaimBy = ClaimName(ctx);
        o.ClaimUnix = Wire.NowUnix;
        ctx.Order = o;
    }

    private static string ClaimName(OrderCtx ctx) => ctx.Actor.user_name + (ctx.CrNr is { } nr ? $" on POS #{nr}" : "");

    private static void ClaimOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        if (cmd.ClaimOrder?.release == true)
        {
            if (o.ClaimSession == ctx.Caller.SessionId) o.ClaimSession = null;
        }
        else
        {
            if (cmd.ClaimOrder?.force == true && ctx.Store.ClaimedByOther(o, ctx.Caller) is { } was) ctx.Notices.Add($"Taken over from {was}.");
            o.ClaimSession = ctx.Caller.SessionId;
            o.ClaimBy = ClaimName(ctx);
            o.ClaimUnix = Wire.NowUnix;
        }
        o.Touch(content: false);
    }

    private static void CancelOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        if (o.Live.Any(l => l.Sent) || o.LivePayments.Any())
            throw OrderCtx.Fail("Items were sent or payments taken: void the order instead.");
        ReturnStock(ctx, o.Live);
        o.Status = OrderCodes.Deleted;
        o.ClaimSession = null;
        o.Touch();
    }

    private static void MoveOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.MoveOrder ?? throw OrderCtx.Fail("Where to?");
        var legs = new List<VenueOrder> { ctx.Need };
        legs.AddRange((a.leg_ids ?? []).Where(id => id != ctx.Need.Id).Select(id => ctx.Store.Order(id) ?? throw OrderCtx.Fail("A split leg is no longer there.")));
        int? table = a.to_tab ? null : TableOf(ctx, a.to_table_nr ?? throw OrderCtx.Fail("Pick a table or a tab."));
        foreach (var o in legs)
        {
            o.TableNr = table;
            o.MergedFromTable = null;
            if (a.to_tab) o.Tag = Text(a.to_tab_name) ?? o.Tag;
            o.Touch(content: false);
        }
    }

    private static void TransferOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.TransferOrder ?? throw OrderCtx.Fail("To whom?");
        var o = ctx.Need;
        var to = UserNamed(ctx, a.target_user_id);
        OnShift(ctx, to, a.allow_clock_in);
        ctx.Store.Log(ctx.Caller, "Transfer order", o.Number, $"{o.UserName} to {to.user_name}");
        o.UserId = to.user_id;
        o.UserName = to.user_name;
        o.Touch(content: false);
    }

    private static void ActivateOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        OnShift(ctx, ctx.Actor, cmd.ActivateOrder?.allow_clock_in == true);
        var o = ctx.Need;
        o.Status = OrderCodes.Pending;
        o.Touch(content: false);
    }

    private static void SetGuestQty(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var guests = cmd.SetGuestQty?.guests ?? 0;
        var max = int.TryParse(SettingsOps.Value(ctx.Store, "restaurant", "guestqty_max"), out var m) && m > 0 ? m : int.MaxValue;
        if (guests < 1 || guests > max) throw OrderCtx.Fail($"Guests must be between 1 and {max}.");
        ctx.Need.Guests = guests;
        ctx.Need.Touch();
    }

    private static void SetOrderState(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var value = cmd.SetOrderState?.orderstate_value ?? 0;
        if (value != 0 && !ctx.Store.Table<OrderState_Api>().Of<OrderState_Api>().Any(s => s.orderstate_value == value && s.orderstate_is_active))
            throw OrderCtx.Fail($"There is no order state {value}.");
        ctx.Need.OrderState = value == 0 ? null : value;
        ctx.Need.Touch(content: false);
    }

    private static void SetCustomer(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        if (cmd.SetCustomer?.customer_id is not { } id || id == Guid.Empty)
        {
            o.CustomerId = null;
            o.AddressId = null;
        }
        else ApplyCustomer(ctx, o, id, cmd.SetCustomer.address_id);
        o.Touch();
    }

    private static void ApplyCustomer(OrderCtx ctx, VenueOrder o, Guid customerId, Guid? addressId)
    {
        var c = ctx.Store.Customer(customerId) ?? throw OrderCtx.Fail("There is no such customer.");
        if (!c.customer_is_active) throw OrderCtx.Fail($"{c.customer_name} is not active.");
        o.CustomerId = c.customer_id;
        o.DeliveryName = c.customer_name;
        o.DeliveryMobile = c.customer_tel;
        var address = (c.customer_addresses ?? []).FirstOrDefault(a => a.address_id == addressId);
        if (addressId is not null && address is null) throw OrderCtx.Fail("That address is not one of the customer's.");
        o.AddressId = address?.address_id;
        o.DeliveryAddress = address is null ? null : CustomerOps.AddressLine(address);
    }

    private static void SetDeliveryDetail(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        var text = Text(cmd.SetDeliveryDetail?.text);
        switch (cmd.SetDeliveryDetail?.field)
        {
            case DeliveryField.Address: o.DeliveryAddress = text; break;
            case DeliveryField.Instructions: o.DeliveryInstructions = text; break;
            case DeliveryField.Mobile: o.DeliveryMobile = text; break;
            case DeliveryField.CustomerName: o.DeliveryName = text; break;
            default: throw OrderCtx.Fail("There is no such delivery detail.");
        }
        o.Touch(content: false);
    }
}
