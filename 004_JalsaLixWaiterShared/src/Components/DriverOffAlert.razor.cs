/*
 * Backs a Razor component whose GoHome handler navigates to the selected site's mode page, or to
 * the site list when no site is selected.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

public partial class DriverOffAlert : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;

    private void GoHome()
    {
        var site = SiteStore.GetSelected();
        // For example, a selected site with Id 7 yields mode?siteId=7.
        Nav.NavigateTo(site != null ? $"mode?siteId={site.Id}" : "sites");
    }
}
