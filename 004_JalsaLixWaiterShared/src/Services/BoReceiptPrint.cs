using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Backoffice receipt printing for the table recall.
///
/// * YES/NO confirmation only for a multi-select.
/// * Copy, Kitchen Re-Send and Zapper Confirmation print one at a
///   time, looping per receipt; a failure is reported and the loop carries
///   on with the remaining rows.
/// * When the POS asks for a permission override, the Till Manager PIN pad
///   is mounted through PosDialogs and the entered PIN is sent with the
///   retry.
/// * Invoice opens the invoice dialog per receipt and awaits it
///   before the next, asking whether to continue before each further one.
/// </summary>
public static class BoReceiptPrint
{
    public enum Kind { Copy, Invoice, KitchenResend, Zapper }

    /// <summary>
    /// Zapper and any other value fall into the last arm.
    /// </summary>
    public static string Label(Kind kind) => kind switch
    {
        Kind.Copy          => "Receipt copy",
        Kind.Invoice       => "Invoice",
        Kind.KitchenResend => "Kitchen re-send",
        _                  => "Zapper confirmation",
    };

    // Material icon markup for the slot's <svg> body. They are pure
    // constants, never per-receipt data.
    public static string Icon(Kind kind) => kind switch
    {
        Kind.Copy          => "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>",
        Kind.Invoice       => "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M14,2H6C4.9,2,4.01,2.9,4.01,4L4,20c0,1.1,0.89,2,1.99,2H18c1.1,0,2-0.9,2-2V8L14,2z M15,12h-4v1h3c0.55,0,1,0.45,1,1v3 c0,0.55-0.45,1-1,1h-1v1h-2v-1H9v-2h4v-1h-3c-0.55,0-1-0.45-1-1v-3c0-0.55,0.45-1,1-1h1V9h2v1h2V12z M13,8V3.5L17.5,8H13z\"/></g>",
        Kind.KitchenResend => "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M6.4,7C6.06,7.55,6,7.97,6,8.38C6,9.15,7,11,7,12c0,0.95-0.4,1.5-0.4,1.5H5.1c0,0,0.4-0.55,0.4-1.5c0-1-1-2.85-1-3.62 C4.5,7.97,4.56,7.55,4.9,7H6.4z M11.4,7C11.06,7.55,11,7.97,11,8.38C11,9.15,12,11,12,12c0,0.95-0.4,1.5-0.4,1.5h1.5 c0,0,0.4-0.55,0.4-1.5c0-1-1-2.85-1-3.62c0-0.41,0.06-0.83,0.4-1.38H11.4z M8.15,7c-0.34,0.55-0.4,0.97-0.4,1.38 c0,0.77,1,2.63,1,3.62c0,0.95-0.4,1.5-0.4,1.5h1.5c0,0,0.4-0.55,0.4-1.5c0-1-1-2.85-1-3.62c0-0.41,0.06-0.83,0.4-1.38H8.15z M21.47,6.5c0,0,0.13-1.06,0.13-1.5c0-1.65-1.35-3-3-3c-1.54,0-2.81,1.16-2.98,2.65L14.53,15H4.01c-0.6,0-1.09,0.53-1,1.13 C3.53,19.46,6.39,22,9.75,22c3.48,0,6.34-2.73,6.71-6.23l1.15-10.87C17.66,4.39,18.08,4,18.6,4c0.55,0,1,0.45,1,1 c0,0.3-0.1,1.25-0.1,1.25L21.47,6.5z\"/>",
        _                  => "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M3,11h8V3H3V11z M5,5h4v4H5V5z\"/><path d=\"M3,21h8v-8H3V21z M5,15h4v4H5V15z\"/><path d=\"M13,3v8h8V3H13z M19,9h-4V5h4V9z\"/><rect height=\"2\" width=\"2\" x=\"19\" y=\"19\"/><rect height=\"2\" width=\"2\" x=\"13\" y=\"13\"/><rect height=\"2\" width=\"2\" x=\"15\" y=\"15\"/><rect height=\"2\" width=\"2\" x=\"13\" y=\"17\"/><rect height=\"2\" width=\"2\" x=\"15\" y=\"19\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"17\"/><rect height=\"2\" width=\"2\" x=\"17\" y=\"13\"/><rect height=\"2\" width=\"2\" x=\"19\" y=\"15\"/></g></g>",
    };

    /// <summary>
    /// Number may be null or blank; Name and the invoice title then fall back.
    /// </summary>
    public sealed record Target(Guid Id, string? Number);

    /// <summary>Result of a run. <paramref name="Cancelled"/> is the
    /// user stopping the run part-way, by dismissing the PIN pad or
    /// declining to continue with the next invoice.</summary>
    public sealed record Outcome(int Printed, IReadOnlyList<string> Failures, bool Cancelled)
    {
        /// <summary>
        /// Failures holds one entry per failed receipt, so its count is the failure total.
        /// </summary>
        public int Failed => Failures.Count;
    }

    // How many times the PIN pad is offered during one run.
    private const int MaxPinPrompts = 3;

    /// <summary>
    /// n is the selection size; RunAsync only shows this text when n is more than one.
    /// </summary>
    public static string ConfirmText(Kind kind, int n) => kind switch
    {
        Kind.Copy          => $"Are you sure you want to Print Copy of each {n} selected receipts?",
        Kind.Invoice       => $"Are you sure you want to Print Invoice of each {n} selected receipts?",
        Kind.KitchenResend => $"Are you sure you want to Kitchen Re-Send of each {n} selected orders?",
        _                  => $"Are you sure you want to Print the Zapper Payment Confirmation of each {n} selected receipts?",
    };

    public static string Summary(Kind kind, Outcome o)
    {
        string what = kind switch
        {
            Kind.Copy          => o.Printed == 1 ? "receipt copy printed" : "receipt copies printed",
            Kind.KitchenResend => o.Printed == 1 ? "order re-sent to the kitchen" : "orders re-sent to the kitchen",
            Kind.Zapper        => o.Printed == 1 ? "Zapper payment confirmation printed" : "Zapper payment confirmations printed",
            _                  => o.Printed == 1 ? "invoice opened" : "invoices opened",
        };
        var s = $"{o.Printed} {what}";
        // Only the first ten failures are listed, then the rest are counted, e.g. 13 failures show
        // ten and " (+3 more)".
        if (o.Failed > 0)
            s += $", {o.Failed} failed: " + string.Join("; ", o.Failures.Take(10))
                + (o.Failed > 10 ? $" (+{o.Failed - 10} more)" : "");
        // Example: "2 receipt copies printed, 1 failed: #1042 - denied (stopped)."
        return s + (o.Cancelled ? " (stopped)" : "") + ".";
    }

    /// <summary>
    /// Invoice falls into the last arm, but RunAsync never calls this for Invoice.
    /// </summary>
    public static string ServerAction(Kind kind) => kind switch
    {
        Kind.Copy          => "copy",
        Kind.KitchenResend => "kitchen_resend",
        _                  => "zapper_confirmation",
    };

    /// <summary>
    /// Runs the flow for <paramref name="kind"/> through <paramref name="api"/>.
    /// Returns null when the user declines the YES/NO.
    /// </summary>
    public static async Task<Outcome?> RunAsync(JalsaLixApi api, IDialogService dialogs, Kind kind,
        IReadOnlyList<Target> receipts, Action<string>? progress = null)
    {
        // YES/NO only when several receipts are selected; the PIN pad
        // comes up later only if the POS asks for it.
        if (receipts.Count == 0) return new Outcome(0, Array.Empty<string>(), false);

        // A single receipt goes straight to printing, with no YES/NO.
        if (receipts.Count > 1)
        {
            var go = await dialogs.ShowMessageBoxAsync(Label(kind), ConfirmText(kind, receipts.Count),
                yesText: "Yes", noText: null, cancelText: "Cancel");
            // Cancel or closing the box gives null or false, and both return null with nothing
            // printed.
            if (go != true) return null;
        }

        // Invoices go through dialogs, not ServerAction, so they take no PIN and never record
        // failures.
        if (kind == Kind.Invoice) return await RunInvoicesAsync(dialogs, receipts);

        var failures = new List<string>();
        int printed = 0;
        string? pin = null;
        int pinPrompts = 0;

        for (int i = 0; i < receipts.Count; i++)
        {
            var r = receipts[i];
            progress?.Invoke(kind == Kind.KitchenResend
                ? $"Kitchen Re-Sending {i + 1}/{receipts.Count}..."
                : $"Printing {i + 1}/{receipts.Count}...");
            // One operation id per receipt, reused across PIN retries, so every retry of the same
            // print carries the same id.
            var opId = Guid.NewGuid();
            for (; ; )
            {
                var g = await api.BackOfficeReceiptPrintAsync(r.Id, ServerAction(kind), opId, pin);
                // A transport failure or an empty answer is recorded for this receipt and the loop
                // moves on; it never asks for a PIN.
                if (!g.Success || g.Value is null)
                {
                    failures.Add($"{Name(r)} - {g.Error ?? "no answer from the POS"}");
                    break;
                }

                var resp = g.Value;
                // The only exit that counts a print; every other path records a failure or
                // returns.
                if (!resp.IsError) { printed++; break; }

                // Only a required PIN (or a rejected one) is worth
                // re-prompting. Anything else is reported as-is, on to the
                // next receipt.
                bool needsPin = resp.code == "PERMISSION" || resp.code == "OVERRIDE_DENIED";
                // The PIN pad is offered at most MaxPinPrompts times across the whole run, not per
                // receipt; once used up, later PERMISSION answers are recorded as failures.
                if (!needsPin || pinPrompts >= MaxPinPrompts)
                {
                    failures.Add($"{Name(r)} - {resp.Message ?? resp.code ?? "failed"}");
                    break;
                }

                pinPrompts++;
                var d = await PosDialogs.ShowTillPinPadAsync(dialogs,
                    "Manager PIN", resp.Message, "AUTHORIZE", false);
                var res = await d.Result;
                // A cancelled dialog, a null result or non-string data all count as no PIN.
                string? entered = res is { Canceled: false } ? res.Data as string : null;
                if (string.IsNullOrWhiteSpace(entered))
                {
                    failures.Add($"{Name(r)} - {resp.Message}");
                    // Dismissing the PIN pad or entering only blanks stops the whole run; receipts
                    // after this one are neither tried nor listed as failures.
                    return new Outcome(printed, failures, Cancelled: true);
                }
                // The PIN stays set for the remaining receipts, so one accepted override covers
                // the rest of the run without prompting again.
                pin = entered.Trim();
            }
        }

        // Null clears the progress text for the caller; the early cancel return skips this, so the
        // last progress message can stay shown.
        progress?.Invoke(null);
        return new Outcome(printed, failures, false);
    }

    /// <summary>
    /// One invoice per receipt, opened sequentially; each dialog is awaited
    /// before the next is offered.
    /// </summary>
    private static async Task<Outcome?> RunInvoicesAsync(IDialogService dialogs,
        IReadOnlyList<Target> receipts)
    {
        int opened = 0;
        for (int i = 0; i < receipts.Count; i++)
        {
            // No continue prompt before the first invoice, since the YES/NO in RunAsync already
            // covered the selection.
            if (i > 0)
            {
                var later = await dialogs.ShowMessageBoxAsync("Invoice",
                    $"Printing {i + 1}/{receipts.Count}... Do you want to continue?",
                    yesText: "Yes", noText: null, cancelText: "Cancel");
                // Stopping here counts only invoices already opened; the one being offered is not
                // counted.
                if (later != true) return new Outcome(opened, Array.Empty<string>(), Cancelled: true);
            }

            var r = receipts[i];
            var parameters = new DialogParameters<InvoiceDialog>
            {
                { x => x.ReceiptId, r.Id },
                { x => x.ReceiptNumber, r.Number },
            };
            var dialog = await dialogs.ShowAsync<InvoiceDialog>(
                string.IsNullOrWhiteSpace(r.Number) ? "Invoice" : "Invoice #" + r.Number,
                parameters,
                new DialogOptions
                {
                    CloseButton = true,
                    MaxWidth = MaxWidth.ExtraExtraLarge,
                    FullWidth = true,
                    CloseOnEscapeKey = true,
                });
            // Awaited whatever way the dialog closes, so each invoice counts as opened even if it
            // was only dismissed.
            await dialog.Result;
            opened++;
        }
        return new Outcome(opened, Array.Empty<string>(), false);
    }

    // The receipt number for failure messages, or the start of the id when
    // the number is missing.
    private static string Name(Target r) =>
        !string.IsNullOrWhiteSpace(r.Number) ? "#" + r.Number : r.Id.ToString("N")[..8];
}
