// Stand-in for the cloud sign-in Directory (see Program.cs). Report shares and their password links.
using System.Security.Cryptography;

namespace DirectoryService;

/// <summary>
/// A shared report: a snapshot its owner uploaded, opened by signed-in accounts that have every
/// store in it, or, as a password link, by anyone with the link's token and password. Reading the
/// snapshot counts as a view for the owner's list.
/// </summary>
public static class ShareRoutes
{
    const int PasswordTries = 5;
    static readonly TimeSpan LockLife = TimeSpan.FromMinutes(15);
    static readonly TimeSpan PassLife = TimeSpan.FromMinutes(30);
    const string PasswordLetters = "abcdefghjkmnpqrstuvwxyz23456789";

    public static void Map(RouteGroupBuilder api, DirectoryStore store)
    {
        var cfg = store.ShareSettings;

        api.MapGet("/report-shares/config", (HttpContext http) =>
        {
            lock (store.Gate)
                return store.CallerOf(Json.Bearer(http)) is null ? Json.SignInFirst
                    : Json.Ok(new { cfg.Enabled, cfg.MaxBytes, cfg.ExpiryDays, cfg.DefaultDays, cfg.ExternalEnabled });
        });

        api.MapPost("/report-shares", async (HttpContext http) =>
        {
            var body = await Json.BodyAsync<ShareNew>(http);
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                if (body is null || string.IsNullOrWhiteSpace(body.Kind)) return Json.Refuse(400, "The share says no report.");
                var password = body.Access == "password";
                if (!cfg.Enabled) return Json.Refuse(404, "Sharing is switched off.");
                if (password && !cfg.ExternalEnabled) return Json.Refuse(404, "Password links are switched off.");
                if (body.Access is not (null or "link" or "signin" or "password")) return Json.Refuse(400, $"There is no access \"{body.Access}\".");
                var sites = body.SiteIds ?? [];
                if (sites.Any(s => !store.HasSite(user, s)))
                    return Json.Refuse(403, "Your account can't share a report of a store it doesn't have.");
                var days = body.Days ?? cfg.DefaultDays;
                if (!cfg.ExpiryDays.Contains(days)) return Json.Refuse(400, $"A link lasts {string.Join(", ", cfg.ExpiryDays)} days, not {days}.");
                if (body.SizeBytes > cfg.MaxBytes) return Json.Refuse(413, $"The report is larger than the {cfg.MaxBytes / 1048576} MB a share may hold.");
                var now = DateTimeOffset.UtcNow;
                var share = new Share
                {
                    Id = Secrets.NewId(), OwnerId = user.Id, Kind = body.Kind, RouteKey = body.RouteKey ?? "", Title = body.Title ?? "",
                    Period = body.Period ?? "", StoresText = body.StoresText ?? "", SiteIds = sites, CreatedUtc = now,
                    ExpiresUtc = now.AddDays(days), SizeBytes = body.SizeBytes, AppVersion = body.AppVersion ?? "", Access = body.Access,
                };
                string? pass = null;
                if (password)
                {
                    pass = NewPassword();
                    share.Token = Secrets.NewKey();
                    share.PasswordHash = Secrets.Hash(pass);
                    share.LinkIssuedUtc = now;
                }
                store.Shares.Add(share);
                return Json.Ok(new { id = share.Id, expiresUtc = share.ExpiresUtc, token = share.Token, password = pass });
            }
        });

        api.MapPut("/report-shares/{id}/content", async (string id, HttpContext http) =>
        {
            using var buffer = new MemoryStream();
            await http.Request.Body.CopyToAsync(buffer);
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                if (Live(store, id, out var gone) is not { } share || share.OwnerId != user.Id) return gone ?? Json.Refuse(404, "There is no such share of yours.");
                if (buffer.Length != share.SizeBytes) return Json.Refuse(400, $"The upload is {buffer.Length} bytes, not the {share.SizeBytes} announced.");
                share.Content = buffer.ToArray();
                share.UploadedUtc = DateTimeOffset.UtcNow;
                return Results.NoContent();
            }
        });

        api.MapGet("/report-shares", (HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                return Json.Ok(store.Shares.Where(s => s.OwnerId == user.Id).OrderByDescending(s => s.CreatedUtc)
                    .Select(s => Info(store, s, user.Id)).ToList());
            }
        });

        api.MapGet("/report-shares/{id}", (string id, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (Readable(store, http, id, out var refusal) is not { } share) return refusal!;
                return Json.Ok(Info(store, share, store.CallerOf(Json.Bearer(http))?.Id));
            }
        });

        api.MapGet("/report-shares/{id}/content", (string id, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (Readable(store, http, id, out var refusal) is not { } share) return refusal!;
                if (share.Content is null) return Json.Refuse(404, "This report was never uploaded.");
                var viewer = store.CallerOf(Json.Bearer(http))!;
                if (viewer.Id != share.OwnerId) share.Views.Add((viewer.DisplayName, DateTimeOffset.UtcNow, false));
                return Results.Bytes(share.Content, "application/octet-stream");
            }
        });

        api.MapGet("/report-shares/{id}/views", (string id, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                if (Live(store, id, out var gone) is not { } share) return gone!;
                if (share.OwnerId != user.Id) return Json.Refuse(403, "Only whoever shared the report sees who opened it.");
                return Json.Ok(share.Views.AsEnumerable().Reverse()
                    .Select(v => new { userName = v.Anonymous ? "" : v.UserName, createdUtc = v.At, anonymous = v.Anonymous }));
            }
        });

        // ---- Password links: no sign-in ------------------------------------------------------

        api.MapGet("/links/{token}", (string token) =>
        {
            lock (store.Gate)
            {
                if (ByToken(store, token, out var gone) is not { } share) return gone!;
                return Json.Ok(new { share.ExpiresUtc, lockedUntilUtc = Locked(share) });
            }
        });

        api.MapPost("/links/{token}/open", async (string token, HttpContext http) =>
        {
            var body = await Json.BodyAsync<OpenBody>(http);
            lock (store.Gate)
            {
                if (ByToken(store, token, out var gone) is not { } share) return gone!;
                if (string.IsNullOrWhiteSpace(body?.Password)) return Json.Refuse(400, "Enter the password.");
                if (Locked(share) is { } until)
                    return Results.Json(new { error = "Too many wrong passwords.", lockedUntilUtc = until }, Json.Options, statusCode: 423);
                if (!Secrets.SameText(share.PasswordHash, Secrets.Hash(body.Password.Trim())))
                {
                    share.FailedTries++;
                    DateTimeOffset? lockedUntil = null;
                    if (share.FailedTries >= PasswordTries)
                    {
                        share.LockedUntilUtc = lockedUntil = DateTimeOffset.UtcNow + LockLife;
                        share.FailedTries = 0;
                    }
                    return Results.Json(new
                    {
                        error = "That password isn't right.",
                        triesLeft = lockedUntil is null ? PasswordTries - share.FailedTries : 0,
                        lockedUntilUtc = lockedUntil,
                    }, Json.Options, statusCode: 401);
                }
                share.FailedTries = 0;
                var pass = Secrets.NewKey();
                var passUntil = DateTimeOffset.UtcNow + PassLife;
                store.Passes[pass] = (share.Id, passUntil);
                return Json.Ok(new
                {
                    pass, passExpiresUtc = passUntil, kind = share.Kind, share.RouteKey, share.Title, share.Period, share.StoresText,
                    ownerName = store.UserById(share.OwnerId)?.DisplayName ?? "", share.CreatedUtc, share.ExpiresUtc,
                });
            }
        });

        api.MapPost("/links/{token}/content", async (string token, HttpContext http) =>
        {
            var body = await Json.BodyAsync<PassBody>(http);
            lock (store.Gate)
            {
                if (ByToken(store, token, out var gone) is not { } share) return gone!;
                if (string.IsNullOrWhiteSpace(body?.Pass)) return Json.Refuse(400, "Enter the password.");
                if (!store.Passes.TryGetValue(body.Pass, out var p) || p.ShareId != share.Id || p.Until <= DateTimeOffset.UtcNow)
                {
                    store.Passes.Remove(body.Pass);
                    return Json.Refuse(403, "Enter the password again.");
                }
                if (share.Content is null) return Json.Refuse(404, "This report was never uploaded.");
                share.Views.Add(("", DateTimeOffset.UtcNow, true));
                return Results.Bytes(share.Content, "application/octet-stream");
            }
        });
    }

    /// <summary>A share's row as the client reads it (ReportShareInfo), for the caller <paramref name="callerId"/>.</summary>
    static object Info(DirectoryStore store, Share share, string? callerId) => new
    {
        share.Id, share.Kind, share.RouteKey, share.Title, share.Period, share.StoresText, share.SiteIds,
        ownerName = store.UserById(share.OwnerId)?.DisplayName ?? "", isMine = callerId == share.OwnerId,
        share.CreatedUtc, share.ExpiresUtc, share.UploadedUtc, revokedUtc = (DateTimeOffset?)null, share.SizeBytes, share.AppVersion,
        viewCount = share.Views.Count, lastViewedUtc = share.Views.Count == 0 ? (DateTimeOffset?)null : share.Views[^1].At,
        share.Access, share.LinkIssuedUtc, failedTries = share.FailedTries, share.LockedUntilUtc,
    };

    /// <summary>The share while it lasts; otherwise <paramref name="gone"/> says 404 or 410.</summary>
    static Share? Live(DirectoryStore store, string id, out IResult? gone)
    {
        var share = store.Shares.FirstOrDefault(s => s.Id == id);
        gone = share is null ? Json.Refuse(404, "There is no such shared report.")
            : share.ExpiresUtc <= DateTimeOffset.UtcNow ? Json.Refuse(410, "This shared report has expired.")
            : null;
        return gone is null ? share : null;
    }

    /// <summary>A share the caller may read: theirs, or one whose every store is theirs too.</summary>
    static Share? Readable(DirectoryStore store, HttpContext http, string id, out IResult? refusal)
    {
        if (store.CallerOf(Json.Bearer(http)) is not { } user)
        {
            refusal = Json.SignInFirst;
            return null;
        }
        var share = Live(store, id, out refusal);
        if (share is null || share.OwnerId == user.Id || share.SiteIds.All(s => store.HasSite(user, s))) return share;
        refusal = Json.Refuse(403, "Your account doesn't have every store in this report.");
        return null;
    }

    static Share? ByToken(DirectoryStore store, string token, out IResult? gone)
    {
        var share = store.Shares.FirstOrDefault(s => s.Token is not null && Secrets.SameText(s.Token, token));
        if (share is null)
        {
            gone = Json.Refuse(404, "There is no such link.");
            return null;
        }
        return Live(store, share.Id, out gone);
    }

    static DateTimeOffset? Locked(Share share) => share.LockedUntilUtc > DateTimeOffset.UtcNow ? share.LockedUntilUtc : null;

    static string NewPassword()
        => string.Join('-', Enumerable.Range(0, 3).Select(_ =>
            new string(Enumerable.Range(0, 4).Select(_ => PasswordLetters[RandomNumberGenerator.GetInt32(PasswordLetters.Length)]).ToArray())));

    sealed record ShareNew(string? Kind, string? RouteKey, string? Title, string? Period, string? StoresText, List<string>? SiteIds,
        int? Days, long SizeBytes, string? AppVersion, string? Access);

    sealed record OpenBody(string? Password);

    sealed record PassBody(string? Pass);
}

public sealed class Share
{
    public required string Id { get; init; }
    public required string OwnerId { get; init; }
    public required string Kind { get; init; }
    public required string RouteKey { get; init; }
    public required string Title { get; init; }
    public required string Period { get; init; }
    public required string StoresText { get; init; }
    public required List<string> SiteIds { get; init; }
    public required DateTimeOffset CreatedUtc { get; init; }
    public required DateTimeOffset ExpiresUtc { get; init; }
    public required long SizeBytes { get; init; }
    public required string AppVersion { get; init; }
    public string? Access { get; init; }
    public DateTimeOffset? UploadedUtc { get; set; }
    public byte[]? Content { get; set; }
    /// <summary>A password link's token and the hash of its password.</summary>
    public string? Token { get; set; }
    public string? PasswordHash { get; set; }
    public DateTimeOffset? LinkIssuedUtc { get; set; }
    public int FailedTries { get; set; }
    public DateTimeOffset? LockedUntilUtc { get; set; }
    /// <summary>Each read of the snapshot by someone other than its owner, oldest first.</summary>
    public List<(string UserName, DateTimeOffset At, bool Anonymous)> Views { get; } = [];
}
