using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Support;

/// <summary>The whole of "Get help" until a request is asked for: the place, the text, any pictures.
/// What it sends is the same thing JalsaLix support writes every request in - so a request typed here and
/// a request typed on the site's own PC land side by side in one queue, told apart only by <c>origin</c>.</summary>
[Route("/support/new")]
[Layout(typeof(LoginLayout))] // works before signing in - stay-signed-in works, so taking the picture and relogging is a pain
public class SupportNew : ComponentBase, IAsyncDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;
    [Inject] private LocalHostMode Local { get; set; } = null!;
    [Inject] private DirectorySession DirSession { get; set; } = null!;
    [Inject] private DirectorySitesService DirSites { get; set; } = null!;

    /// <summary>Where to come back to - where the linking user arrived from. A relative path, like every
    /// <c>from</c> in this family. Threaded through the whole flow so Back and Cancel always bring them home.</summary>
    [SupplyParameterFromQuery(Name = "from")] public string? From { get; set; }

    /// <summary>Carried over from a closed sort: <c>continue</c> reopens the unsent request the tile meant
    /// without asking.</summary>
    [SupplyParameterFromQuery(Name = "draft")] public string? Draft { get; set; }

    /// <summary>Carried over from a closed sort: which site the tile was asking about - useful when the
    /// site kept no name of its own at all.</summary>
    [SupplyParameterFromQuery(Name = "site")] public string? Site { get; set; }

    private SupportGate? _gate;
    private string? _siteId;
    private string? _text;
    private bool _sendLogs;
    private bool _busy;
    private string? _step;
    private string? _error;

    /// <summary>The attach bar (photos, voice notes, videos) - null until the first render captures it.</summary>
    private SupportAttachBar? _bar;

    /// <summary>The dictation button beside the text box - null until the first render captures it.</summary>
    private DictateButton? _dictate;

    /// <summary>Whether the "What goes with it" note is open.</summary>
    private bool _whatGoes;

    /// <summary>The drafts kept on this phone for the signed-in account.</summary>
    private SupportDrafts? _drafts;

    /// <summary>The bar's photo and voice parts, exposed as named properties so the rest of the page can test
    /// <c>_picker != null</c> / <c>_picker?.Count</c>; each resolves through <see cref="_bar"/>, which is null until
    /// the first render attaches the bar.</summary>
    private SupportPhotoPicker? _picker => _bar?.Photos;
    private VoiceNoteRecorder? _recorder => _bar?.Voice;

    /// <summary>The unsent request this page found on this phone for the signed-in user, offered until
    /// <see cref="ContinueAsync"/> or <see cref="DiscardOfferAsync"/> is pressed (or the navigation that opened this
    /// page was <c>continue</c>d, <see cref="_restorePending"/>).</summary>
    private DraftInfo? _offer;

    /// <summary>The navigation that opened this page asked for the unsent request to be reopened by itself
    /// (<c>?draft=continue</c>). Restored once, after first render, once the site list is loaded (the
    /// request may name a site).</summary>
    private bool _restorePending;

    /// <summary>No saving until the request on this phone has been put back in front of the page (or found not to
    /// exist) - so a write can't carry an empty request over it.</summary>
    private bool _draftsReady;

    /// <summary>Voice notes are on offer: the recorder is supported in this browser, or already holds notes.</summary>
    private bool VoiceShown => _recorder is { Supported: true } || (_recorder?.Count ?? 0) > 0;

    /// <summary>The voice notes recorded so far.</summary>
    private int VoiceCount => _recorder?.Count ?? 0;

    /// <summary>The videos picked so far.</summary>
    private int VideoCount => _videos?.Count ?? 0;

    /// <summary>Anything at all in the request: some text, a picture, a voice note or a video.</summary>
    private bool HasContent =>
        !string.IsNullOrWhiteSpace(_text) || (_picker?.Count ?? 0) > 0 || VoiceCount > 0 || VideoCount > 0;

    /// <summary>The fine print's "Saved on this phone" is only true when drafts can be kept here, the page has its
    /// draft back, and there is something to keep.</summary>
    private bool DraftKept => (_drafts?.Available ?? false) && _draftsReady && HasContent;

    /// <summary>The request can be sent once there is somewhere for it and something in it - a voice note or video
    /// still being recorded counts, since Send stops the recording and takes it along.</summary>
    private bool CanSend =>
        _siteId != null && (!string.IsNullOrWhiteSpace(_text) || VoiceCount > 0 || _recorder is { Recording: true }
        || VideoCount > 0 || _videos is { Recording: true });

    private List<Site> _sites = new();

    /// <summary>The picked site, for wordings about the site. Null when <c>_siteId</c> is null or not in the list.</summary>
    private Site? SelectedSite => _sites.FirstOrDefault(s => s.Id == _siteId);
    private string? SiteName => SelectedSite?.Name;

    /// <summary>The bar's video part, once attached - null until the first render attaches the bar.</summary>
    private SupportVideoPicker? _videos => _bar?.Videos;

    private string? FromPage => SupportRequests.PathOnly(From);
    private string? Back => SupportRequests.BackPath(From);
    /// <summary>What the Back button calls the page it returns to.</summary>
    private string BackWords => Back == null ? "Back to Get help" : SupportRequests.BackLabel(Back);

    /// <summary>The note on what is typed out for support, when this account's support transcribes recordings.</summary>
    private string TypedOutNote(SupportConfig cfg)
    {
        if (!cfg.Transcribes) return "";
        // Video wording depends only on the video picker being there. Voice wording also needs the
        // recorder to be supported or to already hold notes.
        var videos = _videos != null;
        return (VoiceShown, videos) switch
        {
            (true, true) => " Voice notes and the sound of videos are typed out automatically for JalsaLix support.",
            (true, false) => " Voice notes are typed out automatically for JalsaLix support.",
            (false, true) => " The sound of videos is typed out automatically for JalsaLix support.",
            _ => "",
        };
    }

    /// <summary>The site's logs can go along only for the site this device is working on, and only for a signed-in
    /// user allowed to read them.</summary>
    private bool CanSendLogs =>
        _siteId != null && Session.Current != null && Session.CanReadDebug
        && string.Equals(SiteStore.GetSelectedId(), _siteId, StringComparison.OrdinalIgnoreCase);

    /// <summary>The site combobox's search: narrows on the site's name only (never its id), ignoring case;
    /// a blank box lists every site.</summary>
    private Task<IEnumerable<Site>> SearchSites(string? typed, CancellationToken _)
    {
        // A null or all-space search lists every site. A site with no name matches only a blank
        // search.
        var term = typed?.Trim() ?? "";
        return Task.FromResult<IEnumerable<Site>>(
            term.Length == 0 ? _sites : _sites.Where(s => (s.Name ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)).ToList());
    }

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        _gate = null;
        // The gate is cleared first, so a retry shows the spinner while it loads.
        _gate = await SupportRequests.GateAsync(DirSites, DirSession, Local.IsActive, false);
        // Leaving here keeps the site list empty and the drafts unread. The gate alert's retry
        // runs this whole load again.
        if (!_gate.Ready) return; // hold-for-sign-in / not this account's site - reacted to below once they sign in

        // Every site a directory account can see - the queue a request lands in is the site's own. Name order
        // mirrors the server's own listing.
        _sites = SiteStore.GetAll()
            .Where(s => ReportShares.IsDirectorySiteId(s.Id))
            .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // `?site={guid}` names the site; otherwise the selected terminal's site; failing that - exactly one site this
        // account can see - it is used rather than asking.
        var selected = SiteStore.GetSelectedId();
        // The order is: the site named in the query (ignoring case), then the terminal's selected
        // site (exact match), then the only site when there is just one. Otherwise the user must
        // pick one.
        _siteId = _sites.FirstOrDefault(s => string.Equals(s.Id, Site, StringComparison.OrdinalIgnoreCase))?.Id
            ?? _sites.FirstOrDefault(s => s.Id == selected)?.Id
            ?? (_sites.Count == 1 ? _sites[0].Id : null);

        // The request on this phone is looked at here, at first load, now the site list is here.
        _drafts ??= new SupportDrafts(JS, DirSession.UserName);
        // Drafts are looked at only when there are sites. With no sites the page shows only the
        // no-sites note, so there is nothing to reopen.
        var found = _sites.Count > 0 && await _drafts.CheckAsync() ? await _drafts.PeekAsync("new") : null;
        if (found != null)
        {
            // The sort's Continue reaches here with ?draft=continue - the request just comes back without asking;
            // any other arrival offers it first.
            if (Draft == "continue") _restorePending = true;
            else _offer = found;
        }
        // Saving stays off while a draft is offered or waiting to be restored. Otherwise the empty
        // page would overwrite it before the user chooses.
        _draftsReady = _offer == null && !_restorePending;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // After render, with the gate loaded and the site list bound: the navigation asked for this request
        // specifically (?draft=continue), so reopening it needs no asking.
        if (!_restorePending || _gate is not { Ready: true }) return;
        // The flag is cleared before awaiting, so a render that happens during the restore does
        // not start a second one.
        _restorePending = false;
        await RestoreAsync();
        StateHasChanged();
    }

    private async Task ContinueAsync()
    {
        _offer = null;
        await RestoreAsync();
    }

    /// <summary>Throws the unsent request away; whatever is already on the page is then saved in its place.</summary>
    private async Task DiscardOfferAsync()
    {
        _offer = null;
        // Saving turns on before the discard. What is already on the page may then replace the
        // discarded draft.
        _draftsReady = true;
        if (_drafts != null) await _drafts.DiscardAsync("new");
        // Saving only when something is there keeps an empty request from leaving a new draft
        // behind.
        if (HasContent) await SaveNowAsync(); // the request this page opens empty is the one being thrown away
    }

    /// <summary>Puts the unsent request back in front of the page - the site it was aimed at, the words,
    /// and any media it was still staging. Media that could not be read back is reported.</summary>
    private async Task RestoreAsync()
    {
        var cfg = _gate!.Config;
        // A media kind whose picker is missing gets a limit of 0. Media that can't be shown on
        // this page is not restored.
        var restored = _drafts == null ? null : await _drafts.RestoreAsync(
            "new", _picker == null ? 0 : cfg.MaxPhotos, _recorder == null ? 0 : cfg.MaxVoiceNotes,
            _videos == null ? 0 : cfg.MaxVideos);
        // Saving turns on even when nothing came back, so later edits are kept.
        _draftsReady = true;
        if (restored == null) return;

        // A saved site that is no longer in this account's site list is left out.
        if (restored.SiteId is { } site && _sites.Any(s => s.Id == site)) _siteId = site;

        // Blank saved text doesn't clear text the page already holds.
        if (!string.IsNullOrWhiteSpace(restored.Text)) _text = restored.Text!;
        _picker?.Restore(restored.Photos);
        _recorder?.Restore(restored.Voice);
        _videos?.Restore(restored.Video);

        if (restored.Broken > 0)
            Snackbar.Add(SupportDrafts.BrokenWords(restored.Broken), Severity.Warning);

        // Saving right away writes the restored request back without the entries that couldn't be
        // read, now that the pickers hold them.
        await SaveNowAsync();
    }

    /// <summary>The request as this page holds it right now, for the drafts file - or null while busy
    /// (the send that set it busy is the path that puts it away).</summary>
    private DraftContent? Content() => _busy ? null : SupportDrafts.Content(_siteId, _text, _picker, _recorder, _videos);

    /// <summary>Puts the current request in the drafts file right now - left alone until this page has its draft
    /// back or found not to exist.</summary>
    private async Task SaveNowAsync()
    {
        // Nothing is written before the draft is back, when drafts are unavailable, or while a
        // send is running (Content is null then).
        if (_draftsReady && _drafts is { } && Content() is { } content)
        {
            await _drafts.SaveAsync("new", content);
            // A video that couldn't be kept on this phone is reported after the save.
            if (_drafts.TakeVideoDropped())
                Snackbar.Add("The video couldn't be kept on this phone (no room) - the rest is saved.", Severity.Warning);
        }
    }

    /// <summary>The debounced save for edits typed by hand - an immediate save after each would write
    /// every keystroke.</summary>
    private void SaveLater()
    {
        // Content is passed as a delegate, so the debounced save reads the request as it is when
        // it fires, not as it was when typed.
        if (_draftsReady)
            _drafts?.SaveLater("new", Content);
    }

    /// <summary>The page's text changed - the draft's own debounced save puts it on this phone.</summary>
    private void TextChanged(string value)
    {
        _text = value;
        SaveLater();
    }

    /// <summary>The picked site changed - the draft is saved with it right away. Also called with null when the
    /// picker is cleared (Clearable).</summary>
    private async Task SiteChangedAsync(string? siteId)
    {
        _siteId = siteId;
        await SaveNowAsync();
    }

    /// <summary>The MudAutocomplete's <c>ValueChanged</c> carries the full <see cref="Site"/>, not just the id - take
    /// the id; a null Site is the picker clearing itself (Clearable) and becomes a null site id here.</summary>
    private Task SitePickedAsync(Site? site) => SiteChangedAsync(site?.Id);

    /// <summary>A picture, voice note or video was added or removed - which changes what is there to keep, so the
    /// request is saved on this phone.</summary>
    private async Task MediaChangedAsync()
    {
        await SaveNowAsync();
    }

    /// <summary>Dictated words are added to the end of the text.</summary>
    private void Append(string phrase)
    {
        if (string.IsNullOrWhiteSpace(phrase)) return;
        // A blank text takes the phrase on its own. Otherwise the phrases are joined by a single
        // space: "pos froze " + " again" becomes "pos froze again".
        _text = string.IsNullOrWhiteSpace(_text) ? phrase.Trim() : _text.TrimEnd() + " " + phrase.Trim();
        SaveLater();
    }

    /// <summary>A recording is starting - dictation stops first.</summary>
    private Task StopDictationOnlyAsync() => _dictate?.StopAsync() ?? Task.CompletedTask;

    /// <summary>Dictation is starting - any voice or video recording stops first.</summary>
    private Task StopRecordingAsync() => _bar?.StopRecordingAsync() ?? Task.CompletedTask;

    /// <summary>Leaves the page: stops any recording, lets queued saves finish, says the work is kept
    /// on this phone when there is some, and goes back where the user came from (or to Get help).</summary>
    private async Task CancelAsync()
    {
        // Recordings are stopped before the flush, so what they captured gets into the draft.
        if (_recorder?.Recording ?? false) await _recorder.StopAsync();
        if (_videos?.Recording ?? false) await _videos.StopAsync();
        // Queued saves are flushed before the notice and the navigation. The notice then matches
        // what was written.
        if (_drafts != null) await _drafts.FlushAsync(); // autosaved edits still queued get in first
        if (_drafts is { Available: true } && _draftsReady && HasContent)
            Snackbar.Add("Saved on this phone - continue any time from Get help", Severity.Info);
        // With no page to return to, Cancel lands on the Get help list.
        Nav.NavigateTo(Back ?? "support", forceLoad: false);
    }

    /// <summary>Sends the request. Creates the ticket first; then - while the same form is still in front of the user
    /// (not navigating away) - uploads the picked pictures, the voice notes and the videos, and
    /// finally marks the ticket's uploads as all in. Identical to what a site's own tablet sends.</summary>
    private async Task SendAsync()
    {
        var cfg = _gate?.Config;
        // A second tap while sending does nothing. So does a tap before the gate has a config.
        if (cfg == null || _busy) return; // already sending

        // Stop recording at the moment of sending - what was recorded counts as part of this request.
        if (_recorder is { Recording: true }) await _recorder.StopAsync();
        if (_videos is { Recording: true }) await _videos.StopAsync();

        var text = _text?.Trim() ?? "";
        var voice = _recorder?.VoiceIn() ?? new();
        var video = _videos?.VideoIn() ?? new();
        // These checks run after any recording is stopped, so a voice note or video that was still
        // being recorded counts as content for the empty-text rule.
        if (_siteId == null) { _error = "Pick the site this is about."; return; }
        if (text.Length == 0 && voice.Count == 0 && video.Count == 0) { _error = "Say what happened (a sentence or two is enough)."; return; }
        // The limit is checked on the trimmed text. The text box's MaxLength limits the raw text
        // the same way.
        if (text.Length > cfg.TextMax) { _error = $"That's too long - {cfg.TextMax:N0} characters at most."; return; }

        _busy = true;
        _error = null;
        // Any debounced save still queued is cancelled here. Otherwise it could write the request
        // back after the send has discarded it. Content() also returns null while busy, as a
        // second guard.
        _drafts?.CancelLater(); // the send puts everything away below - no later save may race it
        try
        {
            var sentLogs = false;
            if (_sendLogs && CanSendLogs)
            {
                Step("Sending the site's logs…");
                try
                {
                    var trace = await Api.SendTraceToAzureAsync(new TracePackRequest_Api { all_pos = true });
                    // The logs count as sent only when the call succeeded and reported at least
                    // one expected line. Any throw counts as not sent, and the request goes on
                    // without logs.
                    sentLogs = trace.Success && ClaudeTraceLink.ExpectedFrom(trace.Value?.Item?.lines) > 0;
                }
                catch { sentLogs = false; }
                if (!sentLogs) Snackbar.Add("The site's logs couldn't be sent - the request goes without them.", Severity.Warning);
            }

            Step("Sending…");
            int photos = _picker?.Count ?? 0;
            var answer = await DirSites.CreateSupportTicketAsync(new SupportNewTicket(
                _siteId, text, photos, sentLogs, await ContextAsync(), AppOrigin(),
                voice.Count > 0 ? voice : null, video.Count > 0 ? video : null));
            if (!answer.Ok)
            {
                _error = SupportRequests.Refusal(answer);
                // A refusal because the user is no longer signed in swaps the gate to sign-in. The
                // form then gives way to the sign-in alert instead of only showing the error.
                if (answer.Status == DirectoryCallStatus.NotSignedIn) _gate = new SupportGate(SupportGateKind.SignIn, null);
                SaveLater(); // the request stays on the page, so the save cancelled above is queued again
                return;
            }

            // null Uploads = server refused the media on the spot (empty image, unrecognised format) - say so, don't loop.
            var voiceNotTaken = voice.Count > 0 && answer.Value.VoiceUploads == null;
            var videoNotTaken = video.Count > 0 && answer.Value.VideoUploads == null;
            var failedPhotos = 0;
            var failedVoice = 0;
            var rejectedPhotos = 0;
            var rejectedVoice = 0;
            var rejectedVideo = 0;
            var failedVideo = new List<string>();
            if (photos > 0 && _picker != null)
                failedPhotos = await _picker.UploadAsync(answer.Value.Uploads ?? new(), Step, null);
            if (voice.Count > 0 && !voiceNotTaken && _recorder != null)
                failedVoice = await _recorder.UploadAsync(answer.Value.VoiceUploads, Step);
            if (video.Count > 0 && !videoNotTaken && _videos != null)
                failedVideo = await _videos.UploadAsync(answer.Value.VideoUploads, Step);

            var taken = voiceNotTaken ? 0 : voice.Count;
            var takenVideo = videoNotTaken ? 0 : video.Count;
            // Uploads are marked as all in only when something was actually taken and the server
            // named a message for it. Without that mark the uploads are never checked.
            if ((photos > 0 || taken > 0 || takenVideo > 0) && answer.Value.RequestMessageId is { } message)
            {
                Step(SupportRequests.CheckingWords(photos, taken, takenVideo));
                var uploaded = await DirSites.MarkSupportUploadedAsync(message);
                if (uploaded.Ok)
                {
                    rejectedPhotos = uploaded.Value.Photos?.Count(p => p.Status == "rejected") ?? 0;
                    rejectedVoice = uploaded.Value.Voice?.Count(v => v.Status == "rejected") ?? 0;
                    rejectedVideo = uploaded.Value.Video?.Count(v => v.Status == "rejected") ?? 0;
                }
            }

            // The recorded media that did not make it is kept in the drafts file as a follow-up to the new ticket;
            // the words were already accepted, so they are not kept again.
            var unsentVideo = videoNotTaken ? _videos!.Videos.Select(v => v.Handle).ToList() : failedVideo;
            var kept = false;
            var videosKept = 0;
            // The sent videos are released before the draft keep below, so only the unsent ones are left in hand.
            if (_videos != null)
                await _videos.ClearAsync(unsentVideo);

            if (_drafts != null)
            {
                var keep = voiceNotTaken && _drafts.Available;
                var keepVideo = unsentVideo.Count > 0 && _drafts.Available;
                if (keep || keepVideo)
                {
                    // The follow-up is stored under the new ticket's own key and carries no site
                    // and no text. The ticket already holds both, so only the media is kept again.
                    await _drafts.SaveAsync(SupportDrafts.FollowUpKey(answer.Value.Ticket.Id),
                        SupportDrafts.Content(null, "", null, keep ? _recorder : null, keepVideo ? _videos : null));
                    kept = keep;
                    // TakeVideoDropped reports whether the video could not be kept on this phone.
                    // Videos count as kept only when none were dropped, and a dropped video falls
                    // into the failed count instead.
                    if (keepVideo && !_drafts.TakeVideoDropped()) videosKept = unsentVideo.Count;
                }
                // The "new" draft is thrown away whatever happened to the media, since the request
                // itself now exists on the server.
                await _drafts.DiscardAsync("new");
            }
            if (photos > 0 && _picker != null) await _picker.ClearAsync();
            if (_recorder != null) await _recorder.ClearAsync();
            if (_videos != null) await _videos.ClearAsync(null);
            // This call is not awaited. It only refreshes the cached config so the daily count
            // shown elsewhere moves, and the page navigates away without waiting for it.
            DirSites.GetSupportConfigAsync(true); // the daily count moved

            // A photo can fail in sending or be refused on arrival, and the two counts are not
            // added. The larger one is the number that didn't make it, so 2 failed and 1 rejected
            // reports 2, not 3.
            var photosFailed = Math.Max(failedPhotos, rejectedPhotos); // "didn't make it" either way: sending refused or refused on arrival
            var voiceFailed = Math.Max(failedVoice, rejectedVoice);
            // Each unsent video is either kept as a follow-up or counted as failed (unsent minus
            // kept). Rejections on arrival are counted only beyond the uploads that already
            // failed. Example: 3 rejected and 1 failed upload, none kept, gives 1 + max(0, 3 - 1)
            // = 3.
            var videoFailed = unsentVideo.Count - videosKept + Math.Max(0, rejectedVideo - failedVideo.Count);
            var clean = photosFailed == 0 && voiceFailed == 0 && !voiceNotTaken && videoFailed == 0 && videosKept == 0;
            Snackbar.Add(SupportRequests.SentWords(
                    true, photosFailed, voiceFailed, voiceNotTaken ? voice.Count : 0,
                    kept, videosKept, videoFailed),
                clean ? Severity.Success : Severity.Warning);
            // With replace set, the sent form leaves the browser history, so Back from the ticket
            // cannot reopen a request that was already sent.
            Nav.NavigateTo(SupportRequests.WithFrom("support/" + Uri.EscapeDataString(answer.Value.Ticket.Id), Back), forceLoad: false, replace: true);
        }
        finally { _busy = false; _step = null; }
    }

    /// <summary>One line naming what is being done right now.</summary>
    private void Step(string what)
    {
        _step = what;
        StateHasChanged();
    }

    /// <summary>Origin of the app the person is using (scheme + host) - this page's own base URI, since the tablet and
    /// this browser page are served from the same place.</summary>
    private string? AppOrigin() => new Uri(Nav.BaseUri).GetLeftPart(UriPartial.Authority);

    /// <summary>The device/browser to record on the request: what the employee did not have to fill in -
    /// device, browser, screen, language and time zone - from one browser call. Missing values are simply left out.</summary>
    private async Task<SupportContext> ContextAsync()
    {
        BrowserContext? browser = null;
        try
        {
            // Any failure in loading the module or reading the context is swallowed. The request
            // then goes without device details rather than not at all.
            var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/supportPhotos.js");
            if (module != null)
                browser = await module.InvokeAsync<BrowserContext>("context");
        }
        catch { } // any failure just yields an empty context - the send still works, just without detail

        var from = FromPage;
        // Device and browser are joined only when present: "Phone, Chrome", just "Chrome", or null
        // when neither is known.
        var device = string.Join(", ", new[] { browser?.Device, browser?.Browser }.Where(x => !string.IsNullOrWhiteSpace(x)));
        return new SupportContext(
            AppVersionInfo.Label,
            new Uri(Nav.BaseUri).Host,
            SupportRequests.ModuleOf(from),
            string.IsNullOrEmpty(from) ? "support/new" : from,
            device.Length == 0 ? null : device,
            browser?.UserAgent,
            browser?.Screen,
            browser?.Language,
            browser?.TimeZone);
    }

    internal sealed record BrowserContext(string? UserAgent, string? Screen, string? Language, string? TimeZone, string? Device, string? Browser);

    /// <summary>Keep the work in hand when the page goes: queued saves are flushed unless a send owns the file, then
    /// the drafts are released.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_drafts is null) return;
        // A running send owns the drafts file, so there is no flush then. A failed flush still
        // lets the drafts be released.
        try { if (!_busy) await _drafts.FlushAsync(); } catch { }
        await _drafts.DisposeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "New request - Get help")));
        builder.CloseComponent();
        builder.OpenComponent<SupportFrame>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderFrame);
        builder.CloseComponent();
    }

    /// <summary>The heading row, then the gate, the empty-site note or the form.</summary>
    private void RenderFrame(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex align-center mb-3");
        b.AddAttribute(2, "style", "gap:8px;");
        b.OpenComponent<MudIconButton>(3);
        b.AddAttribute(4, "Icon", Icons.Material.Filled.ArrowBack);
        b.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        b.AddAttribute(6, "Disabled", _busy);
        b.AddAttribute(7, "Size", Size.Small);
        b.AddAttribute(8, "Class", "support-back");
        b.AddAttribute(9, "aria-label", BackWords);
        b.AddAttribute(10, "title", BackWords);
        b.CloseComponent();
        b.OpenComponent<MudText>(11);
        b.AddAttribute(12, "Typo", Typo.h6);
        b.AddAttribute(13, "Class", "flex-grow-1");
        b.AddAttribute(14, "ChildContent", (RenderFragment)(t => t.AddContent(15, "New request")));
        b.CloseComponent();
        if (Back != null && _gate is { Ready: true })
        {
            b.OpenComponent<MudButton>(16);
            b.AddAttribute(17, "Variant", Variant.Text);
            b.AddAttribute(18, "Size", Size.Small);
            b.AddAttribute(19, "Href", SupportRequests.WithFrom("support", Back));
            b.AddAttribute(20, "Class", "support-my-requests");
            b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, "My requests")));
            b.CloseComponent();
        }
        b.CloseElement();

        if (_gate == null)
        {
            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "support-center");
            b.OpenComponent<MudProgressCircular>(25);
            b.AddAttribute(26, "Indeterminate", true);
            b.CloseComponent();
            b.CloseElement();
            return;
        }
        if (!_gate.Ready)
        {
            b.OpenComponent<SupportGateAlert>(27);
            b.AddAttribute(28, "Gate", _gate);
            // After sign-in, the gate comes back to this page with the same site.
            b.AddAttribute(29, "Back", SupportRequests.NewPath(Site));
            // Retry runs the whole load again: gate, sites and draft.
            b.AddAttribute(30, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            b.CloseComponent();
            return;
        }
        if (_sites.Count == 0)
        {
            b.OpenComponent<MudAlert>(31);
            b.AddAttribute(32, "Severity", Severity.Normal);
            b.AddAttribute(33, "Variant", Variant.Outlined);
            b.AddAttribute(34, "ChildContent", (RenderFragment)(t => t.AddContent(35,
                "Your account has no sites to ask about. Ask whoever runs your account to add your site, or call JalsaLix support.")));
            b.CloseComponent();
            return;
        }

        var cfg = _gate.Config;
        var offer = _offer;
        if (offer != null)
        {
            b.OpenComponent<MudPaper>(36);
            b.AddAttribute(37, "Elevation", 0);
            b.AddAttribute(38, "Outlined", true);
            b.AddAttribute(39, "Class", "pa-3 mb-3 support-draft-offer");
            b.AddAttribute(40, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<MudText>(41);
                p.AddAttribute(42, "Typo", Typo.body2);
                p.AddAttribute(43, "ChildContent", (RenderFragment)(t =>
                {
                    t.AddContent(44, "You have an unsent request from ");
                    t.AddContent(45, SupportDrafts.When(offer));
                    t.AddContent(46, SupportDrafts.Media(offer));
                    t.AddContent(47, ".");
                }));
                p.CloseComponent();
                p.OpenElement(48, "div");
                p.AddAttribute(49, "class", "support-actions mt-2");
                p.OpenComponent<MudButton>(50);
                p.AddAttribute(51, "Variant", Variant.Text);
                p.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardOfferAsync));
                p.AddAttribute(53, "Class", "support-draft-discard");
                p.AddAttribute(54, "ChildContent", (RenderFragment)(t => t.AddContent(55, "Discard")));
                p.CloseComponent();
                p.OpenComponent<MudButton>(56);
                p.AddAttribute(57, "Variant", Variant.Filled);
                p.AddAttribute(58, "Color", Color.Primary);
                p.AddAttribute(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ContinueAsync));
                p.AddAttribute(60, "Class", "support-draft-continue");
                p.AddAttribute(61, "ChildContent", (RenderFragment)(t => t.AddContent(62, "Continue")));
                p.CloseComponent();
                p.CloseElement();
            }));
            b.CloseComponent();
        }

        b.OpenComponent<MudPaper>(63);
        b.AddAttribute(64, "Elevation", 1);
        b.AddAttribute(65, "Class", "pa-4 support-form");
        b.AddAttribute(66, "ChildContent", (RenderFragment)(form => RenderForm(form, cfg)));
        b.CloseComponent();
    }

    /// <summary>The request form: site, text, attachments, logs, fine print, errors and the actions.</summary>
    private void RenderForm(RenderTreeBuilder b, SupportConfig cfg)
    {
        // With one site, no picker is shown. That site was picked at load.
        if (_sites.Count > 1)
        {
            b.OpenComponent<MudAutocomplete<Site>>(0);
            b.AddAttribute(1, "Value", SelectedSite);
            b.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<Site>(this, SitePickedAsync));
            b.AddAttribute(3, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Site>>>(SearchSites));
            b.AddAttribute(4, "ToStringFunc", new Func<Site, string>(s => s?.Name ?? ""));
            b.AddAttribute(5, "Label", "Site");
            b.AddAttribute(6, "Placeholder", $"Search {_sites.Count} sites");
            b.AddAttribute(7, "Variant", Variant.Outlined);
            b.AddAttribute(8, "Margin", Margin.Dense);
            b.AddAttribute(9, "Disabled", _busy);
            b.AddAttribute(10, "Class", "mb-3 support-site");
            b.AddAttribute(11, "Adornment", Adornment.Start);
            b.AddAttribute(12, "AdornmentIcon", Icons.Material.Filled.Search);
            b.AddAttribute(13, "IconSize", Size.Small);
            b.AddAttribute(14, "Strict", false);
            b.AddAttribute(15, "MaxItems", (int?)null);
            // Clearing the text clears the value. The picker then sends a null site and the site
            // id becomes null.
            b.AddAttribute(16, "ResetValueOnEmptyText", true);
            b.AddAttribute(17, "Clearable", true);
            b.AddAttribute(18, "AnchorOrigin", Origin.BottomLeft);
            b.AddAttribute(19, "TransformOrigin", Origin.TopLeft);
            b.AddAttribute(20, "RelativeWidth", DropdownWidth.Relative);
            b.AddAttribute(21, "PopoverClass", "support-site-list");
            b.AddAttribute(22, "autocapitalize", "off");
            b.AddAttribute(23, "autocorrect", "off");
            b.AddAttribute(24, "spellcheck", "false");
            b.AddAttribute(25, "NoItemsTemplate", (RenderFragment)(none =>
            {
                none.OpenComponent<MudText>(26);
                none.AddAttribute(27, "Typo", Typo.body2);
                none.AddAttribute(28, "Class", "pa-3 mud-text-secondary support-site-none");
                none.AddAttribute(29, "ChildContent", (RenderFragment)(t => t.AddContent(30, "No site's name has that in it.")));
                none.CloseComponent();
            }));
            b.CloseComponent();
        }

        b.OpenComponent<SupportTextFormat>(31);
        b.AddAttribute(32, "Into", ".support-text");
        b.AddAttribute(33, "Buttons", cfg.SupportStaff);
        b.AddAttribute(34, "Disabled", _busy);
        b.CloseComponent();

        b.OpenElement(35, "div");
        b.AddAttribute(36, "class", "d-flex align-start");
        b.AddAttribute(37, "style", "gap:4px;");
        b.OpenComponent<MudTextField<string>>(38);
        b.AddAttribute(39, "Value", _text);
        b.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, TextChanged));
        b.AddAttribute(41, "Label", "What happened?");
        b.AddAttribute(42, "Variant", Variant.Outlined);
        b.AddAttribute(43, "Lines", 4);
        b.AddAttribute(44, "Sizing", InputSizing.Auto);
        b.AddAttribute(45, "MaxLines", 20);
        b.AddAttribute(46, "MaxLength", cfg.TextMax);
        b.AddAttribute(47, "Counter", cfg.TextMax);
        b.AddAttribute(48, "Immediate", true);
        b.AddAttribute(49, "Disabled", _busy);
        // The placeholder changes once the first render has captured the attach bar.
        b.AddAttribute(50, "Placeholder", _bar == null ? "What were you doing, and what happened?" : "Type it, or record it below.");
        b.AddAttribute(51, "Class", "flex-grow-1 support-text");
        b.CloseComponent();
        b.OpenComponent<DictateButton>(52);
        b.AddAttribute(53, "OnText", EventCallback.Factory.Create<string>(this, Append));
        b.AddAttribute(54, "Disabled", _busy);
        // Starting dictation stops any recording, and starting a recording stops dictation
        // (OnStart below), so the microphone is never used twice.
        b.AddAttribute(55, "OnStart", EventCallback.Factory.Create(this, StopRecordingAsync));
        b.AddComponentReferenceCapture(56, r => _dictate = (DictateButton)r);
        b.CloseComponent();
        b.CloseElement();

        if (cfg.SupportStaff)
        {
            b.OpenComponent<SupportFormatPreview>(57);
            b.AddAttribute(58, "Text", _text);
            b.CloseComponent();
        }

        b.OpenElement(59, "div");
        b.AddAttribute(60, "class", "mt-3");
        b.OpenComponent<SupportAttachBar>(61);
        b.AddAttribute(62, "Config", cfg);
        b.AddAttribute(63, "Disabled", _busy);
        b.AddAttribute(64, "OnChanged", EventCallback.Factory.Create(this, MediaChangedAsync));
        b.AddAttribute(65, "OnStart", EventCallback.Factory.Create(this, StopDictationOnlyAsync));
        // The bar asks for a re-render when its recording state changes. CanSend reads that state,
        // so the Send button needs it.
        b.AddAttribute(66, "OnStateChanged", EventCallback.Factory.Create(this, StateHasChanged));
        b.AddAttribute(67, "PasteInto", ".support-text");
        b.AddComponentReferenceCapture(68, r => _bar = (SupportAttachBar)r);
        b.CloseComponent();
        b.CloseElement();

        if (CanSendLogs)
        {
            b.OpenComponent<MudCheckBox<bool>>(69);
            b.AddAttribute(70, "Disabled", _busy);
            b.AddAttribute(71, "Color", Color.Primary);
            b.AddAttribute(72, "Class", "mt-2 support-logs");
            b.AddAttribute(73, "Label", "Send " + SiteName + "'s logs now (every terminal)");
            b.AddAttribute(74, "Value", _sendLogs);
            b.AddAttribute(75, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _sendLogs = value));
            b.CloseComponent();
            b.OpenComponent<MudText>(76);
            b.AddAttribute(77, "Typo", Typo.caption);
            b.AddAttribute(78, "Class", "mud-text-secondary d-block");
            b.AddAttribute(79, "Style", "margin-left:42px;");
            b.AddAttribute(80, "ChildContent", (RenderFragment)(t => t.AddContent(81,
                "The site's log files go to JalsaLix with this request, so the problem can be traced.")));
            b.CloseComponent();
        }

        b.OpenElement(82, "div");
        b.AddAttribute(83, "class", "d-flex align-center flex-wrap mt-2 support-fineprint");
        b.AddAttribute(84, "style", "gap:0 12px;");
        b.OpenComponent<MudButton>(85);
        b.AddAttribute(86, "Variant", Variant.Text);
        b.AddAttribute(87, "Size", Size.Small);
        b.AddAttribute(88, "StartIcon", Icons.Material.Outlined.Info);
        b.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _whatGoes = !_whatGoes; }));
        b.AddAttribute(90, "Class", "support-whatgoes");
        b.AddAttribute(91, "aria-expanded", _whatGoes ? "true" : "false");
        b.AddAttribute(92, "ChildContent", (RenderFragment)(t => t.AddContent(93, "What goes with it")));
        b.CloseComponent();
        if (DraftKept)
        {
            b.OpenComponent<MudText>(94);
            b.AddAttribute(95, "Typo", Typo.caption);
            b.AddAttribute(96, "Class", "mud-text-secondary support-draft-tick");
            b.AddAttribute(97, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenComponent<MudIcon>(98);
                t.AddAttribute(99, "Icon", Icons.Material.Filled.Check);
                t.AddAttribute(100, "Size", Size.Small);
                t.AddAttribute(101, "Style", "vertical-align:middle; font-size:16px;");
                t.CloseComponent();
                t.AddContent(102, " Saved on this phone");
            }));
            b.CloseComponent();
        }
        b.CloseElement();

        b.OpenElement(103, "div");
        b.AddAttribute(104, "class", "support-whatgoes-text");
        // The note stays in the page and is only hidden, so toggling it does not rebuild the text.
        b.AddAttribute(105, "hidden", !_whatGoes);
        b.OpenComponent<MudText>(106);
        b.AddAttribute(107, "Typo", Typo.caption);
        b.AddAttribute(108, "Class", "mud-text-secondary d-block support-context-note");
        b.AddAttribute(109, "ChildContent", (RenderFragment)(t =>
        {
            t.AddContent(110, "Sent with it: the site, ");
            t.AddContent(111, string.IsNullOrEmpty(FromPage) ? "this page" : "the page you came from (" + FromPage + ")");
            t.AddContent(112, ", this device and browser, and the app version (");
            t.AddContent(113, AppVersionInfo.Label);
            t.AddContent(114, ").");
            t.AddContent(115, TypedOutNote(cfg));
        }));
        b.CloseComponent();
        if (DraftKept)
        {
            b.OpenComponent<MudText>(116);
            b.AddAttribute(117, "Typo", Typo.caption);
            b.AddAttribute(118, "Class", "mud-text-secondary d-block support-draft-saved");
            b.AddAttribute(119, "ChildContent", (RenderFragment)(t => t.AddContent(120,
                "Saved on this phone until you send it. Anyone signed in with this account on this phone can see it.")));
            b.CloseComponent();
        }
        b.CloseElement();

        var left = cfg.TicketsLeftToday;
        // A negative count is taken to mean no daily limit, since only 0 and 1 left show a note.
        if (left >= 0 && left <= 1)
        {
            b.OpenComponent<MudText>(121);
            b.AddAttribute(122, "Typo", Typo.caption);
            b.AddAttribute(123, "Class", "mud-text-secondary d-block support-left");
            b.AddAttribute(124, "ChildContent", (RenderFragment)(t => t.AddContent(125,
                cfg.TicketsLeftToday <= 0 ? "You've sent today's requests already." : "You can send 1 more today.")));
            b.CloseComponent();
        }

        if (_error != null)
        {
            b.OpenComponent<MudAlert>(126);
            b.AddAttribute(127, "Severity", Severity.Error);
            b.AddAttribute(128, "Variant", Variant.Outlined);
            b.AddAttribute(129, "Class", "mt-3 support-error");
            b.AddAttribute(130, "ChildContent", (RenderFragment)(t => t.AddContent(131, _error)));
            b.CloseComponent();
        }

        b.OpenElement(132, "div");
        b.AddAttribute(133, "class", "support-actions mt-4");
        if (_step != null)
        {
            b.OpenComponent<MudText>(134);
            b.AddAttribute(135, "Typo", Typo.body2);
            b.AddAttribute(136, "Class", "mud-text-secondary flex-grow-1 support-step");
            b.AddAttribute(137, "ChildContent", (RenderFragment)(t => t.AddContent(138, _step)));
            b.CloseComponent();
        }
        b.OpenComponent<MudButton>(139);
        b.AddAttribute(140, "Variant", Variant.Text);
        b.AddAttribute(141, "Disabled", _busy);
        b.AddAttribute(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        b.AddAttribute(143, "Class", "support-cancel");
        b.AddAttribute(144, "ChildContent", (RenderFragment)(t => t.AddContent(145, "Cancel")));
        b.CloseComponent();
        b.OpenComponent<MudButton>(146);
        b.AddAttribute(147, "Variant", Variant.Filled);
        b.AddAttribute(148, "Color", Color.Primary);
        b.AddAttribute(149, "StartIcon", Icons.Material.Filled.Send);
        b.AddAttribute(150, "Disabled", _busy || !CanSend);
        b.AddAttribute(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        b.AddAttribute(152, "Class", "support-send");
        b.AddAttribute(153, "ChildContent", (RenderFragment)(t => t.AddContent(154, "Send")));
        b.CloseComponent();
        b.CloseElement();
    }
}
