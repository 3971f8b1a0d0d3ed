/*
 * Drives the back-office menu editor, the modifier template editor and the Sites page the way a
 * user would. Each page is rendered by type, buttons are clicked and labelled MudBlazor fields are
 * typed into, and the result is then read back from the venue API. The helpers find elements by
 * their visible text and run inside bUnit's WaitForAssertion, because the pages load and re-render
 * asynchronously. Edits that would change seeded data go onto copies made through the API first,
 * and random suffixes keep created names unique, so these tests can share the venue with the rest
 * of the collection.
 */
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Pages;
using JalsaLix.Waiter.Shared.Pages.Reports;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The menu editor (backoffice/menus/{id}), the modifier template editor
/// (backoffice/modifiertemplates/new and /{id}) and the Sites page's site pickers, each rendered
/// with the app's services against the stand-ins and checked at the venue.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class MenuEditorJobsTests(VenueFixture venue)
{
    /// <summary>
    /// Id of the menu that MenuCopyAsync reads and copies. The defaults test opens this menu itself
    /// instead of a copy.
    /// </summary>
    private static readonly Guid MainMenu = Guid.Parse("00000000-0000-0000-0026-000000000001");
    /// <summary>
    /// Id of the modifier template that the template editor test copies and then edits.
    /// </summary>
    private static readonly Guid BurgerExtras = Guid.Parse("00000000-0000-0000-0011-000000000001");

    /// <summary>How long a step may take on a busy machine.</summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Renders any page component by its Type, passing each (Name, Value) pair as a component
    /// parameter. A name must match a parameter on that page, such as "Id".
    /// </summary>
    private static IRenderedComponent<IComponent> Page(Ui ui, Type page, params (string Name, object Value)[] args)
        => ui.Ctx.Render(b =>
        {
            b.OpenComponent(0, page);
            foreach (var (name, value) in args) b.AddAttribute(1, name, value);
            b.CloseComponent();
        });

    /// <summary>
    /// Retries until a button with exactly this trimmed text exists: First throws while none is
    /// rendered, and WaitForAssertion repeats the lambda until Wait runs out. Only the first match
    /// is clicked, so a caption that appears both on the page and in a dialog, such as Sort, must
    /// be clicked through the component that holds the wanted one.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click(), Wait);

    /// <summary>The input of the field labelled <paramref name="label"/>.</summary>
    private static AngleSharp.Dom.IElement Field<T>(IRenderedComponent<T> cut, string label) where T : IComponent
        => cut.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input")!;

    /// <summary>A copy of the seeded main menu, so the edits stay off the menu the till tests order from.</summary>
    private static async Task<Guid> MenuCopyAsync(JalsaLixApi api)
    {
        // Value! assumes the read succeeded; a failed call shows up here as a null dereference
        // rather than as an assertion message.
        var main = (await api.GetMenuDetailAsync(MainMenu)).Value!.Item;
        // The detail goes through MenuEditorShared.CopyOfMenu and is created as a new menu, and
        // the new menu_id is what the tests then edit and read back.
        return (await api.CreateMenuAsync(MenuEditorShared.CopyOfMenu(main))).Value!.Item.menu_id;
    }

    /// <summary>
    /// Single throws when the menu has no category named Food or has more than one, so every caller
    /// also checks that the copy kept exactly one Food tab.
    /// </summary>
    private static async Task<MenuCategoryEdit_Api> FoodTabAsync(JalsaLixApi api, Guid menu)
        => (await api.GetMenuDetailAsync(menu)).Value!.Item.menu_categories.Single(k => k.category_name == "Food");

    /// <summary>
    /// After the Z-A sort, the first row read left to right by button_posx runs Garlic bread, Fish
    /// and chips, Calamari, Beef burger, which is descending by name.
    /// </summary>
    [Fact]
    public async Task Menu_editor_sorts_a_tab_adds_a_function_button_and_saves_the_tab_at_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var menu = await MenuCopyAsync(ui.Api);
        _ = ui.Dialogs;
        var cut = Page(ui, typeof(MenuEditor), ("Id", menu));
        Click(cut, "Sort");
        // The Z-A choice is an input inside a label, so the label is found by its text and its
        // input is clicked; this runs against the dialog host, not the page.
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.FindAll("label").First(l => l.TextContent.Trim() == "Z-A").QuerySelector("input")!.Click(), Wait);
        Click(ui.Dialogs, "Sort");
        // The first .menu-cell is selected before PRINT is pressed, and the check below expects
        // the PRINT function at column 0, row 1.
        cut.WaitForAssertion(() => cut.FindAll(".menu-cell")[0].Click(), Wait);
        Click(cut, "PRINT");
        Click(cut, "Save");
        // Waiting for the snack proves the save has finished before the venue is read back.
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "Menu saved."), Wait);

        var food = await FoodTabAsync(ui.Api, menu);
        Assert.Equal(["Garlic bread", "Fish and chips", "Calamari", "Beef burger"],
            food.category_buttons.Where(b => b.button_posy == 0).OrderBy(b => b.button_posx).Select(b => b.button_name));
        // Single also proves the tab holds only one function button, so PRINT was added once.
        var print = food.category_buttons.Single(b => b.button_kind == "Function");
        Assert.Equal((95008, 0, 1), (print.button_fnnr, print.button_posx, print.button_posy));
    }

    /// <summary>A button too wide for its place stays as it was; a tab without a name is refused by the venue.</summary>
    [Fact]
    public async Task Menu_editor_refuses_a_size_that_does_not_fit_and_shows_the_venues_refusal_of_an_empty_tab_name()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var menu = await MenuCopyAsync(ui.Api);
        var cut = Page(ui, typeof(MenuEditor), ("Id", menu));
        // Calamari is selected and widened to 2; the editor refuses this with a snack and leaves
        // the button as it was.
        cut.WaitForAssertion(() => cut.FindAll(".menu-button").First(b => b.TextContent.Contains("Calamari")).Click(), Wait);
        cut.WaitForAssertion(() => Field(cut, "Width").Change("2"), Wait);
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "A 2 x 1 button doesn't fit there."), Wait);
        // Clearing the tab name makes the save fail at the venue rather than in the editor, and
        // the snack carries the venue's message.
        cut.WaitForAssertion(() => Field(cut, "Tab name").Input(""), Wait);
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "The menu category needs a name."), Wait);
        // Nothing was saved, so every button on the venue's copy keeps colspan 1; this also shows
        // the refused width never reached the venue.
        Assert.All((await FoodTabAsync(ui.Api, menu)).category_buttons, b => Assert.Equal(1, b.button_colspan));
    }

    /// <summary>
    /// The step grid default set in the menu editor, then a new template: refused without a name,
    /// created with a step that starts on that grid, and opened in its editor.
    /// </summary>
    [Fact]
    public async Task New_modifier_template_gets_a_step_on_the_editors_default_grid_and_is_created_at_the_venue()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        _ = ui.Dialogs;
        // Only the editor defaults are saved from this page; the template is created afterwards on
        // a separate render.
        var menu = Page(ui, typeof(MenuEditor), ("Id", MainMenu));
        Click(menu, "Defaults");
        // The Step columns default is set to 5, and the new step's dialog below must show it
        // preloaded.
        menu.WaitForAssertion(() => Field(menu, "Step columns").Change("5"), Wait);
        Click(menu, "Save defaults");
        menu.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "Defaults saved."), Wait);

        var cut = Page(ui, typeof(ModifierTemplateEditor));
        // Saving before a name is typed checks the refusal. Nothing is created, so the later
        // search finds only the named template.
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "The modifier template needs a name."), Wait);
        // A six-character hex suffix taken from a new Guid keeps the name unique across runs, so
        // the search below yields exactly one template.
        var name = "Sides " + Guid.NewGuid().ToString("N")[..6];
        cut.WaitForAssertion(() => Field(cut, "Name").Input(name), Wait);
        Click(cut, "Add step");
        // The step dialog's Columns field is read through its value attribute; "5" shows that the
        // default set in the menu editor carried over.
        ui.Dialogs.WaitForAssertion(() => Assert.Equal("5", Field(ui.Dialogs, "Columns").GetAttribute("value")), Wait);
        ui.Dialogs.WaitForAssertion(() => Field(ui.Dialogs, "Step name").Input("Sauce"), Wait);
        Click(ui.Dialogs, "OK");
        // The step appears in the editor's list, with its caption, before the template is saved.
        cut.WaitForAssertion(() => Assert.Contains("Sauce - Choose any", cut.Markup), Wait);
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "Modifier template created."), Wait);

        var created = (await ui.Api.GetModifierTemplatesAsync(new EntityListRequest_Api { Search = name })).Value!.Items.Single();
        // After creating the template, the editor navigates to that template's own address.
        Assert.EndsWith($"/backoffice/modifiertemplates/{created.modifier_template_id}", ui.Get<NavigationManager>().Uri);
        var step = (await ui.Api.GetModifierTemplateAsync(created.modifier_template_id)).Value!.Item.modifier_template_steps.Single();
        // The stored step keeps both the name and the 5 columns it was given.
        Assert.Equal(("Sauce", 5), (step.step_name, step.step_columns));
    }

    [Fact]
    public async Task Modifier_template_editor_renames_a_step_sorts_its_buttons_and_saves_the_template()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        // A copy of the seeded template is created and edited, so the seeded template stays as it
        // was.
        var copy = MenuEditorShared.CopyOfTemplate((await ui.Api.GetModifierTemplateAsync(BurgerExtras)).Value!.Item);
        var id = (await ui.Api.CreateModifierTemplateAsync(copy)).Value!.Item.modifier_template_id;
        _ = ui.Dialogs;
        var cut = Page(ui, typeof(ModifierTemplateEditor), ("Id", (Guid?)id));
        // Waiting for the copied step's caption shows the copy has loaded before Edit is clicked.
        cut.WaitForAssertion(() => Assert.Contains("Extras - Choose up to 3", cut.Markup), Wait);
        Click(cut, "Edit");
        ui.Dialogs.WaitForAssertion(() => Field(ui.Dialogs, "Step name").Input("Toppings"), Wait);
        Click(ui.Dialogs, "OK");
        // A-Z reorders the step's buttons. On screen each button shows with a "+ " prefix, while
        // the venue stores the bare names.
        Click(cut, "A-Z");
        cut.WaitForAssertion(() => Assert.Equal(["+ Bacon", "+ Extra cheese"], cut.FindAll(".modifier-button").Select(b => b.TextContent)), Wait);
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains(ui.Snacks, s => s == "Modifier template saved."), Wait);

        var step = (await ui.Api.GetModifierTemplateAsync(id)).Value!.Item.modifier_template_steps.Single();
        Assert.Equal("Toppings", step.step_name);
        // Ordering by button_posx shows that the saved positions follow the A-Z order.
        Assert.Equal(["Bacon", "Extra cheese"], step.step_buttons.OrderBy(b => b.button_posx).Select(b => b.button_name));
    }

    /// <summary>The owner's sites at the Directory, with the status dot; unticking one drops it from this device's list.</summary>
    [Fact]
    public async Task Sites_page_picker_keeps_the_ticked_sites_of_the_account()
    {
        // The Directory server is started for this test, and its base address is stored under
        // DirectorySitesService.BaseKey so the app's services reach it.
        var directory = await DirectoryFixture.StartAsync(venue);
        await using var ui = new Ui(venue);
        ui.Get<IAppStorage>().SetString(DirectorySitesService.BaseKey, directory);
        // A Directory session is set so that GetSitesAsync can fetch the account's sites.
        ui.Get<DirectorySession>().Set("owner@example.test", "harbour-owner-1");
        var store = ui.Get<SiteStore>();
        // The sites are imported into the SiteStore before the page renders, so the picker starts
        // with every site ticked: 1/1 is ticked over total.
        store.Import((await ui.Get<DirectorySitesService>().GetSitesAsync()).Sites!);
        // The picker's list renders in a popover, which only appears inside a MudPopoverProvider,
        // so the provider is rendered and searched apart from the page.
        var popovers = ui.Ctx.Render<MudBlazor.MudPopoverProvider>();
        var cut = ui.Ctx.Render<Sites>();
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("Sites (1/1)")).Click(), Wait);
        // The span whose style holds this colour is the status dot.
        popovers.WaitForAssertion(() => Assert.NotNull(popovers.Find("span[style*='#2e7d32']")), Wait);
        // Unticking the site's checkbox fires a change event with false.
        popovers.FindAll("label").First(l => l.TextContent.Trim() == "Harbour Grill").QuerySelector("input")!.Change(false);
        cut.WaitForAssertion(() => Assert.Contains("Sites (0/1)", cut.Markup), Wait);
        // The site is gone from the store itself, not just unticked on screen.
        Assert.DoesNotContain(store.GetAll(), s => s.Id == "d1e3fa8c4590830c311a1e03c8c5a39c");
    }
}
