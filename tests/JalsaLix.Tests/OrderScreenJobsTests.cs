/*
 * Tests the till's order screen in two ways. OrderScreenJobsTests renders the app's router or
 * single POS pages against the venue and walks through real jobs: taking, voiding, sending, paying
 * and settling a tab, the idle sign-out at a till, and a floor function that opens a staff
 * cash-up. Its helpers click buttons, type into the type box and wait for text, each retrying
 * until Wait runs out. OrderScreenRulesTests calls the static rule classes behind the screen
 * directly, with hand-built snapshots and pending legs, to reach the branches the jobs leave out:
 * which functions are lit, how seats and split cheques step, what leaving owes the kitchen, and
 * how typed amounts and codes parse.
 */
using AngleSharp.Dom;
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Pages.Pos;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>The order screen (pos/order), reached from the floor through the app's router.</summary>
[Collection(VenueCollection.Name)]
public sealed class OrderScreenJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Upper bound for each retried step, since a busy machine may need several renders before text
    /// or buttons appear.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Clicks the first enabled button whose trimmed text starts with label, so a short label also
    /// matches a longer caption. Disabled buttons are skipped, so a greyed-out twin is never
    /// chosen.
    /// </summary>
    private static void Click(IRenderedComponent<Routes> cut, string label) => cut.WaitForAssertion(() =>
        cut.FindAll("button").First(b => !b.HasAttribute("disabled") && b.TextContent.Trim().StartsWith(label)).Click(), Wait);

    /// <summary>
    /// Types into the POS type box and presses Enter; this is how PLUs, quantities and amounts are
    /// entered.
    /// </summary>
    private static void Type(IRenderedComponent<Routes> cut, string text)
    {
        cut.WaitForAssertion(() => cut.Find(".pos-typebox-input").Input(text), Wait);
        // Enter is sent only after the input step succeeded, so the box is known to be rendered by
        // then.
        cut.Find(".pos-typebox-input").KeyDown("Enter");
    }

    /// <summary>
    /// Waits until the text appears anywhere in the rendered markup.
    /// </summary>
    private static void Sees(IRenderedComponent<Routes> cut, string text) =>
        cut.WaitForAssertion(() => Assert.Contains(text, cut.Markup), Wait);

    [Fact]
    public async Task A_new_tab_is_taken_voided_sent_paid_with_a_tip_and_settled_into_the_receipts_and_the_day()
    {
        // This separately signed-in manager client is used only to switch the QR payment setting
        // on and off.
        var manager = await venue.SignedInAsync();
        var nav = new WebViewNav();
        // The test's own navigation manager replaces the platform one, so the test can start at
        // pos/restaurant and read nav.Uri as the router moves.
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<NavigationManager>(nav));
        // The navigation manager gets the renderer's dispatcher only once the test context exists,
        // and before the first navigation.
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false);
        // Signing in by PIN makes the manager the operator whose order and tip are checked below.
        Assert.True((await ui.Get<WaiterSession>().PinSignInAsync(VenueFixture.ManagerPin)).Success);
        // The day's closed total is read first, so the end of the test compares a difference and
        // tolerates orders other tests have closed.
        var closedBefore = (await ui.Api.GetCurrentEodAsync()).Value!.total_brutto_closed;
        nav.NavigateTo("pos/restaurant");
        var cut = ui.Ctx.Render<Routes>();

        // The floor's NEW order opens a tab (clocking in first, unless another test already did)
        // and the address becomes the order's own.
        Click(cut, "New order");
        const string ClockAsk = "Do you want to Clock IN now?";
        // A new order either leaves the /new address or stops at the clock-in prompt. The wait
        // accepts both, and the prompt is answered only when it shows.
        cut.WaitForAssertion(() => Assert.True(!nav.Uri.EndsWith("/new") || cut.Markup.Contains(ClockAsk)), Wait);
        if (cut.Markup.Contains(ClockAsk)) Click(cut, "Clock In");
        cut.WaitForAssertion(() => Assert.Matches("/pos/order/[0-9a-f-]{36}$", nav.Uri), Wait);
        // The order id is the last 36 characters of the address, the Guid in its dashed form.
        var id = Guid.Parse(nav.Uri[^36..]);
        var session = ui.Get<PosOrderSession>();
        // One item from the menu, two by PLU; a PLU no item has is told.
        Click(cut, "Garlic bread");
        // "2*301" adds two of PLU 301 as a single line, so with Garlic bread the order holds two
        // lines; the void below treats this line as the two colas.
        Type(cut, "2*301");
        // 999 matches no item: a snack says so and no line is added, which the count of 2
        // confirms.
        Type(cut, "999");
        cut.WaitForAssertion(() => Assert.Contains("No item has the PLU or barcode 999.", ui.Snacks), Wait);
        cut.WaitForAssertion(() => Assert.Equal(2, session.Order!.order_items.Count), Wait);
        Click(cut, "KITCHEN SEND");
        // KITCHEN SEND marks every line as sent, so the void below acts on sent lines.
        cut.WaitForAssertion(() => Assert.All(session.Order!.order_items, i => Assert.True(i.item_is_sent)), Wait);

        // One of the two sent colas is voided, with a reason.
        cut.WaitForAssertion(() => cut.FindAll(".pos-receipt-line").First(l => l.TextContent.Contains("Coca-Cola")).Click(), Wait);
        Click(cut, "VOID ITEM");
        Sees(cut, "How many?");
        // BS and then 1 set the count to one of the two colas. The check below expects a voided
        // line with qty 1 and the chosen reason as its description.
        Click(cut, "BS");
        Click(cut, "1");
        Click(cut, "OK");
        Click(cut, "Spilled");
        cut.WaitForAssertion(() => Assert.Contains(session.Order!.order_items, i => i.item_is_voided && i.item_qty == 1 && i.item_descr == "Spilled"), Wait);

        // With Zapper on at the venue (the order read after it says so), ZAPPER shows the code.
        await manager.UpdateSettingsAsync("zapper", [new SettingAssignment_Api { setting_name = "zapper_enabled", setting_value = "1" }]);
        // The setting is switched off again in finally, so a failing step cannot leave QR payments
        // on for later tests.
        try
        {
            Click(cut, "EXTRA STATUS");
            Click(cut, "Ready");
            // Choosing Ready under EXTRA STATUS sets the order's state value to 1000, and this is
            // awaited before SETTLE.
            cut.WaitForAssertion(() => Assert.Equal(1000, session.Order!.order_state_value), Wait);
            Click(cut, "SETTLE");
            Click(cut, "ZAPPER");
            Sees(cut, "Scan with the Zapper app to pay this exact amount.");
            Click(cut, "Close");
        }
        finally
        {
            await manager.UpdateSettingsAsync("zapper", [new SettingAssignment_Api { setting_name = "zapper_enabled", setting_value = "0" }]);
        }
        // Paid by card with 5 more than due, which the card takes as a tip.
        var due = session.Order!.order_total_due;
        // For example, with 42.50 due the box gets "47.50". ToString uses the current culture, but
        // typed amounts accept a comma as the decimal mark too, as the PosAmounts.Strict theory
        // shows.
        Type(cut, (due + 5).ToString("0.00"));
        Click(cut, "CARD");
        // The card step reports the 5.00 excess, and taking it as a tip brings the rest due to
        // zero.
        Sees(cut, "5.00 above the");
        Click(cut, "Tip");
        cut.WaitForAssertion(() => Assert.Equal(0m, session.Order!.order_rest_brutto), Wait);
        Click(cut, "FINALIZE");
        // On finalize the 5.00 shows as the employee's tip, and Yes confirms it; the screen then
        // returns to the floor.
        Sees(cut, "TIP FOR EMPLOYEE: 5.00");
        Click(cut, "Yes");
        cut.WaitForAssertion(() => Assert.EndsWith("/pos/restaurant", nav.Uri), Wait);

        var order = (await ui.Api.GetOrderAsync(id)).Value!.Order;
        Assert.Equal("Finished", order.order_status_name);
        var receipt = (await ui.Api.GetReceiptsAsync(new ReceiptListRequest_Api { PageSize = 1000 })).Value!.Items.Single(r => r.receipt_id == id);
        // The receipt keeps the amount due as its total and holds the 5 apart as the tip.
        Assert.Equal((due, 5m), (receipt.receipt_total, receipt.receipt_tip));
        // Only the amount due is added to the day's closed total: with 1000.00 closed before and
        // 42.50 due, 1042.50 is expected.
        Assert.Equal(closedBefore + due, (await ui.Api.GetCurrentEodAsync()).Value!.total_brutto_closed);
    }

    [Fact]
    public async Task At_a_till_the_idle_time_in_an_order_signs_the_operator_out_to_the_floor()
    {
        var manager = await venue.SignedInAsync();
        Terminal_Api? till = null;
        // Terminal numbers are drawn from 500 to 998 until a create succeeds, for at most 20
        // tries. A number already taken leaves Value?.Item null, and the loop draws again.
        for (var i = 0; i < 20 && till is null; i++)
            till = (await manager.CreateTerminalAsync(new Terminal_Api { terminal_nr = Random.Shared.Next(500, 999), terminal_type = 0, terminal_is_active = true })).Value?.Item;
        // till! assumes that one of the tries succeeded.
        var code = (await manager.CreateTillPairingCodeAsync(till!.terminal_id)).Value!.code;
        await using var ui = new Ui(venue);
        var secret = Guid.NewGuid().ToString("N");
        // The till is paired with a fresh secret and signed in with it as its terminal; the
        // waiter's PIN then makes the waiter its operator.
        Assert.False((await ui.Api.PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api { code = code, secret = secret, host_name = "test", device_kind = "till" })).Value!.IsError);
        var session = ui.Get<WaiterSession>();
        Assert.False((await session.TillSignInAsync(till.terminal_id, secret)).Value!.IsError);
        Assert.True((await session.PinSignInAsync(VenueFixture.WaiterPin)).Success);
        // Sets up the idle-watch module in bUnit's JSInterop, so the component's calls into it are
        // recorded rather than run.
        var idle = ui.Ctx.JSInterop.SetupModule("./_content/JalsaLix.Waiter.Shared/idleWatch.js");
        var order = await VenueFixture.OpenOrderAsync(ui.Api);
        var cut = ui.Ctx.Render<PosOrder>(p => p.Add(x => x.OrderId, order));

        // The venue sends no order time of its own: the operator's idle time counts.
        cut.WaitForAssertion(() => Assert.Single(idle.Invocations, i => i.Identifier == "start"), Wait);
        var start = idle.Invocations.Single(i => i.Identifier == "start");
        Assert.Equal(session.OrderIdleLogoutSec, (int)start.Arguments[2]!);
        Assert.True(session.OrderIdleLogoutSec > 0);
        // The first argument is the .NET reference handed to the script. Calling OnIdleAsync on it
        // plays the timer firing, and InvokeAsync runs it on the renderer's dispatcher.
        await cut.InvokeAsync(() => ((DotNetObjectReference<PosIdleWatch>)start.Arguments[0]!).Value.OnIdleAsync());
        Assert.Null(session.Operator);
        Assert.EndsWith("/pos/restaurant", ui.Get<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Floor_function_1131_opens_a_staff_cash_up_and_books_a_cash_in_on_it()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // A second person, signed in with the supervisor PIN, supplies the user id that the
        // cash-up is opened for.
        var staff = await venue.SignedInAsync(VenueFixture.SupervisorPin);
        _ = ui.Dialogs;
        var cut = ui.Ctx.Render<PosRestaurant>();
        // The function is typed in its numeric form with all four arguments empty, in the shape
        // the typed-code tests below parse.
        cut.WaitForAssertion(() => cut.Find(".pos-typebox-input").Input("%1131;;;;%"), Wait);
        cut.Find(".pos-typebox-input").KeyDown("Enter");
        ui.Sees("Open a staff cash-up for an employee");
        // The employee is chosen through the select's ValueChanged callback rather than by opening
        // its popover list.
        var pick = ui.Dialogs.FindComponent<MudBlazor.MudSelect<Guid?>>();
        await pick.InvokeAsync(() => pick.Instance.ValueChanged.InvokeAsync(staff.UserId));
        ui.Click("Open");
        ui.Click("CASH IN");
        var note = "float " + Guid.NewGuid().ToString("N")[..6];
        // The cash-in dialog's first input takes the amount and the second takes the comment; the
        // random suffix makes this comment findable among earlier logs.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("input")[0].Change("25"), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("input")[1].Change(note), Wait);
        ui.Click("Cash in");
        cut.WaitForAssertion(() => Assert.Contains("Cash in booked.", ui.Snacks), Wait);
        var logs = (await ui.Api.GetUserCashupAsync(null, staff.UserId, null, false)).Value!.cashup.logs;
        // The log is matched by its comment, and only the size of the amount is compared, so the
        // sign the venue stores for a cash in does not matter.
        Assert.Contains(logs, l => l.comment == note && Math.Abs(l.amount) == 25m);
    }
}

/// <summary>The order screen's rules that no job test reaches every branch of.</summary>
public sealed class OrderScreenRulesTests
{
    /// <summary>
    /// Capability checks handed to PosFnContext: Yes grants every back-office right and No refuses
    /// all of them. Each theory row picks one through its can column.
    /// </summary>
    private static readonly Func<BackOfficeCap, bool> Yes = _ => true, No = _ => false;

    /// <summary>
    /// Each row gives the function number, sign-in, clock state, order state, right, ctrl value and
    /// whether the function should be lit. The clock value is passed through as it is, null
    /// included.
    /// </summary>
    [Theory]
    [InlineData(9999, false, null, PosOrderState.Finalized, false, 1, true)]      // always live
    [InlineData(95001, true, null, PosOrderState.Open, true, 1, false)]            // log in: only signed out
    [InlineData(94001, true, "in", PosOrderState.Open, true, 1, false)]            // clock in: not while in
    [InlineData(94001, true, null, PosOrderState.Open, true, 1, true)]             // unknown clock blocks nothing
    [InlineData(94006, true, PosFnRules.ClockLoading, PosOrderState.Open, true, 1, false)]
    [InlineData(511, true, null, PosOrderState.Unknown, true, 1, true)]            // order fn before any snapshot
    [InlineData(511, true, null, PosOrderState.Finalized, true, 1, false)]
    [InlineData(800, true, null, PosOrderState.None, true, 1, true)]
    [InlineData(800, true, null, PosOrderState.Finalized, true, 1, false)]
    [InlineData(95293, true, null, PosOrderState.Open, false, 1, false)]          // back office page without its right
    [InlineData(231, false, null, PosOrderState.Open, true, 20, true)]            // the kitchen screen keeps the rest live
    [InlineData(231, false, null, PosOrderState.Open, true, 1, false)]
    public void Fn_rules_light_a_function_by_sign_in_clock_order_and_right(int fn, bool signedIn, string? clock, PosOrderState order, bool can, int ctrl, bool live)
        => Assert.Equal(live, PosFnRules.IsAllowed(new PosFnContext(ctrl, signedIn, clock!, order, can ? Yes : No), fn));

    [Fact]
    public void Order_state_is_finalized_only_for_closed_statuses()
    {
        // A null snapshot means no order has been read yet and counts as Unknown, apart from Open;
        // status 0 reads as Open and status 17 as Finalized.
        Assert.Equal(PosOrderState.Unknown, PosFnRules.OrderStateOf(null));
        Assert.Equal(PosOrderState.Open, PosFnRules.OrderStateOf(new OrderSnapshot_Api { order_status = 0 }));
        Assert.Equal(PosOrderState.Finalized, PosFnRules.OrderStateOf(new OrderSnapshot_Api { order_status = 17 }));
    }

    /// <summary>
    /// Builds one pending leg of a desk. canOpen stays null unless a row sets it, and status
    /// defaults to 0.
    /// </summary>
    private static PendingOrder_Api Leg(Guid desk, string tag, ulong created, int status = 0, bool? canOpen = null) =>
        new() { order_id = Guid.NewGuid(), order_desk_id = desk, order_desk = tag, order_created = created, order_status = status, order_can_open = canOpen };

    [Fact]
    public void Seats_and_cheques_step_and_caption_as_the_table_is_split()
    {
        // Worked steps: forward from seat 3 of 3 wraps to 1, backward from 1 wraps to 3, and with
        // a count of 0 the result is 1.
        Assert.Equal(1, PosSeats.Next(3, 3, 1, []));
        Assert.Equal(3, PosSeats.Next(1, 3, -1, [1]));
        Assert.Equal(2, PosSeats.Next(2, 3, 1, [1, 2]));     // another seat picked: stays
        Assert.Equal(1, PosSeats.Next(2, 0, 1, []));

        var desk = Guid.NewGuid();
        // Three legs on one desk, tagged 4:2, 4:1 and 4:3 and created at 5, 9 and 1; the last one
        // may not be opened.
        var (a, b, c) = (Leg(desk, "4:2", 5), Leg(desk, "4:1", 9), Leg(desk, "4:3", 1, canOpen: false));
        var order = new OrderSnapshot_Api { order_id = a.order_id, order_desk_id = desk, order_guests = 3 };
        // Only this desk's legs that may open and are not at status 16 are kept, ordered by tag: b
        // (4:1) comes before a (4:2) although a was created first.
        var checks = PosSeats.Checks([a, b, c, Leg(desk, "4:4", 1, status: 16), Leg(Guid.NewGuid(), "5", 1)], order);
        Assert.Equal([b.order_id, a.order_id], checks.Select(x => x.order_id));
        // Stepping forward from a, the last cheque, wraps round to b. With a single cheque there
        // is nowhere to step, so the result is null.
        Assert.Equal(b.order_id, PosSeats.Step([b.order_id, a.order_id], a.order_id, 1));
        Assert.Null(PosSeats.Step([a.order_id], a.order_id, 1));
        // Caption gives "0" for a count of 2 with 1, and "1/3" for a count of 1 with 5, on this
        // three-guest order.
        Assert.Equal("0", PosSeats.Caption(order, checks.Count, 1));
        Assert.Equal("1/3", PosSeats.Caption(order, 1, 5));

        // A tab's split legs: its own leg is listed even when the list lacks it.
        var tab = new OrderSnapshot_Api { order_id = Guid.NewGuid(), order_guest_nr = 2, order_is_splitted = true,
            order_split_siblings = [new OrderSplitSibling_Api { order_id = b.order_id, guest_nr = 1 }] };
        // The tab itself is missing from the list, yet Checks puts it first, followed by its split
        // sibling b.
        Assert.Equal([tab.order_id, b.order_id], PosSeats.Checks([b], tab).Select(x => x.order_id));
        Assert.Equal("2", PosSeats.Caption(tab, 2, 1));
    }

    [Fact]
    public void Next_order_is_the_desks_first_other_open_order_by_seat()
    {
        var desk = Guid.NewGuid();
        // done is the order being left, and later was created before first.
        var (done, later, first) = (Leg(desk, "4:1", 1), Leg(desk, "4:3", 1), Leg(desk, "4:2", 9));
        var pending = new[] { done, later, first, Leg(desk, "4:4", 1, canOpen: false), Leg(desk, "4:5", 1, status: 16), Leg(Guid.NewGuid(), "5:1", 1) };
        // Remaining drops the order being left, the leg that may not open, the status 16 leg and
        // the leg on another desk, then sorts by seat tag, so 4:2 comes before 4:3 even though it
        // was created later. Without a desk nothing is next.
        Assert.Equal([first.order_id, later.order_id], PosNextOrder.Remaining(pending, desk, done.order_id).Select(x => x.order_id));
        Assert.Empty(PosNextOrder.Remaining(pending, null, done.order_id));
    }

    [Fact]
    public void Leaving_sends_what_is_new_and_a_failed_send_asks_only_while_the_kitchen_is_owed()
    {
        // Builds an order line with only its sent and voided flags set.
        PendingOrderItem_Api Item(bool sent, bool voided = false) => new() { item_is_sent = sent, item_is_voided = voided };
        var owed = new OrderSnapshot_Api { order_status = 0, order_items = [Item(true), Item(false)] };
        var clear = new OrderSnapshot_Api { order_status = 0, order_items = [Item(true), Item(false, voided: true)] };
        // An unsent line owes the kitchen a send; an unsent line that was voided does not, and
        // with no order there is nothing to send.
        Assert.True(PosLeaveRules.NeedsKitchenSend(owed));
        Assert.False(PosLeaveRules.NeedsKitchenSend(clear));
        Assert.False(PosLeaveRules.NeedsKitchenSend(null));

        // KitchenStillOwed weighs the outcome together with the order. A plain failure asks even
        // when nothing is owed, but a replayed send, a RECEIPT_NOT_PENDING refusal or a failure on
        // a status 16 order does not. After Moved it asks only when the order still owes or was
        // not read.
        Assert.True(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Failed, null, clear));
        Assert.False(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Replayed, null, owed));
        Assert.False(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Refused, "RECEIPT_NOT_PENDING", owed));
        Assert.False(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Failed, null, new OrderSnapshot_Api { order_status = 16 }));
        Assert.True(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Moved, null, owed));
        Assert.False(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Moved, null, clear));
        Assert.True(PosLeaveRules.KitchenStillOwed(PosOpOutcome.Moved, null, null));
    }

    /// <summary>
    /// Expected values are parsed with the invariant culture, so "12.5" means the same on any
    /// machine. Spaces and a comma decimal are accepted, while three decimals, zero, a minus sign,
    /// a thousands separator, a currency prefix or a number too large for decimal all give null.
    /// </summary>
    [Theory]
    [InlineData("12.5", "12.5")]
    [InlineData(" 12,50 ", "12.5")]
    [InlineData("12.345", null)]
    [InlineData("0.00", null)]
    [InlineData("-5", null)]
    [InlineData("1,234.00", null)]
    [InlineData("R10", null)]
    [InlineData("99999999999999999999999999999999", null)]
    public void A_typed_amount_is_digits_with_at_most_two_decimals_above_zero(string typed, string? amount)
        => Assert.Equal(amount is null ? null : decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture), PosAmounts.Strict(typed));

    /// <summary>
    /// qty is a double because attribute arguments cannot be decimal, and it is cast before the
    /// compare. "3*301" gives Multiply with 3 and text 301, "2+#" gives a change of +2 and "--" one
    /// of -2. Off the order screen the same strings stay plain Text, and percent forms that name no
    /// known function give Unknown with the raw text.
    /// </summary>
    [Theory]
    [InlineData("3*301", true, PosTypedCodes.Kind.Multiply, "301", 3, 0)]
    [InlineData("1,5*", true, PosTypedCodes.Kind.Multiply, "", 1.5, 0)]
    [InlineData("2+#", true, PosTypedCodes.Kind.QtyChange, "", 0, 2)]
    [InlineData("--", true, PosTypedCodes.Kind.QtyChange, "", 0, -2)]
    [InlineData("AAcola", true, PosTypedCodes.Kind.ItemSearch, "cola", 0, 0)]
    [InlineData("AAcola", false, PosTypedCodes.Kind.Text, "AAcola", 0, 0)]
    [InlineData("3*301", false, PosTypedCodes.Kind.Text, "3*301", 0, 0)]
    [InlineData("CC12", true, PosTypedCodes.Kind.CustomerLookup, "12", 0, 0)]
    [InlineData("c12", true, PosTypedCodes.Kind.Customer, "12", 0, 0)]
    [InlineData("%8555;;;;%", true, PosTypedCodes.Kind.Unknown, "%8555;;;;%", 0, 0)]
    [InlineData("%%NoSuchFn%%", true, PosTypedCodes.Kind.Unknown, "%%NoSuchFn%%", 0, 0)]
    public void Typed_codes_read_quantities_and_searches_only_on_the_order_screen(string typed, bool orderScreen, PosTypedCodes.Kind kind, string text, double qty, int delta)
    {
        var code = PosTypedCodes.Parse(typed, orderScreen);
        Assert.Equal((kind, text, (decimal)qty, delta), (code.Kind, code.Text, code.Qty, code.Delta));
    }

    [Fact]
    public void Typed_function_codes_carry_their_arguments()
    {
        // Named codes sit between double percents. Fields after the name are split by semicolons,
        // empty fields become null and a trailing 1 sets the flag; the numeric single-percent form
        // parses the same way, here off the order screen.
        Assert.Equal(new PosFnCall(PosFn.Item_Void, null, null, null, false), PosTypedCodes.Parse("%%item_void%%", orderScreen: true).Call);
        Assert.Equal(new PosFnCall(PosFn.Item_Void, "2", null, null, true), PosTypedCodes.Parse("%%item_void%%;2;;;1", orderScreen: true).Call);
        Assert.Equal(new PosFnCall(1131, "a", null, "c", true), PosTypedCodes.Parse("%1131;a;;c;1%", orderScreen: false).Call);
    }
}
