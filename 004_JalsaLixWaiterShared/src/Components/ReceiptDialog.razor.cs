using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// One receipt, read only: its slip as printed, its labelled facts, items, payments, kitchen
/// tickets, activity log, delivery messages and print jobs, one tab each where there is any.
/// A kitchen ticket, delivery message or print job opens its own dialog. The receipt is printed
/// again, re-sent to the kitchen or invoiced from here, as the back office prints it.
/// </summary>
public partial class ReceiptDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Parameter] public Guid ReceiptId { get; set; }
    /// <summary>Shown while the receipt loads and when the reply names none.</summary>
    [Parameter] public string? ReceiptNumber { get; set; }

    private ReceiptDetailsResponse_Api? _receipt;
    private string? _error;
    private bool _loading = true;
    private bool _printing;

    /// <summary>The back office's prints of one receipt.</summary>
    private static readonly BoReceiptPrint.Kind[] Prints = [BoReceiptPrint.Kind.Copy, BoReceiptPrint.Kind.KitchenResend, BoReceiptPrint.Kind.Invoice];

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        _loading = true;
        _error = null;
        try
        {
            var r = await Api.GetReceiptDetailsAsync(ReceiptId);
            if (r.Success && r.Value is { IsError: false } receipt) _receipt = receipt;
            else _error = r.Value?.Message ?? r.Error ?? "Couldn't read the receipt.";
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private string Number => string.IsNullOrWhiteSpace(_receipt?.receipt_number) ? ReceiptNumber ?? "" : _receipt!.receipt_number;

    /// <summary>The sales receipt when there is one, else the guest check.</summary>
    private string? Slip => string.IsNullOrWhiteSpace(_receipt?.sales_receipt_text) ? _receipt?.guest_check_text : _receipt!.sales_receipt_text;

    private static string Money(decimal? v) => v?.ToString("N2") ?? "";
    private static string Qty(decimal? v) => v?.ToString("0.###") ?? "";

    /// <summary>Modifier lines sit under their item, indented.</summary>
    private static string ItemName(ReceiptDetailItem_Api i)
        => string.IsNullOrWhiteSpace(i.parent_name) ? i.name : "\u00A0\u00A0\u00A0" + i.name;

    private static string Discount(ReceiptDetailItem_Api i)
        => i.discount_brutto is not { } d || d == 0 ? ""
            : string.Join(" ", new[] { i.discount_name, d.ToString("N2") }.Where(x => !string.IsNullOrWhiteSpace(x)));

    private Task OpenTicketAsync(KTicket_Api t) => Dialog.ShowAsync<KTicketDialog>($"Kitchen ticket {t.ticket_number}",
        new DialogParameters<KTicketDialog> { { x => x.TicketId, t.ticket_id } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true });

    private Task OpenOutOrderAsync(OutOrder_Api o) => Dialog.ShowAsync<OutOrderDialog>(o.out_msgname ?? o.out_type_name ?? "Delivery message",
        new DialogParameters<OutOrderDialog> { { x => x.OutOrderId, o.out_id } },
        new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });

    /// <summary>Prints the receipt the back office's way (a manager's PIN where the POS asks for
    /// one), says how it went and reads the receipt again, so its new print jobs show.</summary>
    private async Task PrintAsync(BoReceiptPrint.Kind kind)
    {
        _printing = true;
        var outcome = await BoReceiptPrint.RunAsync(Api, Dialog, kind, [new(ReceiptId, Number)]);
        _printing = false;
        if (outcome is null) return;
        Snackbar.Add(BoReceiptPrint.Summary(kind, outcome), outcome.Failed > 0 || outcome.Cancelled ? Severity.Warning : Severity.Success);
        if (kind != BoReceiptPrint.Kind.Invoice) await LoadAsync();
    }

    private Task OpenJobAsync(PrintJob_Api job)
        => PrintJobPreviewDialog.CanOpen(job, Session) ? PrintJobPreviewDialog.OpenAsync(Dialog, job) : Task.CompletedTask;
}
