/*
 * Runs POS jobs end to end against the venue: order ops through PosOpRunner, the dialog-driven
 * till functions, and signing out at a till. The dialog functions cover screen entry, receipt
 * copy, end-of-day print, QR payment, customer editing, reorder, stock count, drawers and paid
 * in/out reprint. Several tests build their API client over a VenueNetwork, whose hooks can fail a
 * request before it leaves or drop its answer after the venue acted, and whose Sent list shows
 * which endpoints were called. WaiterRunnerAsync and ManagerAtTillAsync build the two usual
 * starting points: a waiter's runner with its order session, and a paired till with a manager as
 * operator. Settings that are switched on are switched off again in finally, and drawers are
 * released before reuse, so tests sharing the venue find a known state.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The POS jobs (jobs.md §3): order ops through the runner, the till's dialog-driven functions and its sign-out.</summary>
[Collection(VenueCollection.Name)]
public sealed class PosJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Article id added to orders in several tests and used for the stock count.
    /// </summary>
    private static readonly Guid GarlicBread = Guid.Parse("00000000-0000-0000-0010-000000000001");
    /// <summary>
    /// Payment method id passed as payment_id for cash payments.
    /// </summary>
    private static readonly Guid Cash = Guid.Parse("00000000-0000-0000-0012-000000000001");

    private async Task<(PosOpRunner Runner, PosOrderSession Session, JalsaLixApi Api, VenueNetwork Net)> WaiterRunnerAsync()
    {
        // Each call gets its own VenueNetwork, so one test's hooks never touch another test's
        // requests.
        var net = new VenueNetwork();
        var signedIn = await venue.SignedInAsync(VenueFixture.WaiterPin);
        // The waiter's bearer token and user id are copied onto a new client whose HttpClient
        // sends through net.
        var api = new JalsaLixApi(new HttpClient(net)) { BearerToken = signedIn.BearerToken, UserId = signedIn.UserId };
        api.UseBaseUrl(venue.BaseUrl);
        var sp = new ServiceCollection();
        // AddApp registers the app's services around this api, so the runner and the session come
        // from one provider. Ops the runner completes therefore show up in session.Order, as the
        // tests check.
        sp.AddApp(venue, api);
        var provider = sp.BuildServiceProvider();
        return (provider.GetRequiredService<PosOpRunner>(), provider.GetRequiredService<PosOrderSession>(), api, net);
    }

    /// <summary>
    /// The runner supplies the op id, and the closure writes it onto cmd before each send, so a
    /// retry under the same key resends with the same OpId. Because cmd itself is changed, a
    /// command reused in two calls keeps the last id it was given.
    /// </summary>
    private static PosOpCall Call(Guid order, string key, OrderOpCommand_Api cmd, JalsaLixApi api, long? stamp = null) =>
        new(order, cmd.Op, key, (opId, ct) => { cmd.OpId = opId; return api.SendOrderOpAsync(order, cmd, stamp, ct: ct); });

    /// <summary>
    /// Builds a set-tag op; the venue shows the tag as the order's order_descr, which the
    /// lost-answer test reads back.
    /// </summary>
    private static OrderOpCommand_Api Tag(string tag) => new() { Op = OrderOpNames.SetOrderTag, SetOrderTag = new SetOrderTagArgs_Api { tag = tag } };

    [Fact]
    public async Task Take_an_order_send_it_and_pay_it_through_the_runner()
    {
        var (runner, session, api, _) = await WaiterRunnerAsync();
        // The open op runs through RunCreateAsync with a new Guid as the order id, and the new
        // order's id is then read from the envelope it returns.
        var open = await runner.RunCreateAsync(OrderOpNames.OpenOrder, "open", (opId, ct) =>
            api.SendOrderOpAsync(Guid.NewGuid(), new OrderOpCommand_Api { Op = OrderOpNames.OpenOrder, OpId = opId, OpenOrder = new OpenOrderArgs_Api { allow_clock_in = true } }, ct: ct));
        Assert.Equal(PosOpOutcome.Done, open.Outcome);
        var order = open.Envelope!.Order.order_id;

        // Adding 2 garlic bread gives one line of qty 2, which the send then marks as sent.
        var add = await runner.RunAsync(Call(order, "add", new OrderOpCommand_Api
        {
            Op = OrderOpNames.AddItems,
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = GarlicBread, qty = 2 }] },
        }, api));
        Assert.Equal(PosOpOutcome.Done, add.Outcome);
        var send = await runner.RunAsync(Call(order, "send", new OrderOpCommand_Api { Op = OrderOpNames.SendToKitchen, SendToKitchen = new SendToKitchenArgs_Api() }, api));
        Assert.Equal(PosOpOutcome.Done, send.Outcome);
        Assert.Equal(order, session.Order!.order_id);
        var line = Assert.Single(session.Order.order_items);
        Assert.True(line.item_is_sent);
        Assert.Equal(2, line.item_qty);

        // Paying exactly the amount due in cash lets finalize end the order as Finished, with the
        // paid amount equal to the due.
        var due = session.Order.order_total_due;
        var pay = await runner.RunAsync(Call(order, "pay", new OrderOpCommand_Api
        {
            Op = OrderOpNames.AddPayment, AddPayment = new AddPaymentArgs_Api { payment_id = Cash, amount_brutto = due },
        }, api));
        Assert.Equal(PosOpOutcome.Done, pay.Outcome);
        var fin = await runner.RunAsync(Call(order, "finalize", new OrderOpCommand_Api { Op = OrderOpNames.FinalizeOrder, FinalizeOrder = new FinalizeOrderArgs_Api() }, api));
        Assert.Equal(PosOpOutcome.Done, fin.Outcome);
        Assert.Equal("Finished", session.Order.order_status_name);
        Assert.Equal(due, session.Order.order_paid_brutto);
    }

    [Fact]
    public async Task A_lost_answer_is_settled_by_reading_the_order_again()
    {
        var (runner, session, api, net) = await WaiterRunnerAsync();
        var order = await VenueFixture.OpenOrderAsync(api);
        await session.LoadAsync(order);

        // The service did it, the answer was lost: the order moved.
        net.LoseAnswer = r => r.RequestUri!.AbsolutePath.EndsWith("/order-op");
        var moved = await runner.RunAsync(Call(order, "tag", Tag("window"), api));
        Assert.Equal(PosOpOutcome.Moved, moved.Outcome);
        Assert.Equal("window", session.Order!.order_descr);

        // The request never left: nothing changed, and the next tap is the same op (same OpId).
        net.LoseAnswer = _ => false;
        // The request fails before it leaves, so the runner reports NotSent and marks it as
        // retryable.
        net.FailBefore = r => r.RequestUri!.AbsolutePath.EndsWith("/order-op");
        var notSent = await runner.RunAsync(Call(order, "tag2", Tag("door"), api));
        Assert.Equal(PosOpOutcome.NotSent, notSent.Outcome);
        Assert.True(notSent.Notice!.Value.Retryable);
        net.FailBefore = _ => false;
        // Running the same key tag2 again with the hooks off reuses the op id, as the OpId compare
        // shows, and the tag is set.
        var again = await runner.RunAsync(Call(order, "tag2", Tag("door"), api));
        Assert.Equal(PosOpOutcome.Done, again.Outcome);
        Assert.Equal(notSent.OpId, again.OpId);
        Assert.Equal("door", session.Order!.order_descr);
    }

    [Fact]
    public async Task A_payment_with_an_unknown_answer_blocks_the_next_payment_until_the_order_is_read()
    {
        var (runner, session, api, net) = await WaiterRunnerAsync();
        var order = await VenueFixture.OpenOrderAsync(api);
        await session.LoadAsync(order);
        var pay = new OrderOpCommand_Api { Op = OrderOpNames.EditPayment, EditPayment = new EditPaymentArgs_Api() };
        // Both the op and the order read fail, so the runner cannot learn whether the payment
        // happened.
        net.FailBefore = r => r.RequestUri!.AbsolutePath.EndsWith("/order-op") || r.RequestUri.AbsolutePath.EndsWith("/GetOrder");
        // Money = true marks the call as a payment, and this puts the order into the unknown-money
        // state when the outcome cannot be settled.
        var first = await runner.RunAsync(Call(order, "pay", pay, api) with { Money = true });
        Assert.Equal(PosOpOutcome.Unreachable, first.Outcome);
        Assert.True(runner.HasUnknownMoney(order));
        // The second payment is refused without being sent: the order read still fails, and the
        // notice says the last payment can't be checked yet.
        var blocked = await runner.RunAsync(Call(order, "pay2", pay, api) with { Money = true });
        Assert.Equal(PosOpOutcome.Unreachable, blocked.Outcome);
        Assert.StartsWith("The POS service still can't be reached to check the last payment", blocked.Notice!.Value.Text);
        // No order-op may follow the last GetOrder in Sent. If no GetOrder was sent at all,
        // LastIndexOf gives -1 and the whole list is checked.
        Assert.DoesNotContain(net.Sent.Skip(net.Sent.LastIndexOf("GetOrder") + 1), s => s == "order-op");
    }

    [Fact]
    public async Task Screen_entry_takes_a_managers_pin_and_enters_on_their_pass()
    {
        // The client starts as the waiter, so the gate has to lift it to someone allowed to open
        // the back office.
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin));
        var waiterToken = ui.Api.BearerToken;
        // The gate runs as a task while the test types into its dialog, and it completes only
        // after an Authorize is accepted.
        var gate = ui.Run(() => ScreenEntryGate.RunAsync(ui.Api, ui.Get<WaiterSession>(), ui.Get<IDialogService>(), ui.Get<ITillShell>(), ui.Get<ISnackbar>(), ScreenEntryScreens.BackOffice));
        ui.Sees("Enter the PIN of someone who may open this screen.");
        // A wrong PIN keeps the dialog open with an error, and the manager's PIN then grants
        // entry.
        ui.Type("0000");
        ui.Click("Authorize");
        ui.Sees("Wrong PIN.");
        ui.Type(VenueFixture.ManagerPin);
        ui.Click("Authorize");
        var outcome = await gate;
        Assert.Equal(ScreenEntryGate.Verdict.Granted, outcome.Verdict);
        // The client's bearer token is replaced by the approver's pass, which is why the tax list,
        // a back-office read, now succeeds.
        Assert.NotEqual(waiterToken, ui.Api.BearerToken);
        Assert.Contains("Approved by Mia Manager", ui.Snacks);
        // The pass opens the back office's data to the waiter's session.
        Assert.True((await ui.Api.GetTaxesAsync(new EntityListRequest_Api())).Success);
    }

    [Fact]
    public async Task Receipt_copy_of_the_last_purchase_goes_to_the_printer()
    {
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.ManagerPin));
        // "last" picks the most recent purchase; success is shown only by the snack.
        await ui.Run(() => PosReceiptCopy.RunAsync(ui.Get<IDialogService>(), ui.Get<ITillShell>(), ui.Api, ui.Get<PosOpRunner>(), ui.Get<ISnackbar>(), "last"));
        var sent = Assert.Single(ui.Snacks, s => s.StartsWith("Copy of receipt #"));
        Assert.EndsWith(" sent to the printer.", sent);
    }

    [Fact]
    public async Task Print_the_eod_summary_after_a_yes_and_not_after_a_no()
    {
        var net = new VenueNetwork();
        var manager = await venue.SignedInAsync(VenueFixture.ManagerPin);
        await using var ui = new Ui(venue, new JalsaLixApi(new HttpClient(net)) { BearerToken = manager.BearerToken });
        // Takes the first of the last three days that has ended; First throws when none of them is
        // closed.
        var closed = (await ui.Api.GetLastEodsAsync(3)).Value!.First(e => e.eod_ended != null);
        // Each call opens a new print question for that day's number.
        Task Ask() => ui.Run(() => PosReportPrint.AskEodAsync(ui.Get<IDialogService>(), ui.Get<ITillShell>(), ui.Api, closed.eod_nr));

        var no = Ask();
        ui.Sees($"Print Sales Summary for End Of Day #{closed.eod_nr}?");
        ui.Click("No");
        await no;
        // After No the report endpoint must not appear in net.Sent. After Yes it must appear, with
        // no error text and no dialog left open.
        Assert.DoesNotContain("PrintClosedEodReport", net.Sent);

        var yes = Ask();
        ui.Click("Yes");
        await yes;
        Assert.Contains("PrintClosedEodReport", net.Sent);
        Assert.DoesNotContain("could not be printed", ui.Dialogs.Markup);
        Assert.DoesNotContain("mud-dialog", ui.Dialogs.Markup);
    }

    [Fact]
    public async Task Zapper_qr_shows_the_code_for_what_is_due_or_why_not()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        // A waiter's order with one garlic bread gives an amount due above zero to show in the
        // code.
        var order = await VenueFixture.OpenOrderAsync(waiter);
        var add = await waiter.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.AddItems, OpId = Guid.NewGuid(),
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = GarlicBread, qty = 1 }] } });
        var due = add.Value!.Order.order_total_due;
        await using var ui = new Ui(venue, waiter);
        // Opens the QR dialog for the order and its amount due, waits until the loading text has
        // gone, keeps the markup and closes the dialog, so each call starts with no dialog open.
        async Task<string> ShowAsync()
        {
            var shown = await ui.Run(() => ui.Get<IDialogService>().ShowAsync<JalsaLix.Waiter.Shared.Components.Pos.PosZapperQrDialog>("Zapper",
                new DialogParameters<JalsaLix.Waiter.Shared.Components.Pos.PosZapperQrDialog> { { x => x.OrderId, order }, { x => x.Amount, due } }));
            ui.Dialogs.WaitForAssertion(() => Assert.DoesNotContain("Getting the Zapper code", ui.Dialogs.Markup));
            var markup = ui.Dialogs.Markup;
            ui.Click("Close");
            return markup;
        }

        // With the setting off, the dialog explains why no code is shown.
        Assert.Contains("Zapper payments are switched off in the support settings.", await ShowAsync());
        var manager = await venue.SignedInAsync();
        // The setting is switched on through a manager's client and switched off again in finally,
        // whatever the asserts do.
        await manager.UpdateSettingsAsync("zapper", [new SettingAssignment_Api { setting_name = "zapper_enabled", setting_value = "1" }]);
        try
        {
            var shown = await ShowAsync();
            Assert.Contains("Scan with the Zapper app to pay this exact amount.", shown);
            // The code is drawn as inline SVG, and the amount due is shown with two decimals in
            // the current culture.
            Assert.Contains("<svg", shown);
            Assert.Contains(due.ToString("N2"), shown);
        }
        finally
        {
            await manager.UpdateSettingsAsync("zapper", [new SettingAssignment_Api { setting_name = "zapper_enabled", setting_value = "0" }]);
        }
    }

    [Fact]
    public async Task Client_log_lines_reach_the_service()
    {
        var net = new VenueNetwork();
        var signedIn = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var api = new JalsaLixApi(new HttpClient(net)) { BearerToken = signedIn.BearerToken };
        api.UseBaseUrl(venue.BaseUrl);
        var posted = new List<ClientLogRequest_Api>();
        // FailBefore is used here only to watch requests: the body of each log post is recorded
        // and false is always returned, so nothing fails. The body is read with .Result because
        // the hook is a plain predicate.
        net.FailBefore = r =>
        {
            if (r.RequestUri!.AbsolutePath.EndsWith("/PostClientLog"))
                lock (posted) posted.Add(System.Text.Json.JsonSerializer.Deserialize<ClientLogRequest_Api>(r.Content!.ReadAsStringAsync().Result, JalsaLixApi.JsonOptions)!);
            return false;
        };
        // The log sends through the observed client and keeps its own state in a MemoryStorage.
        var log = new PosClientLog(new WebTillShell(), api, new MemoryStorage());
        // Off the POS screen only errors go up; on it, warnings and notes too, in one batch.
        log.Warn("not worth a request");
        log.Error("print failed", new InvalidOperationException("paper out"));
        log.OnPosScreen = true;
        log.Warn("drawer stuck");
        // Polls for up to ten seconds, 100 checks 100 ms apart, until a batch has been posted.
        for (var i = 0; i < 100 && posted.Count == 0; i++) await Task.Delay(100);
        // One batch holds both lines. The first warning was dropped because it came while off the
        // POS screen; the error and the later warning went up once OnPosScreen was set, in the
        // order ERROR then WARN.
        var batch = Assert.Single(posted);
        Assert.Equal(["ERROR", "WARN"], batch.lines.Select(l => l.level));
        // The exception's message is part of the error line's text.
        Assert.Contains("paper out", batch.lines[0].text);
    }

    [Fact]
    public async Task Restaurant_floor_shows_the_venues_open_tables()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        // Opens an order at table 5 so the floor has a new table beside the seeded ones.
        var opened = await waiter.SendOrderOpAsync(Guid.NewGuid(), new OrderOpCommand_Api { Op = OrderOpNames.OpenOrder, OpId = Guid.NewGuid(),
            OpenOrder = new OpenOrderArgs_Api { allow_clock_in = true, table_nr = 5 } });
        Assert.False(opened.Value!.IsError, opened.Value.Message);
        await using var ui = new Ui(venue);
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        var cut = ui.Ctx.Render<JalsaLix.Waiter.Shared.Pages.Pos.PosRestaurant>();
        // The seeded open tables and the one just opened, each a tile with its number.
        cut.WaitForAssertion(() => Assert.Subset(cut.FindAll("b").Select(b => b.TextContent).ToHashSet(), new HashSet<string> { "T1", "T3", "T5" }), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task Floor_customer_code_makes_a_new_customer_whose_picked_address_rides_on_the_new_order()
    {
        await using var ui = new Ui(venue);
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        _ = ui.Dialogs;
        var cut = ui.Ctx.Render<JalsaLix.Waiter.Shared.Pages.Pos.PosRestaurant>();
        var name = "Guest " + Guid.NewGuid().ToString("N")[..6];
        // The CC prefix asks for a customer lookup by the text after it, as the typed-code theory
        // shows, and the unique name finds nobody.
        cut.WaitForAssertion(() => cut.Find(".pos-typebox-input").Input("CC" + name));
        cut.Find(".pos-typebox-input").KeyDown("Enter");
        ui.Sees("No customer found.");
        ui.Click("NEW");
        // Types into the input of the customer form field whose label starts with the given text.
        void Field(string label, string text) => ui.Dialogs.WaitForAssertion(() =>
            ui.Dialogs.FindAll("label.tce-field").First(l => l.TextContent.StartsWith(label)).QuerySelector("input")!.Input(text));
        Field("Address 1", "1 Dock Rd");
        // ADD ADDRESS is pressed between the two entries, so the customer ends up with two
        // addresses to pick from below.
        ui.Click("ADD ADDRESS");
        Field("Address 1", "2 Pier St");
        ui.Click("SAVE");
        // A waiter may not save customers alone.
        ui.Sees("A manager's PIN is needed to save customers.");
        // The PIN goes into the last input on the dialogs, the one the manager prompt adds.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("input").Last().Input(VenueFixture.ManagerPin));
        ui.Click("Continue");
        // After the save, the customer's addresses are offered, and the second one is picked for
        // the floor.
        ui.Sees($"Select {name} address:");
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("button").First(b => b.TextContent.Contains("2 Pier St")).Click());
        cut.WaitForAssertion(() => Assert.Contains("Customer: " + name, cut.Markup));

        // New order is clicked without a wait because the customer line has just been seen.
        cut.FindAll("button").First(b => b.TextContent.Trim() == "New order").Click();
        var customer = Assert.Single((await ui.Api.GetOrderCustomersAsync(name)).Value!.customers);
        var address = (await ui.Api.GetOrderCustomerAddressesAsync(customer.customer_id)).Value!.addresses.Single(a => a.address_text == "2 Pier St");
        // The new order's address carries both the customer id and the picked address id, each
        // found by its text in the venue's lists.
        Assert.EndsWith($"/pos/order/new?customer={customer.customer_id}&address={address.address_id}", ui.Get<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task A_customer_save_whose_answer_was_lost_goes_again_as_the_same_save()
    {
        var net = new VenueNetwork();
        var manager = await venue.SignedInAsync();
        await using var ui = new Ui(venue, new JalsaLixApi(new HttpClient(net)) { BearerToken = manager.BearerToken, UserId = manager.UserId });
        var name = "Guest " + Guid.NewGuid().ToString("N")[..6];
        // The edit dialog opens for a new customer that has only a name; shown.Result completes
        // when the dialog closes with the saved customer.
        var shown = await ui.Run(() => ui.Get<IDialogService>().ShowAsync<JalsaLix.Waiter.Shared.Components.Pos.PosCustomerEditDialog>("New customer",
            new DialogParameters<JalsaLix.Waiter.Shared.Components.Pos.PosCustomerEditDialog> { { x => x.Customer, new OrderCustomerDetail_Api { customer_name = name } } }));
        // The first save reaches the venue but its answer is dropped, so the dialog reports that
        // it can't reach the service.
        net.LoseAnswer = r => r.RequestUri!.AbsolutePath.EndsWith("/SaveOrderCustomer");
        ui.Click("SAVE");
        ui.Sees("Can't reach the POS service - try again.");
        net.LoseAnswer = _ => false;
        // The second SAVE is the same save again: exactly one customer with this name exists, and
        // it is the one the dialog returned.
        ui.Click("SAVE");
        var saved = (OrderCustomer_Api)(await shown.Result).Data!;
        // The service made the customer on the first tap; the second is the same save, not another customer.
        Assert.Equal(saved.customer_id, Assert.Single((await ui.Api.GetOrderCustomersAsync(name)).Value!.customers).customer_id);
    }

    [Fact]
    public async Task Reorder_of_the_last_purchase_opens_a_new_order_with_its_items()
    {
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin));
        // The picker looks up the last purchase and returns its source id together with a manager
        // PIN, and both are passed to the reorder.
        var pick = await ui.Run(() => PosReorder.PickSourceAsync(ui.Get<IDialogService>(), ui.Get<ITillShell>(), ui.Api, false, "last", null, null));
        Assert.NotNull(pick);
        // The new order's id is chosen here so the order can be read back by it.
        var newId = Guid.NewGuid();
        var made = await ui.Api.ReorderAsNewOrderAsync(newId, pick!.SourceId, true, default, pick.ManagerPin);
        Assert.False(made.Value!.IsError, made.Value.Message);
        var order = (await ui.Api.GetOrderAsync(newId)).Value!.Order;
        Assert.NotEmpty(order.order_items);
    }

    [Fact]
    public async Task Item_qty_sets_the_stock_count_typed_on_the_keypad()
    {
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.ManagerPin));
        // The stock edit runs while the keypad is driven and returns true once OK has saved the
        // count.
        var edit = ui.Run(() => PosStockEdit.EditQtyAsync(ui.Get<IDialogService>(), ui.Get<ITillShell>(), ui.Api, ui.Get<ISnackbar>(), GarlicBread));
        ui.Sees("Set QTY for Garlic bread");
        // CL clears the pad, then 1 and 2 make 12, which the venue's stock count must then hold.
        foreach (var key in new[] { "CL", "1", "2", "OK" }) ui.Click(key);
        Assert.True(await edit);
        Assert.Equal(12m, (await ui.Api.GetItemStockQtyAsync(GarlicBread)).Value!.qty_left);
    }

    /// <summary>The till program's shell (not a kiosk): what differs on a till is that it is one.</summary>
    internal sealed class TillShell : ITillShell
    {
        /// <summary>
        /// Every property is fixed except Familiar, and the shell only ever reports being a till,
        /// with no window and no service base.
        /// </summary>
        public bool IsTill => true;
        /// <summary>
        /// Familiar is the one switch the tests set, to get the familiar till's own PIN pad.
        /// </summary>
        public bool Familiar { get; init; }
        public bool IsKitchenScreen => false;
        public bool HasWindow => false;
        public bool CanPair => true;
        public bool ViaInternet => false;
        public string? ServiceBase => null;
        public double? CssPxPerMm => null;
        public void Log(string line) { }
        public Task ToggleFullScreenAsync() => Task.CompletedTask;
        public Task ExitAsync(TillExitKind kind) => Task.CompletedTask;
        /// <summary>
        /// Both events ignore add and remove, so handlers are never kept and never called.
        /// </summary>
        public event Action<TillExitKind>? ExitRequested { add { } remove { } }
        public event Action<string, bool>? DeviceActivity { add { } remove { } }
    }

    /// <summary>
    /// A new till paired and signed in as its terminal, with the manager signed in on it by PIN.
    /// Under a <paramref name="till"/> shell the session signs the till in, so the manager is its operator.
    /// </summary>
    internal async Task<Ui> ManagerAtTillAsync(VenueNetwork? net = null, TillShell? till = null)
    {
        var manager = await venue.SignedInAsync();
        // Terminal numbers are unique: a number another test took is drawn again.
        Terminal_Api? made = null;
        // Draws terminal numbers from 500 to 998 until a create succeeds, for at most 20 tries;
        // made! assumes one of them did.
        for (var i = 0; i < 20 && made is null; i++)
            made = (await manager.CreateTerminalAsync(new Terminal_Api { terminal_nr = Random.Shared.Next(500, 999), terminal_type = 0, terminal_is_active = true })).Value?.Item;
        var crId = made!.terminal_id;
        var code = (await manager.CreateTillPairingCodeAsync(crId)).Value!.code;
        // A given net makes the till's requests observable; otherwise VenueFixture.NewApi supplies
        // the client.
        var api = net is null ? venue.NewApi() : new JalsaLixApi(new HttpClient(net));
        api.UseBaseUrl(venue.BaseUrl);
        var secret = Guid.NewGuid().ToString("N");
        // Pairing binds a fresh secret to the new terminal, and the same secret signs the till in
        // below.
        Assert.False((await api.PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api { code = code, secret = secret, host_name = "test", device_kind = "till" })).Value!.IsError);
        // The shell is registered only when one is given; otherwise the app keeps its default
        // platform services.
        var ui = new Ui(venue, api, till is null ? null : s => s.AddSingleton<ITillShell>(till));
        // With a shell, the session signs the till in and so knows it is a till; without one, only
        // the client signs in as the terminal.
        var signIn = till is null ? await api.TerminalSignInAsync(crId, secret) : await ui.Get<WaiterSession>().TillSignInAsync(crId, secret);
        Assert.False(signIn.Value!.IsError);
        // The manager's PIN then makes the manager the till's operator.
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.ManagerPin)).Success);
        return ui;
    }

    [Fact]
    public async Task Drawer_assign_gives_a_free_drawer_to_the_signed_in_person()
    {
        await using var ui = await ManagerAtTillAsync();
        await VenueFixture.OpenOrderAsync(ui.Api); // clocks the manager in
        // The assign dialog is opened directly rather than through a function key.
        await ui.Run(() => ui.Get<IDialogService>().ShowAsync<JalsaLix.Waiter.Shared.Components.Pos.PosDrawerAssignDialog>("Assign"));
        ui.Sees("Mia Manager: no cash drawer");
        ui.Click("ASSIGN");
        ui.Sees("is handed to Mia Manager.");
        ui.Click("OK");
        // The venue's state names the drawer now assigned, and the dialog must show that name next
        // to the manager.
        var state = (await ui.Api.GetDrawerAssignStateAsync()).Value!;
        Assert.NotNull(state.target_drawer);
        ui.Sees("Mia Manager: " + state.target_drawer);
    }

    [Fact]
    public async Task Sign_out_at_a_till_ends_only_the_operator_and_goes_back_to_the_floor()
    {
        await using var ui = await ManagerAtTillAsync(till: new TillShell());
        var session = ui.Get<WaiterSession>();
        var managerToken = ui.Api.BearerToken;
        ui.Get<DirectorySession>().EnterLocalMode();
        var nav = ui.Get<Microsoft.AspNetCore.Components.NavigationManager>();
        // The layout is rendered on a page other than the floor, so the return to /pos/restaurant
        // after Sign out is visible.
        nav.NavigateTo("my-cash");
        var layout = ui.Ctx.Render<JalsaLix.Waiter.Shared.Layout.MainLayout>(p => p.Add(x => x.Body, b => b.AddContent(0, "My cash")));
        layout.FindAll("button").First(b => b.TextContent.Trim() == "Sign out").Click();

        layout.WaitForAssertion(() => Assert.Null(session.Operator));
        Assert.EndsWith("/pos/restaurant", nav.Uri);
        // The till stays signed in as itself, on its own token: the manager's rights went with them.
        Assert.True(session.IsTill);
        Assert.NotEqual(managerToken, ui.Api.BearerToken);
        // The till's own token may not list cash-ups, and the 403 shows that the manager's rights
        // left with the manager.
        Assert.Equal(403, (await ui.Api.GetCashupsAsync(new EntityListRequest_Api())).HttpStatus);
    }

    /// <summary>
    /// A familiar till's own PIN pad, which the layout opens when an op needs a manager: it says
    /// AUTHORIZE and offers asking a manager remotely, whose approval carries the op out.
    /// </summary>
    [Fact]
    public async Task Familiar_till_pin_pad_asks_a_manager_remotely_and_the_approval_carries_the_op()
    {
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<ITillShell>(new TillShell { Familiar = true }));
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.WaiterPin)).Success);
        var order = await VenueFixture.OpenOrderAsync(ui.Api);
        ui.Ctx.Render<JalsaLix.Waiter.Shared.Layout.MainLayout>(p => p.Add(x => x.Body, b => b.AddContent(0, "Order")));
        // The refund op needs a manager, and allowOverridePrompt lets the call ask for one, which
        // opens the familiar till's PIN pad in the layout. The call runs as a task while the pad
        // is driven.
        var refund = ui.Run(() => ui.Api.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.SetOrderRefund, OpId = Guid.NewGuid(),
            SetOrderRefund = new SetOrderRefundArgs_Api { refund = true } }, allowOverridePrompt: true));
        ui.Sees("AUTHORIZE");
        ui.Click("Ask a manager remotely");
        ui.Sees("Waiting for a manager to approve");
        // The request is looked up through a manager's client, taking the last pending one for
        // this order.
        var asked = (await (await venue.SignedInAsync()).GetAuthRequestsAsync()).Value!.Pending.Last(p => p.OrderId == order);
        await venue.AnswerAsync(asked.Id, approve: true);
        // The approval completes the original call with an OK result; the wait is capped at 20
        // seconds.
        var res = await refund.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal(OrderOpStatus.OK, res.Value!.Results[0].Status);
    }

    /// <summary>
    /// User id that the drawer tests release and assign drawers for.
    /// </summary>
    private static readonly Guid Manager = Guid.Parse("00000000-0000-0000-0002-000000000001");

    /// <summary>
    /// Clicks the first dialog list item whose text contains the given text, retrying until it
    /// shows.
    /// </summary>
    private static void ClickItem(Ui ui, string text)
        => ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("button.b5-item").First(b => b.TextContent.Contains(text)).Click());

    [Fact]
    public async Task Drawer_cashup_checks_out_counts_asks_a_comment_for_a_mismatch_and_prints()
    {
        var net = new VenueNetwork();
        await using var ui = await ManagerAtTillAsync(net);
        // Whatever drawer another test left with the manager is released, so one of this till's is theirs.
        await ui.Api.AssignCashDrawerAsync(Manager, 0, false, null);
        // Opening an order first clocks the manager in, and only then is the drawer assigned.
        var order = await VenueFixture.OpenOrderAsync(ui.Api);
        // Assigning with 1 and true hands over a drawer and returns its name, which is used below
        // to find it in lists.
        var label = (await ui.Api.AssignCashDrawerAsync(Manager, 1, true, null)).Value!.drawer_name;
        // A cash sale lands in the drawer.
        var add = await ui.Api.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.AddItems, OpId = Guid.NewGuid(),
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = GarlicBread, qty = 1 }] } });
        var due = add.Value!.Order.order_total_due;
        // A cash payment of exactly the amount due puts that sum in the drawer, and this is the
        // Expected figure on the count screen.
        var pay = await ui.Api.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.AddPayment, OpId = Guid.NewGuid(),
            AddPayment = new AddPaymentArgs_Api { payment_id = Cash, amount_brutto = due } });
        Assert.False(pay.Value!.IsError, pay.Value.Message);

        // A new dispatcher with only the drawer functions registered runs the cash-up function as
        // a till key would.
        var fn = new PosFnDispatcher(ui.Get<IDialogService>());
        DrawerPosFunctions.Register(fn, ui.Get<ITillShell>());
        var run = ui.Run(() => fn.RunAsync(new PosFnCall(PosFn.CashDrawer_Cashup, null, null, null, false)));
        ClickItem(ui, label);
        ui.Click("CASHUP");
        // The cash-up first asks to check the drawer out, and Yes does so.
        ui.Sees("Cashup not checked out. Do you want to check-out drawer now?");
        ui.Click("Yes");
        ui.Sees(label + " has been checked out");
        ui.Click("OK");
        ui.Sees("CASH (count the notes and coins)");
        ui.Sees($"Expected: {due:N2}");
        // The count screen reviews the drawer's orders.
        ui.Click("ORDERS");
        ui.Sees("Purchase · ");
        ui.Click("CLOSE");

        ui.Click("1"); // one R200 note: more than the sale
        ui.Click("OK");
        // The count differs from the expected sum, so a comment is required before the cash-up is
        // stored.
        ui.Sees("Declared amounts do not match! Please write a comment");
        ui.Type("Float left in the drawer");
        // Several OK buttons may be present, and the last one belongs to the comment dialog.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("button").Last(b => b.TextContent.Trim() == "OK").Click());
        ui.Sees("Print Drawer Cashup #");
        ui.Click("Yes");
        await run;

        Assert.Contains(label + " has been counted", ui.Snacks);
        Assert.Contains("PrintDrawerCashupReport", net.Sent);
        // The stored cash-up is found by its label, and it must be Counted and carry the mismatch
        // comment.
        var row = (await ui.Api.GetCashupsAsync(new EntityListRequest_Api { Search = label, PageSize = 50 })).Value!.Items.Single(c => c.cashup_label == label);
        Assert.Equal("Counted", row.cashup_status_name);
        Assert.Equal("Float left in the drawer", row.cashup_comment);
    }

    [Fact]
    public async Task Drawer_history_shows_what_this_tills_drawer_holds_and_opens_it()
    {
        // A till shell is used so the history opens on this till's own tab, marked "(this)".
        await using var ui = await ManagerAtTillAsync(till: new TillShell());
        await ui.Api.AssignCashDrawerAsync(Manager, 0, false, null);
        var order = await VenueFixture.OpenOrderAsync(ui.Api);
        await ui.Api.AssignCashDrawerAsync(Manager, 1, true, null);
        var add = await ui.Api.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.AddItems, OpId = Guid.NewGuid(),
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = GarlicBread, qty = 1 }] } });
        var due = add.Value!.Order.order_total_due;
        await ui.Api.SendOrderOpAsync(order, new OrderOpCommand_Api { Op = OrderOpNames.AddPayment, OpId = Guid.NewGuid(),
            AddPayment = new AddPaymentArgs_Api { payment_id = Cash, amount_brutto = due } });

        var fn = new PosFnDispatcher(ui.Get<IDialogService>());
        DrawerPosFunctions.Register(fn, ui.Get<ITillShell>());
        var run = ui.Run(() => fn.RunAsync(new PosFnCall(PosFn.CashDrawer_History, null, null, null, false)));
        // This till's tab is the one shown.
        ui.Sees(" (this)");
        // The cash sale's amount due shows as this drawer's cash orders.
        ui.Sees($"Cash Orders: {due:N2}");
        // The shared drawer is listed too, labelled as public.
        ui.Sees("Cash Drawer B *PUBLIC DRAWER*");
        ui.Click("OPEN");
        // Slot A is the manager's own: it opens without a PIN.
        ui.Dialogs.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s.StartsWith("Drawer A ") && s.EndsWith(" opening…")));
        ui.Click("CLOSE");
        await run;
    }

    [Fact]
    public async Task Paid_in_out_reprint_steps_back_a_day_and_reprints_the_picked_slip()
    {
        var net = new VenueNetwork();
        var manager = await venue.SignedInAsync();
        await using var ui = new Ui(venue, new JalsaLixApi(new HttpClient(net)) { BearerToken = manager.BearerToken, UserId = manager.UserId });
        var fn = new PosFnDispatcher(ui.Get<IDialogService>());
        DrawerPosFunctions.Register(fn, ui.Get<ITillShell>());
        // Runs the reprint function with "Float" as its first argument.
        var run = ui.Run(() => fn.RunAsync(new PosFnCall(PosFn.PaidInOut_Reprint, "Float", null, null, false)));
        // The open day's list shows 500.00 but not the 300.00 slip.
        ui.Sees("(open)");
        ui.Sees("500.00");
        Assert.DoesNotContain("300.00", ui.Dialogs.Markup);
        // The shared drawer's float was the day before.
        ui.Click("PREV");
        // One day back, the 300.00 slip appears, and it is picked and reprinted.
        ui.Sees("300.00");
        ClickItem(ui, "300.00");
        ui.Click("REPRINT");
        await run;
        Assert.Contains("Reprinting.", ui.Snacks);
        // The reprint request shows up in net.Sent and the snack confirms it.
        Assert.Contains("ReprintCashupLog", net.Sent);
    }
}
