using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The back office's history pages (order, ticket and login history), the audit trail's and the
/// report sets' dialogs and the report pages' receipt-printer button, each done through its page
/// against the venue stand-in, signed in as the manager.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class HistoryJobsTests(VenueFixture venue)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>The page, once its rows have come, with the row that shows <paramref name="text"/> clicked.</summary>
    private static IRenderedComponent<T> ClickRow<T>(Ui ui, string text) where T : IComponent
    {
        _ = ui.Dialogs; // the row's dialog opens in it
        var page = ui.Ctx.Render<T>();
        page.WaitForAssertion(() => page.FindAll("tr").First(r => r.TextContent.Contains(text)).Click(), Wait);
        return page;
    }

    private static void Click<T>(IRenderedComponent<T> page, string label) where T : IComponent
        => page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Trim() == label).Click(), Wait);

    [Fact]
    public async Task Order_history_opens_a_receipt_that_prints_a_copy_to_preview_and_an_invoice()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var older = await LogDialogJobsTests.ClosedOrderAsync(waiter);
        var (_, number) = await LogDialogJobsTests.ClosedOrderAsync(waiter);
        await using var ui = await Ui.ManagerAsync(venue);
        var page = ClickRow<OrderHistory>(ui, number);
        Assert.Contains(older.Number, page.Markup);

        ui.Click("Receipt copy");
        ui.Dialogs.WaitForAssertion(() => Assert.Contains("1 receipt copy printed.", ui.Snacks), Wait);
        // Each find and click runs on the dispatcher, so a render in between can't drop the handler.
        void Tap(Func<AngleSharp.Dom.IElement> find) => ui.Dialogs.WaitForAssertion(() => ui.Dialogs.InvokeAsync(() => find().Click()).GetAwaiter().GetResult(), Wait);
        Tap(() => ui.Dialogs.FindAll(".mud-tab").First(t => t.TextContent.StartsWith("Print jobs")));
        Tap(() => ui.Dialogs.FindAll("tr").First(r => r.TextContent.Contains("Copy " + number)));
        ui.Dialogs.WaitForAssertion(() => Assert.Contains("COPY", ui.Dialogs.Find("pre.slip-text").TextContent), Wait);
        // The preview's Close, above the receipt.
        Tap(() => ui.Dialogs.FindAll("button").Last(b => b.TextContent.Trim() == "Close"));

        ui.Click("Invoice");
        ui.Sees("TAX INVOICE");
        Assert.Contains("Invoice #" + number, ui.Dialogs.Markup);
    }

    /// <summary>The venue's own checks come back as the summary: an open order has no copy, a
    /// range the wrong way round is not asked for.</summary>
    [Fact]
    public async Task Order_history_says_why_a_copy_failed_and_refuses_dates_the_wrong_way_round()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var open = await VenueFixture.OpenOrderAsync(waiter);
        await using var ui = await Ui.ManagerAsync(venue);
        var number = (await ui.Api.GetReceiptDetailsAsync(open)).Value!.receipt_number;
        var page = ClickRow<OrderHistory>(ui, number);
        ui.Click("Receipt copy");
        ui.Dialogs.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s.StartsWith($"0 receipt copies printed, 1 failed: #{number} - Order {number} is not closed.")), Wait);

        var from = page.FindComponents<JalsaLix.Waiter.Shared.Components.DateField>()[0];
        await from.InvokeAsync(() => from.Instance.ValueChanged.InvokeAsync(VenueTime.Today.AddDays(1)));
        page.WaitForAssertion(() => Assert.Contains("\"From\" must be on or before \"To\".", page.Markup));
        Assert.True(page.FindAll("button").First(b => b.TextContent.Trim() == "Search").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Ticket_history_opens_a_kitchen_ticket_with_its_items_and_slip()
    {
        var (_, number) = await LogDialogJobsTests.ClosedOrderAsync(await venue.SignedInAsync(VenueFixture.WaiterPin));
        await using var ui = await Ui.ManagerAsync(venue);
        ClickRow<TicketHistory>(ui, number + "/");
        ui.Sees("Beef burger");
        Assert.Contains("Receipt #" + number, ui.Dialogs.Markup);
    }

    [Fact]
    public async Task Login_history_opens_what_a_sign_in_did()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var (_, number) = await LogDialogJobsTests.ClosedOrderAsync(waiter);
        await using var ui = await Ui.ManagerAsync(venue);
        // Newest first: the waiter's latest sign-in is the one that closed the order.
        ClickRow<LoginHistory>(ui, "Walt Waiter");
        ui.Sees(OrderOpNames.FinalizeOrder);
        Assert.Contains(">" + number + "<", ui.Dialogs.Markup);
        Assert.Contains(OrderOpNames.SendToKitchen, ui.Dialogs.Markup);
    }

    [Fact]
    public async Task Audit_trail_row_opens_the_log_line_and_asks_the_venue_for_its_details()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        ui.Get<NavigationManager>().NavigateTo("reports/audit-trail?from=2020-01-01&to=2030-01-01&run=1");
        ClickRow<AuditTrail>(ui, "SetCheckDiscount");
        ui.Sees("No detail logs.");
        Assert.Contains("SetCheckDiscount", ui.Dialogs.Markup);
    }

    /// <summary>A set made from the Report Sets link (no name, no Create), visible from the
    /// supervisor up; a report of a type with its own web view shows through it.</summary>
    [Fact]
    public async Task Report_sets_make_a_set_and_show_an_attendance_report_through_its_web_view()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var popovers = ui.Ctx.Render<MudPopoverProvider>();
        ui.Get<NavigationManager>().NavigateTo("backoffice/reportsets");
        _ = ui.Dialogs;
        var page = ui.Ctx.Render<ReportSets>();
        Click(page, "New set");
        ui.Dialogs.WaitForAssertion(() => Assert.True(ui.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Create").HasAttribute("disabled")), Wait);
        var name = "T" + Guid.NewGuid().ToString("N")[..8];
        ui.Type(name);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll(".mud-select .mud-input-control")[0].MouseDown(), Wait);
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").First(i => i.TextContent.Trim().StartsWith("Supervisor")).Click(), Wait);
        ui.Click("Create");
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("button"), b => b.TextContent.Trim() == name), Wait);
        var set = (await ui.Api.GetReportSetsAsync()).Value!.Items.Single(s => s.reportset_name == name);
        Assert.Equal(Guid.Parse("00000000-0000-0000-0001-000000000003"), set.reportset_secprofile_id);

        page.FindAll("button.rs-tile").First(b => b.TextContent.Contains("Employee Attendance")).Click();
        Click(page, "Generate");
        page.WaitForAssertion(() => Assert.Contains("Total Clock In/Out", page.Markup), Wait);
    }

    [Fact]
    public async Task Report_page_at_a_till_prints_its_report_on_the_receipt_printer()
    {
        await using var ui = await new PosJobsTests(venue).ManagerAtTillAsync(till: new PosJobsTests.TillShell());
        ui.Get<NavigationManager>().NavigateTo("reports/attendance?from=2020-01-01&to=2030-01-01&run=1");
        _ = ui.Dialogs;
        var page = ui.Ctx.Render<Attendance>();
        Click(page, "Print using receipt printer");
        page.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s.StartsWith("Sent to ")), Wait);
    }
}
