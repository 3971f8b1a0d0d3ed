using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// End Of Day and Clock Out summary prints. One place, so every entry point asks
/// the same question first and reports the same outcomes:
///     End Of Day → "Print Sales Summary for End Of Day #NUMBER?"
///     Clock Out  → "Print Clock Out Summary for NAME?"
/// </summary>
public static class PosReportPrint
{
    /// <summary>End Of Day #<paramref name="eodNr"/>. Asks first, then prints.</summary>
    public static Task AskEodAsync(IDialogService dialogs, ITillShell till, JalsaLixApi api, int eodNr, string? overridePin = null)
        => AskAsync(dialogs, till, "End Of Day", $"Print Sales Summary for End Of Day #{eodNr}?",
            pin => api.PrintClosedEodReportAsync(eodNr, overridePin: pin ?? overridePin));

    /// <summary>Clock Out for employee clock-in <paramref name="clockinId"/>. Asks
    /// first ("…for &lt;userName&gt;?"), then prints.</summary>
    public static Task AskClockOutAsync(IDialogService dialogs, ITillShell till, JalsaLixApi api, Guid clockinId, string userName, string? overridePin = null)
        => AskAsync(dialogs, till, "Clock Out", $"Print Clock Out Summary for {(string.IsNullOrWhiteSpace(userName) ? "this employee" : userName)}?",
            pin => api.PrintClockOutSummaryAsync(clockinId, overridePin: pin ?? overridePin));

    // The question, then the print - with the manager's-PIN lane when a till is
    // present. Every outcome is reported: cancel is silence, an old POS asks for
    // an update, an error response is shown, and an unknown outcome says so.
    private static async Task AskAsync(IDialogService dialogs, ITillShell till, string title, string question,
        Func<string?, Task<ApiResult<PrintReportSlipsResponse_Api>>> print)
    {
        // Only an explicit yes goes on; a dismissed question counts as no.
        if (await PosDialogs.ConfirmAsync(dialogs, till, title, question) != true) return;
        ApiResult<PrintReportSlipsResponse_Api> result;
        // Without a till there is no PIN prompt, so the print runs once with the default PIN.
        if (till is null)
            result = await print(null);
        else
        {
            // The gate retries the print with a manager's PIN when the response asks for one,
            // reading the error code and message.
            var outcome = await TillGate.WithManagerPinAsync(dialogs, till, print, v => v.IsError, v => v.code, v => v.Message);
            if (outcome.Cancelled) return;
            result = outcome.Result;
        }
        // 404 means the server lacks this print endpoint, not that the report is missing.
        if (result.HttpStatus == 404)
        {
            await PosDialogs.InfoAsync(dialogs, till, title, "This POS needs an update to print it.", isError: true);
            return;
        }
        if (result.Success && result.Value is not null)
        {
            // A successful call can still carry an error in its body; a clean body is silence.
            if (result.Value.IsError) await PosDialogs.InfoAsync(dialogs, till, title, result.Value.Message ?? "It could not be printed.", isError: true);
            return;
        }
        // never "nothing printed" when the pad only doesn't know.
        await PosDialogs.InfoAsync(dialogs, till, title, ApiErrorText.Friendly(result.Error) + " It is not known whether it printed - check the printer before printing it again.", isError: true);
    }
}
