/*
 * Shows one order, fetched by id, as a read-only receipt inside a MudBlazor dialog, with the
 * render tree built in code rather than markup. OnInitializedAsync sets either the order with its
 * load time or an error text, and the content fragment picks what to show from those fields. While
 * both are still null, a spinner shows. The Close action cancels the dialog through the cascaded
 * instance.
 */
using System;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// "View order" — the dialog flavour of the till-familiar pulled-ticket view.
/// Shows the order's receipt, view-only (never mutates the order).
/// </summary>
public class OrderViewDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by the hosting dialog; the Close button uses it, so this is expected to be opened
    /// as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public Guid OrderId { get; set; }
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    private OrderSnapshot_Api? _order;
    private string? _error;
    private DateTime? _at;

    protected override async Task OnInitializedAsync()
    {
        var result = await Api.GetOrderAsync(OrderId);
        // A successful call can still carry no order, which falls into the error branch below.
        _order = result.Success ? result.Value?.Order : null;
        if (_order == null)
        {
            // A success without an order shows the response's message, a failure shows the
            // friendly API error text, and if either is null the fixed fallback is used.
            _error = (result.Success ? result.Value?.Message : ApiErrorText.Friendly(result.Error))
                     ?? "Could not read that order.";
        }
        else
        {
            // Stamped only when an order loaded; the caption shows it as the "as of" time.
            _at = VenueTime.Now;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so Blazor's diffing can match frames between
        // renders.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        // The error is checked first, so a failed load never falls through to the spinner.
        if (_error != null)
        {
            // Copied to a local so the nested fragment uses the value seen when this content was
            // built.
            var error = _error;
            builder.OpenComponent<MudAlert>(10);
            builder.AddComponentParameter(11, "Severity", Severity.Warning);
            builder.AddComponentParameter(12, "Variant", Variant.Outlined);
            builder.AddComponentParameter(13, "Dense", true);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, error)));
            builder.CloseComponent();
            return;
        }

        // No error and no order means the fetch has not finished yet.
        if (_order == null)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-flex justify-center pa-6");
            builder.OpenComponent<MudProgressCircular>(22);
            builder.AddComponentParameter(23, "Indeterminate", true);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        var order = _order;

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "till-familiar order-view");
        builder.OpenComponent<PosReceiptPanel>(32);
        builder.AddComponentParameter(33, "Order", order);
        // The receipt panel gets ReadOnly so this view never changes the order.
        builder.AddComponentParameter(34, "ReadOnly", true);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudText>(40);
        builder.AddComponentParameter(41, "Typo", Typo.caption);
        builder.AddComponentParameter(42, "Class", "mt-2");
        builder.AddComponentParameter(43, "Style", "display:block; opacity:0.7;");
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(45, "View only · as of ");
            // A null time adds no text, leaving the caption ending at "as of".
            content.AddContent(46, _at?.ToString("HH:mm:ss"));
            // A null adds nothing, so the note appears only when the order is flagged busy.
            content.AddContent(47, order.order_is_busy ? " · open on a screen" : null);
        }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(50);
        builder.AddComponentParameter(51, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Cancel()));
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(content => content.AddContent(53, "Close")));
        builder.CloseComponent();
    }
}
