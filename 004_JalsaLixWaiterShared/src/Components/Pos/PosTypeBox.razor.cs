using JalsaLix.Waiter.Shared.Components.Pos.Till;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Nav bar entry box: one field that takes a PIN, a card or a typed or
/// scanned code — scanners emit the code followed by Enter which
/// <see cref="SubmitAsync"/> deals with.
///
/// Lookups queue rather than being dropped, so a code entered while the
/// previous one is still resolving is not lost. The field clears on submit,
/// after 30 idle seconds, and whenever <see cref="ResetKey"/> changes.
/// </summary>
public class PosTypeBox : ComponentBase, IDisposable
{
    private const int IdleClearSec = 30;

    private PosTypeTarget? _target;
    private object? _resetKey;
    private System.Threading.Timer? _idle;
    private bool _draining;
    private bool _disposed;
    private readonly Queue<string> _queue = new();

    [Parameter, EditorRequired] public Func<string, Task> OnSubmit { get; set; } = null!;

    /// <summary>Fires on Escape, only while the field is empty.</summary>
    [Parameter] public EventCallback OnEscape { get; set; }

    /// <summary>Keystroke activity — lets the container reset its own idle timer.</summary>
    [Parameter] public Action? OnActivity { get; set; }

    /// <summary>Cleared whenever this value changes, e.g. the current page.</summary>
    [Parameter] public object? ResetKey { get; set; }

    /// <summary>Free text shown beside the field.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>Clears the note from the parent.</summary>
    [Parameter] public EventCallback OnNoteClear { get; set; }

    /// <summary>Gives the bar its raised style.</summary>
    [Parameter] public bool Raised { get; set; }

    protected override void OnParametersSet()
    {
        // Equals handles null on either side, so a ResetKey that stays null never clears; the
        // first non-null key counts as a change and clears.
        if (Equals(ResetKey, _resetKey)) return;
        _resetKey = ResetKey;
        // Fire-and-forget because OnParametersSet is synchronous; the text is emptied at once and
        // only the target update is left running.
        _ = ClearAsync();
    }

    private string _text = "";

    private void OnInput(ChangeEventArgs e)
    {
        _text = e.Value?.ToString() ?? "";
        OnActivity?.Invoke();
        if (_text.Length == 0) StopIdle();
        else
        {
            // The timer is created once and rearmed on every keystroke, so the field clears 30
            // seconds after the last input, not the first.
            _idle ??= new System.Threading.Timer(
                _ => _ = InvokeAsync(async () =>
                {
                    // The callback runs on a thread-pool thread and may fire after disposal; the
                    // flag stops it touching a disposed component.
                    if (_disposed) return;
                    await ClearAsync();
                    // Required because the clear comes from a timer, not a UI event, so Blazor
                    // does not re-render on its own.
                    StateHasChanged();
                }));
            _idle.Change(TimeSpan.FromSeconds(IdleClearSec), Timeout.InfiniteTimeSpan);
        }
    }

    private async Task OnKey(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "Enter":
            case "NumpadEnter":
                // Barcode readers send Enter once the code is complete.
                await SubmitAsync();
                break;

            case "Escape":
                if (_text.Length > 0) await ClearAsync();
                else await OnEscape.InvokeAsync();
                break;
        }
    }

    private async Task SubmitAsync(string? text = null)
    {
        // Only typed input is read from the field and cleared first; text passed in from the
        // target is used as given and leaves the field alone.
        if (text is null) { text = _text; await ClearAsync(); }
        if (string.IsNullOrWhiteSpace(text)) return;

        _queue.Enqueue(text);
        // A drain already running will pick this entry up, so returning here keeps lookups
        // strictly in order.
        if (_draining) return;

        // One lookup at a time; later ones wait in the queue until
        // OnSubmit returns.
        _draining = true;
        try
        {
            // Entries queued while OnSubmit is awaited are taken by this same loop; if OnSubmit
            // throws, the flag resets but remaining queued entries wait until the next submit.
            while (_queue.TryDequeue(out var next))
                await OnSubmit(next);
        }
        finally
        {
            _draining = false;
        }
    }

    private Task ClearAsync()
    {
        _text = "";
        StopIdle();
        // Without a captured target, for example before the first render, only the local text is
        // cleared.
        return _target?.SetAsync("", false) ?? Task.CompletedTask;
    }

    private void StopIdle()
    {
        _idle?.Dispose();
        _idle = null;
    }

    public void Dispose()
    {
        _disposed = true;
        StopIdle();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Null pieces concatenate as empty, so an idle, unraised bar gets "pos-typebox  " with
        // extra spaces.
        builder.AddAttribute(1, "class",
            "pos-typebox " + (_text.Length > 0 ? "pos-typebox--on" : null) + " " + (Raised ? "pos-typebox--raised" : null));

        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "pos-typebox-note");
            builder.AddContent(4, Note);
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "pos-typebox-note-x");
            builder.AddAttribute(8, "title", "Clear");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnNoteClear.InvokeAsync()));
            builder.AddContent(10, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "class", "pos-typebox-input");
        // Password type masks PINs and card numbers; inputmode none keeps the on-screen keyboard
        // from opening on touch tills.
        builder.AddAttribute(13, "type", "password");
        builder.AddAttribute(14, "inputmode", "none");
        builder.AddAttribute(15, "autocomplete", "off");
        builder.AddAttribute(16, "aria-label", "PIN, card or code");
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<PosTypeTarget>(19);
        builder.AddComponentParameter(20, "Selector", ".pos-typebox-input");
        builder.AddComponentParameter(21, "OnEnter", EventCallback.Factory.Create<string>(this, SubmitAsync));
        // The reference is set after render, so _target stays null until the first render
        // completes.
        builder.AddComponentReferenceCapture(22, value => _target = (PosTypeTarget)value);
        builder.CloseComponent();
    }
}
