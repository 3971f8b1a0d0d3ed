// Stand-in for the cloud sign-in Directory (see Program.cs). Get help: support settings, tickets and their media.
using System.Text.Json;

namespace DirectoryService;

/// <summary>
/// Support tickets. An account files a ticket about one of its sites (a daily allowance; support
/// staff have none and may file about any site); the photos, voice notes and videos it announces
/// each get an upload address, and once the client says they are in, each is checked and marked
/// ready or rejected. Support staff see every ticket (the inbox) and keep a draft reply with photos.
/// </summary>
public static class SupportRoutes
{
    public static void Map(RouteGroupBuilder api, DirectoryStore store, Func<HttpContext, string> origin)
    {
        var cfg = store.SupportSettings;

        api.MapGet("/support/config", (HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                var staff = user.SupportStaff;
                return Json.Ok(new
                {
                    cfg.VenueFiling,
                    canFile = staff || (cfg.VenueFiling && user.Sites.Count > 0),
                    supportStaff = staff,
                    canInvestigate = staff,
                    ticketsLeftToday = staff ? -1 : Math.Max(0, cfg.TicketsPerDay - FiledToday(store, user)),
                    cfg.MaxPhotos, cfg.MaxPhotoBytes, cfg.MaxPhotoPx, cfg.TextMax, cfg.ReplyMax,
                    cfg.MaxVoiceNotes, cfg.MaxVoiceSeconds, cfg.MaxVoiceBytes, transcribes = false,
                    cfg.MaxVideos, cfg.MaxVideoSeconds, cfg.MaxVideoBytes, cfg.MaxVideoFrames,
                    // None of these is offered by the stand-in.
                    canAskClaude = false, canArchive = false, canDelete = false, canClaudeLink = false, canReopen = false,
                });
            }
        });

        api.MapGet("/support/counts", (HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                return user.SupportStaff ? Json.Ok(Counts(store.Tickets)) : Json.Refuse(403, "The inbox is open to support staff only.");
            }
        });

        api.MapGet("/support/tickets", (HttpContext http, string? scope, string? show, string? q, int? skip, int? take) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                IEnumerable<Ticket> set;
                if (scope == "mine") set = store.Tickets.Where(t => t.FiledById == user.Id);
                else if (scope == "inbox" && user.SupportStaff) set = store.Tickets;
                else if (scope == "inbox") return Json.Refuse(403, "The inbox is open to support staff only.");
                else return Json.Refuse(400, $"There is no list \"{scope}\".");
                var scoped = set.ToList();
                var band = (show ?? "").Trim().ToLowerInvariant();
                var found = scoped.Where(t => band switch
                    {
                        "" => !t.Archived && t.Status != "closed",
                        "archived" => t.Archived,
                        _ => !t.Archived && t.Status == band,
                    })
                    .Where(t => string.IsNullOrWhiteSpace(q) || Matches(t, q.Trim()))
                    .OrderByDescending(t => t.UpdatedUtc).ToList();
                var rows = found.Skip(Math.Max(0, skip ?? 0)).Take(Math.Clamp(take ?? 50, 1, 200)).Select(t => new
                {
                    t.Id, t.SiteId, t.SiteName, t.Status, summary = Clip(t.Messages[0].Text, 200), t.FiledBy, t.CreatedUtc, t.UpdatedUtc,
                    photoCount = Count(t, "photo"), voiceCount = Count(t, "voice"), videoCount = Count(t, "video"),
                    number = t.Number, archived = t.Archived,
                });
                return Json.Ok(new { total = found.Count, items = rows, counts = Counts(scoped) });
            }
        });

        api.MapPost("/support/tickets", async (HttpContext http) =>
        {
            var body = await Json.BodyAsync<NewTicket>(http);
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                if (body is null) return Json.Refuse(400, "The request could not be read.");
                var staff = user.SupportStaff;
                if (!staff && !cfg.VenueFiling) return Json.Refuse(403, "Support requests aren't open yet.");
                if (store.Site(body.SiteId) is not { } site || (!staff && !store.HasSite(user, site.Id)))
                    return Json.Refuse(403, "Your account isn't linked to that site.");
                var text = body.Text?.Trim() ?? "";
                var voice = body.Voice ?? [];
                var video = body.Video ?? [];
                if (text.Length == 0 && voice.Count == 0 && video.Count == 0) return Json.Refuse(400, "Say what happened.");
                if (text.Length > cfg.TextMax) return Json.Refuse(400, $"That's too long - {cfg.TextMax} characters at most.");
                if (body.Photos < 0 || body.Photos > cfg.MaxPhotos) return Json.Refuse(400, $"A request takes at most {cfg.MaxPhotos} photos.");
                if (!staff && FiledToday(store, user) >= cfg.TicketsPerDay) return Json.Refuse(429, "You've sent today's requests already.");

                var now = DateTimeOffset.UtcNow;
                var message = new Message { Id = Secrets.NewId(), Kind = "request", Author = user.DisplayName, Text = text, CreatedUtc = now };
                var ticket = new Ticket
                {
                    Id = Secrets.NewId(), Number = store.Tickets.Count + 1, SiteId = site.Id, SiteName = site.Name,
                    FiledById = user.Id, FiledBy = user.DisplayName, FiledByStaff = staff, CreatedUtc = now, UpdatedUtc = now,
                    Context = body.Context, LogsRequestedUtc = body.LogsRequested ? now : null,
                    Messages = [message],
                };
                var o = origin(http);
                var uploads = Enumerable.Range(0, body.Photos).Select(_ => PhotoSlot(store, message.Items, o)).ToList();
                // Media the settings don't take is refused outright: a null list, the ticket still made.
                var voiceOk = voice.Count > 0 && voice.Count <= cfg.MaxVoiceNotes
                              && voice.All(v => v.Seconds <= cfg.MaxVoiceSeconds && (v.ContentType ?? "").StartsWith("audio/", StringComparison.OrdinalIgnoreCase));
                var videoOk = video.Count > 0 && video.Count <= cfg.MaxVideos
                              && video.All(v => v.Seconds <= cfg.MaxVideoSeconds && (v.Frames?.Count ?? 0) <= cfg.MaxVideoFrames
                                                && (v.ContentType ?? "").StartsWith("video/", StringComparison.OrdinalIgnoreCase));
                var voiceUploads = voiceOk ? voice.Select(v =>
                {
                    var a = new Attachment { Id = Secrets.NewId(), Kind = "voice", ContentType = v.ContentType, Seconds = v.Seconds, MainKey = store.Media.Reserve(cfg.MaxVoiceBytes) };
                    message.Items.Add(a);
                    return Upload(store, a.Id, a.MainKey, null, o);
                }).ToList() : null;
                var videoUploads = videoOk ? video.Select(v =>
                {
                    var a = new Attachment
                    {
                        Id = Secrets.NewId(), Kind = "video", ContentType = v.ContentType, Seconds = v.Seconds,
                        MainKey = store.Media.Reserve(cfg.MaxVideoBytes),
                        SoundKey = string.IsNullOrWhiteSpace(v.SoundType) ? null : store.Media.Reserve(cfg.MaxVoiceBytes),
                        FrameKeys = (v.Frames ?? []).Select(_ => store.Media.Reserve(cfg.MaxPhotoBytes)).ToList(),
                    };
                    message.Items.Add(a);
                    var main = store.Media.Get(a.MainKey)!;
                    return (object)new
                    {
                        attachmentId = a.Id, url = Url(o, a.MainKey), expiresUtc = main.Until,
                        soundUrl = a.SoundKey is null ? null : Url(o, a.SoundKey), soundExpiresUtc = a.SoundKey is null ? (DateTimeOffset?)null : main.Until,
                        frames = a.FrameKeys.Select(k => Upload(store, a.Id, k, null, o)).ToList(),
                    };
                }).ToList() : null;
                store.Tickets.Add(ticket);
                return Json.Ok(new { ticket = TicketView(store, ticket, user, o), uploads, messageId = message.Id, voiceUploads, videoUploads });
            }
        });

        api.MapPost("/support/messages/{messageId}/uploaded", (string messageId, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                var ticket = store.Tickets.FirstOrDefault(t => t.Messages.Any(m => m.Id == messageId) && (t.FiledById == user.Id || user.SupportStaff));
                if (ticket is null) return Json.Refuse(404, "There is no such message.");
                var message = ticket.Messages.First(m => m.Id == messageId);
                foreach (var a in message.Items) Check(store, a);
                ticket.UpdatedUtc = DateTimeOffset.UtcNow;
                object Said(string kind) => message.Items.Where(a => a.Kind == kind).Select(a => new { a.Id, a.Status, a.Reason }).ToList();
                return Json.Ok(new { photos = Said("photo"), voice = Said("voice"), video = Said("video") });
            }
        });

        api.MapGet("/support/tickets/{id}", (string id, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                return Seen(store, user, id) is { } t ? Json.Ok(TicketView(store, t, user, origin(http))) : Json.Refuse(404, "There is no such request.");
            }
        });

        // A follow-up from the venue or from support staff; its photos get upload addresses as a
        // new request's do. Voice notes and videos are not taken on a follow-up (null lists).
        api.MapPost("/support/tickets/{id}/messages", async (string id, HttpContext http) =>
        {
            var body = await Json.BodyAsync<NewMessage>(http);
            lock (store.Gate)
            {
                if (store.CallerOf(Json.Bearer(http)) is not { } user) return Json.SignInFirst;
                if (Seen(store, user, id) is not { } t) return Json.Refuse(404, "There is no such request.");
                if (body is null) return Json.Refuse(400, "The request could not be read.");
                var text = body.Text?.Trim() ?? "";
                if (text.Length == 0 && (body.Voice?.Count ?? 0) == 0 && (body.Video?.Count ?? 0) == 0) return Json.Refuse(400, "Say what you want to add.");
                if (text.Length > cfg.ReplyMax) return Json.Refuse(400, $"That's too long - {cfg.ReplyMax} characters at most.");
                if (body.Photos < 0 || body.Photos > cfg.MaxPhotos) return Json.Refuse(400, $"A message takes at most {cfg.MaxPhotos} photos.");
                var message = new Message { Id = Secrets.NewId(), Kind = "followup", Author = user.DisplayName, Text = text, CreatedUtc = DateTimeOffset.UtcNow };
                var o = origin(http);
                var uploads = Enumerable.Range(0, body.Photos).Select(_ => PhotoSlot(store, message.Items, o)).ToList();
                t.Messages.Add(message);
                t.UpdatedUtc = message.CreatedUtc;
                return Json.Ok(new { message = MessageView(store, message, o), uploads, voiceUploads = (object?)null, videoUploads = (object?)null });
            }
        });

        // ---- The staff's draft reply ---------------------------------------------------------

        api.MapPost("/support/tickets/{id}/draft/photos", async (string id, HttpContext http) =>
        {
            var body = await Json.BodyAsync<DraftPhotos>(http);
            lock (store.Gate)
            {
                if (Draftable(store, http, id, out var refusal) is not { } t) return refusal!;
                var n = body?.Photos ?? 0;
                if (n < 1) return Json.Refuse(400, "Say how many photos.");
                if (t.DraftPhotos.Count(p => p.Status != "rejected") + n > cfg.MaxPhotos)
                    return Json.Refuse(400, $"A reply takes at most {cfg.MaxPhotos} photos.");
                var o = origin(http);
                var uploads = Enumerable.Range(0, n).Select(_ => PhotoSlot(store, t.DraftPhotos, o)).ToList();
                Edited(t, store.CallerOf(Json.Bearer(http))!);
                return Json.Ok(new { uploads });
            }
        });

        api.MapPost("/support/tickets/{id}/draft/photos/uploaded", (string id, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (Draftable(store, http, id, out var refusal) is not { } t) return refusal!;
                var notAccepted = 0;
                foreach (var p in t.DraftPhotos.Where(p => p.Status == "pending"))
                    if (Check(store, p) == "rejected") notAccepted++;
                t.UpdatedUtc = DateTimeOffset.UtcNow;
                return Json.Ok(new { draft = DraftView(store, t, origin(http)), notAccepted });
            }
        });

        api.MapDelete("/support/tickets/{id}/draft/photos/{photoId}", (string id, string photoId, HttpContext http) =>
        {
            lock (store.Gate)
            {
                if (Draftable(store, http, id, out var refusal) is not { } t) return refusal!;
                if (t.DraftPhotos.FirstOrDefault(p => p.Id == photoId) is not { } photo) return Json.Refuse(404, "That photo isn't on the draft.");
                t.DraftPhotos.Remove(photo);
                store.Media.Drop(photo.MainKey);
                store.Media.Drop(photo.ThumbKey);
                Edited(t, store.CallerOf(Json.Bearer(http))!);
                return Json.Ok(DraftView(store, t, origin(http)));
            }
        });

        // Support staff approve the reply to a request that waits for one: it goes to the venue
        // with the draft's photos it names, the verdict on the advice is kept, and it is answered.
        api.MapPost("/support/tickets/{id}/approve", async (string id, HttpContext http) =>
        {
            var body = await Json.BodyAsync<Approve>(http);
            lock (store.Gate)
            {
                if (Draftable(store, http, id, out var refusal) is not { } t) return refusal!;
                if (!AsksApproval(t)) return Json.Refuse(409, "This request doesn't wait for a reply.");
                var text = body?.Text?.Trim() ?? "";
                if (text.Length == 0) return Json.Refuse(400, "Write the reply.");
                if (text.Length > cfg.ReplyMax) return Json.Refuse(400, $"That's too long - {cfg.ReplyMax} characters at most.");
                if (body!.Verdict is not ("right" or "partly" or "wrong")) return Json.Refuse(400, "Say whether the advice was right.");
                var user = store.CallerOf(Json.Bearer(http))!;
                var reply = new Message { Id = Secrets.NewId(), Kind = "reply", Author = user.DisplayName, Text = text, CreatedUtc = DateTimeOffset.UtcNow };
                foreach (var p in t.DraftPhotos.Where(p => p.Status != "rejected" && (body.Photos ?? []).Contains(p.Id)).ToList())
                {
                    t.DraftPhotos.Remove(p);
                    reply.Items.Add(p);
                }
                t.Messages.Add(reply);
                (t.Verdict, t.Status, t.DraftText, t.UpdatedUtc) = (body.Verdict, "answered", "", reply.CreatedUtc);
                return Json.Ok(TicketView(store, t, user, origin(http)));
            }
        });
    }

    /// <summary>A ticket the caller may see: their own, or any for support staff.</summary>
    static Ticket? Seen(DirectoryStore store, SeedUser user, string id)
        => store.Tickets.FirstOrDefault(t => t.Id == id && (t.FiledById == user.Id || user.SupportStaff));

    /// <summary>A request waits for support's reply until it is answered or closed.</summary>
    static bool AsksApproval(Ticket t) => t.Status is not ("answered" or "closed");

    static int FiledToday(DirectoryStore store, SeedUser user)
        => store.Tickets.Count(t => t.FiledById == user.Id && !t.FiledByStaff && t.CreatedUtc.UtcDateTime.Date == DateTime.UtcNow.Date);

    /// <summary>A ticket support staff may draft a reply on.</summary>
    static Ticket? Draftable(DirectoryStore store, HttpContext http, string id, out IResult? refusal)
    {
        refusal = store.CallerOf(Json.Bearer(http)) is not { } user ? Json.SignInFirst
            : !user.SupportStaff ? Json.Refuse(403, "Only support staff draft replies.")
            : null;
        if (refusal is not null) return null;
        var t = store.Tickets.FirstOrDefault(x => x.Id == id);
        if (t is null) refusal = Json.Refuse(404, "There is no such request.");
        return t;
    }

    static void Edited(Ticket t, SeedUser by)
    {
        t.DraftEditedBy = by.DisplayName;
        t.DraftEditedUtc = t.UpdatedUtc = DateTimeOffset.UtcNow;
    }

    static object PhotoSlot(DirectoryStore store, List<Attachment> into, string origin)
    {
        var max = store.SupportSettings.MaxPhotoBytes;
        var a = new Attachment { Id = Secrets.NewId(), Kind = "photo", MainKey = store.Media.Reserve(max), ThumbKey = store.Media.Reserve(max) };
        into.Add(a);
        return Upload(store, a.Id, a.MainKey, a.ThumbKey, origin);
    }

    static object Upload(DirectoryStore store, string attachmentId, string key, string? thumbKey, string origin)
        => new { attachmentId, url = Url(origin, key), expiresUtc = store.Media.Get(key)!.Until, thumbUrl = thumbKey is null ? null : Url(origin, thumbKey) };

    static string Url(string origin, string key) => $"{origin}/media/{key}";

    /// <summary>
    /// Settles a pending attachment whose file is in: ready when it is what it says (a picture, a
    /// sound, a video), else rejected and its files dropped. One not uploaded stays pending.
    /// </summary>
    static string Check(DirectoryStore store, Attachment a)
    {
        if (a.Status != "pending" || store.Media.Get(a.MainKey) is not { Bytes: { Length: > 0 } bytes } blob) return a.Status;
        var type = blob.ContentType ?? a.ContentType ?? "";
        a.Reason = a.Kind switch
        {
            "photo" when !IsPicture(bytes) => "not a picture",
            "voice" when !type.StartsWith("audio/", StringComparison.OrdinalIgnoreCase) => "not a sound recording",
            "video" when !type.StartsWith("video/", StringComparison.OrdinalIgnoreCase) => "not a video",
            _ => null,
        };
        a.Status = a.Reason is null ? "ready" : "rejected";
        if (a.Reason is not null)
            foreach (var key in new[] { a.MainKey, a.ThumbKey, a.SoundKey }.Concat(a.FrameKeys)) store.Media.Drop(key);
        return a.Status;
    }

    /// <summary>JPEG, PNG, GIF or WebP, by their first bytes.</summary>
    static bool IsPicture(byte[] b)
        => (b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF)
           || (b.Length > 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
           || (b.Length > 6 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F' && b[3] == '8')
           || (b.Length > 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P');

    static string? Served(DirectoryStore store, string origin, string? key)
        => key is not null && store.Media.Get(key)?.Bytes is not null ? Url(origin, key) : null;

    static object PhotoView(DirectoryStore store, Attachment a, string o)
        => new { a.Id, url = Served(store, o, a.MainKey), a.Status, thumbUrl = Served(store, o, a.ThumbKey), width = (int?)null, height = (int?)null };

    static object TicketView(DirectoryStore store, Ticket t, SeedUser viewer, string o) => new
    {
        t.Id, t.SiteId, t.SiteName, t.Status, t.CreatedUtc, isMine = t.FiledById == viewer.Id,
        messages = t.Messages.Select(m => MessageView(store, m, o)).ToList(),
        // Support staff see who filed it, from where, and the draft reply.
        staff = viewer.SupportStaff ? new
        {
            filedBy = t.FiledBy, context = t.Context, posVersion = "", t.LogsRequestedUtc, packs = Array.Empty<object>(),
            draft = DraftView(store, t, o), investigations = Array.Empty<object>(), configured = true, filedByStaff = t.FiledByStaff,
            canApprove = AsksApproval(t),
        } : null,
        t.UpdatedUtc, type = (string?)null, number = t.Number,
    };

    static object MessageView(DirectoryStore store, Message m, string o) => new
    {
        m.Id, m.Kind, m.Author, m.Text, m.CreatedUtc,
        photos = m.Items.Where(a => a.Kind == "photo").Select(a => PhotoView(store, a, o)).ToList(),
        voice = m.Items.Where(a => a.Kind == "voice").Select(a => new
        {
            a.Id, url = Served(store, o, a.MainKey), a.Status, a.Seconds, transcriptStatus = (string?)null, transcript = (string?)null, language = (string?)null,
        }).ToList(),
        video = m.Items.Where(a => a.Kind == "video").Select(a => new
        {
            a.Id, url = Served(store, o, a.MainKey), downloadUrl = Served(store, o, a.MainKey), a.Status, a.Seconds,
            bytes = store.Media.Get(a.MainKey)?.Bytes?.LongLength ?? 0, contentType = a.ContentType ?? "",
            poster = a.FrameKeys.Select(k => Served(store, o, k)).FirstOrDefault(u => u is not null),
            frames = a.FrameKeys.Select(k => Served(store, o, k)).OfType<string>().ToList(),
            transcriptStatus = (string?)null, transcript = (string?)null, language = (string?)null,
        }).ToList(),
    };

    static object DraftView(DirectoryStore store, Ticket t, string o) => new
    {
        text = t.DraftText, editedBy = t.DraftEditedBy, editedUtc = t.DraftEditedUtc,
        photos = t.DraftPhotos.Select(p => PhotoView(store, p, o)).ToList(),
    };

    static object Counts(IEnumerable<Ticket> tickets)
    {
        var list = tickets.ToList();
        int Of(string status) => list.Count(t => !t.Archived && t.Status == status);
        return new
        {
            @new = Of("new"), investigating = Of("investigating"), waiting = Of("waiting"), answered = Of("answered"),
            closed = Of("closed"), archived = list.Count(t => t.Archived),
        };
    }

    static bool Matches(Ticket t, string q)
        => t.Messages.Any(m => m.Text.Contains(q, StringComparison.OrdinalIgnoreCase))
           || t.SiteName.Contains(q, StringComparison.OrdinalIgnoreCase)
           || t.FiledBy.Contains(q, StringComparison.OrdinalIgnoreCase)
           || t.Number.ToString() == q.TrimStart('#');

    static int Count(Ticket t, string kind) => t.Messages.Sum(m => m.Items.Count(a => a.Kind == kind && a.Status != "rejected"));

    static string Clip(string text, int max) => text.Length <= max ? text : text[..max] + "…";

    sealed record NewTicket(string? SiteId, string? Text, int Photos, bool LogsRequested, JsonElement? Context, string? AppOrigin,
        List<MediaIn>? Voice, List<MediaIn>? Video);

    sealed record MediaIn(string? ContentType, int Seconds, List<int>? Frames, string? SoundType);

    sealed record DraftPhotos(int Photos);

    sealed record NewMessage(string? Text, int Photos, List<MediaIn>? Voice, List<MediaIn>? Video);

    sealed record Approve(string? Text, string? Verdict, List<string>? Photos);
}

public sealed class Ticket
{
    public required string Id { get; init; }
    public required int Number { get; init; }
    public required string SiteId { get; init; }
    public required string SiteName { get; init; }
    public required string FiledById { get; init; }
    public required string FiledBy { get; init; }
    public bool FiledByStaff { get; init; }
    public string Status { get; set; } = "new";
    public bool Archived { get; set; }
    public required DateTimeOffset CreatedUtc { get; init; }
    public DateTimeOffset UpdatedUtc { get; set; }
    /// <summary>The device and page it was filed from, as the client sent it.</summary>
    public JsonElement? Context { get; init; }
    public DateTimeOffset? LogsRequestedUtc { get; init; }
    public required List<Message> Messages { get; init; }
    public string DraftText { get; set; } = "";
    public string? DraftEditedBy { get; set; }
    public DateTimeOffset? DraftEditedUtc { get; set; }
    public List<Attachment> DraftPhotos { get; } = [];
    /// <summary>Support's verdict on the advice, given with the approved reply.</summary>
    public string? Verdict { get; set; }
}

public sealed class Message
{
    public required string Id { get; init; }
    public required string Kind { get; init; }
    public string? Author { get; init; }
    public required string Text { get; init; }
    public required DateTimeOffset CreatedUtc { get; init; }
    public List<Attachment> Items { get; } = [];
}

/// <summary>A photo (with its thumbnail), voice note or video (with its sound and frames); pending until checked.</summary>
public sealed class Attachment
{
    public required string Id { get; init; }
    public required string Kind { get; init; }
    public required string MainKey { get; init; }
    public string? ThumbKey { get; init; }
    public string? SoundKey { get; init; }
    public List<string> FrameKeys { get; init; } = [];
    public string? ContentType { get; init; }
    public int Seconds { get; init; }
    public string Status { get; set; } = "pending";
    public string? Reason { get; set; }
}
