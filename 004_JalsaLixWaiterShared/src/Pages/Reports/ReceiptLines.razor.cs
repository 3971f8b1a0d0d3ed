/*
 * Renders a back-office page that, for a receipt kind taken from the route, shows three tabs that
 * each host a ReceiptLinesEditor for the header, middle or footer section. On initialization it
 * sends the user to site selection when no site is chosen, and records whether a bearer token is
 * missing. OnParametersSet maps the kind to a title, flagging unknown kinds, and maps the optional
 * section query to a starting tab. BuildRenderTree then picks one body in priority order: an error
 * for an unknown kind, a sign-in prompt when no token was present, or the tabbed editors.
 */
using System;
using System.Collections.Generic;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Receipt Lines for one receipt type, edited as a tabbed editor (Header/Middle/Footer).
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/receipt-lines/{Kind}")]
public class ReceiptLines : ComponentBase
{
    [Parameter] public string Kind { get; set; } = "";
    /// <summary>
    /// Optional "section" query value; after trimming, it is matched case-insensitively against
    /// _sections to choose the initial tab.
    /// </summary>
    [SupplyParameterFromQuery(Name = "section")] public string? SectionQuery { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    private const string LoginIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>";

    /// <summary>
    /// The order must match the panel indexes 0, 1 and 2 passed to RenderSectionPanel, because _tab
    /// is an index into this array.
    /// </summary>
    private static readonly string[] _sections = ["header", "middle", "footer"];
    /// <summary>
    /// Case-insensitive, so "Kitchen" and "kitchen" both resolve; a kind missing from this table
    /// renders the unknown-type alert.
    /// </summary>
    private static readonly Dictionary<string, string> _titles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["guestcheck"] = "Guest Check — Receipt Lines",
        ["salesreceipt"] = "Sales Receipt — Receipt Lines",
        ["kitchen"] = "Kitchen Slip — Receipt Lines"
    };

    private bool _needsLogin;
    private bool _unknown;
    private string _title = "Receipt Lines";
    /// <summary>
    /// Active tab index bound two-way to MudTabs; it is written both by OnParametersSet and by
    /// ActivePanelIndexChanged.
    /// </summary>
    private int _tab;
    /// <summary>
    /// The kind and section last applied; both start null, so the first call with a non-null Kind
    /// applies the route values.
    /// </summary>
    private string? _shownKind, _shownSection;

    protected override void OnInitialized()
    {
        // Returning here leaves _needsLogin false.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // Checked only once at initialization, so a token obtained later does not clear this flag
        // while the component instance lives.
        _needsLogin = string.IsNullOrEmpty(Api.BearerToken);
    }

    protected override void OnParametersSet()
    {
        // Only react to actual route value changes, not incidental re-renders.
        if (_shownKind == Kind && _shownSection == SectionQuery) return;
        _shownKind = Kind; _shownSection = SectionQuery;
        // Kind ?? "" keeps a null route value away from TryGetValue, which throws on a null key.
        _unknown = !_titles.TryGetValue(Kind ?? "", out var t);
        // t is null when the lookup failed, so the generic title is used.
        _title = t ?? "Receipt Lines";
        // FindIndex returns -1 when the query is absent or matches nothing, and Math.Max clamps
        // that to 0: "?section= Footer " gives 2, while "?section=totals" gives 0 (Header).
        _tab = Math.Max(0, Array.FindIndex(_sections, s =>
            s.Equals(SectionQuery?.Trim(), StringComparison.OrdinalIgnoreCase)));
    }

    private void SignIn()
    {
        // The escaped base-relative path of the current page, query included, goes in as returnUrl
        // so sign-in can come back to the same kind and section.
        Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
    }

    /// <summary>
    /// Sequence numbers are fixed constants per call site, so the renderer can diff the tree
    /// consistently across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, _title)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "max-width:1320px; margin:0 auto; padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.StoreSettingsGroup(_title));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, _title)));
        builder.CloseComponent();
        builder.CloseElement();

        // An unknown kind takes priority over the login check, so an invalid kind never shows a
        // sign-in button.
        if (_unknown)
        {
            builder.OpenComponent<MudAlert>(17);
            builder.AddComponentParameter(18, "Severity", Severity.Error);
            builder.AddComponentParameter(19, "Variant", Variant.Outlined);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(alert => alert.AddContent(21, "Unknown receipt type.")));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(22);
            builder.AddComponentParameter(23, "Severity", Severity.Info);
            builder.AddComponentParameter(24, "Variant", Variant.Outlined);
            builder.AddComponentParameter(25, "Class", "mb-3");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(alert => alert.AddContent(27, "Sign in to load this page.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(28);
            builder.AddComponentParameter(29, "Variant", Variant.Filled);
            builder.AddComponentParameter(30, "Color", Color.Primary);
            builder.AddComponentParameter(31, "StartIcon", LoginIcon);
            builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddContent(34, "Sign in")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudTabs>(35);
            builder.AddComponentParameter(36, "Elevation", 1);
            builder.AddComponentParameter(37, "Rounded", true);
            builder.AddComponentParameter(38, "ApplyEffectsToContainer", true);
            // Keeps every panel rendered, so switching tabs does not discard an editor's component
            // state.
            builder.AddComponentParameter(39, "KeepPanelsAlive", true);
            builder.AddComponentParameter(40, "Style", "overflow: clip;");
            builder.AddComponentParameter(41, "ActivePanelIndex", _tab);
            // Writes the selected index back, so a later re-render passes the user's tab rather
            // than resetting it.
            builder.AddComponentParameter(42, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, (int index) => _tab = index));
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(tabs =>
            {
                RenderSectionPanel(tabs, 0, "Header", "header");
                RenderSectionPanel(tabs, 1, "Middle", "middle");
                RenderSectionPanel(tabs, 2, "Footer", "footer");
            }));
            // Keying on Kind makes a change of route kind build a new MudTabs with fresh editors
            // instead of reusing the instances from the previous kind.
            builder.SetKey(Kind);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Each panel is wrapped in its own region numbered by the caller, so all three panels can
    /// reuse the inner sequence numbers 0–7 without colliding.
    /// </summary>
    private void RenderSectionPanel(RenderTreeBuilder builder, int region, string text, string section)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenElement(3, "div");
            panel.AddAttribute(4, "class", "pa-3");
            panel.OpenComponent<ReceiptLinesEditor>(5);
            // Each editor gets the page's Kind plus its own fixed lowercase section name, not the
            // tab caption.
            panel.AddComponentParameter(6, "Kind", Kind);
            panel.AddComponentParameter(7, "Section", section);
            panel.CloseComponent();
            panel.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
