/*
 * Code-behind for the Updater page. On init it sends the user to "sites" when no site is selected;
 * otherwise it records in _needsLogin whether the API has no bearer token. Highlight comes from
 * the "s" query value.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

public partial class Updater : ComponentBase
{
    private bool _needsLogin;

    /// <summary>An updater setting to pick out, as Support > Maintenance hands it on.</summary>
    [SupplyParameterFromQuery(Name = "s")] public string? Highlight { get; set; }

    protected override void OnInitialized()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // A null or empty token both count as needing a login.
        _needsLogin = string.IsNullOrEmpty(Api.BearerToken);
    }

    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
}
