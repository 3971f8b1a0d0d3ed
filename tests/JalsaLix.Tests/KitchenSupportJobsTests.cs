/*
 * Tests the kitchen display screen against orders a waiter sends through the venue fixture, and
 * tests one support request's page against a Directory fixture started for the venue. The kitchen
 * test swaps in a till shell that counts chimes, then checks a ticket's arrival, bump, recall and
 * recall-last both on screen and through the kitchen tickets API. Each support test builds its own
 * bUnit context, stores the Directory's base address and sets the Directory session before
 * rendering. The staff test first gets a kept session by reading the two-factor code from the
 * process's logging events. Photo picking and upload are JS interop setups that return one fixed
 * photo and PUT its bytes over HTTP.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Pages.Kds;
using JalsaLix.Waiter.Shared.Pages.Support;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The kitchen screen (kds) against the venue stand-in, fed by the orders' kitchen sends, and a
/// Get help request's page (support/{id}) against the Directory stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class KitchenSupportJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Ids of the two seeded articles that SentOrderAsync orders.
    /// </summary>
    private static readonly Guid Calamari = Guid.Parse("00000000-0000-0000-0010-000000000002");
    private static readonly Guid FishAndChips = Guid.Parse("00000000-0000-0000-0010-000000000004");
    /// <summary>
    /// The site that both support tickets are raised for.
    /// </summary>
    private const string SiteId = "d1e3fa8c4590830c311a1e03c8c5a39c";

    /// <summary>The till's program as the kitchen screen has it: it counts the chimes it is handed.</summary>
    private sealed class KitchenShell : ITillShell
    {
        /// <summary>
        /// A public field, so Interlocked.Increment can take it by reference and count each chime
        /// atomically.
        /// </summary>
        public int Chimes;
        /// <summary>
        /// These properties are constants that present the shell as a till running the kitchen
        /// screen.
        /// </summary>
        public bool IsTill => true;
        public bool Familiar => false;
        public bool IsKitchenScreen => true;
        public bool HasWindow => true;
        public bool CanPair => true;
        public bool ViaInternet => false;
        public string? ServiceBase => null;
        public double? CssPxPerMm => null;
        public void Log(string line) { }
        public void NewTicketChime() => Interlocked.Increment(ref Chimes);
        public Task ToggleFullScreenAsync() => Task.CompletedTask;
        public Task ExitAsync(TillExitKind kind) => Task.CompletedTask;
        /// <summary>
        /// The events accept handlers and drop them, so they are never raised.
        /// </summary>
        public event Action<TillExitKind>? ExitRequested { add { } remove { } }
        public event Action<string, bool>? DeviceActivity { add { } remove { } }
    }

    /// <summary>A waiter's order of calamari and fish and chips, sent to the kitchen; its number.</summary>
    private async Task<string> SentOrderAsync()
    {
        // Signs in a waiter by PIN and opens a fresh order, then adds 2 Calamari and 1 Fish and
        // chips. Each op carries a new OpId, so none is taken for a repeat.
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var id = await VenueFixture.OpenOrderAsync(waiter);
        await waiter.SendOrderOpAsync(id, new OrderOpCommand_Api { Op = OrderOpNames.AddItems, OpId = Guid.NewGuid(),
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = Calamari, qty = 2 }, new AddItemLine_Api { article_id = FishAndChips, qty = 1 }] } });
        var sent = (await waiter.SendOrderOpAsync(id, new OrderOpCommand_Api { Op = OrderOpNames.SendToKitchen, OpId = Guid.NewGuid(), SendToKitchen = new SendToKitchenArgs_Api() })).Value!;
        // Fails the test with the server's own message if the kitchen send was refused.
        Assert.False(sent.IsError, sent.Message);
        return sent.Order.order_number;
    }

    /// <summary>
    /// Waits up to ten seconds for an enabled button with exactly this text, then clicks the first
    /// one found.
    /// </summary>
    private static void Click(IRenderedComponent<KdsScreen> page, string label)
        => page.WaitForAssertion(() => page.FindAll("button:not([disabled])").First(b => b.TextContent.Trim() == label).Click(), TimeSpan.FromSeconds(10));

    [Fact]
    public async Task Kitchen_screen_shows_a_sent_order_with_one_chime_bumps_it_and_recalls_it()
    {
        var shell = new KitchenShell();
        // The Ui runs as the signed-in waiter, with the counting shell registered as the
        // ITillShell.
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin), s => s.AddSingleton<ITillShell>(shell));
        var page = ui.Ctx.Render<KdsScreen>();
        // Waits until the screen has loaded before any order is sent, so the ticket arrives as a
        // new one.
        page.WaitForAssertion(() => Assert.Contains("tickets", page.Markup), TimeSpan.FromSeconds(10));

        var number = await SentOrderAsync();
        // The slash after the number keeps order 12 from matching order 120's "120/". Single fails
        // if the order shows on two cards.
        string Card() => page.FindAll(".kds-ticket").Single(c => c.TextContent.Contains(number + "/")).TextContent;
        page.WaitForAssertion(() => Assert.Contains("2 x Calamari", Card()), TimeSpan.FromSeconds(10));
        Assert.Contains("1 x Fish and chips", Card());
        // The arrival of the new ticket chimes exactly once.
        Assert.Equal(1, shell.Chimes);

        void Bump()
        {
            // The card's first enabled button is the bump.
            page.WaitForAssertion(() => page.FindAll(".kds-ticket").Single(c => c.TextContent.Contains(number + "/")).QuerySelector("button:not([disabled])")!.Click(), TimeSpan.FromSeconds(10));
            // The bump counts only once the card has left the screen.
            page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll(".kds-ticket"), c => c.TextContent.Contains(number + "/")), TimeSpan.FromSeconds(10));
        }
        // After the bump, the API must report the ticket's status as "bumped".
        Bump();
        var ticket = (await ui.Api.GetKitchenTicketsAsync(new KTicketListRequest_Api { IncludeItems = true })).Value!.Items.Single(k => k.receipt_number == number);
        Assert.Equal("bumped", ticket.status);

        // Back from the recall list, bumped again, and back with Recall last; no chime for a recalled ticket.
        Click(page, "Recall list");
        // A recall row's first enabled button brings that ticket back to the screen.
        page.WaitForAssertion(() => page.FindAll(".kds-recall-row").First(r => r.TextContent.Contains(number + "/")).QuerySelector("button:not([disabled])")!.Click(), TimeSpan.FromSeconds(10));
        page.WaitForAssertion(() => Assert.Contains("Fish and chips", Card()), TimeSpan.FromSeconds(10));
        Click(page, "Close recall list");
        Bump();
        Click(page, "Recall last");
        page.WaitForAssertion(() => Assert.Contains("2 x Calamari", Card()), TimeSpan.FromSeconds(10));
        // Still one chime: the two recalls did not chime.
        Assert.Equal(1, shell.Chimes);
    }

    // ---- Get help: one request's page ----------------------------------------------------------

    private static readonly SupportContext Context = new("test", "https://app.example/support/new", "pos", "support/new", "test", "bunit", "1024x768", "en", "UTC");

    /// <summary>A web launch pointed at the Directory stand-in, signed in there as <paramref name="user"/>.</summary>
    private async Task<BunitContext> DirectoryAppAsync(string user, string password, string? kept = null)
    {
        // Loose mode makes JS calls with no setup return defaults instead of throwing.
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddApp(venue);
        ctx.Services.AddSingleton<NavigationManager>(new FixedNav("http://localhost/"));
        // The Directory's base address is stored under BaseKey before anything reads it.
        ctx.Services.GetRequiredService<IAppStorage>().SetString(DirectorySitesService.BaseKey, await DirectoryFixture.StartAsync(venue));
        // The session gets a user and password, or a kept session id in their place.
        ctx.Services.GetRequiredService<DirectorySession>().Set(user, password, kept);
        return ctx;
    }

    /// <summary>
    /// Single, not First: two enabled buttons with the same label fail the test.
    /// </summary>
    private static void Press(IRenderedComponent<SupportTicketView> page, string label)
        => page.WaitForAssertion(() => page.FindAll("button:not([disabled])").Single(b => b.TextContent.Trim() == label).Click(), TimeSpan.FromSeconds(10));

    [Fact]
    public async Task Support_request_page_adds_a_follow_up_and_asks_for_words_first()
    {
        // Opens a ticket, checks that an empty Send only prompts, then checks that a typed
        // follow-up is added on screen and through the Directory service.
        await using var ctx = await DirectoryAppAsync("owner@example.test", "harbour-owner-1");
        var dir = ctx.Services.GetRequiredService<DirectorySitesService>();
        var id = (await dir.CreateSupportTicketAsync(new SupportNewTicket(SiteId, "Card machine offline", 0, false, Context, "https://app.example"))).Value.Ticket.Id;
        var page = ctx.Render<SupportTicketView>(p => p.Add(x => x.Id, id));
        page.WaitForAssertion(() => Assert.Contains("Card machine offline", page.Markup), TimeSpan.FromSeconds(10));

        // Sent with nothing typed, so the page must ask for words and add nothing.
        Press(page, "Send");
        page.WaitForAssertion(() => Assert.Contains("Say what you want to add.", page.Markup));
        page.Find(".support-followup-text textarea").Input("It came back after a restart");
        Press(page, "Send");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".support-message").Count), TimeSpan.FromSeconds(10));
        Assert.Contains("It came back after a restart", page.FindAll(".support-message")[1].TextContent);
        // The stored messages in order: the ticket's opening text, then the follow-up.
        Assert.Equal(["Card machine offline", "It came back after a restart"], (await dir.GetSupportTicketAsync(id)).Value.Messages.Select(m => m.Text));
    }

    /// <summary>The stand-ins' logs as the process's event source carries them (the Directory writes a two-factor code there).</summary>
    private sealed class Logs : EventListener
    {
        /// <summary>
        /// A concurrent queue, because the listener's callbacks can arrive on other threads while
        /// the test reads it.
        /// </summary>
        public readonly ConcurrentQueue<string> Lines = new();
        protected override void OnEventSourceCreated(EventSource source)
        {
            // Turns on only the logging event source, at Warning level and above, with the keyword
            // mask given.
            if (source.Name == "Microsoft-Extensions-Logging") EnableEvents(source, EventLevel.Warning, (EventKeywords)4);
        }
        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            // Takes the event's FormattedMessage payload when one is present and is a string.
            // Other events are skipped.
            if (e.PayloadNames?.IndexOf("FormattedMessage") is >= 0 and var i && e.Payload![i] is string line) Lines.Enqueue(line);
        }
    }

    /// <summary>Support staff signed in with their two-factor code, kept on this device as the sign-in page keeps it.</summary>
    private async Task<string> StaffSessionAsync()
    {
        // The listener is created before signing in, so the event carrying the code is not missed.
        using var logs = new Logs();
        await using var ctx = await DirectoryAppAsync("support@example.test", "support-desk-1");
        var dir = ctx.Services.GetRequiredService<DirectorySitesService>();
        // The first step gives back a pending token. keep: true asks for a session that can be
        // stored on the device.
        var first = await dir.SignInAsync("support@example.test", "support-desk-1", keep: true);
        string? code = null;
        // Polls up to 50 times, 100 ms apart, for about five seconds in all. The last six-digit
        // match after the address is taken, so the newest code wins.
        for (var i = 0; i < 50 && code is null; i++, await Task.Delay(100))
            code = logs.Lines.Select(l => System.Text.RegularExpressions.Regex.Match(l, @"support@example\.test: (\d{6})")).LastOrDefault(m => m.Success)?.Groups[1].Value;
        // Verifying the code with keep: true returns the kept session id that later contexts sign
        // in with.
        var signedIn = await dir.VerifyTwoFactorAsync("support@example.test", first.PendingToken!, code!, keep: true);
        Assert.Equal(DirectorySignInStatus.Ok, signedIn.Status);
        return signedIn.KeptSessionId!;
    }

    /// <summary>
    /// Staff attach a photo and write a reply, are asked for a verdict, give one, and approve. The
    /// ticket must then read Answered, with the reply and its one photo stored last.
    /// </summary>
    [Fact]
    public async Task Support_staff_approve_the_reply_with_the_drafts_photo_and_a_verdict()
    {
        var kept = await StaffSessionAsync();
        // A null password, because the session is restored from the kept id.
        await using var ctx = await DirectoryAppAsync("support@example.test", null!, kept);
        var dir = ctx.Services.GetRequiredService<DirectorySitesService>();
        var id = (await dir.CreateSupportTicketAsync(new SupportNewTicket(SiteId, "Receipts print blank", 0, false, Context, "https://app.example"))).Value.Ticket.Id;
        var photos = ctx.JSInterop.SetupModule(SupportPhotoPicker.Module);
        // The picker returns one fixed photo for any call to "pick".
        photos.Setup<List<SupportPhotoPicker.PickedPhoto>>("pick", _ => true).SetResult([new("jpeg", "blob:jpeg", 4, 3, 6, 4, 3, "paper.jpg")]);
        // Upload handles the module's "upload" call with the given bytes.
        photos.AddInvocationHandler(new Upload([0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10]));
        var page = ctx.Render<SupportTicketView>(p => p.Add(x => x.Id, id));

        // Changing the file input starts the pick, and so the upload.
        page.WaitForAssertion(() => page.Find(".support-reply-photos input.support-photos__input").Change(""), TimeSpan.FromSeconds(10));
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".support-reply-photos img[alt='Photo 1']")), TimeSpan.FromSeconds(10));
        page.Find(".support-reply-text textarea").Input("Put the paper roll in the other way round.");
        // The first approval is refused until a verdict is chosen.
        Press(page, "Approve the reply");
        page.WaitForAssertion(() => Assert.Contains("Say whether the advice was right.", page.Markup));
        // Picks the first verdict option.
        page.FindAll(".support-verdict input")[0].Click();
        Press(page, "Approve the reply");

        page.WaitForAssertion(() => Assert.Contains("Answered", page.Find(".support-status").TextContent), TimeSpan.FromSeconds(10));
        var reply = (await dir.GetSupportTicketAsync(id)).Value.Messages[^1];
        // The ticket's last message is the reply, with its text and one photo.
        Assert.Equal(("reply", "Put the paper roll in the other way round.", 1), (reply.Kind, reply.Text, reply.Photos.Count));
    }

    /// <summary>The browser's part of sending a picked photo: its bytes PUT to the address reserved for it and its thumbnail.</summary>
    private sealed class Upload(byte[] bytes) : JSRuntimeInvocationHandlerBase<SupportPhotoPicker.PhotoPut>(i => i.Identifier == "upload", false)
    {
        /// <summary>
        /// Answers the module's "upload" call by really sending the bytes to the addresses it was
        /// given.
        /// </summary>
        protected override async Task<SupportPhotoPicker.PhotoPut> HandleAsync(JSRuntimeInvocation invocation)
        {
            // The base handler's task is discarded. The result returned comes from the PUTs below.
            _ = base.HandleAsync(invocation);
            using var http = new HttpClient();
            // Argument 1 is the photo's reserved address and argument 2 is its thumbnail's. Both
            // get the same bytes.
            var put = await http.PutAsync((string)invocation.Arguments[1]!, new ByteArrayContent(bytes));
            await http.PutAsync((string)invocation.Arguments[2]!, new ByteArrayContent(bytes));
            // Success and status are taken from the photo's PUT alone.
            return new SupportPhotoPicker.PhotoPut(put.IsSuccessStatusCode, (int)put.StatusCode);
        }
    }
}
