// Stand-in for the cloud sign-in Directory ("https://directory.venue-pos.example/api/") that the
// JalsaLix client talks to through DirectorySitesService: sign-in with its two-factor step and the
// kept session of Keep this device, the account's sites and a POS token for one of them, report
// shares with their password links, and Get help's support tickets with the addresses their media
// is uploaded to. It keeps everything in memory and starts from seed.json.
//
// The wire is the one DirectorySitesService's top comment lists: JSON with camelCase names under
// {base} = http://127.0.0.1:3930/api/, Authorization: Bearer <directory token> on every call but
// auth/* and links/*; refusals are {error} with 400/401/403/404/410/413/423/429. Media goes to
// PUT/GET http://127.0.0.1:3930/media/{key} (the upload addresses tickets hand out).
//
// Two-factor: an account with "twoFactor" gets its code in this program's log, in place of an
// e-mail. POS tokens are signed with the key the venue service stand-in shares (see PosTokens.cs).
//
// Settings (appsettings, environment or command line, e.g. --urls http://127.0.0.1:4000
// --SeedFile other.json): Urls (default http://127.0.0.1:3930), PathBase (default /api),
// SeedFile (default seed.json beside the program), PosTokenKey (the key shared with the venue
// service, default "jalsalix-local-directory-key"), PublicBase (the origin upload addresses name;
// default the origin each call came in on).
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using DirectoryService;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:3930");
var pathBase = "/" + (builder.Configuration["PathBase"] ?? "/api").Trim('/');
var seedFile = builder.Configuration["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var posKey = builder.Configuration["PosTokenKey"] ?? "jalsalix-local-directory-key";
var publicBase = builder.Configuration["PublicBase"]?.TrimEnd('/');

var store = DirectoryStore.Load(seedFile);
var support = store.SupportSettings;
// A body may be as large as the largest thing the stand-in takes: a video, or a report share.
var largest = new[] { support.MaxPhotoBytes, support.MaxVoiceBytes, support.MaxVideoBytes, store.ShareSettings.MaxBytes }.Max();
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = largest + 65536);
// The page uploads support media straight from the browser, so other origins may call.
builder.Services.AddCors();

var app = builder.Build();
app.UseCors(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod());
var api = app.MapGroup(pathBase);
var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
string Origin(HttpContext http) => publicBase ?? $"{http.Request.Scheme}://{http.Request.Host}";

// ---- Sign-in ------------------------------------------------------------------------------

api.MapPost("/auth/signin", async (HttpContext http) =>
{
    var body = await Json.BodyAsync<SignInBody>(http);
    if (string.IsNullOrWhiteSpace(body?.UserName) || string.IsNullOrEmpty(body.Password))
        return Json.Refuse(400, "Enter your user name and password.");
    SeedUser? user;
    lock (store.Gate)
    {
        user = store.UserByName(body.UserName);
        if (user is null || !Secrets.SameText(user.Password, body.Password))
            return Json.Refuse(401, "Wrong user name or password.");
        if (user.TwoFactor)
        {
            var pending = Secrets.NewKey();
            var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            store.Pendings[pending] = new Pending { UserId = user.Id, Code = code, Until = DateTimeOffset.UtcNow + DirectoryStore.PendingLife };
            app.Logger.LogWarning("Two-factor code for {User}: {Code} (in place of the e-mail)", user.UserName, code);
            return Json.Ok(new { twoFactorRequired = true, pendingToken = pending });
        }
    }
    return await SignedInAsync(user, body.Keep);
});

api.MapPost("/auth/two-factor", async (HttpContext http) =>
{
    var body = await Json.BodyAsync<TwoFactorBody>(http);
    if (string.IsNullOrWhiteSpace(body?.PendingToken) || string.IsNullOrWhiteSpace(body.Code))
        return Json.Refuse(400, "Enter the code you were sent.");
    SeedUser? user;
    lock (store.Gate)
    {
        if (!store.Pendings.TryGetValue(body.PendingToken, out var pending) || pending.Until <= DateTimeOffset.UtcNow)
        {
            store.Pendings.Remove(body.PendingToken);
            return Json.Refuse(401, "This sign-in has expired: start again with your password.");
        }
        if (!Secrets.SameText(pending.Code, body.Code.Trim()))
        {
            // A few wrong codes end the sign-in, so a code can't be guessed.
            if (++pending.Tries >= DirectoryStore.CodeTries) store.Pendings.Remove(body.PendingToken);
            return Json.Refuse(401, pending.Tries >= DirectoryStore.CodeTries
                ? "Too many wrong codes: start again with your password."
                : "That code isn't right — try again.");
        }
        store.Pendings.Remove(body.PendingToken);
        user = store.UserById(pending.UserId);
        if (user is null) return Json.Refuse(401, "This account is gone.");
    }
    return await SignedInAsync(user, body.Keep);
});

// A kept session gives a new token without the password (and without the code).
api.MapPost("/auth/resume", async (HttpContext http) =>
{
    var body = await Json.BodyAsync<SessionBody>(http);
    lock (store.Gate)
    {
        var user = store.KeptUser(body?.SessionId);
        if (user is null) return Json.Refuse(401, "This device's sign-in has ended: sign in again.");
        var (token, until, _) = store.Issue(user, keep: false);
        return Json.Ok(new { token, expiresUtc = until, sessionId = body!.SessionId, twoFactorRequired = false });
    }
});

api.MapPost("/auth/signout", async (HttpContext http) =>
{
    var body = await Json.BodyAsync<SessionBody>(http);
    lock (store.Gate)
    {
        if (Json.Bearer(http) is { } token) store.Tokens.Remove(token);
        if (body?.SessionId is { } kept) store.Kept.Remove(kept);
    }
    return Results.NoContent();
});

// ---- Sites and accounts -------------------------------------------------------------------

api.MapGet("/sites", async (HttpContext http) =>
{
    List<SeedSite> sites;
    lock (store.Gate)
    {
        if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
        sites = store.SitesOf(user);
    }
    return Json.Ok(new { sites, status = await StatusAsync(sites) });
});

api.MapPost("/sites/{siteId}/pos-token", (string siteId, HttpContext http) =>
{
    lock (store.Gate)
    {
        if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
        var member = user.Sites.FirstOrDefault(m => string.Equals(m.SiteId, siteId, StringComparison.OrdinalIgnoreCase));
        if (member is null || store.Site(siteId) is not { } site) return Json.Refuse(404, "This account has no such site.");
        if (string.IsNullOrWhiteSpace(member.PosUser)) return Json.Refuse(403, $"This account has no sign-in at {site.Name}.");
        var until = DateTimeOffset.UtcNow + PosTokens.Life;
        return Json.Ok(new { token = PosTokens.Mint(posKey, site.Id, member.PosUser, user.UserName, until), expiresUtc = until });
    }
});

api.MapGet("/users", (HttpContext http) =>
{
    lock (store.Gate)
    {
        if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
        if (user.Role is not ("Admin" or "Moderator")) return Json.Refuse(403, "Listing accounts needs Moderator or Admin.");
        return Json.Ok(store.Users.Select(u => new { id = u.Id, displayName = u.DisplayName, userName = u.UserName, email = u.Email }));
    }
});

ShareRoutes.Map(api, store);
SupportRoutes.Map(api, store, Origin);
MediaStore.Map(app, store);

app.Logger.LogInformation("Directory stand-in on {Base} with {Users} accounts and {Sites} sites", pathBase, store.Users.Count, store.Sites.Count);
app.Run();

// The answer to a sign-in that went through: a token, a kept session when asked, the sites.
async Task<IResult> SignedInAsync(SeedUser user, bool keep)
{
    (string Token, DateTimeOffset Until, string? SessionId) issued;
    List<SeedSite> sites;
    lock (store.Gate)
    {
        issued = store.Issue(user, keep);
        sites = store.SitesOf(user);
    }
    return Json.Ok(new
    {
        token = issued.Token, expiresUtc = issued.Until, sessionId = issued.SessionId, twoFactorRequired = false,
        sites, status = await StatusAsync(sites),
    });
}

// How each site last reported in: asked of its service's Hello now, remembered when it answers.
async Task<List<object>> StatusAsync(List<SeedSite> sites)
{
    var answers = await Task.WhenAll(sites.Select(async s =>
    {
        string? version = null;
        var online = false;
        if (!string.IsNullOrWhiteSpace(s.ReportsBaseUrl))
        {
            try
            {
                var hello = await probe.GetFromJsonAsync<JsonElement>(s.ReportsBaseUrl.TrimEnd('/') + "/Hello");
                online = true;
                version = hello.TryGetProperty("app_version", out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException) { }
        }
        lock (store.Gate)
        {
            if (online) store.SeenUtc[s.Id] = DateTimeOffset.UtcNow;
            return (object)new { siteId = s.Id, isOnline = online, lastSeenUtc = store.SeenUtc.TryGetValue(s.Id, out var seen) ? seen : (DateTimeOffset?)null, appVersion = version };
        }
    }));
    return answers.ToList();
}

sealed record SignInBody(string? UserName, string? Password, bool Keep);
sealed record TwoFactorBody(string? PendingToken, string? Code, bool Keep);
sealed record SessionBody(string? SessionId);
