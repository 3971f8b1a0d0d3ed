/*
 * Code-behind for a store-settings group page that sends the user to site selection when no site
 * is chosen, flags a missing bearer token, and looks up a hub entry for the route's group.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

public partial class StoreSettingsGroup : ComponentBase
{
    private void OnTitleLoaded(string title)
    {
        _title = title;
        // Requests a re-render so the new title shows.
        StateHasChanged();
    }

    private string? _title;
    private bool _needsLogin;

    [Parameter] public string Group { get; set; } = "";
    [SupplyParameterFromQuery(Name = "s")] public string? Highlight { get; set; }

    private HubEntry? _look;
    protected override void OnInitialized()
    {
        // The early return leaves _needsLogin false on the redirect path.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _needsLogin = string.IsNullOrEmpty(Api.BearerToken);
    }

    protected override void OnParametersSet()
        => _look = SettingsHubLook.Of("backoffice/store-settings/" + Group);

    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
}
