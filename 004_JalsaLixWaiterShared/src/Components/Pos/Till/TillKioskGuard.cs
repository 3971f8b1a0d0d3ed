using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Threading;
using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Components.Pos.Till;

/// <summary>
/// Runs the kiosk's "are you sure?" whenever the shell asks to close or minimise
/// the till; the sequence itself lives in TillExitFlow.
/// </summary>
public class TillKioskGuard : ComponentBase, IDisposable
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialogs { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private ITillShell Till { get; set; } = null!;

    private int _busy;

    protected override void OnInitialized() => Till.ExitRequested += OnExitRequested;

    /// <summary>
    /// The shell event may arrive off the render thread, so the flow runs through InvokeAsync where
    /// dialogs can be shown.
    /// </summary>
    private void OnExitRequested(TillExitKind kind) =>
        InvokeAsync(() => RunAsync(kind));

    private async Task RunAsync(TillExitKind kind)
    {
        // Exchange sets the flag and reads its old value in one step, so only one exit check runs
        // however often the request repeats.
        if (Interlocked.Exchange(ref _busy, 1) == 1)
            return; // a second press while the first attempt is still working
        try
        {
            if (kind == TillExitKind.Minimize)
                await TillExitFlow.MinimizeAsync(Api, Dialogs, Till, Snackbar);
            else
                await TillExitFlow.ExitAsync(Api, Dialogs, Till, Snackbar);
        }
        catch (Exception ex)
        {
            // Only the exception type is logged; the flag is reset in finally so a failed check
            // never blocks later requests.
            Till.Log($"Kiosk: the exit check failed: {ex.GetType().Name}");
        }
        finally
        {
            Interlocked.Exchange(ref _busy, 0);
        }
    }

    /// <summary>
    /// Unsubscribing stops the shell keeping this component alive and running the check after it is
    /// gone.
    /// </summary>
    public void Dispose() => Till.ExitRequested -= OnExitRequested;
}
