// Stand-in for the venue POS service (see Program.cs). Order lists: receipts, history, open orders, kitchen tickets, settle options.
using System.Globalization;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>The lists of orders the till and the back office browse, read from the orders held.</summary>
public static class OrderListOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetReceipts", GetReceipts);
        ops.Add("GetReceiptDetails", ReceiptDetails);
        ops.Add("GetHistoryOrders", GetHistoryOrders, R.Reports);
        ops.Add("GetPendingOrders", GetPendingOrders);
        ops.Add("GetPendingOrder", c => c.Store.Order(c.Body<EntityByIdRequest_Api>().Id) is { } o
            ? Reply.Ok(new EntityResult_Api<PendingOrder_Api> { Item = c.Store.PendingRow(o, c.Caller!, true) })
            : EntityTables.NotFound<PendingOrder_Api>());
        ops.Add("GetOrderSettleOptions", SettleOptions);
        ops.Add("GetDriverDaySummary", DriverDaySummary);
        ops.Add("GetKitchenTickets", GetKitchenTickets);
    }

    /// <summary>A venue-local range as unix times; a "to" at midnight counts its whole day.</summary>
    public static (ulong? From, ulong? To) Range(VenueStore store, DateTime? from, DateTime? to)
        => (from is { } f ? store.Unix(f) : null,
            to is { } t ? store.Unix(t.TimeOfDay == TimeSpan.Zero ? t.AddDays(1).AddSeconds(-1) : t) : null);

    /// <summary>One receipt read back: its slip as the printer has it, its facts, items and payments.</summary>
    private static Reply ReceiptDetails(OpCall call)
    {
        var store = call.Store;
        if (store.Order(call.Body<ReceiptDetailsRequest_Api>().receipt_id) is not { } o)
            return Reply.Error(new ReceiptDetailsResponse_Api(), "There is no such receipt.", 404);
        string When(ulong? unix) => unix is { } u ? store.Local(u).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : "";
        ReceiptDetailField_Api Field(string label, string? value) => new() { label = label, value = value ?? "" };
        return Reply.Ok(new ReceiptDetailsResponse_Api
        {
            receipt_number = o.Number,
            guest_check_text = o.IsOpen ? store.ReceiptText(o, "GUEST CHECK - NOT A RECEIPT") : null,
            sales_receipt_text = o.IsOpen ? null : store.ReceiptText(o, "COPY"),
            sections = [new() { fields = [Field("Status", OrderCodes.StatusName(o.Status)), Field("Table", store.PlaceOf(o)),
                Field("Employee", o.UserName), Field("Guests", o.Guests.ToString(CultureInfo.InvariantCulture)), Field("EOD", "#" + o.EodNr),
                Field("Opened", When(o.Created)), Field("Finalized", When(o.Finalized)), Field("Total", VenueStore.Amount(store.TotalsOf(o).Due))] }],
            items = o.Lines.OrderBy(l => l.DisplayWeight).Select(l => new ReceiptDetailItem_Api
            {
                display_weight = l.DisplayWeight, type = l.IsModifier ? "Modifier" : "Item", status = l.Voided ? "Voided" : l.Sent ? "Sent" : "New",
                name = l.Name, parent_name = l.ParentId is { } pid ? o.Lines.FirstOrDefault(p => p.Id == pid)?.Name : null,
                modifiers_count = o.Lines.Count(m => m.ParentId == l.Id), qty = l.IsScale ? l.Measure : l.Qty, one_brutto = l.UnitBrutto,
                total_brutto = VenueStore.Gross(o, l), ringup_user = l.RingUpUserName, created = When(l.Created),
                voided = When(l.VoidedAt), voided_by = l.VoidedBy, void_comment = l.VoidComment, discount_brutto = store.LineDiscount(o, l),
            }).ToList(),
            payments = o.Payments.Select(p => new ReceiptDetailPayment_Api
            {
                status = p.Voided ? "Voided" : "Paid", name = p.Name, payment_type = p.IsCash ? "Cash" : "Other", total_brutto = p.Base,
                tip_brutto = p.Tip, cashback_brutto = p.Cashback, created = When(p.Created),
            }).ToList(),
            ktickets = store.KitchenTickets.Where(k => k.OrderId == o.Id).Select(k => Ticket(store, k, o, false, false)).ToList(),
            print_jobs = store.PrintJobs.Where(j => j.OrderId == o.Id).OrderBy(j => j.Created).Select(j => PrintOps.Row(store, j)).ToList(),
        });
    }

    private static Reply GetReceipts(OpCall call)
    {
        var q = call.Body<ReceiptListRequest_Api>();
        var store = call.Store;
        var (from, to) = Range(store, q.FromDate, q.ToDate);
        var eod = q.EodId is { } eid ? store.Eods.FirstOrDefault(e => e.Id == eid) : null;
        var clockin = q.ClockinId is { } cid ? store.Clockins.FirstOrDefault(c => c.Id == cid) : null;
        var cr = q.CrId is { } crId ? store.Table<Terminal_Api>().Find(crId) as Terminal_Api : null;
        var desk = q.DeskId is { } did ? store.Table<Desk_Api>().Find(did) as Desk_Api : null;
        var rows = store.Orders.Where(o =>
        {
            var when = o.Finalized ?? o.Created;
            return (from is null || when >= from) && (to is null || when <= to)
                   && (q.PriceLevelId is null || o.PriceLevelId == q.PriceLevelId)
                   && (q.UserId is null || o.UserId == q.UserId)
                   && (q.EodId is null || o.EodId == q.EodId && eod is not null)
                   && (q.FromEodNr is null || o.EodNr >= q.FromEodNr) && (q.ToEodNr is null || o.EodNr <= q.ToEodNr)
                   && (q.ClockinId is null || clockin is not null && (o.ClockinId == clockin.Id || o.UserId == clockin.UserId
                       && o.Created >= clockin.Started && o.Created <= (clockin.Ended ?? VenueStore.Now)))
                   && (q.CustomerId is null || o.CustomerId == q.CustomerId || q.CustomerIncPayments && o.Payments.Any(p => p.CustomerId == q.CustomerId))
                   && (!q.PurchasesOnly || !o.IsRefund)
                   && (!q.FinishedOnly || o.Status == OrderCodes.Finished)
                   && (q.NumberEodNr is null || o.EodNr == q.NumberEodNr) && (q.NumberNr is null || o.Nr == q.NumberNr)
                   && (q.NumberCrNr is null || o.CreatedCrNr == q.NumberCrNr)
                   && (q.SearchGuid is null || o.Id == q.SearchGuid)
                   && (q.SearchNumber is null || o.Nr == q.SearchNumber)
                   && (q.StatusList is not { Count: > 0 } || q.StatusList.Contains(o.Status))
                   && (q.Type is null || (o.IsRefund ? OrderCodes.Refund : OrderCodes.Purchase) == q.Type)
                   && (q.OrginType is null or 0)
                   && (q.CrId is null || cr is not null && (o.CreatedCrNr == cr.terminal_nr || o.ClosedCrNr == cr.terminal_nr))
                   && (q.DeskId is null || desk is not null && o.TableNr == desk.desk_nr);
        }).Select(store.ReceiptRow);
        var sortBy = string.IsNullOrEmpty(q.SortBy) ? Receipt_Api.SortFields.receipt_created : q.SortBy;
        return Reply.Ok(Listing.Page(rows, null, sortBy, string.IsNullOrEmpty(q.SortBy) || q.SortDesc, q.PageIndex, q.PageSize));
    }

    /// <summary>The orders of one cash-up (money booked to it), clock-in, EOD or login session.</summary>
    private static Reply GetHistoryOrders(OpCall call)
    {
        var q = call.Body<HistoryOrdersRequest_Api>();
        var store = call.Store;
        IEnumerable<VenueOrder> orders;
        if (q.cashup_id is { } cashup) orders = store.PaymentsOf(cashup).Select(x => x.Order).Distinct();
        else if (q.clockin_id is { } cid && store.Clockins.FirstOrDefault(c => c.Id == cid) is { } c)
            orders = store.Orders.Where(o => o.ClockinId == c.Id || o.UserId == c.UserId && o.Created >= c.Started && o.Created <= (c.Ended ?? VenueStore.Now));
        else if (q.eod_id is { } eid) orders = store.Orders.Where(o => o.EodId == eid);
        else if (q.session_id is { } sid) orders = store.Orders.Where(o => o.SessionId == sid);
        else return Reply.Refuse(400, "Name a cash-up, clock-in, EOD or session.");
        var rows = orders.Where(o => o.Status != OrderCodes.Deleted).Select(store.ReceiptRow);
        return Reply.Ok(Listing.Page(rows, null, Receipt_Api.SortFields.receipt_created, true, q.PageIndex, q.PageSize));
    }

    private static Reply GetPendingOrders(OpCall call)
    {
        var q = call.Body<PendingOrderListRequest_Api>();
        var store = call.Store;
        var me = call.Caller!;
        if (q.release_held_older_than_sec is { } age)
            foreach (var o in store.Orders.Where(o => o.IsOpen && o.ClaimSession is not null && Wire.NowUnix - o.ClaimUnix > age))
                o.ClaimSession = null;
        var rows = store.Orders.Where(o => o.IsOpen
                                          && (q.AllOrders || q.IncludeAvailable || o.UserId == me.UserId)
                                          && (!q.DeliveryOnly || o.DeliveryAddress is not null || o.ServeType == 2))
            .Select(o => store.PendingRow(o, me, true));
        var sortBy = string.IsNullOrEmpty(q.SortBy) ? PendingOrder_Api.SortFields.order_created : q.SortBy;
        return Reply.Ok(Listing.Page(rows, null, sortBy, q.SortDesc, q.PageIndex, q.PageSize));
    }

    private static Reply SettleOptions(OpCall call)
    {
        var store = call.Store;
        var discounts = store.Table<Discount_Api>().Of<Discount_Api>().Where(d => d.discount_is_active).OrderBy(d => d.discount_display_weight).Select(Wire.Copy).ToList();
        return Reply.Ok(new DriverSettleOptions_Api
        {
            payments = store.Table<Payment_Api>().Of<Payment_Api>().Where(p => p.payment_is_active && p.payment_is_visible)
                .OrderBy(p => p.payment_display_weight).Select(Wire.Copy).ToList(),
            gratuities = store.Table<Gratuity_Api>().Of<Gratuity_Api>().Where(g => g.gratuity_is_active).OrderBy(g => g.gratuity_display_weight).Select(Wire.Copy).ToList(),
            order_states = store.Table<OrderState_Api>().Of<OrderState_Api>().Where(s => s.orderstate_is_active).OrderBy(s => s.orderstate_display_weight).Select(Wire.Copy).ToList(),
            discounts = discounts.Where(d => d.discount_is_receipt).ToList(),
            item_discounts = discounts.Where(d => d.discount_is_items).ToList(),
            display_change_after_settle = true,
            zapper_tender = SettingsOps.Value(store, "zapper", "zapper_enabled") == "1"
                ? store.Table<Payment_Api>().Of<Payment_Api>().FirstOrDefault(p => p.payment_name.Contains("Zapper", StringComparison.OrdinalIgnoreCase))! : null!,
        });
    }

    /// <summary>What the caller took on one venue day (today when no date is given).</summary>
    private static Reply DriverDaySummary(OpCall call)
    {
        var store = call.Store;
        var text = call.Body<DriverDaySummaryRequest_Api>().Date;
        var day = DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : store.Local(VenueStore.Now).Date;
        var (from, to) = (store.Unix(day), store.Unix(day.AddDays(1)));
        var me = call.Caller!.UserId;
        var pays = store.Orders.SelectMany(o => o.Payments.Where(p => p.UserId == me && p.Created >= from && p.Created < to).Select(p => (o, p))).ToList();
        var live = pays.Where(x => !x.p.Voided).ToList();
        var orders = live.Select(x => x.o).Distinct().ToList();
        return Reply.Ok(new DriverDaySummaryResponse_Api
        {
            date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            payments_count = live.Count,
            orders_paid_count = orders.Count,
            voided_count = pays.Count(x => x.p.Voided),
            claimed_count = store.Orders.Count(o => o.UserId == me && o.Created >= from && o.Created < to),
            base_total = live.Sum(x => x.p.Base),
            tip_total = live.Sum(x => x.p.Tip),
            cashback_total = live.Sum(x => x.p.Cashback),
            total = live.Sum(x => x.p.Total),
            tenders = live.GroupBy(x => x.p.PaymentId).Select(g => new DriverDayTender_Api
            {
                payment_id = g.Key, payment_name = g.First().p.Name, count = g.Count(), base_brutto = g.Sum(x => x.p.Base),
                tip_brutto = g.Sum(x => x.p.Tip), cashback_brutto = g.Sum(x => x.p.Cashback), total_brutto = g.Sum(x => x.p.Total),
            }).ToList(),
            states = orders.GroupBy(o => o.OrderState ?? 0).Select(g => new DriverDayState_Api
            {
                state_value = g.Key, count = g.Count(), orders_count = g.Count(),
                state_name = store.Table<OrderState_Api>().Of<OrderState_Api>().FirstOrDefault(s => s.orderstate_value == g.Key)?.orderstate_name ?? "None",
            }).ToList(),
        });
    }

    private static Reply GetKitchenTickets(OpCall call)
    {
        var q = call.Body<KTicketListRequest_Api>();
        var store = call.Store;
        var eodFrom = q.FromEodId is { } f ? store.Eods.FirstOrDefault(e => e.Id == f)?.Nr : null;
        var eodTo = q.ToEodId is { } t ? store.Eods.FirstOrDefault(e => e.Id == t)?.Nr : null;
        var cr = q.CrId is { } crId ? (store.Table<Terminal_Api>().Find(crId) as Terminal_Api)?.terminal_nr : null;
        var desk = q.DeskId is { } did ? (store.Table<Desk_Api>().Find(did) as Desk_Api)?.desk_nr : null;
        var rows = store.KitchenTickets.Select(k => (k, o: store.Order(k.OrderId)!)).Where(x =>
                (q.FromFinalized is null || x.k.Sent >= q.FromFinalized) && (q.ToFinalized is null || x.k.Sent <= q.ToFinalized)
                && (eodFrom is null || x.o.EodNr >= eodFrom) && (eodTo is null || x.o.EodNr <= eodTo)
                && (q.CrId is null || x.k.CrNr == cr) && (q.UserId is null || x.o.UserId == q.UserId)
                && (q.CustomerId is null || x.o.CustomerId == q.CustomerId) && (q.DeskId is null || x.o.TableNr == desk)
                && (q.PriceLevelId is null || x.o.PriceLevelId == q.PriceLevelId) && (q.TicketId is null || x.k.Id == q.TicketId))
            .Select(x => Ticket(store, x.k, x.o, q.IncludeItems, q.IncludeSlip));
        return Reply.Ok(Listing.Page(rows, null, "sent", true, q.PageIndex, q.PageSize));
    }

    /// <summary>One kitchen ticket of an order, as the ticket list and the receipt's details show it.</summary>
    private static KTicket_Api Ticket(VenueStore store, KitchenTicket k, VenueOrder o, bool items, bool slip) => new()
    {
        ticket_id = k.Id, ticket_number = $"{o.Number}/{k.Nr}", sent = k.Sent, type = k.Kind, status = k.Bumped is null ? "sent" : "bumped",
        created_cr_nr = k.CrNr, bumped = k.Bumped, bumped_cr_nr = k.BumpedCrNr, bumped_user_name = k.BumpedBy,
        recalled = k.Recalled, recalled_cr_nr = k.RecalledCrNr, recalled_user_name = k.RecalledBy, receipt_number = o.Number, receipt_type = o.IsRefund ? "Refund" : "Purchase",
        receipt_status = OrderCodes.StatusName(o.Status), pricelevel_name = store.PriceLevel(o.PriceLevelId)?.pricelevel_name,
        receipt_total = store.TotalsOf(o).Due, receipt_id = o.Id, devgroup_name = k.DevGroup, order_eod_nr = o.EodNr,
        order_nr = o.Nr, order_tag = o.Tag, items = items ? k.Items : [],
        slips = slip ? [new KTicketSlip_Api { title = k.DevGroup, text = k.Text }] : null,
    };
}
