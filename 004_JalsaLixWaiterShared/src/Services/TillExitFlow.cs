using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What happens when someone asks to close or minimise the till: an "are you sure?", then the
/// service's station authorisation (a manager PIN when the operator may not do it alone), and only
/// then does the till leave the screen.
/// </summary>
public static class TillExitFlow
{
    public static Task ExitAsync(JalsaLixApi api, IDialogService dialogs, ITillShell till, ISnackbar snackbar)
        => RunAsync(api, dialogs, till, snackbar, TillExitKind.Exit);

    public static Task MinimizeAsync(JalsaLixApi api, IDialogService dialogs, ITillShell till, ISnackbar snackbar)
        => RunAsync(api, dialogs, till, snackbar, TillExitKind.Minimize);

    private static async Task RunAsync(JalsaLixApi api, IDialogService dialogs, ITillShell till,
        ISnackbar snackbar, TillExitKind kind)
    {
        var minimize = kind == TillExitKind.Minimize;
        var title = minimize ? "Minimize" : "Exit";
        if (await PosDialogs.ConfirmAsync(dialogs, till, title,
                minimize ? "Minimize the till? It keeps running behind other windows." : "Close the till?") != true)
            return;

        var outcome = await TillGate.WithManagerPinAsync(dialogs, till,
            pin => api.TillAuthorizeAsync(TillAuthorizeActions.ExitApp, pin, minimize),
            r => r.IsError, r => r.code, r => r.Message);
        if (outcome.Cancelled) return;
        var result = outcome.Result;
        if (!result.Success || result.Value is null)
        {
            // Without the service's answer the till stays: a kiosk must not close on a guess.
            snackbar.Add($"The till could not ask the service: {result.Error ?? "no answer"}.", Severity.Error);
            return;
        }
        if (result.Value.IsError)
        {
            snackbar.Add(result.Value.Message ?? $"{title} is not allowed.", Severity.Warning);
            return;
        }
        till.Log($"Kiosk: {title.ToLowerInvariant()} allowed{(string.IsNullOrEmpty(result.Value.approved_by) ? "" : " by " + result.Value.approved_by)}");
        await till.ExitAsync(kind);
    }
}
