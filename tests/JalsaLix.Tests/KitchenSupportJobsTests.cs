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
    private static readonly Guid Calamari = Guid.Parse("00000000-0000-0000-0010-000000000002");
    private static readonly Guid FishAndChips = Guid.Parse("00000000-0000-0000-0010-000000000004");
    private const string SiteId = "d1e3fa8c4590830c311a1e03c8c5a39c";

    /// <summary>The till's program as the kitchen screen has it: it counts the chimes it is handed.</summary>
    private sealed class KitchenShell : ITillShell
    {
        public int Chimes;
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
        public event Action<TillExitKind>? ExitRequested { add { } remove { } }
        public event Action<string, bool>? DeviceActivity { add { } remove { } }
    }

    /// <summary>A waiter's order of calamari and fish and chips, sent to the kitchen; its number.</summary>
    private async Task<string> SentOrderAsync()
    {
        var waiter = await venue.SignedInAsync(VenueFixture.WaiterPin);
        var id = await VenueFixture.OpenOrderAsync(waiter);
        await waiter.SendOrderOpAsync(id, new OrderOpCommand_Api { Op = OrderOpNames.AddItems, OpId = Guid.NewGuid(),
            AddItems = new AddItemsArgs_Api { lines = [new AddItemLine_Api { article_id = Calamari, qty = 2 }, new AddItemLine_Api { article_id = FishAndChips, qty = 1 }] } });
        var sent = (await waiter.SendOrderOpAsync(id, new OrderOpCommand_Api { Op = OrderOpNames.SendToKitchen, OpId = Guid.NewGuid(), SendToKitchen = new SendToKitchenArgs_Api() })).Value!;
        Assert.False(sent.IsError, sent.Message);
        return sent.Order.order_number;
    }

    private static void Click(IRenderedComponent<KdsScreen> page, string label)
        => page.WaitForAssertion(() => page.FindAll("button").First(b => b.TextContent.Trim() == label).Click(), TimeSpan.FromSeconds(10));

    [Fact]
    public async Task Kitchen_screen_shows_a_sent_order_with_one_chime_bumps_it_and_recalls_it()
    {
        var shell = new KitchenShell();
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin), s => s.AddSingleton<ITillShell>(shell));
        var page = ui.Ctx.Render<KdsScreen>();
        page.WaitForAssertion(() => Assert.Contains("tickets", page.Markup), TimeSpan.FromSeconds(10));

        var number = await SentOrderAsync();
        string Card() => page.FindAll(".kds-ticket").Single(c => c.TextContent.Contains(number + "/")).TextContent;
        page.WaitForAssertion(() => Assert.Contains("2 x Calamari", Card()), TimeSpan.FromSeconds(10));
        Assert.Contains("1 x Fish and chips", Card());
        Assert.Equal(1, shell.Chimes);

        void Bump()
        {
            page.WaitForAssertion(() => page.FindAll(".kds-ticket").Single(c => c.TextContent.Contains(number + "/")).QuerySelector("button")!.Click(), TimeSpan.FromSeconds(10));
            page.WaitForAssertion(() => Assert.DoesNotContain(page.FindAll(".kds-ticket"), c => c.TextContent.Contains(number + "/")), TimeSpan.FromSeconds(10));
        }
        Bump();
        var ticket = (await ui.Api.GetKitchenTicketsAsync(new KTicketListRequest_Api { IncludeItems = true })).Value!.Items.Single(k => k.receipt_number == number);
        Assert.Equal("bumped", ticket.status);

        // Back from the recall list, bumped again, and back with Recall last; no chime for a recalled ticket.
        Click(page, "Recall list");
        page.WaitForAssertion(() => page.FindAll(".kds-recall-row").First(r => r.TextContent.Contains(number + "/")).QuerySelector("button")!.Click(), TimeSpan.FromSeconds(10));
        page.WaitForAssertion(() => Assert.Contains("Fish and chips", Card()), TimeSpan.FromSeconds(10));
        Click(page, "Close recall list");
        Bump();
        Click(page, "Recall last");
        page.WaitForAssertion(() => Assert.Contains("2 x Calamari", Card()), TimeSpan.FromSeconds(10));
        Assert.Equal(1, shell.Chimes);
    }
}
