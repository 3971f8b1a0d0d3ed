using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Asks the POS at tap time whether an order operation needs a manager, before the operation is confirmed.
/// <para>
/// The gate POST is sent without a PIN first. If the POS refuses for permission (<c>PERMISSION</c> or
/// <c>OVERRIDE_DENIED</c>), the manager PIN prompt opens and the check is repeated with the entered PIN.
/// A remote request is passed on to be asked at confirm time. The POS keeps the final decision.
/// </para>
/// </summary>
public static class PosTapGate
{
    /// <summary>
    /// Shown when the gate gets no usable answer: a network failure, a timeout after the retry, or
    /// a 5xx status.
    /// </summary>
    public const string NoAnswerText = "Can't check the permission with the POS - try again.";
    public const string RemoteLaterText = "A manager will be asked when you confirm.";
    public const string TooManyText = "Too many PINs without permission - ask another manager.";

    /// <summary>
    /// Go means the operation may proceed. Approval carries a PIN the POS accepted, or a remote
    /// request to be asked at confirm. Notice is shown to the user, as an error when NoticeIsError
    /// is set.
    /// </summary>
    public readonly record struct Result(bool Go, TapApproval? Approval, string? Notice, bool NoticeIsError);

    /// <summary>
    /// How long one gate POST may take before it counts as unanswered.
    /// </summary>
    internal static TimeSpan SendCap = TimeSpan.FromSeconds(10);

    public static async Task<Result> AskAsync(
        JalsaLixApi api, Guid orderId, OrderOpCommand_Api command, CancellationToken ct = default)
    {
        // PosChecksAtTap is read only after this call, so the order-ops capabilities must be
        // learned first.
        await api.LearnOrderOpsAsync(ct);

        // A POS that does not check at tap time decides at confirm.
        if (!api.PosChecksAtTap)
            return new Result(true, null, null, false);

        string? pin = null;
        var lowAnswers = 0;
        // Each loop resends the check, with the PIN entered on the previous pass. Only a
        // PERMISSION refusal after a PIN counts toward the limit, so OVERRIDE_DENIED can keep the
        // prompt open.
        for (;;)
        {
            var sent = await SendAsync(api, orderId, command, pin, ct);
            if (!sent.Success)
            {
                // Older POS: let it decide when the confirm is asked. Cancellation says nothing.
                if (sent.HttpStatus is 403 or 404)
                    return new Result(true, null, null, false);
                // A 401 or a cancellation stops the operation with no notice. Any other failure,
                // including a timeout, gets the retry text.
                if (sent.HttpStatus == 401 || ct.IsCancellationRequested)
                    return new Result(false, null, null, false);
                return new Result(false, null, NoAnswerText, true);
            }

            var resp = sent.Value!;
            if (!resp.IsError)
                return new Result(true, pin is not null && resp.override_accepted == true ? new TapApproval(pin!, false) : null, null, false);

            if (resp.Code == "UNKNOWN_OP")
                return new Result(true, null, null, false);                       // ask anyway - confirm is the last word

            if (resp.Code is not ("PERMISSION" or "OVERRIDE_DENIED"))
                return new Result(false, null, string.IsNullOrWhiteSpace(resp.Message) ? "That is not allowed here." : resp.Message, true);

            // After three PINs that still lack permission, stop asking.
            if (resp.Code == "PERMISSION" && pin is not null && ++lowAnswers >= 3)
                return new Result(false, null, TooManyText, true);

            // Without a prompt hook the gate lets the operation go on, and the confirm step
            // decides.
            if (api.ManagerPinPrompt is null)
                return new Result(true, null, null, false);
            var got = await api.ManagerPinPrompt(resp.Message);
            if (got is null)
                return new Result(false, null, null, false);                      // canceled - nothing moved
            if (got.RequestRemote)
                return new Result(true, new TapApproval(null, true), RemoteLaterText, false);
            if (string.IsNullOrWhiteSpace(got.Pin))
                return new Result(false, null, null, false);
            pin = got.Pin.Trim();
        }
    }

    /// <summary>
    /// Sends one gate check, with ONE retry - only when the POS gave no status or a server error (5xx),
    /// including a check that ran past <see cref="SendCap"/>.
    /// </summary>
    private static async Task<ApiResult<OrderOpsResponse_Api>> SendAsync(
        JalsaLixApi api, Guid orderId, OrderOpCommand_Api command, string? pin, CancellationToken ct)
    {
        for (var attempt = 0;; attempt++)
        {
            ApiResult<OrderOpsResponse_Api> sent;
            using (var cap = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // The cap is linked to ct, so a caller cancel still ends the POST at once. A cap
                // timeout alone leaves ct uncancelled, and that allows the retry.
                cap.CancelAfter(SendCap);
                try { sent = await api.CheckOrderGateAsync(orderId, command, pin, cap.Token); }
                catch (OperationCanceledException) { sent = ApiResult<OrderOpsResponse_Api>.Fail("The POS did not answer in time."); }
            }

            // Any status below 500 is an answer - never asked again.
            if (sent.Success || sent.HttpStatus is not (null or >= 500) || attempt >= 1 || ct.IsCancellationRequested)
                return sent;
        }
    }
}
