using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Routes POS function numbers to their handlers. Screens register what they can run with
/// <see cref="On"/>; a button or a typed code is then run by number, so the screen that shows the
/// button need not know which dialog the function opens.
/// </summary>
public sealed class PosFnDispatcher
{
    private readonly Dictionary<int, Func<PosFnCall, Task>> _handlers = new();

    public PosFnDispatcher(IDialogService dialogs) => Dialogs = dialogs;

    /// <summary>The dialog service of the screen the functions run on.</summary>
    public IDialogService Dialogs { get; }

    /// <summary>
    /// Registers the handler for function <paramref name="fnnr"/>. A later registration replaces an
    /// earlier one, so the screen that registers last decides.
    /// </summary>
    public void On(int fnnr, Func<PosFnCall, Task> handler) => _handlers[fnnr] = handler;

    /// <summary>
    /// Runs the handler registered for the call's function. False when none is registered, so the
    /// caller can fall back to the service's own handling.
    /// </summary>
    public async Task<bool> RunAsync(PosFnCall call)
    {
        if (!_handlers.TryGetValue(call.Fnnr, out var handler)) return false;
        await handler(call);
        return true;
    }
}
