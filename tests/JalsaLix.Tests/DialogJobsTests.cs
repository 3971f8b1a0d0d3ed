using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// The back-office dialogs whose opener page is not in the build (jobs.md §4, "no opener"):
/// each opened the way its page would, signed in as the manager, its job done against the stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class DialogJobsTests(VenueFixture venue)
{
    private static readonly Guid Sauces = Guid.Parse("00000000-0000-0000-0021-000000000001");
    private static readonly Guid Food = Guid.Parse("00000000-0000-0000-0003-000000000001");
    private static readonly Guid Mains = Guid.Parse("00000000-0000-0000-0004-000000000002");
    private static readonly Guid Specials = Guid.Parse("00000000-0000-0000-0004-000000000005");
    private static readonly Guid FrontCounter = Guid.Parse("00000000-0000-0000-0027-000000000001");

    private async Task<Ui> ManagerUiAsync()
    {
        var ui = await Ui.ManagerAsync(venue);
        _popovers = ui.Ctx.Render<MudPopoverProvider>(); // a select's list opens in it
        return ui;
    }

    private static string NewName() => "T" + Guid.NewGuid().ToString("N")[..8];

    private static Task<IDialogReference> Show<T>(Ui ui, DialogParameters<T>? args = null) where T : Microsoft.AspNetCore.Components.IComponent
        => ui.Run(() => ui.Get<IDialogService>().ShowAsync<T>("Edit", args ?? []));

    private static async Task<DialogResult> Closed(Ui ui, IDialogReference shown)
    {
        try { return (await shown.Result.WaitAsync(TimeSpan.FromSeconds(10)))!; }
        catch (TimeoutException) { throw new Xunit.Sdk.XunitException("The dialog stayed open:\n" + ui.Dialogs.Markup); }
    }

    /// <summary>The input of the field labelled <paramref name="label"/>.</summary>
    private static AngleSharp.Dom.IElement Field(Ui ui, string label)
        => ui.Dialogs.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input")!;

    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    private static void Type(Ui ui, string label, string text) => ui.Dialogs.WaitForAssertion(() => Field(ui, label).Input(text), Wait);

    private IRenderedComponent<MudPopoverProvider> _popovers = null!;

    /// <summary>Opens the select labelled <paramref name="label"/> and picks the entry that starts with <paramref name="item"/>.</summary>
    private void Pick(Ui ui, string label, string item)
    {
        // The select stays disabled until its entries have loaded.
        ui.Dialogs.WaitForAssertion(() =>
        {
            var select = ui.Dialogs.FindAll(".mud-select").First(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true);
            Assert.Null(select.QuerySelector("input[disabled]"));
            select.QuerySelector(".mud-input-control")!.MouseDown();
        }, Wait);
        _popovers.WaitForAssertion(() => _popovers.FindAll(".mud-list-item").First(i => i.TextContent.Trim().StartsWith(item)).Click(), Wait);
    }

    private static async Task<IEnumerable<string>> LabelsAsync(JalsaLixApi api)
        => (await api.GetLabelsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Select(l => l.label_name);

    private static async Task<List<SecProfile_Api>> ProfilesAsync(JalsaLixApi api)
        => (await api.GetSecProfilesAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items;

    private static async Task<List<Department_Api>> DepartmentsAsync(JalsaLixApi api)
        => (await api.GetDepartmentsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items;

    [Fact]
    public async Task Label_dialog_creates_a_label_in_its_report_group_and_renames_one()
    {
        await using var ui = await ManagerUiAsync();
        var name = NewName();
        // The labels page opens it with the group picked.
        var shown = await Show(ui, new DialogParameters<LabelEditDialog> { { x => x.Label, new Label_Api { label_group_id = Sauces } } });
        Type(ui, "Name", name);
        ui.Click("Create");
        Assert.False((await Closed(ui, shown)).Canceled);
        var made = (await ui.Api.GetLabelsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Single(l => l.label_name == name);
        Assert.Equal(Sauces, made.label_group_id);

        var renamed = NewName();
        shown = await Show(ui, new DialogParameters<LabelEditDialog> { { x => x.Label, made } });
        Type(ui, "Name", renamed);
        ui.Click("Save");
        Assert.False((await Closed(ui, shown)).Canceled);
        var names = await LabelsAsync(ui.Api);
        Assert.Contains(renamed, names);
        Assert.DoesNotContain(name, names);
    }
    [Fact]
    public async Task Sec_profile_dialogs_create_a_profile_and_delete_it_moving_what_it_held()
    {
        await using var ui = await ManagerUiAsync();
        var name = NewName();
        var shown = await Show<SecProfileEditDialog>(ui);
        Type(ui, "Level", "15");
        Type(ui, "Name", name);
        ui.Click("Create");
        Assert.False((await Closed(ui, shown)).Canceled);
        var made = (await ProfilesAsync(ui.Api)).Single(p => p.secprofile_name == name);
        Assert.Equal(15, made.secprofile_display_weight);
        // A discount only this profile's people may give.
        var discount = new Discount_Api { discount_name = NewName(), discount_is_active = true, discount_secprofile_id = made.secprofile_id };
        discount = (await ui.Api.CreateDiscountAsync(discount)).Value!.Item!;

        shown = await Show(ui, new DialogParameters<SecProfileMoveUsersDialog> { { x => x.Profile, made } });
        Pick(ui, "Move the employees to", "Supervisor");
        ui.Click("Move employees & delete");
        Assert.False((await Closed(ui, shown)).Canceled);
        Assert.DoesNotContain(await ProfilesAsync(ui.Api), p => p.secprofile_id == made.secprofile_id);
        var moved = (await ui.Api.GetDiscountsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Single(d => d.discount_id == discount.discount_id);
        Assert.Equal(Guid.Parse("00000000-0000-0000-0001-000000000003"), moved.discount_secprofile_id);
    }

    [Fact]
    public async Task Department_dialogs_create_a_department_and_delete_it_moving_its_items()
    {
        await using var ui = await ManagerUiAsync();
        var name = NewName();
        var shown = await Show<DepartmentEditDialog>(ui);
        Type(ui, "Name", name);
        ui.Click("Create");
        Assert.False((await Closed(ui, shown)).Canceled);
        var made = (await DepartmentsAsync(ui.Api)).Single(d => d.department_name == name);
        var item = (await ui.Api.CreateArticleAsync(new Article_Api { article_name = NewName(), article_group_id = Mains, article_department_id = made.department_id })).Value!.Item!;
        made = (await DepartmentsAsync(ui.Api)).Single(d => d.department_id == made.department_id);

        shown = await Show(ui, new DialogParameters<DepartmentMoveItemsDialog> { { x => x.Department, made } });
        ui.Sees(" still has 1 item");
        Pick(ui, "Move the items to", "Food");
        ui.Click("Move items & delete");
        Assert.False((await Closed(ui, shown)).Canceled);
        Assert.DoesNotContain(await DepartmentsAsync(ui.Api), d => d.department_id == made.department_id);
        Assert.Equal(Food, (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!.article_department_id);
    }

    [Fact]
    public async Task Group_move_dialog_deletes_a_group_moving_its_items()
    {
        await using var ui = await ManagerUiAsync();
        var item = (await ui.Api.CreateArticleAsync(new Article_Api { article_name = NewName(), article_group_id = Specials, article_department_id = Food })).Value!.Item!;
        var group = (await ui.Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items.Single(g => g.group_id == Specials);
        var shown = await Show(ui, new DialogParameters<GroupMoveItemsDialog> { { x => x.Group, group } });
        Pick(ui, "Move the items to", "Mains");
        ui.Click("Move items & delete");
        Assert.False((await Closed(ui, shown)).Canceled);
        Assert.DoesNotContain((await ui.Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 500 })).Value!.Items, g => g.group_id == Specials);
        Assert.Equal(Mains, (await ui.Api.GetArticleAsync(item.article_id)).Value!.Item!.article_group_id);
    }

    /// <summary>A PLU or barcode another article holds is named as it is typed; the save would be refused.</summary>
    [Theory]
    [InlineData("PLU", "101", "PLU 101 is also on “Garlic bread”.")]
    [InlineData("Barcode", "5449000000996", "Barcode 5449000000996 is also on “Coca-Cola 330ml”.")]
    public async Task Article_dialog_names_the_article_that_holds_a_typed_code(string field, string code, string note)
    {
        await using var ui = await ManagerUiAsync();
        await Show(ui, new DialogParameters<ArticleEditDialog> { { x => x.GroupId, Mains } });
        ui.Dialogs.WaitForAssertion(() => Field(ui, field).Change(code), Wait);
        ui.Sees(note + " The POS refuses the save until one of them changes.");
    }

    [Fact]
    public async Task Customer_dialog_creates_a_customer_and_the_balance_dialog_sets_its_balance()
    {
        await using var ui = await ManagerUiAsync();
        var name = NewName();
        var shown = await ui.Run(() => CustomerEditDialog.ShowAsync(ui.Get<IDialogService>(), "New customer"));
        Type(ui, "Name", name);
        ui.Click("Create");
        Assert.False((await Closed(ui, shown)).Canceled);
        var id = Assert.Single((await ui.Api.GetOrderCustomersAsync(name)).Value!.customers).customer_id;

        var customer = (await ui.Api.GetCustomerAsync(id)).Value!.Item!;
        shown = await Show(ui, new DialogParameters<CustomerBalanceAdjustDialog> { { x => x.Customer, customer } });
        Type(ui, "New balance", "25");
        ui.Click("Adjust");
        Assert.False((await Closed(ui, shown)).Canceled);
        Assert.Equal(25m, (await ui.Api.GetCustomerAsync(id)).Value!.Item!.customer_balance);
    }

    /// <summary>A bulk change is checked first; the count it found is what the button then adjusts.</summary>
    [Fact]
    public async Task Bulk_balance_adjust_checks_the_matching_customers_before_setting_them()
    {
        await using var ui = await ManagerUiAsync();
        var tag = NewName();
        var ids = new List<Guid>();
        foreach (var n in new[] { "A ", "B " })
            ids.Add((await ui.Api.CreateCustomerAsync(new Customer_Api { customer_name = n + tag, customer_is_active = true })).Value!.Item!.customer_id);
        var shown = await Show(ui, new DialogParameters<CustomerBalanceAdjustDialog> { { x => x.Filter, new CustomerListRequest_Api { Search = tag } } });
        Type(ui, "New balance", "10");
        ui.Click("Check");
        ui.Click("Adjust 2");
        Assert.False((await Closed(ui, shown)).Canceled);
        foreach (var id in ids) Assert.Equal(10m, (await ui.Api.GetCustomerAsync(id)).Value!.Item!.customer_balance);
    }

    /// <summary>A new device config saved for a register comes back as the venue stored it; one for a register the venue lacks stays open with why.</summary>
    [Fact]
    public async Task Device_config_dialog_saves_a_registers_device_or_shows_why_not()
    {
        await using var ui = await ManagerUiAsync();
        async Task<IDialogReference> ShowFor(Guid crId) => await Show(ui, new DialogParameters<TerminalDevConfEditDialog>
        {
            { x => x.CrId, crId }, { x => x.SlotKey, "printer" }, { x => x.SlotLabel, "Receipt printer" },
            { x => x.DevConf, new TerminalDevConf_Api { can_rename = true, devconf_baudrate = 9600 } },
        });
        var shown = await ShowFor(FrontCounter);
        Type(ui, "Device", " Counter printer ");
        ui.Click("Create");
        var saved = (TerminalDevConf_Api)(await Closed(ui, shown)).Data!;
        Assert.NotEqual(Guid.Empty, saved.devconf_id);
        Assert.Equal("Counter printer", saved.devconf_name);

        shown = await ShowFor(Guid.NewGuid());
        Type(ui, "Device", "Nowhere");
        ui.Click("Create");
        ui.Sees("There is no such");
        Assert.False(shown.Result.IsCompleted);
    }
}
