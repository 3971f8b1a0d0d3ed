/*
 * Shows a message inside a MudDialog with a Close button that also displays a seconds countdown. A
 * thread-pool timer ticks once per second and marshals each tick onto the component's dispatcher.
 * When the countdown hits zero, or the button is clicked, the timer is disposed and the dialog
 * closes with an Ok(true) result. Dispose stops the timer if the component is torn down first.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

public class TillMessage : ComponentBase, IDisposable
{
    [Parameter] public string Message { get; set; } = "";
    [Parameter] public bool IsError { get; set; } = false;
    [Parameter] public int AutoCloseSeconds { get; set; } = 30;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    int _left;
    System.Threading.Timer? _timer;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // let MudDialog finish rendering, then focus Close
        await Task.Delay(100);
        try { await _close.FocusAsync(); } catch { }
    }

    ElementReference _close;

    protected override void OnInitialized()
    {
        _left = AutoCloseSeconds;
        // Fires first after 1000 ms, then every 1000 ms; InvokeAsync moves Tick off the timer
        // thread so state changes and rendering happen on the renderer's context.
        _timer = new System.Threading.Timer(_ =>
        {
            InvokeAsync(Tick);
        }, null, 1000, 1000);
    }

    void Tick()
    {
        // A tick already queued before Close or Dispose nulled the timer is ignored.
        if (_timer is null) return;
        // Pre-decrement: with 30 seconds, the display reads 29 after one second and the dialog
        // closes on the 30th tick; zero or negative closes on the first tick.
        if (--_left <= 0) { Close(); return; }
        StateHasChanged();
    }

    void Close()
    {
        _timer?.Dispose(); _timer = null;
        MudDialog.Close(DialogResult.Ok(true));
    }

    public void Dispose()
    {
        _timer?.Dispose(); _timer = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "till-dlg tm-dlg");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "tm-message " + (IsError ? "tm-message--error" : "tm-message--ok"));
            content.AddContent(5, Message);
            content.CloseElement();
        }));
        builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(7, "button");
            actions.AddAttribute(8, "type", "button");
            actions.AddAttribute(9, "class", "tkey " + (IsError ? "tkey--red" : "tkey--green") + " tm-close");
            actions.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            // This captured reference is what OnAfterRenderAsync focuses.
            actions.AddElementReferenceCapture(11, value => _close = value);
            actions.AddMarkupContent(12, "\r\n            CLOSE");
            actions.OpenElement(13, "span");
            actions.AddAttribute(14, "class", "tm-count");
            actions.AddContent(15, _left);
            actions.CloseElement();
            actions.CloseElement();
        }));
        builder.CloseComponent();
    }
}
