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
/// Lets a crew member attach up to `Max` photos or screenshots to a support ticket.
///
/// Pictures are read and resized in the browser by `supportPhotos.js` (long edge at most
/// `MaxPx`, at most `MaxBytes` each) and held there as blobs until they are uploaded or released.
/// The file inputs are hidden; the buttons are labels pointing at them, so a click on a button
/// opens the picker or the camera. On a device with a coarse pointer a camera button is offered too.
/// </summary>
public class SupportPhotoPicker : ComponentBase, IAsyncDisposable
{
    /// <summary>The script module that reads, resizes and uploads the pictures.</summary>
    public const string Module = "./_content/JalsaLix.Waiter.Shared/supportPhotos.js";

    private const string CameraIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><circle cx=\"12\" cy=\"12\" r=\"3.2\"/><path d=\"M9 2L7.17 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2h-3.17L15 2H9zm3 15c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5z\"/>";
    private const string LibraryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 16V4c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2zm-11-4l2.03 2.71L16 11l4 5H8l3-4zM2 6v14c0 1.1.9 2 2 2h14v-2H4V6H2z\"/>";
    private const string AddPhotoIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M3,4V1h2v3h3v2H5v3H3V6H0V4H3z M6,10V7h3V4h7l1.83,2H21c1.1,0,2,0.9,2,2v12c0,1.1-0.9,2-2,2H5c-1.1,0-2-0.9-2-2V10H6z M13,19c2.76,0,5-2.24,5-5s-2.24-5-5-5s-5,2.24-5,5S10.24,19,13,19z M9.8,14c0,1.77,1.43,3.2,3.2,3.2s3.2-1.43,3.2-3.2 s-1.43-3.2-3.2-3.2S9.8,12.23,9.8,14z\"/>";

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>Most photos this holds, across what was picked and what is stored.</summary>
    [Parameter] public int Max { get; set; } = 5;

    /// <summary>Long-edge cap for a resized picture.</summary>
    [Parameter] public int MaxPx { get; set; } = 2576;

    /// <summary>Byte cap for a resized picture.</summary>
    [Parameter] public long MaxBytes { get; set; } = 4 * 1024 * 1024;

    [Parameter] public bool Disabled { get; set; }

    /// <summary>Fires after an addition or a removal — the parent reads <see cref="Photos"/>.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Draws no file input and no button bar — only the camera input and the thumbnails.
    /// A parent opens the camera through <see cref="CameraInputId"/>.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>
    /// Fires once the picker has rendered and its paste listener is in place. A parent that
    /// hands this component pictures waits for it before restoring them. Fires on first render
    /// only, not on re-renders.
    /// </summary>
    [Parameter] public EventCallback OnReady { get; set; }

    /// <summary>Pictures already held elsewhere before this component starts picking. They count
    /// against the room here.</summary>
    [Parameter] public int Stored { get; set; }

    /// <summary>
    /// Id of the region the picture is pasted into; the control listens for paste on it and on
    /// nothing else, so a picture pasted elsewhere on the page is left alone.
    /// </summary>
    [Parameter] public string? PasteInto { get; set; }

    /// <summary>
    /// A random suffix keeps ids unique when several pickers share a page, since the labels find
    /// their inputs by id.
    /// </summary>
    private readonly string _inputId = "support-photo-" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _cameraId = "support-camera-" + Guid.NewGuid().ToString("N")[..8];
    private ElementReference _input;
    private ElementReference _camera;
    private readonly List<PickedPhoto> _photos = [];

    private IJSObjectReference? _module;
    private DotNetObjectReference<SupportPhotoPicker>? _self;
    private int? _pasteId;
    private bool _pastePending;
    private bool _disposed;

    /// <summary>The thumbnails in the order they were picked.</summary>
    public IReadOnlyList<PickedPhoto> Photos => _photos;

    public int Count => _photos.Count;

    /// <summary>What this is holding, across what was picked and what is stored.</summary>
    private int Held => Math.Max(0, Stored) + _photos.Count;

    /// <summary><c>Max</c> less pictures already held — the ceiling on a pick and a paste.</summary>
    private int Room => Math.Max(0, Max - Held);

    public bool HasRoom => Room > 0;

    /// <summary>
    /// Whether the device reports a coarse pointer; a camera button is offered only then.
    /// </summary>
    public bool Coarse => _coarse;

    public bool Reading => _reading;

    private bool _coarse;
    private bool _reading;
    private string? _note;

    /// <summary>Id of the hidden camera input, for a parent that opens the camera itself.</summary>
    public string CameraInputId => _cameraId;

    /// <summary>
    /// The module is imported once and cached. DisposeAsync disposes it only if it was ever
    /// imported.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync() =>
        _module ??= await JS.InvokeAsync<IJSObjectReference>("import", Module);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The pointer check, paste listener and OnReady run once per component instance.
        if (!firstRender) return;

        // If the module cannot load or the query fails, the device is treated as fine-pointer and
        // no camera is offered.
        try { _coarse = await (await ModuleAsync()).InvokeAsync<bool>("coarsePointer"); }
        catch { _coarse = false; }
        // _coarse is set after the first render has drawn, so only a coarse pointer needs a second
        // render to show the camera input and button.
        if (_coarse) StateHasChanged();

        if (PasteInto is not null && !_disposed)
        {
            // One reference is shared by every registration, and it is disposed in DisposeAsync.
            _self ??= DotNetObjectReference.Create(this);
            try
            {
                var module = await ModuleAsync();
                var id = await module.InvokeAsync<int>("listenPaste", PasteInto, _self);
                // The id is kept both to read pasted pictures and to remove the listener.
                _pasteId = id;
                // Removed while the listener was registering: take it off to match, or the
                // handler closure holds this component for the rest of the page's life.
                if (_disposed) await module.InvokeVoidAsync("unlistenPaste", id);
            }
            catch { _pasteId = null; }
        }
        // OnReady fires even when no paste region was given or registration failed.
        await OnReady.InvokeAsync();
    }

    /// <summary>
    /// A paste that arrived while the picker was disabled or reading is held until it can be
    /// taken, instead of being dropped.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        // A change of parameters, such as Disabled turning false, is the moment a held paste gets
        // its turn.
        if (!_pastePending || Disabled || _reading) return Task.CompletedTask;
        return PastedAsync();
    }

    private Task OnPickedAsync(ElementReference input) => PickFromAsync(input, false);

    /// <summary>
    /// Reads what an input holds and adds it to this component's thumbnails.
    /// </summary>
    public Task PickFromAsync(ElementReference input, bool mixed)
        => ReadAsync(m => m.InvokeAsync<List<PickedPhoto>>(
            "pick", input, MaxPx, MaxBytes, Room, mixed));

    /// <summary>
    /// Called from `supportPhotos.js` when a picture is pasted into the region named by
    /// <see cref="PasteInto"/>.
    /// </summary>
    [JSInvokable]
    public async Task PastedAsync()
    {
        // The listener is removed on dispose, but a paste already in flight can land after.
        if (_disposed || _pasteId is not { } id) return;
        // A paste that arrives while disabled or mid-read is only flagged here.
        // OnParametersSetAsync or the end of the running paste takes it later.
        if (Disabled || _reading) { _pastePending = true; return; }
        _pastePending = false;
        await ReadAsync(m => m.InvokeAsync<List<PickedPhoto>>("pickPasted",
            id, MaxPx, MaxBytes, Room));

        // A paste that landed while this one was being read is taken now.
        if (_pastePending && !Disabled && !_disposed) await PastedAsync();
    }

    private async Task ReadAsync(Func<IJSObjectReference, ValueTask<List<PickedPhoto>>> read)
    {
        _reading = true;
        _note = null;
        StateHasChanged();
        try
        {
            // A null result from the script counts as no pictures.
            var picked = await read(await ModuleAsync()) ?? [];
            // Room is read once, before anything is added, so it caps this batch at the space
            // left. With Max 5, Stored 1 and 2 photos already held, at most 2 are taken.
            _photos.AddRange(picked.Where(p => p.Error is null && p.Handle is not null)
                .Take(Room));
            // "skipped" marks pictures the script left out for lack of room. Any other error marks
            // a picture that could not be read, and the two are reported apart.
            var skipped = picked.Count(p => p.Error == "skipped");
            var lost = picked.Count(p => p.Error is not null and not "skipped");
            _note = (lost, skipped) switch
            {
                (0, 0) => null,
                (0, _) => $"Only {Max} photos fit - {skipped} left out.",
                (_, 0) => lost == 1
                    ? "One photo couldn't be read here - try a screenshot of it, or another photo."
                    : $"{lost} photos couldn't be read here.",
                _ => $"{lost} couldn't be read, and only {Max} fit.",
            };
        }
        catch { _note = "The photos couldn't be read in this browser."; }
        finally { _reading = false; }
        // This render happens after _reading is reset, so the note and the new thumbnails show
        // together.
        StateHasChanged();
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Empties the file input, so picking the same file again raises the change event once more.
    /// </summary>
    public async Task ClearInputAsync(ElementReference input)
    {
        try { await (await ModuleAsync()).InvokeVoidAsync("clearInput", input); }
        catch { /* Best effort. */ }
    }

    private async Task RemoveAsync(PickedPhoto p)
    {
        // The thumbnail goes from the list even when releasing the blob fails.
        _photos.Remove(p);
        try { await (await ModuleAsync()).InvokeVoidAsync("remove", p.Handle); }
        catch { /* The blob ages out anyway. */ }
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Uploads each photo, with its thumbnail, to its reserved URL in turn and reports how many
    /// failed; photos without a reservation count as failed. <paramref name="step"/> names the
    /// photo going up; <paramref name="failedAt"/>, when given, collects each failure's index.
    /// </summary>
    public async Task<int> UploadAsync(IReadOnlyList<SupportUpload> uploads,
        Action<string>? step = null, ICollection<int>? failedAt = null)
    {
        var failed = 0;
        // Only as many photos as there are reservations are sent.
        var count = Math.Min(uploads.Count, _photos.Count);
        var module = await ModuleAsync();
        for (var i = 0; i < count; i++)
        {
            step?.Invoke(count == 1 ? "Uploading the photo…" : $"Uploading photo {i + 1} of {count}…");
            PhotoPut? put = null;
            // Photo i goes to reservation i, so uploads must be in the same order as Photos.
            try { put = await module.InvokeAsync<PhotoPut>("upload", _photos[i].Handle, uploads[i].Url, uploads[i].ThumbUrl); }
            catch { /* A failed call counts as a failed upload. */ }
            if (put is null || !put.Ok) { failed++; failedAt?.Add(i); }
        }

        // Photos with no matching upload entry count as failed, but their indexes never reach
        // failedAt. For example, 5 photos and 3 uploads gives count = 3, and 2 more are added to
        // whatever failed in the loop.
        return failed + Math.Max(0, _photos.Count - count);
    }

    /// <summary>
    /// Puts back photos picked earlier, as long as there is room. Photos with an error or no
    /// handle, and photos already listed, are skipped.
    /// </summary>
    public void Restore(IEnumerable<PickedPhoto> photos)
    {
        foreach (var p in photos ?? [])
        {
            // Room is checked for each photo and shrinks as photos are added, so restoring never
            // goes over Max.
            if (p.Error is not null || p.Handle is null || Room <= 0) continue;
            // Handle identifies a photo, so restoring the same list twice adds nothing.
            if (_photos.All(x => x.Handle != p.Handle)) _photos.Add(p);
        }
        StateHasChanged();
    }

    /// <summary>Empties the list and releases the handles.</summary>
    public async Task ClearAsync()
    {
        // The handles are copied before the list is emptied, since the release call needs them
        // afterwards.
        var handles = _photos.Select(p => p.Handle).ToArray();
        _photos.Clear();
        _note = null;
        try { await (await ModuleAsync()).InvokeVoidAsync("clear", handles); }
        catch { /* Nothing to release. */ }
        StateHasChanged();
    }

    /// <summary>
    /// Under 1 MiB the size is shown in whole KB, otherwise in MB with one decimal. 512000 bytes
    /// shows as "500 KB" and 3145728 shows as "3.0 MB".
    /// </summary>
    private static string FormatSize(long bytes) =>
        bytes < 1024 * 1024 ? $"{bytes / 1024.0:0} KB" : $"{bytes / (1024.0 * 1024):0.0} MB";

    public async ValueTask DisposeAsync()
    {
        // Set first, so a paste landing during the awaits below returns at once.
        _disposed = true;
        try
        {
            if (_module is not null)
            {
                // The paste listener comes off before the blobs are cleared, so a late paste
                // cannot read into a cleared store. The module is disposed last because both calls
                // need it.
                if (_pasteId is { } id) await _module.InvokeVoidAsync("unlistenPaste", id);
                await _module.InvokeVoidAsync("clear", _photos.Select(p => p.Handle).ToArray());
                await _module.DisposeAsync();
            }
        }
        catch { /* The page is going anyway. */ }
        // Released only after the listener is off, so the script no longer holds a handler that
        // calls back into this object.
        _self?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants so the diff matches elements across renders,
        // including inside the loop.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", Compact ? "support-photos support-photos--compact" : "support-photos");

        if (!Compact)
        {
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "file");
            builder.AddAttribute(5, "accept", "image/*");
            builder.AddAttribute(6, "multiple", true);
            builder.AddAttribute(7, "id", _inputId);
            builder.AddAttribute(8, "class", "support-photos__input");
            // The handler reads _input when the change fires, by which time the reference capture
            // has filled it.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => OnPickedAsync(_input)));
            // The input is disabled while reading, when full, or when Disabled is set, matching
            // its label button.
            builder.AddAttribute(10, "disabled", Disabled || Room <= 0 || _reading);
            builder.AddElementReferenceCapture(12, value => _input = value);
            builder.CloseElement();
        }

        // Drawn in Compact mode too, because a parent opens the camera through CameraInputId.
        if (_coarse)
        {
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "file");
            builder.AddAttribute(15, "accept", "image/*");
            // This asks the browser for the rear camera when one is available.
            builder.AddAttribute(16, "capture", "environment");
            builder.AddAttribute(17, "id", _cameraId);
            builder.AddAttribute(18, "class", "support-photos__input");
            builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, _ => OnPickedAsync(_camera)));
            builder.AddAttribute(20, "disabled", Disabled || Room <= 0 || _reading);
            builder.AddElementReferenceCapture(22, value => _camera = value);
            builder.CloseElement();
        }

        if (_photos.Count > 0)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "support-photos__row");
            for (var i = 0; i < _photos.Count; i++)
            {
                var p = _photos[i];
                var n = i + 1;
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "support-photos__thumb");
                builder.AddAttribute(28, "title", $"{p.Width} x {p.Height}, {FormatSize(p.Bytes)}");
                builder.OpenElement(30, "img");
                builder.AddAttribute(31, "src", p.Url);
                builder.AddAttribute(32, "alt", $"Photo {n}");
                builder.CloseElement();
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "support-photos__remove");
                builder.AddAttribute(38, "aria-label", $"Remove photo {n}");
                builder.AddAttribute(39, "disabled", Disabled);
                // p is a fresh local on each pass, so each button removes its own photo.
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(p)));
                builder.AddContent(42, "×");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (!Compact)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "d-flex align-center flex-wrap support-photos__bar");
            builder.AddAttribute(45, "style", "gap:8px;");

            if (_coarse)
            {
                builder.OpenComponent<MudButton>(47);
                // Rendering the button as a label pointed at the hidden input makes a click open
                // the camera.
                builder.AddComponentParameter(48, "HtmlTag", "label");
                builder.AddComponentParameter(49, "for", _cameraId);
                builder.AddComponentParameter(50, "Variant", Variant.Outlined);
                builder.AddComponentParameter(51, "Size", Size.Small);
                builder.AddComponentParameter(52, "StartIcon", CameraIcon);
                builder.AddComponentParameter(53, "Disabled", Disabled || Room <= 0 || _reading);
                builder.AddComponentParameter(54, "Class", "support-photos__camera");
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(b => b.AddContent(56, "Take photo")));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudButton>(57);
            builder.AddComponentParameter(58, "HtmlTag", "label");
            // This label is for the gallery input, which is not drawn in Compact mode. This bar is
            // not drawn in Compact mode either.
            builder.AddComponentParameter(59, "for", _inputId);
            builder.AddComponentParameter(60, "Variant", Variant.Outlined);
            builder.AddComponentParameter(61, "Size", Size.Small);
            builder.AddComponentParameter(62, "StartIcon", _coarse ? LibraryIcon : AddPhotoIcon);
            builder.AddComponentParameter(63, "Disabled", Disabled || Room <= 0 || _reading);
            builder.AddComponentParameter(64, "Class", "support-photos__add");
            builder.AddAttribute(65, "ChildContent", (RenderFragment)(b =>
                b.AddContent(66, _reading ? "Reading…" : Held == 0 ? "Add photos" : "Add more")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(68);
            builder.AddComponentParameter(69, "Typo", Typo.caption);
            builder.AddComponentParameter(70, "Class", "mud-text-secondary support-photos__caption");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(b =>
                b.AddContent(72, Held == 0 ? $"Up to {Max} photos or screenshots." : $"{Held} of {Max} photos.")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        if (_note is not null)
        {
            builder.OpenComponent<MudText>(73);
            builder.AddComponentParameter(74, "Typo", Typo.caption);
            builder.AddComponentParameter(75, "Color", Color.Warning);
            builder.AddComponentParameter(76, "Class", "d-block mt-1 support-photos__note");
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(b => b.AddContent(78, _note)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>One picked picture, resized in the browser. <c>Handle</c> names the blob the
    /// script module holds; <c>Url</c> shows it as a thumbnail. <c>Error</c> is set when the
    /// picture was not taken.</summary>
    public sealed record PickedPhoto(string Handle, string Url, int Width, int Height, long Bytes,
        int OriginalWidth, int OriginalHeight, string Name, string? Error = null);

    /// <summary>How an upload came out: whether it succeeded, and the HTTP status.</summary>
    public sealed record PhotoPut(bool Ok, int Status);
}
