using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages;

[Microsoft.AspNetCore.Components.Layout(typeof(JalsaLix.Waiter.Shared.Layout.LoginLayout))]
[Microsoft.AspNetCore.Components.Route("/")]
[Microsoft.AspNetCore.Components.Route("/order")]
public class Home : Microsoft.AspNetCore.Components.ComponentBase
{
    [Inject] private MudBlazor.ISnackbar Snackbar { get; set; } = null!;
    [Inject] private JalsaLix.Waiter.Shared.Services.ITillShell Till { get; set; } = null!;
    [Inject] private JalsaLix.Waiter.Shared.Services.ITabletShell Tablet { get; set; } = null!;
    [Inject] private JalsaLix.Waiter.Shared.Services.WaiterSession Session { get; set; } = null!;
    [Inject] private JalsaLix.Waiter.Shared.Services.SiteStore SiteStore { get; set; } = null!;
    [Inject] private JalsaLix.Waiter.Shared.Services.DirectorySession DirSession { get; set; } = null!;
    [Inject] private Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Nothing is rendered; the page only redirects during initialization.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }

    protected override async System.Threading.Tasks.Task OnInitializedAsync()
    {
        // A pairing link is waiting: open the till page unless the guard
        // refuses it, in which case the link is dropped and the reason shown.
        var pending = PairingLinkInbox.Pending;
        if (pending is not null)
        {
            var refusal = await PairingLinkGuard.RefusalAsync(Till, Tablet, Session);
            if (refusal is not null)
            {
                // The refused link is cleared before warning, and startup then falls through to
                // the normal session routing.
                PairingLinkInbox.Clear(pending);
                Snackbar.Add(refusal, MudBlazor.Severity.Warning);
            }
            else
            {
                // Replacing the history entry keeps Back from landing on this redirect-only page;
                // the return skips the site routing below.
                Nav.NavigateTo("till", replace: true);
                return;
            }
        }

        var noSession = Session.Current is null;
        if (noSession)
            noSession = await Tablet.LoadAsync();
        if (noSession && TabletGate.OpensTablet(Tablet, DirSession))
            Nav.NavigateTo("tablet", replace: true);
        else
            Nav.NavigateTo(SiteStore.GetSelected() is { } site ? $"mode?siteId={Uri.EscapeDataString(site.Id)}" : DirSession.IsSignedIn ? "sites" : "signin", replace: true);
    }
}
