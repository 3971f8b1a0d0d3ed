/*
 * Sends one order operation to the server and runs the manager-override loop around it, and also
 * answers facility lookups. SendOrderOpAsync builds a single-op request and sends it through
 * SendOrderOpRequestAsync. It may then re-send the same request with a prompted PIN or a
 * remote-approval flag until the server stops asking, the prompt is cancelled, or a limit is hit.
 * Afterwards it raises any notices and hands back a locally accepted PIN. GetCurrentEodAsync keeps
 * the first entry of the current EOD pair, and GetHelloAsync probes a server address, yielding
 * null on any failure.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

public partial class JalsaLixApi
{
    #region Order ops wire path — single call site

    public async Task<ApiResult<OrderOpsResponse_Api>> SendOrderOpAsync(
        Guid orderId,
        OrderOpCommand_Api cmd,
        long? expectedStamp = null,
        string? initialOverridePin = null,
        TapApproval? tap = null,
        bool allowOverridePrompt = false,
        Action<string>? overridePinAccepted = null,
        CancellationToken ct = default)
    {
        // Expect is sent only when the caller passes a stamp, paired with the content stamp
        // ContentStampFor derives for that order and stamp.
        var req = new OrderOpsRequest_Api
        {
            ReceiptId = orderId,
            Ops = new List<OrderOpCommand_Api> { cmd },
            Expect = expectedStamp is null ? null : new OrderOpsExpect_Api
            {
                ExpectedStamp = expectedStamp.Value,
                ExpectedContentStamp = ContentStampFor(orderId, expectedStamp.Value)
            },
            ActingCrId = ActingCrIdProvider?.Invoke()
        };

        // A typed initial override wins; otherwise a tapped PIN pre-fills the
        // override, and a tapped remote approval asks for remote auth.
        var hadInitialOverride = !string.IsNullOrWhiteSpace(initialOverridePin);
        if (hadInitialOverride) req.OverridePin = initialOverridePin.Trim();
        var tapPin = !hadInitialOverride && !string.IsNullOrWhiteSpace(tap?.Pin);
        // Remote approval from the tap applies only when there is no typed override and no tapped
        // PIN.
        var tapRemote = !hadInitialOverride && !tapPin && tap is not null && tap.Remote;
        if (tapPin) req.OverridePin = tap!.Pin!.Trim();
        if (tapRemote) req.RequestRemoteAuth = true;
        var res = await SendOrderOpRequestAsync(req, ct);

        var overridePrompt = allowOverridePrompt ? ManagerPinPrompt : null;
        var shown = false;
        var lowAnswers = 0;
        // A tapped PIN the server rejects for lacking permission already counts toward the
        // three-answer limit.
        if (tapPin && res.Value?.Code == "PERMISSION") lowAnswers++;
        // Marking shown here means a later prompt choosing remote approval ends the loop instead
        // of asking a second time.
        if (tapRemote)
        {
            shown = true;
            await AwaitRemoteIfPendingAsync(req, ct);
        }
        while (true)
        {
            // The loop continues only when prompting is allowed, the call succeeded and the server
            // returned OVERRIDE_DENIED, or returned PERMISSION with no typed initial override and
            // fewer than three such answers.
            if (overridePrompt is null || !res.Success
                || res.Value is not { } cur || !cur.IsError
                || (cur.Code != "OVERRIDE_DENIED"
                    && !(cur.Code == "PERMISSION" && !hadInitialOverride && lowAnswers < 3))) break;
            var decision = await overridePrompt(cur.Message);
            // A null decision means the prompt was cancelled, so the last server answer is
            // returned as is.
            if (decision is null) break; // cancelled — keep the verdict
            if (decision.RequestRemote)
            {
                if (shown) break;
                shown = true;
                req.RequestRemoteAuth = true;
                res = await SendOrderOpRequestAsync(req, ct);
                // A true result re-checks the current answer; anything else stops the loop.
                if (await AwaitRemoteIfPendingAsync(req, ct)) continue;
                break;
            }
            if (string.IsNullOrWhiteSpace(decision.Pin)) break;
            req.OverridePin = decision.Pin.Trim();
            // Clearing the remote-auth state makes the server judge the new PIN alone, and it lets
            // the accepted-PIN callback below fire.
            req.RequestRemoteAuth = false;
            req.AuthRequestId = null;
            res = await SendOrderOpRequestAsync(req, ct);
            if (res.Value?.Code == "PERMISSION") { lowAnswers++; }
        }
        // The message is replaced only when the limit was reached and the final answer is still
        // PERMISSION.
        if (lowAnswers >= 3 && res.Value is { IsError: true, Code: "PERMISSION" })
            res.Value.Message = "Too many PINs without permission - ask another manager.";

        // Notices are raised only for a successful, non-error answer with at least one notice.
        if (res.Success && res.Value is { IsError: false } rv && rv.Notices is { Count: > 0 } notices)
            OrderOpNotices?.Invoke(notices);

        // Hand the typed key back only when it authorized the operation locally.
        if (overridePinAccepted != null && res.Success
            && res.Value is { IsError: false } val
            && val.override_accepted == true
            && req.AuthRequestId == null && !string.IsNullOrWhiteSpace(req.OverridePin))
            overridePinAccepted(req.OverridePin);

        return res;
    }

    #endregion

    #region Facility truth — site batch + fleet endpoint

    public async Task<ApiResult<Eods_Api>> GetCurrentEodAsync(CancellationToken ct = default)
    {
        var r = await GetCurrentEodPairAsync(ct);
        // Keeps the underlying HTTP status and falls back to a generic message when no error text
        // came back.
        if (!r.Success) return ApiResult<Eods_Api>.Fail(r.Error ?? "Couldn't resolve the current EOD.", r.HttpStatus);
        // The first entry is taken as the current EOD; a null or empty list gives
        // NoCurrentEodError.
        var eod = r.Value?.FirstOrDefault();
        return eod is null ? ApiResult<Eods_Api>.Fail(NoCurrentEodError) : ApiResult<Eods_Api>.Ok(eod);
    }

    /// <summary>
    /// Probes <c>{baseUrl}/Hello</c> with a short timeout (3 seconds unless
    /// <paramref name="timeout"/> is given). Returns null when the address is
    /// blank, the server answers with an error status, or the call fails.
    /// </summary>
    public async Task<Hello_Api?> GetHelloAsync(
        string baseUrl, TimeSpan? timeout = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(baseUrl)) return null;
        try
        {
            // The linked source lets either the caller's token or the timeout cancel the probe.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            cts.CancelAfter(timeout ?? TimeSpan.FromSeconds(3));
            using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl.TrimEnd('/') + "/Hello");
            using var response = await _http.SendAsync(request, cts.Token);
            if (!response.IsSuccessStatusCode) return null;
            var body = await response.Content.ReadAsStringAsync(cts.Token);
            return JsonSerializer.Deserialize<Hello_Api>(body, JsonOptions);
        }
        catch
        {
            // Timeouts, transport errors and malformed JSON all end up here as null.
            return null;
        }
    }

    #endregion
}
