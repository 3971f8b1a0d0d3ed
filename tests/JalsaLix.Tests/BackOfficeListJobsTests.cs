using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The Back Office screen's list functions (labels, security profiles, departments, groups,
/// customers): each opened at the address the route table gives its function number, through the
/// router and the page's layout (whose dialog host shows the dialogs), as the manager, its job done
/// against the stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class BackOfficeListJobsTests(VenueFixture venue)
{
    /// <summary>
    /// The limit for each WaitForAssertion below; a step still failing after it fails the test.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Ids compared with API results after the entry with the matching text was picked; picking
    /// "Sauces" must store Sauces as label_group_id.
    /// </summary>
    private static readonly Guid Sauces = Guid.Parse("00000000-0000-0000-0021-000000000001");
    private static readonly Guid Supervisor = Guid.Parse("00000000-0000-0000-0001-000000000003");
    private static readonly Guid Food = Guid.Parse("00000000-0000-0000-0003-000000000001");
    private static readonly Guid Mains = Guid.Parse("00000000-0000-0000-0004-000000000002");

    /// <summary>
    /// What the page shows in place of the grid when the signed-in user lacks the right; OpenAsync
    /// and the theory both look for it.
    /// </summary>
    private const string NoRight = "You do not have permission to view this.";

    /// <summary>
    /// "T" plus the first 8 hex digits of a fresh GUID, such as "T3f9a0c1b", so a search by it
    /// finds only this test's row and Single() holds.
    /// </summary>
    private static string NewName() => "T" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>The manager (or the one with <paramref name="pin"/>) signed in, at the page of the Back Office function <paramref name="fnnr"/>.</summary>
    private async Task<(Ui Ui, IRenderedComponent<Routes> Cut)> OpenAsync(int fnnr, string? pin = null)
    {
        // WebViewNav announces each move later on the dispatcher, so a page that navigates while
        // taking its parameters is not run again inside the same render.
        var nav = new WebViewNav();
        var ui = new Ui(venue, platform: s => s.AddSingleton<NavigationManager>(nav));
        // Must be set before NavigateTo below, because NavigateToCore uses Dispatcher without a
        // null check.
        nav.Dispatcher = ui.Ctx.Renderer.Dispatcher;
        ui.Get<DirectorySession>().EnterLocalMode();
        ui.Get<PosLook>().SetDark(false);
        var session = ui.Get<WaiterSession>();
        // PIN sign-in when a pin is given, otherwise the manager's password; a failed sign-in
        // stops the test here, before any page renders.
        Assert.True((pin is null ? await session.PasswordSignInAsync("manager", "manager1") : await session.PinSignInAsync(pin)).Success);
        // The address moves before Routes is rendered, so the router's first render is already at
        // the function's page.
        nav.NavigateTo(BackOfficeFnRoutes.ByFnnr[fnnr].Route);
        var cut = ui.Ctx.Render<Routes>();
        // Returns once either rows or the refusal text appear; the caller decides which one was
        // expected.
        cut.WaitForAssertion(() => Assert.True(Rows(cut).Any() || cut.Markup.Contains(NoRight)), Wait);
        return (ui, cut);
    }

    /// <summary>The grid's rows (its scrolling keeps an empty row above and below them).</summary>
    private static IEnumerable<AngleSharp.Dom.IElement> Rows(IRenderedComponent<Routes> cut) => cut.FindAll("tbody tr").Where(r => r.QuerySelector("td") is not null);

    /// <summary>
    /// Throws when no row matches, which WaitForAssertion treats as not yet rendered and retries.
    /// </summary>
    private static AngleSharp.Dom.IElement Row(IRenderedComponent<Routes> cut, string text) => Rows(cut).First(r => r.TextContent.Contains(text));

    /// <summary>
    /// Takes the last enabled button in the markup with exactly this label, so when two buttons
    /// share a label the later one is clicked.
    /// </summary>
    private static void Click(IRenderedComponent<Routes> cut, string text)
        => cut.WaitForAssertion(() => cut.FindAll("button").Last(b => b.TextContent.Trim() == text && !b.HasAttribute("disabled")).Click(), Wait);

    /// <summary>
    /// Row actions are found by their aria-label inside the matching row.
    /// </summary>
    private static void RowClick(IRenderedComponent<Routes> cut, string row, string button)
        => cut.WaitForAssertion(() => Row(cut, row).QuerySelector($"button[aria-label='{button}']")!.Click(), Wait);

    /// <summary>Types into the dialog's field labelled <paramref name="label"/> (a field that is not immediate takes it on change).</summary>
    private static void Type(IRenderedComponent<Routes> cut, string label, string text)
        => cut.WaitForAssertion(() =>
        {
            // Only fields inside a dialog count, matched by the start of their label text, so
            // "Name" also matches a longer label that begins with it.
            var input = cut.FindAll(".mud-dialog .mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input")!;
            // A field bound on change has no input handler, so bunit throws
            // MissingEventHandlerException and the text goes in as a change event instead.
            try { input.Input(text); } catch (MissingEventHandlerException) { input.Change(text); }
        }, Wait);

    /// <summary>Opens the dialog's select labelled <paramref name="label"/> and picks the entry that starts with <paramref name="item"/>.</summary>
    private static void Pick(IRenderedComponent<Routes> cut, string label, string item)
    {
        cut.WaitForAssertion(() =>
        {
            var select = cut.FindAll(".mud-dialog .mud-select").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true);
            // Fails the attempt while the select's input is still disabled, so the retry waits
            // until it can be opened.
            Assert.Null(select.QuerySelector("input[disabled]"));
            // The select is opened by a mouse-down on its control, and its entries then appear in
            // an open popover.
            select.QuerySelector(".mud-input-control")!.MouseDown();
        }, Wait);
        // Starts-with matching lets a short text pick a longer entry.
        cut.WaitForAssertion(() => cut.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim().StartsWith(item)).Click(), Wait);
    }

    /// <summary>
    /// With shown false it waits until no row contains the text, which is how a deletion is
    /// confirmed on screen.
    /// </summary>
    private static void Shows(IRenderedComponent<Routes> cut, string text, bool shown = true)
        => cut.WaitForAssertion(() => Assert.Equal(shown, Rows(cut).Any(r => r.TextContent.Contains(text))), Wait);

    /// <summary>Each page asks for the right the route table gives its function (the menu tiles it by that right).</summary>
    [Theory]
    [InlineData(95221)]
    [InlineData(95292)]
    [InlineData(95275)]
    [InlineData(95201)]
    [InlineData(95204)]
    public async Task A_list_page_opens_to_the_supervisor_only_with_the_right_its_menu_tile_needs(int fnnr)
    {
        var (ui, cut) = await OpenAsync(fnnr, VenueFixture.SupervisorPin);
        await using var _ = ui;
        // The expected outcome comes from the same capability check the app applies to the route's
        // cap, so the theory follows the route table rather than fixing which functions the
        // supervisor may see.
        var allowed = BackOfficeCaps.Can(ui.Get<WaiterSession>(), BackOfficeFnRoutes.ByFnnr[fnnr].Cap);
        Assert.Equal(allowed, Rows(cut).Any());
        // Exactly one of the grid and the refusal must show.
        Assert.Equal(!allowed, cut.Markup.Contains(NoRight));
    }

    [Fact]
    public async Task Labels_page_creates_a_label_in_its_report_group_renames_it_and_deletes_it()
    {
        var (ui, cut) = await OpenAsync(95221);
        await using var _ = ui;
        var name = NewName();
        Click(cut, "New");
        Type(cut, "Name", name);
        Pick(cut, "Report group", "Sauces");
        Click(cut, "Create");
        Shows(cut, name);
        // Single() proves exactly one label carries the name; the read-back checks the report
        // group stored, not just the one shown.
        var made = (await ui.Api.GetLabelsAsync(new EntityListRequest_Api { Search = name })).Value!.Items.Single();
        Assert.Equal(Sauces, made.label_group_id);

        var renamed = NewName();
        // Clicking a row opens its edit dialog.
        cut.WaitForAssertion(() => Row(cut, name).Click(), Wait);
        Type(cut, "Name", renamed);
        Click(cut, "Save");
        Shows(cut, renamed);
        RowClick(cut, renamed, "Delete");
        // The row's Delete opens a confirmation, and this Delete confirms it.
        Click(cut, "Delete");
        Shows(cut, renamed, shown: false);
        // The label must be gone from the store too, not only from the grid.
        Assert.Empty((await ui.Api.GetLabelsAsync(new EntityListRequest_Api { Search = renamed })).Value!.Items);
    }

    /// <summary>A new profile is offered on the Permissions page; deleting it moves what it held to the profile picked.</summary>
    [Fact]
    public async Task Security_profiles_page_creates_a_profile_and_deletes_it_moving_what_it_held()
    {
        var (ui, cut) = await OpenAsync(95292);
        await using var _ = ui;
        var name = NewName();
        Click(cut, "New");
        Type(cut, "Level", "15");
        Type(cut, "Name", name);
        Click(cut, "Create");
        Shows(cut, name);
        var made = (await ui.Api.GetSecProfilesAsync(new EntityListRequest_Api { Search = name })).Value!.Items.Single();
        // A discount tied to the new profile gives it something to hold, so the delete below has
        // to move it.
        var discount = (await ui.Api.CreateDiscountAsync(new Discount_Api { discount_name = NewName(), discount_is_active = true, discount_secprofile_id = made.secprofile_id })).Value!.Item!;

        // A separate Ui signed in as the manager checks that the Permissions page offers the new
        // profile; it is disposed before the first one goes on.
        await using (var other = await Ui.ManagerAsync(venue))
        {
            var popovers = other.Ctx.Render<MudPopoverProvider>();
            var permissions = other.Ctx.Render<JalsaLix.Waiter.Shared.Pages.Reports.Permissions>();
            permissions.WaitForAssertion(() => permissions.Find("div.mt-3[style*=pointer]").Click(), Wait); // the first section
            // The select's list renders in the separately rendered popover provider, which is
            // where the entry is looked for.
            permissions.WaitForAssertion(() => permissions.FindAll(".mud-select .mud-input-control")[0].MouseDown(), Wait);
            popovers.WaitForAssertion(() => Assert.Contains(popovers.FindAll(".mud-list-item"), i => i.TextContent.Contains(name)), Wait);
        }

        RowClick(cut, name, "Delete");
        // Picking a target is what the move-and-delete button below acts on.
        Pick(cut, "Move the employees to", "Supervisor");
        Click(cut, "Move employees & delete");
        Shows(cut, name, shown: false);
        var moved = (await ui.Api.GetDiscountsAsync(new EntityListRequest_Api { Search = discount.discount_name })).Value!.Items.Single();
        // The discount now points at the picked Supervisor profile.
        Assert.Equal(Supervisor, moved.discount_secprofile_id);
    }

    /// <summary>A new department is offered by the item dialog; deleting it moves its items to the department picked.</summary>
    [Fact]
    public async Task Departments_page_creates_a_department_and_deletes_it_moving_its_items()
    {
        var (ui, cut) = await OpenAsync(95275);
        await using var _ = ui;
        var name = NewName();
        Click(cut, "New");
        Type(cut, "Name", name);
        Click(cut, "Create");
        Shows(cut, name);
        var made = (await ui.Api.GetDepartmentsAsync(new EntityListRequest_Api { Search = name })).Value!.Items.Single();
        // An item in the new department gives the delete something to move.
        var item = (await ui.Api.CreateArticleAsync(new Article_Api { article_name = NewName(), article_group_id = Mains, article_department_id = made.department_id })).Value!.Item!;

        // Reloading the grid makes the delete dialog count the new item.
        Click(cut, "Search"); // the list again, with the item counted
        RowClick(cut, name, "Delete");
        cut.WaitForAssertion(() => Assert.Contains(" still has 1 item.", cut.Markup), Wait);
        Pick(cut, "Move the items to", "Food");
        Click(cut, "Move items & delete");
        Shows(cut, name, shown: false);
        Assert.Equal(Food, (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!.article_department_id);
    }

    [Fact]
    public async Task Groups_page_deletes_a_group_moving_its_items()
    {
        var (ui, cut) = await OpenAsync(95201);
        await using var _ = ui;
        // The seed's spare group, with an item now.
        var group = (await ui.Api.GetGroupsAsync(new EntityListRequest_Api { Search = "Specials" })).Value!.Items.Single();
        // The item makes the spare group non-empty, so deleting it has to move the item.
        var item = (await ui.Api.CreateArticleAsync(new Article_Api { article_name = NewName(), article_group_id = group.group_id, article_department_id = Food })).Value!.Item!;
        // The Groups page offers no New button.
        Assert.Empty(cut.FindAll("button").Where(b => b.TextContent.Trim() == "New"));

        Click(cut, "Search");
        RowClick(cut, "Specials", "Delete");
        Pick(cut, "Move the items to", "Mains");
        Click(cut, "Move items & delete");
        Shows(cut, "Specials", shown: false);
        Assert.Equal(Mains, (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!.article_group_id);
    }

    /// <summary>A customer made with New has its balance set from its row; the header then sets every customer the search lists.</summary>
    [Fact]
    public async Task Customers_page_creates_a_customer_and_adjusts_one_balance_then_the_listed_ones()
    {
        var (ui, cut) = await OpenAsync(95204);
        await using var _ = ui;
        var tag = NewName();
        Click(cut, "New");
        Type(cut, "Name", "A " + tag);
        Click(cut, "Create");
        Shows(cut, "A " + tag);
        // A second customer made through the API shares the tag, so a search by the tag lists
        // exactly two.
        await ui.Api.CreateCustomerAsync(new Customer_Api { customer_name = "B " + tag, customer_is_active = true });

        RowClick(cut, "A " + tag, "Adjust balance");
        Type(cut, "New balance", "25");
        Click(cut, "Adjust");
        // The balance shows with two decimals, so 25 appears as "25.00".
        cut.WaitForAssertion(() => Assert.Contains("25.00", Row(cut, "A " + tag).TextContent), Wait);

        // The page's own search field, outside any dialog, takes its text on change.
        cut.WaitForAssertion(() => cut.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim() == "Search").QuerySelector("input")!.Change(tag), Wait);
        Click(cut, "Search");
        cut.WaitForAssertion(() => Assert.Equal(2, Rows(cut).Count()), Wait);
        Click(cut, "Adjust balances");
        Type(cut, "New balance", "10");
        // Check comes before the adjust, and the adjust button's label then carries the count of
        // listed customers, here 2.
        Click(cut, "Check");
        Click(cut, "Adjust 2");
        cut.WaitForAssertion(() => Assert.All(Rows(cut), r => Assert.Contains("10.00", r.TextContent)), Wait);
        var listed = (await ui.Api.GetCustomersAsync(new CustomerListRequest_Api { Search = tag })).Value!.Items;
        // Both listed balances are 10 in the store, not only on screen.
        Assert.Equal([10m, 10m], listed.Select(c => c.customer_balance));
    }

    /// <summary>An edit sends only what the dialog shows; the company, town and phone it did not touch stay.</summary>
    [Fact]
    public async Task Customers_page_edit_keeps_what_the_dialog_left_alone()
    {
        var (ui, cut) = await OpenAsync(95204);
        await using var _ = ui;
        // Read before the edit so the untouched fields can be compared afterwards.
        var before = (await ui.Api.GetCustomersAsync(new CustomerListRequest_Api { Search = "Jane Doe" })).Value!.Items.Single();
        cut.WaitForAssertion(() => Row(cut, "Jane Doe").Click(), Wait);
        Type(cut, "Description", "Regular " + NewName());
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("Customer saved.", ui.Snacks), Wait);
        var after = (await ui.Api.GetCustomerAsync(before.customer_id)).Value!.Item!;
        // Company, town and phone must match what was there before the save.
        Assert.Equal((before.customer_company_id, before.customer_city, before.customer_tel), (after.customer_company_id, after.customer_city, after.customer_tel));
        // Starts-with, since the description ends with a random name.
        Assert.StartsWith("Regular ", after.customer_descr);
    }
}
