using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using JalsaLix.ApiContracts;
using static JalsaLix.ApiContracts.MobileReports;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The venue service client: where calls go, as whom, and how one call travels. Every operation is
/// <c>POST {base}/{op}</c> with the request as JSON and the declared result as the JSON reply
/// (<c>GET {base}/Hello</c> needs no sign-in). The operations themselves live in the other parts.
/// </summary>
public partial class JalsaLixApi
{
    private readonly HttpClient _http;

    public JalsaLixApi(HttpClient http) => _http = http;

    /// <summary>
    /// Property names go on the wire exactly as the contracts declare them, so there is no naming
    /// policy; reading ignores case so a differently cased answer still binds.
    /// </summary>
    public static JsonSerializerOptions JsonOptions { get; } = new() { PropertyNameCaseInsensitive = true };

    public const string NoCurrentEodError = "No EODs yet.";
    private const string NoSiteError = "No venue service is selected.";

    #region Where calls go and as whom

    /// <summary>The selected venue service's base address, without a trailing slash; null until a site is applied.</summary>
    public string? EffectiveBaseUrl { get; private set; }

    public bool IsSiteSelected => !string.IsNullOrWhiteSpace(EffectiveBaseUrl);

    /// <summary>Points every later call at this venue service base (null or blank: none selected).</summary>
    public void UseBaseUrl(string? baseUrl)
        => EffectiveBaseUrl = string.IsNullOrWhiteSpace(baseUrl) ? null : baseUrl.Trim().TrimEnd('/');

    /// <summary>Sent as <c>Authorization: Bearer</c>; empty means signed out.</summary>
    public string? BearerToken { get; set; }

    /// <summary>The user the service signed in (a terminal, or a back-office user).</summary>
    public Guid UserId { get; set; }

    /// <summary>The operator signed in on top of the terminal, when there is one.</summary>
    public Guid? OperatorUserId { get; set; }

    /// <summary>Whose token is in effect: the operator's when one is signed in.</summary>
    public Guid EffectiveUserId => OperatorUserId ?? UserId;

    #endregion

    #region State the UI installs or reads

    /// <summary>Asks a manager for a PIN (or remote approval) with the server's refusal text; null when cancelled.</summary>
    public Func<string, Task<PinPromptResult?>>? ManagerPinPrompt { get; set; }

    /// <summary>Shows the wait for a remote approval (request id, seconds it stays open); null when closed without an answer.</summary>
    public Func<Guid, int, Task<AuthRequestDto_Api?>>? RemoteAuthWait { get; set; }

    /// <summary>The printing area stamped on tracked writes as <c>ActingCrId</c>.</summary>
    public Func<Guid?>? ActingCrIdProvider { get; set; }

    /// <summary>Non-blocking notices a successful order op brought back.</summary>
    public event Action<IReadOnlyList<string>>? OrderOpNotices;

    /// <summary>Whether the POS checks permissions at tap time (learnt from its order-op capabilities).</summary>
    public bool PosChecksAtTap { get; private set; }

    /// <summary>The venue's trading-day start, once read from the service.</summary>
    public TimeSpan? DayStart { get; private set; }

    #endregion

    #region Terminal identity

    /// <summary>The service refused the terminal's sign-in again; refresh stays off until <see cref="ResumeTerminalRefresh"/>.</summary>
    public event Action? TerminalLoginRefused;

    /// <summary>The service refused the terminal's device licence (the reason starts with <see cref="DeviceLicence_Api.RefusedPrefix"/>).</summary>
    public event Action<string>? DeviceLicenceRefused;

    private (Guid CrId, string Secret)? _terminal;
    private volatile bool _terminalRefreshOff;
    private readonly SemaphoreSlim _signInAgain = new(1, 1);

    /// <summary>
    /// Signs in as this terminal at the selected service and keeps the identity, so a token the
    /// service later turns down (401) is renewed by signing in again.
    /// </summary>
    public async Task<ApiResult<LoginResponse_Api>> TerminalSignInAsync(Guid crId, string secret, CancellationToken ct = default)
    {
        if (EffectiveBaseUrl is not { } at) return ApiResult<LoginResponse_Api>.Fail(NoSiteError);
        var login = await TerminalLoginAtAsync(at, crId, secret, ct);
        if (login is { Success: true, Value: { IsError: false, Token.Length: > 0 } answer })
        {
            _terminal = (crId, secret);
            _terminalRefreshOff = false;
            SignedInAs(answer);
        }
        return login;
    }

    /// <summary>Forgets the token, the users and the terminal identity.</summary>
    public void SignOut()
    {
        _terminal = null;
        BearerToken = null;
        UserId = Guid.Empty;
        OperatorUserId = null;
    }

    /// <summary>Lets a refused terminal sign in again (the refusal was a passing flap).</summary>
    public void ResumeTerminalRefresh() => _terminalRefreshOff = false;

    private void SignedInAs(LoginResponse_Api answer)
    {
        BearerToken = answer.Token;
        UserId = answer.UserId;
        OperatorUserId = null;
    }

    /// <summary>
    /// After a 401 on <paramref name="refusedToken"/>: signs the kept terminal in again, once for
    /// all calls that failed together. True when a new token is in place to resend with.
    /// </summary>
    private async Task<bool> SignInAgainAsync(string? refusedToken, CancellationToken ct)
    {
        if (_terminal is null || _terminalRefreshOff) return false;
        await _signInAgain.WaitAsync(ct);
        try
        {
            // Another call renewed the token while this one waited.
            if (BearerToken != refusedToken) return !string.IsNullOrEmpty(BearerToken);
            if (_terminal is not { } id || _terminalRefreshOff || EffectiveBaseUrl is not { } at) return false;
            var login = await TerminalLoginAtAsync(at, id.CrId, id.Secret, ct);
            if (login is { Success: true, Value: { IsError: false, Token.Length: > 0 } answer })
            {
                SignedInAs(answer);
                return true;
            }
            // No answer or a server fault says nothing about the identity: the next 401 tries again.
            if (login.HttpStatus is not (401 or 403) && login.Value is not { IsError: true }) return false;
            _terminalRefreshOff = true;
            var why = login.Value?.Message ?? login.Error ?? "";
            if (why.StartsWith(DeviceLicence_Api.RefusedPrefix, StringComparison.Ordinal)) DeviceLicenceRefused?.Invoke(why);
            else TerminalLoginRefused?.Invoke();
            return false;
        }
        finally { _signInAgain.Release(); }
    }

    #endregion

    #region Send policy

    private readonly AsyncLocal<PosSendPolicy?> _sendPolicy = new();

    /// <summary>
    /// Puts every call made in this async flow under <paramref name="policy"/> (send caps, resends
    /// of a lost answer, slow notes) until the returned scope is disposed.
    /// </summary>
    public IDisposable UseSendPolicy(PosSendPolicy policy)
    {
        var outer = _sendPolicy.Value;
        _sendPolicy.Value = policy;
        return new SendPolicyScope(_sendPolicy, outer);
    }

    private sealed class SendPolicyScope(AsyncLocal<PosSendPolicy?> slot, PosSendPolicy? outer) : IDisposable
    {
        public void Dispose() => slot.Value = outer;
    }

    #endregion

    #region Call shapes

    private Task<ApiResult<PagedResult_Api<T>>> PostEntityListAsync<T>(string op, EntityListRequest_Api request, CancellationToken ct)
        => PostAsync<EntityListRequest_Api, PagedResult_Api<T>>(op, request, ct);

    /// <summary>Writes, and single reads, answered as one entity inside <see cref="EntityResult_Api{T}"/>.</summary>
    private Task<ApiResult<EntityResult_Api<T>>> PostEntityWriteAsync<TReq, T>(string op, TReq body, CancellationToken ct)
        => PostAsync<TReq, EntityResult_Api<T>>(op, body, ct);

    private Task<ApiResult<PagedResult_Api<T>>> PostFilteredListAsync<TReq, T>(string op, TReq request, CancellationToken ct)
        => PostAsync<TReq, PagedResult_Api<T>>(op, request, ct);

    /// <summary>Calls whose reply is the response type itself, not wrapped.</summary>
    private Task<ApiResult<TResp>> PostOrderOpsAsync<TReq, TResp>(string op, TReq body, CancellationToken ct)
        => PostAsync<TReq, TResp>(op, body, ct);

    /// <summary>
    /// One operation at the selected service with the current token. A 401 while a terminal
    /// identity is kept signs in again and sends once more.
    /// </summary>
    private async Task<ApiResult<TResp>> PostAsync<TReq, TResp>(string op, TReq body, CancellationToken ct)
    {
        if (EffectiveBaseUrl is not { } at) return ApiResult<TResp>.Fail(NoSiteError);
        var json = JsonSerializer.Serialize(body, JsonOptions);
        var token = BearerToken;
        var res = await SendAsync<TResp>($"{at}/{op}", json, token, ct);
        if (res.HttpStatus == 401 && await SignInAgainAsync(token, ct))
            res = await SendAsync<TResp>($"{at}/{op}", json, BearerToken, ct);
        return res;
    }

    /// <summary>One operation at an explicit service base with an explicit token (pairing, terminal sign-in, unpairing).</summary>
    private Task<ApiResult<TResp>> PostAtAsync<TReq, TResp>(string baseUrl, string op, TReq body, string? token, CancellationToken ct)
        => SendAsync<TResp>($"{baseUrl.TrimEnd('/')}/{op}", JsonSerializer.Serialize(body, JsonOptions), token, ct);

    /// <summary>
    /// Sends under the flow's <see cref="PosSendPolicy"/>, if any: each attempt is capped, and a
    /// lost answer is sent again only when the call is replay-safe.
    /// </summary>
    private async Task<ApiResult<TResp>> SendAsync<TResp>(string url, string json, string? token, CancellationToken ct)
    {
        if (_sendPolicy.Value is not { } policy) return await SendOnceAsync<TResp>(url, json, token, null, ct);
        for (var attempt = 0; ; attempt++)
        {
            policy.SendCap = attempt == 0 ? policy.FirstSendCap : policy.RetrySendCap;
            var watch = Stopwatch.StartNew();
            ApiResult<TResp> res;
            using (policy.WatchSlowSend())
                res = await SendOnceAsync<TResp>(url, json, token, policy.SendCap, ct);
            policy.NoteSent(attempt, res.Success, res.HttpStatus, watch.ElapsedMilliseconds);
            if (!policy.ReplaySafe || attempt >= policy.MaxRetries
                || !PosSendPolicy.IsUnknownOutcome(res.Success, res.HttpStatus)
                || !await policy.WaitBeforeResendAsync(attempt + 1, ct))
                return res;
        }
    }

    /// <summary>
    /// One POST. The caller's cancel throws; a timeout is <see cref="PosSendPolicy.TimedOutStatus"/>
    /// and, like a network failure, counts as no answer.
    /// </summary>
    private async Task<ApiResult<TResp>> SendOnceAsync<TResp>(
        string url, string json, string? token, TimeSpan? cap, CancellationToken ct)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        if (cap is { } c) cts.CancelAfter(c);
        int status;
        string text;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var response = await _http.SendAsync(request, cts.Token);
            status = (int)response.StatusCode;
            text = await response.Content.ReadAsStringAsync(cts.Token);
            if (!response.IsSuccessStatusCode) return ApiResult<TResp>.Fail(ErrorText(text, status, response.ReasonPhrase), status);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return ApiResult<TResp>.Unanswered("The service did not answer in time.", PosSendPolicy.TimedOutStatus);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            return ApiResult<TResp>.Unanswered("The service could not be reached: " + ex.Message);
        }

        TResp? value;
        try { value = string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<TResp>(text, JsonOptions); }
        catch (JsonException ex) { return ApiResult<TResp>.Fail("The service's answer could not be read: " + ex.Message, status); }
        if (value is OrderOpsResponse_Api { Order: { } order }) _stamps[order.order_id] = (order.stamp, order.content_stamp);
        return ApiResult<TResp>.Answered(value, status);
    }

    /// <summary>The server's own message when the body carries one, else the status line.</summary>
    private static string ErrorText(string body, int status, string? reason)
    {
        try
        {
            if (body.TrimStart().StartsWith('{')
                && JsonSerializer.Deserialize<BaseApiResponse>(body, JsonOptions)?.Message is { Length: > 0 } message)
                return message;
        }
        catch (JsonException) { }
        var plain = body.Trim();
        return plain.Length is > 0 and <= 300 && !plain.StartsWith('<') ? plain : $"HTTP {status} {reason}".TrimEnd();
    }

    #endregion

    #region Order ops

    // The last stamp and content stamp seen per order, so a send that expects a stamp can name its content too.
    private readonly ConcurrentDictionary<Guid, (long Stamp, long Content)> _stamps = new();
    // The answer each request last got, so a remote approval can replace the verdict its caller holds.
    private readonly ConditionalWeakTable<OrderOpsRequest_Api, ApiResult<OrderOpsResponse_Api>> _lastOrderOpReply = new();

    /// <summary>The content stamp last seen with <paramref name="stamp"/> on this order; null when not seen.</summary>
    private long? ContentStampFor(Guid orderId, long stamp)
        => _stamps.TryGetValue(orderId, out var seen) && seen.Stamp == stamp ? seen.Content : null;

    /// <summary>One batch to <c>POST /order-op</c>.</summary>
    private async Task<ApiResult<OrderOpsResponse_Api>> SendOrderOpRequestAsync(OrderOpsRequest_Api req, CancellationToken ct)
    {
        var res = await PostAsync<OrderOpsRequest_Api, OrderOpsResponse_Api>("order-op", req, ct);
        _lastOrderOpReply.AddOrUpdate(req, res);
        return res;
    }

    /// <summary>
    /// When the last answer to <paramref name="req"/> waits on a remote approval, shows the wait and,
    /// once it ends with an answer, sends the batch again with the approval's id. The new verdict
    /// replaces the pending one in the result the caller holds. False when nothing was pending or
    /// the wait closed without an answer.
    /// </summary>
    private async Task<bool> AwaitRemoteIfPendingAsync(OrderOpsRequest_Api req, CancellationToken ct)
    {
        if (!_lastOrderOpReply.TryGetValue(req, out var pending)
            || pending.Value is not { AuthRequestId: { } authRequestId } answer) return false;
        req.AuthRequestId = authRequestId;
        if (RemoteAuthWait is not { } wait || await wait(authRequestId, answer.AuthExpiresInSec) is null) return false;
        var verdict = await SendOrderOpRequestAsync(req, ct);
        pending.Adopt(verdict);
        _lastOrderOpReply.AddOrUpdate(req, pending);
        return true;
    }

    #endregion

    #region Service state calls

    /// <summary>The current EOD and the one before it, current first.</summary>
    public Task<ApiResult<List<Eods_Api>>> GetCurrentEodPairAsync(CancellationToken ct = default)
        => PostOrderOpsAsync<object?, List<Eods_Api>>("GetCurrentEodPair", null, ct);

    /// <summary>The Hello probe at any address (3 s unless <paramref name="timeout"/>); null when it does not answer.</summary>
    public Task<Hello_Api?> GetHelloAtAsync(string baseUrl, CancellationToken ct = default, TimeSpan? timeout = null)
        => GetHelloAsync(baseUrl, timeout, ct);

    /// <summary>What till package the service serves; 401/403 mean the service refuses this till.</summary>
    public Task<ApiResult<TillUpdateResponse_Api>> GetTillUpdateAsync(string appVersion, CancellationToken ct = default)
        => PostOrderOpsAsync<TillUpdateRequest_Api, TillUpdateResponse_Api>(
            "GetTillUpdate", new TillUpdateRequest_Api { app_version = appVersion }, ct);

    /// <summary>
    /// Streams the service's till package into <paramref name="file"/>, reporting the bytes written
    /// so far. A service that sends nothing for <paramref name="stall"/> ends the download as no
    /// answer. The value is the number of bytes written.
    /// </summary>
    public async Task<ApiResult<long>> DownloadTillUpdateFileAsync(
        string fileName, Stream file, Action<long>? progress, TimeSpan stall, CancellationToken ct = default)
    {
        if (EffectiveBaseUrl is not { } at) return ApiResult<long>.Fail(NoSiteError);
        using var quiet = CancellationTokenSource.CreateLinkedTokenSource(ct);
        quiet.CancelAfter(stall);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{at}/GetTillUpdateFile")
            {
                Content = new StringContent(JsonSerializer.Serialize(new TillUpdateFileRequest_Api { file_name = fileName }, JsonOptions),
                    Encoding.UTF8, "application/json"),
            };
            if (!string.IsNullOrEmpty(BearerToken)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, quiet.Token);
            var status = (int)response.StatusCode;
            if (!response.IsSuccessStatusCode)
                return ApiResult<long>.Fail(ErrorText(await response.Content.ReadAsStringAsync(quiet.Token), status, response.ReasonPhrase), status);
            await using var body = await response.Content.ReadAsStreamAsync(quiet.Token);
            var buffer = new byte[81920];
            long written = 0;
            int read;
            while ((read = await body.ReadAsync(buffer, quiet.Token)) > 0)
            {
                await file.WriteAsync(buffer.AsMemory(0, read), ct);
                written += read;
                progress?.Invoke(written);
                // Every chunk restarts the stall clock.
                quiet.CancelAfter(stall);
            }
            return ApiResult<long>.Answered(written, status);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return ApiResult<long>.Unanswered($"The service sent nothing for {stall.TotalSeconds:0} s.", PosSendPolicy.TimedOutStatus);
        }
        catch (Exception ex) when (ex is HttpRequestException or HttpIOException)
        {
            return ApiResult<long>.Unanswered("The service could not be reached: " + ex.Message);
        }
    }

    #endregion

    #region Dates and times on the wire

    /// <summary>
    /// Dates go up as venue wall-clock time with no zone: a UTC reading is turned into venue time,
    /// any other value is taken as the venue's own clock.
    /// </summary>
    private static DateTime? VenueClock(DateTime? when) => when switch
    {
        null => null,
        { Kind: DateTimeKind.Utc } utc => VenueTime.FromUtc(utc),
        { } wall => DateTime.SpecifyKind(wall, DateTimeKind.Unspecified),
    };

    /// <summary>A time-of-day filter as the contracts take it ("HH:mm"); null when not set.</summary>
    public static string? TimeOfDayString(TimeSpan? time)
        => time is { } t ? $"{t.Hours:00}:{t.Minutes:00}" : null;

    #endregion
}
