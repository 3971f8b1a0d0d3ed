using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// On a labelled host (<see cref="ModuleHost"/>) a page outside its module is not shown (the
/// router checks the same rule); this guard sends such an address on to the host's own landing
/// page instead of leaving the screen empty.
/// </summary>
public class ModuleHostGuard : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;

    protected override void OnInitialized()
    {
        Nav.LocationChanged += OnLocationChanged;
        Check();
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => _ = InvokeAsync(Check);

    private void Check()
    {
        if (ModuleHost.Current is not { } host) return;
        // The root address is not a page of any host, so it too leads to the landing page.
        if (ModuleHost.AllowsPath(Nav.ToBaseRelativePath(Nav.Uri), Session.IsTablet)) return;
        Nav.NavigateTo(host.Landing, forceLoad: false, replace: true);
    }

    public void Dispose() => Nav.LocationChanged -= OnLocationChanged;
}
