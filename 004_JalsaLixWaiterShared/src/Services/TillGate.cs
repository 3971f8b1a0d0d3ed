using JalsaLix.Waiter.Shared.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The manager's-PIN lane of till calls whose endpoint takes an override PIN. The call goes out
/// without a PIN first; while the POS answers that it needs one (<c>PIN_REQUIRED</c>) or that the
/// one given was wrong (<c>PIN_WRONG</c>), the PIN prompt opens with the POS's message and the
/// call is repeated with the PIN typed. Cancelling the prompt ends it with nothing more sent.
/// Compare <see cref="PosTapGate"/> (order operations) and <see cref="ScreenEntryGate"/>
/// (screens).
/// </summary>
public static class TillGate
{
    public const string PinRequired = "PIN_REQUIRED";
    public const string PinWrong = "PIN_WRONG";

    /// <summary>
    /// How a gated call ended. <see cref="Cancelled"/>: the PIN prompt was cancelled and
    /// <see cref="Result"/> is null. Otherwise <see cref="Result"/> is the last answer, and
    /// <see cref="Pin"/> the PIN it was sent with, or null when none was asked for.
    /// </summary>
    public sealed record Outcome<T>(bool Cancelled, string? Pin, ApiResult<T> Result);

    /// <summary>Asks for a manager's PIN; the trimmed PIN, or null when cancelled or left blank.</summary>
    public static async Task<string?> AskManagerPinAsync(IDialogService dialogs, ITillShell till, string message,
        string title = "Manager PIN")
    {
        string? pin;
        if (till.Familiar)
        {
            var result = await (await PosDialogs.ShowTillPinPadAsync(dialogs, title, message, "AUTHORIZE", false)).Result;
            pin = result is { Canceled: false } ? result.Data as string : null;
        }
        else
        {
            pin = await ManagerPinPromptDialog.AskAsync(dialogs, title, message);
        }
        return string.IsNullOrWhiteSpace(pin) ? null : pin.Trim();
    }

    /// <summary>
    /// Runs <paramref name="call"/> behind the PIN prompt. The call gets null the first time and
    /// the typed PIN on every repeat. <paramref name="wasError"/>, <paramref name="code"/> and
    /// <paramref name="message"/> read the POS's answer; <paramref name="title"/> heads the prompt.
    /// </summary>
    public static async Task<Outcome<T>> WithManagerPinAsync<T>(IDialogService dialogs, ITillShell till,
        Func<string?, Task<ApiResult<T>>> call, Func<T, bool> wasError, Func<T, string?> code,
        Func<T, string?> message, string? title = null)
    {
        string? pin = null;
        for (;;)
        {
            var result = await call(pin);
            // Only an answer asking for a PIN goes round again; anything else - success, any other
            // refusal, no answer at all - is the caller's to report.
            if (result is not { Success: true, Value: { } value } || !wasError(value)
                || code(value) is not (PinRequired or PinWrong))
                return new Outcome<T>(false, pin, result);

            var asked = message(value);
            var typed = await AskManagerPinAsync(dialogs, till,
                string.IsNullOrWhiteSpace(asked) ? "A manager's PIN is needed for this." : asked,
                title ?? "Manager PIN");
            if (typed is null) return new Outcome<T>(true, null, null!);
            pin = typed;
        }
    }
}
