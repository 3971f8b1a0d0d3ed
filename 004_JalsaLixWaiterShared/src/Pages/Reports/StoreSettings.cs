/*
 * The Store Settings hub. A static layout of heading-and-tile pairs is built once, then filtered
 * on every render by the user's rights. Each visible pair is drawn as a SettingsHubTile with the
 * status of its settings group. OnInitializedAsync sends the user to the site picker when no site
 * is selected. It skips loading when the user lacks access; otherwise it loads the settings status
 * into a map keyed by group. The render shows the title, breadcrumbs and header, then either an
 * access alert or the headings, each with its grid of tiles.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    // BackOffice → Store Settings: the hub of the store's setting groups, receipt lines and the
    // pages beside them, drawn like Support Settings from SettingsHubLook.Store.

    [Layout(typeof(Layout.LoginLayout))]
    [Route("/backoffice/store-settings")]
    public class StoreSettings : ComponentBase
    {
        /// <summary>Built once per process; the user's rights filter it when the page renders.</summary>
        private static readonly List<(HubEntry Look, SettingsTile Tile)> _layout =
            SettingsHubLook.Layout(SettingsHubLook.Store, BackOfficeFnRoutes.StoreSettingsTiles);

        [Inject] private JalsaLixApi Api { get; set; } = default!;
        [Inject] private WaiterSession Session { get; set; } = default!;
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Empty until the status loads, and still empty if the load fails. In both cases StatusFor
        /// returns null for every tile.
        /// </summary>
        private Dictionary<string, SettingsGroupStatus_Api> _status = new();

        /// <summary>A tile decides by its own capability; an entry without a route always shows.</summary>
        private bool Visible((HubEntry Look, SettingsTile Tile) x) => x.Tile != null
            ? BackOfficeCaps.Can(Session, x.Tile.Cap)
            : x.Look.Route == null || BackOfficeCaps.Can(Session, x.Look.Cap);

        /// <summary>
        /// Returns null for a null route, a route GroupOf doesn't map, or a group with no status
        /// entry. The tile then has no status.
        /// </summary>
        private SettingsGroupStatus_Api? StatusFor(string? route) =>
            route != null && SettingsHubLook.GroupOf(route) is { } g && _status.TryGetValue(g, out var s) ? s : null;

        protected override async Task OnInitializedAsync()
        {
            // With no site selected, the page navigates to "sites" and makes no API call.
            if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
            // Without the right, nothing is fetched, and the render shows the access alert.
            if (!Session.CanAccessStoreSettings) return;
            // Without the status the tiles still show, only without their on/off chips.
            var r = await Api.GetSettingsStatusAsync();
            // The map is filled only from a successful, non-error response with a non-null list.
            if (r.Success && r.Value is { IsError: false, Items: var items } && items != null)
                _status = items.Where(i => i.settings_group != null).ToDictionary(i => i.settings_group!, i => i);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Store Settings")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sh-page");
            builder.OpenComponent<AppBreadcrumbs>(5);
            builder.AddComponentParameter(6, "Items", Crumbs.StoreSettings());
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex align-center mb-2");
            builder.AddAttribute(9, "style", "gap:8px;");
            builder.OpenComponent<BackButton>(10);
            builder.AddComponentParameter(11, "IconOnly", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Typo", Typo.h6);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(15, "Store Settings")));
            builder.CloseComponent();
            builder.CloseElement();

            if (!Session.CanAccessStoreSettings)
            {
                builder.OpenComponent<MudAlert>(16);
                builder.AddComponentParameter(17, "Severity", Severity.Warning);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "You have no access to the store settings.")));
                builder.CloseComponent();
            }
            else
            {
                // Headings in layout order; a heading with no visible tile is left out.
                foreach (var heading in _layout.Select(x => x.Look.Heading).Distinct())
                {
                    // Visibility is worked out on every render from the current session, so the
                    // rights in force at render time decide it.
                    var tiles = _layout.Where(x => x.Look.Heading == heading && Visible(x)).ToList();
                    if (tiles.Count == 0) continue;
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "sh-heading");
                    builder.AddContent(22, heading);
                    builder.CloseElement();
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "sh-grid");
                    foreach (var (look, tile) in tiles)
                    {
                        builder.OpenComponent<SettingsHubTile>(25);
                        builder.AddComponentParameter(26, "Look", look);
                        builder.AddComponentParameter(27, "Tile", tile);
                        // The tile's route is tried first, and the Look's route only when the tile
                        // is null or has no route.
                        builder.AddComponentParameter(28, "Status", StatusFor(tile?.Route ?? look.Route));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
