using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The POS's short questions and notices, one way for every caller: on a till with the
/// familiar look they are the till's own big-key sheets (<see cref="TillConfirm"/>,
/// <see cref="TillMessage"/>, <see cref="TillChoice"/>); anywhere else, or with no till at all,
/// MudBlazor's message box.
/// </summary>
public static class PosDialogs
{
    private static readonly DialogOptions SheetOptions = new()
    {
        CloseOnEscapeKey = true,
        MaxWidth = MaxWidth.ExtraSmall,
        FullWidth = true,
    };

    private static bool TillLook(ITillShell? till) => till is { Familiar: true };

    /// <summary>
    /// Asks a question. True for <paramref name="yesText"/>, false for <paramref name="noText"/>,
    /// null for <paramref name="cancelText"/> or a dismissed dialog. A null button text leaves
    /// that button out.
    /// </summary>
    public static async Task<bool?> ConfirmAsync(IDialogService dialogs, ITillShell? till, string title, string message,
        string yesText = "Yes", string? noText = "No", string? cancelText = null)
    {
        if (!TillLook(till))
            return await dialogs.ShowMessageBoxAsync(title, message, yesText, noText, cancelText, SheetOptions);

        var result = await (await dialogs.ShowAsync<TillConfirm>(title, new DialogParameters<TillConfirm>
        {
            { x => x.Message, message },
            { x => x.YesText, yesText },
            { x => x.NoText, noText },
            { x => x.CancelText, cancelText },
        }, SheetOptions)).Result;
        return result is { Canceled: false, Data: bool answer } ? answer : null;
    }

    /// <summary>
    /// Tells something and waits until it is closed. <paramref name="isError"/> colours the
    /// till's sheet as an error; the message box names its button <paramref name="closeText"/>.
    /// </summary>
    public static async Task InfoAsync(IDialogService dialogs, ITillShell? till, string title, string message,
        bool isError = false, string closeText = "OK")
    {
        if (!TillLook(till))
        {
            await dialogs.ShowMessageBoxAsync(title, message, closeText, options: SheetOptions);
            return;
        }
        await (await dialogs.ShowAsync<TillMessage>(title, new DialogParameters<TillMessage>
        {
            { x => x.Message, message },
            { x => x.IsError, isError },
        }, SheetOptions)).Result;
    }

    /// <summary>Offers a list of options as big keys; the index of the one picked, or null when
    /// the sheet was cancelled.</summary>
    public static async Task<int?> ChooseAsync(IDialogService dialogs, string title,
        IReadOnlyList<TillChoice.Option> options, string? message = null)
    {
        var result = await (await dialogs.ShowAsync<TillChoice>(title, new DialogParameters<TillChoice>
        {
            { x => x.Options, options },
            { x => x.Message, message },
        }, SheetOptions)).Result;
        return result is { Canceled: false, Data: int index } ? index : null;
    }

    /// <summary>
    /// Opens the manager PIN prompt for a till and returns it unawaited, so the caller reads the
    /// result as it reads its other PIN dialogs: the typed PIN as a string, a
    /// <see cref="Components.Pos.PosPinDialog.RemoteRequested"/> when <paramref name="offerRemote"/>
    /// let the user ask a manager remotely, or a cancel. The confirm key says <paramref name="confirmText"/>.
    /// </summary>
    public static Task<IDialogReference> ShowTillPinPadAsync(IDialogService dialogs, string title, string? message,
        string confirmText, bool offerRemote)
        => dialogs.ShowAsync<ManagerPinPromptDialog>(title, new DialogParameters<ManagerPinPromptDialog>
        {
            { x => x.Message, message ?? "" },
            { x => x.ConfirmText, confirmText },
            { x => x.ShowRemoteOption, offerRemote },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
}
