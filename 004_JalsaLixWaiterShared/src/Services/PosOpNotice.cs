using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// What is owed to the waiter when the POS side of an action did
/// not land: the copy for each case, and how a serve-time POS error
/// is read.
/// </summary>
public static class PosOpNotice
{
    /// <summary>
    /// BusyText and ChangedText are the defaults For uses when the caller passes no busyText or
    /// changedText; FallbackText covers any other code with no message.
    /// </summary>
    public const string BusyText =
        "Order is open on a POS terminal — try again in a moment.";
    public const string ChangedText =
        "The order changed on another device — review and try again.";
    public const string FallbackText = "That didn't go through.";
    /// <summary>
    /// The fallback when the action is not confirmed to have run.
    /// </summary>
    public const string NotSentText =
        "No answer from the POS — nothing changed on the order. Try again.";
    /// <summary>
    /// The order moved while waiting for the POS — check it before
    /// going on.
    /// </summary>
    public const string MovedText =
        "The order changed while waiting for the POS — check it before you go on.";
    /// <summary>
    /// The POS service could not be reached; retryable.
    /// </summary>
    public const string UnreachableText =
        "Can't reach the POS service — check the connection, then try again.";
    /// <summary>
    /// Non-retryable money copy: the POS may or may not have charged
    /// already.
    /// </summary>
    public const string UnreachableMoneyText =
        "Can't reach the POS service — the payment may have gone through. It is checked before anything else is taken.";
    /// <summary>
    /// Further payments are held until the last one can be checked.
    /// </summary>
    public const string BlockedText =
        "The POS service still can't be reached to check the last payment — nothing more is taken until it can. Check the connection and try again.";
    /// <summary>
    /// No answer to creating an order; tapping again does not open it
    /// twice.
    /// </summary>
    public const string CreateUnknownText =
        "No answer from the POS — tap again: it won't open the order twice.";
    /// <summary>
    /// No answer to printing a copy; tapping again does not print it
    /// twice.
    /// </summary>
    public const string CopyUnknownText =
        "No answer from the POS — tap again: it won't print the copy twice.";
    /// <summary>
    /// The service had already done this work and returns its earlier
    /// reply.
    /// </summary>
    public const string ReplayedText =
        "That had already gone through — the screen shows it now.";

    /// <summary>
    /// A serve-time POS error → how the waiter reads it: its words if
    /// the POS left any, else this layer's fallback for the code. The
    /// severity comes from SeverityOf, the retry flag from the
    /// contract. Null when there is no error to show.
    /// </summary>
    public static Notice? For(
        OrderOpsResponse_Api? env,
        string? fallback = null,
        string? busyText = null,
        string? changedText = null)
    {
        // Null, a non-error envelope and an IsError envelope all pass through here; only the last
        // goes on to build a notice.
        if (env is not { IsError: true })
            return null;
        // OPEN_INPUT_REQUIRED asks for input; it is not shown as an error.
        if (env.Code == "OPEN_INPUT_REQUIRED")
            return null;

        // The POS's own words win over every fallback; only a blank or whitespace message falls
        // back, first to the caller's override for the code, then to this class's default copy.
        string text = string.IsNullOrWhiteSpace(env.Message)
            ? env.Code == "RECEIPT_BUSY"
                ? busyText ?? BusyText
                : env.Code == "STATE_CHANGED"
                    ? changedText ?? ChangedText
                    : fallback ?? FallbackText
            : env.Message!;
        // The severity keys off the code even when the POS supplied the text, so a RECEIPT_BUSY
        // with custom words still shows as a Warning.
        return new Notice(text, SeverityOf(env.Code),
                OrderOpErrors.IsRetryable(env.Code));
    }

    /// <summary>
    /// The severity a serve-time POS error paints with: a busy POS
    /// lease is a Warning, a changed order is Info, anything else is
    /// an Error.
    /// </summary>
    public static MudBlazor.Severity SeverityOf(string code) =>
        code switch
        {
            "RECEIPT_BUSY" => Severity.Warning,
            "STATE_CHANGED" => Severity.Info,
            _ => Severity.Error,
        };

    /// <summary>
    /// The POS lease refusing: the only one of the serve's errors a
    /// waiter fixes by trying again in a moment.
    /// </summary>
    public static bool IsBusy(OrderOpsResponse_Api? env) =>
        env is { IsError: true } && env.Code == "RECEIPT_BUSY";

    /// <summary>
    /// The order moved under the answer (STATE_CHANGED): review what
    /// the POS left there, then try again.
    /// </summary>
    public static bool IsStale(OrderOpsResponse_Api? env) =>
        env is { IsError: true } && env.Code == "STATE_CHANGED";

    /// <summary>
    /// The text, severity and retry flag a POS error is shown with.
    /// </summary>
    public readonly record struct Notice(
        string Text, Severity Severity, bool Retryable);
}
