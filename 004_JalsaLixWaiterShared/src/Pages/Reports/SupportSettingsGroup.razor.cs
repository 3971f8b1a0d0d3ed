/*
 * Renders one back-office support-settings group page, mapping the route segment to an API group
 * name and delegating the settings editor to StoreSettingsForm. On first initialisation it sends
 * the user to the site list if no site is selected, flags the sign-in prompt when no bearer token
 * is set, and may redirect a search highlight to the Updater page. The form reports back through
 * two callbacks: its title, which feeds the page title and breadcrumbs, and its load, after which
 * the group's status is fetched for the head pill. OnParametersSet refreshes the look and drops a
 * status that belongs to another group, so the pill always matches the group in view.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// One support-settings group page. Renders the <see cref="StoreSettingsForm"/> for the group and, once
/// this store's rows have loaded, a tag plus a status pill in the page head.
/// </summary>
[Route("/backoffice/support-settings/{Group}")]
[Layout(typeof(LoginLayout))]
public class SupportSettingsGroup : ComponentBase
{
    private const string LoginIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>";
    private const string SitesIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><polygon points=\"13,22 21,22 21,15 18,15 18,11 13,11 13,9 16,9 16,2 8,2 8,9 11,9 11,11 6,11 6,15 3,15 3,22 11,22 11,15 8,15 8,13 16,13 16,15 13,15\"/></g>";

    [Parameter] public string Group { get; set; } = "";
    [SupplyParameterFromQuery(Name = "s")]
    public string? Highlight { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    private string? _title;
    private bool _needsLogin;

    /// <summary>
    /// All API calls, keys and extras use this derived name rather than the raw route segment.
    /// </summary>
    private string ApiGroup => BackOfficeFnRoutes.ApiGroupFromUrl(this.Group);
    /// <summary>
    /// Holds only for the maintenance group when the session can read debug settings; in that case
    /// the updater-owned settings are filtered out of the form and a pointer to the Updater page is
    /// shown instead.
    /// </summary>
    private bool UpdaterHasThem => ApiGroup == "maintenance" && Session.CanReadDebug;
    /// <summary>
    /// Used as the form's filter: a setting is kept only when its name is not in the updater's set.
    /// </summary>
    private static bool NotOnUpdater(Setting_Api s) => !BackOfficeFnRoutes.UpdaterSettings.Contains(s.setting_name);
    /// <summary>
    /// Passed as the form's header labels on the maintenance page when updater settings are hidden.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LeftUnderAutoUpdate = new Dictionary<string, string>
        { ["_header_maintenance_autoupdate"] = "Diagnostics" };

    private HubEntry? _look;
    private SettingsGroupStatus_Api? _status;
    /// <summary>The group's test/diagnostics extra under the form, per integration.</summary>
    private RenderFragment? Extra => this.ApiGroup switch
    {
        "ubereats"  => UberExtra,
        "multisite" => MultisiteExtra,
        _ when IntegrationTestCard.IsIntegration(this.ApiGroup) => TestExtra,
        _ => null,
    };
    /// <summary>The Ubereats card on its own page.</summary>
    private RenderFragment UberExtra => __b =>
    {
        __b.OpenComponent<UberEatsSendMenuCard>(0);
        __b.CloseComponent();
        __b.OpenElement(1, "div");
        __b.AddAttribute(2, "class", "ssg-note");
        // Markup content, so the entity renders as an ampersand.
        __b.AddMarkupContent(3, "TEST API &amp; GET POS STATUS and UPDATE POS STATUS are on ");
        __b.OpenComponent<MudLink>(4);
        __b.AddComponentParameter(5, "Href", "backoffice/ubereats-diagnostics");
        __b.AddAttribute(6, "ChildContent", (RenderFragment)(l => l.AddMarkupContent(7, "Uber Eats — Diagnostics")));
        __b.CloseComponent();
        __b.AddMarkupContent(8, ".");
        __b.CloseElement();
    };
    /// <summary>The multisite extra — a way to the site list.</summary>
    private RenderFragment MultisiteExtra => __b =>
    {
        __b.OpenComponent<MudButton>(0);
        __b.AddComponentParameter(1, "Variant", Variant.Outlined);
        __b.AddComponentParameter(2, "Color", Color.Primary);
        __b.AddComponentParameter(3, "Size", Size.Small);
        __b.AddComponentParameter(4, "Class", "mt-3");
        __b.AddComponentParameter(5, "StartIcon", SitesIcon);
        __b.AddComponentParameter(6, "Href", "backoffice/multisite-sites");
        __b.AddAttribute(7, "ChildContent", (RenderFragment)(c => c.AddContent(8, "Sites list")));
        __b.CloseComponent();
    };
    /// <summary>The API-test panel, under any integration's form.</summary>
    private RenderFragment TestExtra => __b =>
    {
        __b.OpenComponent<IntegrationTestCard>(0);
        __b.AddComponentParameter(1, "Integration", ApiGroup);
        __b.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Falls back to a fixed title until the form reports one through OnTitleLoaded.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, _title ?? "Support Settings")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ssg-page");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.SupportSettingsGroup(_title ?? "Settings"));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center flex-wrap mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        // The hub look's name wins over the loaded title, which wins over the fixed text.
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(t => t.AddContent(15, _look?.Name ?? _title ?? "Support Settings")));
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(_look?.Tag))
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "ssg-tag");
            // Sets a CSS custom property so the tag's stylesheet can tint it with the look's
            // colour.
            builder.AddAttribute(18, "style", "--ssg-c:" + _look!.Color + ";");
            builder.AddContent(19, _look.Tag);
            builder.CloseElement();
        }
        // StatusOf yields a pair: the first item is the pill text and the second becomes a
        // modifier class, for example "ok" gives "ssg-status ssg-status--ok". No pill is drawn
        // while it returns null, such as before OnLoaded has fetched a status.
        if (SettingsHubTile.StatusOf(ApiGroup, _status) is { } status)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "ssg-status ssg-status--" + status.Item2);
            builder.AddContent(22, status.Item1);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(23);
            builder.AddComponentParameter(24, "Severity", Severity.Info);
            builder.AddComponentParameter(25, "Variant", Variant.Outlined);
            builder.AddComponentParameter(26, "Class", "mb-3");
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(a => a.AddContent(28, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(29);
            builder.AddComponentParameter(30, "Variant", Variant.Filled);
            builder.AddComponentParameter(31, "Color", Color.Primary);
            builder.AddComponentParameter(32, "StartIcon", LoginIcon);
            // Returns to this page after sign-in; the current base-relative path is escaped, so
            // "backoffice/support-settings/x?s=y" becomes
            // "login?returnUrl=backoffice%2Fsupport-settings%2Fx%3Fs%3Dy".
            builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(c => c.AddContent(35, "Sign in")));
            builder.CloseComponent();
        }
        else if (UpdaterHasThem)
        {
            // The two form branches use separate sequence numbers so the diff treats them as
            // different components when the branch changes.
            builder.OpenComponent<StoreSettingsForm>(36);
            builder.AddComponentParameter(37, "Group", ApiGroup);
            builder.AddComponentParameter(38, "Highlight", Highlight);
            builder.AddComponentParameter(39, "OnTitleLoaded", EventCallback.Factory.Create<string>(this, OnTitleLoaded));
            builder.AddComponentParameter(40, "Loaded", EventCallback.Factory.Create<(SettingsGroup_Api, bool)>(this, OnLoaded));
            builder.AddComponentParameter(41, "GuardLeave", true);
            builder.AddComponentParameter(42, "Filter", (Func<Setting_Api, bool>)NotOnUpdater);
            builder.AddComponentParameter(43, "HeaderLabels", LeftUnderAutoUpdate);
            // Keying by group makes Blazor discard and recreate the form when the route moves to
            // another group on this same page instance, so no edits or state carry over.
            builder.SetKey(ApiGroup);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(44);
            builder.AddComponentParameter(45, "Typo", Typo.body2);
            builder.AddComponentParameter(46, "Class", "mt-3");
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(n =>
            {
                n.AddMarkupContent(48, "Automatic update (enabled, group, silent install, tills following a rollback) is under Update settings on the ");
                n.OpenComponent<MudLink>(49);
                n.AddComponentParameter(50, "Href", "backoffice/updater");
                n.AddAttribute(51, "ChildContent", (RenderFragment)(l => l.AddContent(52, "Updater")));
                n.CloseComponent();
                n.AddMarkupContent(53, " page.");
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<StoreSettingsForm>(54);
            builder.AddComponentParameter(55, "Group", ApiGroup);
            builder.AddComponentParameter(56, "Highlight", Highlight);
            builder.AddComponentParameter(57, "OnTitleLoaded", EventCallback.Factory.Create<string>(this, OnTitleLoaded));
            builder.AddComponentParameter(58, "Loaded", EventCallback.Factory.Create<(SettingsGroup_Api, bool)>(this, OnLoaded));
            builder.AddComponentParameter(59, "GuardLeave", true);
            // Extra may be null, in which case the form receives no extra content.
            builder.AddComponentParameter(60, "Extra", Extra);
            // Same keying as the maintenance branch.
            builder.SetKey(ApiGroup);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Without a selected site nothing can load, so the user is sent to the site list and the
        // remaining checks are skipped.
        if (!Api.IsSiteSelected)
        {
            Nav.NavigateTo("sites", replace: false);
            return;
        }
        // An empty or missing token switches the render to the sign-in prompt instead of the form.
        this._needsLogin = string.IsNullOrEmpty(Api.BearerToken);
        // A highlight naming an updater-owned setting would be filtered out of this form, so the
        // user is sent to the Updater page with the same highlight; replace keeps this page out of
        // the history.
        if (!_needsLogin && UpdaterHasThem && this.Highlight is { } low &&
            BackOfficeFnRoutes.UpdaterSettings.Contains(low))
            Nav.NavigateTo($"backoffice/updater?s={Uri.EscapeDataString(low)}", replace: true);
    }

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter change, since the route can change Group without a new
        // instance.
        this._look = SettingsHubLook.Of($"backoffice/support-settings/{this.Group}");
        // Clears a status fetched for a previous group, for example a "ubereats" status after
        // moving to "multisite", so no stale pill shows until OnLoaded fetches again.
        if (this._status?.settings_group != this.ApiGroup) this._status = null;
    }

    private void OnTitleLoaded(string title)
    {
        this._title = title;
        // Needed because the callback changes fields that the title and breadcrumbs read.
        StateHasChanged();
    }

    private async Task OnLoaded((SettingsGroup_Api Group, bool Detected) e)
    {
        // Captured before the await, so the status is matched against the group that was loaded.
        var g = this.ApiGroup;
        var s = await this.Api.GetSettingsStatusAsync(g);
        // Keeps the first item for this group only when the call succeeded and returned no error;
        // otherwise the pill is cleared.
        this._status = s.Success && s.Value is { IsError: false } v ? v.Items?.FirstOrDefault(i => i.settings_group == g) : null;
        StateHasChanged();
    }
}
