/*
 * Frames the back office pages with a bar on top, a drawer rail of categories and pages, and a row
 * of chips for the pages opened. It listens to the navigation service's Changed event and to
 * location changes, and it unsubscribes in Dispose. Every arrival on a back office page opens or
 * refreshes that page's tab through KeepTab. The rail comes from the server's areas once loaded,
 * or from the operator's permitted pages until then. Pages inside get a cascading "BoShell" value
 * of true.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The frame of the back office pages: a rail of the server's categories and pages on the left,
/// the page search and the account on top, and a row of tabs for the pages worked on (see
/// <see cref="BackOfficeNav.Tabs"/>). Pages inside it get the cascading "BoShell" flag, so they
/// leave out their own breadcrumbs and start-page grid.
/// </summary>
public class BackOfficeShell : ComponentBase, IDisposable
{
    [Inject] private BackOfficeNav BoNav { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback OnHome { get; set; }
    [Parameter] public EventCallback OnSignOut { get; set; }
    [Parameter] public EventCallback OnConnection { get; set; }

    /// <summary>
    /// Whether the drawer is open. The menu button toggles it, and the drawer writes back its own
    /// changes.
    /// </summary>
    private bool _rail = true;

    protected override async Task OnInitializedAsync()
    {
        // The handlers are added before loading, so a Changed raised during the load already
        // redraws the frame.
        BoNav.Changed += OnNavChanged;
        Nav.LocationChanged += OnLocationChanged;
        // The page already open gets its tab at once with its default title. The second call after
        // the load picks up the server's title.
        KeepTab();
        await BoNav.LoadAsync();
        // Titles of the tab for the page already open come from the loaded labels.
        KeepTab();
    }

    /// <summary>
    /// Changed may fire outside the renderer's context, so the redraw is posted through InvokeAsync
    /// and not awaited.
    /// </summary>
    private void OnNavChanged() => _ = InvokeAsync(StateHasChanged);

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => _ = InvokeAsync(() =>
    {
        KeepTab();
        StateHasChanged();
    });

    // The page on screen: the back office page that covers its path, or null on the start page.
    private BackOfficeLink? Current(string path) =>
        BackOfficeFnRoutes.AllPages.Concat(BackOfficeFnRoutes.ByFnnr.Values)
            .Where(l => BackOfficeNav.Covers(l.Route, path))
            .MaxBy(l => l.Route.Length);

    // Each page opened gets (or refreshes) its tab, so the operator can go back to it as left.
    private void KeepTab()
    {
        // The full relative address is kept as the tab's url, so a tap returns to the page as
        // left. The result of PathOf is what pages are matched against.
        var relative = Nav.ToBaseRelativePath(Nav.Uri);
        if (Current(BackOfficeNav.PathOf(relative)) is not { } page) return;
        BoNav.OpenTab(page.Route, relative, TitleOf(page));
    }

    private string TitleOf(BackOfficeLink link) =>
        BoNav.NavLabels?.TryGetValue(link.Route, out var label) == true ? label.Title : link.Title;

    private void CloseTab(BackOfficeNav.DocTab tab)
    {
        var current = Current(BackOfficeNav.PathOf(Nav.ToBaseRelativePath(Nav.Uri)));
        // CloseTab returns the tab to show next. The view moves only when the closed tab is the
        // page on screen.
        var next = BoNav.CloseTab(tab.Route);
        // Closing the page on screen shows its neighbour, or the start page when none is left.
        if (current is not null && current.Route.Equals(tab.Route, StringComparison.OrdinalIgnoreCase))
            Nav.NavigateTo(next?.Url ?? "backoffice");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed per call site, because the renderer uses them to match
        // elements between renders.
        builder.OpenComponent<MudLayout>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(2);
            layout.AddComponentParameter(3, "Elevation", 1);
            layout.AddComponentParameter(4, "Dense", true);
            layout.AddAttribute(5, "ChildContent", (RenderFragment)RenderBar);
            layout.CloseComponent();

            layout.OpenComponent<MudDrawer>(6);
            layout.AddComponentParameter(7, "Open", _rail);
            // A responsive drawer may close itself, and writing that back keeps the menu toggle in
            // step.
            layout.AddComponentParameter(8, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _rail = open));
            layout.AddComponentParameter(9, "ClipMode", DrawerClipMode.Always);
            layout.AddComponentParameter(10, "Variant", DrawerVariant.Responsive);
            layout.AddComponentParameter(11, "Elevation", 1);
            layout.AddAttribute(12, "ChildContent", (RenderFragment)RenderRail);
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(13);
            layout.AddAttribute(14, "ChildContent", (RenderFragment)(main =>
            {
                RenderTabs(main);
                main.OpenElement(15, "div");
                main.AddAttribute(16, "class", "pa-3");
                // Pages read this cascading flag to know they are inside the shell.
                main.OpenComponent<CascadingValue<bool>>(17);
                main.AddComponentParameter(18, "Name", "BoShell");
                main.AddComponentParameter(19, "Value", true);
                main.AddAttribute(20, "ChildContent", ChildContent);
                main.CloseComponent();
                main.CloseElement();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderBar(RenderTreeBuilder b)
    {
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", Icons.Material.Filled.Menu);
        b.AddComponentParameter(2, "Color", Color.Inherit);
        b.AddComponentParameter(3, "aria-label", "Pages");
        b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _rail = !_rail));
        b.CloseComponent();

        b.OpenComponent<MudButton>(5);
        b.AddComponentParameter(6, "Variant", Variant.Text);
        b.AddComponentParameter(7, "Color", Color.Inherit);
        b.AddComponentParameter(8, "StartIcon", Icons.Material.Filled.Store);
        b.AddComponentParameter(9, "Style", "text-transform:none; max-width:30vw; overflow:hidden; white-space:nowrap;");
        b.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConnection));
        // The bar shows the selected site's name, or "Back Office" when none is selected.
        b.AddAttribute(11, "ChildContent", (RenderFragment)(t => t.AddContent(12, SiteStore.GetSelected()?.Name ?? "Back Office")));
        b.CloseComponent();
        b.OpenComponent<ConnectionStatusIcon>(13);
        b.CloseComponent();

        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "mx-3 d-none d-sm-block");
        b.AddAttribute(16, "style", "flex:1; max-width:420px;");
        b.OpenComponent<BackOfficeSearch>(17);
        // The search gets the server's labels so it finds pages by their wording.
        b.AddComponentParameter(18, "NavLabels", BoNav.NavLabels);
        b.CloseComponent();
        b.CloseElement();

        b.OpenComponent<MudSpacer>(19);
        b.CloseComponent();
        b.OpenComponent<RemoteAuthBell>(20);
        b.CloseComponent();
        b.OpenComponent<IdentityMenu>(21);
        b.AddComponentParameter(22, "IconOnPhone", true);
        b.CloseComponent();
        IconButton(b, 23, Icons.Material.Filled.Home, "Home", OnHome);
        IconButton(b, 24, Icons.Material.Filled.Logout, "Sign out", OnSignOut);
    }

    private void IconButton(RenderTreeBuilder b, int sequence, string icon, string label, EventCallback onClick)
    {
        // The region gives each call its own sequence space, so the numbers inside don't clash
        // with the caller's.
        b.OpenRegion(sequence);
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", icon);
        b.AddComponentParameter(2, "Color", Color.Inherit);
        b.AddComponentParameter(3, "aria-label", label);
        b.AddComponentParameter(4, "title", label);
        b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.CloseComponent();
        b.CloseRegion();
    }

    // The server's categories, each with the pages this operator may open; before (or without)
    // the server's navigation, every page the operator's rights allow.
    private void RenderRail(RenderTreeBuilder b)
    {
        b.OpenComponent<MudNavMenu>(0);
        b.AddComponentParameter(1, "Dense", true);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(menu =>
        {
            NavLink(menu, 3, "backoffice", Icons.Material.Filled.Dashboard, "Start", NavLinkMatch.All);
            // Null areas mean the server's navigation isn't loaded, and the rail falls back to the
            // permitted pages.
            if (BoNav.Areas is { } areas)
            {
                foreach (var area in areas)
                {
                    // An area with no allowed buttons is left out rather than shown empty.
                    var buttons = area.Buttons.Where(x => x.Allowed).ToList();
                    if (buttons.Count == 0) continue;
                    menu.OpenComponent<MudNavGroup>(4);
                    menu.AddComponentParameter(5, "Title", area.Name);
                    menu.AddComponentParameter(6, "Expanded", true);
                    menu.AddAttribute(7, "ChildContent", (RenderFragment)(g =>
                    {
                        foreach (var button in buttons)
                            NavLink(g, 8, button.Link.Route, button.Link.Icon, button.Label, NavLinkMatch.Prefix);
                    }));
                    menu.CloseComponent();
                }
                // The extra pages go in a collapsed "More" group, shown only when there are any.
                var more = BoNav.MorePages().ToList();
                if (more.Count > 0)
                {
                    menu.OpenComponent<MudNavGroup>(9);
                    menu.AddComponentParameter(10, "Title", "More");
                    menu.AddAttribute(11, "ChildContent", (RenderFragment)(g =>
                    {
                        foreach (var page in more)
                            NavLink(g, 12, page.Route, page.Icon, page.Title, NavLinkMatch.Prefix);
                    }));
                    menu.CloseComponent();
                }
            }
            else
            {
                // This fallback lists every page the operator's rights allow, in their default
                // order and titles.
                foreach (var page in BackOfficeFnRoutes.AllPages.Where(p => BackOfficeCaps.Can(Session, p.Cap)))
                    NavLink(menu, 13, page.Route, page.Icon, page.Title, NavLinkMatch.Prefix);
            }
        }));
        b.CloseComponent();
    }

    private static void NavLink(RenderTreeBuilder b, int sequence, string href, string icon, string text, NavLinkMatch match)
    {
        // The region lets every link reuse the same inner sequence numbers, whichever loop renders
        // it.
        b.OpenRegion(sequence);
        b.OpenComponent<MudNavLink>(0);
        b.AddComponentParameter(1, "Href", href);
        b.AddComponentParameter(2, "Icon", icon);
        b.AddComponentParameter(3, "Match", match);
        b.AddAttribute(4, "ChildContent", (RenderFragment)(t => t.AddContent(5, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    // The open pages as chips: a tap goes back to the page as it was left, the cross closes it.
    private void RenderTabs(RenderTreeBuilder b)
    {
        // With no tabs open, no chip row is rendered.
        if (BoNav.Tabs.Count == 0) return;
        var current = Current(BackOfficeNav.PathOf(Nav.ToBaseRelativePath(Nav.Uri)));
        b.OpenElement(30, "div");
        b.AddAttribute(31, "class", "d-flex flex-wrap px-3 pt-2");
        b.AddAttribute(32, "style", "gap:4px;");
        foreach (var tab in BoNav.Tabs)
        {
            // The chip of the page on screen is filled with the primary colour, and the others are
            // outlined.
            var on = current is not null && current.Route.Equals(tab.Route, StringComparison.OrdinalIgnoreCase);
            b.OpenComponent<MudChip<string>>(33);
            // Keying by route keeps each chip tied to its page when tabs close or shift.
            b.SetKey(tab.Route);
            b.AddComponentParameter(34, "Size", Size.Small);
            b.AddComponentParameter(35, "Color", on ? Color.Primary : Color.Default);
            b.AddComponentParameter(36, "Variant", on ? Variant.Filled : Variant.Outlined);
            // Each lambda captures its own tab, so a tap goes to that tab's saved address.
            b.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(tab.Url)));
            b.AddComponentParameter(38, "OnClose", EventCallback.Factory.Create<MudChip<string>>(this, _ => CloseTab(tab)));
            b.AddAttribute(39, "ChildContent", (RenderFragment)(t => t.AddContent(40, tab.Title)));
            b.CloseComponent();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Unsubscribing stops the services from calling into a disposed component.
    /// </summary>
    public void Dispose()
    {
        BoNav.Changed -= OnNavChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }
}
