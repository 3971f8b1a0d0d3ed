/*
 * Shows a dialog where the user picks a report button, and PickAsync returns the choice or null.
 * On start it loads report sets from the API and rebuilds the grouped catalog. If that load fails,
 * the catalog built from null stays in place. After the first render, a JS check switches the
 * dialog to full screen on phones. A row pick closes the sheet with a clone of that entry's
 * button, and "more options" passes through a button made in ReportButtonDialog.
 */
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using ReportCatalog = JalsaLix.Waiter.Shared.Services.ReportCatalog;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

public partial class AddReportSheet : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    private string? _query;
    /// <summary>
    /// Filled before the API call so the sheet has groups to show while loading, or if the load
    /// fails.
    /// </summary>
    private IReadOnlyList<ReportCatalog.Group> _groups = ReportCatalog.Build(null);
    private bool _loadingSets = true;

    public static DialogOptions Options => new()
    {
        CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true,
    };

    /// <summary>
    /// Gives null both when the sheet is cancelled and when its data isn't a ReportButton.
    /// </summary>
    public static async Task<ReportButton?> PickAsync(IDialogService dialog)
    {
        var dlg    = await dialog.ShowAsync<AddReportSheet>("Add a report", Options);
        var result = await dlg.Result;
        return result is { Canceled: false }
            ? result.Data as ReportButton
            : null;
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var result = await Api.GetReportSetsAsync();
            // Groups are replaced only when the call succeeds, the payload is not an error and
            // Items is non-null.
            if (result.Success && result.Value is { IsError: false, Items: { } sets })
            {
                _groups = ReportCatalog.Build(sets);
            }
        }
        catch
        {
        }
        finally
        {
            // In finally so the loading state clears even when the call throws.
            _loadingSets = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render runs this, so the module import and option change happen once.
        if (!firstRender) return;
        try
        {
            await using var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/editDialog.js");
            if (await module.InvokeAsync<bool>("isPhone"))
                await MudDialog.SetOptionsAsync(Options with { FullScreen = true });
        }
        catch
        {
            // the sheet still works at full width
        }
    }

    // --------------------------------------------------------------- actions

    void Pick(ReportCatalog.Entry entry)
        => MudDialog.Close(DialogResult.Ok(entry.Button.Clone()));

    /// <summary>
    /// Enter or Space on a focused row picks it, like a click.
    /// </summary>
    void OnRowKey(KeyboardEventArgs e, ReportCatalog.Entry entry)
    {
        if (e.Key is "Enter" or " ") Pick(entry);
    }

    private async Task MoreOptionsAsync()
    {
        var dlg    = await Dialog.ShowAsync<ReportButtonDialog>(
            "New button",
            new DialogParameters<ReportButtonDialog> { { x => x.Button, new ReportButton() } },
            Options);
        var result = await dlg.Result;

        // A custom button closes this sheet with the same Ok result as a catalog pick, so
        // PickAsync's caller handles both alike.
        if (result is { Canceled: false } && result.Data is ReportButton custom)
        {
            MudDialog.Close(DialogResult.Ok(custom));
        }
    }
}
