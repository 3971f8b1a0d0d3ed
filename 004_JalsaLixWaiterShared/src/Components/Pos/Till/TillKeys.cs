using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// The till's keyboard shortcuts.  Place it once per page that binds actions; each
/// key press is passed to <see cref="OnKey"/> with whether Ctrl was held.
/// </summary>
public class TillKeys : ComponentBase, IAsyncDisposable
{
    // Tender types that have their own keys.
    public static readonly Guid CashId = new("D687710E-D99D-4938-BFC6-D4712552A95B");
    public static readonly Guid CreditCardId = new("79215B76-DB38-4D61-BF69-3FE98E2F6501");

    /// <summary>
    /// Receives the key name and whether Ctrl was held; it is always called on the component's
    /// render context.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool, Task> OnKey { get; set; } = null!;
    // Whether the arrow keys are bound as well.
    [Parameter] public bool Arrows { get; set; }

    [Inject] private ITillShell Till { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    private DotNetObjectReference<TillKeys>? _ref;
    private int _id;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attaches only once, and only inside the till shell; _id stays 0 otherwise, which
        // DisposeAsync uses to skip detaching.
        if (!firstRender || !Till.IsTill)
            return;

        _ref = DotNetObjectReference.Create(this);
        // The reference is passed so the script can call OnTillKey; the returned id identifies
        // this attachment for detach.
        try { _id = await JS.InvokeAsync<int>("idealTill.keys.attach", _ref, Arrows); }
        catch (JSException) { /* the till script is not there; nothing to attach to */ }
    }

    [JSInvokable]
    public Task OnTillKey(string key, bool ctrl) => InvokeAsync(() => OnKey(key, ctrl));

    public async ValueTask DisposeAsync()
    {
        if (_id != 0)
        {
            // A lost connection or missing script during disposal is ignored; the reference is
            // still disposed below.
            try { await JS.InvokeVoidAsync("idealTill.keys.detach", _id); }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
        }
        _ref?.Dispose();
    }
}
