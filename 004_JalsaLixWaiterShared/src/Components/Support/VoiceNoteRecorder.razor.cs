using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using JalsaLix.Waiter.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Components.Support
{
    /// <summary>A field's voice-note control - up to <see cref="Max"/> clips
    /// recorded in the browser, each of them played back, removed, and
    /// uploaded when the field is saved.
    ///
    /// The recorder is the browser's - microphone access is asked for only
    /// when a recording is started.</summary>
    public class VoiceNoteRecorder : ComponentBase, IAsyncDisposable
    {
        /// <summary>The bundled voice module's path.</summary>
        public const string Module = "./_content/JalsaLix.Waiter.Shared/supportVoice.js";

        public const string NotAllowed = "The microphone isn't allowed for this site - allow it in the browser's settings, or type instead.";
        public const string NoMicrophone = "No microphone was found.";

        private const string Scope = "b-vz2smss37q";
        private const string Gap = "\n";

        private const string PlayIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>";
        private const string CloseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";
        private const string StopIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 6h12v12H6z\"/>";
        private const string MicIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 15c1.66 0 2.99-1.34 2.99-3L15 6c0-1.66-1.34-3-3-3S9 4.34 9 6v6c0 1.66 1.34 3 3 3zm5.3-3c0 3-2.54 5.1-5.3 5.1S6.7 15 6.7 12H5c0 3.42 2.72 6.23 6 6.72V22h2v-3.28c3.28-.48 6-3.3 6-6.72h-1.7z\"/>";

        private IJSObjectReference _module;
        private DotNetObjectReference<VoiceNoteRecorder> _self;
        private bool _supported;
        private bool _recording;
        private bool _starting;
        private int _elapsed;
        private string _message;
        private string _open;

        /// <summary>How many voice notes a field can carry; nothing is shown
        /// when this isn't positive.</summary>
        [Parameter] public int Max { get; set; }

        [Parameter] public bool Disabled { get; set; }

        /// <summary>Raised when a clip is kept or removed.</summary>
        [Parameter] public EventCallback OnChanged { get; set; }

        /// <summary>Raised before a recording is started.</summary>
        [Parameter] public EventCallback OnStart { get; set; }

        /// <summary>Raised once the browser turns out to support recording.</summary>
        [Parameter] public EventCallback OnReady { get; set; }

        /// <summary>Shows the clips as small chips and leaves out the Record
        /// button.</summary>
        [Parameter] public bool Compact { get; set; }

        /// <summary>Raised when a recording starts, or ends without a clip
        /// being kept.</summary>
        [Parameter] public EventCallback OnRecordingChanged { get; set; }

        /// <summary>How long one clip can run - 180 seconds when not set to
        /// something positive.</summary>
        [Parameter] public int MaxSeconds { get; set; } = 180;

        /// <summary>The most a single clip's encoded bytes can be; handed to
        /// the module when a recording starts.</summary>
        [Parameter] public long MaxBytes { get; set; } = 6 * 1024 * 1024;

        private readonly List<VoiceNote> _notes = new();

        /// <summary>What a start came back with - the module's own answer,
        /// so a refused microphone and a missing one can be told apart.</summary>
        public sealed record StartAnswer(bool Ok, string Error = null);

        /// <summary>A clip the module holds and hands over by reference - the
        /// audio itself never crosses the bridge.</summary>
        public sealed record VoiceNote(string Handle, string Url, string Type, int Seconds,
            long Bytes = 0, string Reason = null, string Error = null);

        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>The clips as we know them.</summary>
        public IReadOnlyList<VoiceNote> Notes => _notes;
        public int Count => _notes.Count;
        public bool Supported => _supported;
        public bool Recording => _recording;

        /// <summary>Whether a fresh clip would be kept.</summary>
        public bool HasRoom => Room > 0;

        /// <summary>Starts a recording - the same path the Record button
        /// takes.</summary>
        public Task StartRecordingAsync() => StartAsync();

        /// <summary>
        /// A zero or negative MaxSeconds falls back to 180. For example, 180 shows as "3:00".
        /// </summary>
        private int MaxSecs => MaxSeconds <= 0 ? 180 : MaxSeconds;
        /// <summary>
        /// This never goes below zero, even if Max is lowered under the number of clips already
        /// held.
        /// </summary>
        private int Room => Math.Max(0, Max - _notes.Count);

        private async Task<IJSObjectReference> ModuleAsync()
            => _module ??= await JS.InvokeAsync<IJSObjectReference>("import", Module);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;
            // Any failure to load the module or query it counts as unsupported. The control then
            // renders nothing unless clips were restored.
            try { _supported = await (await ModuleAsync()).InvokeAsync<bool>("isSupported"); }
            catch { _supported = false; }
            if (!_supported) return;
            // A re-render is needed because _supported is only known after the first render.
            // OnReady fires only when recording is supported.
            StateHasChanged();
            await OnReady.InvokeAsync();
        }

        /// <summary>What a clip's length is, as it's shown.</summary>
        public static string Length(int seconds)
            => $"{Math.Max(0, seconds) / 60}:{Math.Max(0, seconds) % 60:00}";

        // ---- Markup -------------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Already restored clips stay visible, and still removable, even where the browser
            // can't record.
            if (Max <= 0 || (!_supported && _notes.Count == 0)) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", Compact ? "support-voice support-voice--compact" : "support-voice");
            // Scope is added as a bare attribute to every element this control renders, including
            // the raw markup of the live dot.
            builder.AddAttribute(2, Scope);

            for (var i = 0; i < _notes.Count; i++)
            {
                var v = _notes[i];
                var number = i + 1;
                if (Compact)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "support-voice__chip");
                    builder.AddAttribute(5, Scope);
                    // The key on the handle keeps each row's audio element tied to its clip when
                    // an earlier clip is removed.
                    builder.SetKey(v.Handle);

                    builder.OpenElement(6, "button");
                    builder.AddAttribute(7, "type", "button");
                    builder.AddAttribute(8, "class", "support-voice__play");
                    builder.AddAttribute(9, "aria-label", $"Play voice note {number}");
                    builder.AddAttribute(10, "aria-pressed", _open == v.Handle ? "true" : "false");
                    builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => { _open = _open == v.Handle ? null : v.Handle; }));
                    builder.AddAttribute(12, Scope);
                    builder.OpenComponent<MudIcon>(13);
                    builder.AddComponentParameter(14, "Icon", _open == v.Handle ? CloseIcon : PlayIcon);
                    builder.AddComponentParameter(15, "Size", Size.Small);
                    builder.CloseComponent();
                    builder.AddMarkupContent(16, Gap);
                    builder.OpenElement(17, "span");
                    builder.AddAttribute(18, Scope);
                    builder.AddContent(19, "Voice note ");
                    builder.AddContent(20, Length(v.Seconds));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(21, Gap);
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "class", "support-voice__remove");
                    builder.AddAttribute(25, "aria-label", $"Remove voice note {number}");
                    // Removal is blocked while recording, so the list can't change under a clip
                    // that is about to be kept.
                    builder.AddAttribute(26, "disabled", Disabled || _recording);
                    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(v)));
                    builder.AddAttribute(28, Scope);
                    builder.AddContent(29, "×");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "support-voice__row");
                    builder.AddAttribute(32, Scope);
                    builder.SetKey(v.Handle);

                    builder.OpenElement(33, "audio");
                    builder.AddAttribute(34, "controls");
                    builder.AddAttribute(35, "preload", "metadata");
                    builder.AddAttribute(36, "src", v.Url);
                    builder.AddAttribute(37, "class", "support-voice__player");
                    builder.AddAttribute(38, "aria-label", $"Voice note {number}");
                    builder.AddAttribute(39, Scope);
                    builder.CloseElement();

                    builder.AddMarkupContent(40, Gap);
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "support-voice__len");
                    builder.AddAttribute(43, Scope);
                    builder.AddContent(44, Length(v.Seconds));
                    builder.CloseElement();

                    builder.AddMarkupContent(45, Gap);
                    builder.OpenElement(46, "button");
                    builder.AddAttribute(47, "type", "button");
                    builder.AddAttribute(48, "class", "support-voice__remove");
                    builder.AddAttribute(49, "aria-label", $"Remove voice note {number}");
                    builder.AddAttribute(50, "disabled", Disabled || _recording);
                    builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(v)));
                    builder.AddAttribute(52, Scope);
                    builder.AddContent(53, "×");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            if (Compact)
            {
                // Compact mode shows only one player, for the clip whose handle is _open. It
                // autoplays because it appears only after a click.
                var open = _notes.FirstOrDefault(x => x.Handle == _open);
                if (open != null)
                {
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "support-voice__open");
                    builder.AddAttribute(56, Scope);
                    builder.OpenElement(57, "audio");
                    builder.AddAttribute(58, "controls");
                    builder.AddAttribute(59, "autoplay");
                    builder.AddAttribute(60, "preload", "metadata");
                    builder.AddAttribute(61, "src", open.Url);
                    builder.AddAttribute(62, "class", "support-voice__player");
                    builder.AddAttribute(63, "aria-label", "Voice note");
                    builder.AddAttribute(64, Scope);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            if (_recording)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "support-voice__live");
                builder.AddAttribute(67, Scope);
                builder.AddMarkupContent(68, "<span class=\"support-voice__dot\" aria-hidden=\"true\" " + Scope + "></span>" + Gap);
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "support-voice__time");
                builder.AddAttribute(71, "aria-live", "polite");
                builder.AddAttribute(72, Scope);
                builder.AddContent(73, Length(_elapsed));
                builder.AddContent(74, " / ");
                builder.AddContent(75, Length(MaxSecs));
                builder.CloseElement();
                builder.AddMarkupContent(76, Gap);
                builder.OpenComponent<MudButton>(77);
                builder.AddComponentParameter(78, "Variant", Variant.Filled);
                builder.AddComponentParameter(79, "Color", Color.Error);
                builder.AddComponentParameter(80, "Size", Size.Small);
                builder.AddComponentParameter(81, "StartIcon", StopIcon);
                builder.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
                builder.AddComponentParameter(83, "Class", "support-voice__stop");
                builder.AddComponentParameter(84, "ChildContent", (RenderFragment)(inner => inner.AddContent(85, "Stop")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_supported && !Compact)
            {
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "support-voice__bar");
                builder.AddAttribute(88, Scope);
                builder.OpenComponent<MudButton>(89);
                builder.AddComponentParameter(90, "Variant", Variant.Outlined);
                builder.AddComponentParameter(91, "Size", Size.Small);
                builder.AddComponentParameter(92, "StartIcon", MicIcon);
                // The button is disabled when the field is full. StartAsync checks Room again in
                // case it is called through StartRecordingAsync.
                builder.AddComponentParameter(93, "Disabled", Disabled || Room <= 0 || _starting);
                builder.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
                builder.AddComponentParameter(95, "Class", "support-voice__record");
                builder.AddComponentParameter(96, "ChildContent", (RenderFragment)(inner => inner.AddContent(97,
                    _starting ? "Starting…" : _notes.Count == 0 ? "Record voice note" : "Record another")));
                builder.CloseComponent();
                builder.AddMarkupContent(98, Gap);
                builder.OpenComponent<MudText>(99);
                builder.AddComponentParameter(100, "Typo", Typo.caption);
                builder.AddComponentParameter(101, "Class", "mud-text-secondary");
                builder.AddComponentParameter(102, "ChildContent", (RenderFragment)(inner => inner.AddContent(103,
                    _notes.Count == 0 ? $"Up to {Max} voice notes, {Length(MaxSecs)} each." : $"{_notes.Count} of {Max} voice notes.")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_message != null)
            {
                builder.OpenComponent<MudText>(104);
                builder.AddComponentParameter(105, "Typo", Typo.caption);
                builder.AddComponentParameter(106, "Color", Color.Warning);
                builder.AddComponentParameter(107, "Class", "d-block mt-1 support-voice__message");
                builder.AddComponentParameter(108, "ChildContent", (RenderFragment)(inner => inner.AddContent(109, _message)));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // ---- Recording ----------------------------------------------------

        private async Task StartAsync()
        {
            // _starting guards against a second click while the module's start call is still
            // pending.
            if (_recording || _starting || Room <= 0) return;
            _message = null;
            _starting = true;
            try
            {
                // OnStart is awaited before the module is asked to start, so the page's handler
                // runs first.
                await OnStart.InvokeAsync();
                // One reference is made and reused for every recording. It is released only in
                // DisposeAsync.
                _self ??= DotNetObjectReference.Create(this);
                var started = await (await ModuleAsync()).InvokeAsync<StartAnswer>("start", _self, MaxSecs, MaxBytes);
                // A null answer is treated as a failure, and Words(null) gives the generic
                // message.
                if (started is { Ok: true }) { _recording = true; _elapsed = 0; }
                else _message = Words(started?.Error);
            }
            catch { _message = Words(null); }
            finally { _starting = false; }
            // This runs after success or failure alike, so the page learns both that recording
            // began and that a start attempt ended without one.
            StateHasChanged();
            await OnRecordingChanged.InvokeAsync();
        }

        /// <summary>Stops the recording and keeps the clip - what the Stop
        /// button does.</summary>
        public async Task StopAsync()
        {
            if (!_recording) return;
            VoiceNote note = null;
            // A stop that throws, or one made before the module was ever loaded, hands KeepAsync a
            // null note. That still clears the recording flag.
            try { if (_module != null) note = await _module.InvokeAsync<VoiceNote>("stop"); }
            catch { }
            await KeepAsync(note);
        }

        /// <summary>The clock of a recording underway, as the module reports
        /// it.</summary>
        [JSInvokable]
        public Task OnVoiceTick(int seconds)
            => InvokeAsync(() => { _elapsed = seconds; StateHasChanged(); });

        /// <summary>A recording ended on its own. The clip is kept (the
        /// module hands over whatever got recorded), and says why, so the
        /// person isn't left wondering where it went.</summary>
        [JSInvokable]
        public Task OnVoiceStopped(VoiceNote note) => InvokeAsync(() => KeepAsync(note));

        private async Task KeepAsync(VoiceNote note)
        {
            // This is cleared before anything else, so a second delivery that lands during the
            // awaits below can't start from a recording state.
            _recording = false;
            // What stopped it, when it wasn't the person.
            string stopped = null;
            // Kept only while there's room and while nothing else in the field
            // is this same clip - a clip can come back twice if the end arrives
            // both ways at once.
            if (note is { Handle: not null, Error: null } && _notes.All(n => n.Handle != note.Handle))
            {
                // Room is checked again here, not just at start. A clip that arrives when the
                // field is full is released in the module below, not kept.
                if (_notes.Count < Max)
                {
                    _notes.Add(note);
                    switch (note.Reason)
                    {
                        // "limit" and "size" read the same to the person, as the clip's own length
                        // at the point it stopped.
                        case "limit": case "size":
                            stopped = $"Stopped at {Length(note.Seconds)}, the longest a voice note can be."; break;
                        case "ended":
                            stopped = "The recording stopped (the screen locked, or a call came in) - what was recorded is kept."; break;
                        default: break;
                    }
                    // A reason the switch doesn't know leaves stopped null, which clears any
                    // earlier message.
                    _message = stopped;
                    StateHasChanged();
                    await OnChanged.InvokeAsync();
                    return;
                }
                // No room left - the clip is discarded, so the module lets go
                // of it now.
                try { if (_module != null) await _module.InvokeVoidAsync("remove", note.Handle); }
                catch { }
            }
            else if (note?.Error is { } failed)
                _message = Words(failed);
            // This path covers a failure, a duplicate, or a full field. It raises
            // OnRecordingChanged rather than OnChanged, since no clip was kept.
            StateHasChanged();
            await OnRecordingChanged.InvokeAsync();
        }

        // ---------------------------------------------- What a failure reads

        private static string Words(string error) => error switch
        {
            "not-allowed" => NotAllowed,
            "no-device" => NoMicrophone,
            "empty" => "Nothing was recorded - try again.",
            "too-large" => "That voice note is too big to send - record a shorter one.",
            "unsupported" or "format" => "This browser can't record a voice note here - type instead.",
            _ => "The voice note couldn't be recorded - try again, or type instead.",
        };

        // ---------------------------------------------------------- Clips

        private async Task RemoveAsync(VoiceNote v)
        {
            // The list entry goes first, so the UI drops the clip even if the module call fails.
            // Any error from that call is swallowed.
            _notes.Remove(v); _message = null;
            // The shared player is closed if it was playing the removed clip, so it doesn't point
            // at a released URL.
            if (_open == v.Handle) _open = null;
            try { await (await ModuleAsync()).InvokeVoidAsync("remove", v.Handle); }
            catch { }
            await OnChanged.InvokeAsync();
        }

        // ---------------------------------------------- Hand-off to the page

        /// <summary>What the field's own save carries - each clip's type and
        /// length in this order. The bytes stay with the module.</summary>
        public List<SupportVoiceIn> VoiceIn()
            => _notes.Select(n => new SupportVoiceIn(n.Type ?? "audio/webm", n.Seconds)).ToList();

        /// <summary>Uploads each clip the save's field already has a place
        /// for - <paramref name="uploads"/> is that save's answer, in the
        /// same order as the field's notes. The clip's own bytes never cross
        /// to .NET - the module posts them itself. Returns how many failed or
        /// had no place to go.</summary>
        public async Task<int> UploadAsync(IReadOnlyList<SupportUpload> uploads, Action<string> step = null)
        {
            var failed = 0;
            // Only pairs that exist on both sides are uploaded, matched by position. Slot i
            // belongs to note i, so the order of _notes must not change between VoiceIn and this
            // call.
            var n = Math.Min(uploads.Count, _notes.Count);
            var module = await ModuleAsync();
            for (var i = 0; i < n; i++)
            {
                step?.Invoke(n == 1 ? "Uploading the voice note…" : $"Uploading voice note {i + 1} of {n}…");
                SupportPhotoPicker.PhotoPut put = null;
                // The upload's answer reuses the photo picker's result record. Any exception
                // leaves put null, and the check below counts that as a failure rather than ending
                // the loop.
                try { put = await module.InvokeAsync<SupportPhotoPicker.PhotoPut>("upload", _notes[i].Handle, uploads[i].Url, _notes[i].Type); }
                catch { }
                if (put is not { Ok: true }) failed++;
            }
            // Clips with no matching upload slot count as failed too. For example, 3 notes and 2
            // slots give n = 2, so the result is the failures among those two plus 1.
            return failed + Math.Max(0, _notes.Count - n);
        }

        /// <summary>Puts back clips that were taken out earlier, as far as
        /// there's room and they aren't already here.</summary>
        public void Restore(IEnumerable<VoiceNote> notes)
        {
            foreach (var n in notes ?? Enumerable.Empty<VoiceNote>())
                if (n.Handle != null && _notes.Count < Max && _notes.All(x => x.Handle != n.Handle)) _notes.Add(n);
            StateHasChanged();
        }

        /// <summary>Clears the list and has the module let go of every
        /// clip.</summary>
        public async Task ClearAsync()
        {
            // The handles are copied before the list is cleared, so the module can still be told
            // which clips to release.
            var handles = _notes.Select(n => n.Handle).ToArray();
            _notes.Clear(); _message = null;
            try { await (await ModuleAsync()).InvokeVoidAsync("clear", handles); }
            catch { }
            StateHasChanged();
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                if (_module != null)
                {
                    // A live recording is cancelled before the clips are cleared. Every module
                    // call shares one try, so a failure skips the rest, though the object
                    // reference is still released.
                    if (_recording) await _module.InvokeVoidAsync("cancel");
                    await _module.InvokeVoidAsync("clear", _notes.Select(n => n.Handle).ToArray());
                    await _module.DisposeAsync();
                }
            }
            catch { }
            // This runs outside the try, so the reference is released even when the module calls
            // throw.
            _self?.Dispose();
        }
    }
}
