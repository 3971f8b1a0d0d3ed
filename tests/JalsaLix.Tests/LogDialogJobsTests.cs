using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The back-office dialogs whose openers are missing (jobs.md §4, §5): each opened the way its
/// opener would, signed in as the manager, against the venue stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class LogDialogJobsTests(VenueFixture venue)
{
    private static readonly Guid Burger = Guid.Parse("00000000-0000-0000-0010-000000000003");
    private static readonly Guid Cash = Guid.Parse("00000000-0000-0000-0012-000000000001");

    /// <summary>A waiter's order of a burger, sent to the kitchen, paid cash and closed.</summary>
    internal static async Task<(Guid Id, string Number)> ClosedOrderAsync(JalsaLixApi waiter)
    {
        var id = await VenueFixture.OpenOrderAsync(waiter);
        async Task<OrderOpsResponse_Api> Op(OrderOpCommand_Api cmd)
        {
            cmd.OpId = Guid.NewGuid();
            var r = (await waiter.SendOrderOpAsync(id, cmd)).Value!;
            Assert.False(r.IsError, r.Message);
            return r;
        }
        await Op(new() { Op = OrderOpNames.AddItems, AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = Burger, qty = 1 }] } });
        var sent = await Op(new() { Op = OrderOpNames.SendToKitchen, SendToKitchen = new SendToKitchenArgs_Api() });
        await Op(new() { Op = OrderOpNames.AddPayment, AddPayment = new AddPaymentArgs_Api { payment_id = Cash, amount_brutto = sent.Order.order_total_due } });
        var done = await Op(new() { Op = OrderOpNames.FinalizeOrder, FinalizeOrder = new FinalizeOrderArgs_Api() });
        return (id, done.Order.order_number);
    }

    private static async Task<string> ShownAsync(Ui ui, string gone)
    {
        ui.Dialogs.WaitForAssertion(() => Assert.DoesNotContain(gone, ui.Dialogs.Markup), TimeSpan.FromSeconds(10));
        return ui.Dialogs.Markup;
    }

    [Fact]
    public async Task Audit_log_dialog_shows_the_entry_and_asks_the_venue_for_its_details()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var row = new AuditSumDto { Id = Guid.NewGuid(), Function = "Back-office print", User = "Mia Manager", Receipt = "1042", ReceiptId = Guid.NewGuid() };
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<AuditLogDialog>("Log", new DialogParameters<AuditLogDialog> { { x => x.Row, row } }));
        ui.Sees("No detail logs.");
        Assert.Contains("Back-office print", ui.Dialogs.Markup);
        Assert.Contains("Order #1042", ui.Dialogs.Markup);

        // Without an id there is nothing to ask for.
        ui.Click("Close");
        row.Id = null;
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<AuditLogDialog>("Log", new DialogParameters<AuditLogDialog> { { x => x.Row, row } }));
        ui.Sees("This site's POS doesn't send the log's details yet.");
    }

    [Fact]
    public async Task Session_audit_dialog_lists_what_a_sign_in_did()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var (order, number) = await ClosedOrderAsync(waiter);
        await using var ui = await Ui.ManagerAsync(venue);
        // The login history's row for the waiter's sign-in that closed the order.
        var sessions = (await ui.Api.GetLoginHistoryAsync(new SessionListRequest_Api { UserId = waiter.UserId, PageSize = 20 })).Value!.Items;
        Guid session = default;
        foreach (var s in sessions)
            if ((await ui.Api.GetSessionAuditLogsAsync(new SessionAuditLogsRequest_Api { session_id = s.session_id, PageSize = 100 })).Value!.Items.Any(l => l.receipt_id == order))
                session = s.session_id;

        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<SessionAuditDialog>("Login", new DialogParameters<SessionAuditDialog> { { x => x.SessionId, session } }));
        var shown = await ShownAsync(ui, "mud-progress-circular");
        Assert.Contains(OrderOpNames.FinalizeOrder, shown);
        Assert.Contains(OrderOpNames.SendToKitchen, shown);
        Assert.Contains(">" + number + "<", shown);
    }

    [Fact]
    public async Task Clockin_times_dialog_moves_a_clock_ins_start_at_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var clockins = (await ui.Api.GetClockinsAsync(new ClockinListRequest_Api { PageSize = 200 })).Value!.Items;
        var c = clockins.First(x => x.clockin_ended - x.clockin_started > 3600 && x.clockin_started_local[11..13] != "23");
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<ClockinTimesDialog>("Clock-in", new DialogParameters<ClockinTimesDialog> { { x => x.Clockin, c } }));
        var start = DateTime.Parse(c.clockin_started_local, System.Globalization.CultureInfo.InvariantCulture).AddMinutes(10);
        var picker = ui.Dialogs.FindComponents<MudTimePicker>()[0];
        await picker.InvokeAsync(() => picker.Instance.TimeChanged.InvokeAsync(start.TimeOfDay));
        ui.Click("Save");
        ui.Dialogs.WaitForAssertion(() => Assert.DoesNotContain("Save", ui.Dialogs.Markup));
        var now = (await ui.Api.GetClockinsAsync(new ClockinListRequest_Api { PageSize = 200 })).Value!.Items.Single(x => x.clockin_id == c.clockin_id);
        Assert.Equal(start.ToString("yyyy-MM-dd HH:mm"), now.clockin_started_local);
    }

    [Fact]
    public async Task Kitchen_ticket_dialog_shows_the_tickets_items_and_slip()
    {
        var (order, number) = await ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        var ticket = (await ui.Api.GetKitchenTicketsAsync(new KTicketListRequest_Api { PageSize = 500 })).Value!.Items.First(t => t.receipt_id == order);
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<KTicketDialog>("Ticket", new DialogParameters<KTicketDialog> { { x => x.TicketId, ticket.ticket_id } }));
        var shown = await ShownAsync(ui, "mud-progress-linear");
        Assert.Contains("Beef burger", shown);
        Assert.Contains("Receipt #" + number, shown);
    }

    /// <summary>Copy and kitchen re-send of two closed orders: one YES/NO, then one print each, previewable.</summary>
    [Theory]
    [InlineData(BoReceiptPrint.Kind.Copy, "COPY", "2 receipt copies printed.")]
    [InlineData(BoReceiptPrint.Kind.KitchenResend, "REPRINT", "2 orders re-sent to the kitchen.")]
    public async Task Back_office_print_confirms_then_prints_each_receipt(BoReceiptPrint.Kind kind, string slip, string summary)
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var a = await ClosedOrderAsync(waiter);
        var b = await ClosedOrderAsync(waiter);
        await using var ui = await Ui.ManagerAsync(venue);
        var run = ui.Run(() => BoReceiptPrint.RunAsync(ui.Api, ui.Get<IDialogService>(), kind, [new(a.Id, a.Number), new(b.Id, b.Number)]));
        ui.Sees(BoReceiptPrint.ConfirmText(kind, 2));
        ui.Click("Yes");
        var outcome = await run.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(summary, BoReceiptPrint.Summary(kind, outcome!));

        var job = (await ui.Api.GetPrintJobsAsync(b.Id, Guid.Empty)).Value!.jobs.Last();
        Assert.True(PrintJobPreviewDialog.CanOpen(job, ui.Get<WaiterSession>()));
        await ui.Run(() => PrintJobPreviewDialog.OpenAsync(ui.Get<IDialogService>(), job));
        ui.Sees(slip);
    }

    /// <summary>A copy needs the authorise right: a waiter is asked for a manager's PIN, and again after a wrong one.</summary>
    [Fact]
    public async Task Back_office_copy_without_the_right_prints_on_a_managers_pin()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var (order, number) = await ClosedOrderAsync(waiter);
        await using var ui = new Ui(venue, waiter);
        var run = ui.Run(() => BoReceiptPrint.RunAsync(ui.Api, ui.Get<IDialogService>(), BoReceiptPrint.Kind.Copy, [new(order, number)]));
        ui.Sees("Manager PIN");
        ui.Type("0000");
        ui.Click("Continue");
        ui.Type(VenueFixture.ManagerPin);
        ui.Click("Continue");
        Assert.Equal(1, (await run.WaitAsync(TimeSpan.FromSeconds(10)))!.Printed);
    }

    [Fact]
    public async Task Back_office_invoice_opens_the_receipts_invoice()
    {
        var (order, number) = await ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        var run = ui.Run(() => BoReceiptPrint.RunAsync(ui.Api, ui.Get<IDialogService>(), BoReceiptPrint.Kind.Invoice, [new(order, number)]));
        ui.Sees("TAX INVOICE");
        Assert.Contains(number, ui.Dialogs.Markup);
        ui.Click("Close");
        Assert.Equal(1, (await run.WaitAsync(TimeSpan.FromSeconds(10)))!.Printed);
    }

    /// <summary>A staff cash-up opened for an employee through the picker, then a cash-in booked on it with its comment.</summary>
    [Fact]
    public async Task Staff_cash_move_opens_a_cash_up_and_books_a_cash_in()
    {
        // The supervisor's: a waiter's own cash-up is what My cash reads.
        var staff = await venue.SignedInAsync(VenueFixture.SupervisorPin);
        await using var ui = await Ui.ManagerAsync(venue);
        var open = await ui.Run(() => ui.Get<IDialogService>().ShowAsync<StaffCashMoveDialog>("Open", new DialogParameters<StaffCashMoveDialog>
            { { x => x.Employees, [new EmployeeLookup_Api { employee_id = staff.UserId, employee_name = "Sam Supervisor" }] } }));
        var pick = ui.Dialogs.FindComponent<MudSelect<Guid?>>();
        await pick.InvokeAsync(() => pick.Instance.ValueChanged.InvokeAsync(staff.UserId));
        ui.Click("Open");
        var cashup = ((UserCashupActionResponse_Api)(await open.Result.WaitAsync(TimeSpan.FromSeconds(10)))!.Data!).cashup.user_cashup_id;

        var note = "float " + Guid.NewGuid().ToString("N")[..6];
        var drop = await ui.Run(() => ui.Get<IDialogService>().ShowAsync<StaffCashMoveDialog>("Cash in", new DialogParameters<StaffCashMoveDialog>
            { { x => x.Mode, StaffCashMoveDialog.ModeDrop }, { x => x.UserCashupId, cashup } }));
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("input")[0].Change("25"));
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("input")[1].Change(note));
        ui.Click("Cash in");
        Assert.False((await drop.Result.WaitAsync(TimeSpan.FromSeconds(10)))!.Canceled);
        var logs = (await ui.Api.GetUserCashupAsync(cashup, null, null, false)).Value!.cashup.logs;
        Assert.Contains(logs, l => l.comment == note && Math.Abs(l.amount) == 25m);
    }
}
