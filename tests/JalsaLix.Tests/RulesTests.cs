/*
 * Checks the pure rules from the shared waiter code with fixed inputs: sign-in return paths and
 * site filters, module hosts, send and watchdog policies, till addresses, void and settle rules,
 * and report sums. Two classes then drive JalsaLixApi against the shared venue fixture to cover
 * manager prompting, the tap gate and resending. A last class reads the start mode from files in a
 * temporary folder. Parallel runs are turned off because ModuleHost.Init changes state for the
 * whole process, and each test that sets a host resets it to null in a finally block.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Xunit;

// ModuleHost.Current is process-wide: tests that set it must not overlap with pages that read it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalsaLix.Tests;

/// <summary>The rules the jobs rest on that need no server: sign-in returns, hosts, send budget, watchdog, sums.</summary>
public sealed class RulesTests
{
    /// <summary>
    /// ReturnPath trims the input and drops any fragment. It gives null for protocol-relative or
    /// absolute addresses, script schemes, shared-report pages (by path or by query), a name that
    /// only starts like a real page ("posx"), and whitespace inside the path. Angle brackets in a
    /// query are kept as they are.
    /// </summary>
    [Theory]
    [InlineData("backoffice/taxes", "backoffice/taxes")]
    [InlineData(" reports/eod-list?from=2024-01-01#top ", "reports/eod-list?from=2024-01-01")]
    [InlineData("my-cash", "my-cash")]
    [InlineData("//evil.example/x", null)]
    [InlineData("https://evil.example", null)]
    [InlineData("javascript:alert(1)", null)]
    [InlineData("reports/shared/abc", null)]
    [InlineData("reports/orders?shared=1", null)]
    [InlineData("posx", null)]
    [InlineData("backoffice?x=<script>", "backoffice?x=<script>")]
    [InlineData("backoffice?x= y", null)]
    public void SignInReturn_takes_back_only_own_safe_pages(string ret, string? expected)
        => Assert.Equal(expected, SignInReturn.ReturnPath(ret));

    [Fact]
    public void SignInReturn_routes_each_kind_of_visitor()
    {
        // A 32-character hex site id, the only shape SiteOf accepts.
        const string site = "0123456789abcdef0123456789abcdef";
        // Signed in on the POS or a device: no link at all.
        Assert.Null(SignInReturn.SignInFor("backoffice/taxes", posSignedIn: true, directorySignedIn: false, device: false));
        // A paired device also gets no link, even with nobody signed in on it.
        Assert.Null(SignInReturn.SignInFor("backoffice/taxes", false, false, device: true));
        // Venue sign-in with the page to come back to.
        Assert.Equal("signin?return=backoffice%2Ftaxes", SignInReturn.SignInFor("backoffice/taxes", false, false, false));
        // A Directory account goes to its site, or to the list when the page names one it lacks.
        Assert.Equal("mode?siteId=s1&return=backoffice%2Ftaxes", SignInReturn.SignInFor("backoffice/taxes", false, true, false, "s1"));
        // The site lookup says the account lacks the named site, so the visitor goes to the site
        // list with the whole page, site filter included, as the return.
        Assert.Equal($"sites?return=reports%3Fsite%3D{site}",
            SignInReturn.SignInFor($"reports?site={site}", false, true, false, "s1", _ => false));
        // The page names the site in upper case and the lookup accepts it. Any upper-case copy
        // left in the result is lower-cased before comparing, so only the route and the encoded
        // return are checked.
        Assert.Equal($"mode?siteId={site}&return=reports%3Fsite%3D{site}",
            SignInReturn.SignInFor($"reports?site={site.ToUpperInvariant()}".Replace("SITE=", "site="), false, true, false, "s1", _ => true)
                .Replace(site.ToUpperInvariant(), site));
    }

    [Fact]
    public void SignInReturn_site_filter_is_read_and_replaced_whole()
    {
        // Two different valid ids, used to show duplicate and replaced site filters.
        const string a = "0123456789abcdef0123456789abcdef", b = "fedcba9876543210fedcba9876543210";
        // The key matches in any case, the value comes back lower-cased, and a site= after the '#'
        // is ignored.
        Assert.Equal(a, SignInReturn.SiteOf($"reports?x=1&SITE={a.ToUpperInvariant()}#site=zz"));
        // Two site parameters are ambiguous, so the page names no site.
        Assert.Null(SignInReturn.SiteOf($"reports?site={a}&site={b}"));
        Assert.Null(SignInReturn.SiteOf("reports?site=nothex"));
        // WithSite removes every site parameter, including a percent-encoded spelling of the key.
        // It keeps the other parameters in order, drops the fragment and appends the new id at the
        // end.
        Assert.Equal($"reports?x=1&y=2&site={b}", SignInReturn.WithSite($"reports?site={a}&x=1&%73ite=q&y=2#frag", b));
        // An invalid new id only strips the old filter and adds nothing.
        Assert.Equal("reports?x=1", SignInReturn.WithSite($"reports?site={a}&x=1", "bad"));
    }

    [Fact]
    public void SignInReturn_after_directory_sign_in_prefers_the_linked_site()
    {
        var s1 = new Site { Id = "0123456789abcdef0123456789abcdef", Name = "One" };
        var s2 = new Site { Id = "fedcba9876543210fedcba9876543210", Name = "Two" };
        // The page names s2 and the account has s2, so the page's site wins over the linked s1.
        Assert.Equal($"mode?siteId={s2.Id}&return=reports%3Fsite%3D{s2.Id}",
            SignInReturn.AfterDirectorySignIn($"reports?site={s2.Id}", s1, [s1, s2]));
        // An id the account doesn't have (32 'a's) sends the person to the list, keeping the page
        // as the return.
        Assert.Equal("sites?return=reports%3Fsite%3D" + new string('a', 32),
            SignInReturn.AfterDirectorySignIn("reports?site=" + new string('a', 32), s1, [s1, s2]));
        // With no site in the page and no linked site, a single available site is chosen directly.
        Assert.Equal($"mode?siteId={s1.Id}&return=reports", SignInReturn.AfterDirectorySignIn("reports", null, [s1]));
        // Two sites and nothing to choose between them: the list.
        Assert.Equal("sites?return=reports", SignInReturn.AfterDirectorySignIn("reports", null, [s1, s2]));
    }

    [Fact]
    public void ModuleHost_labelled_host_gates_paths_and_modules()
    {
        try
        {
            // "pos." is a recognised host label, so Current becomes the Pos module.
            ModuleHost.Init("https://pos.venue.example/");
            Assert.Same(ModuleHost.Pos, ModuleHost.Current);
            // A leading slash and a query don't stop the POS path from matching, and signin is
            // always reachable.
            Assert.True(ModuleHost.AllowsPath("/pos/restaurant?x=1"));
            Assert.True(ModuleHost.AllowsPath("signin"));
            Assert.False(ModuleHost.AllowsPath("posx"));
            Assert.False(ModuleHost.AllowsPath("backoffice/taxes"));
            // A paired device may open back-office pages even on the POS host.
            Assert.True(ModuleHost.AllowsPath("backoffice/taxes", device: true));
            // Under the POS host, ModuleOf gives Pos even for a back-office path.
            Assert.Equal(SignInReturn.Module.Pos, SignInReturn.ModuleOf("backoffice/taxes"));
            // The host's landing page signs in without a return path; a page it does not serve gets no link.
            Assert.Equal("signin", SignInReturn.SignInFor("/pos/restaurant/", false, false, false));
            // backoffice/taxes isn't served on this host, so no sign-in link is offered.
            Assert.Null(SignInReturn.SignInFor("backoffice/taxes", false, false, false));

            // The dashboard host opens back-office pages but not support.
            ModuleHost.Init("https://dashboard.venue.example/");
            Assert.False(ModuleHost.AllowsPath("support"));
            Assert.True(ModuleHost.AllowsPath("backoffice/sets/1"));
            ModuleHost.Init("https://bo.venue.example/");
            // On the "bo." host, reports is an allowed module but not one the host opens itself.
            Assert.True(ModuleHost.AllowsModule("reports"));
            Assert.False(ModuleHost.Opens("reports"));
            // "boss." only starts with "bo", so it isn't a labelled host.
            ModuleHost.Init("https://boss.venue.example/");
            Assert.Null(ModuleHost.Current);
            // A host address with a path under it is also not treated as a labelled host.
            ModuleHost.Init("https://bo.venue.example/app/");
            Assert.Null(ModuleHost.Current);
        }
        finally { ModuleHost.Init(null); }
    }

    /// <summary>
    /// Only a failed call that got no status, or got 408 or 503, counts as an unknown outcome,
    /// because there the request may still have been carried out. 499, 409 and any success are
    /// definite outcomes.
    /// </summary>
    [Theory]
    [InlineData(false, null, true)]
    [InlineData(false, 408, true)]
    [InlineData(false, 503, true)]
    [InlineData(false, 499, false)]
    [InlineData(false, 409, false)]
    [InlineData(true, 500, false)]
    public void PosSendPolicy_unknown_outcome_is_only_a_lost_answer(bool success, int? status, bool unknown)
        => Assert.Equal(unknown, PosSendPolicy.IsUnknownOutcome(success, status));

    [Fact]
    public void TillWatchdog_reads_exit_codes()
    {
        // Exit codes 0 and 3 stop the watchdog, 4 waits then restarts, and 5 or a crash code
        // restarts at once.
        Assert.Equal(TillWatchdogPolicy.Ended.Stop, TillWatchdogPolicy.OnExit(0));
        Assert.Equal(TillWatchdogPolicy.Ended.Stop, TillWatchdogPolicy.OnExit(3));
        Assert.Equal(TillWatchdogPolicy.Ended.WaitThenRestart, TillWatchdogPolicy.OnExit(4));
        Assert.Equal(TillWatchdogPolicy.Ended.Restart, TillWatchdogPolicy.OnExit(5));
        Assert.Equal(TillWatchdogPolicy.Ended.Restart, TillWatchdogPolicy.OnExit(-1073741819));
        // A negative code is shown as eight upper-case hex digits after 0x. A positive code is
        // shown in decimal.
        Assert.Equal("0xC0000005", TillWatchdogPolicy.DescribeExitCode(-1073741819));
        Assert.Equal("65535", TillWatchdogPolicy.DescribeExitCode(65535));
    }

    [Fact]
    public void TillWatchdog_calls_a_copy_hung_only_after_it_beat_and_then_missed_a_minute()
    {
        // One policy per till copy. OnTick is fed times 2 seconds apart, and beat says whether a
        // heartbeat arrived since the last tick.
        var dog = new TillWatchdogPolicy();
        var t = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Still starting: no beat yet, never hung.
        for (var i = 0; i < 40; i++) Assert.False(dog.OnTick(t = t.AddSeconds(2), beat: false));
        Assert.False(dog.OnTick(t = t.AddSeconds(2), beat: true));
        // After the first beat, MissesBeforeHung - 1 missed ticks are tolerated; the next one
        // reports hung.
        for (var i = 1; i < TillWatchdogPolicy.MissesBeforeHung; i++) Assert.False(dog.OnTick(t = t.AddSeconds(2), false));
        Assert.True(dog.OnTick(t = t.AddSeconds(2), false));
        // A long pause (the PC slept) is not counted as misses.
        Assert.False(dog.OnTick(t = t.AddMinutes(5), false));
        // A new copy starts from nothing.
        dog.NewTill();
        // NewTill forgets the earlier beat, so the new copy is again in its starting phase.
        for (var i = 0; i < 40; i++) Assert.False(dog.OnTick(t = t.AddSeconds(2), false));
    }

    [Fact]
    public void TillWatchdog_backs_off_doubling_once_starts_pile_up()
    {
        // Started records start times. WaitBeforeStart looks back over StreakWindow from the given
        // time.
        var dog = new TillWatchdogPolicy();
        var t = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        for (var i = 0; i < 4; i++) dog.Started(t);
        // Four starts within the window still allow an immediate start.
        Assert.Equal(TimeSpan.Zero, dog.WaitBeforeStart(t));
        dog.Started(t);
        // The fifth start begins the back-off at 60 s, and each later start doubles it (120 s at
        // the sixth).
        Assert.Equal(TimeSpan.FromSeconds(60), dog.WaitBeforeStart(t));
        dog.Started(t);
        Assert.Equal(TimeSpan.FromSeconds(120), dog.WaitBeforeStart(t));
        for (var i = 0; i < 5; i++) dog.Started(t);
        // Eleven starts would double past the cap, so the wait stays at MaxBackoff.
        Assert.Equal(TillWatchdogPolicy.MaxBackoff, dog.WaitBeforeStart(t));
        // Starts older than the window no longer count.
        Assert.Equal(TimeSpan.Zero, dog.WaitBeforeStart(t + TillWatchdogPolicy.StreakWindow + TimeSpan.FromSeconds(1)));
    }

    [Theory]
    [InlineData("192.168.1.20", "http://192.168.1.20:3928/apiv1http")]
    [InlineData("till-pc:4000", "http://till-pc:4000/apiv1http")]
    [InlineData("http://10.0.0.5:3928/apiv1http/app/", "http://10.0.0.5:3928/apiv1http")]
    [InlineData("https://venue.example.com", "https://venue.example.com/apiv1http")]
    [InlineData("http://host:80/", "http://host:80/apiv1http")]
    [InlineData("ftp://host", null)]
    [InlineData("  ", null)]
    public void TillServiceAddress_reads_what_a_person_types(string typed, string? expected)
        => Assert.Equal(expected, TillServiceAddress.Normalize(typed));

    [Fact]
    public void Void_rules_ask_qty_confirm_or_reason_as_the_lines_need()
    {
        // Builds one unsent or sent order line with a fresh id.
        PendingOrderItem_Api Line(string name, int qty, bool sent = false) => new() { item_id = Guid.NewGuid(), item_name = name, item_qty = qty, item_is_sent = sent };
        var cola1 = Line("Cola", 1); var cola2 = Line("Cola", 1); var beer = Line("Beer", 3, sent: true);
        var mod = new PendingOrderItem_Api { item_id = Guid.NewGuid(), item_is_modifier = true, item_qty = 1 };
        var voided = new PendingOrderItem_Api { item_id = Guid.NewGuid(), item_is_voided = true, item_qty = 1 };
        var order = new OrderSnapshot_Api { order_items = [cola1, cola2, beer, mod, voided] };

        // Lines keeps only the selected lines that can be voided. The modifier and the
        // already-voided line are dropped even though they were selected.
        var lines = PosVoidRules.Lines(order, [cola1.item_id, cola2.item_id, mod.item_id, voided.item_id]);
        Assert.Equal([cola1, cola2], lines);
        // Two identical unsent lines are grouped as "2x Cola" under a count of the selected items.
        Assert.Equal("Void 2 selected items?\n\n2x Cola", PosVoidRules.ConfirmText(order, lines));
        // Unsent lines never need a reason here.
        Assert.False(PosVoidRules.AsksReason(order, lines));

        var one = PosVoidRules.Lines(order, [beer.item_id]);
        // A single line with qty 3 asks how many to void, and such a line gets no yes/no confirm
        // text.
        Assert.True(PosVoidRules.AsksQty(one));
        Assert.Null(PosVoidRules.ConfirmText(order, one));
        // A sent line asks for a reason.
        Assert.True(PosVoidRules.AsksReason(order, one));
        order.order_void_reason_always = true;
        order.order_confirm_items_void = false;
        // The order-level switches override: a reason is always asked, and confirmation is turned
        // off even for the two unsent Colas.
        Assert.True(PosVoidRules.AsksReason(order, lines));
        Assert.Null(PosVoidRules.ConfirmText(order, lines));
    }

    [Fact]
    public void Settle_rules_close_on_exact_bases_and_tell_tip_and_change()
    {
        var o = new OrderSnapshot_Api
        {
            order_nr = 42, order_goods_brutto = 100m, order_round_brutto = 0.5m, order_gratuity_brutto = 10m,
            order_charge_brutto = 10m, order_receipt_type = 0,
            order_payments =
            [
                new OrderPayment_Api { base_brutto = 60m, tip_brutto = 12m, cashback_brutto = 5m },
                new OrderPayment_Api { base_brutto = 40.5m },
                new OrderPayment_Api { base_brutto = 99m, is_voided = true },
                new OrderPayment_Api { base_brutto = 99m, is_parked = true },
            ],
        };
        // The voided and the parked payment are ignored. The two live bases, 60 + 40.5 = 100.5,
        // match goods 100 plus rounding 0.5, so the order counts as settled.
        Assert.True(PosSettleRules.DesktopSettled(o));
        // Tip 12 minus the 10 gratuity leaves 2.00 for the employee.
        Assert.Contains("TIP FOR EMPLOYEE: 2.00", PosSettleRules.ConfirmText(o));
        // The 5 cashback shows as change due.
        Assert.Contains("CHANGE DUE:\n5.00", PosSettleRules.ConfirmText(o));
        Assert.EndsWith("Finalize settlement of order #42?", PosSettleRules.ConfirmText(o));
        // A gratuity of 12.01, above the 12 tip, makes the order unsettled.
        o.order_gratuity_brutto = 12.01m;
        Assert.False(PosSettleRules.DesktopSettled(o));
        // With no gratuity, bases of 60 + 40 = 100 fall short of 100.5.
        o.order_gratuity_brutto = 0; o.order_payments[1].base_brutto = 40m;
        Assert.False(PosSettleRules.DesktopSettled(o));

        var cash = new Payment_Api { payment_allow_cashback = true, payment_type = 0 };
        // A cash tender that allows cashback allows it on this order. With no tender given, the
        // answer is also yes.
        Assert.True(PosSettleRules.TenderAllowsCashback(o, cash));
        Assert.True(PosSettleRules.TenderAllowsCashback(o, null));
        cash.payment_excess_mode = 2;
        // Excess mode 2 turns cashback off, and so does receipt type 2 on the order.
        Assert.False(PosSettleRules.TenderAllowsCashback(o, cash));
        cash.payment_excess_mode = 0; o.order_receipt_type = 2;
        Assert.False(PosSettleRules.TenderAllowsCashback(o, cash));
    }

    [Fact]
    public void Growth_totals_recompute_percents_from_the_summed_figures()
    {
        var a = new GrowthRowDto { Figure1 = 100, Figure2 = 200, Checks1 = 2, Checks2 = 4, Heads1 = 0, Heads2 = 5 };
        var b = new GrowthRowDto { Figure1 = 1000, Figure2 = 1000, Checks1 = 3, Checks2 = 3 };
        // Recalculate: (200 - 100) / 100 gives FigurePct 100. Heads1 of 0 leaves HeadsPct null and
        // makes AvgHead1 0 instead of dividing by zero.
        a.Recalculate();
        Assert.Equal(100m, a.FigurePct);
        Assert.Null(a.HeadsPct);
        Assert.Equal(0m, a.AvgHead1);
        // TotalOf sums the raw figures and recomputes from them rather than adding percents.
        // Figures 1100 → 1200 give 9.1 %. Average checks are 1100/5 = 220 and 1200/7 ≈ 171.43, so
        // the change is -22.1 %.
        var total = GrowthRowDto.TotalOf([a, b]);
        Assert.Equal(1100m, total.Figure1);
        Assert.Equal(9.1m, total.FigurePct);
        Assert.Equal(220m, total.AvgCheck1);
        Assert.Equal(171.43m, total.AvgCheck2);
        Assert.Equal(-22.1m, total.AvgCheckPct);
    }

    [Fact]
    public void Hour_sums_fill_every_hour_across_the_day_start()
    {
        var rows = new List<HourSumDto>
        {
            new() { Seq = 0, Hour = 22, TotalBrutto = 5 },
            new() { Seq = 3, Hour = 1, TotalBrutto = 7 },
        };
        // FillGaps walks Seq from the first to the last row. Missing seqs 1 and 2 become hours 23
        // and 0 with a zero total, which wraps past midnight.
        var filled = HourSumDto.FillGaps(rows);
        Assert.Equal([22, 23, 0, 1], filled.Select(h => h.Hour));
        Assert.Equal([5m, 0m, 0m, 7m], filled.Select(h => h.TotalBrutto));
        // Chart labels are two-digit hours.
        Assert.Equal(["22", "23", "00", "01"], HourSumDto.ChartLabels(filled));
        var day = HourSumDto.FillGaps([new() { Seq = 0, Hour = 6 }, new() { Seq = 23, Hour = 5 }]);
        Assert.Equal(24, day.Count);
        // Over a full 24-hour day some labels are left blank; the one at index 1 is empty.
        Assert.Equal("", HourSumDto.ChartLabels(day)[1]);
        // No rows gives no hours.
        Assert.Empty(HourSumDto.FillGaps([]));
    }

    [Fact]
    public void Report_totals_add_only_additional_gratuity_and_rounding_to_revenue()
    {
        var t = new ReportTotalsDto { RevenuesTotalBrutto = 1000m, AutoGratuityTotalBrutto = 10m, ManualGratuityTotalBrutto = 5m, AddlGratuityTotalBrutto = 20m, RevenuesTotalRoundBrutto = 0.3m };
        // All gratuity adds auto 10, manual 5 and additional 20, which is 35.
        Assert.Equal(35m, t.GratuityAllTotal);
        // Revenue adds only the additional gratuity and the rounding: 1000 + 20 + 0.3 = 1020.3.
        Assert.Equal(1020.3m, t.RevenuesAllTotal);
    }
}

/// <summary>
/// JalsaLixApi.SendOrderOpAsync's manager prompting and PosTapGate, against the stand-in's real
/// approval rules: a waiter (no authorise right) turns an order into a refund, which needs a manager.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class OrderOpPromptTests(VenueFixture venue)
{
    /// <summary>
    /// A refund op. A waiter lacks the right for it, so the service asks for approval.
    /// </summary>
    private static OrderOpCommand_Api Refund() => new()
    {
        Op = OrderOpNames.SetOrderRefund, OpId = Guid.NewGuid(), SetOrderRefund = new SetOrderRefundArgs_Api { refund = true },
    };

    /// <summary>
    /// Signs a waiter in, opens an order, and answers each manager prompt from the queued answers
    /// in turn. Once the queue is empty the prompt returns null, which is a cancel. Each prompt
    /// message is recorded.
    /// </summary>
    private async Task<(JalsaLixApi Api, Guid Order, List<string> Prompts)> WaiterWithOrderAsync(params PinPromptResult?[] answers)
    {
        var api = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var order = await VenueFixture.OpenOrderAsync(api);
        var prompts = new List<string>();
        var next = new Queue<PinPromptResult?>(answers);
        api.ManagerPinPrompt = message => { prompts.Add(message); return Task.FromResult(next.Count > 0 ? next.Dequeue() : null); };
        return (api, order, prompts);
    }

    [Fact]
    public async Task Manager_pin_at_the_prompt_carries_the_op_and_is_handed_back()
    {
        // The manager PIN is padded with spaces; the PIN handed back through overridePinAccepted
        // is trimmed.
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult(" " + VenueFixture.ManagerPin + " ", false));
        string? accepted = null;
        var res = await api.SendOrderOpAsync(order, Refund(), allowOverridePrompt: true, overridePinAccepted: p => accepted = p);
        Assert.False(res.Value!.IsError, res.Value.Message);
        Assert.Equal(OrderOpStatus.OK, res.Value.Results[0].Status);
        Assert.Equal(["A manager must approve this: make a refund."], prompts);
        Assert.Equal(VenueFixture.ManagerPin, accepted);
    }

    [Fact]
    public async Task Without_the_prompt_allowed_the_refusal_comes_back_unasked()
    {
        // An answer is queued, but without allowOverridePrompt it must never be used.
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult(VenueFixture.ManagerPin, false));
        var res = await api.SendOrderOpAsync(order, Refund());
        Assert.Equal(OrderOpErrors.PERMISSION, res.Value!.Code);
        Assert.Empty(prompts);
    }

    [Fact]
    public async Task Three_pins_without_the_right_stop_the_prompt_with_a_hint()
    {
        var low = new PinPromptResult(VenueFixture.WaiterPin, false);
        // Four low PINs are queued, but asking stops after the third.
        var (api, order, prompts) = await WaiterWithOrderAsync(low, low, low, low);
        var res = await api.SendOrderOpAsync(order, Refund(), allowOverridePrompt: true);
        Assert.Equal(3, prompts.Count);
        Assert.Equal("Too many PINs without permission - ask another manager.", res.Value!.Message);
    }

    [Fact]
    public async Task A_wrong_pin_asks_again_and_a_cancel_keeps_the_refusal()
    {
        // The wrong PIN gets a second prompt reading "Wrong PIN.", and the null answer to that
        // prompt cancels it.
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult("0000", false), null);
        var res = await api.SendOrderOpAsync(order, Refund(), allowOverridePrompt: true);
        Assert.Equal(2, prompts.Count);
        Assert.Equal("Wrong PIN.", prompts[1]);
        Assert.Equal(OrderOpErrors.OVERRIDE_DENIED, res.Value!.Code);
    }

    [Fact]
    public async Task A_typed_initial_pin_without_the_right_is_not_prompted_over()
    {
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult(VenueFixture.ManagerPin, false));
        // A PIN supplied up front that lacks the right is not followed by a prompt.
        var res = await api.SendOrderOpAsync(order, Refund(), initialOverridePin: VenueFixture.WaiterPin, allowOverridePrompt: true);
        Assert.Equal(OrderOpErrors.PERMISSION, res.Value!.Code);
        Assert.Empty(prompts);
    }

    [Fact]
    public async Task Remote_approval_waits_then_resends_with_the_request_and_replaces_the_verdict()
    {
        // The second queued answer would be a second request for remote approval. The assertions
        // show the resend after approval succeeds without asking again.
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult("", true), new PinPromptResult("", true));
        var waited = new List<Guid>();
        // Approves the request on the venue side while the client is waiting on it, then returns
        // an empty result.
        api.RemoteAuthWait = async (id, seconds) =>
        {
            waited.Add(id);
            await venue.AnswerAsync(id, approve: true);
            return new AuthRequestDto_Api();
        };
        var res = await api.SendOrderOpAsync(order, Refund(), allowOverridePrompt: true);
        Assert.Single(waited);
        Assert.Single(prompts);
        Assert.False(res.Value!.IsError, res.Value.Message);
        Assert.Equal(OrderOpStatus.OK, res.Value.Results[0].Status);
    }

    [Fact]
    public async Task A_tapped_remote_request_whose_wait_closes_keeps_the_pending_answer()
    {
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult(VenueFixture.ManagerPin, false));
        api.RemoteAuthWait = (_, _) => Task.FromResult<AuthRequestDto_Api?>(null);
        // The remote request was raised at tap time, so nothing is prompted. The wait closing with
        // null leaves the pending code and the request id in place.
        var res = await api.SendOrderOpAsync(order, Refund(), tap: new TapApproval(null, true), allowOverridePrompt: true);
        Assert.Equal(OrderOpErrors.AUTH_PENDING, res.Value!.Code);
        Assert.NotNull(res.Value.AuthRequestId);
        Assert.Empty(prompts);
    }

    [Fact]
    public async Task Tap_gate_asks_a_manager_before_the_confirm_and_passes_the_pin_on()
    {
        var (api, order, prompts) = await WaiterWithOrderAsync(new PinPromptResult(VenueFixture.ManagerPin, false));
        // The gate runs before the confirm dialog, switching the API into checking at tap, and
        // captures the manager PIN as a TapApproval.
        var gate = await PosTapGate.AskAsync(api, order, Refund());
        Assert.True(api.PosChecksAtTap);
        Assert.True(gate.Go);
        Assert.Equal(new TapApproval(VenueFixture.ManagerPin, false), gate.Approval);
        Assert.Single(prompts);
        // The approval carries into the op itself, with no second prompt.
        var res = await api.SendOrderOpAsync(order, Refund(), tap: gate.Approval, allowOverridePrompt: true);
        Assert.False(res.Value!.IsError, res.Value.Message);
        Assert.Single(prompts);
    }

    [Fact]
    public async Task Tap_gate_stops_after_three_pins_without_the_right()
    {
        var low = new PinPromptResult(VenueFixture.WaiterPin, false);
        var (api, order, _) = await WaiterWithOrderAsync(low, low, low, low);
        var gate = await PosTapGate.AskAsync(api, order, Refund());
        // After three PINs without the right, the gate refuses to go on and shows TooManyText.
        Assert.False(gate.Go);
        Assert.Equal(PosTapGate.TooManyText, gate.Notice);
    }
}

/// <summary>JalsaLixApi's sends under a PosSendPolicy: resend only a replay-safe call whose answer was lost.</summary>
[Collection(VenueCollection.Name)]
public sealed class SendPolicyTests(VenueFixture venue)
{
    private async Task<(JalsaLixApi Api, VenueNetwork Net)> ClientAsync(int failures)
    {
        // A network on which the first `failures` GetTaxes requests fail before reaching the
        // service, so the answer is lost.
        var net = new VenueNetwork();
        var left = failures;
        // The decrement is tested after it runs. With failures 1, the first call brings left to 0
        // and fails; the second brings it to -1 and goes through.
        net.FailBefore = r => r.RequestUri!.AbsolutePath.EndsWith("/GetTaxes") && Interlocked.Decrement(ref left) >= 0;
        var signedIn = await venue.SignedInAsync();
        var api = new JalsaLixApi(new HttpClient(net)) { BearerToken = signedIn.BearerToken };
        api.UseBaseUrl(venue.BaseUrl);
        return (api, net);
    }

    /// <summary>
    /// Short retry delay and at most 2 resends. Waiting records the number of each resend.
    /// </summary>
    private static PosSendPolicy Policy(bool replaySafe, List<int>? waits = null) => new()
    {
        ReplaySafe = replaySafe, RetryDelay = TimeSpan.FromMilliseconds(20), MaxRetries = 2,
        Waiting = (n, _) => waits?.Add(n),
    };

    [Fact]
    public async Task A_replay_safe_call_is_sent_again_after_a_lost_answer_up_to_the_cap()
    {
        var (api, net) = await ClientAsync(failures: 1);
        var waits = new List<int>();
        var policy = Policy(true, waits);
        ApiResult<PagedResult_Api<Tax_Api>> res;
        using (api.UseSendPolicy(policy)) res = await api.GetTaxesAsync(new EntityListRequest_Api());
        Assert.True(res.Success, res.Error);
        // One lost answer means 2 sends. Waiting was called once, for resend 1.
        Assert.Equal(2, policy.Sends);
        Assert.True(policy.Resent);
        Assert.Equal([1], waits);
        // An answer lost every time: the first send and MaxRetries resends, then no answer.
        (api, net) = await ClientAsync(failures: 5);
        policy = Policy(true);
        using (api.UseSendPolicy(policy)) res = await api.GetTaxesAsync(new EntityListRequest_Api());
        Assert.True(res.NoAnswer);
        // Five planned failures outlast 1 + MaxRetries = 3 sends, so the call ends with no answer
        // after 3 sends.
        Assert.Equal(3, policy.Sends);
        Assert.Equal(3, net.Sent.Count(s => s == "GetTaxes"));
    }

    [Fact]
    public async Task A_call_that_is_not_replay_safe_or_is_stopped_is_not_sent_again()
    {
        var (api, _) = await ClientAsync(failures: 1);
        // Not replay-safe: the lost answer is reported without a resend.
        var policy = Policy(false);
        using (api.UseSendPolicy(policy))
            Assert.True((await api.GetTaxesAsync(new EntityListRequest_Api())).NoAnswer);
        Assert.Equal(1, policy.Sends);

        (api, _) = await ClientAsync(failures: 1);
        policy = Policy(true);
        // StopWaiting before the call also stops any resend.
        policy.StopWaiting();
        using (api.UseSendPolicy(policy))
            Assert.True((await api.GetTaxesAsync(new EntityListRequest_Api())).NoAnswer);
        Assert.Equal(1, policy.Sends);
        Assert.False(policy.Resent);
    }
}

/// <summary>001's start-mode choice as read from a PC's folder (AppStartMode.PcModeIn).</summary>
public sealed class StartModeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary folder, removed with its contents in Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("jalsalix-start-").FullName;
    public void Dispose() => Directory.Delete(_folder, recursive: true);
    private void Write(string file, string text) => File.WriteAllText(Path.Combine(_folder, file), text);
    private JalsaLix.Waiter.App.StartMode Mode => JalsaLix.Waiter.App.AppStartMode.PcModeIn(_folder);

    [Fact]
    public void The_saved_mode_wins_over_a_pairing_and_only_till_or_web_count_as_saved()
    {
        // An empty folder asks which mode to start in.
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Ask, Mode);
        Write("till.json", $$"""{"CrId":"{{Guid.NewGuid()}}","Title":"Till 1"}""");
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Till, Mode);
        // A saved Web mode overrides the till pairing.
        Write("start.json", """{"Mode":"Web"}""");
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Web, Mode);
        // BackOffice isn't a mode that counts as saved, so the pairing decides again, and the same
        // happens with a start.json that isn't valid JSON.
        Write("start.json", """{"Mode":"BackOffice"}""");
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Till, Mode);
        Write("start.json", "{ not json");
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Till, Mode);
        // Without the pairing, the leftover unreadable start.json leads back to asking.
        File.Delete(Path.Combine(_folder, "till.json"));
        Assert.Equal(JalsaLix.Waiter.App.StartMode.Ask, Mode);
    }
}
