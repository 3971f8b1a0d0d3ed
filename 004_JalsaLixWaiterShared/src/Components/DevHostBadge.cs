using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// A corner badge that keeps staff from mistaking this copy for the live app: "Test app" on the
/// dev host (<see cref="DevHost"/>), and "No licence" while the service runs this device in demo
/// mode. Nothing is drawn otherwise.
/// </summary>
public class DevHostBadge : ComponentBase, IDisposable
{
    [Inject] private WaiterSession Session { get; set; } = default!;

    /// <summary>Also show the demo-mode (no licence) badge; the sign-in pages leave it off.</summary>
    [Parameter] public bool ShowLicence { get; set; } = true;

    /// <summary>The till's status strip is along the bottom, so the badge sits above it.</summary>
    [Parameter] public bool StripShown { get; set; }

    protected override void OnInitialized() => Session.DemoChanged += OnDemoChanged;

    private void OnDemoChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var demo = ShowLicence && Session.Demo;
        if (!DevHost.IsActive && !demo) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style",
            $"position:fixed; left:8px; bottom:{(StripShown ? 56 : 8)}px; z-index:1500; display:flex; gap:6px; pointer-events:none;");
        if (DevHost.IsActive)
            Badge(builder, 2, "Test app", Color.Warning);
        if (demo)
            Badge(builder, 3, "No licence", Color.Error);
        builder.CloseElement();
    }

    private static void Badge(RenderTreeBuilder builder, int sequence, string text, Color color)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(c => c.AddContent(5, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    public void Dispose() => Session.DemoChanged -= OnDemoChanged;
}
