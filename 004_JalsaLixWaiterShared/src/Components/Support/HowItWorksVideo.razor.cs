using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// "How it works" video with explicit open/close controls. This component mounts the
/// <c>&lt;video&gt;</c> element only while open so the browser can release the video's
/// resources once it is hidden.
/// </summary>
public partial class HowItWorksVideo : ComponentBase
{
    /// <summary>
    /// The video element exists in the markup only while this is true, so hiding it removes the
    /// element entirely.
    /// </summary>
    private bool _open;

    /// <summary>Extra classes appended to the outer <c>"howto"</c> wrapper.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>When <see langword="true"/>, the component starts in the video-playing state.
    /// Useful for consumers that want the video to autoload as soon as the page renders.</summary>
    [Parameter] public bool StartOpen { get; set; }

    /// <summary>Fires when the video is hidden.</summary>
    [Parameter] public EventCallback OnHide { get; set; }

    /// <summary>Overridable src so authors can drop a different clip without editing the component.</summary>
    [Parameter] public string? Src { get; set; }

    /// <summary>Poster frame shown until the video has loaded enough data to render its first frame.</summary>
    [Parameter] public string? Poster { get; set; }

    /// <summary>Trigger button label; defaults to <c>"Watch how it works (1:28)"</c>.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>aria-label for the video element so screen-readers announce the content.</summary>
    [Parameter] public string? Description { get; set; }

    /// <summary>
    /// Read once at initialisation; a later change to StartOpen does not reopen or close the video.
    /// </summary>
    protected override void OnInitialized() => _open = StartOpen;

    private async Task HideAsync()
    {
        // Cleared before the callback runs, so the video is already gone even if OnHide throws or
        // awaits slowly.
        _open = false;
        // Skipped when no handler is bound, avoiding a needless callback.
        if (OnHide.HasDelegate) await OnHide.InvokeAsync();
    }
}
