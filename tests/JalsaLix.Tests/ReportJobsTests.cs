/*
 * Tests the waiter app's report pages under bUnit, each rendered with the app's own registered
 * services against a shared venue fixture. ManagerAsync builds a context, applies and seeds the
 * venue, signs the manager in and then navigates, so the URL is in place before a page renders and
 * reads its route and query values. Page renders a component by type, and Sees polls its markup
 * until the expected texts appear. Multi-page tests click a link and render the next page at the
 * URL the click produced. Export tests stub the JavaScript modules and inspect their recorded
 * invocations.
 */
using Bunit;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using AngleSharp.Dom;

namespace JalsaLix.Tests;

/// <summary>The report jobs (jobs.md §5): each report page rendered with the app's services against the stand-in.</summary>
[Collection(VenueCollection.Name)]
public sealed class ReportJobsTests(VenueFixture venue)
{
    /// <summary>
    /// In each case {0} becomes the report id and {1} a throwaway group id; the expected URL keeps
    /// only some query values, e.g. x=1 is dropped while NR and started stay and view=items is
    /// added, but for cashup payments only nr survives.
    /// </summary>
    [Theory]
    [InlineData("reports/eods/{0}/groups/{1}?x=1&NR=3&started=5", "reports/eods/{0}?NR=3&started=5&view=items")]
    [InlineData("reports/eods/{0}/users", "reports/eods/{0}?view=employees")]
    [InlineData("reports/cashups/{0}/payments?nr=7&started=5", "reports/cashups/{0}?nr=7")]
    public async Task Old_report_urls_land_on_the_report_they_were_folded_into(string old, string now)
    {
        var id = Guid.NewGuid();
        await using var ui = new Ui(venue);
        var nav = ui.Get<NavigationManager>();
        // The old URL must be current before the redirect component renders, because the component
        // reads it from the navigation manager.
        nav.NavigateTo(string.Format(old, id, Guid.NewGuid()));
        ui.Ctx.Render<LegacyReportRedirect>(p => p.Add(x => x.Id, id));
        // Uri is absolute, so the expected relative URL is prefixed with BaseUri.
        Assert.Equal(nav.BaseUri + string.Format(now, id), nav.Uri);
    }

    [Fact]
    public async Task Current_eod_is_the_first_of_the_pair_the_venue_sends()
    {
        var api = await venue.SignedInAsync();
        var pair = await api.GetCurrentEodPairAsync();
        var current = await api.GetCurrentEodAsync();
        Assert.True(current.Success, current.Error);
        // The current EOD must match element 0 of the pair; Assert.True above reports
        // current.Error when the call fails.
        Assert.Equal(pair.Value![0].eod_id, current.Value!.eod_id);
        // Signed out, the venue's refusal comes through instead.
        var refused = await venue.NewApi().GetCurrentEodAsync();
        Assert.False(refused.Success);
        Assert.Equal(401, refused.HttpStatus);
    }

    /// <summary>The app's services as MauiProgram registers them, the venue applied and the manager
    /// signed in through the session.</summary>
    private async Task<BunitContext> ManagerAsync(string url, Action<IServiceCollection>? platform = null)
    {
        var ctx = new BunitContext();
        // Loose mode makes JavaScript calls that were not set up return defaults instead of
        // throwing, so pages render without every interop call stubbed.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The platform callback lets a test add its own services on top of the app's, as the Excel
        // test does.
        ctx.Services.AddApp(venue, platform: platform);
        ctx.Services.SeedVenue(venue);
        // Sign-in must succeed before navigating so the page loads its data as the manager.
        var signedIn = await ctx.Services.GetRequiredService<WaiterSession>().PasswordSignInAsync("manager", "manager1");
        Assert.True(signedIn.Success, signedIn.Error);
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return ctx;
    }

    /// <summary>Renders the page the navigation manager is at (its route values from the URL).</summary>
    private static IRenderedComponent<IComponent> Page(BunitContext ctx, Type page, Guid? id = null)
        => ctx.Render(b => { b.OpenComponent(0, page); if (id is { } v) b.AddAttribute(1, "Id", v); b.CloseComponent(); });

    /// <summary>
    /// Every text must be present in the same check, which is retried for up to 10 seconds while
    /// data loads.
    /// </summary>
    private static void Sees(IRenderedComponent<IComponent> cut, params string[] texts)
        => cut.WaitForAssertion(() => { foreach (var t in texts) Assert.Contains(t, cut.Markup); }, TimeSpan.FromSeconds(10));

    [Fact]
    public async Task Eod_list_shows_the_venue_eods_open_and_closed()
    {
        await using var ctx = await ManagerAsync("reports/eod-list");
        var cut = Page(ctx, typeof(EodList));
        // [\s\S]* spans line breaks, so the pattern checks order: EOD #2, open and in progress
        // come before EOD #1 and closed.
        cut.WaitForAssertion(() => Assert.Matches(@"EOD #2[\s\S]*open[\s\S]*in progress[\s\S]*EOD #1[\s\S]*closed", cut.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>The classic path: EOD summary → an EOD's hub → one of its lists, each from the venue.</summary>
    [Fact]
    public async Task Classic_eod_summary_opens_the_hub_and_its_lists_for_that_eod()
    {
        await using var ctx = await ManagerAsync("reports/classic/eods");
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // Fetches the first 10 EODs sorted by eod_nr descending; Single fails unless exactly one
        // has eod_nr 1.
        var eods = (await ctx.Services.GetRequiredService<JalsaLixApi>().GetEodsSummaryAsync(0, 10, "eod_nr_DESC", default)).Value!;
        var first = eods.Single(e => e.eod_nr == 1);

        var summary = Page(ctx, typeof(EodsSummary));
        Sees(summary, "EOD #1", "EOD #2", "Sales (Total)", "1,505.80");
        summary.FindAll(".report-card--tappable").First(c => c.TextContent.Contains("EOD #1")).Click();
        Assert.Contains($"reports/classic/eods/{first.eod_id}", nav.Uri);

        // Page passes first.eod_id as the hub's Id, matching the URL the click produced.
        var hub = Page(ctx, typeof(ClassicHub), first.eod_id);
        Sees(hub, "Employees", "Voids", "Orders", "Item Groups");
        // The click sits inside WaitForAssertion so it is retried until the Employees row has
        // rendered.
        hub.WaitForAssertion(() => hub.FindAll(".hub-row").First(r => r.TextContent.Contains("Employees")).Click());
        Assert.Contains("reports/classic/employees", nav.Uri);

        var list = Page(ctx, typeof(ClassicList));
        Sees(list, "EOD #1", "Walt Waiter", "Sales (Total)");
        // The list is scoped to EOD #1, so it must not fall back to the current EOD.
        Assert.DoesNotContain("Current EOD", list.Markup);
    }

    [Fact]
    public async Task Eods_list_opens_an_eods_sales_summary()
    {
        await using var ctx = await ManagerAsync("reports/eods");
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var summary = Page(ctx, typeof(EodsSummary));
        summary.WaitForAssertion(() => summary.FindAll(".report-card--tappable").First(c => c.TextContent.Contains("EOD #1")).Click(), TimeSpan.FromSeconds(10));
        // A hyphenated Guid string is 36 characters, so taking 36 after "reports/eods/" cuts off
        // any trailing path or query.
        var id = Guid.Parse(nav.Uri.Split("reports/eods/")[1][..36]);

        // EodSummary takes its id as EodId rather than Id, so it is rendered directly instead of
        // through Page.
        var eod = ctx.Render(b => { b.OpenComponent(0, typeof(EodSummary)); b.AddAttribute(1, "EodId", id); b.CloseComponent(); });
        Sees(eod, "Sales Summary - EOD 1", "1,505.80");
    }

    [Fact]
    public async Task Sales_summary_range_generates_the_figures_for_the_dates()
    {
        await using var ctx = await ManagerAsync("reports/sales-summary-range?from=2020-01-01&to=2030-01-01");
        var cut = Page(ctx, typeof(SalesSummaryRange));
        // Nothing is generated before Generate is clicked, even with dates in the URL.
        Assert.DoesNotContain("Net Sales", cut.Markup);
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Generate").Click());
        Sees(cut, "Sales Summary - 2020-01-01 - 2030-01-01", "Net Sales", "Cash", "Card", "Food", "Mains");
    }

    /// <summary>On Windows (as the host says) the summary downloads as an Excel file and prints.</summary>
    [Fact]
    public async Task Sales_summary_range_downloads_its_figures_as_excel_and_prints_them()
    {
        await using var ctx = await ManagerAsync("reports/sales-summary-range?from=2020-01-01&to=2030-01-01", s =>
        {
            // These registrations replace the app's defaults so the Excel and print buttons can be
            // used.
            s.AddSingleton(new ReportExport { CanDownload = true });
            s.AddSingleton(new ReportPrint { CanPrint = true });
        });
        var download = ctx.JSInterop.SetupModule(ExcelReportButton.DownloadPath);
        // The page's tables in screen order, as the export module reads them off the page.
        ctx.JSInterop.SetupModule(ExcelReportButton.ModulePath).Setup<int[]?>("order", _ => true).SetResult([.. Enumerable.Range(1, 50)]);
        var print = ctx.JSInterop.SetupModule(PrintReportButton.ModulePath);
        // compose returns true so printing goes on to the print call the test waits for.
        print.Setup<bool>("compose", _ => true).SetResult(true);
        var cut = Page(ctx, typeof(SalesSummaryRange));
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Generate").Click());
        Sees(cut, "Net Sales");

        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Excel").Click());
        cut.WaitForAssertion(() => Assert.Contains(download.Invocations, i => i.Identifier == "saveBase64"), TimeSpan.FromSeconds(5));
        var saved = download.Invocations.Single(i => i.Identifier == "saveBase64");
        Assert.EndsWith(".xlsx", (string)saved.Arguments[0]!);
        // An .xlsx file is a zip archive, so the base64 argument is decoded and opened as one.
        using var file = new System.IO.Compression.ZipArchive(new MemoryStream(Convert.FromBase64String((string)saved.Arguments[1]!)));
        // All entries are read and joined so the text is found whichever part of the workbook
        // holds it.
        var cells = string.Concat(file.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
        Assert.Contains("Net Sales", cells);

        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Print / PDF").Click());
        cut.WaitForAssertion(() => Assert.Contains(print.Invocations, i => i.Identifier == "print"), TimeSpan.FromSeconds(5));
    }

    /// <summary>A ReportPage report opened from a link (run=1) runs itself for the link's dates.</summary>
    [Theory]
    [InlineData(typeof(ProductMix), "reports/product-mix", "Fish and chips")]
    [InlineData(typeof(DeletedItems), "reports/deleted-items", "Kitchen error")]
    [InlineData(typeof(Attendance), "reports/attendance", "Sam Supervisor")]
    [InlineData(typeof(EodRange), "reports/eod-range", "EOD by EOD")]
    [InlineData(typeof(SalesComparison), "reports/sales-comparison", "Soft drinks")]
    [InlineData(typeof(GrowthComparison), "reports/growth-comparison", "Harbour Grill (Pty) Ltd")]
    [InlineData(typeof(AuditTrail), "reports/audit-trail", "SetCheckDiscount")]
    public async Task Report_page_link_runs_the_report(Type page, string route, string row)
    {
        // run=1 makes the page run itself, and its heading shows the dates widened to 00:00 on the
        // first day and 23:59 on the last.
        await using var ctx = await ManagerAsync(route + "?from=2020-01-01&to=2030-01-01&run=1");
        Sees(Page(ctx, page), "2020-01-01 00:00 - 2030-01-01 23:59", row);
    }

    [Fact]
    public async Task Cashup_history_lists_the_venue_cashups()
    {
        await using var ctx = await ManagerAsync("backoffice/cashup-history");
        // Both drawers must appear, with Counted and Open as the states the list shows.
        Sees(Page(ctx, typeof(CashupHistory)), "Drawer A", "Drawer B", "Counted", "Open");
    }
}
