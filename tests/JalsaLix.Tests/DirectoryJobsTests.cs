/*
 * Runs the app's sign-in, site choice, report sharing and support pages against a Directory
 * service started for the venue fixture. AppAsync builds a fresh bUnit context per test, storing
 * the Directory's address under DirectorySitesService.BaseKey and, when asked, the owner's
 * credentials in DirectorySession. AtTheSiteAsync then imports the account's sites, applies the
 * one with SiteId to the JalsaLixApi and signs in there as the manager. Pages read their arguments
 * from the NavigationManager's address, so each test navigates before it renders.
 */
using Bunit;
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Pages.Support;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The jobs that go through the cloud Directory (jobs.md §1, §5 sharing, §6 support): the app's
/// services pointed at the Directory stand-in (its directory.base setting), whose site is the venue stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class DirectoryJobsTests(VenueFixture venue)
{
    /// <summary>
    /// The owner's credentials must match the account the Directory serves, and SiteId must be a
    /// site that account lists.
    /// </summary>
    private const string Owner = "owner@example.test", OwnerPassword = "harbour-owner-1", SiteId = "d1bd27273d56f4bd950f9fdc90b02bc6";

    /// <summary>A web launch (not at a venue) with the Directory's address set; signed in there as the owner when asked.</summary>
    private async Task<BunitContext> AppAsync(bool signedIn, JalsaLixApi? api = null)
    {
        // The Directory is started against the venue and its base address returned for storage
        // below.
        var directory = await DirectoryFixture.StartAsync(venue);
        var ctx = new BunitContext();
        // Loose mode lets JS calls without a setup return defaults instead of failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // api lets a test hand the app a client with its own message handler; without one, AddApp
        // uses its default.
        ctx.Services.AddApp(venue, api);
        // Navigation that only moves the address: without the app's router a page that navigates
        // away would otherwise be handed its new query and run again.
        ctx.Services.AddSingleton<NavigationManager>(new FixedNav("http://localhost/"));
        // Stored before any page renders, since the Directory services read the address from
        // storage.
        ctx.Services.GetRequiredService<IAppStorage>().SetString(DirectorySitesService.BaseKey, directory);
        if (signedIn) ctx.Services.GetRequiredService<DirectorySession>().Set(Owner, OwnerPassword);
        return ctx;
    }

    /// <summary>The owner's site applied and signed in at as the manager.</summary>
    private static async Task AtTheSiteAsync(BunitContext ctx)
    {
        // The sites come from the Directory, then are imported and one applied, which points the
        // shared JalsaLixApi at that site.
        var sites = (await ctx.Services.GetRequiredService<DirectorySitesService>().GetSitesAsync()).Sites!;
        ctx.Services.GetRequiredService<SiteStore>().Import(sites);
        ctx.Services.GetRequiredService<SiteStore>().Apply(sites.Single(x => x.Id == SiteId), ctx.Services.GetRequiredService<JalsaLixApi>());
        Assert.True((await ctx.Services.GetRequiredService<WaiterSession>().PasswordSignInAsync("manager", "manager1")).Success);
    }

    /// <summary>Product Mix made at the site, then its Share button and the dialog's choice of who may open it.</summary>
    private static async Task<IRenderedComponent<MudBlazor.MudDialogProvider>> ShareProductMixAsync(BunitContext ctx, bool password)
    {
        await AtTheSiteAsync(ctx);
        var dialogs = ctx.Render<MudBlazor.MudDialogProvider>();
        // The date range spans the seeded sales, so the report lists rows to share.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("reports/product-mix?from=2020-01-01&to=2030-01-01&run=1");
        var page = Page<ProductMix>(ctx);
        Sees(page, "Fish and chips");
        page.WaitForAssertion(() => page.FindAll("button").Single(b => b.TextContent.Trim() == "Share").Click());
        // With a password wanted, the second access option is picked before Create link.
        if (password) dialogs.WaitForAssertion(() => dialogs.FindAll(".share-report-access input")[1].Click(), TimeSpan.FromSeconds(10));
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Create link").Click(), TimeSpan.FromSeconds(10));
        return dialogs;
    }

    private static string Shown(IRenderedComponent<MudBlazor.MudDialogProvider> dialogs, string field)
    {
        var value = "";
        // The value is captured inside the retried assertion, so the read that finally succeeded
        // is returned.
        dialogs.WaitForAssertion(() => value = dialogs.Find(field + " input").GetAttribute("value")!, TimeSpan.FromSeconds(10));
        return value;
    }

    private static void Sees(IRenderedComponent<IComponent> cut, string text)
        => cut.WaitForAssertion(() => Assert.Contains(text, cut.Markup), TimeSpan.FromSeconds(10));

    private static IRenderedComponent<IComponent> Page<T>(BunitContext ctx) where T : IComponent
        => ctx.Render(b => { b.OpenComponent(0, typeof(T)); b.CloseComponent(); });

    [Fact]
    public async Task Web_sign_in_refuses_a_wrong_password_and_lands_on_the_account_site()
    {
        await using var ctx = await AppAsync(signedIn: false);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("signin");
        var cut = Page<SignIn>(ctx);
        cut.FindAll("input")[0].Input(Owner);
        cut.FindAll("input")[1].Input("not-the-password");
        // Submitting the form with the wrong password must keep the address on signin.
        cut.Find("form").Submit();
        Sees(cut, "Wrong user name or password.");
        Assert.EndsWith("signin", nav.Uri);

        cut.FindAll("input")[1].Input(OwnerPassword);
        cut.Find("form").Submit();
        // After a good password the page moves to mode for the account's site.
        cut.WaitForAssertion(() => Assert.EndsWith($"mode?siteId={SiteId}", nav.Uri), TimeSpan.FromSeconds(10));
        Assert.Equal(Owner, ctx.Services.GetRequiredService<DirectorySession>().UserName);
    }

    [Fact]
    public async Task Mode_signs_in_at_the_venue_with_the_directory_pos_token()
    {
        await using var ctx = await AppAsync(signedIn: true);
        // The account's sites, as the sign-in page leaves them.
        ctx.Services.GetRequiredService<SiteStore>().Import((await ctx.Services.GetRequiredService<DirectorySitesService>().GetSitesAsync()).Sites!);
        // Mode reads siteId from the address, so navigation comes first.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"mode?siteId={SiteId}");
        var cut = Page<Mode>(ctx);
        Sees(cut, "Signed in as");
        Sees(cut, "Back Office");
        var api = ctx.Services.GetRequiredService<JalsaLixApi>();
        // A working call to the venue proves the sign-in there succeeded.
        Assert.True((await api.GetCurrentEodAsync()).Success, "the venue took the sign-in");
    }

    /// <summary>The report page's Share → a link for Directory users; the link's page opens the shared copy.</summary>
    [Fact]
    public async Task Report_page_shares_a_link_that_opens_the_shared_copy()
    {
        await using var ctx = await AppAsync(signedIn: true);
        // The link's last path segment is the share id.
        var id = Shown(await ShareProductMixAsync(ctx, password: false), ".share-report-link").Split('/')[^1];

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo($"reports/shared/{id}");
        // SharedReport only forwards to the report page with shared=id, so the report is rendered
        // separately once the address has moved.
        var opening = ctx.Render<SharedReport>(p => p.Add(x => x.Id, id));
        opening.WaitForAssertion(() => Assert.EndsWith($"/reports/product-mix?shared={id}", nav.Uri), TimeSpan.FromSeconds(10));
        var shared = Page<ProductMix>(ctx);
        Sees(shared, "Shared report — a copy, not live");
        Sees(shared, "Fish and chips");
    }

    /// <summary>A password link from the same dialog, opened at /s/{token} by someone with no sign-in.</summary>
    [Fact]
    public async Task Password_link_opens_the_report_for_its_password_only()
    {
        string link, password;
        await using (var owner = await AppAsync(signedIn: true))
        {
            // Both link and password are read inside this block, before the owner's context is
            // disposed.
            var dialogs = await ShareProductMixAsync(owner, password: true);
            (link, password) = (Shown(dialogs, ".report-link-pair-link"), Shown(dialogs, ".report-link-pair-password"));
        }
        // A second context without a Directory sign-in opens the link, as someone with no account
        // would.
        await using var ctx = await AppAsync(signedIn: false);
        var cut = ctx.Render<ReportLink>(p => p.Add(x => x.Token, link.Split('/')[^1]));
        Sees(cut, "Enter the password to open it.");
        void Open(string typed)
        {
            cut.WaitForAssertion(() => cut.Find(".report-link-password input").Input(typed));
            cut.WaitForAssertion(() => cut.Find(".report-link-open").Click());
        }
        // One wrong try first; the page then reports 4 tries left before the right password opens
        // the report.
        Open(password + "x");
        Sees(cut, "That password isn't right (4 tries left).");
        Open(password);
        Sees(cut, "Fish and chips");
    }

    [Fact]
    public async Task Support_home_lists_a_ticket_created_through_the_directory()
    {
        await using var ctx = await AppAsync(signedIn: true);
        var text = "Printer jams " + Guid.NewGuid().ToString("N")[..6];
        var context = new SupportContext("test", "https://app.example/support/new", "pos", "support/new", "test", "bunit", "1024x768", "en", "UTC");
        var created = await ctx.Services.GetRequiredService<DirectorySitesService>()
            .CreateSupportTicketAsync(new SupportNewTicket(SiteId, text, 0, false, context, "https://app.example"));
        Assert.True(created.Ok, created.Status.ToString());
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("support");
        Sees(Page<SupportHome>(ctx), text);
    }

    /// <summary>
    /// The browser's part of sending a photo: the picked file (by its handle) PUT to the address
    /// the Directory reserved for it, and for its thumbnail.
    /// </summary>
    private sealed class BrowserUpload(Dictionary<string, byte[]> files)
        : JSRuntimeInvocationHandlerBase<SupportPhotoPicker.PhotoPut>(i => i.Identifier == "upload", false)
    {
        /// <summary>
        /// Arguments hold the file handle, the photo URL and the thumbnail URL; the same bytes go
        /// to both, and only the first PUT's status is returned.
        /// </summary>
        protected override async Task<SupportPhotoPicker.PhotoPut> HandleAsync(JSRuntimeInvocation invocation)
        {
            // The base call is made and not awaited, so the invocation is still recorded.
            _ = base.HandleAsync(invocation);
            using var http = new HttpClient();
            var put = await http.PutAsync((string)invocation.Arguments[1]!, new ByteArrayContent(files[(string)invocation.Arguments[0]!]));
            await http.PutAsync((string)invocation.Arguments[2]!, new ByteArrayContent(files[(string)invocation.Arguments[0]!]));
            return new SupportPhotoPicker.PhotoPut(put.IsSuccessStatusCode, (int)put.StatusCode);
        }
    }

    [Fact]
    public async Task New_support_request_sends_its_photos_and_the_sites_logs()
    {
        var net = new VenueNetwork();
        // VenueNetwork records what the client sends, checked through net.Sent at the end.
        await using var ctx = await AppAsync(signedIn: true, new JalsaLixApi(new HttpClient(net)));
        // The manager's logs may go along.
        await AtTheSiteAsync(ctx);
        var dir = ctx.Services.GetRequiredService<DirectorySitesService>();
        // Two picked files: a picture, and one that only claims to be.
        var photos = ctx.JSInterop.SetupModule(SupportPhotoPicker.Module);
        SupportPhotoPicker.PickedPhoto Picked(string handle) => new(handle, "blob:" + handle, 4, 3, 6, 4, 3, handle + ".jpg");
        // Every pick call returns the two files, one per handle.
        photos.Setup<List<SupportPhotoPicker.PickedPhoto>>("pick", _ => true).SetResult([Picked("jpeg"), Picked("text")]);
        // Only the "jpeg" handle holds picture bytes, so one of the two uploads is refused,
        // matching the "1 photo didn't make it" snackbar.
        photos.AddInvocationHandler(new BrowserUpload(new() { ["jpeg"] = [0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10], ["text"] = "not a picture"u8.ToArray() }));

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        nav.NavigateTo("support/new");
        var cut = Page<SupportNew>(ctx);
        var text = "Drawer sticks " + Guid.NewGuid().ToString("N")[..6];
        cut.WaitForAssertion(() => cut.Find(".support-text textarea").Input(text), TimeSpan.FromSeconds(10));
        // Changing the file input starts the pick that returns the two set-up files.
        cut.Find("input.support-attach__input").Change("");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("img[alt^='Photo']").Count));
        // Ticking the logs box makes the send also call SendTraceToAzure at the venue.
        cut.Find(".support-logs input").Change(true);
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Send").Click();

        // Leaving support/new marks the send as finished; the address then ends with the new
        // ticket's id.
        cut.WaitForAssertion(() => Assert.DoesNotContain("/support/new", nav.Uri), TimeSpan.FromSeconds(10));
        Assert.Contains("Sent - JalsaLix support has your request. 1 photo didn't make it.",
            ctx.Services.GetRequiredService<MudBlazor.ISnackbar>().ShownSnackbars.Select(x => x.Message));
        Assert.Contains("SendTraceToAzure", net.Sent);
        var row = (await dir.ListSupportTicketsAsync("mine")).Value.Items.Single(r => r.Summary == text);
        Assert.EndsWith("/support/" + row.Id, nav.Uri);
        // PhotoCount 1 shows only the real picture reached the ticket.
        Assert.Equal(1, row.PhotoCount);
    }
}
