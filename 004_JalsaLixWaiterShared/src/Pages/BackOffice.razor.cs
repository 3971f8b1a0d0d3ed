/*
 * Renders the back-office entry page as a Blazor component built by hand in BuildRenderTree, in
 * one of two modes: a centred landing panel when a cascading BoShell flag is set, or a full page
 * that passes through a chain of gates before showing any navigation. Initialization sends the
 * user to the site picker when no site is selected. Otherwise it subscribes to connection-monitor
 * changes and records whether the user must sign in or lacks back-office rights. Only when both
 * checks pass does it subscribe to nav changes and load the nav. The full page then shows the
 * first matching state among sign-in prompt, permission warning, offline alert, connection check,
 * loading spinner and buttons. The buttons come from the loaded nav areas grouped into categories,
 * or else from a static page list filtered by session capabilities.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// Uses the login layout and answers at /backoffice; the InShell cascade switches the same
/// component to its landing panel.
/// </summary>
[Layout(typeof(Layout.LoginLayout))]
[Route("/backoffice")]
public class BackOffice : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared inline style for every large nav button; hex-coloured buttons append background and
    /// text colours after it, so it must keep ending with a semicolon.
    /// </summary>
    private const string ButtonStyle = "height:56px; font-size:1.05rem; font-weight:600;";

    /// <summary>
    /// Raw SVG inner markup, passed to MudBlazor as the icon string of the header reload button.
    /// </summary>
    private const string ReloadIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// SVG inner markup of the same kind, used as the start icon of the sign-in button.
    /// </summary>
    private const string LoginIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>";

    /// <summary>
    /// Shown both in the shell landing panel and in the full page's offline alert; the alert
    /// inserts it as markup inside a div, so it must stay valid markup text.
    /// </summary>
    private const string OfflineText = "Site not reachable — you can't manage data until it's back online.";

    /// <summary>
    /// Supplies the selected site's name for the landing panel heading.
    /// </summary>
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    /// <summary>
    /// Holds the nav areas, labels, loading flags and extra pages; its Changed event re-renders the
    /// page once OnInitializedAsync subscribes to it.
    /// </summary>
    [Inject] private BackOfficeNav BoNav { get; set; } = default!;
    /// <summary>
    /// Its Status drives the offline and checking states and the reload button; CheckNowAsync runs
    /// at start when Status is Unknown and again on Retry.
    /// </summary>
    [Inject] private ConnectionMonitor Monitor { get; set; } = default!;
    /// <summary>
    /// Answers the back-office entry check and, through BackOfficeCaps, the per-page capability
    /// checks used by the static grid.
    /// </summary>
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// IsSiteSelected and BearerToken are read once, at initialization; later renders do not check
    /// them again.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Set by an ancestor that cascades a value named "BoShell"; when true, only the landing panel
    /// renders and the login, permission and nav states are skipped. It stays false when no such
    /// cascade exists.
    /// </summary>
    [CascadingParameter(Name = "BoShell")]
    public bool InShell { get; set; }

    // Per-button permission check.
    private bool CanShow(BackOfficeCap cap) => BackOfficeCaps.Can(Session, cap);

    // Dynamic nav buttons whose target area has no dedicated form yet.
    private IEnumerable<BackOfficeLink> RemainingPages() =>
        Categories() is null ? Enumerable.Empty<BackOfficeLink>() : BoNav.MorePages();

    /// <summary>
    /// Set during initialization when there is no bearer token; in the full page it takes
    /// precedence over every other state and hides the reload button.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Set only when a token exists but the session may not enter the back office; a warning then
    /// replaces the nav.
    /// </summary>
    private bool _noPermission;

    /// <summary>
    /// A property computed on each read, so it follows the monitor's current status instead of a
    /// value captured once.
    /// </summary>
    private bool _offline => Monitor.Status == ConnStatus.Offline;
    /// <summary>
    /// Runs even when initialization returned before subscribing; removing a handler that was never
    /// added leaves a C# event unchanged.
    /// </summary>
    public void Dispose()
    {
        Monitor.Changed -= OnMonitorChanged;
        BoNav.Changed -= OnNavChanged;
    }

    /// <summary>
    /// Wired to the Retry button in the offline alert; Blazor re-renders the page when this
    /// callback's task completes.
    /// </summary>
    private Task HandleRetry() => Monitor.CheckNowAsync();

    /// <summary>
    /// Monitor events may be raised off the renderer's synchronization context, so StateHasChanged
    /// is marshalled through InvokeAsync; the returned task is not awaited.
    /// </summary>
    private void OnMonitorChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The same marshalling for nav updates, letting the loading spinner give way to the buttons
    /// once the nav arrives.
    /// </summary>
    private void OnNavChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Builds a relative login URL that carries the current page as returnUrl. For a base-relative
    /// path of backoffice?tab=2 it yields login?returnUrl=backoffice%3Ftab%3D2, so the page's own
    /// query does not merge with the login query.
    /// </summary>
    private void GoToLogin() =>
        Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));

    /// <summary>
    /// With no site selected it leaves before subscribing to anything. After that, the monitor
    /// subscription comes before the token check, so even the sign-in view reacts to connectivity
    /// changes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected)
        {
            // Returns right after navigating, leaving both flags false and starting no nav load.
            Nav.NavigateTo("sites");
            return;
        }

        Monitor.Changed += OnMonitorChanged;
        // Fire-and-forget: the check is started but not awaited, so initialization goes on; the
        // page shows the checking spinner until Status changes and a later render picks that up.
        if (Monitor.Status == ConnStatus.Unknown) _ = Monitor.CheckNowAsync();

        // A null or empty token means the user is not signed in; returning here skips both the
        // permission check and the nav load.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            return;
        }

        // Reached only once a token exists.
        if (!Session.CanEnterBackOffice)
        {
            _noPermission = true;
            return;
        }

        // Hide nav buttons whose features the site's registration doesn't
        // include; re-render once the cached nav arrives.
        BoNav.Changed += OnNavChanged;
        // Awaiting lets the first render show the loading spinner while the load runs; Blazor
        // renders again when initialization completes.
        await BoNav.LoadAsync(true);
    }

    /// <summary>
    /// View model for one nav button: the link supplies route, icon and fallback colour, while the
    /// hex colours take over when BgHex is set.
    /// </summary>
    private sealed record NavButton(BackOfficeLink Link, string Label,
        string? BgHex, string? FgHex);

    /// <summary>
    /// A category heading with its buttons; AccentHex, when present, colours the heading text.
    /// </summary>
    private sealed record NavCategory(
        string Name, string? AccentHex, List<NavButton> Buttons);

    // The nav dictionary as current category menus; null when it isn't loaded
    // (old dock, loading, or failed) — then the static grid shows instead.
    private List<NavCategory>? Categories()
    {
        // With no areas there is nothing to build, and callers treat null as the cue for the
        // static grid.
        if (BoNav.Areas is null) return null;
        // Keeps only Allowed buttons, then drops categories left with none; for example, areas
        // with 4, 0 and 2 allowed buttons give two categories.
        var cats = BoNav.Areas.Select(a => new NavCategory(a.Name, a.TabHex,
            a.Buttons.Where(b => b.Allowed).Select(b =>
                new NavButton(b.Link, b.Label, b.BackHex, b.ForeHex)).ToList()))
            .Where(c=> c.Buttons.Count > 0).ToList();
        // An empty result is also turned into null, so a nav whose buttons are all disallowed
        // falls back to the static grid instead of an empty page.
        return cats.Count > 0 ? cats : null;
    }

    /// <summary>
    /// The first argument of each builder call is a sequence number that Blazor uses to diff
    /// renders. The numbers must be fixed literals that increase through the method, and code
    /// inside a loop reuses the same numbers on every pass. Changing or reordering them alters how
    /// old and new output are matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title in both modes.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Back Office")));
        builder.CloseComponent();

        // Inside the shell only the offline banner is conditional; the login and permission flags
        // are ignored here.
        if (InShell)
        {
            // Landing panel inside the back-office shell.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "min-height:100%; display:flex; flex-direction:column; align-items:center; justify-content:center; gap:14px; padding:24px; text-align:center;");
            // Reads the live monitor status, so the banner appears or goes away on the next render
            // after a status change.
            if (_offline)
            {
                builder.OpenComponent<MudAlert>(5);
                builder.AddComponentParameter(6, "Severity", Severity.Warning);
                builder.AddComponentParameter(7, "Variant", Variant.Outlined);
                builder.AddComponentParameter(8, "Dense", true);
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(alert => alert.AddContent(10, OfflineText)));
                builder.CloseComponent();
            }
            // The logo is served from the shared library's static web assets under _content.
            builder.AddMarkupContent(11, "<img src=\"_content/JalsaLix.Waiter.Shared/jalsalix_logo.png\" alt=\"JalsaLix\" style=\"width:340px; max-width:80%;\">");
            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Typo", Typo.h6);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
            {
                // Falls back to "Site" when GetSelected returns null; a selected site named Main
                // gives "Main · Back Office".
                text.AddContent(15, SiteStore.GetSelected()?.Name ?? "Site");
                text.AddContent(16, " · Back Office");
            }));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(18);
            builder.AddComponentParameter(19, "Typo", Typo.body2);
            builder.AddComponentParameter(20, "Class", "mud-text-secondary");
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, "Pick an area on the left, or search above.")));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Outer container for the full page; the CloseElement at the end of the method closes it,
        // and every branch below reaches that call.
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "style", "max-width:1100px; margin:0 auto; padding:16px;");

        // Breadcrumb items come from AppCrumbs for this page.
        builder.OpenComponent<AppBreadcrumbs>(25);
        builder.AddComponentParameter(26, "Items", Crumbs.BackOffice());
        builder.CloseComponent();

        // Header row: back, title and reload.
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "d-flex align-center mb-3");
        builder.AddAttribute(30, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(31);
        builder.AddComponentParameter(32, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(34);
        builder.AddComponentParameter(35, "Typo", Typo.h6);
        builder.AddComponentParameter(36, "Class", "flex-grow-1");
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, "Back Office")));
        builder.CloseComponent();
        // Reload is offered only to a signed-in user while the monitor reports Online, and it is
        // disabled while BoNav.Loading is true.
        if (!_needsLogin && Monitor.Status == ConnStatus.Online)
        {
            builder.OpenComponent<MudIconButton>(39);
            builder.AddComponentParameter(40, "Icon", ReloadIcon);
            builder.AddComponentParameter(41, "Size", Size.Small);
            builder.AddComponentParameter(42, "aria-label", "Reload");
            builder.AddComponentParameter(43, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => BoNav.LoadAsync(true)));
            builder.AddComponentParameter(44, "Disabled", BoNav.Loading);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Only the first matching state renders, in this order: sign-in prompt, permission
        // warning, offline alert, connection check, nav loading, then the buttons.
        if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(45);
            builder.AddComponentParameter(46, "Severity", Severity.Info);
            builder.AddComponentParameter(47, "Variant", Variant.Outlined);
            builder.AddComponentParameter(48, "Class", "mb-3");
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(alert => alert.AddContent(50, "Sign in to manage back office data.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(52);
            builder.AddComponentParameter(53, "Variant", Variant.Filled);
            builder.AddComponentParameter(54, "Color", Color.Primary);
            builder.AddComponentParameter(55, "StartIcon", LoginIcon);
            // Navigates to the login page and passes along the current page as returnUrl.
            builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToLogin));
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(button => button.AddContent(58, "Sign in")));
            builder.CloseComponent();
        }
        else if (_noPermission)
        {
            builder.OpenComponent<MudAlert>(59);
            builder.AddComponentParameter(60, "Severity", Severity.Warning);
            builder.AddComponentParameter(61, "Variant", Variant.Outlined);
            builder.AddComponentParameter(62, "Class", "mb-3");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(alert => alert.AddContent(64, "You do not have permission to access Back Office.")));
            builder.CloseComponent();
        }
        else if (_offline)
        {
            builder.OpenComponent<MudAlert>(65);
            builder.AddComponentParameter(66, "Severity", Severity.Warning);
            builder.AddComponentParameter(67, "Variant", Variant.Outlined);
            builder.AddComponentParameter(68, "Dense", true);
            builder.AddComponentParameter(69, "Class", "mb-3");
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(alert =>
            {
                alert.OpenElement(71, "div");
                alert.AddAttribute(72, "class", "d-flex align-center");
                alert.AddAttribute(73, "style", "gap:8px;");
                alert.OpenElement(74, "div");
                alert.AddAttribute(75, "class", "flex-grow-1");
                alert.AddAttribute(76, "style", "min-width:0;");
                // OfflineText is inserted as markup here, but as plain text in the landing panel.
                alert.AddMarkupContent(77, "<div>" + OfflineText + "</div>");
                // The monitor's error detail is added only when it has visible text; word-break
                // keeps long tokens from widening the alert.
                if (!string.IsNullOrWhiteSpace(Monitor.Error))
                {
                    alert.OpenElement(78, "div");
                    alert.AddAttribute(79, "style", "font-size:0.8em; opacity:0.8; word-break:break-word;");
                    alert.AddContent(80, Monitor.Error);
                    alert.CloseElement();
                }
                alert.CloseElement();
                alert.OpenComponent<MudButton>(82);
                alert.AddComponentParameter(83, "Size", Size.Small);
                alert.AddComponentParameter(84, "Variant", Variant.Text);
                alert.AddComponentParameter(85, "Color", Color.Inherit);
                alert.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRetry));
                alert.AddAttribute(87, "ChildContent", (RenderFragment)(button => button.AddContent(88, "Retry")));
                alert.CloseComponent();
                alert.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Reached only when the user is signed in, permitted and not offline.
            var status = Monitor.Status;
            // Both states mean the monitor has no verdict yet, so a spinner stands in place of the
            // nav.
            if (status == ConnStatus.Unknown || status == ConnStatus.Checking)
            {
                builder.OpenComponent<MudAlert>(89);
                builder.AddComponentParameter(90, "Severity", Severity.Info);
                builder.AddComponentParameter(91, "Variant", Variant.Outlined);
                builder.AddComponentParameter(92, "Dense", true);
                builder.AddComponentParameter(93, "Class", "mb-3");
                builder.AddAttribute(94, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenElement(95, "div");
                    alert.AddAttribute(96, "class", "d-flex align-center");
                    alert.AddAttribute(97, "style", "gap:8px;");
                    alert.OpenComponent<MudProgressCircular>(98);
                    alert.AddComponentParameter(99, "Size", Size.Small);
                    alert.AddComponentParameter(100, "Indeterminate", true);
                    alert.CloseComponent();
                    alert.AddMarkupContent(102, "<span>Checking site connection…</span>");
                    alert.CloseElement();
                }));
                builder.CloseComponent();
            }
            else if (BoNav.Loading || !BoNav.Loaded)
            {
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
                builder.OpenComponent<MudProgressCircular>(105);
                builder.AddComponentParameter(106, "Indeterminate", true);
                builder.CloseComponent();
                builder.OpenComponent<MudText>(108);
                builder.AddComponentParameter(109, "Class", "mt-2");
                builder.AddAttribute(110, "ChildContent", (RenderFragment)(text => text.AddContent(111, "Loading…")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Computed once for this render and reused below; null selects the static grid.
                var categories = Categories();
                if (categories is not null)
                {
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "mb-2");
                    builder.OpenComponent<BackOfficeSearch>(114);
                    // Here the search box gets the nav's labels; in the static grid it gets none.
                    builder.AddComponentParameter(115, "NavLabels", BoNav.NavLabels);
                    builder.CloseComponent();
                    builder.CloseElement();

                    foreach (var cat in categories)
                    {
                        builder.OpenComponent<MudText>(116);
                        builder.AddComponentParameter(117, "Typo", Typo.subtitle2);
                        builder.AddComponentParameter(118, "Class", "mt-4 mb-2");
                        builder.AddComponentParameter(119, "Style", "text-transform:uppercase; letter-spacing:0.04em; font-weight:700;"
                            + (cat.AccentHex is null ? " opacity:0.7;" : " color:" + cat.AccentHex + ";"));
                        builder.AddAttribute(120, "ChildContent", (RenderFragment)(text => text.AddContent(121, cat.Name)));
                        builder.CloseComponent();

                        builder.OpenElement(123, "div");
                        builder.AddAttribute(124, "class", "btn-menu-grid");
                        foreach (var btn in cat.Buttons)
                        {
                            builder.OpenComponent<MudButton>(125);
                            builder.AddComponentParameter(126, "Variant", Variant.Filled);
                            // When BgHex is set, the MudBlazor colour is reset to Default and the
                            // inline style supplies the background and text colours; otherwise the
                            // link's own Color applies and no extra style is added.
                            builder.AddComponentParameter(127, "Color", btn.BgHex is null ? btn.Link.Color : Color.Default);
                            builder.AddComponentParameter(128, "Size", Size.Large);
                            builder.AddComponentParameter(129, "StartIcon", btn.Link.Icon);
                            builder.AddComponentParameter(130, "FullWidth", true);
                            builder.AddComponentParameter(131, "Style", ButtonStyle
                                + (btn.BgHex is null ? "" : $" background-color:{btn.BgHex}; color:{btn.FgHex};"));
                            builder.AddComponentParameter(132, "OnClick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(btn.Link.Route)));
                            builder.AddAttribute(133, "ChildContent", (RenderFragment)(button => button.AddContent(134, btn.Label)));
                            builder.CloseComponent();
                        }
                        builder.CloseElement();
                    }

                    // Categories is non-null here, so RemainingPages returns BoNav.MorePages();
                    // the "More" section appears only when that list is not empty.
                    if (RemainingPages().Any())
                    {
                        builder.OpenComponent<MudText>(135);
                        builder.AddComponentParameter(136, "Typo", Typo.subtitle2);
                        builder.AddComponentParameter(137, "Class", "mt-4 mb-2");
                        builder.AddComponentParameter(138, "Style", "opacity:0.7; text-transform:uppercase; letter-spacing:0.04em; font-weight:700;");
                        builder.AddAttribute(139, "ChildContent", (RenderFragment)(text => text.AddContent(140, "More")));
                        builder.CloseComponent();

                        builder.OpenElement(142, "div");
                        builder.AddAttribute(143, "class", "btn-menu-grid");
                        // The sequence is enumerated a second time here to build the buttons.
                        foreach (var page in RemainingPages())
                        {
                            builder.OpenComponent<MudButton>(144);
                            builder.AddComponentParameter(145, "Variant", Variant.Filled);
                            // These buttons use the page's own colour and have no hex override.
                            builder.AddComponentParameter(146, "Color", page.Color);
                            builder.AddComponentParameter(147, "Size", Size.Large);
                            builder.AddComponentParameter(148, "StartIcon", page.Icon);
                            builder.AddComponentParameter(149, "FullWidth", true);
                            builder.AddComponentParameter(150, "Style", ButtonStyle);
                            builder.AddComponentParameter(151, "OnClick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(page.Route)));
                            builder.AddAttribute(152, "ChildContent", (RenderFragment)(button => button.AddContent(153, page.Title)));
                            builder.CloseComponent();
                        }
                        builder.CloseElement();
                    }
                }
                else
                {
                    // Static grid of every page the session may open.
                    builder.OpenElement(154, "div");
                    // Wrapper that spaces the search box from the heading below.
                    builder.AddAttribute(155, "class", "mb-2");
                    builder.OpenComponent<BackOfficeSearch>(156);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenComponent<MudText>(158);
                    builder.AddComponentParameter(159, "Typo", Typo.body2);
                    builder.AddComponentParameter(160, "Class", "mb-3");
                    builder.AddComponentParameter(161, "Style", "opacity:0.7;");
                    builder.AddAttribute(162, "ChildContent", (RenderFragment)(text => text.AddContent(163, "Choose what to manage")));
                    builder.CloseComponent();

                    builder.OpenElement(165, "div");
                    builder.AddAttribute(166, "class", "btn-menu-grid");
                    // CanShow checks each page's Cap against this session through BackOfficeCaps,
                    // so only pages the session may open are listed; if none pass, the grid under
                    // the heading is empty.
                    foreach (var page in BackOfficeFnRoutes.AllPages.Where(x => CanShow(x.Cap)))
                    {
                        builder.OpenComponent<MudButton>(167);
                        builder.AddComponentParameter(168, "Variant", Variant.Filled);
                        builder.AddComponentParameter(169, "Color", page.Color);
                        builder.AddComponentParameter(170, "Size", Size.Large);
                        builder.AddComponentParameter(171, "StartIcon", page.Icon);
                        builder.AddComponentParameter(172, "FullWidth", true);
                        builder.AddComponentParameter(173, "Style", ButtonStyle);
                        builder.AddComponentParameter(174, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(page.Route)));
                        builder.AddAttribute(175, "ChildContent", (RenderFragment)(button => button.AddContent(176, page.Title)));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
            }
        }

        // Closes the outer container opened before the breadcrumbs.
        builder.CloseElement();
    }
}
