// Stand-in for the venue POS service (see Program.cs). Cash drawers at the tills, their cash-ups, logs and paid in/out.
using System.Globalization;
using System.Text;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// Cash drawers: slot A of a till is handed to one person, slot B is shared by whoever works at
/// that till. A drawer's cash-up runs from hand-out to count: open, checked out (released), then
/// counted against what it should hold (its float, cash takings, paid in and out, less cashback).
/// Handing out, opening someone else's drawer, counting and moving cash need the cash right or a
/// manager's PIN (PIN_REQUIRED / PIN_WRONG / FORBIDDEN).
/// </summary>
public static class CashOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetDrawerAssignState", AssignState);
        ops.Add("AssignCashDrawer", Assign);
        ops.Add("OpenTillDrawerSlot", OpenSlot);
        ops.Add("GetDrawerHistory", History);
        ops.Add("GetDrawerCashups", DrawerCashups);
        ops.Add("GetDrawerCashupCount", c =>
        {
            var req = c.Body<DrawerCashupCountRequest_Api>();
            return CountForm(c, req.cashup_id, req.kick, req.override_pin, false);
        });
        ops.Add("DrawerCashupAction", c =>
        {
            var req = c.Body<DrawerCashupActionRequest_Api>();
            return Act(c, req.action, req.cashup_id, req.declared, req.comment, req.op_id, req.override_pin, null);
        });
        ops.Add("PrintDrawerCashupReport", PrintReport);
        ops.Add("GetCashupLogs", Logs);
        ops.Add("ReprintCashupLog", ReprintLog);
        ops.Add("GetCashupOrders", CashupOrders);
        ops.Add("GetBackOfficeCashupCount", c =>
        {
            var req = c.Body<BackOfficeCashupCountRequest_Api>();
            return CountForm(c, req.cashup_id, false, null, req.again);
        }, R.Cash);
        ops.Add("BackOfficeCashupAction", c =>
        {
            var req = c.Body<BackOfficeCashupActionRequest_Api>();
            return Act(c, req.action, req.cashup_id, req.declared, req.comment, req.op_id, null, req.expected_status);
        }, R.Cash);
        ops.Add("GetCashups", c => Reply.Ok(Listing.Page(c.Store.DrawerCashups.Select(x => Row(c.Store, x)), c.Body<EntityListRequest_Api>())), R.Reports);
        ops.Add("GetCashupsFiltered", CashupsFiltered, R.Reports);
        ops.Add("GetPaidInOutFloatState", PaidInOutState);
        ops.Add("PaidInOutFloat", PaidInOut);
    }

    private static Reply Pin<T>(T body, (string Code, string Message) refused) where T : BaseApiResponse
    {
        typeof(T).GetProperty("code")?.SetValue(body, refused.Code);
        return Reply.Error(body, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
    }

    /// <summary>Whether the caller may handle this drawer alone: it is theirs, or the shared one of the till they are at.</summary>
    private static bool Own(OpCall call, DrawerCashup c)
        => c.UserId == call.Caller!.UserId || c.IsPublic && call.Store.TillOf(call.Caller)?.terminal_id == c.CrId;

    private static Reply AssignState(OpCall call)
    {
        var store = call.Store;
        if (store.TillOf(call.Caller!) is not { } till) return Reply.Error(new DrawerAssignStateResponse_Api(), "Drawers are handed out at a till.");
        var targetId = call.Body<DrawerAssignStateRequest_Api>().target_user_id ?? call.Caller!.UserId;
        var target = store.Users.FirstOrDefault(u => u.user_id == targetId);
        var held = store.DrawerOf(targetId);
        return Reply.Ok(new DrawerAssignStateResponse_Api
        {
            target_user_id = targetId,
            target_name = target?.user_name,
            target_clocked_in = store.OpenShift(targetId) is not null,
            target_drawer = held?.Label,
            till_label = VenueStore.TerminalTitle(till),
            slots = new[] { DrawerCashup.SlotA, DrawerCashup.SlotB }.Select(option =>
            {
                var open = store.OpenDrawer(till.terminal_id, option);
                var shared = option == DrawerCashup.SlotB;
                return new DrawerSlot_Api
                {
                    option = option, letter = shared ? "B" : "A", name = $"Drawer {(shared ? "B" : "A")}", configured = true, is_public = shared,
                    occupant = open is null ? null : open.UserName ?? "Shared", occupant_user_id = open?.UserId,
                    can_assign = !shared && open is null && held is null, is_target_current = open is not null && open.UserId == targetId,
                };
            }).ToArray(),
        });
    }

    private static Reply Assign(OpCall call)
    {
        var req = call.Body<AssignCashDrawerRequest_Api>();
        var store = call.Store;
        var fail = (string m) => Reply.Error(new AssignCashDrawerResponse_Api(), m);
        if (store.TillOf(call.Caller!) is not { } till) return fail("Drawers are handed out at a till.");
        if (store.Users.FirstOrDefault(u => u.user_id == req.target_user_id && u.is_active) is not { } target) return fail("There is no such employee.");
        if (ApprovalOps.CheckPin(call, new Need(R.Cash, "hand out cash drawers"), req.override_pin, out var by) is { } refused)
            return Pin(new AssignCashDrawerResponse_Api(), refused);
        var who = by?.user_name ?? call.Caller!.UserName;
        if (!req.assign)
        {
            var cashup = req.option == 0 ? store.DrawerOf(target.user_id) : store.OpenDrawer(till.terminal_id, req.option);
            if (cashup is null || cashup.UserId != target.user_id) return fail($"{target.user_name} holds no such drawer.");
            CheckOut(cashup, who);
            store.Log(call.Caller, "Release cash drawer", cashup.Label, who);
            return Reply.Ok(new AssignCashDrawerResponse_Api { drawer_name = cashup.Label, Message = $"{cashup.Label} is released: count it in the cash-ups." });
        }
        if (req.option != DrawerCashup.SlotA) return fail("Drawer B is shared by everyone at this till: it is not handed out.");
        if (store.OpenDrawer(till.terminal_id, req.option) is { } taken) return fail($"{taken.Label} is already out.");
        if (store.DrawerOf(target.user_id) is { } other) return fail($"{target.user_name} already holds {other.Label}.");
        if (store.ClockinRequired && store.OpenShift(target.user_id) is null) return fail($"{target.user_name} is not clocked in.");
        var started = store.StartDrawer(till, req.option, target, who);
        store.Log(call.Caller, "Hand out cash drawer", started.Label, who);
        return Reply.Ok(new AssignCashDrawerResponse_Api { drawer_name = started.Label, Message = $"{started.Label} is handed to {target.user_name}." });
    }

    private static void CheckOut(DrawerCashup c, string by)
    {
        c.Status = DrawerCashup.CheckedOut;
        c.CheckedOutMs = VenueStore.NowMs;
        c.CheckedOutBy = by;
    }

    /// <summary>Kicks a drawer open (a drawer job at the till); the op id makes a resend harmless.</summary>
    private static Reply OpenSlot(OpCall call)
    {
        var req = call.Body<TillOpenDrawerRequest_Api>();
        var store = call.Store;
        if (req.op_id != Guid.Empty && store.Replies.TryGetValue(req.op_id, out var done) && done is TillOpenDrawerResponse_Api again)
            return Reply.Ok(new TillOpenDrawerResponse_Api { job_id = again.job_id, drawer_name = again.drawer_name, replayed = true });
        if (store.TillOf(call.Caller!) is not { } till) return Reply.Error(new TillOpenDrawerResponse_Api(), "Drawers open at a till.");
        var option = req.drawer_option ?? (store.DrawerOf(call.Caller!.UserId)?.CrId == till.terminal_id ? store.DrawerOf(call.Caller.UserId)!.Option : DrawerCashup.SlotB);
        if (option is not (DrawerCashup.SlotA or DrawerCashup.SlotB)) return Reply.Error(new TillOpenDrawerResponse_Api(), "There is no such drawer.");
        var open = store.OpenDrawer(till.terminal_id, option);
        var name = $"Drawer {(option == DrawerCashup.SlotA ? "A" : "B")} {VenueStore.TerminalTitle(till)}";
        // The shared drawer opens for anyone at its till; slot A only for the one who holds it.
        if (option != DrawerCashup.SlotB && (open is null || !Own(call, open))
            && ApprovalOps.CheckPin(call, new Need(R.Cash, "open a drawer that is not yours"), req.override_pin, out _) is { } refused)
            return Pin(new TillOpenDrawerResponse_Api(), refused);
        var job = store.Print(PrintJob.Drawer, "Open " + name, req.comment ?? "", call.Caller, till.terminal_id);
        store.Log(call.Caller, "Open cash drawer", name, req.comment);
        var answer = new TillOpenDrawerResponse_Api { job_id = job.Id, drawer_name = name };
        if (req.op_id != Guid.Empty) store.Replies[req.op_id] = answer;
        return Reply.Ok(answer);
    }

    private static Reply History(OpCall call)
    {
        var store = call.Store;
        var here = store.TillOf(call.Caller!)?.terminal_id;
        return Reply.Ok(new DrawerHistoryResponse_Api
        {
            registers = store.Tills.OrderBy(t => t.terminal_nr).Select(t => new DrawerHistoryRegister_Api
            {
                cr_id = t.terminal_id, cr_nr = t.terminal_nr, title = VenueStore.TerminalTitle(t), is_this_register = t.terminal_id == here,
                slots = new[] { DrawerCashup.SlotA, DrawerCashup.SlotB }.Select(option =>
                {
                    var c = store.OpenDrawer(t.terminal_id, option);
                    var slot = new DrawerHistorySlot_Api { option = option, letter = option == DrawerCashup.SlotA ? "A" : "B", is_public = option == DrawerCashup.SlotB };
                    if (c is null) return slot;
                    var s = store.SumsOf(c.Id);
                    var pays = store.PaymentsOf(c.Id).ToList();
                    slot.cashup_id = c.Id;
                    slot.note = c.Label;
                    slot.current_cash = s.CashExpected;
                    slot.cash_orders = pays.Where(x => x.Payment.IsCash).Sum(x => x.Payment.Base);
                    slot.paid_in_out = s.PaidInOut;
                    slot.float_label = "Float";
                    slot.float_amount = s.Float;
                    slot.cashback = pays.Sum(x => x.Payment.Cashback);
                    slot.status = DrawerCashup.StatusName(c.Status);
                    slot.has_orders = pays.Count > 0;
                    slot.has_logs = store.CashLogs.Any(l => l.CashupId == c.Id);
                    return slot;
                }).ToArray(),
            }).ToArray(),
        });
    }

    private static Reply DrawerCashups(OpCall call)
    {
        var store = call.Store;
        var all = call.Body<DrawerCashupsRequest_Api>().include_checked_out;
        var manager = store.Granted(call.Caller!, R.Cash);
        var here = store.TillOf(call.Caller!);
        var rows = store.DrawerCashups.Where(c => (c.Status == DrawerCashup.Open || all && c.Status == DrawerCashup.CheckedOut)
                                                  && (manager || Own(call, c) || c.UserId == call.Caller!.UserId))
            .OrderBy(c => c.CrNr).ThenBy(c => c.Option)
            .Select(c => new DrawerCashupRow_Api
            {
                cashup_id = c.Id, cashup_nr = c.Nr, status = c.Status, status_name = DrawerCashup.StatusName(c.Status), label = c.Label,
                drawer_cr_nr = c.CrNr, is_this_register = c.CrId == here?.terminal_id, eod_nr = c.EodNr,
                created = c.Created * 1000, created_by = c.CreatedBy, checked_out = c.CheckedOutMs, checked_out_by = c.CheckedOutBy,
            }).ToArray();
        return Reply.Ok(new DrawerCashupsResponse_Api { allowed = true, this_register_nr = here?.terminal_nr, cashups = rows });
    }

    /// <summary>The count form: each tender with what it should hold (shown to those with the cash right) and the banknotes to count.</summary>
    private static Reply CountForm(OpCall call, Guid cashupId, bool kick, string? pin, bool again)
    {
        var store = call.Store;
        if (store.DrawerCashups.FirstOrDefault(c => c.Id == cashupId) is not { } c)
            return Reply.Error(new DrawerCashupCountResponse_Api(), "There is no such cash-up.", 404);
        if (!Own(call, c) && ApprovalOps.CheckPin(call, new Need(R.Cash, "count another drawer"), pin, out _) is { } refused)
            return Pin(new DrawerCashupCountResponse_Api { cashup_id = c.Id }, refused);
        if (again && c.Status == DrawerCashup.Counted)
        {
            c.Status = DrawerCashup.CheckedOut;
            c.Declared = null;
            store.Log(call.Caller, "Count cash-up again", c.Label);
        }
        var sums = store.SumsOf(c.Id);
        var kicked = kick && c.Status != DrawerCashup.Counted;
        if (kicked) store.Print(PrintJob.Drawer, "Open " + c.Label, "", call.Caller, c.CrId);
        var pays = store.PaymentsOf(c.Id).ToList();
        var show = store.Granted(call.Caller!, R.Cash);
        return Reply.Ok(new DrawerCashupCountResponse_Api
        {
            cashup_id = c.Id, cashup_nr = c.Nr, label = c.Label, status = c.Status, is_this_register = store.TillOf(call.Caller!)?.terminal_id == c.CrId,
            show_expected = show, allow_review = true, has_orders = pays.Count > 0,
            has_logs = store.CashLogs.Any(l => l.CashupId == c.Id), kicked = kicked,
            tenders = sums.Tenders.Select(t => new CashupTender_Api
            {
                payment_id = t.Tender.payment_id, name = t.Tender.payment_name, is_cash = t.Tender.payment_type == 0,
                expected = show ? VenueStore.Expected(sums, t.Tender) : null, prefill = c.Declared?.GetValueOrDefault(t.Tender.payment_id),
            }).ToArray(),
            banknotes = store.Table<Banknote_Api>().Of<Banknote_Api>().Select(Wire.Copy).ToArray(),
        });
    }

    /// <summary>One step on a drawer cash-up, from the till or the back office; a known op id repeats its answer.</summary>
    private static Reply Act(OpCall call, string? action, Guid cashupId, DeclaredAmount_Api[]? declared, string? comment, Guid opId, string? pin, int? expected)
    {
        var store = call.Store;
        if (opId != Guid.Empty && store.Replies.TryGetValue(opId, out var done) && done is DrawerCashupActionResponse_Api again)
            return Reply.Ok(new DrawerCashupActionResponse_Api { cashup_id = again.cashup_id, cashup_nr = again.cashup_nr, label = again.label, status = again.status, report_offer = again.report_offer, replayed = true });
        if (store.DrawerCashups.FirstOrDefault(c => c.Id == cashupId) is not { } c)
            return Reply.Error(new DrawerCashupActionResponse_Api(), "There is no such cash-up.", 404);
        var answer = new DrawerCashupActionResponse_Api { cashup_id = c.Id, cashup_nr = c.Nr, label = c.Label, status = c.Status };
        if (expected is { } want && want != c.Status)
        {
            answer.code = OrderOpErrors.STATE_CHANGED;
            return Reply.Error(answer, $"{c.Label} is {DrawerCashup.StatusName(c.Status).ToLowerInvariant()} now: the list has been reloaded.", 409);
        }
        var needsRight = action != DrawerCashupActions.Comment && !(action == DrawerCashupActions.Checkout && Own(call, c));
        VenueUser? by = null;
        if (needsRight && ApprovalOps.CheckPin(call, new Need(R.Cash, "check out or count drawers"), pin, out by) is { } refused)
            return Pin(answer, refused);
        var who = by?.user_name ?? call.Caller!.UserName;
        switch (action)
        {
            case DrawerCashupActions.Checkout:
                if (c.Status != DrawerCashup.Open) return Reply.Error(answer, $"{c.Label} is already checked out.");
                CheckOut(c, who);
                break;
            case DrawerCashupActions.Count or BackOfficeCashupActions.CountAgain:
                if (c.Status == DrawerCashup.Counted && action == DrawerCashupActions.Count) return Reply.Error(answer, $"{c.Label} is already counted: count it again instead.");
                var sums = store.SumsOf(c.Id);
                var amounts = (declared ?? []).ToDictionary(d => d.payment_id, d => VenueStore.Money(d.amount));
                var differs = sums.Tenders.Any(t => amounts.GetValueOrDefault(t.Tender.payment_id) != VenueStore.Expected(sums, t.Tender));
                if (c.Status == DrawerCashup.Open) CheckOut(c, who);
                c.Declared = amounts;
                c.Status = DrawerCashup.Counted;
                c.CountedMs = VenueStore.NowMs;
                c.CountedBy = who;
                if (!string.IsNullOrWhiteSpace(comment)) c.Comment = comment.Trim();
                answer.amounts_mismatch = differs;
                answer.report_offer = true;
                break;
            case BackOfficeCashupActions.BackToCheckout:
                if (c.Status != DrawerCashup.Counted) return Reply.Error(answer, $"{c.Label} is not counted.");
                c.Status = DrawerCashup.CheckedOut;
                c.Declared = null;
                break;
            case DrawerCashupActions.Comment:
                if (string.IsNullOrWhiteSpace(comment)) return Reply.Error(answer, "The comment is empty.");
                c.Comment = string.IsNullOrWhiteSpace(c.Comment) ? comment.Trim() : c.Comment + "\n" + comment.Trim();
                break;
            default:
                return Reply.Error(answer, $"There is no cash-up step \"{action}\".");
        }
        store.Log(call.Caller, "Cash-up " + action, c.Label, who);
        answer.status = c.Status;
        if (opId != Guid.Empty) store.Replies[opId] = answer;
        return Reply.Ok(answer);
    }

    /// <summary>The printed cash-up: each tender expected and counted, and the cash movements.</summary>
    public static string CashupText(VenueStore store, DrawerCashup c)
    {
        var s = store.SumsOf(c.Id);
        var sb = new StringBuilder();
        sb.AppendLine($"CASH-UP {c.Nr}  {c.Label}");
        sb.AppendLine($"EOD {c.EodNr}   {DrawerCashup.StatusName(c.Status)}");
        sb.AppendLine($"Opened {store.Local(c.Created):yyyy-MM-dd HH:mm} by {c.CreatedBy}");
        sb.AppendLine(new string('-', 40));
        foreach (var t in s.Tenders)
        {
            var exp = VenueStore.Expected(s, t.Tender);
            sb.AppendLine($"{VenueStore.Cut(t.Tender.payment_name, 16),-16}{t.Count,4}{VenueStore.Amount(exp),10}{(c.Declared?.GetValueOrDefault(t.Tender.payment_id) is { } d ? VenueStore.Amount(d) : "-"),10}");
        }
        sb.AppendLine(new string('-', 40));
        sb.AppendLine($"Float {VenueStore.Amount(s.Float)}   Paid in/out {VenueStore.Amount(s.PaidInOut)}");
        sb.AppendLine($"Orders {s.Orders}");
        if (c.Comment is { } comment) sb.AppendLine("Comment: " + comment);
        return sb.ToString();
    }

    private static Reply PrintReport(OpCall call)
    {
        var req = call.Body<DrawerCashupPrintRequest_Api>();
        var store = call.Store;
        if (store.DrawerCashups.FirstOrDefault(c => c.Id == req.cashup_id) is not { } c)
            return Reply.Error(new DrawerCashupPrintResponse_Api(), "There is no such cash-up.", 404);
        if (!Own(call, c) && ApprovalOps.CheckPin(call, new Need(R.Cash, "print another drawer's cash-up"), req.override_pin, out _) is { } refused)
            return Pin(new DrawerCashupPrintResponse_Api(), refused);
        var job = store.Print(PrintJob.Report, $"Cash-up {c.Nr}", CashupText(store, c), call.Caller, null);
        return Reply.Ok(new DrawerCashupPrintResponse_Api { queued_names = [job.Title] });
    }

    private static Reply Logs(OpCall call)
    {
        var req = call.Body<CashupLogsRequest_Api>();
        var store = call.Store;
        if (ApprovalOps.CheckPin(call, new Need(R.Cash, "see the cash logs"), req.override_pin, out _) is { } refused)
            return Pin(new CashupLogsResponse_Api(), refused);
        var eodNr = req.eod_nr ?? store.CurrentEod.Nr;
        var nrs = store.Eods.Select(e => e.Nr).OrderBy(n => n).ToList();
        var logs = store.CashLogs.Where(l => l.EodNr == eodNr && (req.cashup_id is null || l.CashupId == req.cashup_id) && (req.log_type is null || l.Type == req.log_type))
            .OrderBy(l => l.CreatedMs).Select(l =>
            {
                var drawer = store.DrawerCashups.FirstOrDefault(c => c.Id == l.CashupId);
                var staff = store.StaffCashups.FirstOrDefault(c => c.Id == l.CashupId);
                return new CashupLogRow_Api
                {
                    cashuplog_id = l.Id, nr = l.Nr, log_type = l.Type, type_name = CashLog.TypeName(l.Type), amount = l.Amount, comment = l.Comment,
                    created = l.CreatedMs, employee = l.Employee, drawer_label = drawer?.Label ?? (staff is null ? null : $"Staff cash {staff.UserName}"),
                    cashup_nr = drawer?.Nr ?? staff?.Nr ?? -1,
                };
            }).ToArray();
        return Reply.Ok(new CashupLogsResponse_Api
        {
            eod_nr = eodNr, eod_open = store.Eod(eodNr)?.Ended is null,
            prev_eod_nr = nrs.Where(n => n < eodNr).Cast<int?>().LastOrDefault(), next_eod_nr = nrs.Where(n => n > eodNr).Cast<int?>().FirstOrDefault(),
            logs = logs,
        });
    }

    private static Reply ReprintLog(OpCall call)
    {
        var req = call.Body<ReprintCashupLogRequest_Api>();
        var store = call.Store;
        if (store.CashLogs.FirstOrDefault(l => l.Id == req.cashuplog_id) is not { } log)
            return Reply.Error(new ReprintCashupLogResponse_Api(), "There is no such cash log.", 404);
        if (ApprovalOps.CheckPin(call, new Need(R.Cash, "reprint cash slips"), req.override_pin, out _) is { } refused)
            return Pin(new ReprintCashupLogResponse_Api(), refused);
        store.Print(PrintJob.Report, $"{CashLog.TypeName(log.Type)} {log.Nr} (reprint)", SlipText(store, log), call.Caller, req.acting_cr_id);
        return Reply.Ok(new ReprintCashupLogResponse_Api { slip_queued = true });
    }

    public static string SlipText(VenueStore store, CashLog log)
        => $"{CashLog.TypeName(log.Type).ToUpperInvariant()}  #{log.Nr}\n{VenueStore.Amount(log.Amount)}\n{log.Comment}\n"
           + $"{store.Local(log.CreatedMs / 1000):yyyy-MM-dd HH:mm}  {log.Employee}\nSignature: ______________\n";

    private static Reply CashupOrders(OpCall call)
    {
        var req = call.Body<CashupOrdersRequest_Api>();
        var store = call.Store;
        var drawer = store.DrawerCashups.FirstOrDefault(c => c.Id == req.cashup_id);
        var staff = store.StaffCashups.FirstOrDefault(c => c.Id == req.cashup_id);
        if (drawer is null && staff is null) return Reply.Error(new CashupOrdersResponse_Api(), "There is no such cash-up.", 404);
        var mine = drawer is not null ? Own(call, drawer) : staff!.UserId == call.Caller!.UserId;
        if (!mine && ApprovalOps.CheckPin(call, new Need(R.Cash, "see another cash-up's orders"), req.override_pin, out _) is { } refused)
            return Pin(new CashupOrdersResponse_Api(), refused);
        return Reply.Ok(new CashupOrdersResponse_Api
        {
            orders = store.PaymentsOf(req.cashup_id).Select(x => x.Order).Distinct().OrderBy(o => o.Finalized ?? o.Created).Select(o => new CashupOrderRow_Api
            {
                receipt_id = o.Id, number = o.Number, type_name = o.IsRefund ? "Refund" : "Purchase", status_name = OrderCodes.StatusName(o.Status),
                finalized = o.Finalized, total = store.TotalsOf(o).Due, owner = o.UserName, table = store.PlaceOf(o),
            }).ToArray(),
        });
    }

    public static Cashup_Api Row(VenueStore store, DrawerCashup c)
    {
        var eod = store.Eod(c.EodNr);
        return new Cashup_Api
        {
            cashup_id = c.Id, cashup_nr = c.Nr, cashup_label = c.Label, cashup_status = c.Status, cashup_status_name = DrawerCashup.StatusName(c.Status),
            cashup_drawer_option = c.Option, cashup_drawer_option_name = c.Letter, cashup_drawer_cr_nr = c.CrNr, cashup_eod_nr = c.EodNr,
            cashup_float_amount = store.SumsOf(c.Id).Float, cashup_created_by = c.CreatedBy, cashup_checkedout_by = c.CheckedOutBy,
            cashup_counted_by = c.CountedBy, cashup_created = c.Created, cashup_checkedout = c.CheckedOutMs / 1000, cashup_counted = c.CountedMs / 1000,
            cashup_comment = c.Comment, cashup_eod_id = eod?.Id, cashup_eod_open = eod is null ? null : eod.Ended is null,
        };
    }

    private static Reply CashupsFiltered(OpCall call)
    {
        var q = call.Body<CashupListRequest_Api>();
        var store = call.Store;
        var eodNr = q.EodId is { } id ? store.Eods.FirstOrDefault(e => e.Id == id)?.Nr ?? -1 : (int?)null;
        var rows = store.DrawerCashups.Where(c => (q.Statuses is null || q.Statuses.Contains(c.Status))
                                                  && (q.UserId is null || c.UserId == q.UserId || c.UserName == store.Users.FirstOrDefault(u => u.user_id == q.UserId)?.user_name)
                                                  && (eodNr is null || c.EodNr == eodNr))
            .Select(c => Row(store, c));
        var page = Listing.Page(rows, q.Search, string.IsNullOrEmpty(q.SortBy) ? Cashup_Api.SortFields.cashup_nr : q.SortBy,
            string.IsNullOrEmpty(q.SortBy) || q.SortDesc, q.PageIndex, q.PageSize);
        page.ExtendedFiltersApplied = true;   // the EOD and employee keys are honoured
        return Reply.Ok(page);
    }

    // ---------- Paid in, paid out and the float ----------

    /// <summary>The cash-up a cash movement by the caller lands on: their drawer or staff cash, else the shared drawer of their till.</summary>
    private static (Guid Id, string Label, int Nr)? CashTarget(OpCall call)
    {
        var store = call.Store;
        if (store.DrawerOf(call.Caller!.UserId) is { } own) return (own.Id, own.Label, own.Nr);
        if (store.OpenStaffCashup(call.Caller.UserId) is { } bag) return (bag.Id, $"Staff cash {bag.UserName}", bag.Nr);
        if (store.TillOf(call.Caller) is { terminal_type: 0 } till)
        {
            var shared = store.OpenDrawer(till.terminal_id, DrawerCashup.SlotB) ?? store.StartDrawer(till, DrawerCashup.SlotB, null, call.Caller.UserName);
            return (shared.Id, shared.Label, shared.Nr);
        }
        return null;
    }

    private static Reply PaidInOutState(OpCall call)
    {
        var req = call.Body<PaidInOutFloatStateRequest_Api>();
        var store = call.Store;
        var answer = new PaidInOutFloatState_Api
        {
            clocked_in = store.OpenShift(call.Caller!.UserId) is not null, float_allowed = true, paid_out_comment_required = true,
            op_id_supported = true,
        };
        if (ApprovalOps.CheckPin(call, new Need(R.Cash, "pay cash in or out"), req.override_pin, out _) is { } refused)
        {
            answer.code = refused.Code;
            answer.denied_reason = refused.Message;
            return Reply.Ok(answer);
        }
        var target = CashTarget(call);
        answer.allowed = target is not null;
        answer.denied_reason = target is null ? "Cash moves are made at a till or on a staff cash-up." : null;
        answer.has_drawer = target is not null;
        answer.drawer_name = target?.Label;
        answer.cashup_nr = target?.Nr;
        answer.cashup_label = target?.Label;
        var fl = target is { } t ? store.CashLogs.Where(l => l.CashupId == t.Id && l.Type == CashLog.Float).ToList() : [];
        answer.float_is_set = fl.Count > 0;
        answer.float_amount = fl.Count > 0 ? fl.Sum(l => l.Amount) : null;
        answer.float_comment = fl.LastOrDefault()?.Comment;
        return Reply.Ok(answer);
    }

    /// <summary>Books a float (log_type 0), paid in (10) or paid out (11) on the caller's cash and prints its slip.</summary>
    private static Reply PaidInOut(OpCall call)
    {
        var req = call.Body<PaidInOutFloatRequest_Api>();
        var store = call.Store;
        if (req.op_id != Guid.Empty && store.Replies.TryGetValue(req.op_id, out var done) && done is PaidInOutFloatResponse_Api again)
        {
            again.replayed = true;
            return Reply.Ok(again);
        }
        var answer = new PaidInOutFloatResponse_Api { log_type_name = CashLog.TypeName(req.log_type), amount = req.amount, comment = req.comment };
        if (req.log_type is not (CashLog.Float or CashLog.PaidIn or CashLog.PaidOut)) return Reply.Error(answer, "There is no such cash movement.");
        if (req.amount <= 0) return Reply.Error(answer, "Enter an amount above zero.");
        if (req.log_type == CashLog.PaidOut && string.IsNullOrWhiteSpace(req.comment)) return Reply.Error(answer, "Say what the cash was paid out for.");
        if (ApprovalOps.CheckPin(call, new Need(R.Cash, "pay cash in or out"), req.override_pin, out var by) is { } refused)
        {
            answer.code = refused.Code;
            return Reply.Error(answer, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        }
        if (CashTarget(call) is not { } target) return Reply.Error(answer, "Cash moves are made at a till or on a staff cash-up.");
        var floats = store.CashLogs.Where(l => l.CashupId == target.Id && l.Type == CashLog.Float).ToList();
        if (req.log_type == CashLog.Float && floats.Count > 0)
        {
            if (!req.replace_float)
            {
                answer.float_already_set = true;
                answer.float_amount = floats.Sum(l => l.Amount);
                return Reply.Error(answer, $"The float is already {VenueStore.Amount(floats.Sum(l => l.Amount))}: replace it?");
            }
            store.CashLogs.RemoveAll(floats.Contains);
        }
        var amount = VenueStore.Money(req.log_type == CashLog.PaidOut ? -req.amount : req.amount);
        var log = store.AddCashLog(target.Id, req.log_type, amount, req.comment?.Trim(), by?.user_name ?? call.Caller!.UserName);
        store.Print(PrintJob.Report, $"{CashLog.TypeName(log.Type)} {log.Nr}", SlipText(store, log), call.Caller, req.acting_cr_id);
        store.Log(call.Caller, CashLog.TypeName(log.Type), target.Label, VenueStore.Amount(amount));
        answer.cashup_nr = target.Nr;
        answer.cashup_label = target.Label;
        answer.float_amount = store.CashLogs.Where(l => l.CashupId == target.Id && l.Type == CashLog.Float).Select(l => (decimal?)l.Amount).Sum();
        answer.slip_queued = true;
        if (req.op_id != Guid.Empty) store.Replies[req.op_id] = answer;
        return Reply.Ok(answer);
    }
}
