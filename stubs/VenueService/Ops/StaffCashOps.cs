// Stand-in for the venue POS service (see Program.cs). Staff cash-ups: a waiter's own cash, floats handed out and drops taken in.
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// A staff cash-up is the cash one person carries: the float handed to them, the cash they take
/// on orders (when they hold no drawer), less the drops they hand in. At the end it is counted and
/// reconciled. Anyone sees their own; opening, moving cash and counting for others need the cash right.
/// </summary>
public static class StaffCashOps
{
    public const string Open = "open", Drop = "drop", Float = "float";

    public static void Map(OpRegistry ops)
    {
        ops.Add("GetUserCashup", GetUserCashup);
        ops.Add("UserCashupAction", Act);
    }

    public static UserCashupBreakdown_Api Breakdown(VenueStore store, StaffCashup c)
    {
        var pays = store.PaymentsOf(c.Id).Select(x => x.Payment).ToList();
        var logs = store.CashLogs.Where(l => l.CashupId == c.Id).ToList();
        var b = new UserCashupBreakdown_Api
        {
            cash_net = pays.Where(p => p.IsCash).Sum(p => p.Base),
            cash_tips = pays.Where(p => p.IsCash).Sum(p => p.Tip),
            card_tips = pays.Where(p => !p.IsCash).Sum(p => p.Tip),
            other_cashback = pays.Sum(p => p.Cashback),
            float_total = logs.Where(l => l.Type == CashLog.Float).Sum(l => l.Amount),
            drops_total = logs.Where(l => l.Type == CashLog.Drop).Sum(l => l.Amount),
            paid_inout = logs.Where(l => l.Type is CashLog.PaidIn or CashLog.PaidOut).Sum(l => l.Amount),
            tips_kept = c.TipsKept,
            payments_count = pays.Count,
            orders_count = store.PaymentsOf(c.Id).Select(x => x.Order.Id).Distinct().Count(),
            tenders = pays.GroupBy(p => p.PaymentId).Select(g => new UserCashupTender_Api
            {
                payment_id = g.Key, payment_name = g.First().Name, is_cash = g.First().IsCash, count = g.Count(),
                base_brutto = g.Sum(p => p.Base), tip_brutto = g.Sum(p => p.Tip), cashback_brutto = g.Sum(p => p.Cashback), total_brutto = g.Sum(p => p.Total),
            }).ToList(),
        };
        // The cash to hand in: the float and cash takings with their tips, less cash paid out as
        // cashback, drops already handed in (negative) and the tips the person keeps.
        b.expected_hand_in = b.float_total + b.cash_net + b.cash_tips - b.other_cashback + b.drops_total + b.paid_inout - b.tips_kept;
        return b;
    }

    public static UserCashup_Api Row(VenueStore store, StaffCashup c, bool withPayments)
    {
        var b = Breakdown(store, c);
        return new UserCashup_Api
        {
            user_cashup_id = c.Id, nr = c.Nr, status = c.Status, status_name = c.Status == StaffCashup.Open ? "Open" : "Reconciled",
            user_id = c.UserId, user_name = c.UserName, eod_nr = c.EodNr, created = c.Created, opened_by = c.OpenedBy,
            expected_cash_brutto = b.expected_hand_in, declared_cash_brutto = c.Declared, tips_kept_brutto = c.TipsKept,
            variance_brutto = c.Declared is { } d ? d - b.expected_hand_in : null, comment = c.Comment, reconciled = c.ReconciledAt,
            reconciled_by = c.ReconciledBy, breakdown = b,
            logs = store.CashLogs.Where(l => l.CashupId == c.Id).OrderBy(l => l.CreatedMs).Select(l => new UserCashupLog_Api
            {
                log_id = l.Id, log_type = l.Type, log_type_name = CashLog.TypeName(l.Type), amount = l.Amount, comment = l.Comment,
                created_by = l.Employee, created = l.CreatedMs / 1000,
            }).ToList(),
            payments = withPayments ? store.PaymentsOf(c.Id).OrderBy(x => x.Payment.Created).Select(x => new UserCashupPayment_Api
            {
                rpayment_id = x.Payment.Id, receipt_id = x.Order.Id, receipt_number = x.Order.Number, payment_name = x.Payment.Name,
                is_active = !x.Payment.Voided, status_name = x.Payment.Voided ? "Voided" : "Active", base_brutto = x.Payment.Base,
                tip_brutto = x.Payment.Tip, cashback_brutto = x.Payment.Cashback, total_brutto = x.Payment.Total, created = x.Payment.Created,
            }).ToList() : null!,
        };
    }

    private static T Fill<T>(OpCall call, T answer, StaffCashup? c, bool withPayments) where T : UserCashupResponse_Api
    {
        var manager = call.Store.Granted(call.Caller!, R.Cash);
        answer.enabled = true;
        answer.exists = c is not null;
        answer.is_self = c is null || c.UserId == call.Caller!.UserId;
        answer.can_manage = manager;
        answer.can_move_cash = manager;
        answer.allow_review_orders = true;
        answer.cashup = c is null ? null! : Row(call.Store, c, withPayments);
        return answer;
    }

    /// <summary>By id; or by person and EOD; or, with neither, the caller's open one (else their newest).</summary>
    private static Reply GetUserCashup(OpCall call)
    {
        var req = call.Body<UserCashupRequest_Api>();
        var store = call.Store;
        var who = req.user_id ?? call.Caller!.UserId;
        var c = req.user_cashup_id is { } id
            ? store.StaffCashups.FirstOrDefault(x => x.Id == id)
            : store.StaffCashups.Where(x => x.UserId == who && (req.eod_nr is null || x.EodNr == req.eod_nr))
                .OrderBy(x => x.Status).ThenByDescending(x => x.Created).FirstOrDefault();
        if (req.user_cashup_id is not null && c is null) return Reply.Error(new UserCashupResponse_Api(), "There is no such cash-up.", 404);
        if (c is not null && c.UserId != call.Caller!.UserId && !store.Granted(call.Caller, R.Cash))
            return Reply.Refuse(403, "Only your own cash-up, unless you have the cash right.");
        return Reply.Ok(Fill(call, new UserCashupResponse_Api(), c, req.include_payments));
    }

    private static Reply Act(OpCall call)
    {
        var req = call.Body<UserCashupActionRequest_Api>();
        var store = call.Store;
        if (req.op_id != Guid.Empty && store.Replies.TryGetValue(req.op_id, out var done) && done is UserCashupActionResponse_Api again)
        {
            again.replayed = true;
            return Reply.Ok(again);
        }
        var answer = new UserCashupActionResponse_Api();
        var by = call.Caller!.UserName;
        StaffCashup? c;
        if (req.action == Open)
        {
            if (!store.Granted(call.Caller, R.Cash)) return Reply.Refuse(403, "Opening a staff cash-up needs the cash right.");
            var user = store.Users.FirstOrDefault(u => u.user_id == req.user_id && u.is_active);
            if (user is null) return Reply.Error(Fill(call, answer, null, false), "Pick an employee.");
            c = store.OpenStaffCashup(user.user_id);
            if (c is null)
            {
                c = store.StartStaffCashup(user, by);
                store.Log(call.Caller, "Open staff cash-up", user.user_name);
                answer.Message = $"Cash-up {c.Nr} is open for {user.user_name}.";
            }
            else answer.Message = $"{user.user_name} already has cash-up {c.Nr}.";
        }
        else
        {
            c = store.StaffCashups.FirstOrDefault(x => x.Id == req.user_cashup_id);
            if (c is null) return Reply.Error(Fill(call, answer, null, false), "There is no such cash-up.", 404);
            if (c.UserId != call.Caller.UserId && !store.Granted(call.Caller, R.Cash))
                return Reply.Refuse(403, "Only your own cash-up, unless you have the cash right.");
            if (c.Status != StaffCashup.Open) return Reply.Error(Fill(call, answer, c, false), $"Cash-up {c.Nr} is already reconciled.");
            switch (req.action)
            {
                case Drop or Float:
                    if (!store.Granted(call.Caller, R.Cash)) return Reply.Refuse(403, "Moving staff cash needs the cash right.");
                    if (req.amount is not > 0) return Reply.Error(Fill(call, answer, c, false), "Enter an amount above zero.");
                    var amount = VenueStore.Money(req.amount.Value);
                    var log = store.AddCashLog(c.Id, req.action == Drop ? CashLog.Drop : CashLog.Float, req.action == Drop ? -amount : amount, req.comment, by);
                    store.Print(PrintJob.Report, $"{CashLog.TypeName(log.Type)} {c.UserName}", CashOps.SlipText(store, log), call.Caller, req.acting_cr_id);
                    answer.slip_queued = true;
                    answer.Message = $"{CashLog.TypeName(log.Type)} of {VenueStore.Amount(amount)} booked for {c.UserName}.";
                    break;
                case DrawerCashupActions.Count:
                    if (c.UserId == call.Caller.UserId && !store.Granted(call.Caller, R.Cash))
                        return Reply.Refuse(403, "A manager counts the cash you hand in.");
                    if (req.amount is null) return Reply.Error(Fill(call, answer, c, false), "Enter the cash counted.");
                    c.TipsKept = VenueStore.Money(req.tips_kept ?? 0);
                    c.Declared = VenueStore.Money(req.amount.Value);
                    c.Status = StaffCashup.Reconciled;
                    c.ReconciledAt = VenueStore.Now;
                    c.ReconciledBy = by;
                    if (!string.IsNullOrWhiteSpace(req.comment)) c.Comment = req.comment.Trim();
                    answer.Message = $"Cash-up {c.Nr} of {c.UserName} is reconciled.";
                    break;
                case DrawerCashupActions.Comment:
                    if (string.IsNullOrWhiteSpace(req.comment)) return Reply.Error(Fill(call, answer, c, false), "The comment is empty.");
                    c.Comment = string.IsNullOrWhiteSpace(c.Comment) ? req.comment.Trim() : c.Comment + "\n" + req.comment.Trim();
                    break;
                default:
                    return Reply.Error(Fill(call, answer, c, false), $"There is no staff cash step \"{req.action}\".");
            }
            store.Log(call.Caller, "Staff cash " + req.action, c.UserName, req.amount is { } a ? VenueStore.Amount(a) : req.comment);
        }
        Fill(call, answer, c, false);
        if (req.op_id != Guid.Empty) store.Replies[req.op_id] = answer;
        return Reply.Ok(answer);
    }
}
