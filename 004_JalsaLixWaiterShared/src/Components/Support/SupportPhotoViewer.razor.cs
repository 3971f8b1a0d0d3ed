/*
 * Renders a full-screen dialog that shows one entry of Photos at a time, with a counter, caption,
 * full-size link, close button, previous/next buttons and a stage holding a spinner or failure
 * text, an optional thumbnail and the full image. The current photo is tracked both as _index and
 * _key, and OnParametersSet re-resolves the index from the key whenever parameters arrive. After
 * the first render that has a photo, a JS module is imported and opened with the root element and
 * a .NET reference. Later renders ask the module to centre and to preload neighbours, while the
 * module calls back Step and Close. DisposeAsync waits for the opening to finish before closing
 * the module.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using ErrorEventArgs = Microsoft.AspNetCore.Components.Web.ErrorEventArgs;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Full-screen viewer for a set of photos. A photo that fails to load shows a message and is
/// reported through <see cref="OnFailed"/>; gestures are handled by the JS module.
/// </summary>
public class SupportPhotoViewer : ComponentBase, IAsyncDisposable
{
    public const string Module = "./_content/JalsaLix.Waiter.Shared/supportPhotoViewer.js";
    /// <summary>
    /// Added as a bare attribute on every rendered element; the failure markup writes the same text
    /// by hand, so the two must change together.
    /// </summary>
    const string Scope = "b-8vyf1u7k70";

    ElementReference _root;
    IJSObjectReference? _module;
    DotNetObjectReference<SupportPhotoViewer>? _self;
    /// <summary>
    /// Set once by the first qualifying render so later renders never import again; DisposeAsync
    /// awaits it so close is not sent before open has returned an id.
    /// </summary>
    Task? _opening;
    /// <summary>
    /// Returned by the module's open and passed back to centreOnTap and close.
    /// </summary>
    int? _id;
    bool _disposed;
    /// <summary>
    /// Kept alongside _index so the same photo stays selected when Photos is replaced or reordered.
    /// </summary>
    string? _key;
    int _index;
    bool _actual;
    /// <summary>
    /// One-shot request, consumed by the next OnAfterRenderAsync.
    /// </summary>
    bool _centre;
    /// <summary>
    /// Url whose full image raised onerror; failure shows only while the current photo has this
    /// Url.
    /// </summary>
    string? _failedUrl;
    /// <summary>
    /// Newline-joined neighbour URLs last sent to preload, so an unchanged pair is not sent again
    /// on every render.
    /// </summary>
    string? _preloaded;
    int _try;
    /// <summary>
    /// Bumped on each retry and built into the img keys and data-try.
    /// </summary>
    int _imgTry;
    /// <summary>
    /// Key whose full image fired onload; while it matches the current photo the thumbnail is not
    /// rendered.
    /// </summary>
    string? _loadedKey;

    /// <summary>
    /// Width and Height must both be positive before the thumbnail, actual-size styling and
    /// data-w/data-h are used.
    /// </summary>
    public sealed record Photo(string Key, string Url, string? Caption = null, string? Thumb = null, int? Width = null, int? Height = null);

    [Inject] IJSRuntime JS { get; set; } = default!;

    /// <summary>Ordered, one per photo. The viewer steps between them.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<Photo> Photos { get; set; } = Array.Empty<Photo>();

    /// <summary>
    /// Key of the photo to show first; read only in OnInitialized, and an unknown key falls back to
    /// index 0.
    /// </summary>
    [Parameter] public string? Start { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Raised when the current photo fails to load.</summary>
    [Parameter] public EventCallback OnFailed { get; set; }

    /// <summary>Changing this retries the photo that failed.</summary>
    [Parameter] public int Try { get; set; }

    /// <summary>
    /// Used as the dialog's aria-label.
    /// </summary>
    [Parameter] public string Label { get; set; } = "Photos";

    public bool ActualSize => _actual;

    /// <summary>Calls the module's tile guard. Failures are ignored, so it is safe to invoke anywhere.</summary>
    public static async Task GuardTilesAsync(IJSRuntime js)
    {
        // Each call imports its own module reference and disposes it after guardTiles; _module is
        // not involved.
        try
        {
            var module = await js.InvokeAsync<IJSObjectReference>("import", Module);
            if (module is null) return;
            await module.InvokeVoidAsync("guardTiles");
            await module.DisposeAsync();
        }
        catch { }
    }

    /// <summary>True for a plain left click with no modifier keys.</summary>
    public static bool PlainClick(MouseEventArgs e) =>
        e.Button == 0 && !e.CtrlKey && !e.MetaKey && !e.ShiftKey && !e.AltKey;

    /// <summary>
    /// Later changes to Start are not followed; Try is compared against _try in OnParametersSet.
    /// </summary>
    protected override void OnInitialized() { _key = Start; _try = Try; }

    protected override void OnParametersSet()
    {
        // A change of Try clears the failure; _imgTry re-keys the <img> so it loads again.
        if (_try != Try)
        {
            _try = Try;
            // A Try change with no recorded failure only updates _try; clearing _loadedKey and
            // _thumbGone lets thumbnails show again while the image reloads.
            if (_failedUrl is not null)
            {
                _imgTry++;
                _failedUrl = null;
                _loadedKey = null;
                _thumbGone.Clear();
            }
        }

        if (Photos.Count == 0) return;
        var i = -1;
        // Skipped when _key is null, leaving i at -1.
        for (var n = 0; n < Photos.Count && _key is not null; n++)
            if (Photos[n].Key == _key) { i = n; break; }
        // With Photos [a,b,c] and _key "b", i is 1; if the list becomes [a,c], "b" is missing, so
        // _index 1 is clamped to 1 and _key becomes "c".
        _index = i >= 0 ? i : Math.Clamp(_index, 0, Photos.Count - 1);
        _key = Photos[_index].Key;
    }

    /// <summary>
    /// Relies on OnParametersSet having kept _index inside the current list.
    /// </summary>
    Photo? Current => Photos.Count == 0 ? null : Photos[_index];

    /// <summary>Tap toggles fit / actual size; actual size recentres on the tapped spot.</summary>
    void ToggleSize() { _actual = !_actual; _centre = _actual; }

    /// <summary>
    /// Records the current photo's Url rather than anything from the element, then raises OnFailed;
    /// does nothing for an empty list.
    /// </summary>
    async Task FailedAsync()
    {
        var photo = Current;
        if (photo is null) return;
        _failedUrl = photo.Url;
        await OnFailed.InvokeAsync();
    }

    /// <summary>
    /// The full-size image of the photo with this key has rendered, which hides its thumbnail.
    /// Keyed by <see cref="Photo.Key"/> so it does not carry over to another photo.
    /// </summary>
    void Loaded(string key)
    {
        _loadedKey = key;
        var photo = Current;
        // Clears the failure only when the loaded key is the current photo and that photo's Url is
        // the recorded failure.
        if (photo is not null && photo.Key == key && _failedUrl == photo.Url) _failedUrl = null;
    }

    // A thumbnail whose own <img> failed: drop it so the bare spinner underneath shows instead.
    void ThumbFailed(string key) => _thumbGone.Add(key);
    /// <summary>
    /// Cleared only on a retry, so a thumbnail that failed stays hidden for its key even after
    /// stepping away and back.
    /// </summary>
    readonly HashSet<string> _thumbGone = [];

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_disposed || Current is null) return;
        // Any JS exception here is swallowed; since _opening stays set, an open that threw is not
        // attempted again.
        try
        {
            if (_opening is null)
            {
                // Assigned before awaiting so a render arriving during the import does not start a
                // second one.
                _opening = OpenAsync();
                await _opening;
            }
            // Stops when the import returned null, no id came back, or disposal began during the
            // await.
            if (_module is null || _id is not { } id || _disposed) return;

            if (_centre) { _centre = false; await _module.InvokeVoidAsync("centreOnTap", id); }

            // At index 0 of 3 only Photos[1].Url is queued; at index 1 both Photos[0] and
            // Photos[2] are.
            var next = new List<string>();
            if (_index > 0) next.Add(Photos[_index - 1].Url);
            if (_index < Photos.Count - 1) next.Add(Photos[_index + 1].Url);
            var joined = string.Join("\n", next);
            if (joined != _preloaded)
            {
                _preloaded = joined;
                await _module.InvokeVoidAsync("preload", next);
            }
        }
        catch { }
    }

    async Task OpenAsync()
    {
        _module = await JS.InvokeAsync<IJSObjectReference>("import", Module);
        if (_module is null) return;
        // Handed to open so the module can call Step and Close on this instance.
        _self = DotNetObjectReference.Create(this);
        _id = await _module.InvokeAsync<int>("open", _root, _self);
    }

    [JSInvokable]
    public Task Step(int by)
    {
        // Only the sign of by counts, so by = 5 at index 2 moves to 3; steps past either end are
        // ignored. Size, centring and failure reset for the new photo, and StateHasChanged is
        // needed because JS calls arrive outside Blazor's event handling.
        var to = _index + Math.Sign(by);
        if (_disposed || to < 0 || to >= Photos.Count) return Task.CompletedTask;
        _index = to;
        _key = Photos[to].Key;
        _actual = false; _centre = false; _failedUrl = null;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Also wired to the close button; after disposal OnClose is no longer raised.
    /// </summary>
    [JSInvokable] public Task Close() => _disposed ? Task.CompletedTask : OnClose.InvokeAsync();

    public async ValueTask DisposeAsync()
    {
        // Set first so renders, Step and Close arriving during teardown do nothing.
        _disposed = true;
        try { if (_opening is not null) await _opening; } catch { }
        try
        {
            if (_module is not null)
            {
                // close is sent only if open returned an id, but the module reference is disposed
                // either way.
                if (_id is { } id) await _module.InvokeVoidAsync("close", id);
                await _module.DisposeAsync();
            }
        }
        catch { }
        _self?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var photo = Current;
        if (photo is null) return;

        // True only while the recorded failure matches the current photo's Url.
        var failed = _failedUrl == photo.Url;
        var sized = photo.Width > 0 && photo.Height > 0;
        // The thumbnail needs known dimensions, fit mode, no failure, a Thumb, no completed full
        // load and no thumbnail error for this key.
        var showThumb = sized && !_actual && !failed && photo.Thumb is not null
            && _loadedKey != photo.Key && !_thumbGone.Contains(photo.Key);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "support-viewer");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", Label);
        builder.AddAttribute(5, "tabindex", "-1");
        builder.AddAttribute(6, Scope);
        // Captured for OpenAsync, which passes it to the module's open.
        builder.AddElementReferenceCapture(7, r => _root = r);

        // Top bar: counter, caption, full-size link and close button.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "support-viewer__bar");
        builder.AddAttribute(10, Scope);

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "support-viewer__count");
        builder.AddAttribute(13, Scope);
        // One-based: index 0 of 4 shows "1 / 4".
        builder.AddContent(14, _index + 1);
        builder.AddContent(15, " / ");
        builder.AddContent(16, Photos.Count);
        builder.CloseElement();
        builder.AddMarkupContent(17, " ");

        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "support-viewer__caption");
        builder.AddAttribute(20, Scope);
        builder.AddContent(21, photo.Caption);
        builder.CloseElement();
        builder.AddMarkupContent(22, " ");

        builder.OpenElement(23, "a");
        builder.AddAttribute(24, "class", "support-viewer__full");
        builder.AddAttribute(25, "href", photo.Url);
        builder.AddAttribute(26, "target", "_blank");
        builder.AddAttribute(27, "rel", "noopener");
        builder.AddAttribute(28, Scope);
        builder.AddContent(29, "Open full size");
        builder.CloseElement();
        builder.AddMarkupContent(30, " ");

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "class", "support-viewer__close");
        builder.AddAttribute(34, "aria-label", "Close");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(36, Scope);
        builder.AddContent(37, "×");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(38, " ");

        // Stage: failure message or spinner, optional thumbnail, then the full-size image.
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", _actual ? "support-viewer__stage support-viewer__stage--actual" : "support-viewer__stage");
        builder.AddAttribute(41, Scope);

        if (failed)
        {
            builder.AddMarkupContent(42, "<span class=\"support-viewer__failed\" b-8vyf1u7k70>This photo couldn't be loaded.</span>");
        }
        else
        {
            // The spinner stays underneath whenever there is no failure; the thumbnail and full
            // image are stacked after it.
            builder.OpenComponent<MudProgressCircular>(43);
            builder.AddComponentParameter(44, "Indeterminate", true);
            builder.AddComponentParameter(45, "Class", "support-viewer__spinner");
            builder.CloseComponent();
        }

        if (showThumb)
        {
            builder.OpenElement(46, "img");
            builder.AddAttribute(47, "src", photo.Thumb);
            builder.AddAttribute(48, "alt", "");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.AddAttribute(50, "class", "support-viewer__thumb");
            // Caps the thumbnail at the photo's stated pixel size.
            builder.AddAttribute(51, "style", $"max-width:{photo.Width}px;max-height:{photo.Height}px");
            builder.AddAttribute(52, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, () => ThumbFailed(photo.Key)));
            builder.AddAttribute(53, Scope);
            // The "t:" prefix keeps this key distinct from the full image's, and _imgTry makes a
            // retry replace the element.
            builder.SetKey($"t:{photo.Key}:{_imgTry}");
            builder.CloseElement();
        }

        builder.OpenElement(54, "img");
        builder.AddAttribute(55, "src", photo.Url);
        builder.AddAttribute(56, "alt", $"Photo {_index + 1} of {Photos.Count}");
        builder.AddAttribute(57, "class", failed ? "support-viewer__img support-viewer__img--failed" : "support-viewer__img");
        // Explicit pixel size only in actual mode with known dimensions; a null value leaves the
        // attribute out.
        builder.AddAttribute(58, "style", _actual && sized ? $"width:{photo.Width}px;height:{photo.Height}px" : null);
        builder.AddAttribute(59, "data-w", sized ? photo.Width : null);
        builder.AddAttribute(60, "data-h", sized ? photo.Height : null);
        builder.AddAttribute(61, "data-try", _imgTry);
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSize));
        builder.AddAttribute(63, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, FailedAsync));
        builder.AddAttribute(64, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, () => Loaded(photo.Key)));
        builder.AddAttribute(65, Scope);
        // A new key per photo and per retry forces a fresh img element, so onerror and onload fire
        // again.
        builder.SetKey($"{photo.Key}:{_imgTry}");
        builder.CloseElement();

        builder.CloseElement();

        // Previous appears only after the first photo and next only before the last; Step
        // bounds-checks as well.
        if (_index > 0)
        {
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "type", "button");
            builder.AddAttribute(68, "class", "support-viewer__prev");
            builder.AddAttribute(69, "aria-label", "Previous photo");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Step(-1)));
            builder.AddAttribute(71, Scope);
            builder.AddContent(72, "‹");
            builder.CloseElement();
        }

        if (_index < Photos.Count - 1)
        {
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "support-viewer__next");
            builder.AddAttribute(76, "aria-label", "Next photo");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Step(1)));
            builder.AddAttribute(78, Scope);
            builder.AddContent(79, "›");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
