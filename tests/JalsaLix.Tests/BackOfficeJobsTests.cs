/*
 * Drives the app's back-office pages and edit dialogs through bUnit against the shared venue
 * fixture, each test opening its own Ui signed in as the manager and disposing it at the end. Page
 * renders a component chosen by Type, so one theory can cover many pages, and dialogs open through
 * the app's IDialogService and are filled in through Ui helpers. Every check that something
 * reached the venue reads it back through the same JalsaLixApi client, either with the Names
 * lookup or by rendering the page a second time so it loads afresh. Most steps sit inside
 * WaitForAssertion because the pages load asynchronously and re-render after each answer.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Pages.Reports;
using MudBlazor;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The back-office jobs (jobs.md §4): each page rendered with the app's services against the
/// stand-in, signed in as the manager the way the (missing) sign-in page would leave the client.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class BackOfficeJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Builds a render fragment rather than using a generic Render&lt;T&gt;, so the page type can
    /// come from a theory's Type argument; each (Name, Value) pair becomes a component parameter,
    /// e.g. ("Group", "restaurant") sets the page's Group.
    /// </summary>
    private static IRenderedComponent<IComponent> Page(Ui ui, Type page, params (string Name, object Value)[] args)
        => ui.Ctx.Render(b =>
        {
            b.OpenComponent(0, page);
            // Every attribute shares sequence number 1, as a loop in a fragment does; the fragment
            // is rendered once, so no diff ever compares these entries.
            foreach (var (name, value) in args) b.AddAttribute(1, name, value);
            b.CloseComponent();
        });

    /// <summary>The venue's names for a list, read back through the client after a dialog saved.</summary>
    private static readonly Dictionary<Type, Func<JalsaLixApi, Task<IEnumerable<string>>>> Names = new()
    {
        [typeof(TaxEditDialog)] = async a => (await a.GetTaxesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.tax_name),
        [typeof(DiscountEditDialog)] = async a => (await a.GetDiscountsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.discount_name),
        [typeof(PaymentEditDialog)] = async a => (await a.GetPaymentsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.payment_name),
        [typeof(RevenueCenterEditDialog)] = async a => (await a.GetRevenueCentersAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.revcenter_name),
        [typeof(CompanyEditDialog)] = async a => (await a.GetCompaniesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.company_name),
        [typeof(CurrencyEditDialog)] = async a => (await a.GetCurrenciesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.currency_name),
        [typeof(BanknoteEditDialog)] = async a => (await a.GetBanknotesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.banknote_name),
        [typeof(DeleteCodeEditDialog)] = async a => (await a.GetDeleteCodesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.deletecode_name),
        [typeof(KitchenNoteEditDialog)] = async a => (await a.GetKitchenNotesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.kitchennote_name),
        [typeof(LabelGroupEditDialog)] = async a => (await a.GetLabelGroupsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.labelgroup_name),
        [typeof(PriceLevelEditDialog)] = async a => (await a.GetPriceLevelsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(x => x.pricelevel_name),
    };

    /// <summary>
    /// The create half of each list page's job, through the page's own edit dialog (the lists
    /// themselves need the person sign-in that is still missing, see the report).
    /// </summary>
    [Theory]
    [InlineData(typeof(TaxEditDialog))]
    [InlineData(typeof(DiscountEditDialog))]
    [InlineData(typeof(PaymentEditDialog))]
    [InlineData(typeof(RevenueCenterEditDialog))]
    [InlineData(typeof(CompanyEditDialog))]
    [InlineData(typeof(CurrencyEditDialog))]
    [InlineData(typeof(BanknoteEditDialog))]
    [InlineData(typeof(DeleteCodeEditDialog))]
    [InlineData(typeof(KitchenNoteEditDialog))]
    [InlineData(typeof(LabelGroupEditDialog))]
    [InlineData(typeof(PriceLevelEditDialog))]
    public async Task Edit_dialog_creates_the_entity_at_the_venue(Type dialog)
    {
        // await using disposes the context and its services when the test ends, so no dialog or
        // page state leaks into the next theory case.
        await using var ui = await Ui.ManagerAsync(venue);
        // A fresh name such as "T" plus the first 8 of the GUID's 32 hex digits, so rows left in
        // the shared venue by earlier runs can never satisfy the Contains check below.
        var name = "T" + Guid.NewGuid().ToString("N")[..8];
        // shown is the dialog reference; its Result completes only when the dialog closes, which
        // is awaited after the clicks.
        var shown = await ui.Run(() => ui.Get<IDialogService>().ShowAsync(dialog, "New", new DialogParameters()));
        // Type fills the dialog's input with the name before Create is pressed.
        ui.Type(name);
        ui.Click("Create");
        DialogResult? result;
        // The 10-second cap turns a dialog that never closes into a failure that prints the dialog
        // markup, instead of a test that hangs.
        try { result = await shown.Result.WaitAsync(TimeSpan.FromSeconds(10)); }
        catch (TimeoutException) { throw new Xunit.Sdk.XunitException("The dialog stayed open:\n" + ui.Dialogs.Markup); }
        // Canceled true would mean the dialog closed without saving.
        Assert.False(result!.Canceled);
        // Names picks the reader for this dialog's list, fetching up to 500 rows; the new name
        // must be among them.
        Assert.Contains(name, await Names[dialog](ui.Api));
    }

    /// <summary>
    /// The "restaurant" group is opened, the void-reason switch flipped and saved, and a fresh
    /// render must show the flipped value.
    /// </summary>
    [Fact]
    public async Task Store_settings_group_saves_a_change_to_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, typeof(StoreSettingsGroup), ("Group", "restaurant"));
        // The label appearing marks that the group's settings have loaded, so the checkbox read
        // next holds the venue's value.
        cut.WaitForAssertion(() => Assert.Contains("Ask a reason for every void", cut.Markup));
        var box = "#setting-void-reason-always input";
        // The current state is read first, so the test flips whichever way the venue holds it and
        // still works after earlier runs left it toggled.
        var was = cut.Find(box).HasAttribute("checked");
        cut.Find(box).Change(!was);
        // Single fails if no Save button, or more than one, is on the page; the wait covers the
        // button rendering late.
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click());
        // The snackbar text is the only sign that the save round trip finished before the page is
        // rendered again.
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s.Contains("Saved", StringComparison.OrdinalIgnoreCase)));

        // A second render loads from the venue again, so the checked state proves the change was
        // stored, not just held in the first page.
        var again = Page(ui, typeof(StoreSettingsGroup), ("Group", "restaurant"));
        again.WaitForAssertion(() => Assert.Equal(!was, again.Find(box).HasAttribute("checked")));
    }

    [Fact]
    public async Task Support_settings_hub_shows_an_integrations_switch_from_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, typeof(SupportSettings));
        // The zapper link's text carries that integration's state, which comes from the venue's
        // settings.
        cut.WaitForAssertion(() => Assert.Contains("Off", cut.Find("a[href='backoffice/support-settings/zapper']").TextContent));
    }

    /// <summary>SnapScan switched on with a merchant id: its settings test at the venue then finds only the API key missing.</summary>
    [Fact]
    public async Task Support_settings_group_saves_and_its_integration_test_shows_the_venues_answer()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // Every step waits, since the group's inputs only render after its settings have loaded.
        var cut = Page(ui, typeof(SupportSettingsGroup), ("Group", "snapscan"));
        cut.WaitForAssertion(() => cut.Find("#setting-snapscan-enabled input").Change(true));
        cut.WaitForAssertion(() => cut.Find("#setting-snapscan-merchant-id input").Input("M-1001"));
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click());
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s.Contains("Saved", StringComparison.OrdinalIgnoreCase)));

        // The last input on the page gets "settings" before Run test; the merchant id saved above
        // leaves only the API key reported as unfilled.
        cut.WaitForAssertion(() => cut.FindAll("input").Last().Input("settings"));
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Run test").Click());
        cut.WaitForAssertion(() => Assert.Contains("Not filled in: API key.", cut.Markup));
        // Checked without waiting, since it renders together with the message awaited just above.
        Assert.Contains("Failed", cut.Markup);
    }

    [Fact]
    public async Task Uber_eats_settings_send_the_menu_after_the_confirmation_and_show_the_answer()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, typeof(SupportSettingsGroup), ("Group", "ubereats"));
        // ui.Dialogs is read only for its effect, so the dialog host exists before the SEND Menu
        // confirmation opens.
        _ = ui.Dialogs;
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "SEND Menu").Click());
        // Confirms in the dialog; the venue then refuses because Uber Eats is off, and the page
        // shows that answer with "Not sent".
        ui.Click("SEND");
        cut.WaitForAssertion(() => Assert.Contains("Uber Eats is switched off in the support settings.", cut.Markup));
        Assert.Contains("Not sent", cut.Markup);
    }

    [Fact]
    public async Task Maintenance_settings_send_an_updater_setting_to_the_updater_page()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var nav = ui.Get<NavigationManager>();
        // The address is set first because the page reads the s query from the NavigationManager
        // when it renders.
        nav.NavigateTo("backoffice/support-settings/maintenance?s=autoupdate_enabled");
        // The render is only for its effect on navigation: the maintenance group must hand the
        // same s query to backoffice/updater.
        Page(ui, typeof(SupportSettingsGroup), ("Group", "maintenance"));
        Assert.EndsWith("/backoffice/updater?s=autoupdate_enabled", nav.Uri);
    }

    [Fact]
    public async Task Receipt_lines_page_shows_the_venues_header_lines()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // Kind chooses which receipt's lines are listed; the header text expected is venue data.
        var cut = Page(ui, typeof(ReceiptLines), ("Kind", "salesreceipt"));
        cut.WaitForAssertion(() => Assert.Contains("Dock Road 12, Cape Town", cut.Markup));
    }

    [Fact]
    public async Task Help_page_shows_the_venues_support_contact()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, typeof(BackOfficeHelp));
        // The contact number is venue data, so it only appears once the page has read the venue.
        cut.WaitForAssertion(() => Assert.Contains("+27 (0) 11 555 0100", cut.Markup));
    }

    /// <summary>Help → Updater: silent install switched on in the update settings, then an install run on every till PC.</summary>
    [Fact]
    public async Task Updater_page_turns_on_silent_install_and_runs_the_install_on_the_till_pcs()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, typeof(Updater));
        _ = ui.Dialogs;
        // The update settings get up to 5 seconds to load before the switch can be found.
        cut.WaitForAssertion(() => Assert.Contains("Silent install is off", cut.Markup), TimeSpan.FromSeconds(5));
        cut.WaitForAssertion(() => cut.Find("#setting-autoupdate-enabled input").Change(true));
        // Clicked without waiting, since the switch above was already found in a loaded page.
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click();

        // A new render reads the saved switch from the venue before the install is started.
        var again = Page(ui, typeof(Updater));
        again.WaitForAssertion(() => again.FindAll("button").Single(b => b.TextContent.Trim() == "Install update on all PCs").Click());
        // Confirms the install dialog; the venue answers that it holds no package, and the page
        // shows that text.
        ui.Click("Install update");
        again.WaitForAssertion(() => Assert.Contains("This venue service holds no update package.", again.Markup));
    }

    /// <summary>
    /// Each page's empty or disabled message comes from the venue's answer, so seeing it proves the
    /// page called the venue and rendered its reply.
    /// </summary>
    [Theory]
    [InlineData(typeof(UberEatsOrders), "The Uber Eats integration is not enabled/configured at this site.")]
    [InlineData(typeof(SnapScanDiagnostics), "No SnapScan payments recorded.")]
    [InlineData(typeof(OutPayments), "No messages found for these filters.")]
    public async Task Integration_log_pages_read_the_venue(Type page, string shown)
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, page);
        cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
    }

    [Fact]
    public async Task My_cash_reads_the_waiters_own_cash_up()
    {
        // Signed in with the waiter PIN instead of as the manager, since My cash reads the
        // signed-in waiter's own cash-up.
        await using var ui = new Ui(venue, await venue.SignedInAsync(VenueFixture.WaiterPin));
        var cut = Page(ui, typeof(JalsaLix.Waiter.Shared.Pages.Pos.MyCash));
        cut.WaitForAssertion(() => Assert.Contains("No cash taken yet today", cut.Markup));
    }

    /// <summary>
    /// Each list must show one row seeded at the venue; Assert.DoesNotContain is case-sensitive, so
    /// a page titled "Permissions" still passes while a lowercase refusal message does not.
    /// </summary>
    [Theory]
    [InlineData(typeof(Taxes), "VAT 15%")]
    [InlineData(typeof(Discounts), "Staff meal")]
    [InlineData(typeof(Payments), "SnapScan")]
    [InlineData(typeof(RevenueCenters), "Restaurant")]
    [InlineData(typeof(Companies), "Acme Shipping")]
    [InlineData(typeof(Currencies), "Rand")]
    [InlineData(typeof(Denominations), "R200")]
    [InlineData(typeof(DeleteCodes), "Customer changed mind")]
    [InlineData(typeof(KitchenNotes), "No onions")]
    [InlineData(typeof(LabelGroups), "Sauces")]
    [InlineData(typeof(PriceLevels), "Eat in")]
    [InlineData(typeof(Recipes), "House burger sauce")]
    [InlineData(typeof(Menus), "Main menu")]
    [InlineData(typeof(ModifierTemplates), "Burger extras")]
    [InlineData(typeof(JalsaLix.Waiter.Shared.Pages.Reports.Permissions), "Menu")]
    [InlineData(typeof(AuditTrailSettings), "Void item")]
    [InlineData(typeof(EodHistory), "EOD")]
    [InlineData(typeof(CashupHistory), "Cashup")]
    public async Task Entity_list_page_shows_the_venues_rows(Type page, string seeded)
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Page(ui, page);
        // Lists get up to 5 seconds, as some pages load several requests before rendering rows.
        cut.WaitForAssertion(() => Assert.Contains(seeded, cut.Markup), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("permission", cut.Markup);
    }

    [Fact]
    public async Task Entity_list_page_without_a_sign_in_asks_for_one_and_without_a_site_goes_to_sites()
    {
        // The first Ui has no sign-in; the address is set before rendering so the page builds its
        // return URL from it.
        await using (var ui = new Ui(venue))
        {
            ui.Get<NavigationManager>().NavigateTo("backoffice/taxes");
            var cut = ui.Ctx.Render<Taxes>();
            cut.WaitForAssertion(() => Assert.Contains("Sign in to load this page.", cut.Markup));
            cut.FindAll("button").Single(b => b.TextContent.Trim() == "Sign in").Click();
            // The return URL is escaped, backoffice/taxes becoming backoffice%2Ftaxes.
            Assert.EndsWith("/login?returnUrl=backoffice%2Ftaxes", ui.Get<NavigationManager>().Uri);
        }
        await using (var ui = await Ui.ManagerAsync(venue))
        {
            // With the client's base URL cleared there is no site, and rendering alone must move
            // the address to /sites.
            ui.Api.UseBaseUrl(null);
            ui.Ctx.Render<Taxes>();
            Assert.EndsWith("/sites", ui.Get<NavigationManager>().Uri);
        }
    }

    [Fact]
    public async Task Taxes_page_deletes_a_tax_after_the_confirmation()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var name = "T" + Guid.NewGuid().ToString("N")[..8];
        // Made through the API, not the dialog, so this test only exercises the page's delete
        // path; the rate of 7 is arbitrary.
        var made = await ui.Api.CreateTaxAsync(new Tax_Api { tax_name = name, tax_rate = 7 });
        Assert.False(made.Value!.IsError, made.Value.Message);
        _ = ui.Dialogs;
        var cut = ui.Ctx.Render<Taxes>();
        // Single finds the one row holding the fresh name, then its Delete button; the wait covers
        // the list loading.
        cut.WaitForAssertion(() => cut.FindAll("tr").Single(r => r.TextContent.Contains(name)).QuerySelector("button[aria-label=Delete]")!.Click());
        // The confirmation must quote the name before Delete is pressed.
        ui.Sees($"Delete \"{name}\"? This can't be undone.");
        ui.Click("Delete");
        cut.WaitForAssertion(() => Assert.DoesNotContain(name, cut.Markup));
        // Read back through the API to prove the row left the venue, not only the page.
        Assert.DoesNotContain(name, await Names[typeof(TaxEditDialog)](ui.Api));
    }

    [Fact]
    public async Task Discounts_page_moves_a_discount_down_at_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // Sorting by discount_display_weight makes the id list the venue's display order.
        async Task<List<Guid>> OrderAsync() => (await ui.Api.GetDiscountsAsync(new EntityListRequest_Api { PageSize = 500, SortBy = "discount_display_weight" }))
            .Value!.Items.Select(d => d.discount_id).ToList();
        var before = await OrderAsync();
        var cut = ui.Ctx.Render<Discounts>();
        cut.WaitForAssertion(() => cut.FindAll("button[aria-label='Move down']")[0].Click());
        List<Guid> after = [];
        // Polls up to 50 times at 100 ms, about 5 seconds, until the order differs from before,
        // since the click saves asynchronously; after keeps the last read.
        for (var i = 0; i < 50 && (after = await OrderAsync()).SequenceEqual(before); i++) await Task.Delay(100);
        // Moving the first row down swaps only the first two ids, e.g. [a, b, c] becomes [b, a,
        // c].
        Assert.Equal([before[1], before[0], .. before.Skip(2)], after);

        // A search's rows stay after its box is cleared without pressing Search: no arrows then,
        // or a move would send the searched ids as the whole order.
        cut.WaitForAssertion(() => cut.Find("input").Change("Staff"));
        // First, not Single, since more than one button may read Search.
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "Search").Click());
        // Birthday dessert vanishing shows the search result has replaced the full list.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Birthday dessert", cut.Markup));
        cut.WaitForAssertion(() => cut.Find("input").Change(""));
        // The box is empty but the filtered rows remain, so no Move down arrow may be offered.
        Assert.Empty(cut.FindAll("button[aria-label='Move down']"));
    }

    [Fact]
    public async Task Sql_runner_shows_a_selects_rows_and_refuses_a_delete_without_where()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = ui.Ctx.Render<SqlRunner>();
        // Run types the SQL into the page's textarea and presses Dry run, waiting on each step.
        void Run(string sql)
        {
            cut.WaitForAssertion(() => cut.Find("textarea").Change(sql));
            cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Dry run").Click());
        }
        Run("SELECT discount_name FROM Discount");
        cut.WaitForAssertion(() => Assert.Contains("Staff meal", cut.Markup));
        Run("DELETE FROM Discount");
        cut.WaitForAssertion(() => Assert.Contains("An UPDATE or DELETE without WHERE is refused unless Force is on.", cut.Markup));
        // Staff meal still being listed proves the refused DELETE removed nothing.
        Assert.Contains("Staff meal", await Names[typeof(DiscountEditDialog)](ui.Api));
    }
}
