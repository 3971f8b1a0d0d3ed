/*
 * Drives the back-office Items page, its item dialog, the EOD history's clock-in list and the
 * report catalog through bUnit, signed in as the manager against the shared venue fixture. Each
 * test checks the outcome twice: in the rendered markup or snackbars, and again through the API.
 * Items get fresh names from NewName, so tests that share the collection's venue never see one
 * another's rows. Every find-and-act runs inside WaitForAssertion with the five-second Wait,
 * because pages load and save asynchronously. A select is used in two steps: open it on the page
 * or dialog, then click its entry in the separately rendered popover provider.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// Back office → Items and → Clock In/Out History: each page rendered with the app's services,
/// signed in as the manager, its job done against the venue stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class ItemJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Ids of seeded rows, used as the code uses them: Mains as the item group, Food as the
    /// department, EatIn and Takeaway as price levels, Vat as the tax.
    /// </summary>
    private static readonly Guid Mains = Guid.Parse("00000000-0000-0000-0004-000000000002");
    private static readonly Guid Food = Guid.Parse("00000000-0000-0000-0003-000000000001");
    private static readonly Guid EatIn = Guid.Parse("00000000-0000-0000-0006-000000000001");
    private static readonly Guid Takeaway = Guid.Parse("00000000-0000-0000-0006-000000000002");
    private static readonly Guid Vat = Guid.Parse("00000000-0000-0000-0005-000000000001");
    /// <summary>
    /// One limit for every WaitForAssertion in these helpers, so a slow render gets up to five
    /// seconds before the test fails.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>
    /// "T" plus the first eight hex digits of a new Guid, for example "T3f9a0c1b". A search on it
    /// matches only the items this test made.
    /// </summary>
    private static string NewName() => "T" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Gives the manager's Ui together with a rendered MudPopoverProvider, which is where select
    /// lists and menus render. Pick and menu clicks need it.
    /// </summary>
    private static async Task<(Ui Ui, IRenderedComponent<MudPopoverProvider> Popovers)> ManagerUiAsync(VenueFixture venue)
    {
        var ui = await Ui.ManagerAsync(venue);
        // Dialogs is read and its value thrown away. Only the getter's effect is wanted, and it
        // happens before the popover provider is rendered.
        _ = ui.Dialogs;
        return (ui, ui.Ctx.Render<MudPopoverProvider>());
    }

    /// <summary>
    /// Creates an active item in Mains and Food through the API and returns it as saved. Tests use
    /// it when they don't care about prices or codes.
    /// </summary>
    private static async Task<Article_Api> ItemAsync(JalsaLixApi api, string name) =>
        (await api.CreateArticleAsync(new Article_Api { article_name = name, article_group_id = Mains, article_department_id = Food, article_is_active = true })).Value!.Item!;

    /// <summary>
    /// Every button name in every category of menu type 0, flattened into one list. Callers test
    /// membership only, so the order of buttons doesn't matter.
    /// </summary>
    private static async Task<IEnumerable<string?>> PosButtonsAsync(JalsaLixApi api) =>
        (await api.GetPosMenuAsync(new PosMenuRequest_Api { menu_type = 0 })).Value!.menu.menu_categories.SelectMany(c => c.category_buttons).Select(b => b.button_name);

    /// <summary>Lists the items named <paramref name="name"/> and gives the page with them.</summary>
    private static IRenderedComponent<Items> ListedAs(Ui ui, string name)
    {
        // The first input on the page is taken to be the search box. The find is retried until the
        // page has rendered it.
        var cut = ui.Ctx.Render<Items>();
        cut.WaitForAssertion(() => cut.Find("input").Input(name), Wait);
        // Returns right after clicking Search, without waiting for rows. TypeInCell's own wait
        // covers the row appearing.
        Click(cut, "Search");
        return cut;
    }

    /// <summary>Types into a grid cell's box (labelled e.g. "Name of Garlic bread") and leaves it.</summary>
    private static void TypeInCell(IRenderedComponent<Items> cut, string label, string text)
        => cut.WaitForAssertion(() => cut.Find($"input[aria-label='{label}']").Change(text), Wait);

    /// <summary>The input of the dialog's field labelled <paramref name="label"/>.</summary>
    private static AngleSharp.Dom.IElement Field(Ui ui, string label)
        => ui.Dialogs.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input")!;

    /// <summary>
    /// Clicks the first element whose trimmed text equals text exactly and that has no disabled
    /// attribute. A button still disabled while the page loads is waited for, not failed on. The
    /// selector lets the same helper click tabs and menu items.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> where, string text, string selector = "button") where T : IComponent
        => where.WaitForAssertion(() => where.FindAll(selector).First(b => b.TextContent.Trim() == text && !b.HasAttribute("disabled")).Click(), Wait);

    /// <summary>Opens the select labelled <paramref name="label"/> and picks the entry that starts with <paramref name="item"/>.</summary>
    private static void Pick<T>(IRenderedComponent<T> where, IRenderedComponent<MudPopoverProvider> popovers, string label, string item) where T : IComponent
    {
        where.WaitForAssertion(() =>
        {
            // Finds the select by a prefix of its label, so a label followed by extra text, such
            // as a required mark, still matches.
            var select = where.FindAll(".mud-select").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true);
            // Retries until the select's input is enabled, for example once a dependent list has
            // loaded, rather than opening a dead control.
            Assert.Null(select.QuerySelector("input[disabled]"));
            // A mouse-down on the input control opens the select's list.
            select.QuerySelector(".mud-input-control")!.MouseDown();
        }, Wait);
        // The entries render in the popover provider, not under where. A prefix match picks "Main
        // menu (Any screen)" from "Main menu".
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").First(i => i.TextContent.Trim().StartsWith(item)).Click(), Wait);
    }

    /// <summary>
    /// Creates an item through the New dialog and checks that the list row, the snackbar and the
    /// stored group all agree.
    /// </summary>
    [Fact]
    public async Task Items_page_creates_an_item_in_the_picked_group_that_the_item_list_shows()
    {
        var (ui, popovers) = await ManagerUiAsync(venue);
        await using var _ = ui;
        var name = NewName();
        var cut = ui.Ctx.Render<Items>();
        // The dialog below is given only a name and a department, so the Mains group asserted at
        // the end must come from this filter.
        Pick(cut, popovers, "Report group", "Mains");
        Click(cut, "New");
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Name").Input(name), Wait);
        Pick(ui.Dialogs, popovers, "Department", "Food");
        Click(ui.Dialogs, "Create");
        cut.WaitForAssertion(() => Assert.Contains(name, cut.Markup), Wait);
        Assert.Contains("Item created.", ui.Snacks);
        // Assert.Single also proves that exactly one item with this name was created.
        var made = Assert.Single((await ui.Api.GetArticlesAsync(new ArticleListRequest_Api { Search = name, PageSize = 5 })).Value!.Items);
        Assert.Equal(Mains, made.article_group_id);
    }

    /// <summary>A PLU or barcode another item holds is named as it is typed; the save would be refused.</summary>
    [Theory]
    [InlineData("PLU", "101", "PLU 101 is also on “Garlic bread”.")]
    [InlineData("Barcode", "5449000000996", "Barcode 5449000000996 is also on “Coca-Cola 330ml”.")]
    public async Task Items_pages_new_item_names_the_item_that_holds_a_typed_code(string field, string code, string note)
    {
        // The popover provider is not needed here, because no select is opened.
        var (ui, _) = await ManagerUiAsync(venue);
        await using var __ = ui;
        var cut = ui.Ctx.Render<Items>();
        Click(cut, "New");
        // Change, not Input, fires the field's change event. That event is what runs the lookup of
        // other items holding the code. The codes 101 and 5449000000996 are held by seeded items.
        ui.Dialogs.WaitForAssertion(() => Field(ui, field).Change(code), Wait);
        // The whole message must appear, the conflicting item's name plus the sentence saying the
        // POS will refuse the save.
        ui.Sees(note + " The POS refuses the save until one of them changes.");
    }

    /// <summary>A price and a name typed into their cells save in place; the item's other fields and other level's price stay.</summary>
    [Fact]
    public async Task Items_page_saves_a_price_and_a_name_typed_in_their_cells_and_keeps_the_rest()
    {
        // Each cell save must update only its own field: Takeaway's price and the kitchen name
        // must survive both saves.
        var (ui, _) = await ManagerUiAsync(venue);
        await using var __ = ui;
        var name = NewName();
        // Two prices, Eat in 40 and Takeaway 42, and a kitchen name, so the checks at the end can
        // tell a partial save from a whole one.
        var item = (await ui.Api.CreateArticleAsync(new Article_Api
        {
            article_name = name, article_group_id = Mains, article_department_id = Food, article_is_active = true, article_kitchen_name = "Kitchen " + name,
            article_prices = [new() { pricelevel_id = EatIn, brutto = 40m, tax_id = Vat }, new() { pricelevel_id = Takeaway, brutto = 42m, tax_id = Vat }],
        })).Value!.Item!;
        var cut = ListedAs(ui, name);
        // A comma as the decimal mark. The assert below expects 45.50, so the cell reads "45,50"
        // as forty-five and a half.
        TypeInCell(cut, "Eat in of " + name, "45,50");
        // Waits for the price save to finish before typing the name, so the two saves don't
        // overlap.
        cut.WaitForAssertion(() => Assert.Contains("Item saved.", ui.Snacks), Wait);
        TypeInCell(cut, "Name of " + name, name + " renamed");
        // The row shows the saved name without a reload.
        cut.WaitForAssertion(() => cut.Find($"input[aria-label='Name of {name} renamed']"), Wait);

        // Read back through the API, so the checks are on what was stored, not on what the page
        // shows.
        var saved = (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!;
        Assert.Equal((name + " renamed", "Kitchen " + name), (saved.article_name, saved.article_kitchen_name));
        // The order matches how the prices were created: Eat in is now 45.50 and Takeaway keeps
        // 42.
        Assert.Equal([45.50m, 42m], saved.article_prices.Select(p => p.brutto));
    }

    /// <summary>The item dialog's save is whole: a removed level and a cleared extended field go, unlike a cell's save.</summary>
    [Fact]
    public async Task Items_dialog_save_drops_a_removed_price_level_and_a_cleared_kitchen_text()
    {
        // Opens the item straight in its dialog, removes one price level and clears the kitchen
        // text, then checks that the dialog's save writes both changes.
        var (ui, _) = await ManagerUiAsync(venue);
        await using var __ = ui;
        var item = (await ui.Api.CreateArticleAsync(new Article_Api
        {
            article_name = NewName(), article_group_id = Mains, article_department_id = Food, article_is_active = true, article_kitchen_name = "Kitchen",
            article_prices = [new() { pricelevel_id = EatIn, brutto = 40m, tax_id = Vat }, new() { pricelevel_id = Takeaway, brutto = 42m, tax_id = Vat }],
        })).Value!.Item!;
        // Passing Id opens the item's edit dialog at once, without going through the list.
        ui.Ctx.Render<Items>(p => p.Add(x => x.Id, item.article_id));
        Click(ui.Dialogs, "Prices", ".mud-tab");
        // Index 1 is the second price row, Takeaway, so Eat in is the level that must remain.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("[aria-label='Remove price']")[1].Click(), Wait);
        Click(ui.Dialogs, "Modifier & Printer", ".mud-tab");
        // Input("") empties the field, and the assert below expects the stored kitchen name to
        // come back as null, not an empty string.
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Kitchen text").Input(""), Wait);
        Click(ui.Dialogs, "Save");
        ui.Dialogs.WaitForAssertion(() => Assert.Contains("Item saved.", ui.Snacks), Wait);

        var saved = (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!;
        Assert.Null(saved.article_kitchen_name);
        Assert.Equal([EatIn], saved.article_prices.Select(p => p.pricelevel_id));
    }

    /// <summary>
    /// A PLU with letters must be refused in the cell with a message, and nothing must be stored.
    /// </summary>
    [Fact]
    public async Task Items_pages_plu_cell_refuses_letters_and_saves_nothing()
    {
        var (ui, _) = await ManagerUiAsync(venue);
        await using var __ = ui;
        var name = NewName();
        // The server's next free PLU, so this item's code collides with no other item.
        var plu = (await ui.Api.GetItemDefaultsAsync()).Value!.Item!.next_plu;
        var item = (await ui.Api.CreateArticleAsync(new Article_Api { article_name = name, article_plu = plu, article_group_id = Mains, article_department_id = Food })).Value!.Item!;
        var cut = ListedAs(ui, name);
        // "12a" is not a whole number, so the cell must refuse it.
        TypeInCell(cut, "PLU of " + name, "12a");
        cut.WaitForAssertion(() => Assert.Contains("The PLU is a whole number.", ui.Snacks), Wait);
        Assert.DoesNotContain("Item saved.", ui.Snacks);
        // The stored PLU is still the one the item was created with.
        Assert.Equal(plu, (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!.article_plu);
    }

    /// <summary>A modifier template's "where used" links to <c>backoffice/menu/items/{id}/edit</c>.</summary>
    [Fact]
    public async Task Items_link_opens_the_item_and_its_rename_reaches_the_pos_menu()
    {
        // Places the item on the POS menu, renames it through its edit dialog, and checks that the
        // POS button takes the new name.
        var (ui, _) = await ManagerUiAsync(venue);
        await using var __ = ui;
        var item = await ItemAsync(ui.Api, NewName());
        // Single fails if the main menu has no Drinks tab or has two of them.
        var drinks = (await ui.Api.GetPosMenuAsync(new PosMenuRequest_Api { menu_type = 0 })).Value!.menu.menu_categories.Single(c => c.category_name == "Drinks");
        // Places the item on the Drinks tab, so it has a POS button whose name can follow the
        // rename.
        await ui.Api.SendArticlesToMenuAsync(new ArticleSendToMenuRequest_Api { article_ids = [item.article_id], menu_category_id = drinks.category_id });
        var renamed = NewName();
        var cut = ui.Ctx.Render<Items>(p => p.Add(x => x.Id, item.article_id));
        ui.Sees("Edit item");
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Name").Input(renamed), Wait);
        Click(ui.Dialogs, "Save");
        // After saving, the page navigates back to the item list's route.
        cut.WaitForAssertion(() => Assert.EndsWith("/backoffice/menu/items", ui.Get<NavigationManager>().Uri), Wait);
        Assert.Contains("Item saved.", ui.Snacks);
        Assert.Contains(renamed, await PosButtonsAsync(ui.Api));
    }

    /// <summary>
    /// Finds two fresh items by a shared tag, ticks them both and sends them to a menu tab through
    /// the bulk menu.
    /// </summary>
    [Fact]
    public async Task Items_page_sends_two_ticked_items_to_a_menu_tab_that_the_pos_menu_shows()
    {
        var (ui, popovers) = await ManagerUiAsync(venue);
        await using var _ = ui;
        var tag = NewName();
        // Both names start with the tag, so one search lists exactly these two, for example
        // "T3f9a0c1b A" and "T3f9a0c1b B".
        var names = new[] { tag + " A", tag + " B" };
        foreach (var n in names) await ItemAsync(ui.Api, n);
        var cut = ui.Ctx.Render<Items>();
        cut.WaitForAssertion(() => cut.Find("input").Input(tag), Wait);
        Click(cut, "Search");
        // Waits for the count to read "2 items" before ticking, so the tick covers both rows.
        cut.WaitForAssertion(() => Assert.Contains("2 items", cut.Markup), Wait);
        Click(cut, "Tick this page");
        Click(cut, "Change ticked items");
        Click(popovers, "Send to a menu tab…", ".mud-menu-item");
        // Other tests add menus (a copy of the main menu), so the menu is picked, not taken as the only one.
        Pick(ui.Dialogs, popovers, "Menu", "Main menu (Any screen)");
        Pick(ui.Dialogs, popovers, "Tab", "Drinks");
        Click(ui.Dialogs, "Send 2 items");
        cut.WaitForAssertion(() => Assert.Contains("2 items have been changed.", ui.Snacks), Wait);
        // Subset, not equality, because the POS menu also holds the buttons of seeded and other
        // tests' items.
        Assert.Subset((await PosButtonsAsync(ui.Api)).ToHashSet(), names.ToHashSet<string?>());
    }

    /// <summary>EOD History's row menu links to the clock-ins of that EOD; a row's start is corrected there.</summary>
    [Fact]
    public async Task Eod_historys_clock_in_link_lists_that_eods_clock_ins_and_a_row_corrects_its_start()
    {
        // Navigation is a WebViewNav registered as the NavigationManager, so NavigateTo below can
        // route the rendered Routes to the EOD history page.
        var nav = new WebViewNav();
        await using var ui = new Ui(venue, platform: s => s.AddSingleton<NavigationManager>(nav));
        // The dispatcher can only be set here, after the Ui exists, because it comes from the Ui's
        // renderer.
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        // Signs in step by step: local mode, the light look, then a password sign-in as the
        // manager.
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false);
        Assert.True((await ui.Get<WaiterSession>().PasswordSignInAsync("manager", "manager1")).Success);
        nav.NavigateTo("backoffice/eod-history");
        var cut = ui.Ctx.Render<Routes>();
        cut.WaitForAssertion(() => cut.Find("[aria-label='EOD #1 actions'] button").Click(), Wait);
        Click(cut, "Clock in / out history", ".mud-menu-item");
        // The seed's first EOD holds two finished shifts; the open ones of today are outside it.
        cut.WaitForAssertion(() => Assert.Contains("2 clock-ins in EOD #1", cut.Markup), Wait);

        // The fourth cell of the first row holds the start time as "yyyy-MM-dd HH:mm".
        var started = DateTime.ParseExact(cut.FindAll("tbody tr")[0].Children[3].TextContent.Trim(), "yyyy-MM-dd HH:mm", null);
        // Adds ten minutes within the same hour, so the date and hour never change. For example,
        // 08:55 becomes 08:05 and 08:20 becomes 08:30.
        var moved = started.Date + new TimeSpan(started.Hour, (started.Minute + 10) % 60, 0);
        cut.FindAll("tbody tr")[0].Click();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponents<MudTimePicker>()), Wait);
        var picker = cut.FindComponents<MudTimePicker>()[0];
        // Raises the time picker's TimeChanged on the renderer's dispatcher instead of working the
        // picker's clock face.
        await picker.InvokeAsync(() => picker.Instance.TimeChanged.InvokeAsync(moved.TimeOfDay));
        Click(cut, "Save");
        var text = moved.ToString("yyyy-MM-dd HH:mm");
        // The surrounding > and < make the match a cell whose whole text is the new time, not a
        // longer value that merely contains it.
        cut.WaitForAssertion(() => Assert.Contains(">" + text + "<", cut.Markup), Wait);
        // A page size of 500 so the corrected clock-in is among the items returned.
        Assert.Contains((await ui.Api.GetClockinsAsync(new ClockinListRequest_Api { PageSize = 500 })).Value!.Items, c => c.clockin_started_local == text);
    }

    /// <summary>Pages the app does not have are left out of the reports directory, as ReportCatalog skips them.</summary>
    [Fact]
    public void Reports_directory_leaves_out_active_orders_and_live_sales()
    {
        // Flattens every group's entries into their routes, and checks one route that must be
        // there and two that must not.
        var routes = ReportCatalog.Build(null).SelectMany(g => g.Entries).Select(e => e.Button.Route).ToList();
        Assert.Contains("reports/eods", routes);
        Assert.DoesNotContain("reports/orders", routes);
        Assert.DoesNotContain("reports/live-sales", routes);
    }
}
