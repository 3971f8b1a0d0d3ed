/*
 * Shows a full-screen dimmed wait overlay whenever the injected runner reports a status message,
 * and renders nothing when the status is null. It subscribes to the runner's Changed event on
 * initialization and unsubscribes on dispose. Each change re-renders through InvokeAsync, which
 * puts the update on the component's dispatcher. A stop button is added only while the runner says
 * waiting can be stopped.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Counter-side "please wait" overlay. Subscribes to the shared
/// <see cref="PosOpRunner"/> and renders `Runner.Status` as a spinner + message overlay.
/// Mount once per counter layout; STOP WAITING is exposed so the cashier can abort a stuck request.
/// </summary>
public class PosOpWait : ComponentBase, IDisposable
{
    /// <summary>
    /// Emitted inline after the overlay markup, so these rules exist in the page only while the
    /// overlay is shown.
    /// </summary>
    private const string Styles = """
        <style>
            .pos-opwait { position: fixed; inset: 0; z-index: 2000; display: flex; align-items: center; justify-content: center;
                background: rgba(0, 0, 0, .45); }
            .pos-opwait-box { display: flex; flex-direction: column; align-items: center; gap: 16px; padding: 24px 32px;
                border-radius: 8px; background: var(--mud-palette-surface); color: var(--mud-palette-text-primary);
                max-width: 480px; text-align: center; }
            .pos-opwait-box .tkey { min-width: 180px; min-height: 52px; }
        </style>
        """;

    [Inject] private PosOpRunner Runner { get; set; } = null!;

    protected override void OnInitialized() => Runner.Changed += OnChanged;

    /// <summary>
    /// InvokeAsync lets Changed be raised from any thread without breaking the renderer's threading
    /// rules.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Without this, the shared runner would keep a reference to this component and call
    /// StateHasChanged after it is gone.
    /// </summary>
    public void Dispose() => Runner.Changed -= OnChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var status = Runner.Status;
        // A null status is the only thing that hides the overlay; an empty string still shows it
        // with blank text.
        if (status == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-opwait");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pos-opwait-box");

        builder.OpenComponent<MudProgressCircular>(6);
        builder.AddComponentParameter(7, "Indeterminate", true);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pos-opwait-text");
        builder.AddContent(10, status);
        builder.CloseElement();

        if (Runner.CanStopWaiting)
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "tkey tkey--blue");
            // The click goes straight to the runner's StopWaiting; the overlay closes only once
            // the runner changes its status.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Runner.StopWaiting));
            builder.AddContent(15, "STOP WAITING");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, Styles);
    }
}
