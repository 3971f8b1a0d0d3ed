using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Shared error renderer: a MudAlert that keeps the RAW error text (it is the
/// support reference — never hide the cause) and adds a friendly one-line
/// explanation above it. Whether the raw text is shown is decided by
/// <see cref="ApiErrorText.HasDetail"/>. In a dialog the alert grabs focus on
/// (re)render so that a repeated error below a scrolled form is brought into
/// view. Gated per content change so it cannot steal focus on unrelated
/// renders; caught, since a racing unmount is harmless.
/// </summary>
public class ApiErrorAlert : ComponentBase
{
    // Focus target for in-dialog uses (see OnAfterRenderAsync).
    private ElementReference _box;

    // Content the box last grabbed focus for (see OnAfterRenderAsync).
    private string? _revealed;

    // Present only inside a dialog (MudDialog cascades its instance).
    [CascadingParameter] private IMudDialogInstance? Dialog { get; set; }

    /// <summary>The raw error text (an API message, network text, etc.).</summary>
    [Parameter] public string? Error { get; set; }

    /// <summary>Renders a Retry button when supplied (report pages).</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>The operation name ("load report", "clock in"), passed to the
    /// friendly layer.</summary>
    [Parameter] public string? Context { get; set; }

    /// <summary>The typed status code, passed to
    /// <see cref="ApiErrorText.Friendly(string?, string?, int?)"/> and
    /// <see cref="ApiErrorText.HasDetail"/>.
    /// </summary>
    [Parameter] public int? Status { get; set; }

    /// <summary>Extra layout classes for the alert.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Compact alert style for small panes — passed straight through
    /// to MudAlert.</summary>
    [Parameter] public bool Dense { get; set; }

    // The diagnostic line is shown only when ApiErrorText says so; the
    // friendly line carries the meaning either way.
    private bool _showDetail =>
        ApiErrorText.HasDetail(Error, Status);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Once per content change, and dialogs only: focusing the box brings
        // the alert into view; a focus that races an unmount is ignored.
        if (Dialog is null || Error is null || Error == _revealed)
            return;
        // Recorded before the await, so a second render while focus is pending does not focus
        // again for the same text.
        _revealed = Error;
        // FocusAsync can fail if the element has been removed by the time it runs; that is
        // harmless here.
        try { await _box.FocusAsync(); } catch { }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // tabindex -1 lets the wrapper take programmatic focus without adding a stop to the
        // keyboard tab order.
        builder.AddAttribute(1, "tabindex", "-1");
        // Hides the browser focus ring that the programmatic focus would otherwise draw around the
        // alert.
        builder.AddAttribute(2, "style", "outline:none;");
        // The captured reference is only valid after render, which is why focusing happens in
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(3, element => _box = element);
        builder.OpenComponent<MudAlert>(4);
        builder.AddComponentParameter(5, "Severity", Severity.Error);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Dense", Dense);
        builder.AddComponentParameter(8, "Class", Class);
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderAlertBody);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderAlertBody(RenderTreeBuilder body)
    {
        body.OpenElement(10, "div");
        body.AddAttribute(11, "class", "d-flex align-center");
        body.AddAttribute(12, "style", "gap:8px;");

        body.OpenElement(13, "div");
        body.AddAttribute(14, "class", "flex-grow-1");
        // min-width:0 lets this flex child shrink below its content width, so long raw text wraps
        // instead of pushing the Retry button out.
        body.AddAttribute(15, "style", "min-width:0;");
        body.OpenElement(16, "div");
        // The friendly line is always rendered, even when the raw detail is hidden.
        body.AddContent(17, ApiErrorText.Friendly(Error, Context, Status));
        body.CloseElement();
        if (_showDetail)
        {
            body.OpenElement(18, "div");
            // break-word keeps long unbroken tokens, such as URLs or IDs, inside the alert.
            body.AddAttribute(19, "style", "font-size:0.8em; opacity:0.8; word-break:break-word;");
            body.AddContent(20, Error);
            body.CloseElement();
        }
        body.CloseElement();

        // Retry appears only when a handler is bound; an unbound EventCallback has no delegate.
        if (OnRetry.HasDelegate)
        {
            body.OpenComponent<MudButton>(21);
            body.AddComponentParameter(22, "Size", Size.Small);
            body.AddComponentParameter(23, "Variant", Variant.Text);
            body.AddComponentParameter(24, "Color", Color.Inherit);
            // Created with this as receiver, so the parent re-renders after the retry handler
            // runs.
            body.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
            body.AddComponentParameter(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, "Retry")));
            body.CloseComponent();
        }

        body.CloseElement();
    }
}
