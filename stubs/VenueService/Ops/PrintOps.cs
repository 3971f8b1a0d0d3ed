// Stand-in for the venue POS service (see Program.cs). Print jobs, their text and status, and back-office receipt prints.
using System.Globalization;
using JalsaLix.ApiContracts;
using R = VenueService.Rights;

namespace VenueService;

/// <summary>
/// Every print the service makes is recorded as a job with its text. No printer is attached to
/// this venue service, so jobs go to the screen-preview printer and count as printed at once
/// (at a switched-off area they fail);
/// the till reads their status and the back office previews their text.
/// </summary>
public static class PrintOps
{
    public static void Map(OpRegistry ops)
    {
        ops.Add("GetPrintJobs", GetPrintJobs);
        ops.Add("GetPrintJobText", GetPrintJobText);
        ops.Add("GetPosPrintStatus", GetPosPrintStatus);
        ops.Add("GetPrintQueueStatus", GetPrintQueueStatus);
        ops.Add("GetCashRegisters", c => Reply.Ok(Listing.Page(c.Store.Table<Terminal_Api>().Of<Terminal_Api>().Select(CashRegister), c.Body<EntityListRequest_Api>())));
        ops.Add("BackOfficeReceiptPrint", BackOfficeReceiptPrint);
    }

    private static string When(VenueStore store, ulong unix) => store.Local(unix).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    public static PrintJob_Api Row(VenueStore store, PrintJob j) => new()
    {
        job_id = j.Id, doctype = j.DocType, doctype_name = PrintJob.DocTypeName(j.DocType), status = j.Status, status_name = PrintJob.StatusName(j.Status),
        title = j.Title, copies = j.Copies, attempts = 1, devgroup_name = j.DevGroup, is_virtual = true, created = When(store, j.Created),
        last_attempt = When(store, j.Created), target_cr_title = j.AreaTitle, area_cr_title = j.AreaTitle, printer_name = VenueStore.PreviewPrinter,
        order_nr = j.OrderNr, order_id = j.OrderId ?? Guid.Empty, order_number = j.OrderNumber, has_text = j.Text.Length > 0,
    };

    /// <summary>
    /// A terminal as a print area. The service prints every job itself (on the screen-preview
    /// printer), so an active till's area is usable; a screen or tablet prints at a till's area.
    /// </summary>
    private static CashRegister_Api CashRegister(Terminal_Api t) => new()
    {
        cashregister_id = t.terminal_id, cashregister_nr = t.terminal_nr, cashregister_descr = t.terminal_descr,
        cashregister_type = t.terminal_type, cashregister_type_name = t.terminal_type_name, cashregister_parent_cr_id = t.terminal_parent_cr_id,
        cashregister_lan_only = t.terminal_lan_only_mode is { } mode ? mode > 0 : t.terminal_site_lan_only, cashregister_lan_only_source = t.terminal_lan_only_mode is null ? "site" : "terminal",
        cashregister_print_kind = "service",
        cashregister_print_unusable = !t.terminal_is_active ? "This terminal is switched off."
            : t.terminal_type != 0 ? $"{VenueStore.TerminalTitle(t)} has no printers: it prints at a till's area." : null,
    };

    private static Reply GetPrintJobs(OpCall call)
    {
        var req = call.Body<PrintJobsRequest_Api>();
        var store = call.Store;
        var jobs = store.PrintJobs.Where(j => j.OrderId == req.order_id && (req.op_id is null || req.op_id == Guid.Empty || j.OpId == req.op_id)).OrderBy(j => j.Created).ToList();
        return Reply.Ok(new PrintJobsResponse_Api
        {
            printing_enabled = true,
            jobs = jobs.Select(j => Row(store, j)).ToList(),
            waiting_at = jobs.FirstOrDefault(j => j.Status < PrintJob.Done) is { } w ? When(store, w.Created) : null,
        });
    }

    private static Reply GetPrintJobText(OpCall call)
    {
        var store = call.Store;
        if (store.PrintJobs.FirstOrDefault(j => j.Id == call.Body<PrintJobTextRequest_Api>().job_id) is not { } j)
            return Reply.Error(new PrintJobTextResponse_Api(), "There is no such print job.", 404);
        return Reply.Ok(new PrintJobTextResponse_Api { title = j.Title, printer_name = VenueStore.PreviewPrinter, created = When(store, j.Created), text = j.Text });
    }

    /// <summary>Where this till's prints go, and what is waiting or failing there.</summary>
    private static Reply GetPosPrintStatus(OpCall call)
    {
        var store = call.Store;
        var req = call.Body<PosPrintStatusRequest_Api>();
        var area = store.PrintArea(call.Caller, req.area_cr_id);
        var till = store.TillOf(call.Caller!);
        var jobs = store.PrintJobs.Where(j => area is null || j.AreaCrId == area.terminal_id).ToList();
        int Count(int status) => jobs.Count(j => j.Status == status);
        return Reply.Ok(new PosPrintStatusResponse_Api
        {
            pos_title = till is null ? "Back office" : VenueStore.TerminalTitle(till),
            scope_cr_ids = area is null ? [] : [area.terminal_id],
            is_till = till is not null,
            can_act = till is not null,
            printing_enabled = true,
            server_now = When(store, VenueStore.Now),
            waiting = Count(PrintJob.Waiting),
            failing = Count(PrintJob.Failed),
            devices = area is null ? [] :
            [
                new PosPrintDevice_Api
                {
                    name = VenueStore.PreviewPrinter, host = area.terminal_hostname, host_title = VenueStore.TerminalTitle(area),
                    waiting = Count(PrintJob.Waiting), failing = Count(PrintJob.Failed),
                    since = jobs.Count > 0 ? When(store, jobs.Max(j => j.Created)) : null,
                },
            ],
            bo_area_cr_id = area?.terminal_id,
            bo_area_title = area is null ? null : VenueStore.TerminalTitle(area),
            bo_area_usable = area is not null,
            prints_at = area is null ? null : $"{VenueStore.TerminalTitle(area)} ({VenueStore.PreviewPrinter})",
        });
    }

    /// <summary>
    /// The whole venue's queue: what waits, what failed (a slip for a switched-off area) and the
    /// oldest slip not yet printed (counts only: no job rows). This service never gives up on a
    /// slip, so none is abandoned.
    /// </summary>
    private static Reply GetPrintQueueStatus(OpCall call)
    {
        var store = call.Store;
        var open = store.PrintJobs.Where(j => j.Status != PrintJob.Done).OrderBy(j => j.Created).ToList();
        return Reply.Ok(new PrintQueueStatusResponse_Api
        {
            printing_enabled = true,
            server_now = When(store, VenueStore.Now),
            waiting = open.Count(j => j.Status is PrintJob.Waiting or PrintJob.Printing),
            failing = open.Count(j => j.Status == PrintJob.Failed),
            oldest_waiting = open.FirstOrDefault() is { } first ? When(store, first.Created) : null,
            oldest_waiting_host = open.FirstOrDefault()?.AreaTitle,
            done = store.PrintJobs.Count - open.Count,
        });
    }

    /// <summary>A receipt copy (needs the authorise right or a PIN), a kitchen resend, or a Zapper payment slip, from the back office.</summary>
    private static Reply BackOfficeReceiptPrint(OpCall call)
    {
        var req = call.Body<BackOfficeReceiptPrintRequest_Api>();
        var store = call.Store;
        if (req.op_id != Guid.Empty && store.Replies.TryGetValue(req.op_id, out var done) && done is BackOfficeReceiptPrintResponse_Api again)
            return Reply.Ok(new BackOfficeReceiptPrintResponse_Api { jobs = again.jobs, printed_at = again.printed_at, replayed = true });
        if (store.Order(req.receipt_id) is not { } o) return Reply.Error(new BackOfficeReceiptPrintResponse_Api(), "There is no such receipt.", 404);
        var area = store.PrintArea(call.Caller, req.acting_cr_id);
        var answer = new BackOfficeReceiptPrintResponse_Api { printed_at = area is null ? "Back office" : VenueStore.TerminalTitle(area) };
        switch (req.action)
        {
            case BackOfficeReceiptPrintRequest_Api.ActionCopy:
                if (o.Status != OrderCodes.Finished) return Reply.Error(answer, $"Order {o.Number} is not closed.");
                if (ApprovalOps.CheckPin(call, new Need(R.Authorize, "print a copy of a receipt"), req.override_pin, out _) is { } refused)
                {
                    // The back office offers the PIN pad on these two codes (BoReceiptPrint).
                    answer.code = string.IsNullOrWhiteSpace(req.override_pin) ? OrderOpErrors.PERMISSION : OrderOpErrors.OVERRIDE_DENIED;
                    return Reply.Error(answer, refused.Message);
                }
                store.Print(PrintJob.Receipt, $"Copy {o.Number}", store.ReceiptText(o, "COPY"), call.Caller, req.acting_cr_id, o, req.op_id);
                o.CopiesQty++;
                answer.jobs = 1;
                break;
            case BackOfficeReceiptPrintRequest_Api.ActionKitchenResend:
                var tickets = store.KitchenTickets.Where(k => k.OrderId == o.Id && k.Kind == "new").ToList();
                if (tickets.Count == 0) return Reply.Error(answer, $"Order {o.Number} sent nothing to the kitchen.");
                foreach (var k in tickets) store.Print(PrintJob.Kitchen, $"{k.DevGroup} {o.Number} (reprint)", "REPRINT\n" + k.Text, call.Caller, req.acting_cr_id, o, req.op_id, k.DevGroup);
                answer.jobs = tickets.Count;
                break;
            case BackOfficeReceiptPrintRequest_Api.ActionZapperConfirmation:
                var zapper = o.LivePayments.Where(p => p.Name.Contains("Zapper", StringComparison.OrdinalIgnoreCase)).ToList();
                if (zapper.Count == 0)
                {
                    answer.code = "NO_ZAPPER";
                    return Reply.Error(answer, $"Order {o.Number} has no Zapper payment.");
                }
                store.Print(PrintJob.Receipt, $"Zapper {o.Number}", $"ZAPPER PAYMENT\nOrder {o.Number}\n" + string.Join("\n", zapper.Select(p => $"{p.Name} {VenueStore.Amount(p.Total)}")),
                    call.Caller, req.acting_cr_id, o, req.op_id);
                answer.jobs = 1;
                break;
            default:
                return Reply.Error(answer, $"There is no print action \"{req.action}\".");
        }
        store.Log(call.Caller, "Back-office print", o.Number, req.action, o);
        if (req.op_id != Guid.Empty) store.Replies[req.op_id] = answer;
        return Reply.Ok(answer);
    }
}
