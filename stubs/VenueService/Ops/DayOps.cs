// Stand-in for the venue POS service (see Program.cs). Trading days (EODs) and clock-ins.
using System.Globalization;
using System.Text;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// The trading day (EOD): one is always open; closing it (with the EOD right) clocks people out
/// and checks drawers out as the EOD settings say, refuses while something blocks it, and starts
/// the next. Clock-ins: shifts and breaks, the staff board, and corrections of times.
/// </summary>
public static class DayOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetCurrentEodPair", c => Reply.Ok(c.Store.Eods.OrderByDescending(e => e.Nr).Take(2).Select(e => Summary(c.Store, e)).ToList()));
        ops.Add("GetEods", Eods, R.Reports);
        ops.Add("GetEodsSummary", c =>
        {
            var q = c.Body<SummaryListRequest_Api>();
            return Reply.Ok(ReportOps.Page(c.Store.Eods.Select(e => Summary(c.Store, e)), q, Eods_Api.SortProperties.eod_nr));
        }, R.Reports);
        ops.Add("GetEodState", c => EodState(c, c.Body<EodStateRequest_Api>().override_pin));
        ops.Add("CloseEod", CloseEod);
        ops.Add("PrintClosedEodReport", PrintClosedEod);
        ops.Add("GetClockins", GetClockins, R.Reports);
        ops.Add("UpdateClockinTimes", UpdateTimes, R.Users, R.Write);
        ops.Add("GetEmployeesClockState", c => Reply.Ok(Board(c)));
        ops.Add("GetClockState", c => Reply.Ok(State(c, c.Caller!.UserId)));
        ops.Add("ClockIn", ClockIn);
        ops.Add("ClockOut", ClockOut);
        ops.Add("ClockEmployee", ClockEmployee);
        ops.Add("PrintClockOutSummary", PrintClockOutSummary);
    }

    // ---------- EODs ----------

    public static Eods_Api Summary(VenueStore store, VenueEod e)
    {
        var orders = store.Orders.Where(o => o.EodNr == e.Nr && o.Status is OrderCodes.Pending or OrderCodes.Finished).ToList();
        var closed = orders.Where(o => o.Status == OrderCodes.Finished).ToList();
        var t = orders.ToDictionary(o => o.Id, store.TotalsOf);
        return new Eods_Api
        {
            eod_id = e.Id, eod_nr = e.Nr, eod_status = e.Ended is null ? "O" : "C", eod_started = e.Started, eod_ended = e.Ended,
            total_brutto = orders.Sum(o => t[o.Id].Subtotal), total_brutto_closed = closed.Sum(o => t[o.Id].Subtotal),
            total_netto = orders.Sum(o => t[o.Id].Netto), total_netto_closed = closed.Sum(o => t[o.Id].Netto),
            total_guest_qty = orders.Sum(o => o.Guests), total_guest_qty_closed = closed.Sum(o => o.Guests),
            total_receipts_qty = closed.Count,
        };
    }

    /// <summary>The EOD list; a number searched for is an EOD's number (the pages' "Search EOD #").</summary>
    private static Reply Eods(OpCall call)
    {
        var q = call.Body<EntityListRequest_Api>();
        var rows = call.Store.Eods.Select(e => Row(call.Store, e));
        if (int.TryParse(q.Search?.Trim(), out var nr)) (rows, q.Search) = (rows.Where(e => e.eod_nr == nr), null);
        return Reply.Ok(Listing.Page(rows, q));
    }

    private static Eod_Api Row(VenueStore store, VenueEod e) => new()
    {
        eod_id = e.Id, eod_nr = e.Nr, eod_started = e.Started, eod_ended = e.Ended, eod_created_by = e.CreatedBy, eod_closed_by = e.ClosedBy,
        eod_finalized_nr = store.Orders.Count(o => o.EodNr == e.Nr && o.Status == OrderCodes.Finished),
    };

    private static bool Setting(VenueStore store, string name) => SettingsOps.Value(store, "eod", name) == "1";

    private static EodState_Api BuildState(VenueStore store)
    {
        var eod = store.CurrentEod;
        var open = store.Orders.Where(o => o.IsOpen).ToList();
        var working = store.Clockins.Where(c => c.Type == VenueClockin.Shift && c.Ended is null).ToList();
        var uncounted = store.DrawerCashups.Where(c => c.Status != DrawerCashup.Counted).ToList();
        var bags = store.StaffCashups.Where(c => c.Status == StaffCashup.Open).ToList();
        var s = new EodState_Api
        {
            allowed = true, has_open_eod = true, eod_nr = eod.Nr, eod_started = eod.Started,
            eod_duration = TimeSpan.FromSeconds(Wire.NowUnix - (long)eod.Started).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture),
            pending_orders = open.Count, pending_tables = open.Count(o => o.TableNr is not null), pending_tabs = open.Count(o => o.TableNr is null),
            ignore_open_receipts = Setting(store, "eod_ignore_open_receipts"),
            clocked_in = working.Count, clocked_in_names = working.Select(c => c.UserName).ToArray(),
            auto_empl_clockout = Setting(store, "eod_auto_empl_clockout"),
            uncounted_cashups = uncounted.Count, uncounted_cashup_names = uncounted.Select(c => c.Label).ToArray(),
            ignore_notcounted_cashups = Setting(store, "eod_ignore_notcounted_cashups"),
            auto_cashup_checkout = Setting(store, "eod_auto_cashup_checkout"),
            open_usercashups = bags.Count, open_usercashup_names = bags.Select(c => c.UserName).ToArray(),
            ignore_open_usercashups = Setting(store, "eod_ignore_open_usercashups"),
        };
        var blockers = new List<string>();
        var consequences = new List<string>();
        if (s.pending_orders > 0)
            (s.ignore_open_receipts ? consequences : blockers).Add(s.ignore_open_receipts
                ? $"{s.pending_orders} open orders move to the next day." : $"{s.pending_orders} orders are still open.");
        if (s.clocked_in > 0)
            (s.auto_empl_clockout ? consequences : blockers).Add(s.auto_empl_clockout
                ? $"{s.clocked_in} people will be clocked out." : $"{s.clocked_in} people are still clocked in.");
        var stillOpen = uncounted.Count(c => c.Status == DrawerCashup.Open);
        if (stillOpen > 0 && s.auto_cashup_checkout) consequences.Add($"{stillOpen} drawers will be checked out.");
        if (s.uncounted_cashups > 0)
            (s.ignore_notcounted_cashups ? consequences : blockers).Add(s.ignore_notcounted_cashups
                ? $"{s.uncounted_cashups} drawers stay uncounted." : $"{s.uncounted_cashups} drawers are not counted.");
        if (s.open_usercashups > 0)
            (s.ignore_open_usercashups ? consequences : blockers).Add(s.ignore_open_usercashups
                ? $"{s.open_usercashups} staff cash-ups stay open." : $"{s.open_usercashups} staff cash-ups are not reconciled.");
        s.blockers = blockers.ToArray();
        s.consequences = consequences.ToArray();
        s.can_close = blockers.Count == 0;
        return s;
    }

    private static Reply EodState(OpCall call, string? pin)
    {
        var s = BuildState(call.Store);
        if (ApprovalOps.CheckPin(call, new Need(R.Eod, "close the day"), pin, out _) is { } refused)
        {
            s.allowed = false;
            s.can_close = false;
            s.code = refused.Code;
            s.denied_reason = refused.Message;
        }
        return Reply.Ok(s);
    }

    /// <summary>Closes the open EOD (the one the screen showed) and starts the next.</summary>
    private static Reply CloseEod(OpCall call)
    {
        var req = call.Body<CloseEodRequest_Api>();
        var store = call.Store;
        var answer = new CloseEodResponse_Api();
        if (ApprovalOps.CheckPin(call, new Need(R.Eod, "close the day"), req.override_pin, out var by) is { } refused)
        {
            answer.code = refused.Code;
            return Reply.Error(answer, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        }
        var eod = store.CurrentEod;
        var state = BuildState(store);
        if (req.eod_nr != eod.Nr)
        {
            answer.eod_changed = true;
            answer.state = state;
            return Reply.Error(answer, $"EOD {req.eod_nr} is no longer the open day: EOD {eod.Nr} is.", 409);
        }
        if (!state.can_close)
        {
            answer.code = "CLOSE_BLOCKED";
            answer.state = state;
            return Reply.Error(answer, "The day cannot be closed yet: " + string.Join(" ", state.blockers));
        }
        var who = by?.user_name ?? call.Caller!.UserName;
        if (state.auto_empl_clockout)
            foreach (var c in store.Clockins.Where(c => c.Ended is null)) c.Ended = VenueStore.Now;
        if (state.auto_cashup_checkout)
            foreach (var c in store.DrawerCashups.Where(c => c.Status == DrawerCashup.Open))
                (c.Status, c.CheckedOutMs, c.CheckedOutBy) = (DrawerCashup.CheckedOut, VenueStore.NowMs, who);
        eod.Ended = VenueStore.Now;
        eod.ClosedBy = who;
        var next = new VenueEod { Id = Guid.NewGuid(), Nr = eod.Nr + 1, Started = VenueStore.Now, CreatedBy = who };
        store.Eods.Add(next);
        // Open orders carried over belong to the new day from now on.
        foreach (var o in store.Orders.Where(o => o.IsOpen)) (o.EodNr, o.EodId) = (next.Nr, next.Id);
        store.Log(call.Caller, "Close EOD", $"EOD {eod.Nr}", who);
        if (Setting(store, "eod_print_report"))
            store.Print(PrintJob.Report, $"EOD {eod.Nr}", ReportOps.SalesSummaryText(store, ReportOps.OrdersOfEods(store, eod.Nr, eod.Nr), $"EOD {eod.Nr}"), call.Caller, null);
        answer.closed = true;
        answer.closed_eod_nr = eod.Nr;
        answer.next_eod_note = $"EOD {next.Nr} is open.";
        answer.report_offer = true;
        answer.state = BuildState(store);
        return Reply.Ok(answer);
    }

    private static Reply PrintClosedEod(OpCall call)
    {
        var req = call.Body<PrintClosedEodReportRequest_Api>();
        var store = call.Store;
        if (store.Eod(req.eod_nr) is not { Ended: not null } eod) return Reply.Error(new PrintReportSlipsResponse_Api(), $"EOD {req.eod_nr} is not closed.", 404);
        if (ApprovalOps.CheckPin(call, new Need(R.Reports, "print day reports"), req.override_pin, out _) is { } refused)
            return Reply.Error(new PrintReportSlipsResponse_Api { code = refused.Code }, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        var job = store.Print(PrintJob.Report, $"Sales Summary EOD {eod.Nr}",
            ReportOps.SalesSummaryText(store, ReportOps.OrdersOfEods(store, eod.Nr, eod.Nr), $"EOD {eod.Nr}"), call.Caller, null);
        return Reply.Ok(new PrintReportSlipsResponse_Api { queued_names = [job.Title] });
    }

    // ---------- Clock-ins ----------

    public static Clockin_Api ClockinRow(VenueStore store, VenueClockin c) => new()
    {
        clockin_id = c.Id, clockin_user_id = c.UserId, clockin_user_name = c.UserName, clockin_type_name = c.TypeName,
        clockin_job_name = c.JobName, clockin_started = c.Started, clockin_ended = c.Ended,
        clockin_started_local = store.Local(c.Started).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        clockin_ended_local = c.Ended is { } e ? store.Local(e).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : null,
    };

    private static Reply GetClockins(OpCall call)
    {
        var q = call.Body<ClockinListRequest_Api>();
        var (from, to) = OrderListOps.Range(call.Store, q.FromDate, q.ToDate);
        var rows = call.Store.Clockins.Where(c => (from is null || (c.Ended ?? VenueStore.Now) >= from) && (to is null || c.Started <= to))
            .Select(c => ClockinRow(call.Store, c));
        return Reply.Ok(Listing.Page(rows, null, nameof(Clockin_Api.clockin_started), true, q.PageIndex, q.PageSize));
    }

    /// <summary>New start and end from the venue's own clock text; an open shift may stay open.</summary>
    private static Reply UpdateTimes(OpCall call)
    {
        var req = call.Body<ClockinTimesUpdateRequest_Api>();
        var store = call.Store;
        var fail = (string m) => Reply.Error(new EntityResult_Api<Clockin_Api>(), m);
        if (store.Clockins.FirstOrDefault(c => c.Id == req.clockin_id) is not { } c) return EntityTables.NotFound<Clockin_Api>();
        static DateTime? Parse(string? s) => DateTime.TryParseExact(s, ["yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss"],
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        if (Parse(req.clockin_started_local) is not { } start) return fail("The start time could not be read.");
        DateTime? end = null;
        if (!string.IsNullOrWhiteSpace(req.clockin_ended_local) && (end = Parse(req.clockin_ended_local)) is null) return fail("The end time could not be read.");
        if (end is null && c.Ended is not null) return fail("A closed shift needs an end time.");
        var (s, e) = (store.Unix(start), end is { } en ? store.Unix(en) : (ulong?)null);
        if (e is { } ee && ee <= s) return fail("The end must come after the start.");
        if (s > VenueStore.Now || e > VenueStore.Now) return fail("Times cannot be in the future.");
        if (store.Clockins.Any(x => x.Id != c.Id && x.UserId == c.UserId && x.Type == c.Type && x.Started < (e ?? VenueStore.Now) && (x.Ended ?? VenueStore.Now) > s))
            return fail($"This overlaps another {c.TypeName.ToLowerInvariant()} of {c.UserName}.");
        store.Log(call.Caller, "Change clock-in times", c.UserName, $"{req.clockin_started_local} - {req.clockin_ended_local ?? "open"}");
        (c.Started, c.Ended) = (s, e);
        return Reply.Ok(new EntityResult_Api<Clockin_Api> { Item = ClockinRow(store, c) });
    }

    private static List<UserJobLookup_Api> Jobs(VenueStore store) => store.Table<UserJob_Api>().Of<UserJob_Api>().Where(j => j.userjob_is_active)
        .Select(j => new UserJobLookup_Api { userjob_id = j.userjob_id, userjob_name = j.userjob_name }).ToList();

    private static EmployeesClockStateResponse_Api Board(OpCall call)
    {
        var store = call.Store;
        return new EmployeesClockStateResponse_Api
        {
            can_clock_others = store.Granted(call.Caller!, R.Authorize),
            job_choices = Jobs(store),
            employees = store.Users.Where(u => u.is_active).OrderBy(u => u.user_name).Select(u =>
            {
                var shift = store.OpenShift(u.user_id);
                return new EmployeeClockState_Api
                {
                    user_id = u.user_id, name = u.user_name, nr = u.user_nr, clock_state = store.ClockState(u.user_id),
                    clockin_started = shift is null ? null : shift.Started * 1000,
                    break_started = store.Clockins.FirstOrDefault(c => c.UserId == u.user_id && c.Type == VenueClockin.Break && c.Ended is null)?.Started * 1000,
                    userjob_name = shift?.JobName, jobs = Jobs(store),
                };
            }).ToList(),
        };
    }

    private static ClockStateResponse_Api State(OpCall call, Guid userId, VenueClockin? ended = null)
    {
        var store = call.Store;
        var shift = store.OpenShift(userId);
        var onBreak = store.Clockins.FirstOrDefault(c => c.UserId == userId && c.Type == VenueClockin.Break && c.Ended is null);
        var state = store.ClockState(userId);
        return new ClockStateResponse_Api
        {
            clock_state = state, clockin_started = shift is null ? null : shift.Started * 1000, break_started = onBreak is null ? null : onBreak.Started * 1000,
            userjob_name = shift?.JobName, jobs = Jobs(store),
            clock_display = state switch
            {
                "in" => $"Clocked in since {store.Local(shift!.Started):HH:mm}",
                "break" => $"On a break since {store.Local(onBreak!.Started):HH:mm}",
                _ => "Clocked out",
            },
            pending_orders = store.Orders.Count(o => o.IsOpen && o.UserId == userId),
            clockout_summary_offer = ended is not null, clockout_clockin_id = ended?.Id, clockout_user_name = ended?.UserName,
        };
    }

    private static Reply ClockIn(OpCall call)
    {
        var req = call.Body<ClockInRequest_Api>();
        if (call.Store.UserOf(call.Caller!) is not { } me) return Reply.Refuse(403, "Sign in with your own PIN to clock in.");
        return Clock(call, me, "in", req.userjob_id);
    }

    private static Reply ClockOut(OpCall call)
    {
        if (call.Store.UserOf(call.Caller!) is not { } me) return Reply.Refuse(403, "Sign in with your own PIN to clock out.");
        return Clock(call, me, "out", null);
    }

    /// <summary>The staff board's row action: in, out, break_start or break_end for someone; others need the authorise right.</summary>
    private static Reply ClockEmployee(OpCall call)
    {
        var req = call.Body<ClockEmployeeRequest_Api>();
        var store = call.Store;
        if (store.Users.FirstOrDefault(u => u.user_id == req.target_user_id && u.is_active) is not { } target)
            return Reply.Error(new ClockStateResponse_Api(), "There is no such employee.", 404);
        if (target.user_id != call.Caller!.UserId
            && ApprovalOps.CheckPin(call, new Need(R.Authorize, "clock others in or out"), req.override_pin, out _) is { } refused)
            return Reply.Error(new ClockStateResponse_Api { code = refused.Code }, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        return Clock(call, target, req.action, req.userjob_id);
    }

    private static Reply Clock(OpCall call, VenueUser who, string? action, Guid? job)
    {
        var store = call.Store;
        var fail = (string m) => Reply.Error(State(call, who.user_id), m);
        VenueClockin? ended = null;
        switch (action, store.ClockState(who.user_id))
        {
            case ("in", "out"):
                if (job is { } j && store.Table<UserJob_Api>().Find(j) is not UserJob_Api { userjob_is_active: true }) return fail("There is no such job.");
                store.ClockIn(who, job);
                break;
            case ("out", "in" or "break"):
                if (store.Orders.Count(o => o.IsOpen && o.UserId == who.user_id) is > 0 and var n)
                    return fail($"{who.user_name} still has {n} open orders: hand them over first.");
                ended = store.ClockOut(who.user_id);
                break;
            case ("break_start", "in"):
                store.Clockins.Add(new VenueClockin
                {
                    Id = Guid.NewGuid(), UserId = who.user_id, UserName = who.user_name, Type = VenueClockin.Break, Started = VenueStore.Now,
                    JobId = store.OpenShift(who.user_id)?.JobId, JobName = store.OpenShift(who.user_id)?.JobName,
                });
                break;
            case ("break_end", "break"):
                foreach (var b in store.Clockins.Where(c => c.UserId == who.user_id && c.Type == VenueClockin.Break && c.Ended is null)) b.Ended = VenueStore.Now;
                break;
            case (_, var now):
                return fail($"{who.user_name} is {(now == "in" ? "clocked in" : now == "break" ? "on a break" : "clocked out")}: \"{action}\" does not apply.");
        }
        store.Log(call.Caller, "Clock " + action, who.user_name);
        return Reply.Ok(State(call, who.user_id, ended));
    }

    private static Reply PrintClockOutSummary(OpCall call)
    {
        var req = call.Body<PrintClockOutSummaryRequest_Api>();
        var store = call.Store;
        if (store.Clockins.FirstOrDefault(c => c.Id == req.clockin_id) is not { } c) return Reply.Error(new PrintReportSlipsResponse_Api(), "There is no such clock-in.", 404);
        if (c.UserId != call.Caller!.UserId
            && ApprovalOps.CheckPin(call, new Need(R.Authorize, "print another person's shift"), req.override_pin, out _) is { } refused)
            return Reply.Error(new PrintReportSlipsResponse_Api { code = refused.Code }, refused.Message, refused.Code == CashupCodes.Forbidden ? 403 : 401);
        var end = c.Ended ?? VenueStore.Now;
        var orders = store.Orders.Where(o => o.UserId == c.UserId && o.Created >= c.Started && o.Created <= end && o.Status == OrderCodes.Finished).ToList();
        var pays = orders.SelectMany(o => o.LivePayments).Where(p => p.UserId == c.UserId).ToList();
        var breaks = store.Clockins.Where(b => b.UserId == c.UserId && b.Type == VenueClockin.Break && b.Started >= c.Started && b.Started <= end)
            .Sum(b => (long)((b.Ended ?? VenueStore.Now) - b.Started));
        var sb = new StringBuilder();
        sb.AppendLine($"SHIFT SUMMARY  {c.UserName}");
        sb.AppendLine($"{store.Local(c.Started):yyyy-MM-dd HH:mm} - {(c.Ended is { } e ? store.Local(e).ToString("HH:mm") : "still on")}");
        sb.AppendLine($"Worked {TimeSpan.FromSeconds((long)(end - c.Started) - breaks):hh\\:mm}  (breaks {TimeSpan.FromSeconds(breaks):hh\\:mm})");
        sb.AppendLine($"Orders closed {orders.Count}   Sales {VenueStore.Amount(orders.Sum(o => store.TotalsOf(o).Subtotal))}");
        foreach (var g in pays.GroupBy(p => p.Name)) sb.AppendLine($"{g.Key,-20}{VenueStore.Amount(g.Sum(p => p.Base)),12}");
        sb.AppendLine($"Tips {VenueStore.Amount(pays.Sum(p => p.Tip))}");
        var job = store.Print(PrintJob.Report, $"Shift {c.UserName}", sb.ToString(), call.Caller, null);
        return Reply.Ok(new PrintReportSlipsResponse_Api { queued_names = [job.Title] });
    }
}
