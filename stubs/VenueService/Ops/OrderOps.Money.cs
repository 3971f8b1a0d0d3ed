// Stand-in for the venue POS service (see Program.cs). Order ops on money and whole orders: payments, closing, voiding, splitting, printing.
using JalsaLix.ApiContracts;
using E = JalsaLix.ApiContracts.OrderOpErrors;

namespace VenueService;

public static partial class OrderOps
{
    private static Payment_Api Tender(OrderCtx ctx, Guid id)
        => ctx.Store.Table<Payment_Api>().Find(id) is Payment_Api { payment_is_active: true } p ? p : throw OrderCtx.Fail("There is no such payment type.");

    /// <summary>
    /// A payment of <paramref name="amount"/> against what is still due. Cash tendered above it
    /// gives change; a tender that allows cashback pays the excess out as cashback; any other
    /// tender may not take more than is due. On a refund the amounts go out.
    /// </summary>
    private static VenuePayment NewPayment(OrderCtx ctx, decimal rest, Payment_Api tender, decimal amount, decimal tip, Guid? customer)
    {
        if (amount < 0 || tip < 0) throw OrderCtx.Fail("Amounts are entered without a sign.");
        if (amount == 0 && tip == 0) throw OrderCtx.Fail("Enter an amount.");
        if (tender.payment_max_amount is { } max && amount > max) throw OrderCtx.Fail($"{tender.payment_name} takes at most {VenueStore.Amount(max)}.");
        if (tender.payment_min_amount is { } min && amount < min) throw OrderCtx.Fail($"{tender.payment_name} takes at least {VenueStore.Amount(min)}.");
        var refund = rest < 0;
        var due = Math.Abs(rest);
        if (due == 0 && amount > 0) throw OrderCtx.Fail("Nothing is due on this order.");
        var p = new VenuePayment
        {
            Id = Guid.NewGuid(), PaymentId = tender.payment_id, Name = tender.payment_name, IsCash = tender.payment_type == 0,
            Created = VenueStore.Now, UserId = ctx.Actor.user_id, UserName = ctx.Actor.user_name, CustomerId = customer,
            Base = Math.Min(amount, due), Tip = VenueStore.Money(tip),
        };
        var excess = amount - due;
        if (excess > 0)
        {
            if (refund) throw OrderCtx.Fail($"Only {VenueStore.Amount(due)} is to be paid back.");
            if (p.IsCash) p.Change = excess;
            else if (tender.payment_allow_cashback) p.Cashback = excess;
            else throw OrderCtx.Fail($"{tender.payment_name} cannot take more than the {VenueStore.Amount(due)} due.");
        }
        if (refund) p.Base = -p.Base;
        return p;
    }

    private static void AddPayment(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.AddPayment ?? throw OrderCtx.Fail("Which payment?");
        var o = ctx.Need;
        var p = NewPayment(ctx, ctx.Store.TotalsOf(o).Rest, Tender(ctx, a.payment_id), a.amount_brutto, a.tip_brutto, a.customer_id);
        ctx.Store.Book(p, ctx.CrId);
        o.Payments.Add(p);
        if (p.Change > 0) ctx.Notices.Add($"Change: {VenueStore.Amount(p.Change)}");
        if (p.Cashback > 0) ctx.Notices.Add($"Cashback: {VenueStore.Amount(p.Cashback)}");
        o.Touch();
    }

    private static VenuePayment LivePayment(VenueOrder o, Guid rpId)
        => o.Payments.FirstOrDefault(p => p.Id == rpId && !p.Voided) ?? throw new OpRefusal(E.PAYMENT_LINE_NOT_EDITABLE, "That payment is no longer on the order.");

    private static void EditPayment(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.EditPayment ?? throw OrderCtx.Fail("Which payment?");
        var o = ctx.Need;
        var old = LivePayment(o, a.rp_id);
        var rest = ctx.Store.TotalsOf(o).Rest + old.Base;
        var p = NewPayment(ctx, rest, Tender(ctx, old.PaymentId), a.amount_brutto, a.tip_brutto, old.CustomerId);
        (old.Base, old.Tip, old.Cashback, old.Change) = (p.Base, p.Tip, p.Cashback, p.Change);
        o.Touch();
    }

    private static void VoidPayment(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        LivePayment(o, cmd.VoidPayment?.rp_id ?? Guid.Empty).Voided = true;
        o.Touch();
    }

    /// <summary>Swaps tenders, also on a closed order: what is left must still pay the order exactly.</summary>
    private static void ChangePayments(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.ChangePayments ?? new ChangePaymentsArgs_Api();
        var o = ctx.Need;
        OnShift(ctx, ctx.Actor, a.allow_clock_in);
        var voids = (a.void_rp_ids ?? []).Select(id => LivePayment(o, id)).ToList();
        var t = ctx.Store.TotalsOf(o);
        var rest = t.Rest + voids.Sum(v => v.Base);
        var adds = new List<VenuePayment>();
        foreach (var add in a.adds ?? [])
        {
            var p = NewPayment(ctx, rest, Tender(ctx, add.payment_id), add.amount_brutto, add.tip_brutto, null);
            rest -= p.Base;
            adds.Add(p);
        }
        if (!o.IsOpen && rest != 0) throw OrderCtx.Fail($"The payments must add up to {VenueStore.Amount(t.Due)}.");
        foreach (var v in voids) v.Voided = true;
        foreach (var p in adds)
        {
            ctx.Store.Book(p, ctx.CrId);
            o.Payments.Add(p);
        }
        o.PaymentChanged = VenueStore.Now;
        o.PaymentChangeQty++;
        if (!o.IsOpen && !a.skip_print) PrintReceipt(ctx, o, "RECEIPT (payments changed)");
        o.Touch();
    }

    private static void PrintReceipt(OrderCtx ctx, VenueOrder o, string heading)
    {
        ctx.Store.Print(PrintJob.Receipt, $"Receipt {o.Number}", ctx.Store.ReceiptText(o, heading), ctx.Caller, ctx.Req.ActingCrId, o, ctx.OpId);
        o.Printed ??= VenueStore.Now;
        o.PrintQty++;
    }

    /// <summary>Closes a paid order (with items never sent only when the cashier allows it); the receipt prints unless skipped.</summary>
    private static void FinalizeOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.FinalizeOrder ?? new FinalizeOrderArgs_Api();
        var o = ctx.Need;
        OnShift(ctx, ctx.Actor, a.allow_clock_in);
        if (!o.Live.Any()) throw OrderCtx.Fail("The order is empty: cancel it instead.");
        var t = ctx.Store.TotalsOf(o);
        if (t.Rest != 0) throw OrderCtx.Fail(t.Rest > 0 ? $"{VenueStore.Amount(t.Rest)} is still due." : $"{VenueStore.Amount(-t.Rest)} is still to be paid back.");
        if (o.Live.Any(l => !l.Sent) && !a.allow_finalize_unsent) throw OrderCtx.Fail("Some items were not sent to the kitchen yet.");
        o.Status = OrderCodes.Finished;
        o.Finalized = VenueStore.Now;
        o.ClosedCrNr = ctx.CrNr;
        o.ClaimSession = null;
        if (!a.skip_print) PrintReceipt(ctx, o, o.IsRefund ? "REFUND" : "TAX INVOICE");
        o.Touch();
    }

    private static void VoidOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.VoidOrder ?? new VoidOrderArgs_Api();
        var o = ctx.Need;
        if (o.LivePayments.Any()) throw new OpRefusal(E.PAYMENT_LINE_NOT_EDITABLE, "Payments were taken: void them first.");
        var sent = o.Live.Where(l => l.Sent && !l.IsModifier).ToList();
        if (sent.Count > 0) CheckReason(ctx, a.delete_code_id, a.comment);
        foreach (var l in o.Live.Where(l => !l.IsModifier).ToList()) VoidLine(ctx, o, l, a.delete_code_id, a.comment);
        if (sent.Count > 0) Ticket(ctx, o, sent, "void");
        o.Status = sent.Count > 0 ? OrderCodes.Voided : OrderCodes.Deleted;
        o.DeleteCodeId = a.delete_code_id;
        o.VoidComment = Text(a.comment);
        o.VoidedBy = ctx.Approver?.user_name ?? ctx.Actor.user_name;
        o.Finalized = VenueStore.Now;
        o.ClaimSession = null;
        o.Touch();
    }

    private static void PrintGuestCheck(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        ctx.Store.Print(PrintJob.GuestCheck, $"Guest check {o.Number}", ctx.Store.ReceiptText(o, "GUEST CHECK - NOT A RECEIPT"), ctx.Caller, ctx.Req.ActingCrId, o, ctx.OpId);
        o.Printed ??= VenueStore.Now;
        o.PrintQty++;
        o.Touch(content: false);
    }

    private static void PrintReceiptCopy(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var o = ctx.Need;
        if (o.Status != OrderCodes.Finished) throw OrderCtx.Fail($"Order {o.Number} is not closed: print a guest check instead.");
        ctx.Store.Print(PrintJob.Receipt, $"Copy {o.Number}", ctx.Store.ReceiptText(o, "COPY"), ctx.Caller, ctx.Req.ActingCrId, o, ctx.OpId);
        o.CopiesQty++;
        o.Touch(content: false);
    }

    // ---------- Copying, splitting and moving items between orders ----------

    /// <summary>Copies of the live lines of <paramref name="from"/> (modifiers under their new parents), unsent and priced for <paramref name="to"/>.</summary>
    private static void CopyLines(OrderCtx ctx, VenueOrder from, VenueOrder to)
    {
        var map = new Dictionary<Guid, Guid>();
        var copies = new List<VenueLine>();
        foreach (var l in from.Live.OrderBy(l => l.IsModifier).ThenBy(l => l.DisplayWeight))
        {
            var c = CopyOf(l, l.Qty);
            map[l.Id] = c.Id;
            if (l.ParentId is { } p) c.ParentId = map.GetValueOrDefault(p);
            c.RingUpUserId = ctx.Actor.user_id;
            c.RingUpUserName = ctx.Actor.user_name;
            c.Created = VenueStore.Now;
            Reprice(ctx, to, c, to.PriceLevelId);
            copies.Add(c);
        }
        if (copies.Count == 0) throw OrderCtx.Fail($"Order {from.Number} has no items to copy.");
        TakeStock(ctx, copies.Select(c => (ctx.Store.Article(c.ArticleId)!, (decimal)c.Qty)).Where(x => x.Item1 is not null), false);
        var start = to.Lines.Select(l => l.DisplayWeight).DefaultIfEmpty(-1).Max() + 1;
        foreach (var c in copies) c.DisplayWeight += start;
        to.Lines.AddRange(copies);
        Renumber(to);
    }

    private static void ReorderFromReceipt(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var source = ctx.Store.Order(cmd.ReorderFromReceipt?.source_receipt_id ?? Guid.Empty) ?? throw OrderCtx.Fail("There is no such receipt.");
        CopyLines(ctx, source, ctx.Need);
        ctx.Need.Touch();
    }

    /// <summary>A new order (the request's ReceiptId) holding the items of an earlier one, at its place.</summary>
    private static void ReorderAsNewOrder(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.ReorderAsNewOrder ?? throw OrderCtx.Fail("Which receipt?");
        var source = ctx.Store.Order(a.source_receipt_id) ?? throw OrderCtx.Fail("There is no such receipt.");
        OnShift(ctx, ctx.Actor, a.allow_clock_in);
        int? table = null;
        try { table = TableOf(ctx, source.TableNr); } catch (OpRefusal) { }
        var o = NewOrder(ctx, ctx.Req.ReceiptId, ctx.Actor, source.PriceLevelId, table, source.Tag ?? (table is null ? $"Reorder {source.Number}" : null), source.Guests);
        o.SourceReceiptId = source.Id;
        o.CustomerId = source.CustomerId;
        ctx.Order = o;
        CopyLines(ctx, source, o);
        o.Touch();
    }

    /// <summary>Moves lines (with their modifiers) to another order, a part of a line splitting it.</summary>
    private static void MoveLines(OrderCtx ctx, VenueOrder from, VenueOrder to, IEnumerable<(Guid Id, decimal? Measure)> items)
    {
        foreach (var (id, measure) in items)
        {
            var l = from.Lines.FirstOrDefault(x => x.Id == id && !x.Voided && !x.IsModifier) ?? throw OrderCtx.Fail("An item is no longer on the order: reload it.");
            var family = from.Lines.Where(x => x.ParentId == l.Id).ToList();
            if (measure is { } m && m < (l.IsScale ? l.Measure : l.Qty))
            {
                if (m <= 0 || !l.IsScale && m != Math.Floor(m)) throw OrderCtx.Fail("Split a whole number of items.");
                var part = CopyOf(l, l.IsScale ? 1 : (int)m);
                (part.Sent, part.SentUnix, part.Measure) = (l.Sent, l.SentUnix, l.IsScale ? m : (int)m);
                if (l.IsScale) l.Measure -= m; else { l.Qty -= (int)m; l.Measure = l.Qty; }
                to.Lines.Add(part);
                foreach (var f in family)
                {
                    var fm = CopyOf(f, part.Qty);
                    (fm.ParentId, fm.Sent, fm.SentUnix) = (part.Id, f.Sent, f.SentUnix);
                    if (!l.IsScale) f.Qty = l.Qty;
                    to.Lines.Add(fm);
                }
            }
            else
            {
                from.Lines.Remove(l);
                from.Lines.RemoveAll(family.Contains);
                to.Lines.Add(l);
                to.Lines.AddRange(family);
            }
        }
        Renumber(from);
        Renumber(to);
        from.Touch();
        to.Touch();
    }

    private static void CheckStamps(OrderCtx ctx, List<ReceiptStampArgs_Api>? stamps)
    {
        foreach (var s in stamps ?? [])
            if (ctx.Store.Order(s.receipt_id) is { } o && o.Stamp != s.stamp && o.ContentStamp != s.content_stamp)
                throw new OpRefusal(E.STATE_CHANGED, $"Order {o.Number} was changed elsewhere: it has been reloaded.");
    }

    /// <summary>
    /// Splits the bill into legs: leg 0 is this order, each further leg an order of its own (a new
    /// tab at the same place when it has no receipt yet). Removed items are voided.
    /// </summary>
    private static void SplitCheck(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.SplitCheck ?? throw OrderCtx.Fail("How should the bill be split?");
        var o = ctx.Need;
        if (a.legs is not { Count: > 1 }) throw OrderCtx.Fail("A split needs at least two bills.");
        if (o.LivePayments.Any()) throw OrderCtx.Fail("Payments were taken: void them before splitting.");
        CheckStamps(ctx, a.expected_stamps);
        var split = o.SplitNr ?? Guid.NewGuid();
        o.SplitNr = split;
        o.GuestNr = 1;
        for (var i = 1; i < a.legs.Count; i++)
        {
            var leg = a.legs[i];
            var target = leg.receipt_id is { } rid
                ? ctx.Store.Order(rid) ?? throw OrderCtx.Fail("A bill of the split is no longer there.")
                : NewOrder(ctx, Guid.NewGuid(), UserNamed(ctx, o.UserId), o.PriceLevelId, o.TableNr, o.Tag, 1);
            target.SplitNr = split;
            target.GuestNr = i + 1;
            target.ServeType = o.ServeType;
            target.CustomerId ??= o.CustomerId;
            MoveLines(ctx, o, target, (leg.items ?? []).Select(x => (x.item_id, x.measure)));
            if (leg.seat_nr is { } seat) foreach (var l in target.Lines) l.Seat = seat;
        }
        foreach (var id in a.removed_item_ids ?? [])
            if (o.Lines.FirstOrDefault(l => l.Id == id && !l.Voided) is { } l) VoidLine(ctx, o, l, null, "Removed at split");
        o.Touch();
    }

    /// <summary>Moves items to another order: a named one, a new one on a table, or a new walk-up tab.</summary>
    private static void TransferItems(OrderCtx ctx, OrderOpCommand_Api cmd)
    {
        var a = cmd.TransferItems ?? throw OrderCtx.Fail("Where to?");
        var o = ctx.Need;
        CheckStamps(ctx, a.expected_stamps);
        var owner = a.target_user_id is { } uid ? UserNamed(ctx, uid) : ctx.Actor;
        OnShift(ctx, owner, a.allow_clock_in);
        VenueOrder target;
        if (a.target_receipt_id is { } rid)
        {
            target = ctx.Store.Order(rid) ?? throw OrderCtx.Fail("The order to move to is no longer there.");
            if (!target.IsOpen) throw new OpRefusal(E.RECEIPT_NOT_PENDING, $"Order {target.Number} is closed.");
            if (ctx.Store.ClaimedByOther(target, ctx.Caller) is { } holder) throw new OpRefusal(E.RECEIPT_BUSY, $"Order {target.Number} is open on another till ({holder}).");
        }
        else
        {
            var table = TableOf(ctx, a.new_table_nr);
            if (table is not null && a.new_table_guests is null && ctx.Store.Orders.Any(x => x.IsOpen && x.TableNr == table && x.Id != o.Id))
                throw new OpRefusal(E.TABLE_OCCUPIED, $"{ctx.Store.Desk(table)?.desk_descr} has an open order: move to it, or open a new one with its guests.");
            if (table is null && Text(a.new_tab_name) is null) throw OrderCtx.Fail("Name the tab to move to.");
            target = NewOrder(ctx, Guid.NewGuid(), owner, o.PriceLevelId, table, table is null ? a.new_tab_name : null, a.new_table_guests);
        }
        if (target.Id == o.Id) throw OrderCtx.Fail("The items are already on this order.");
        MoveLines(ctx, o, target, (a.item_ids ?? []).Select(id => (id, (decimal?)null)));
        ctx.Notices.Add($"Moved to order {target.Number} ({ctx.Store.PlaceOf(target)}).");
    }
}
