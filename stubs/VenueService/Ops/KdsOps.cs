// Stand-in for the venue POS service (see Program.cs). The kitchen display: a station's board, bumping and recalling tickets.
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// A kitchen screen's board is built from the kitchen tickets the orders' kitchen sends left
/// (<see cref="VenueStore.KitchenTickets"/>): a station shows the tickets of the printer groups
/// that name it, or every ticket when none does, until its items are all prepared (bumped).
/// </summary>
public static class KdsOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetKdsBoard", Board, R.Kds);
        ops.Add("KdsSetItems", SetItems, R.Kds);
        ops.Add("KdsRecallLast", RecallLast, R.Kds);
        ops.Add("GetKdsRecallList", RecallList, R.Kds);
    }

    /// <summary>The station a call is for: the one it names, else the kitchen screen it comes from.</summary>
    private static Terminal_Api? Station(OpCall call, Guid crId)
        => crId != Guid.Empty ? call.Store.Table<Terminal_Api>().Find(crId) as Terminal_Api : call.Store.TillOf(call.Caller!);

    /// <summary>The printer groups that send to <paramref name="station"/>; empty: it shows every ticket.</summary>
    private static HashSet<string> GroupsOf(VenueStore store, Terminal_Api? station)
        => station is null ? [] : store.Table<PrinterGroup_Api>().Of<PrinterGroup_Api>()
            .Where(g => g.kds_cashregister_ids?.Contains(station.terminal_id) == true).Select(g => g.printer_group_name).ToHashSet();

    private static Reply Board(OpCall call)
    {
        var store = call.Store;
        var station = Station(call, call.Body<KdsTicketRequest_Api>().cashregister_id);
        var groups = GroupsOf(store, station);
        var now = VenueStore.Now;
        return Reply.Ok(new KdsBoard_Api
        {
            server_time = now,
            station_id = station?.terminal_id ?? Guid.Empty,
            station_nr = station?.terminal_nr,
            station_name = station is null ? null : VenueStore.TerminalTitle(station),
            is_kitchen_screen = station?.terminal_type == 10,
            config = new KdsBoardConfig_Api { show_all_tickets = groups.Count == 0, new_ticket_sound = true },
            tickets = store.KitchenTickets.Where(k => k.Bumped is null && (groups.Count == 0 || groups.Contains(k.DevGroup ?? "")))
                .OrderBy(k => k.Sent).Select(k =>
                {
                    var o = store.Order(k.OrderId)!;
                    var pl = store.PriceLevel(o.PriceLevelId);
                    return new KdsTicket_Api
                    {
                        ticket_id = k.Id, ticket_number = $"{o.Number}/{k.Nr}", receipt_id = o.Id, receipt_nr = o.Nr, status = "sent",
                        sent = k.Sent, wait_seconds = (int)(now - k.Sent), desk_name = store.Desk(o.TableNr)?.desk_descr,
                        pricelevel_name = pl?.pricelevel_name, pricelevel_backcolor = pl?.pricelevel_backcolor, type_name = k.Kind,
                        receipt_status = OrderCodes.StatusName(o.Status), tag = o.Tag, table = store.PlaceOf(o), items = k.Items,
                    };
                }).ToList(),
        });
    }

    /// <summary>Sets the named items (none named: all) to the action's state; all prepared bumps the ticket.</summary>
    private static Reply SetItems(OpCall call)
    {
        var req = call.Body<KdsSetItemsRequest_Api>();
        if (call.Store.KitchenTickets.FirstOrDefault(k => k.Id == req.ticket_id) is not { } k)
            return Reply.Error(new KdsActionResponse_Api { ticket_id = req.ticket_id }, "That ticket is not on the kitchen screens.", 404);
        var state = req.action switch
        {
            KdsSetItemsRequest_Api.Cooking or KdsSetItemsRequest_Api.RecallCooking => "cooking",
            KdsSetItemsRequest_Api.Prepared => "prepared",
            KdsSetItemsRequest_Api.RecallSent => k.Kind,
            _ => null,
        };
        if (state is null) return Reply.Error(new KdsActionResponse_Api { ticket_id = k.Id }, $"There is no item action \"{req.action}\".");
        foreach (var i in k.Items.Where(i => req.item_ids.Count == 0 || req.item_ids.Contains(i.item_id))) i.status = state;
        var station = Station(call, req.cashregister_id);
        if (k.Bumped is null && k.Items.All(i => i.status == "prepared"))
            (k.Bumped, k.BumpedCrNr, k.BumpedBy) = (VenueStore.Now, station?.terminal_nr, call.Caller!.UserName);
        else if (k.Bumped is not null && state != "prepared") Recall(k, station, call.Caller!);
        return Done(call.Store, k);
    }

    private static void Recall(KitchenTicket k, Terminal_Api? station, Caller by)
    {
        k.Bumped = null;
        (k.Recalled, k.RecalledCrNr, k.RecalledBy) = (VenueStore.Now, station?.terminal_nr, by.UserName);
        foreach (var i in k.Items.Where(i => i.status == "prepared")) i.status = k.Kind;
    }

    private static Reply Done(VenueStore store, KitchenTicket k)
        => Reply.Ok(new KdsActionResponse_Api { code = "SUCCESS", ticket_id = k.Id, ticket_number = $"{store.Order(k.OrderId)?.Number}/{k.Nr}" });

    /// <summary>The ticket this station bumped last back on the board; a resent op id does nothing twice.</summary>
    private static Reply RecallLast(OpCall call)
    {
        var req = call.Body<KdsRecallLastRequest_Api>();
        var store = call.Store;
        if (store.Replies.TryGetValue(req.op_id, out var done)) return Reply.Ok(done);
        var station = Station(call, req.cashregister_id);
        var last = store.KitchenTickets.Where(k => k.Bumped is not null && (station is null || k.BumpedCrNr == station.terminal_nr))
            .OrderByDescending(k => k.Bumped).FirstOrDefault();
        if (last is null) return Reply.Error(new KdsActionResponse_Api(), "This screen has bumped nothing to recall.", 404);
        Recall(last, station, call.Caller!);
        var reply = Done(store, last);
        store.Replies[req.op_id] = reply.Body!;
        return reply;
    }

    private static Reply RecallList(OpCall call)
    {
        var store = call.Store;
        var station = Station(call, call.Body<KdsTicketRequest_Api>().cashregister_id);
        return Reply.Ok(new KdsRecallList_Api
        {
            tickets = store.KitchenTickets.Where(k => k.Bumped is not null).OrderByDescending(k => k.Bumped).Select(k =>
            {
                var o = store.Order(k.OrderId)!;
                var pl = store.PriceLevel(o.PriceLevelId);
                return new KdsBumpedTicket_Api
                {
                    ticket_id = k.Id, ticket_number = $"{o.Number}/{k.Nr}", bumped = k.Bumped!.Value, bumped_cr_nr = k.BumpedCrNr,
                    is_this_station = station is not null && k.BumpedCrNr == station.terminal_nr, type_name = k.Kind,
                    pricelevel_name = pl?.pricelevel_name, pricelevel_backcolor = pl?.pricelevel_backcolor, table = store.PlaceOf(o),
                    items = k.Items.Select(i => $"{i.qty} x {i.name}").ToList(),
                };
            }).ToList(),
        });
    }
}
