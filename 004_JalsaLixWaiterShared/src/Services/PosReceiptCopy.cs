using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Reprint a past receipt (PrintReceiptCopy).
///
/// "Last" is the newest FINISHED purchase: sort=receipt_finalized desc over
/// finished purchases.
///
/// The tap needs no open order (Guid.Empty as the handoff), and the shared tap
/// gate decides whether the op may run.
/// </summary>
public static class PosReceiptCopy
{
    private const string Title = "Receipt copy";

    /// <summary>
    /// arg1: "last" for the newest finished purchase; anything else (including ""
    /// from a bare tile) opens the receipt picker.
    /// </summary>
    public static async Task RunAsync(
        IDialogService dialogs, ITillShell till, JalsaLixApi api, PosOpRunner runner,
        ISnackbar snackbar, string arg1)
    {
        // the shared tap gate. Past-receipt op, so no open order and Guid.Empty
        // as the handoff.
        var tap = await PosTapGate.AskAsync(api, Guid.Empty,
            new OrderOpCommand_Api { Op = "PrintReceiptCopy", PrintReceiptCopy = new PrintReceiptCopyArgs_Api() });
        // A refused tap ends here; its notice, if any, is shown as a dialog, error or not as the
        // gate says.
        if (!tap.Go) { if (tap.Notice is { } tn) await PosDialogs.InfoAsync(dialogs, till, Title, tn, tap.NoticeIsError); return; }
        // A notice on a tap that may go is only informational, so it becomes a toast rather than a
        // dialog.
        if (tap.Notice is { } peerInfo) snackbar.Add(peerInfo, Severity.Info);

        Guid receiptId;
        // "last" is matched case-insensitively but not trimmed here, so " last" opens the picker.
        if (string.Equals(arg1, "last", StringComparison.OrdinalIgnoreCase))
        {
            // PageSize 1 with receipt_finalized descending returns only the newest finished
            // purchase.
            var last = await api.GetReceiptsAsync(new ReceiptListRequest_Api
            {
                SortBy = "receipt_finalized",
                SortDesc = true,
                PageIndex = 0,
                PageSize = 1,
                FinishedOnly = true,
                PurchasesOnly = true,
            });
            // A failed call and an empty page get the same message; the API error text is not
            // shown.
            var item = last.Success ? last.Value?.Items?.FirstOrDefault() : null;
            if (item is null) { await PosDialogs.InfoAsync(dialogs, till, Title, "Unable to get the last finished purchase.", isError: true); return; }
            receiptId = item.receipt_id;
        }
        else
        {
            // the standard receipt search over all receipt types, with the confirm
            // button labelled "Print copy"; anything but a receipt pick is silence.
            var picked = await (await dialogs.ShowAsync<PosReceiptSearchDialog>(Title, new DialogParameters<PosReceiptSearchDialog>
            {
                { x => x.AllReceiptTypes, true },
                { x => x.ActionLabel, "Print copy" },
                { x => x.ActionIcon, "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>" },
            }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
            // Only a Guid returned by an uncancelled dialog counts as a pick; any other close ends
            // the op silently.
            if (picked is { Canceled: false, Data: Guid chosen })
                receiptId = chosen;
            else
                return;
        }

        // The key is built from the receipt id alone, so a repeat tap for the same receipt is the
        // same create, which is what lets the timeout text promise no double print.
        var result = await runner.RunCreateAsync("PrintReceiptCopy", $"ReceiptCopy:{receiptId:N}",
            (opId, ct) => api.PrintReceiptCopyAsync(receiptId, opId, ct, tap.Approval),
            default, "No answer from the POS — tap again: it won't print the copy twice.");
        // A create that did not land is reported only when the runner gives a notice; otherwise it
        // ends silently.
        if (!result.Landed)
        {
            if (result.Notice is { } n)
                await PosDialogs.InfoAsync(dialogs, till, Title, n.Text, n.Severity == Severity.Error);
            return;
        }

        var number = result.Envelope?.Order?.order_number;
        // An empty or missing order number falls back to "the receipt" rather than an empty "#".
        var which = number is { Length: > 0 } ? $"receipt #{number}" : "the receipt";
        snackbar.Add($"Copy of {which} sent to the printer.", Severity.Info);
        // Not awaited, so the pad is free at once; the outcome arrives later as a toast.
        _ = ReportOutcomeAsync(api, snackbar, receiptId, result.OpId);
    }

    /// <summary>
    /// Fire-and-forget outcome toast: polls the receipt's print jobs for the job
    /// this tap queued (op_id) until it settles. A failure is said aloud; a queue
    /// that won't drain is shown as queued. Never blocks the pad.
    /// </summary>
    private static async Task ReportOutcomeAsync(
        JalsaLixApi api, ISnackbar snackbar, Guid receiptId, Guid opId)
    {
        try
        {
            string? since = null;
            // The poll budget depends on both the attempt count and the waiting_at seen so far.
            for (int attempt = 0; PrintVerdictPoll.More(attempt, since); attempt++)
            {
                await Task.Delay(PrintVerdictPoll.DelayMs(attempt));
                var r = await api.GetPrintJobsAsync(receiptId, opId);
                // A failed poll ends reporting quietly; the "sent" toast already stands.
                if (!r.Success || r.Value is null) return; // quiet: not the tile's promise
                since = r.Value.waiting_at;
                var jobs = r.Value.jobs ?? [];
                // Any job with status 3 or above counts as failed and wins over jobs still
                // pending.
                var failed = jobs.FirstOrDefault(j => j.status >= 3);
                if (failed is not null)
                { snackbar.Add(string.IsNullOrWhiteSpace(failed.last_error) ? "The receipt copy could not be printed." : $"Could not print the copy: {failed.last_error}", Severity.Error); return; }
                // Printed only when at least one job exists and every job is at status 2; an empty
                // list keeps polling.
                if (jobs.Count > 0 && jobs.All(j => j.status == 2))
                { snackbar.Add("Receipt copy printed.", Severity.Success); return; }
            }
            // The loop ran out without a verdict; the queued note is shown only if the server gave
            // a waiting time.
            if (!string.IsNullOrWhiteSpace(since))
                snackbar.Add(PrintVerdictPoll.Queued("The receipt copy is", since), Severity.Info);
        }
        catch { /* best effort */ }
    }
}
