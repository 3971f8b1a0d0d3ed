using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// What a bulk item operation reports back, the same for all of them: a snackbar when all went
/// through, otherwise a dialog with how many were changed and the first failures.
/// </summary>
public static class BulkReport
{
    // How many failures the dialog lists before summarising the rest.
    private const int Cap = 10;

    public static async Task ShowAsync(
        IDialogService dialog,
        ISnackbar snackbar,
        ArticleBulkResult_Api done,
        string noun)
    {
        // Pluralises by appending "s" to the noun, e.g. 1 item has / 3 items have been changed.
        var head = $"{done.changed} {noun}{(done.changed == 1 ? " has" : "s have")} been changed";
        // A null failure list counts as no failures, giving only the success snackbar.
        if (done.failed is not { Count: > 0 })
        {
            snackbar.Add(head + ".", Severity.Success);
            return;
        }

        // Each failure is HTML-encoded because the dialog body is raw markup joined with <br/>.
        var body =
            string.Join("<br/>", done.failed.Take(Cap).Select(f =>
                System.Net.WebUtility.HtmlEncode(f)))
            + (done.failed.Count > Cap ? $"<br/>... and {done.failed.Count - Cap} more" : "");
        await dialog.ShowMessageBoxAsync(
            "Some " + noun + "s were not changed",
            (MarkupString)$"{System.Net.WebUtility.HtmlEncode(head)}, {done.failed.Count} failed:<br/><br/>{body}",
            yesText: "OK");
    }
}
