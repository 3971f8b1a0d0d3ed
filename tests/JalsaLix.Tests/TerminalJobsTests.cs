using JalsaLix.Waiter.Shared.Services;
using Bunit;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Pages.Reports;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// Back Office > POS Terminals (function 95241): the page as the back office opens it, signed in
/// as the manager, its dialogs answered against the venue stand-in.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class TerminalJobsTests(VenueFixture venue)
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static string NewName() => "T" + Guid.NewGuid().ToString("N")[..8];

    private static IRenderedComponent<Terminals> Open(Ui ui)
    {
        _ = ui.Dialogs;
        return ui.Ctx.Render<Terminals>();
    }

    /// <summary>Clicks, once the page has loaded, its button labelled <paramref name="label"/> (or by aria-label) in the row that shows <paramref name="row"/>.</summary>
    private static void PageButton(IRenderedComponent<Terminals> cut, string label, string? row = null) => cut.WaitForAssertion(() =>
    {
        var within = row is null ? cut.FindAll("button") : cut.FindAll("tr").Single(r => r.TextContent.Contains(row)).QuerySelectorAll("button");
        var button = within.First(b => b.TextContent.Trim() == label || b.GetAttribute("aria-label") == label);
        Assert.False(button.HasAttribute("disabled"));
        button.Click();
    }, Wait);

    private static AngleSharp.Dom.IElement Field(Ui ui, string label)
        => ui.Dialogs.FindAll(".mud-input-control").Last(c => c.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true).QuerySelector("input")!;

    /// <summary>The last button so labelled, once it is enabled: a confirmation opens above the dialog that asked for it.</summary>
    private static void Click(Ui ui, string label) => ui.Dialogs.WaitForAssertion(() =>
    {
        var button = ui.Dialogs.FindAll("button").Last(b => b.TextContent.Trim() == label);
        Assert.False(button.HasAttribute("disabled"));
        button.Click();
    }, Wait);

    private string Code(Ui ui)
    {
        ui.Dialogs.WaitForAssertion(() => Assert.Matches("^[0-9]{6}$", ui.Dialogs.Find(".pd-code").TextContent.Trim()), Wait);
        return ui.Dialogs.Find(".pd-code").TextContent.Trim();
    }

    private Task<ApiResult<TillPairResponse_Api>> PairAsync(string code, string host, string kind)
        => venue.NewApi().PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api
        {
            code = code, secret = Guid.NewGuid().ToString("N"), host_name = host, device_kind = kind,
        });

    /// <summary>A terminal of the venue's, numbered after the others.</summary>
    private static async Task<Terminal_Api> MadeAsync(JalsaLixApi api, string name)
    {
        var nr = (await api.GetTerminalsAsync(new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true })).Value!.Items.Max(t => t.terminal_nr) + 1;
        return (await api.CreateTerminalAsync(new Terminal_Api { terminal_nr = nr, terminal_descr = name, terminal_is_active = true })).Value!.Item!;
    }

    private async Task<Terminal_Api?> AtVenueAsync(JalsaLixApi api, Func<Terminal_Api, bool> which)
        => (await api.GetTerminalsAsync(new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true })).Value!.Items.SingleOrDefault(which);

    /// <summary>
    /// New: a number in use is refused in the dialog; the till made then gets a code from its row's
    /// Pair a till, the till PC that types it is paired, and the row shows that PC.
    /// </summary>
    [Fact]
    public async Task New_till_is_paired_with_the_code_its_row_makes()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var name = NewName();
        var cut = Open(ui);
        PageButton(cut, "New");
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Description").Input(name), Wait);
        var nr = Field(ui, "Number").GetAttribute("value")!;
        Field(ui, "Number").Change("1");
        Click(ui, "Create");
        ui.Sees("Number 1 is already used by another terminal.");
        Field(ui, "Number").Change(nr);
        Click(ui, "Create");

        PageButton(cut, "Pair a till", name);
        Click(ui, "Create code");
        ui.Sees("No device has used POS #" + nr + " yet.");
        Click(ui, "Create code");
        var paired = await PairAsync(Code(ui), "BAR-PC", "till");
        Assert.Equal("POS #" + nr, paired.Value!.cr_title);
        Click(ui, "Done");
        cut.WaitForAssertion(() => Assert.Contains("BAR-PC", cut.FindAll("tr").Single(r => r.TextContent.Contains(name)).TextContent), Wait);
    }

    /// <summary>Pair a device makes a new tablet terminal and its code; a tablet pairs with it and its row unpairs it.</summary>
    [Fact]
    public async Task Pair_a_device_makes_a_tablet_a_tablet_pairs_with_and_its_row_unpairs()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var cut = Open(ui);
        PageButton(cut, "Pair a device");
        Click(ui, "Create code");
        var title = (await PairAsync(Code(ui), "FLOOR-TAB", "tablet")).Value!.cr_title;
        Assert.StartsWith("Tablet #", title);
        Click(ui, "Done");
        Assert.Contains(title + " added.", ui.Snacks);

        PageButton(cut, "Unpair", "FLOOR-TAB");
        Click(ui, "Unpair");
        cut.WaitForAssertion(() => Assert.Contains(title + " is unpaired.", ui.Snacks), Wait);
        Assert.False((await AtVenueAsync(ui.Api, t => t.terminal_hostname == "FLOOR-TAB"))!.terminal_till_paired);
    }

    /// <summary>A row opens its terminal: switched off it stays listed and its Pair a till says why no code is made; then it is deleted.</summary>
    [Fact]
    public async Task A_terminal_is_switched_off_and_deleted_from_its_row()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var name = NewName();
        var made = await MadeAsync(ui.Api, name);
        var cut = Open(ui);
        cut.WaitForAssertion(() => cut.FindAll("tr").Single(r => r.TextContent.Contains(name)).Click(), Wait);
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("input[type=checkbox]").Change(false), Wait);
        Click(ui, "Save");
        cut.WaitForAssertion(() => Assert.Contains("Terminal saved.", ui.Snacks), Wait);
        Assert.False((await AtVenueAsync(ui.Api, t => t.terminal_id == made.terminal_id))!.terminal_is_active);
        PageButton(cut, "Pair a till", name);
        Click(ui, "Create code");
        ui.Sees($"Pair POS #{made.terminal_nr}?");
        Click(ui, "Create code");
        ui.Sees($"POS #{made.terminal_nr} is switched off: switch it on first.");
        Click(ui, "Cancel");

        PageButton(cut, "Delete", name);
        Click(ui, "Delete");
        cut.WaitForAssertion(() => Assert.DoesNotContain(name, cut.Markup), Wait);
        Assert.Null(await AtVenueAsync(ui.Api, t => t.terminal_id == made.terminal_id));
    }

    /// <summary>
    /// A row's device settings save its printer at the venue (and say why not once another manager
    /// deleted the terminal); its licence refuses the key pasted, as this venue holds none.
    /// </summary>
    [Fact]
    public async Task A_rows_printer_is_saved_and_its_licence_key_refused()
    {
        await using var ui = await Ui.ManagerAsync(venue);
        var name = NewName();
        var made = await MadeAsync(ui.Api, name);
        var cut = Open(ui);
        PageButton(cut, "Licence", name);
        ui.Sees("No licence set");
        ui.Dialogs.WaitForAssertion(() => ui.Dialogs.Find("textarea").Change("AAAA"), Wait);
        Click(ui, "Apply");
        ui.Sees("the key was not accepted");
        Click(ui, "Close");

        PageButton(cut, "Device settings", name);
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Device").Input("Bar printer"), Wait);
        Click(ui, "Create");
        cut.WaitForAssertion(() => Assert.Contains("Device settings saved.", ui.Snacks), Wait);

        Assert.True((await ui.Api.DeleteTerminalAsync(made.terminal_id)).Success);
        PageButton(cut, "Device settings", name);
        ui.Dialogs.WaitForAssertion(() => Field(ui, "Device").Input("Bar printer"), Wait);
        Click(ui, "Create");
        ui.Sees("There is no such terminal.");
    }

    /// <summary>A till PC that a tablet's pairing link turns into a tablet keeps the tablet's key (here without Windows' DPAPI).</summary>
    [Fact]
    public async Task A_till_pc_paired_by_a_tablets_link_keeps_the_tablets_key()
    {
        var store = new JalsaLix.Waiter.App.WindowsTabletStore(Directory.CreateTempSubdirectory("tablet").FullName);
        await store.SaveAsync(new TabletConfig { ServiceBase = venue.BaseUrl, CrId = Guid.NewGuid(), CrNr = 4, Secret = "s3cret" });
        Assert.Equal("s3cret", (await store.LoadAsync())!.Secret);
    }
}
