using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The top bar's connection dot: whether the selected site's service answers, as the
/// <see cref="ConnectionMonitor"/> last found. A tap asks again at once.
/// </summary>
public class ConnectionStatusIcon : ComponentBase, IDisposable
{
    [Inject] private ConnectionMonitor Monitor { get; set; } = default!;

    protected override void OnInitialized()
    {
        Monitor.Changed += OnChanged;
        // The first check of a fresh app: nothing known yet, so ask rather than show a grey dot.
        if (Monitor.Status == ConnStatus.Unknown) _ = Monitor.CheckNowAsync();
    }

    // The monitor may report from its timer thread.
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    private (string Icon, Color Color, string Text) Look => Monitor.Status switch
    {
        ConnStatus.Online => (Icons.Material.Filled.CloudDone, Color.Success, "Site connected"),
        ConnStatus.Offline => (Icons.Material.Filled.CloudOff, Color.Error, Monitor.Error ?? "Site not reachable"),
        ConnStatus.Checking => (Icons.Material.Filled.CloudSync, Color.Inherit, "Checking the connection…"),
        _ => (Icons.Material.Filled.Cloud, Color.Inherit, "Connection not checked yet"),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var (icon, color, text) = Look;
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", text + " — tap to check again");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(3);
            tip.AddComponentParameter(4, "Icon", icon);
            tip.AddComponentParameter(5, "Color", color);
            tip.AddComponentParameter(6, "Size", Size.Small);
            tip.AddComponentParameter(7, "Disabled", Monitor.Status == ConnStatus.Checking);
            tip.AddComponentParameter(8, "aria-label", text);
            tip.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Monitor.CheckNowAsync));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    public void Dispose() => Monitor.Changed -= OnChanged;
}
