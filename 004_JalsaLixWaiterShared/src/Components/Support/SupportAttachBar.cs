/*
 * Renders the attachment bar for a support message. It lays out one shared multi-file input, a row
 * of buttons sized to how many are shown, an optional camera panel, a strip holding the photo,
 * video and voice-note child components that the Config limits switch on, and a caption naming any
 * limit reached. Child components are captured by reference during render, so on the first render
 * those references are null and the buttons that depend on them stay hidden until a later render,
 * such as the one a child's OnReady triggers. Every button's state is recomputed on each render
 * from the children's HasRoom, Reading, Recording and capability flags. A child that starts
 * recording reports it here; this bar raises OnStart to the host and then stops the other
 * recorder.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// The attachments under a support message: photos, videos and voice notes.
/// A row of buttons (camera, gallery, voice note) sits over the strip of the pickers themselves.
/// The camera button opens a small panel to take a photo or record a video. Only one recording
/// runs at a time, so starting the video stops the voice note and the other way round.
/// </summary>
public class SupportAttachBar : ComponentBase
{
    private const string CameraIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14.12 4l1.83 2H20v12H4V6h4.05l1.83-2h4.24M15 2H9L7.17 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2h-3.17L15 2zm-3 7c1.65 0 3 1.35 3 3s-1.35 3-3 3-3-1.35-3-3 1.35-3 3-3m0-2c-2.76 0-5 2.24-5 5s2.24 5 5 5 5-2.24 5-5-2.24-5-5-5z\"/>";
    private const string GalleryIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 4v12H8V4h12m0-2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 9.67l1.69 2.26 2.48-3.1L19 15H9zM2 6v14c0 1.1.9 2 2 2h14v-2H4V6H2z\"/>";
    private const string VoiceIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 15c1.66 0 2.99-1.34 2.99-3L15 6c0-1.66-1.34-3-3-3S9 4.34 9 6v6c0 1.66 1.34 3 3 3zm-1.2-9.1c0-.66.54-1.2 1.2-1.2s1.2.54 1.2 1.2l-.01 6.2c0 .66-.53 1.2-1.19 1.2s-1.2-.54-1.2-1.2V5.9zm6.5 6.1c0 3-2.54 5.1-5.3 5.1S6.7 15 6.7 12H5c0 3.41 2.72 6.23 6 6.72V22h2v-3.28c3.28-.48 6-3.3 6-6.72h-1.7z\"/>";
    private const string VideoIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 8v8H5V8h10m1-2H4c-.55 0-1 .45-1 1v10c0 .55.45 1 1 1h12c.55 0 1-.45 1-1v-3.5l4 4v-11l-4 4V7c0-.55-.45-1-1-1z\"/>";

    /// <summary>
    /// Eight hex characters of a new Guid give each bar its own input id, so the gallery label's
    /// for attribute targets this bar's input even with several bars on one page.
    /// </summary>
    private readonly string _galleryId = "support-gallery-" + Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Filled by the element reference capture during render and handed to both pickers'
    /// PickFromAsync, so they read files from the same input.
    /// </summary>
    private ElementReference _gallery;
    /// <summary>
    /// The child references stay null until that child has rendered, and stay null for good when
    /// its Config maximum is zero, because the child is then never rendered.
    /// </summary>
    private SupportPhotoPicker? _photos;
    private SupportVideoPicker? _videos;
    private VoiceNoteRecorder? _voice;
    /// <summary>
    /// Closed again by a new photo or video, by starting a video and by starting a voice note.
    /// </summary>
    private bool _cameraOpen;
    /// <summary>
    /// True for the whole of OnGalleryAsync, so Reading disables the gallery input and button while
    /// the pickers read.
    /// </summary>
    private bool _galleryReading;

    [Parameter, EditorRequired]
    public SupportConfig Config { get; set; } = default!;

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Raised after a gallery pick and after photo or video changes; the voice recorder's changes
    /// are forwarded to it directly.
    /// </summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>Raised before a recording starts, so the host can stop anything else.</summary>
    [Parameter]
    public EventCallback OnStart { get; set; }

    /// <summary>
    /// Raised when a recording starts or stops and when the voice recorder is ready; the photo and
    /// video pickers' OnReady only re-renders this bar.
    /// </summary>
    [Parameter]
    public EventCallback OnStateChanged { get; set; }

    /// <summary>
    /// Passed only to the photo picker.
    /// </summary>
    [Parameter]
    public string? PasteInto { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Lets the host read the children; each is null before its first render or when its Config
    /// maximum is zero.
    /// </summary>
    public SupportPhotoPicker? Photos => _photos;

    public SupportVideoPicker? Videos => _videos;

    public VoiceNoteRecorder? Voice => _voice;

    /// <summary>
    /// Disables the camera and voice buttons while either recorder runs.
    /// </summary>
    public bool Recording => (_voice?.Recording ?? false) || (_videos?.Recording ?? false);

    /// <summary>
    /// When all three maxima are zero, BuildRenderTree renders nothing at all.
    /// </summary>
    private bool Any => Config.MaxPhotos > 0 || Config.MaxVideos > 0 || Config.MaxVoiceNotes > 0;

    private bool Reading => _galleryReading || (_photos?.Reading ?? false) || (_videos?.Reading ?? false);

    /// <summary>
    /// The take-photo button is a label for the photo picker's camera input, so it needs the
    /// picker's Coarse flag.
    /// </summary>
    private bool CanTakePhoto => _photos is not null && _photos.Coarse;

    private bool CanRecordVideo => _videos is not null && _videos.CanRecord;

    /// <summary>No screen recording here, but a phone camera can film instead.</summary>
    private bool CanTakeVideo => _videos is not null && !_videos.CanRecord && (_photos?.Coarse ?? false);

    private bool ShowCamera => CanTakePhoto || CanRecordVideo || CanTakeVideo;

    private bool ShowGallery => _photos is not null || _videos is not null;

    private bool ShowVoice => _voice?.Supported ?? false;

    /// <summary>
    /// Sets the grid column count; for example, camera and voice shown gives 2, so the style reads
    /// repeat(2, minmax(0, 1fr)).
    /// </summary>
    private int ButtonCount => (ShowCamera ? 1 : 0) + (ShowGallery ? 1 : 0) + (ShowVoice ? 1 : 0);

    /// <summary>
    /// The null-forgiving operators hold because CanTakePhoto implies _photos exists and both video
    /// flags imply _videos exists. With full photos but room for a video the camera button stays
    /// enabled.
    /// </summary>
    private bool CameraRoom => (CanTakePhoto && _photos!.HasRoom) || ((CanRecordVideo || CanTakeVideo) && _videos!.HasRoom);

    private bool GalleryRoom => (_photos?.HasRoom ?? false) || (_videos?.HasRoom ?? false);

    /// <summary>
    /// With both pickers the input accepts images and videos; with only videos it accepts videos;
    /// otherwise, including when neither picker exists yet, it accepts images.
    /// </summary>
    private string GalleryAccept
    {
        get
        {
            if (_photos is not null && _videos is not null)
            {
                return "image/*,video/*";
            }

            if (_photos is null && _videos is not null)
            {
                return "video/*";
            }

            return "image/*";
        }
    }

    private void ToggleCamera()
    {
        // No StateHasChanged is needed, because a handler wired through EventCallback re-renders
        // the component after it returns.
        _cameraOpen = !_cameraOpen;
    }

    /// <summary>One file input for both pickers; each takes the files of its own kind.</summary>
    private async Task OnGalleryAsync()
    {
        // Setting the flag and rendering before the awaits shows "Reading…" and disables the input
        // while the pickers work.
        _galleryReading = true;
        StateHasChanged();
        try
        {
            // Passed to each picker as whether the input holds files for both kinds.
            var both = _photos is not null && _videos is not null;
            if (_photos is not null)
            {
                await _photos.PickFromAsync(_gallery, both);
            }

            if (_videos is not null)
            {
                await _videos.PickFromAsync(_gallery, both);
            }

            // When the input is shared, it is cleared here once, after both pickers have read from
            // it.
            if (both)
            {
                await _photos!.ClearInputAsync(_gallery);
            }
        }
        finally
        {
            // Reset even if a picker throws, so the gallery is not left disabled; in that case
            // OnChanged is not raised.
            _galleryReading = false;
        }

        await OnChanged.InvokeAsync();
    }

    private async Task PhotoChangedAsync()
    {
        // A new photo closes the camera panel.
        _cameraOpen = false;
        await OnChanged.InvokeAsync();
    }

    private async Task VideoChangedAsync()
    {
        _cameraOpen = false;
        await OnChanged.InvokeAsync();
    }

    private async Task StartVideoAsync()
    {
        // The panel closes before recording starts. The picker then raises its OnStart, which runs
        // VideoStartingAsync.
        _cameraOpen = false;
        if (_videos is not null)
        {
            await _videos.StartRecordingAsync();
        }
    }

    private Task StartVoiceAsync()
    {
        // Returns a completed task when no voice recorder exists, so the click handler always has
        // a task to await.
        return _voice?.StartRecordingAsync() ?? Task.CompletedTask;
    }

    private async Task VideoStartingAsync()
    {
        // The host hears first, then the voice recorder is stopped, so at most one recording runs.
        await OnStart.InvokeAsync();
        if (_voice is not null)
        {
            await _voice.StopAsync();
        }
    }

    private async Task VoiceStartingAsync()
    {
        // Unlike the video path, the camera panel must be closed here, because a voice note can
        // start while the panel is open.
        _cameraOpen = false;
        await OnStart.InvokeAsync();
        if (_videos is not null)
        {
            await _videos.StopAsync();
        }
    }

    /// <summary>
    /// Lets the host stop whatever is running; it stops voice first, then video, and skips any
    /// child that is absent.
    /// </summary>
    public async Task StopRecordingAsync()
    {
        if (_voice is not null)
        {
            await _voice.StopAsync();
        }

        if (_videos is not null)
        {
            await _videos.StopAsync();
        }
    }

    private async Task RecordingChangedAsync()
    {
        // Recording is derived from the children, so this bar must re-render to update its
        // disabled buttons before the host is told.
        StateHasChanged();
        await OnStateChanged.InvokeAsync();
    }

    /// <summary>
    /// Wired to the voice recorder's OnReady. ShowVoice depends on that recorder's Supported flag,
    /// so a re-render can reveal the voice button.
    /// </summary>
    private async Task ReadyAsync()
    {
        StateHasChanged();
        await OnStateChanged.InvokeAsync();
    }

    /// <summary>The limits that have been reached, in words, or null when there is room for all.</summary>
    private string? LimitsWords()
    {
        var parts = new List<string>();
        if (_photos is not null && !_photos.HasRoom)
        {
            // Singular only for exactly one; for example, MaxPhotos 3 gives "3 photos".
            parts.Add(Config.MaxPhotos == 1 ? "1 photo" : $"{Config.MaxPhotos} photos");
        }

        if (_videos is not null && !_videos.HasRoom)
        {
            parts.Add(Config.MaxVideos == 1 ? "1 video" : $"{Config.MaxVideos} videos");
        }

        if (_voice is not null && !_voice.HasRoom)
        {
            parts.Add(Config.MaxVoiceNotes == 1 ? "1 voice note" : $"{Config.MaxVoiceNotes} voice notes");
        }

        if (parts.Count == 0)
        {
            return null;
        }

        // Two parts are joined with "and", three with a comma first. For example, photos full at 3
        // and videos full at 1 gives "The most for one message: 3 photos and 1 video."
        var text = parts.Count == 1
            ? parts[0]
            : string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[parts.Count - 1];
        return "The most for one message: " + text + ".";
    }

    /// <summary>
    /// Builds a button's content as a span holding the icon and its text.
    /// </summary>
    private static RenderFragment Label(string icon, string text) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "support-attach__label");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", icon);
        builder.CloseComponent();
        builder.AddContent(4, text);
        builder.CloseElement();
    };

    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Each builder call keeps a fixed sequence number, so Blazor's diff can match elements between
    /// renders whichever branches run.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Any)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "support-attach");

        // The one file input that the gallery label opens and both pickers read from. It is
        // rendered even before any picker exists, so _gallery is captured early.
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "file");
        builder.AddAttribute(5, "accept", GalleryAccept);
        builder.AddAttribute(6, "multiple");
        builder.AddAttribute(7, "id", _galleryId);
        builder.AddAttribute(8, "class", "support-attach__input");
        builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnGalleryAsync));
        // Matches the gallery button's own disabled rule, so the input cannot be used while a read
        // is running or the pickers are full.
        builder.AddAttribute(10, "disabled", Disabled || !GalleryRoom || Reading);
        builder.AddElementReferenceCapture(12, value => _gallery = value);
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "support-attach__buttons");
        // Math.Max keeps at least one column when no button is shown yet.
        builder.AddAttribute(16, "style", $"grid-template-columns: repeat({Math.Max(1, ButtonCount)}, minmax(0, 1fr));");

        if (ShowCamera)
        {
            builder.OpenComponent<MudButton>(18);
            builder.AddComponentParameter(19, "Variant", Variant.Outlined);
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCamera));
            // The camera button is disabled while any recording runs, not only the video.
            builder.AddComponentParameter(21, "Disabled", Disabled || !CameraRoom || Recording);
            builder.AddComponentParameter(22, "Class", _cameraOpen
                ? "support-attach__btn support-attach__camera support-attach__btn--open"
                : "support-attach__btn support-attach__camera");
            builder.AddComponentParameter(23, "aria-expanded", _cameraOpen ? "true" : "false");
            builder.AddComponentParameter(24, "ChildContent", Label(CameraIcon, "Camera"));
            builder.CloseComponent();
        }

        if (ShowGallery)
        {
            builder.OpenComponent<MudButton>(31);
            // Rendered as a label pointing at the shared input, so clicking it opens the browser's
            // file chooser without any script.
            builder.AddComponentParameter(32, "HtmlTag", "label");
            builder.AddComponentParameter(33, "for", _galleryId);
            builder.AddComponentParameter(34, "Variant", Variant.Outlined);
            builder.AddComponentParameter(35, "Disabled", Disabled || !GalleryRoom || Reading);
            builder.AddComponentParameter(36, "Class", "support-attach__btn support-attach__gallery");
            builder.AddComponentParameter(37, "ChildContent", Label(GalleryIcon, Reading ? "Reading…" : "Gallery"));
            builder.CloseComponent();
        }

        if (ShowVoice)
        {
            builder.OpenComponent<MudButton>(44);
            builder.AddComponentParameter(45, "Variant", Variant.Outlined);
            builder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartVoiceAsync));
            builder.AddComponentParameter(47, "Disabled", Disabled || !(_voice?.HasRoom ?? false) || Recording);
            builder.AddComponentParameter(48, "Class", "support-attach__btn support-attach__voice");
            builder.AddComponentParameter(49, "ChildContent", Label(VoiceIcon, "Voice note"));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // Needs ShowCamera too, so the panel hides if the camera capabilities vanish while
        // _cameraOpen is still true.
        if (_cameraOpen && ShowCamera)
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "support-attach__panel");
            builder.AddMarkupContent(59, "<div class=\"support-attach__panel-title\">Camera</div>");

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "support-attach__panel-buttons");

            if (CanTakePhoto)
            {
                builder.OpenComponent<MudButton>(63);
                builder.AddComponentParameter(64, "HtmlTag", "label");
                // Points at the photo picker's own camera input rather than the shared gallery
                // input.
                builder.AddComponentParameter(65, "for", _photos!.CameraInputId);
                builder.AddComponentParameter(66, "Variant", Variant.Outlined);
                builder.AddComponentParameter(67, "Disabled", Disabled || !_photos.HasRoom);
                builder.AddComponentParameter(68, "Class", "support-attach__btn support-attach__take-photo");
                builder.AddComponentParameter(69, "ChildContent", Label(CameraIcon, "Take photo"));
                builder.CloseComponent();
            }

            // In-page recording is preferred. The label variant opens the video picker's capture
            // input only when recording is unavailable and the photo picker reports Coarse.
            if (CanRecordVideo)
            {
                builder.OpenComponent<MudButton>(76);
                builder.AddComponentParameter(77, "Variant", Variant.Outlined);
                builder.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartVideoAsync));
                builder.AddComponentParameter(79, "Disabled", Disabled || !_videos!.HasRoom);
                builder.AddComponentParameter(80, "Class", "support-attach__btn support-attach__record-video");
                builder.AddComponentParameter(81, "ChildContent", Label(VideoIcon, "Record video"));
                builder.CloseComponent();
            }
            else if (CanTakeVideo)
            {
                builder.OpenComponent<MudButton>(88);
                builder.AddComponentParameter(89, "HtmlTag", "label");
                builder.AddComponentParameter(90, "for", _videos!.CaptureInputId);
                builder.AddComponentParameter(91, "Variant", Variant.Outlined);
                builder.AddComponentParameter(92, "Disabled", Disabled || !_videos.HasRoom);
                builder.AddComponentParameter(93, "Class", "support-attach__btn support-attach__record-video");
                builder.AddComponentParameter(94, "ChildContent", Label(VideoIcon, "Record video"));
                builder.CloseComponent();
            }

            builder.CloseElement();

            // The hint uses VoiceNoteRecorder.Length to format MaxVideoSeconds as a length.
            if (_videos is not null)
            {
                builder.OpenComponent<MudText>(101);
                builder.AddComponentParameter(102, "Typo", Typo.caption);
                builder.AddComponentParameter(103, "Class", "mud-text-secondary d-block mt-1 support-attach__hint");
                builder.AddComponentParameter(104, "ChildContent", (RenderFragment)(hint =>
                {
                    hint.AddMarkupContent(105, "A video up to ");
                    hint.AddContent(106, VoiceNoteRecorder.Length(Config.MaxVideoSeconds));
                    hint.AddContent(107, ". ");
                    hint.AddContent(108, "Film the screen or the printer - not customers.");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // The children are rendered from Config alone, which is what lets their references be
        // captured and the buttons above appear on later renders.
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "support-attach__strip");

        if (Config.MaxPhotos > 0)
        {
            builder.OpenComponent<SupportPhotoPicker>(112);
            builder.AddComponentParameter(113, "Compact", true);
            builder.AddComponentParameter(114, "Max", Config.MaxPhotos);
            builder.AddComponentParameter(115, "MaxPx", Config.MaxPhotoPx);
            builder.AddComponentParameter(116, "MaxBytes", Config.MaxPhotoBytes);
            builder.AddComponentParameter(117, "Disabled", Disabled);
            builder.AddComponentParameter(118, "OnChanged", EventCallback.Factory.Create(this, PhotoChangedAsync));
            // The photo picker's readiness only re-renders this bar, since CanTakePhoto and
            // GalleryRoom read the picker's state.
            builder.AddComponentParameter(119, "OnReady", EventCallback.Factory.Create(this, (Action)StateHasChanged));
            builder.AddComponentParameter(120, "PasteInto", PasteInto);
            builder.AddComponentReferenceCapture(121, value => _photos = (SupportPhotoPicker)value);
            builder.CloseComponent();
        }

        if (Config.MaxVideos > 0)
        {
            builder.OpenComponent<SupportVideoPicker>(122);
            builder.AddComponentParameter(123, "Compact", true);
            builder.AddComponentParameter(124, "Max", Config.MaxVideos);
            builder.AddComponentParameter(125, "MaxSeconds", Config.MaxVideoSeconds);
            builder.AddComponentParameter(126, "MaxBytes", Config.MaxVideoBytes);
            builder.AddComponentParameter(127, "MaxFrames", Config.MaxVideoFrames);
            builder.AddComponentParameter(128, "MaxPhotoPx", Config.MaxPhotoPx);
            builder.AddComponentParameter(129, "MaxPhotoBytes", Config.MaxPhotoBytes);
            builder.AddComponentParameter(130, "Disabled", Disabled);
            builder.AddComponentParameter(131, "OnChanged", EventCallback.Factory.Create(this, VideoChangedAsync));
            builder.AddComponentParameter(132, "OnStart", EventCallback.Factory.Create(this, VideoStartingAsync));
            builder.AddComponentParameter(133, "OnRecordingChanged", EventCallback.Factory.Create(this, RecordingChangedAsync));
            builder.AddComponentParameter(134, "OnReady", EventCallback.Factory.Create(this, (Action)StateHasChanged));
            builder.AddComponentReferenceCapture(135, value => _videos = (SupportVideoPicker)value);
            builder.CloseComponent();
        }

        if (Config.MaxVoiceNotes > 0)
        {
            builder.OpenComponent<VoiceNoteRecorder>(136);
            builder.AddComponentParameter(137, "Compact", true);
            builder.AddComponentParameter(138, "Max", Config.MaxVoiceNotes);
            builder.AddComponentParameter(139, "MaxSeconds", Config.MaxVoiceSeconds);
            builder.AddComponentParameter(140, "MaxBytes", Config.MaxVoiceBytes);
            builder.AddComponentParameter(141, "Disabled", Disabled);
            // The voice recorder's changes go straight to the host's OnChanged, so they do not
            // close the camera panel.
            builder.AddComponentParameter(142, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
            builder.AddComponentParameter(143, "OnStart", EventCallback.Factory.Create(this, VoiceStartingAsync));
            builder.AddComponentParameter(144, "OnRecordingChanged", EventCallback.Factory.Create(this, RecordingChangedAsync));
            builder.AddComponentParameter(145, "OnReady", EventCallback.Factory.Create(this, ReadyAsync));
            builder.AddComponentReferenceCapture(146, value => _voice = (VoiceNoteRecorder)value);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The caption appears only once at least one rendered child reports no room.
        var limits = LimitsWords();
        if (limits is not null)
        {
            builder.OpenComponent<MudText>(147);
            builder.AddComponentParameter(148, "Typo", Typo.caption);
            builder.AddComponentParameter(149, "Class", "mud-text-secondary d-block mt-1 support-attach__limits");
            builder.AddComponentParameter(150, "ChildContent", Text(limits));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
