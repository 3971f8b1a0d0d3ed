using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Keeps a support request that is still being written on this device, through
/// JalsaLix.Waiter.Shared/supportDraft.js, keyed by account and draft key, so it can be
/// restored, offered back or discarded later.
///
/// Owned by the page it serves and disposed with it: a save that is still pending is
/// cancelled then.
/// </summary>
public sealed class SupportDrafts : IAsyncDisposable
{
    public const string Module = "./_content/JalsaLix.Waiter.Shared/supportDraft.js";
    public const string NewKey = "new";

    /// <summary>The note shown wherever a draft is kept on this device.</summary>
    public const string SavedNote = "Saved on this phone until you send it. Anyone signed in "
        + "with this account on this phone can see it.";

    public const string KeptNote = "Saved on this phone - continue any time from Get help";

    public const string VideoNotKept = "The video couldn't be kept on this phone (no room) - the rest is saved.";

    /// <summary>
    /// How long a typed draft waits before being saved - paste a screenshot in,
    /// or type more.  Only for SaveLater.
    /// </summary>
    internal static TimeSpan TextDelay { get; set; } = TimeSpan.FromSeconds(1);

    readonly IJSRuntime _js;
    readonly string? _account;
    IJSObjectReference? _module;
    bool? _available;
    CancellationTokenSource? _later;
    Func<Task>? _pending;
    bool _videoDropped;

    public SupportDrafts(IJSRuntime js, string? account)
    {
        _js = js;
        // Blank or whitespace accounts count as nobody signed in, so they never key a draft;
        // KeepOnlyAsync normalises the same way.
        _account = string.IsNullOrWhiteSpace(account) ? null : account;
    }

    public bool Available => _available == true;

    /// <summary>
    /// The key a follow-up's draft is kept under.
    /// </summary>
    public static string FollowUpKey(string ticketId)
        => "followup:" + ticketId;

    /// <summary>
    /// The import happens on first use and the reference is reused until disposal.
    /// </summary>
    async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await _js.InvokeAsync<IJSObjectReference>("import", Module);

    /// <summary>
    /// Whether this browser can keep drafts at all.  Answered once - and "no" straight away
    /// when nobody is signed in, since drafts belong to an account.
    /// </summary>
    public async Task<bool> CheckAsync()
    {
        // Answered once per instance: a cached false is never retried, even if the module would
        // load later.
        if (_available is { } known)
        {
            return known;
        }

        if (_account is null)
        {
            // Without an account there is nowhere to file a draft, so the module is never loaded.
            return (_available = false).Value;
        }

        try
        {
            _available = await (await ModuleAsync()).InvokeAsync<bool>("available");
        }
        catch
        {
            _available = false;
        }

        return _available.Value;
    }

    /// <summary>Whether there is a draft under a key, described - for offering it back.</summary>
    public async Task<DraftInfo?> PeekAsync(string key)
    {
        // Every read and write is gated on CheckAsync having answered yes; before it has been
        // called these all quietly do nothing.
        if (!Available)
        {
            return null;
        }

        try
        {
            return await (await ModuleAsync())
                .InvokeAsync<DraftInfo?>("peek", _account, key);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Brings a draft back - null when there is not one, or it could not be read.</summary>
    public async Task<RestoredDraft?> RestoreAsync(string key, int maxPhotos, int maxVoice,
        int maxVideos = 0)
    {
        if (!Available)
        {
            return null;
        }

        try
        {
            return await (await ModuleAsync())
                .InvokeAsync<RestoredDraft?>("restore", _account, key, maxPhotos, maxVoice, maxVideos);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Whether the last save kept the words but not the video - asked after saving, to warn that it was lost.</summary>
    public bool TakeVideoDropped()
    {
        // Reading clears the flag, so each dropped video is warned about once.
        var dropped = _videoDropped;
        _videoDropped = false;
        return dropped;
    }

    /// <summary>Saves a draft now - one that holds nothing any more is discarded instead.</summary>
    public async Task SaveAsync(string key, DraftContent content)
    {
        // A save now makes any scheduled save redundant, and a later one firing afterwards could
        // otherwise write older content over this.
        CancelLater();

        if (!Available)
        {
            return;
        }

        try
        {
            if (content.IsEmpty)
            {
                await (await ModuleAsync()).InvokeVoidAsync("discard", _account, key);
                return;
            }

            // The module answers 2 when it kept the draft but had no room for the video; the flag
            // waits for TakeVideoDropped to read and clear it.
            if (await (await ModuleAsync()).InvokeAsync<int>("save", _account, key, content) == 2)
            {
                _videoDropped = true;
            }
        }
        catch
        {
            // Nothing was kept - which is the most every caller asked of this.
        }
    }

    /// <summary>
    /// Saves whatever it is given a moment after the last time this is called - for the
    /// typing, so that each keystroke does not write the whole draft, photos included, again.
    /// </summary>
    public void SaveLater(string key, Func<DraftContent?> content)
    {
        if (!Available)
        {
            return;
        }

        // Cancelling the previous token stops its delay, so of several calls in quick succession
        // only the last one saves.
        CancelLater(); // only the most recent changes are ever kept - an older save has nothing to say

        var cts = _later = new CancellationTokenSource();

        async Task save()
        {
            // The content is read when the save runs, not when it was scheduled, so the latest
            // text is what gets kept; a null answer means there is nothing to save this time.
            if (content() is { } latest)
            {
                await SaveAsync(key, latest);
            }
        }

        _pending = save;

        // Not awaited: the caller returns at once and any failure is swallowed inside
        // RunLaterAsync.
        _ = RunLaterAsync(cts, save);
    }

    async Task RunLaterAsync(CancellationTokenSource cts, Func<Task> save)
    {
        try
        {
            await Task.Delay(TextDelay, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return; // another save has come in behind this one
        }

        // The delay can finish after a newer SaveLater, CancelLater or FlushAsync has replaced or
        // cleared _later; only the call that still owns it may save, so an older snapshot never
        // overwrites newer text.
        if (!ReferenceEquals(_later, cts))
        {
            return;
        }

        // Cleared before saving, so a FlushAsync arriving while this save runs finds nothing
        // pending and does not write the same draft twice.
        _later = null;
        _pending = null;

        try
        {
            await save();
        }
        catch
        {
            // Nothing was kept - which is the most any caller of this asked of it.
        }
    }

    /// <summary>Saves a pending draft now rather than after the delay - done ahead of what reads it.</summary>
    public async Task FlushAsync()
    {
        // Taken before CancelLater clears it; the pending save then runs straight away instead of
        // after the delay.
        var pending = _pending;

        CancelLater();

        if (pending is not null)
        {
            await pending();
        }
    }

    /// <summary>
    /// Also used by callers to drop a pending save, for example before discarding or sending, so a
    /// late save cannot bring back a draft just thrown away.
    /// </summary>
    public void CancelLater()
    {
        _later?.Cancel();
        _later = null;
        _pending = null;
    }

    /// <summary>Throws one draft away - sending is its other ending.</summary>
    public async Task DiscardAsync(string key)
    {
        // A pending save would otherwise recreate the draft after it was discarded.
        CancelLater();

        if (!Available)
        {
            return;
        }

        try
        {
            await (await ModuleAsync()).InvokeVoidAsync("discard", _account, key);
        }
        catch
        {
            // Nothing more to do - the draft simply stays.
        }
    }

    /// <summary>
    /// Lets everything go that is not for this account - called as the account changes.
    /// </summary>
    public static async Task KeepOnlyAsync(IJSRuntime js, string? account)
    {
        try
        {
            // Static and using its own import, so it runs without an instance, even while no page
            // holds one.
            await (await js.InvokeAsync<IJSObjectReference>("import", Module))
                .InvokeVoidAsync("keepOnly", string.IsNullOrWhiteSpace(account) ? null : account);
        }
        catch
        {
            // Tidying space - nothing more.
        }
    }

    /// <summary>Hooks the account changing, so that drafts which are not the new account's are let go.</summary>
    public static void Watch(DirectorySession session, IJSRuntime js)
        => session.AccountChanged += account => _ = KeepOnlyAsync(js, account);

    /// <summary>When a draft was saved, in this device's time - for offering it back.</summary>
    public static string When(DraftInfo d)
        => DateTimeOffset.FromUnixTimeMilliseconds(d.SavedUtc).ToLocalTime()
            .ToString("d MMM, HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>What a draft was carrying - "" when nothing, otherwise " (2 photos, 1 voice note)" ready to read on.</summary>
    public static string Media(DraftInfo d)
    {
        var media = new List<string>();

        if (d.Photos > 0)
        {
            media.Add(d.Photos == 1 ? "1 photo" : $"{d.Photos} photos");
        }

        if (d.Voice > 0)
        {
            media.Add(d.Voice == 1 ? "1 voice note" : $"{d.Voice} voice notes");
        }

        if (d.Video > 0)
        {
            media.Add(d.Video == 1 ? "1 video" : $"{d.Video} videos");
        }

        return media.Count == 0
            ? ""
            : " (" + string.Join(", ", media) + ")";
    }

    /// <summary>The message for kept media that could not be brought back, by how many there were.</summary>
    public static string BrokenWords(int broken)
        => broken == 1
            ? "One photo, voice note or video kept on this phone couldn't be brought back."
            : $"{broken} photos, voice notes or videos kept on this phone couldn't be brought back.";

    /// <summary>Everything a request holds as a draft now - the media lists are empty when the parts that hold them are not there.</summary>
    public static DraftContent Content(string siteId, string text, SupportPhotoPicker? picker,
        VoiceNoteRecorder? recorder, SupportVideoPicker? videos = null)
        => new(
            siteId,
            text ?? "",
            picker?.Photos
                .Select(p => new DraftPhoto(p.Handle, p.Width, p.Height,
                    p.OriginalWidth, p.OriginalHeight, p.Name))
                .ToList() ?? [],
            recorder?.Notes
                .Where(n => n.Handle is not null) // not stored yet - the next save takes it
                .Select(n => new DraftVoice(n.Handle!, n.Type ?? "", n.Seconds))
                .ToList() ?? [],
            videos?.Videos
                .Where(v => v.Handle is not null) // still being compressed down - the next save takes it
                .Select(v => new DraftVideo(v.Handle!))
                .ToList() ?? []);

    public async ValueTask DisposeAsync()
    {
        // A save still waiting on its delay is cancelled, not flushed; callers that want it kept
        // call FlushAsync first.
        CancelLater();

        try
        {
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch
        {
            // Gone, or never loaded.
        }
    }
}

/// <summary>
/// What a draft is listed as - enough to offer it back.  Video is 0 for a draft without
/// a video in it.
/// </summary>
public sealed record DraftInfo(string Key, long SavedUtc, string SiteId, string Text,
    int Photos, int Voice, int Video = 0);
