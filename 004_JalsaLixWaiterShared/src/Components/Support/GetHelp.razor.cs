/*
 * Decides once, during initialization, whether to show a help link, passing optional services plus
 * local-mode and till-or-tablet flags to SupportRequests.ShowsGetHelpAsync. When shown, the child
 * content receives an href built from the current base-relative path. A navigation handler
 * re-renders the component so that href follows the page, and Dispose detaches the handler.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// Renders its child content with a link for a help request when support is
/// available here. The path passed to it is relative to the base, e.g. <c>Admin/Menu</c>.
/// </summary>
public class GetHelp : ComponentBase, System.IDisposable
{
    private bool _show;

    [Parameter, EditorRequired]
    public RenderFragment<string> ChildContent { get; set; }

    protected override async Task OnInitializedAsync()
    {
        Nav.LocationChanged += OnLocationChanged;
        // GetService yields null for unregistered services; a null LocalHostMode counts as
        // inactive and a null WaiterSession as neither till nor tablet.
        var ws = Services.GetService<WaiterSession>();
        var local = Services.GetService<LocalHostMode>();
        var directory = Services.GetService<DirectorySitesService>();
        var session = Services.GetService<DirectorySession>();
        _show = await SupportRequests.ShowsGetHelpAsync(directory, session,
            local?.IsActive == true,
            ws is { IsTill: true } or { IsTablet: true });
    }

    private void OnLocationChanged(object sender, LocationChangedEventArgs e) => InvokeAsync(StateHasChanged);
    public void Dispose() => Nav.LocationChanged -= OnLocationChanged;

    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private System.IServiceProvider Services { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders while _show is false, including before the awaited check completes, so
        // the child content is hidden too.
        if (_show)
            __builder.AddContent(0, ChildContent(SupportRequests.NewHref(Nav.ToBaseRelativePath(Nav.Uri))));
    }
}
