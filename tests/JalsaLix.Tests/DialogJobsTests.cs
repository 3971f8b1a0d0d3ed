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
    private static readonly Guid Mains = Guid.Parse("00000000-0000-0000-0004-000000000002");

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

    [Fact]
    public async Task Report_set_dialog_creates_a_set_visible_from_a_profile_up()
    {
        await using var ui = await ManagerUiAsync();
        var name = NewName();
        var shown = await Show<ReportSetEditDialog>(ui);
        Type(ui, "Name", name);
        Pick(ui, "Visible for", "Supervisor");
        ui.Click("Create");
        Assert.False((await Closed(ui, shown)).Canceled);
        var set = (await ui.Api.GetReportSetsAsync()).Value!.Items.Single(s => s.reportset_name == name);
        Assert.Equal(Guid.Parse("00000000-0000-0000-0001-000000000003"), set.reportset_secprofile_id);
    }
}
