/*
 * A Blazor video picker for a support request, drawn by hand in BuildRenderTree, that holds its
 * videos in the browser through a JavaScript module imported once on first use. Recording starts
 * in StartAsync, and the module then calls back OnVideoTick each second and OnVideoStopped when it
 * ends by itself; StopAsync and OnVideoStopped both end in KeepRecordedAsync, which keeps a video
 * once even if both arrive. Gallery picks go through PickFromAsync, and the kept list is sent in
 * order by UploadAsync, which pairs each video with the upload at the same index. The _recording,
 * _starting and _reading flags decide what is drawn and what is disabled, and DisposeAsync cancels
 * a live recording and frees every handle still in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Videos attached to a support request: recorded here with the camera, or picked
/// from the gallery, each up to a set length and size.
///
/// Nothing is recorded until the user asks for it. A recording stops on Stop, or
/// when it reaches its length or its size, or when the browser ends it (the screen
/// locked, or a call came in); what was recorded is kept.
///
/// The videos stay in the browser until they are sent, one after the other, by
/// <see cref="UploadAsync"/>.
/// </summary>
public class SupportVideoPicker : ComponentBase, IAsyncDisposable
{
    /// <summary>What the browser answers when it is asked to start recording.</summary>
    public sealed record StartAnswer(bool Ok, string? Error = null);

    /// <summary>How sending one video went.</summary>
    public sealed record VideoPut(bool Ok, int Status, bool Sound = false, int Frames = 0);

    /// <summary>
    /// Imported by ModuleAsync on first use; every browser call after that goes through the cached
    /// _module.
    /// </summary>
    public const string Module = "./_content/JalsaLix.Waiter.Shared/supportVideo.js";

    /// <summary>
    /// Shown under the buttons in the full layout, only while no video has been added.
    /// </summary>
    public const string Hint = "Film the screen or the printer - not customers.";
    /// <summary>
    /// Returned by Words for the "not-allowed" error code.
    /// </summary>
    public const string NotAllowed = "The camera isn't allowed for this site - allow it in the browser's settings, or add a video from the gallery.";
    public const string NoCamera = "No camera was found - add a video from the gallery instead.";

    /// <summary>
    /// Put as a bare attribute on every element drawn here, including the raw markup of the
    /// recording dot, so that styles scoped by this attribute reach them.
    /// </summary>
    private const string Scope = "b-3rfj0ucljb";

    /// <summary>One video, once it can be played back - its handle in the browser and its `Url`.
    /// `Reason` is why a recording stopped: limit or size (it reached the longest a
    /// video can be), or ended (the screen locked, or a call came in); the video is
    /// kept in each case.
    /// `Poster` is a frame of it, shown before the file has been sent.
    /// `Error` is set when the video is refused.</summary>
    public sealed record PickedVideo(string Handle, string Url, string? Poster, string Type, int Seconds,
        long Bytes = 0, List<int>? FrameTimes = null, string? SoundType = null, string? Reason = null,
        string? Name = null, string? Error = null);

    /// <summary>
    /// The three references are filled while rendering; _preview exists only while _starting or
    /// _recording, because the live area is drawn only then.
    /// </summary>
    private ElementReference _input;
    private ElementReference _capture;
    private ElementReference _preview;
    /// <summary>
    /// Handle of the video opened under the tiles in the compact layout, or null when none is open.
    /// </summary>
    private string? _open;
    private IJSObjectReference? _module;
    /// <summary>
    /// Created on first need by StartAsync or UploadAsync, so the module can call the JSInvokable
    /// methods back; disposed last in DisposeAsync.
    /// </summary>
    private DotNetObjectReference<SupportVideoPicker>? _self;
    private bool _canRecord;
    private bool _recording;
    private bool _starting;
    private bool _reading;
    private int _elapsed;
    private string? _message;
    /// <summary>
    /// Set only while one video is being uploaded and cleared in that upload's finally, so a late
    /// progress callback reaches nothing.
    /// </summary>
    private Action<int>? _progress;

    /// <summary>
    /// Eight random hex characters keep the ids apart when several pickers are on one page, so each
    /// label points at its own input.
    /// </summary>
    private readonly string _inputId = "support-video-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly string _captureId = "support-video-camera-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    /// <summary>
    /// Kept in the order added; UploadAsync and VideoIn rely on this order to pair videos with
    /// uploads.
    /// </summary>
    private readonly List<PickedVideo> _videos = new();

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>How many videos there can be in all.</summary>
    [Parameter] public int Max { get; set; }

    /// <summary>How long the longest one may be, in seconds - a recording stops by
    /// itself at this length.</summary>
    [Parameter] public int MaxSeconds { get; set; } = 120;

    /// <summary>The most one may weigh, in bytes.</summary>
    [Parameter] public long MaxBytes { get; set; } = 104_857_600; // one hundred megabytes

    /// <summary>How many frames are taken of each one.</summary>
    [Parameter] public int MaxFrames { get; set; } = 8;

    /// <summary>
    /// Passed on to the module with every start and pick call, together with MaxSecs, MaxBytes and
    /// MaxFrames.
    /// </summary>
    [Parameter] public int MaxPhotoPx { get; set; } = 2_576;
    [Parameter] public long MaxPhotoBytes { get; set; } = 4 * 1024 * 1024;

    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// Raised after the list of videos changes: a recording kept, a pick, or a removal.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Before the browser is asked to record.</summary>
    [Parameter] public EventCallback OnStart { get; set; }

    /// <summary>After a recording has started, or has stopped without a video being added.</summary>
    [Parameter] public EventCallback OnRecordingChanged { get; set; }

    /// <summary>Only the camera input and small tiles, without the record and add buttons.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>After the first render, once it is known whether the browser can record.</summary>
    [Parameter] public EventCallback OnReady { get; set; }

    public IReadOnlyList<PickedVideo> Videos => _videos;

    public int Count => _videos.Count;

    /// <summary>Whether the camera is recording now.</summary>
    public bool Recording => _recording;
    /// <summary>
    /// False until the first render has asked the browser; the record button is drawn only when
    /// this is true.
    /// </summary>
    public bool CanRecord => _canRecord;
    public bool HasRoom => Room > 0;

    /// <summary>The camera input's id - a label can stand in for the button.</summary>
    public string CaptureInputId => _captureId;

    /// <summary>Starts a recording, so that the page around it can start one itself.</summary>
    public Task StartRecordingAsync() => StartAsync();
    /// <summary>
    /// A zero or negative MaxSeconds falls back to 120, so the limit sent to the browser and shown
    /// to the user is never zero.
    /// </summary>
    private int MaxSecs => MaxSeconds <= 0 ? 120 : MaxSeconds;

    /// <summary>How many more may be added.</summary>
    private int Room => Math.Max(0, Max - _videos.Count);

    public bool Reading => _reading;
    /// <summary>
    /// Disables the file inputs and both buttons while a pick is being read or a recording is
    /// starting.
    /// </summary>
    public bool Busy => Disabled || _reading || _starting;

    /// <summary>
    /// The first await imports the module and stores it; later calls return the stored reference
    /// without importing again.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync() =>
        _module ??= await JS.InvokeAsync<IJSObjectReference>("import", Module);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only once, and not at all when Max is 0 or less, since nothing is drawn then.
        if (!firstRender || Max <= 0) return;

        try
        {
            // Any failure while importing or asking counts as "cannot record", so the picker still
            // offers the gallery.
            _canRecord = await (await ModuleAsync()).InvokeAsync<bool>("canRecord");
        }
        catch
        {
            _canRecord = false;
        }

        // A re-render is needed only when the answer is true, because the first render already
        // assumed false.
        if (_canRecord) StateHasChanged();
        await OnReady.InvokeAsync();
    }

    private async Task StartAsync()
    {
        // Ignores a second press while starting or recording, and any press once the list is full.
        if (_recording || _starting || Room <= 0) return;

        _message = null;
        // With _starting set, the live area and its preview element are drawn in the render that
        // follows.
        _starting = true;
        try
        {
            await OnStart.InvokeAsync();
            // The preview element is rendered while starting, so it exists before the camera is attached.
            StateHasChanged();
            // Yielding lets that render run, so _preview holds the new element before it is handed
            // to the browser.
            await Task.Yield();

            _self ??= DotNetObjectReference.Create(this);
            // A null answer, or one with Ok false, is turned into a message through Words; the
            // recording flag stays off.
            var answer = await (await ModuleAsync()).InvokeAsync<StartAnswer?>("start",
                _self, _preview, MaxSecs, MaxBytes, MaxFrames, MaxPhotoPx, MaxPhotoBytes);
            if (answer is { Ok: true })
            {
                _recording = true;
                _elapsed = 0;
            }
            else
            {
                _message = Words(answer?.Error);
            }
        }
        catch
        {
            // Any exception from the callback or the browser gets the generic message, since Words
            // maps null to it.
            _message = Words(null);
        }
        finally
        {
            // Clearing _starting in finally removes the live area again when the start failed.
            _starting = false;
        }

        StateHasChanged();
        // OnRecordingChanged is raised here only for a start that succeeded; a failed start shows
        // its message and raises nothing.
        if (_recording) await OnRecordingChanged.InvokeAsync();
    }

    public async Task StopAsync()
    {
        // Returns at once when no recording is live, including after the browser has already
        // reported the stop.
        if (!_recording) return;

        PickedVideo? video = null;
        try
        {
            // If the stop call fails, video stays null; KeepRecordedAsync then only clears the
            // flag and raises OnRecordingChanged.
            if (_module is not null)
                video = await _module.InvokeAsync<PickedVideo?>("stop");
        }
        catch { }

        await KeepRecordedAsync(video);
    }

    /// <summary>
    /// Called by the module while recording; InvokeAsync runs the update on the renderer's context,
    /// since the call may arrive from outside it.
    /// </summary>
    [JSInvokable]
    public Task OnVideoTick(int seconds) => InvokeAsync(() =>
    {
        _elapsed = seconds;
        StateHasChanged();
    });

    /// <summary>
    /// Called when the browser ends a recording by itself, at the length or size limit or when the
    /// page loses the camera.
    /// </summary>
    [JSInvokable]
    public Task OnVideoStopped(PickedVideo? video) => InvokeAsync(() => KeepRecordedAsync(video));

    /// <summary>
    /// Forwards the upload percentage to the current _progress, which UploadAsync turns into step
    /// text.
    /// </summary>
    [JSInvokable]
    public Task OnUploadProgress(int percent) => InvokeAsync(() => _progress?.Invoke(percent));

    /// <summary>
    /// Shared end of a recording, reached from StopAsync and from OnVideoStopped, possibly both for
    /// the same video.
    /// </summary>
    private async Task KeepRecordedAsync(PickedVideo? video)
    {
        // Cleared first in every case, so the live area goes away whatever the outcome.
        _recording = false;

        // The handle check keeps a video reported both by stop and by the browser's own stop from
        // being added twice; a duplicate falls through to the re-render below.
        if (video is not null && video.Handle is not null && video.Error is null
            && _videos.All(v => v.Handle != video.Handle))
        {
            // When the list is already full the recording is not kept, and the browser is asked to
            // free its handle instead.
            if (_videos.Count < Max)
            {
                _videos.Add(video);
                // For example, a recording stopped for "size" is kept and reports its own length
                // as the longest possible; a plain stop leaves no message.
                _message = video.Reason switch
                {
                    "limit" or "size" => "Stopped at " + VoiceNoteRecorder.Length(video.Seconds) + ", the longest a video can be.",
                    "ended" => "The recording stopped (the screen locked, or a call came in) - what was recorded is kept.",
                    _ => null,
                };
                StateHasChanged();
                await OnChanged.InvokeAsync();
                // Returning here skips OnRecordingChanged: a video that was added is reported
                // through OnChanged alone.
                return;
            }

            try
            {
                if (_module is not null)
                    await _module.InvokeVoidAsync("remove", video.Handle);
            }
            catch { }
        }
        else if (video?.Error is { } error)
        {
            // A refused recording keeps nothing and shows the error code's text from Words.
            _message = Words(error);
        }

        StateHasChanged();
        await OnRecordingChanged.InvokeAsync();
    }

    private Task OnPickedAsync() => PickFromAsync(_input, false);

    /// <summary>
    /// Reads the files chosen in the given input through the module, which gets Room and the
    /// limits; mixed is passed on to it as is.
    /// </summary>
    public async Task PickFromAsync(ElementReference input, bool mixed)
    {
        _reading = true;
        _message = null;
        StateHasChanged();

        try
        {
            var picked = await (await ModuleAsync()).InvokeAsync<List<PickedVideo>?>("pick",
                input, MaxSecs, MaxBytes, MaxFrames, MaxPhotoPx, MaxPhotoBytes, Room, mixed) ?? new List<PickedVideo>();
            // With mixed and nothing returned, this leaves without a message and without
            // OnChanged; the finally still clears _reading.
            if (mixed && picked.Count == 0) return;

            // Room is read before AddRange, and ToList runs the query first, so at most the free
            // places are taken: Room 2 and three good videos keeps the first two.
            var good = picked.Where(v => v.Error is null && v.Handle is not null).Take(Room).ToList();
            _videos.AddRange(good);
            _message = PickWords(picked, good);
        }
        catch
        {
            // Any failure in the pick call leaves the list as it was and shows this single
            // message.
            _message = "The video couldn't be read in this browser.";
        }
        finally
        {
            _reading = false;
            StateHasChanged();
        }

        // Raised after every pick that got this far, even when nothing was added.
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Chooses one message: the first real refusal wins, then the count of "skipped" videos, then a
    /// note for any kept video without frame times, and otherwise none.
    /// </summary>
    private string? PickWords(List<PickedVideo> picked, List<PickedVideo> good)
    {
        var refused = picked.FirstOrDefault(v => v.Error is { } e && e != "skipped");
        if (refused is not null) return RefusalWords(refused);

        var skipped = picked.Count(v => v.Error == "skipped");
        if (skipped > 0)
            return $"Only {Max} {(Max == 1 ? "video fits" : "videos fit")} - {skipped} left out.";

        // A null or empty FrameTimes means no pictures were taken from that video, though the
        // video itself is still kept.
        if (good.Any(v => !(v.FrameTimes is { Count: > 0 })))
            return "This phone couldn't open that video to take pictures from it - it's sent as it is.";

        return null;
    }

    /// <summary>
    /// Limits in these messages come from this picker's MaxSecs and MaxBytes, and the video's own
    /// size is rounded by Megabytes.
    /// </summary>
    private string RefusalWords(PickedVideo v) => v.Error switch
    {
        "too-long" => $"That video is {VoiceNoteRecorder.Length(v.Seconds)} long - the most is {VoiceNoteRecorder.Length(MaxSecs)}. Trim it in your phone's gallery first, or record one here.",
        "too-large" => $"That video is {Megabytes(v.Bytes)} - the most is {Megabytes(MaxBytes)}. Trim it in your phone's gallery first, or record one here.",
        "format" => "That file isn't a video that can be sent here (an MP4, MOV or WebM video).",
        _ => "That video couldn't be read here - try another, or record one here.",
    };

    /// <summary>
    /// Maps the error codes that start and stop can return; a null or unknown code gets the last,
    /// generic text.
    /// </summary>
    private static string Words(string? error) => error switch
    {
        "not-allowed" => NotAllowed,
        "no-device" => NoCamera,
        "busy-device" => "The camera is busy in another app - close it and try again.",
        "empty" => "Nothing was recorded - try again.",
        "too-large" => "That video is too big to send - record a shorter one.",
        "unsupported" or "format" => "This browser can't record a video here - add one from the gallery instead.",
        _ => "The video couldn't be recorded - try again, or add one from the gallery.",
    };

    /// <summary>
    /// The video leaves the list first, so the screen updates even if freeing the browser handle
    /// fails.
    /// </summary>
    private async Task RemoveAsync(PickedVideo v)
    {
        _videos.Remove(v);
        _message = null;
        // Closes the compact player when it was showing the removed video.
        if (_open == v.Handle) _open = null;

        try
        {
            await (await ModuleAsync()).InvokeVoidAsync("remove", v.Handle);
        }
        catch { }

        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Builds one entry per video in list order; a null Type becomes "video/mp4", and the frame
    /// times are put in a new list.
    /// </summary>
    public List<SupportVideoIn> VideoIn() =>
        _videos.Select(v => new SupportVideoIn(
            v.Type ?? "video/mp4",
            v.Seconds,
            v.FrameTimes?.ToList() ?? new List<int>(),
            v.SoundType)).ToList();

    /// <summary>Sends the videos one after the other, each to its own upload; returns
    /// the handles of those that weren't sent.</summary>
    public async Task<List<string>> UploadAsync(IReadOnlyList<SupportVideoUpload> uploads, Action<string>? step = null)
    {
        var failed = new List<string>();
        var count = Math.Min(uploads.Count, _videos.Count);
        var module = await ModuleAsync();
        // Needed by the module to call OnUploadProgress during each upload.
        _self ??= DotNetObjectReference.Create(this);

        for (var i = 0; i < count; i++)
        {
            // A single video reads "Uploading the video…", otherwise "Uploading video 2 of 3…" and
            // so on.
            var what = count == 1 ? "Uploading the video…" : $"Uploading video {i + 1} of {count}…";
            step?.Invoke(what + " Keep this page open until it's sent.");
            // Each progress report repeats the same lead text with its percentage, such as "… 40%
            // - keep this page open until it's sent."
            _progress = p => step?.Invoke($"{what} {p}% - keep this page open until it's sent.");

            VideoPut? put = null;
            try
            {
                var upload = uploads[i];
                // Only the target URLs are sent to the browser: the video, its sound, and one
                // entry per frame, with no frames when the list is null.
                var target = new
                {
                    upload.Url,
                    upload.SoundUrl,
                    Frames = (upload.Frames ?? new List<SupportUpload>()).Select(f => new { f.Url }).ToList(),
                };
                // The two-hour timeout applies to this one call, so a long upload is not cut off
                // by the interop's default timeout.
                put = await module.InvokeAsync<VideoPut?>("upload", TimeSpan.FromHours(2),
                    _self, _videos[i].Handle, target);
            }
            catch { }
            finally
            {
                _progress = null;
            }

            // An exception, a null answer or Ok false all count the video as not sent.
            if (put is null || !put.Ok) failed.Add(_videos[i].Handle);
        }

        // Videos beyond the number of uploads were never tried, and are returned as not sent too.
        failed.AddRange(_videos.Skip(count).Select(v => v.Handle));
        return failed;
    }

    /// <summary>
    /// A null keep clears every video; otherwise the handles listed in keep stay, and only the
    /// others are removed here and freed in the browser.
    /// </summary>
    public async Task ClearAsync(IReadOnlyCollection<string>? keep = null)
    {
        var gone = _videos.Where(v => keep is null || !keep.Contains(v.Handle)).ToList();
        _videos.RemoveAll(v => gone.Contains(v));
        _message = null;

        try
        {
            // The array is wrapped in object[] so it goes to the module as one argument instead of
            // being spread into several.
            await (await ModuleAsync()).InvokeVoidAsync("clear", new object[] { gone.Select(v => v.Handle).ToArray() });
        }
        catch { }

        StateHasChanged();
    }

    /// <summary>
    /// Adds saved videos back without the browser, skipping ones with no handle, with an error,
    /// already present or past Max; OnChanged is not raised.
    /// </summary>
    public void Restore(IEnumerable<PickedVideo>? videos)
    {
        foreach (var v in videos ?? Enumerable.Empty<PickedVideo>())
        {
            if (v.Handle is not null && v.Error is null && _videos.Count < Max
                && _videos.All(x => x.Handle != v.Handle))
                _videos.Add(v);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Under one megabyte the size is shown in KB, at least 1: 500 bytes shows "1 KB", and
    /// 2,621,440 bytes shows "2.5 MB".
    /// </summary>
    private static string FormatSize(long bytes) =>
        bytes < 1024 * 1024
            ? $"{Math.Max(1L, bytes / 1024)} KB"
            : $"{bytes / 1048576.0:0.0} MB";

    /// <summary>
    /// Rounded to whole megabytes, at least 1: 104,857,600 bytes shows "100 MB".
    /// </summary>
    private static string Megabytes(long bytes) =>
        $"{Math.Max(1L, (long)Math.Round(bytes / 1048576.0))} MB";

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_module is not null)
            {
                // A phone keeps filming until told otherwise (supportVideo.js cancel()) -
                // a modal that closes while a video is still rolling must not keep it.
                if (_recording || _starting) await _module.InvokeVoidAsync("cancel");
                // Every handle still in the list is freed before the module itself is disposed;
                // any failure, such as a lost connection, is swallowed.
                await _module.InvokeVoidAsync("clear", new object[] { _videos.Select(v => v.Handle).ToArray() });
                await _module.DisposeAsync();
            }
        }
        catch { }

        // Disposed only after the module is gone, so no callback arrives for a disposed reference
        // during cleanup.
        _self?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no room at all the picker draws nothing, matching OnAfterRenderAsync, which then
        // skips asking the browser.
        if (Max <= 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Compact ? "support-video support-video--compact" : "support-video");
        builder.AddAttribute(2, Scope);

        if (Compact)
        {
            // The compact layout has one camera input only; the "environment" capture asks for the
            // back camera, and a change reads the file through _capture.
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "file");
            builder.AddAttribute(5, "accept", "video/*");
            builder.AddAttribute(6, "capture", "environment");
            builder.AddAttribute(7, "id", _captureId);
            builder.AddAttribute(8, "class", "support-video__input");
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => PickFromAsync(_capture, false)));
            builder.AddAttribute(10, "disabled", Busy || !HasRoom);
            builder.AddAttribute(11, Scope);
            builder.AddElementReferenceCapture(12, r => _capture = r);
            builder.CloseElement();
        }
        else
        {
            // The full layout's gallery input accepts several files; the "Add video" label below
            // opens it.
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "file");
            builder.AddAttribute(15, "accept", "video/*");
            builder.AddAttribute(16, "multiple");
            builder.AddAttribute(17, "id", _inputId);
            builder.AddAttribute(18, "class", "support-video__input");
            builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPickedAsync));
            builder.AddAttribute(20, "disabled", Busy || !HasRoom);
            builder.AddAttribute(21, Scope);
            builder.AddElementReferenceCapture(22, r => _input = r);
            builder.CloseElement();
        }

        for (var i = 0; i < _videos.Count; i++)
        {
            var v = _videos[i];
            var number = i + 1;

            if (Compact)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "support-video__tile");
                builder.AddAttribute(25, Scope);
                // Keying by handle lets the renderer match each tile to its video when one in the
                // middle is removed.
                builder.SetKey(v.Handle);

                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "class", "support-video__open-btn");
                builder.AddAttribute(29, "aria-label", $"Play video {number}");
                builder.AddAttribute(30, "aria-pressed", _open == v.Handle ? "true" : "false");
                // Pressing an open tile's button closes it; pressing another switches the player
                // to that video.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _open = _open == v.Handle ? null : v.Handle;
                }));
                builder.AddAttribute(32, Scope);
                if (v.Poster is { } poster)
                {
                    builder.OpenElement(33, "img");
                    builder.AddAttribute(34, "src", poster);
                    builder.AddAttribute(35, "alt");
                    builder.AddAttribute(36, Scope);
                    builder.CloseElement();
                }
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "support-video__badge");
                builder.AddAttribute(39, Scope);
                builder.OpenComponent<MudIcon>(40);
                builder.AddComponentParameter(41, "Icon", Icons.Material.Filled.PlayArrow);
                builder.AddComponentParameter(42, "Size", Size.Small);
                builder.CloseComponent();
                builder.AddContent(43, VoiceNoteRecorder.Length(v.Seconds));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "type", "button");
                builder.AddAttribute(47, "class", "support-video__remove");
                builder.AddAttribute(48, "aria-label", $"Remove video {number}");
                // Removing is off while recording, so the list does not change under a recording
                // that is about to be added.
                builder.AddAttribute(49, "disabled", Disabled || _recording);
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(v)));
                builder.AddAttribute(51, Scope);
                builder.AddContent(52, "×");
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "support-video__row");
                builder.AddAttribute(55, Scope);
                builder.SetKey(v.Handle);

                builder.OpenElement(56, "video");
                builder.AddAttribute(57, "controls");
                builder.AddAttribute(58, "playsinline");
                builder.AddAttribute(59, "preload", "metadata");
                builder.AddAttribute(60, "src", v.Url);
                builder.AddAttribute(61, "poster", v.Poster);
                builder.AddAttribute(62, "class", "support-video__player");
                builder.AddAttribute(63, "aria-label", $"Video {number}");
                builder.AddAttribute(64, Scope);
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "support-video__meta");
                builder.AddAttribute(68, Scope);
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "support-video__len");
                builder.AddAttribute(71, Scope);
                builder.AddContent(72, VoiceNoteRecorder.Length(v.Seconds));
                builder.AddMarkupContent(73, " · ");
                builder.AddContent(74, FormatSize(v.Bytes));
                builder.CloseElement();

                builder.OpenElement(76, "button");
                builder.AddAttribute(77, "type", "button");
                builder.AddAttribute(78, "class", "support-video__remove");
                builder.AddAttribute(79, "aria-label", $"Remove video {number}");
                builder.AddAttribute(80, "disabled", Disabled || _recording);
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(v)));
                builder.AddAttribute(82, Scope);
                builder.AddContent(83, "×");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        if (Compact)
        {
            // The player for the opened tile is drawn once, under all tiles; a handle no longer in
            // the list draws nothing.
            var opened = _videos.FirstOrDefault(x => x.Handle == _open);
            if (opened is not null)
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "support-video__opened");
                builder.AddAttribute(86, Scope);

                builder.OpenElement(87, "video");
                builder.AddAttribute(88, "controls");
                builder.AddAttribute(89, "autoplay");
                builder.AddAttribute(90, "playsinline");
                builder.AddAttribute(91, "preload", "metadata");
                builder.AddAttribute(92, "src", opened.Url);
                builder.AddAttribute(93, "poster", opened.Poster);
                builder.AddAttribute(94, "class", "support-video__player");
                builder.AddAttribute(95, "aria-label", "Video");
                builder.AddAttribute(96, Scope);
                builder.CloseElement();

                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "support-video__len");
                builder.AddAttribute(100, Scope);
                builder.AddContent(101, VoiceNoteRecorder.Length(opened.Seconds));
                builder.AddMarkupContent(102, " · ");
                builder.AddContent(103, FormatSize(opened.Bytes));
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        // Drawn while starting as well, because StartAsync needs the preview element before the
        // camera is attached.
        if (_recording || _starting)
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "support-video__live");
            builder.AddAttribute(106, Scope);

            builder.OpenElement(107, "video");
            builder.AddAttribute(108, "class", "support-video__preview");
            builder.AddAttribute(109, "muted");
            builder.AddAttribute(110, "playsinline");
            builder.AddAttribute(111, "autoplay");
            builder.AddAttribute(112, "aria-label", "Camera");
            builder.AddAttribute(113, Scope);
            builder.AddElementReferenceCapture(114, r => _preview = r);
            builder.CloseElement();

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "support-video__livebar");
            builder.AddAttribute(118, Scope);
            if (_recording)
            {
                // Raw markup is not touched by the renderer, so the Scope attribute is written
                // into the string by hand.
                builder.AddMarkupContent(119, $"<span class=\"support-video__dot\" aria-hidden=\"true\" {Scope}></span>");
                builder.OpenElement(120, "span");
                builder.AddAttribute(121, "class", "support-video__time");
                builder.AddAttribute(122, "aria-live", "polite");
                builder.AddAttribute(123, Scope);
                builder.AddContent(124, VoiceNoteRecorder.Length(_elapsed));
                builder.AddContent(125, " / ");
                builder.AddContent(126, VoiceNoteRecorder.Length(MaxSecs));
                builder.CloseElement();

                builder.OpenComponent<MudButton>(128);
                builder.AddComponentParameter(129, "Variant", Variant.Filled);
                builder.AddComponentParameter(130, "Color", Color.Error);
                builder.AddComponentParameter(131, "Size", Size.Small);
                builder.AddComponentParameter(132, "StartIcon", Icons.Material.Filled.Stop);
                builder.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
                builder.AddComponentParameter(134, "Class", "support-video__stop");
                builder.AddAttribute(135, "ChildContent", (RenderFragment)(b => b.AddContent(136, "Stop")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(137);
                builder.AddComponentParameter(138, "Typo", Typo.body2);
                builder.AddComponentParameter(139, "Class", "mud-text-secondary");
                builder.AddAttribute(140, "ChildContent", (RenderFragment)(b => b.AddContent(141, "Starting the camera…")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (!Compact)
        {
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "d-flex align-center flex-wrap support-video__bar");
            builder.AddAttribute(144, "style", "gap:8px;");
            builder.AddAttribute(145, Scope);

            // The record button is left out entirely when the browser cannot record, leaving only
            // the gallery button.
            if (_canRecord)
            {
                builder.OpenComponent<MudButton>(146);
                builder.AddComponentParameter(147, "Variant", Variant.Outlined);
                builder.AddComponentParameter(148, "Size", Size.Small);
                builder.AddComponentParameter(149, "StartIcon", Icons.Material.Filled.Videocam);
                builder.AddComponentParameter(150, "Disabled", Busy || !HasRoom);
                builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
                builder.AddComponentParameter(152, "Class", "support-video__record");
                builder.AddAttribute(153, "ChildContent", (RenderFragment)(b =>
                    b.AddContent(154, _videos.Count == 0 ? "Record video" : "Record another")));
                builder.CloseComponent();
            }

            // Drawn as a label for the gallery input, so clicking it opens the file picker of that
            // input.
            builder.OpenComponent<MudButton>(155);
            builder.AddComponentParameter(156, "HtmlTag", "label");
            builder.AddComponentParameter(157, "for", _inputId);
            builder.AddComponentParameter(158, "Variant", Variant.Outlined);
            builder.AddComponentParameter(159, "Size", Size.Small);
            builder.AddComponentParameter(160, "StartIcon", Icons.Material.Filled.VideoLibrary);
            builder.AddComponentParameter(161, "Disabled", Busy || !HasRoom);
            builder.AddComponentParameter(162, "Class", "support-video__add");
            builder.AddAttribute(163, "ChildContent", (RenderFragment)(b =>
                b.AddContent(164, _reading ? "Reading the video…" : "Add video")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(166);
            builder.AddComponentParameter(167, "Typo", Typo.caption);
            builder.AddComponentParameter(168, "Class", "mud-text-secondary");
            // With videos it reads, for example, "2 of 3 videos."; with none it states the limits,
            // using "video" for a Max of 1.
            builder.AddAttribute(169, "ChildContent", (RenderFragment)(b =>
                b.AddContent(170, _videos.Count != 0
                    ? $"{_videos.Count} of {Max} videos."
                    : $"Up to {Max} {(Max == 1 ? "video" : "videos")}, {VoiceNoteRecorder.Length(MaxSecs)} each.")));
            builder.CloseComponent();

            builder.CloseElement();

            if (_videos.Count == 0)
            {
                builder.OpenComponent<MudText>(171);
                builder.AddComponentParameter(172, "Typo", Typo.caption);
                builder.AddComponentParameter(173, "Class", "mud-text-secondary d-block support-video__hint");
                builder.AddAttribute(174, "ChildContent", (RenderFragment)(b => b.AddContent(175, Hint)));
                builder.CloseComponent();
            }
        }

        // Holds the last outcome message, from start, stop, pick or refusal, until the next action
        // clears or replaces it.
        if (_message is not null)
        {
            builder.OpenComponent<MudText>(176);
            builder.AddComponentParameter(177, "Typo", Typo.caption);
            builder.AddComponentParameter(178, "Color", Color.Warning);
            builder.AddComponentParameter(179, "Class", "d-block mt-1 support-video__message");
            builder.AddAttribute(180, "ChildContent", (RenderFragment)(b => b.AddContent(181, _message)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
