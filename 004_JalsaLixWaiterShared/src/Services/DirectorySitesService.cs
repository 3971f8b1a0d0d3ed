using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The client of the cloud sign-in Directory: signing in (with its two-factor step and the kept
/// session of Keep-this-device), the account's sites and a POS token for one of them, report
/// shares and password links, and Get help's support tickets.
/// <para>
/// The wire: JSON with camelCase names, relative to <see cref="BaseUrl"/>. Every call but
/// <c>auth/*</c> and <c>links/*</c> carries <c>Authorization: Bearer &lt;directory token&gt;</c>.
/// <code>
/// POST   auth/signin        {userName, password, keep}  → SignInReply
/// POST   auth/two-factor    {pendingToken, code, keep}  → SignInReply
/// POST   auth/resume        {sessionId}                 → SignInReply  (a kept session → a token)
/// POST   auth/signout       {sessionId}                 → 204          (ends the token and the kept session)
/// GET    sites                                          → {sites: Site[], status: SiteStatusInfo[]}
/// POST   sites/{siteId}/pos-token                       → {token, expiresUtc}
/// GET    users                                          → DirectoryUserPick[]
/// GET    report-shares/config                           → ReportShareConfig
/// POST   report-shares      ReportShareNew              → ReportShareCreated
/// PUT    report-shares/{id}/content   (octet-stream)    → 204
/// GET    report-shares                                  → ReportShareInfo[]  (the account's own, newest first)
/// GET    report-shares/{id}                             → ReportShareInfo
/// GET    report-shares/{id}/content                     → the snapshot's bytes
/// GET    report-shares/{id}/views                       → ReportShareView[]
/// GET    links/{token}                                  → ReportLinkPeek
/// POST   links/{token}/open     {password}              → ReportLinkOpened
/// POST   links/{token}/content  {pass}                  → the snapshot's bytes
/// GET    support/config                                 → SupportConfig
/// GET    support/counts                                 → SupportInboxCounts
/// GET    support/tickets?scope=&amp;show=&amp;q=&amp;skip=&amp;take=      → SupportTicketPage
/// POST   support/tickets    SupportNewTicket            → SupportCreated
/// GET    support/tickets/{id}                           → SupportTicket
/// POST   support/tickets/{id}/messages  SupportNewMessage → SupportFollowUp
/// POST   support/messages/{messageId}/uploaded          → SupportUploaded
/// POST   support/tickets/{id}/draft/photos  SupportDraftPhotos → SupportDraftUploads
/// POST   support/tickets/{id}/draft/photos/uploaded     → SupportDraftChecked
/// DELETE support/tickets/{id}/draft/photos/{photoId}    → SupportDraft
/// POST   support/tickets/{id}/approve   SupportApprove  → SupportTicket
/// </code>
/// SignInReply is <c>{token, expiresUtc, sessionId?, twoFactorRequired, pendingToken?, sites?, status?}</c>.
/// Statuses: 401 not signed in, 403 not allowed, 404/410 gone, any other 4xx refused with
/// <c>{error}</c> saying why, no answer or 5xx unreachable. A password link answers 401 for a wrong
/// password <c>{error, triesLeft, lockedUntilUtc}</c>, 423 locked, 403 pass refused, 400 no
/// password, 429 too many tries.
/// </para>
/// The directory token lives only in memory. When it is missing or refused it is fetched again
/// from the kept session, else from the remembered password; an account with two-factor sign-in
/// and no kept session then has to sign in again.
/// </summary>
public class DirectorySitesService
{
    /// <summary>The setting (IAppStorage) that points the app at another Directory, e.g. a local stand-in.</summary>
    public const string BaseKey = "directory.base";

    /// <summary>The production Directory.</summary>
    public const string DefaultBase = "https://directory.venue-pos.example/api/";

    const string UnreachableText = "Couldn't reach the Directory — check the connection and try again.";
    const string SignInFirst = "Sign in to the Directory first.";

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    readonly HttpClient _http;
    readonly DirectorySession _session;
    readonly IAppStorage _storage;
    readonly SemaphoreSlim _auth = new(1, 1);
    string? _token, _tokenUser;
    (string User, SupportConfig Config)? _supportConfig;

    public DirectorySitesService(HttpClient http, DirectorySession session, IAppStorage storage)
    {
        _http = http;
        _session = session;
        _storage = storage;
        // Another account (or none) must not go on with the last one's token or settings.
        _session.AccountChanged += user =>
        {
            if (!Same(user, _tokenUser)) { _token = null; _tokenUser = null; }
            if (_supportConfig is { } c && !Same(user, c.User)) _supportConfig = null;
        };
    }

    /// <summary>Where the Directory answers: the <see cref="BaseKey"/> setting, else production.</summary>
    public string BaseUrl
    {
        get
        {
            var set = _storage.GetString(BaseKey);
            var b = string.IsNullOrWhiteSpace(set) ? DefaultBase : set.Trim();
            return b.EndsWith('/') ? b : b + "/";
        }
    }

    /// <summary>
    /// The Get help list the user last saw, with its filters, so a ticket's Back returns to it.
    /// </summary>
    public string? SupportListPath { get; set; }

    // ---- Sign-in ---------------------------------------------------------------------------

    /// <summary>
    /// Signs in with a user name and password. <paramref name="keep"/> asks the Directory to keep
    /// a session for this device (<see cref="DirectorySignInResult.KeptSessionId"/>). An account
    /// with two-factor sign-in answers <see cref="DirectorySignInStatus.TwoFactorRequired"/>; the
    /// code then goes to <see cref="VerifyTwoFactorAsync"/>. The caller remembers the account
    /// (<see cref="DirectorySession.Set"/>).
    /// </summary>
    public Task<DirectorySignInResult> SignInAsync(string userName, string password, bool keep = false, CancellationToken ct = default)
        => SignInCoreAsync("auth/signin", new { userName, password, keep }, userName, keep, "Wrong user name or password.", ct);

    /// <summary>The second step of a two-factor sign-in: the code for the pending sign-in.</summary>
    public Task<DirectorySignInResult> VerifyTwoFactorAsync(string userName, string pendingToken, string code, bool keep = false, CancellationToken ct = default)
        => SignInCoreAsync("auth/two-factor", new { pendingToken, code, keep }, userName, keep, "That code isn't right — try again.", ct);

    async Task<DirectorySignInResult> SignInCoreAsync(string path, object body, string userName, bool keep, string refused, CancellationToken ct)
    {
        try
        {
            using var req = Request(HttpMethod.Post, path, body, null);
            using var resp = await _http.SendAsync(req, ct);
            if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.BadRequest)
                return DirectorySignInResult.Invalid(await ErrorOf(resp, ct) ?? refused);
            if (!resp.IsSuccessStatusCode)
                return DirectorySignInResult.Unreachable(await ErrorOf(resp, ct) ?? UnreachableText);
            var reply = await resp.Content.ReadFromJsonAsync<SignInReply>(Json, ct);
            if (reply is { TwoFactorRequired: true, PendingToken: { } pending })
                return DirectorySignInResult.TwoFactor(pending);
            if (reply?.Token is not { } token)
                return DirectorySignInResult.Unreachable(UnreachableText);
            _token = token;
            _tokenUser = userName;
            return DirectorySignInResult.Success(reply.Sites ?? [], reply.Status) with
            {
                KeptSessionId = reply.SessionId,
                KeepFailed = keep && string.IsNullOrEmpty(reply.SessionId),
            };
        }
        catch (Exception e) when (Unreached(e, ct))
        {
            return DirectorySignInResult.Unreachable(UnreachableText);
        }
    }

    /// <summary>
    /// Signs this device out of the Directory: the token and the kept session end there too.
    /// False when the Directory couldn't be told; the token is forgotten here either way.
    /// </summary>
    public async Task<bool> SignOutAsync(CancellationToken ct = default)
    {
        var token = _token;
        _token = null;
        _tokenUser = null;
        _supportConfig = null;
        var kept = _session.Kept;
        if (token is null && kept is null) return true;
        try
        {
            using var req = Request(HttpMethod.Post, "auth/signout", new { sessionId = kept }, token);
            using var resp = await _http.SendAsync(req, ct);
            return resp.IsSuccessStatusCode || resp.StatusCode == HttpStatusCode.Unauthorized;
        }
        catch (Exception e) when (Unreached(e, ct))
        {
            return false;
        }
    }

    /// <summary>The signed-in account's sites, with how each one last reported in.</summary>
    public async Task<DirectorySignInResult> GetSitesAsync(CancellationToken ct = default)
    {
        var r = await CallAsync<SitesReply>(HttpMethod.Get, "sites", null, ct);
        return r.Ok ? DirectorySignInResult.Success(r.Value.Sites ?? [], r.Value.Status)
            : r.Status == DirectoryCallStatus.NotSignedIn ? DirectorySignInResult.Invalid(SignInFirst)
            : DirectorySignInResult.Unreachable(r.Error ?? UnreachableText);
    }

    /// <summary>A POS token the Directory mints for one of the account's sites.</summary>
    public async Task<PosTokenResult> GetPosTokenAsync(string siteId, CancellationToken ct = default)
    {
        var r = await CallAsync<PosTokenReply>(HttpMethod.Post, $"sites/{Uri.EscapeDataString(siteId)}/pos-token", null, ct);
        return r.Status switch
        {
            DirectoryCallStatus.Ok when r.Value.Token is { Length: > 0 } t => PosTokenResult.Ok(t, r.Value.ExpiresUtc),
            DirectoryCallStatus.NotSignedIn => PosTokenResult.NotSignedIn(),
            DirectoryCallStatus.Forbidden or DirectoryCallStatus.Gone => PosTokenResult.NotAllowed(),
            _ => PosTokenResult.Unreachable(r.Error ?? UnreachableText),
        };
    }

    /// <summary>The Directory's users this account may manage (Moderator or Admin).</summary>
    public async Task<DirectoryUsersResult> GetUsersAsync(CancellationToken ct = default)
    {
        var r = await CallAsync<List<DirectoryUserPick>>(HttpMethod.Get, "users", null, ct);
        return r.Status switch
        {
            DirectoryCallStatus.Ok => DirectoryUsersResult.Ok(r.Value ?? []),
            DirectoryCallStatus.NotSignedIn => DirectoryUsersResult.NotSignedIn(),
            DirectoryCallStatus.Forbidden => DirectoryUsersResult.Forbidden(),
            _ => DirectoryUsersResult.Unreachable(r.Error ?? UnreachableText),
        };
    }

    // ---- Report shares ---------------------------------------------------------------------

    public Task<DirectoryCall<ReportShareConfig>> GetReportShareConfigAsync(CancellationToken ct = default)
        => CallAsync<ReportShareConfig>(HttpMethod.Get, "report-shares/config", null, ct);

    /// <summary>
    /// Creates the share's row, then uploads its bytes. When only the upload fails the answer
    /// still carries the created row, so the same bytes can be sent to it again.
    /// </summary>
    public async Task<DirectoryCall<ReportShareCreated>> CreateReportShareAsync(ReportShareNew share, byte[] bytes, CancellationToken ct = default)
    {
        var made = await CallAsync<ReportShareCreated>(HttpMethod.Post, "report-shares", share, ct);
        if (!made.Ok) return made;
        var up = await UploadReportShareAsync(made.Value.Id, bytes, ct);
        return up.Ok ? made : new(up.Status, made.Value, up.Error, up.HttpStatus);
    }

    public Task<DirectoryCall<bool>> UploadReportShareAsync(string id, byte[] bytes, CancellationToken ct = default)
        => CallAsync(HttpMethod.Put, $"report-shares/{Uri.EscapeDataString(id)}/content", bytes, ct, (_, _) => Task.FromResult(true));

    /// <summary>The shares this account made, newest first.</summary>
    public Task<DirectoryCall<List<ReportShareInfo>>> ListReportSharesAsync(CancellationToken ct = default)
        => CallAsync<List<ReportShareInfo>>(HttpMethod.Get, "report-shares", null, ct);

    public Task<DirectoryCall<ReportShareInfo>> GetReportShareAsync(string id, CancellationToken ct = default)
        => CallAsync<ReportShareInfo>(HttpMethod.Get, $"report-shares/{Uri.EscapeDataString(id)}", null, ct);

    public Task<DirectoryCall<byte[]>> GetReportShareContentAsync(string id, CancellationToken ct = default)
        => CallAsync(HttpMethod.Get, $"report-shares/{Uri.EscapeDataString(id)}/content", null, ct, (c, t) => c.ReadAsByteArrayAsync(t));

    public Task<DirectoryCall<List<ReportShareView>>> GetReportShareViewsAsync(string id, CancellationToken ct = default)
        => CallAsync<List<ReportShareView>>(HttpMethod.Get, $"report-shares/{Uri.EscapeDataString(id)}/views", null, ct);

    /// <summary>A password link's metadata, before any password is asked. No sign-in needed.</summary>
    public Task<ReportLinkCall<ReportLinkPeek>> PeekReportLinkAsync(string token, CancellationToken ct = default)
        => LinkCallAsync(HttpMethod.Get, $"links/{Uri.EscapeDataString(token)}", null, ct, Read<ReportLinkPeek>);

    /// <summary>Opens a password link: the pass it answers reads the content for a while.</summary>
    public Task<ReportLinkCall<ReportLinkOpened>> OpenReportLinkAsync(string token, string password, CancellationToken ct = default)
        => LinkCallAsync(HttpMethod.Post, $"links/{Uri.EscapeDataString(token)}/open", new { password }, ct, Read<ReportLinkOpened>);

    public Task<ReportLinkCall<byte[]>> GetReportLinkContentAsync(string token, string pass, CancellationToken ct = default)
        => LinkCallAsync(HttpMethod.Post, $"links/{Uri.EscapeDataString(token)}/content", new { pass }, ct, (c, t) => c.ReadAsByteArrayAsync(t));

    // ---- Support ---------------------------------------------------------------------------

    /// <summary>
    /// What the signed-in account may do in Get help. Read once per account;
    /// <paramref name="refresh"/> reads it again (the daily allowance moved).
    /// </summary>
    public async Task<DirectoryCall<SupportConfig>> GetSupportConfigAsync(bool refresh = false)
    {
        var user = _session.UserName;
        if (!refresh && _supportConfig is { } c && Same(c.User, user))
            return DirectoryCall<SupportConfig>.Success(c.Config);
        var r = await CallAsync<SupportConfig>(HttpMethod.Get, "support/config", null, default);
        if (r.Ok && user is not null) _supportConfig = (user, r.Value);
        return r;
    }

    /// <summary>How many tickets wait as new in the support inbox; null when that can't be read.</summary>
    public async Task<int?> GetSupportNewCountAsync()
    {
        var r = await CallAsync<SupportInboxCounts>(HttpMethod.Get, "support/counts", null, default);
        return r.Ok ? r.Value?.New : null;
    }

    /// <summary>
    /// A page of tickets, newest first: <paramref name="scope"/> "mine" or "inbox", an optional
    /// status band and search text.
    /// </summary>
    public Task<DirectoryCall<SupportTicketPage>> ListSupportTicketsAsync(string scope, string? show = null, string? search = null, int skip = 0, int take = 50)
    {
        var q = $"support/tickets?scope={Uri.EscapeDataString(scope)}&skip={skip}&take={take}"
            + (string.IsNullOrWhiteSpace(show) ? "" : "&show=" + Uri.EscapeDataString(show))
            + (string.IsNullOrWhiteSpace(search) ? "" : "&q=" + Uri.EscapeDataString(search));
        return CallAsync<SupportTicketPage>(HttpMethod.Get, q, null, default);
    }

    /// <summary>
    /// Files a ticket. The answer holds the expiring upload addresses for the photos, voice notes
    /// and videos it announced; a null list means the Directory refused that media outright.
    /// </summary>
    public Task<DirectoryCall<SupportCreated>> CreateSupportTicketAsync(SupportNewTicket ticket)
        => CallAsync<SupportCreated>(HttpMethod.Post, "support/tickets", ticket, default);

    /// <summary>One ticket with its messages; support staff get its staff view (the draft reply) too.</summary>
    public Task<DirectoryCall<SupportTicket>> GetSupportTicketAsync(string id)
        => CallAsync<SupportTicket>(HttpMethod.Get, $"support/tickets/{Uri.EscapeDataString(id)}", null, default);

    /// <summary>Adds a follow-up to a ticket. The answer holds the message and the upload addresses for its photos.</summary>
    public Task<DirectoryCall<SupportFollowUp>> AddSupportFollowUpAsync(string ticketId, SupportNewMessage message)
        => CallAsync<SupportFollowUp>(HttpMethod.Post, $"support/tickets/{Uri.EscapeDataString(ticketId)}/messages", message, default);

    /// <summary>Says a message's uploads are all in; the answer is the Directory's check of each.</summary>
    public Task<DirectoryCall<SupportUploaded>> MarkSupportUploadedAsync(string messageId)
        => CallAsync<SupportUploaded>(HttpMethod.Post, $"support/messages/{Uri.EscapeDataString(messageId)}/uploaded", null, default);

    /// <summary>Adds <paramref name="photos"/> slots to a ticket's draft reply: one upload address each.</summary>
    public async Task<DirectoryCall<List<SupportUpload>>> AddSupportDraftPhotosAsync(string ticketId, int photos)
    {
        var r = await CallAsync<SupportDraftUploads>(HttpMethod.Post, $"support/tickets/{Uri.EscapeDataString(ticketId)}/draft/photos",
            new SupportDraftPhotos(photos), default);
        return r.Ok ? DirectoryCall<List<SupportUpload>>.Success(r.Value?.Uploads ?? [])
            : DirectoryCall<List<SupportUpload>>.Fail(r.Status, r.Error, r.HttpStatus);
    }

    /// <summary>Has the Directory check the draft's uploaded photos; the answer is the draft as it stands.</summary>
    public Task<DirectoryCall<SupportDraftChecked>> MarkSupportDraftPhotosUploadedAsync(string ticketId)
        => CallAsync<SupportDraftChecked>(HttpMethod.Post, $"support/tickets/{Uri.EscapeDataString(ticketId)}/draft/photos/uploaded", null, default);

    /// <summary>Takes one photo off a ticket's draft reply; the answer is the draft without it.</summary>
    public Task<DirectoryCall<SupportDraft>> RemoveSupportDraftPhotoAsync(string ticketId, string photoId)
        => CallAsync<SupportDraft>(HttpMethod.Delete,
            $"support/tickets/{Uri.EscapeDataString(ticketId)}/draft/photos/{Uri.EscapeDataString(photoId)}", null, default);

    /// <summary>
    /// Approves a ticket's draft reply, where the ticket asks for it: the reply goes to the venue with the
    /// photos named, with the verdict on the advice. The answer is the ticket as it now stands.
    /// </summary>
    public Task<DirectoryCall<SupportTicket>> ApproveSupportTicketAsync(string ticketId, SupportApprove approve)
        => CallAsync<SupportTicket>(HttpMethod.Post, $"support/tickets/{Uri.EscapeDataString(ticketId)}/approve", approve, default);

    // ---- The wire --------------------------------------------------------------------------

    Task<DirectoryCall<T>> CallAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct)
        => CallAsync(method, path, body, ct, Read<T>);

    /// <summary>
    /// One signed-in call. A refused token is dropped and fetched again once, so an expired token
    /// costs one extra round trip instead of a sign-in.
    /// </summary>
    async Task<DirectoryCall<T>> CallAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct,
        Func<HttpContent, CancellationToken, Task<T>> read)
    {
        try
        {
            for (var attempt = 0; ; attempt++)
            {
                var token = await TokenAsync(ct);
                if (token is null) return DirectoryCall<T>.Fail(DirectoryCallStatus.NotSignedIn, SignInFirst, 401);
                using var req = Request(method, path, body, token);
                using var resp = await _http.SendAsync(req, ct);
                if (resp.StatusCode == HttpStatusCode.Unauthorized && attempt == 0)
                {
                    if (_token == token) _token = null;
                    continue;
                }
                if (resp.IsSuccessStatusCode) return DirectoryCall<T>.Success(await read(resp.Content, ct));
                var code = (int)resp.StatusCode;
                var status = code switch
                {
                    401 => DirectoryCallStatus.NotSignedIn,
                    403 => DirectoryCallStatus.Forbidden,
                    404 or 410 => DirectoryCallStatus.Gone,
                    >= 400 and < 500 => DirectoryCallStatus.Refused,
                    _ => DirectoryCallStatus.Unreachable,
                };
                return DirectoryCall<T>.Fail(status, await ErrorOf(resp, ct), code);
            }
        }
        catch (Exception e) when (Unreached(e, ct))
        {
            return DirectoryCall<T>.Fail(DirectoryCallStatus.Unreachable, UnreachableText);
        }
    }

    /// <summary>A password-link call: no sign-in, and the refusals say how many tries are left.</summary>
    async Task<ReportLinkCall<T>> LinkCallAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct,
        Func<HttpContent, CancellationToken, Task<T>> read)
    {
        try
        {
            using var req = Request(method, path, body, null);
            using var resp = await _http.SendAsync(req, ct);
            if (resp.IsSuccessStatusCode) return new(ReportLinkStatus.Ok, await read(resp.Content, ct));
            var why = await LinkErrorOf(resp, ct);
            var status = (int)resp.StatusCode switch
            {
                404 or 410 => ReportLinkStatus.Gone,
                401 => ReportLinkStatus.WrongPassword,
                423 => ReportLinkStatus.Locked,
                403 => ReportLinkStatus.PassRefused,
                400 => ReportLinkStatus.NoPassword,
                429 => ReportLinkStatus.TooMany,
                _ => ReportLinkStatus.Unreachable,
            };
            return new(status, default!, why?.TriesLeft, why?.LockedUntilUtc, why?.Error);
        }
        catch (Exception e) when (Unreached(e, ct))
        {
            return ReportLinkCall<T>.Fail(ReportLinkStatus.Unreachable);
        }
    }

    /// <summary>
    /// The token for the signed-in account: the one in hand, else one from the kept session,
    /// else one from the remembered password. Null when none can be had without the user.
    /// </summary>
    async Task<string?> TokenAsync(CancellationToken ct)
    {
        var user = _session.UserName;
        if (string.IsNullOrEmpty(user) || _session.IsLocalMode) return null;
        if (_token is { } held && Same(_tokenUser, user)) return held;
        await _auth.WaitAsync(ct);
        try
        {
            if (_token is { } again && Same(_tokenUser, user)) return again;
            SignInReply? reply = null;
            var kept = _session.Kept;
            if (kept is not null) reply = await AuthAsync("auth/resume", new { sessionId = kept }, ct);
            if (reply?.Token is null && _session.Password is { Length: > 0 } password)
                reply = await AuthAsync("auth/signin", new { userName = user, password, keep = false }, ct);
            if (reply?.Token is not { } token) return null;
            // A session the Directory renewed is remembered in place of the old one.
            if (kept is not null && reply.SessionId is { Length: > 0 } renewed && renewed != kept)
                _session.SetKept(user, renewed);
            _token = token;
            _tokenUser = user;
            return token;
        }
        finally { _auth.Release(); }
    }

    /// <summary>A quiet sign-in; null when the Directory says no (or wants a two-factor code).</summary>
    async Task<SignInReply?> AuthAsync(string path, object body, CancellationToken ct)
    {
        using var req = Request(HttpMethod.Post, path, body, null);
        using var resp = await _http.SendAsync(req, ct);
        if (resp.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.BadRequest
            or HttpStatusCode.NotFound or HttpStatusCode.Gone)
            return null;
        resp.EnsureSuccessStatusCode();
        var reply = await resp.Content.ReadFromJsonAsync<SignInReply>(Json, ct);
        return reply is { TwoFactorRequired: true } ? null : reply;
    }

    HttpRequestMessage Request(HttpMethod method, string path, object? body, string? token)
    {
        var req = new HttpRequestMessage(method, new Uri(new Uri(BaseUrl), path));
        if (token is not null) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is byte[] bytes)
        {
            req.Content = new ByteArrayContent(bytes);
            req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        }
        else if (body is not null) req.Content = JsonContent.Create(body, body.GetType(), options: Json);
        return req;
    }

    static async Task<T> Read<T>(HttpContent content, CancellationToken ct)
        => (await content.ReadFromJsonAsync<T>(Json, ct))!;

    /// <summary>The Directory's own words for a refusal: <c>{error}</c> or <c>{message}</c>, or short plain text.</summary>
    static async Task<string?> ErrorOf(HttpResponseMessage resp, CancellationToken ct)
        => (await LinkErrorOf(resp, ct))?.Error;

    static async Task<LinkRefusal?> LinkErrorOf(HttpResponseMessage resp, CancellationToken ct)
    {
        var text = (await resp.Content.ReadAsStringAsync(ct)).Trim();
        if (text.Length == 0) return null;
        if (text.StartsWith('{'))
        {
            try
            {
                var r = JsonSerializer.Deserialize<LinkRefusal>(text, Json);
                return r is null ? null : r with { Error = string.IsNullOrWhiteSpace(r.Error) ? r.Message : r.Error };
            }
            catch (JsonException) { return null; }
        }
        return text.StartsWith('<') || text.Length > 300 ? null : new LinkRefusal(text, null, null, null);
    }

    /// <summary>
    /// No answer: the network failed, the answer wasn't what the wire promises, or the wait ran
    /// out. A cancel the caller asked for is not caught.
    /// </summary>
    static bool Unreached(Exception e, CancellationToken ct)
        => e is HttpRequestException or JsonException or NotSupportedException or InvalidOperationException
           || (e is OperationCanceledException && !ct.IsCancellationRequested);

    static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    sealed record SignInReply(string? Token, DateTimeOffset? ExpiresUtc, string? SessionId, bool TwoFactorRequired,
        string? PendingToken, List<Site>? Sites, List<SiteStatusInfo>? Status);

    sealed record SitesReply(List<Site>? Sites, List<SiteStatusInfo>? Status);

    sealed record PosTokenReply(string? Token, DateTimeOffset ExpiresUtc);

    sealed record LinkRefusal(string? Error, string? Message, int? TriesLeft, DateTimeOffset? LockedUntilUtc);
}
