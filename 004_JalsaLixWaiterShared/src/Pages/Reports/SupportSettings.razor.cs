/*
 * Renders a back-office support settings hub, gated first on whether a site is selected and then
 * on the session's support-level access. On initialization it sends the user to site selection
 * when no site is chosen; otherwise it fetches the settings-group statuses and indexes them by
 * group name. Rendering walks a static layout of hub entries paired with optional tiles, groups
 * them under headings, drops any the session may not use, and hands each remaining tile its
 * matching group status. A status lookup goes from route to group to dictionary, so an unknown
 * group or a failed fetch leaves that tile's status null.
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
    // BackOffice → Support Settings, button for button. API keys and passwords are write-only:
    // the page shows each group's status and offers set/clear, never a value.

    [Layout(typeof(Layout.LoginLayout))]
    [Route("/backoffice/support-settings")]
    public class SupportSettings : ComponentBase
    {
        /// <summary>
        /// Added to every element built here so that style rules keyed on this attribute reach the
        /// hand-built markup.
        /// </summary>
        private const string ScopeId = "b-8ma2p1nid6";

        /// <summary>
        /// Static, so it is built once and shared by every instance of the page; each pair is a hub
        /// entry plus a tile that may be null.
        /// </summary>
        private static readonly List<(HubEntry Look, SettingsTile Tile)> _layout =
            SettingsHubLook.Layout(SettingsHubLook.Support, BackOfficeFnRoutes.SupportSettingsTiles);

        [Inject] private JalsaLixApi Api { get; set; } = default!;
        [Inject] private WaiterSession Session { get; set; } = default!;
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Stays empty when the fetch fails or is skipped, so every tile then receives a null
        /// status.
        /// </summary>
        private Dictionary<string, SettingsGroupStatus_Api> _status = new();

        /// <summary>
        /// A tile, when present, decides visibility by its own capability; an entry without a tile
        /// and without a route is always shown, and one with a route needs the entry's capability.
        /// </summary>
        private bool Visible((HubEntry Look, SettingsTile Tile) x) => x.Tile != null
            ? BackOfficeCaps.Can(Session, x.Tile.Cap)
            : x.Look.Route == null || BackOfficeCaps.Can(Session, x.Look.Cap);

        private SettingsGroupStatus_Api? StatusFor(string route) =>
            SettingsHubLook.GroupOf(route) is { } g && _status.TryGetValue(g, out var s) ? s : null;

        protected override async Task OnInitializedAsync()
        {
            // Returns before any API call; until navigation completes, the render shows the
            // select-a-site alert.
            if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
            // Users without access get no fetch, and the render shows the warning alert instead of
            // tiles.
            if (!Session.CanAccessSupportSettings) { return; }   // support-level

            var r = await Api.GetSettingsStatusAsync();
            // Needs a successful call, a non-error body and non-null items. Entries without a
            // group name are skipped because a dictionary key cannot be null, and ToDictionary
            // throws if two entries share a group name.
            if (r.Success && r.Value is { IsError: false, Items: var items } && items != null)
                _status = items.Where(i => i.settings_group != null).ToDictionary(i => i.settings_group!, i => i);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, so the renderer can match each frame to the
            // same call site across re-renders.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Support Settings")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sh-page");
            builder.AddAttribute(5, ScopeId);

            builder.OpenComponent<AppBreadcrumbs>(6);
            builder.AddComponentParameter(7, "Items", Crumbs.SupportSettings());
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex align-center mb-2");
            builder.AddAttribute(10, "style", "gap:8px;");
            builder.AddAttribute(11, ScopeId);
            builder.OpenComponent<BackButton>(12);
            builder.AddComponentParameter(13, "IconOnly", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(14);
            builder.AddComponentParameter(15, "Typo", Typo.h6);
            builder.AddComponentParameter(16, "Class", "flex-grow-1");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(18, "Support Settings")));
            builder.CloseComponent();
            builder.CloseElement();

            if (!Api.IsSiteSelected)
            {
                builder.OpenComponent<MudAlert>(19);
                builder.AddComponentParameter(20, "Severity", Severity.Info);
                builder.AddComponentParameter(21, "Variant", Variant.Outlined);
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(b => b.AddContent(23, "Select a site first.")));
                builder.CloseComponent();
            }
            else if (!Session.CanAccessSupportSettings)
            {
                builder.OpenComponent<MudAlert>(24);
                builder.AddComponentParameter(25, "Severity", Severity.Warning);
                builder.AddComponentParameter(26, "Variant", Variant.Outlined);
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddContent(28,
                    "Support only — these integration settings are visible to support-level users.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(29);
                builder.AddComponentParameter(30, "Typo", Typo.body2);
                builder.AddComponentParameter(31, "Class", "mb-1");
                builder.AddComponentParameter(32, "Style", "opacity:0.7;");
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddContent(34,
                    "The desktop's Support Settings, button for button. API keys and passwords are write-only — set or clear them here, never read them back.")));
                builder.CloseComponent();

                // Each heading is listed once, even when several layout entries share it.
                foreach (var heading in _layout.Select(x => x.Look.Heading).Distinct())
                {
                    var tiles = _layout.Where(x => x.Look.Heading == heading && Visible(x)).ToList();
                    // A heading whose tiles are all hidden is skipped entirely, so no empty
                    // heading or grid is rendered; for example, two tiles that both fail the
                    // capability check give a count of 0.
                    if (tiles.Count == 0) continue;

                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "sh-heading");
                    builder.AddAttribute(37, ScopeId);
                    builder.AddContent(38, heading);
                    builder.CloseElement();

                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "sh-grid");
                    builder.AddAttribute(41, ScopeId);
                    foreach (var (look, tile) in tiles)
                    {
                        builder.OpenComponent<SettingsHubTile>(42);
                        builder.AddComponentParameter(43, "Look", look);
                        builder.AddComponentParameter(44, "Tile", tile);
                        // The tile's route takes precedence, and the entry's route is used when
                        // there is no tile.
                        builder.AddComponentParameter(45, "Status", StatusFor(tile?.Route ?? look.Route));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
            }

            // Closes the outer sh-page div opened at the start of the render.
            builder.CloseElement();
        }
    }
}
