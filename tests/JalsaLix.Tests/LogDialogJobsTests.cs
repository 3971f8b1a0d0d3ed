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

    /// <summary>A log line without an id (an older POS) has nothing to ask the venue for.</summary>
    [Fact]
    public async Task Audit_log_dialog_without_an_id_asks_for_no_details()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var row = new AuditSumDto { Function = "Back-office print", User = "Mia Manager", Receipt = "1042", ReceiptId = Guid.NewGuid() };
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<AuditLogDialog>("Log", new DialogParameters<AuditLogDialog> { { x => x.Row, row } }));
        ui.Sees("This site's POS doesn't send the log's details yet.");
        Assert.Contains("Order #1042", ui.Dialogs.Markup);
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
        ui.Click("AUTHORIZE");
        ui.Type(VenueFixture.ManagerPin);
        ui.Click("AUTHORIZE");
        Assert.Equal(1, (await run.WaitAsync(TimeSpan.FromSeconds(10)))!.Printed);
    }
}
