/*
 * Lists the orders rung in on one cashup and opens any of them as a receipt. OnInitializedAsync
 * makes one request through TillGate.WithManagerPinAsync, sending the gate's PIN or else the Pin
 * parameter. It then fills either _orders or _error, and cancelling the PIN prompt closes the
 * dialog. Rendering reads _loading, _error and _orders to choose a spinner, an error note, an
 * empty note or the list. Each list row opens ReceiptDialog on top of this dialog.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// The orders rung in on a cashup.
/// </summary>
public class PosCashupOrdersDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ITillShell Till { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Passed unchanged, together with Context, to GetCashupOrdersAsync.
    /// </summary>
    [Parameter] public Guid CashupId { get; set; }

    /// <summary>
    /// "history" (the default) to view, "reprint" when opened for a
    /// reprint.
    /// </summary>
    [Parameter] public string Context { get; set; } = "history";

    [Parameter] public string? Pin { get; set; }

    /// <summary>
    /// Starts empty so rendering never sees null, and stays empty when the load fails.
    /// </summary>
    private CashupOrderRow_Api[] _orders = [];
    private bool _loading = true;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        // Any PIN the gate returns is not stored; this class makes no further API requests that
        // would need it.
        TillGate.Outcome<CashupOrdersResponse_Api> outcome = await TillGate.WithManagerPinAsync(
            DialogService,
            Till,
            pin => Api.GetCashupOrdersAsync(CashupId, Context, pin ?? Pin),
            r => r.IsError,
            r => r.code,
            r => r.Message);
        _loading = false;

        if (outcome.Cancelled)
        {
            MudDialog.Close();
            return;
        }

        ApiResult<CashupOrdersResponse_Api> result = outcome.Result;
        // A 404 is read as a till without this endpoint. A successful body that is not flagged as
        // an error but has null orders gives the empty list.
        if (result.HttpStatus == 404)
            _error = "This needs a POS update at this site.";
        else if (result is { Success: true, Value: { } value } && !value.IsError)
            _orders = value.orders ?? [];
        else
            _error = result.Value?.Message ?? ApiErrorText.Friendly(result.Error);
    }

    private async Task Open(CashupOrderRow_Api row)
    {
        // Awaits only the receipt dialog being shown, not its result, so this list stays open
        // underneath; e.g. order number 57 gives the title "Order #57".
        await DialogService.ShowAsync<ReceiptDialog>(
            $"Order #{row.number}",
            new DialogParameters<ReceiptDialog>
            {
                { x => x.ReceiptId, row.receipt_id },
                { x => x.ReceiptNumber, row.number },
            },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals running 0 to 37 across the class; new frames need
        // unused numbers that keep increasing within each method.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(32, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder b)
    {
        // The states are checked in this order: spinner, error, empty note, list. Each early
        // return skips everything after it.
        if (_loading)
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "d-flex justify-center pa-4");
            b.OpenComponent<MudProgressCircular>(4);
            b.AddComponentParameter(5, "Indeterminate", true);
            b.AddComponentParameter(6, "Size", Size.Small);
            b.CloseComponent();
            b.CloseElement();
            return;
        }

        if (_error is not null)
        {
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "temp-note temp-note--red");
            b.AddContent(9, _error);
            b.CloseElement();
            return;
        }

        if (_orders.Length == 0)
        {
            b.AddMarkupContent(10, "<div class=\"temp-note\">No orders.</div>");
            return;
        }

        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "b5-list");
        // Rows are never disabled, because opening a receipt changes no state in this dialog.
        foreach (CashupOrderRow_Api row in _orders)
        {
            b.OpenElement(13, "button");
            b.AddAttribute(14, "type", "button");
            b.AddAttribute(15, "class", "b5-item");
            b.AddAttribute(16, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(row)));

            b.OpenElement(17, "span");
            b.AddAttribute(18, "class", "b5-item-main");
            b.AddContent(19, "#");
            b.AddContent(20, row.number);
            b.AddMarkupContent(21, " · ");
            // The total keeps its sign and shows two decimals with group separators, e.g. 1234.5
            // becomes 1,234.50 under a culture that uses commas. The table part is left out when
            // blank.
            b.AddContent(22, row.total.ToString("N2"));
            b.AddContent(23, string.IsNullOrWhiteSpace(row.table) ? "" : " · " + row.table);
            b.CloseElement();

            b.AddMarkupContent(24, " ");

            b.OpenElement(25, "span");
            b.AddAttribute(26, "class", "b5-item-sub");
            b.AddContent(27, row.type_name);
            b.AddMarkupContent(28, " · ");
            b.AddContent(29, row.status_name);
            b.AddContent(30, string.IsNullOrWhiteSpace(row.owner) ? "" : " · " + row.owner);
            // The finalized time is passed to VenueTime.Fmt as it stands; when it is null this
            // part is left out.
            b.AddContent(31, row.finalized.HasValue
                ? " · " + VenueTime.Fmt(row.finalized, "dd MMM HH:mm", "")
                : "");
            b.CloseElement();

            b.CloseElement();
        }
        b.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder b)
    {
        // The only action; it closes the dialog with no result.
        b.OpenElement(33, "button");
        b.AddAttribute(34, "type", "button");
        b.AddAttribute(35, "class", "tkey tkey--red tce-cancel");
        b.AddAttribute(36, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
        b.AddContent(37, "CLOSE");
        b.CloseElement();
    }
}
