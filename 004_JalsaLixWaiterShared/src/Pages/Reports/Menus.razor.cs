/*
 * Lists the selected site's menus as a paged, sortable grid with a search box, quick filters, a
 * column picker and row actions to edit, duplicate, set or cancel the default, and delete.
 * BuildRenderTree builds the page by hand and uses the state fields (_loading, _error,
 * _needsLogin, _result) to choose which body to draw. OnInitializedAsync sends the user to the
 * site picker when no site is selected. Otherwise it reads the Expert permission and the saved
 * column layout, then loads page 0. Every reload goes through LoadAsync, which turns the current
 * search, filter, sort and page-size fields into one list request. The Expert switch widens that
 * request from the basic menus to all screens and adds the screen and type filters.
 */
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The page answers at /backoffice/menus and is drawn inside LoginLayout. The private fields below
/// hold all of its state between renders.
/// </summary>
[Microsoft.AspNetCore.Components.Layout(typeof(LoginLayout))] [Microsoft.AspNetCore.Components.Route("/backoffice/menus")]
public class Menus : ComponentBase
{
    /// <summary>
    /// Layouts loads and saves this grid's column layout under GridId. Session supplies the
    /// permission flags, which BuildRenderTree reads on every render, so buttons and panels follow
    /// them.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] AppCrumbs Crumbs { get; set; } = null!;

    [Inject] NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Api holds the bearer token and the site selection that gate loading. It also makes the list,
    /// detail, create, default and delete calls.
    /// </summary>
    [Inject] JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Sent as PageSize on each load. The top pager changes it through OnPageSizeChanged, which
    /// restarts at page 0.
    /// </summary>
    private int _pageSize = 20;
    /// <summary>
    /// True lists both active and inactive menus. False counts as one active filter for the badge,
    /// and ResetFilters puts it back to true.
    /// </summary>
    private bool _includeInactive = true;
    /// <summary>
    /// Bound to the search box but not sent while typing. It reaches the server only with the next
    /// LoadAsync, for example from the Search button, a sort change or a page change.
    /// </summary>
    private string? _search;
    /// <summary>
    /// Only opens and closes the advanced panel. Toggling it does not reload.
    /// </summary>
    private bool _advanced;
    /// <summary>
    /// The screen and type filters keep their values in basic mode, but LoadAsync sends them and
    /// the badge counts them only while _expert is on.
    /// </summary>
    private int? _screenFilter;
    private int? _typeFilter;
    /// <summary>
    /// Starts sorted by "menu_default" in ascending order. The grid replaces it through
    /// OnSortChanged, and its Field and Desc are sent as SortBy and SortDesc.
    /// </summary>
    private GridSort _sort = new("menu_default", false);
    /// <summary>
    /// Replaced by the saved layout in OnInitializedAsync. The same instance goes to the column
    /// picker and is saved under GridId when the picker reports a change.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// _allColumns holds every column in AllColumns order. _visibleColumns is the subset the layout
    /// shows, in the same order, and is what the grid draws. RebuildColumns rebuilds both together.
    /// </summary>
    private List<EntityColumn<Menu_Api>> _allColumns = new();
    private List<EntityColumn<Menu_Api>> _visibleColumns = new();

    // The "Expert" mode — admin menus and the other screens. Support /
    // developer only; everyone else stays on the POS and Online menus.
    private bool _isSupport;
    /// <summary>
    /// Off at start. The switch that turns it on is rendered only when _isSupport is set, so other
    /// users stay in basic mode. While on, it lifts the basic-only scope and shows the screen and
    /// type filters.
    /// </summary>
    private bool _expert;
    /// <summary>The Screens the POS menu editor understands — used for the
    /// screen filter.</summary>
    internal static readonly Opt[] CtrlModes =
    {
        new(1, "Order"),
        new(2, "Restaurant"),
        new(3, "Settlement"),
        new(10, "Admin"),
        new(20, "KDS"),
        new(50, "Online")
    };

    /// <summary>The Menu types the POS menu editor can build buttons for.</summary>
    internal static readonly Opt[] Types =
    {
        new(0, "Items Middle"),
        new(1, "Items Bottom"),
        new(2, "Items Top"),
        new(3, "Items Right"),
        new(4, "Items Left"),
        new(5, "Basket Bottom"),
        new(6, "Basket Top"),
        new(7, "Basket Right"),
        new(8, "Basket Left"),
        new(10, "Navigation Bottom"),
        new(11, "Navigation Top"),
        new(12, "Navigation Right"),
        new(13, "Navigation Left"),
        new(20, "Miscellaneous")
    };

    /// <summary>A select-field option.</summary>
    internal record Opt(int Value, string Label);
    /// <summary>
    /// Set during a list load and during a duplicate. While it is set, renders show the spinner in
    /// place of the body and disable the New, filter and row buttons.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set by LoadAsync when there is no bearer token. It hides New and the filters and shows the
    /// sign-in prompt.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Holds the message of the last failed load. While it is set, the error alert replaces the
    /// grid even if _result still holds the previous page.
    /// </summary>
    private string? _error;
    /// <summary>
    /// The last page the server returned. ReloadAsync and DeleteMenu use its PageIndex to stay on
    /// the current page or step back from it.
    /// </summary>
    private PagedResult_Api<Menu_Api>? _result;

    /// <summary>The key the column layout of this grid is saved under.</summary>
    private const string GridId = "menus";

    /// <summary>
    /// Sequence numbers are fixed literals and must stay unique within this builder so that renders
    /// diff frame by frame. Below the header and filters, at most one body branch is drawn, and the
    /// first that applies wins: spinner, error, sign-in prompt, no permission, then the list. So
    /// loading hides an error, and an error hides the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Menus")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.Menus());
        builder.CloseComponent();

        // Title row: back, title, the Expert switch and New.
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.h6);
        builder.AddComponentParameter(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, "Menus")));
        builder.CloseComponent();
        // The Expert switch appears only for users who had the menu expert permission when the
        // page initialised. Changing it runs OnExpertChanged, which reloads page 0.
        if (_isSupport)
        {
            builder.OpenComponent<MudSwitch<bool>>(17);
            builder.AddComponentParameter(18, "Value", _expert);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnExpertChanged));
            builder.AddComponentParameter(20, "Color", Color.Primary);
            builder.AddComponentParameter(21, "Label", "Expert");
            builder.CloseComponent();
        }
        // New needs a token, write rights and item access. It is disabled while a load runs.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessItems)
        {
            builder.OpenComponent<MudButton>(22);
            builder.AddComponentParameter(23, "Variant", Variant.Filled);
            builder.AddComponentParameter(24, "Color", Color.Primary);
            builder.AddComponentParameter(25, "Size", Size.Small);
            builder.AddComponentParameter(26, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(28, "Disabled", _loading);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(b => b.AddContent(30, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Basic-mode hint. The extra sentence about Expert is added only for users who can use the
        // switch; for others it is an empty string.
        if (!_expert)
        {
            builder.OpenComponent<MudText>(31);
            builder.AddComponentParameter(32, "Typo", Typo.caption);
            builder.AddComponentParameter(33, "Style", "opacity:.7;");
            builder.AddComponentParameter(34, "Class", "mb-2");
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(36, "Showing the POS and Online menus.");
                b.AddContent(37, _isSupport ? " Switch on Expert for all menus (all screens)." : "");
            }));
            builder.CloseComponent();
        }

        // The filter panel needs the same token and item access as the list. BuildFilters is
        // passed as its own fragment, so its sequence numbers can start again at 0 without
        // clashing with this builder's.
        if (!_needsLogin && Session.CanAccessItems)
        {
            builder.OpenComponent<MudPaper>(38);
            builder.AddComponentParameter(39, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(40, "Elevation", 1);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)BuildFilters);
            builder.CloseComponent();
        }

        // While loading, the spinner replaces the count, both pagers and the grid.
        if (_loading)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(44);
            builder.AddComponentParameter(45, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(46);
            builder.AddComponentParameter(47, "Class", "mt-2");
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(b => b.AddContent(49, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(50);
            builder.AddComponentParameter(51, "Error", _error);
            // Retry reloads page 0, not the page that failed.
            builder.AddComponentParameter(52, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(53);
            builder.AddComponentParameter(54, "Severity", Severity.Info);
            builder.AddComponentParameter(55, "Variant", Variant.Outlined);
            builder.AddComponentParameter(56, "Class", "mb-3");
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(b => b.AddContent(58, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(59);
            builder.AddComponentParameter(60, "Variant", Variant.Filled);
            builder.AddComponentParameter(61, "Color", Color.Primary);
            builder.AddComponentParameter(62, "StartIcon", Icons.Material.Filled.Login);
            // Builds the return address from the current path relative to the base URI, escaped as
            // a single query value. On /backoffice/menus this gives
            // login?returnUrl=backoffice%2Fmenus.
            builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(b => b.AddContent(65, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessItems)
        {
            builder.OpenComponent<MudAlert>(66);
            builder.AddComponentParameter(67, "Severity", Severity.Warning);
            builder.AddComponentParameter(68, "Variant", Variant.Outlined);
            builder.AddAttribute(69, "ChildContent", (RenderFragment)(b => b.AddContent(70, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            // A null Items list and an empty one both show "No menus found."
            if (_result.Items is null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(71);
                builder.AddComponentParameter(72, "Severity", Severity.Info);
                builder.AddComponentParameter(73, "Variant", Variant.Outlined);
                builder.AddAttribute(74, "ChildContent", (RenderFragment)(b => b.AddContent(75, "No menus found.")));
                builder.CloseComponent();
            }
            else
            {
                // Copied to a local so the child-content lambdas below read the page this render
                // saw, even if _result is replaced before they run.
                var result = _result;
                builder.OpenComponent<MudText>(76);
                builder.AddComponentParameter(77, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(78, "Class", "mb-2");
                builder.AddAttribute(79, "ChildContent", (RenderFragment)(b =>
                {
                    // Count text: a TotalCount of 1 gives "1 menu", and 12 gives "12 menus".
                    b.AddContent(80, result.TotalCount);
                    b.AddContent(81, " menu");
                    b.AddContent(82, result.TotalCount == 1 ? "" : "s");
                }));
                builder.CloseComponent();

                // The top pager also offers the page size. Both pagers pass the chosen page index
                // straight to LoadAsync, which turns a negative index into 0.
                builder.OpenComponent<EntityPager>(83);
                builder.AddComponentParameter(84, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(85, "PageSize", _pageSize);
                builder.AddComponentParameter(86, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(87, "Disabled", _loading);
                builder.AddComponentParameter(88, "ShowPageSize", true);
                builder.AddComponentParameter(89, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(90, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                // The grid gets only the visible columns and the current sort, and it hands sort
                // changes to OnSortChanged. Row clicks and row actions are enabled only with write
                // rights.
                builder.OpenComponent<EntityGrid<Menu_Api>>(91);
                builder.AddComponentParameter(92, "Items", (IReadOnlyList<Menu_Api>)result.Items);
                builder.AddComponentParameter(93, "Columns", (IReadOnlyList<EntityColumn<Menu_Api>>)_visibleColumns);
                builder.AddComponentParameter(94, "Sort", _sort);
                builder.AddComponentParameter(95, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                builder.AddComponentParameter(96, "RowClick", EventCallback.Factory.Create<Menu_Api>(this, OpenEdit));
                builder.AddComponentParameter(97, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(98, "RowActions", _rowActions);
                builder.AddComponentParameter(99, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(100, "Virtualize", true);
                builder.CloseComponent();

                // The bottom pager pages the same way as the top one but has no page-size picker.
                builder.OpenComponent<EntityPager>(101);
                builder.AddComponentParameter(102, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(103, "PageSize", _pageSize);
                builder.AddComponentParameter(104, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(105, "Disabled", _loading);
                builder.AddComponentParameter(106, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>Search, the advanced toggle, reset, the column picker and the quick filters.</summary>
    private void BuildFilters(RenderTreeBuilder b)
    {
        // The top row holds the search box, the Advanced toggle with its filter-count badge,
        // Search, Reset and the column picker. The quick filters sit in the collapse below it.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(2, "style", "gap:12px;");

        b.OpenComponent<MudTextField<string>>(3);
        b.AddComponentParameter(4, "Label", "Search name");
        b.AddComponentParameter(5, "Margin", Margin.Dense);
        b.AddComponentParameter(6, "Class", "flex-grow-1");
        b.AddComponentParameter(7, "Style", "min-width:140px;");
        b.AddComponentParameter(8, "Value", _search);
        // Typing only stores the text. Search or any other reload sends it.
        b.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _search = v));
        b.CloseComponent();

        b.OpenComponent<MudBadge>(10);
        // The badge shows _activeFilterCount and hides at 0. Search text is not counted.
        b.AddComponentParameter(11, "Content", _activeFilterCount);
        b.AddComponentParameter(12, "Visible", _activeFilterCount > 0);
        b.AddComponentParameter(13, "Color", Color.Primary);
        b.AddComponentParameter(14, "Overlap", true);
        b.AddAttribute(15, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<MudButton>(16);
            badge.AddComponentParameter(17, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
            badge.AddComponentParameter(18, "Color", Color.Default);
            badge.AddComponentParameter(19, "StartIcon", Icons.Material.Filled.Tune);
            badge.AddComponentParameter(20, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            // Flips the collapse without loading. The button's variant and arrow icon follow
            // _advanced.
            badge.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _advanced = !_advanced));
            badge.AddAttribute(22, "ChildContent", (RenderFragment)(t => t.AddContent(23, "Advanced")));
            badge.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<MudButton>(24);
        b.AddComponentParameter(25, "Variant", Variant.Filled);
        b.AddComponentParameter(26, "Color", Color.Primary);
        b.AddComponentParameter(27, "StartIcon", Icons.Material.Filled.Search);
        // Search starts at page 0, so a narrower result never opens past its last page.
        b.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(29, "Disabled", _loading);
        b.AddAttribute(30, "ChildContent", (RenderFragment)(t => t.AddContent(31, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(32);
        b.AddComponentParameter(33, "Variant", Variant.Text);
        b.AddComponentParameter(34, "StartIcon", Icons.Material.Filled.Clear);
        // ResetFilters clears the search and quick filters, then reloads page 0.
        b.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
        b.AddComponentParameter(36, "Disabled", _loading);
        b.AddAttribute(37, "ChildContent", (RenderFragment)(t => t.AddContent(38, "Reset")));
        b.CloseComponent();

        // The picker gets every column and the shared layout instance. On a change it calls
        // OnColumnsChanged, which saves and rebuilds.
        b.OpenComponent<ColumnPickerButton<Menu_Api>>(39);
        b.AddComponentParameter(40, "Columns", (IReadOnlyList<EntityColumn<Menu_Api>>)_allColumns);
        b.AddComponentParameter(41, "Layout", _layout);
        b.AddComponentParameter(42, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        b.CloseComponent();

        b.CloseElement();

        b.OpenComponent<MudCollapse>(43);
        b.AddComponentParameter(44, "Expanded", _advanced);
        b.AddAttribute(45, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenElement(46, "div");
            c.AddAttribute(47, "class", "mt-4");
            c.OpenElement(48, "div");
            c.AddAttribute(49, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\r\n                                gap:8px 16px; align-items:start;");

            c.OpenComponent<MudSelect<bool>>(50);
            c.AddComponentParameter(51, "Label", "Status");
            c.AddComponentParameter(52, "Dense", true);
            c.AddComponentParameter(53, "Margin", Margin.Dense);
            // Status maps true to "Active and inactive" and false to "Active only". A change here
            // waits for the next Search or other reload.
            c.AddComponentParameter(54, "Value", _includeInactive);
            c.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _includeInactive = v));
            c.AddAttribute(56, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<MudSelectItem<bool>>(57);
                items.AddComponentParameter(58, "Value", true);
                items.AddAttribute(59, "ChildContent", (RenderFragment)(t => t.AddContent(60, "Active and inactive")));
                items.CloseComponent();
                items.OpenComponent<MudSelectItem<bool>>(61);
                items.AddComponentParameter(62, "Value", false);
                items.AddAttribute(63, "ChildContent", (RenderFragment)(t => t.AddContent(64, "Active only")));
                items.CloseComponent();
            }));
            c.CloseComponent();

            // The Screen and Type selects appear only in Expert mode, the only mode in which
            // LoadAsync sends their values.
            if (_expert)
            {
                c.OpenComponent<MudSelect<int?>>(65);
                c.AddComponentParameter(66, "Label", "Screen");
                c.AddComponentParameter(67, "Dense", true);
                c.AddComponentParameter(68, "Margin", Margin.Dense);
                c.AddComponentParameter(69, "Clearable", true);
                c.AddComponentParameter(70, "Value", _screenFilter);
                c.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _screenFilter = v));
                c.AddAttribute(72, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<MudSelectItem<int?>>(73);
                    // The null item means no filter, the same as clearing the field.
                    items.AddComponentParameter(74, "Value", (int?)null);
                    items.AddAttribute(75, "ChildContent", (RenderFragment)(t => t.AddContent(76, "All screens")));
                    items.CloseComponent();
                    // Adds one item per CtrlModes entry, with the numeric screen as its value. The
                    // foreach variable is fresh on each pass, so each label lambda keeps its own
                    // option.
                    foreach (var o in CtrlModes)
                    {
                        items.OpenComponent<MudSelectItem<int?>>(77);
                        items.AddComponentParameter(78, "Value", (int?)o.Value);
                        items.AddAttribute(79, "ChildContent", (RenderFragment)(t => t.AddContent(80, o.Label)));
                        items.CloseComponent();
                    }
                }));
                c.CloseComponent();

                c.OpenComponent<MudSelect<int?>>(81);
                c.AddComponentParameter(82, "Label", "Type");
                c.AddComponentParameter(83, "Dense", true);
                c.AddComponentParameter(84, "Margin", Margin.Dense);
                c.AddComponentParameter(85, "Clearable", true);
                c.AddComponentParameter(86, "Value", _typeFilter);
                c.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => _typeFilter = v));
                c.AddAttribute(88, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<MudSelectItem<int?>>(89);
                    items.AddComponentParameter(90, "Value", (int?)null);
                    items.AddAttribute(91, "ChildContent", (RenderFragment)(t => t.AddContent(92, "All types")));
                    items.CloseComponent();
                    // Adds one item per Types entry, with the numeric type as its value, built the
                    // same way as the screen items.
                    foreach (var o in Types)
                    {
                        items.OpenComponent<MudSelectItem<int?>>(93);
                        items.AddComponentParameter(94, "Value", (int?)o.Value);
                        items.AddAttribute(95, "ChildContent", (RenderFragment)(t => t.AddContent(96, o.Label)));
                        items.CloseComponent();
                    }
                }));
                c.CloseComponent();
            }

            c.CloseElement();
            c.CloseElement();
        }));
        b.CloseComponent();
    }

    /// <summary>How many quick filters are set — for the badge on the advanced toggle.</summary>
    private int _activeFilterCount =>
        (!_includeInactive ? 1 : 0) +
        (_expert && _screenFilter is not null ? 1 : 0) +
        (_expert && _typeFilter is not null ? 1 : 0);

    /// <summary>Clears every quick filter and reloads the first page.</summary>
    private Task ResetFilters()
    {
        // Search, status and both expert filters go back to their start values. Expert mode, sort,
        // page size and the advanced panel are left as they are. Page 0 then loads.
        _search = null;
        _includeInactive = true;
        _screenFilter = null;
        _typeFilter = null;
        return LoadAsync(0);
    }

    /// <summary>Recomputes the visible columns after <see cref="_layout"/> changes.</summary>
    private void RebuildColumns()
    {
        // AllColumns builds a new list on each call. Each column's key and DefaultVisible go to
        // the layout, which decides visibility, and Where keeps the AllColumns order.
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>Every column this screen can show, with its default visibility.</summary>
    private static List<EntityColumn<Menu_Api>> AllColumns() => new()
    {
        EntityColumn<Menu_Api>.Custom("name", "Name",
            (Menu_Api m) => b =>
            {
                // Name cell: the menu name, or a dash when the name is empty or blank, followed by
                // a DEFAULT chip on the default menu.
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "d-flex align-center");
                b.AddAttribute(2, "style", "gap:6px;");
                b.OpenElement(3, "span");
                b.AddContent(4, string.IsNullOrWhiteSpace(m.menu_name) ? "—" : m.menu_name);
                b.CloseElement();
                if (m.menu_is_default)
                {
                    // Compact — it sits next to the menu name.
                    b.OpenComponent<MudChip<string>>(5);
                    b.AddComponentParameter(6, "Size", (Size?)Size.Small);
                    b.AddComponentParameter(7, "Color", (Color?)Color.Primary);
                    b.AddComponentParameter(8, "Variant", (Variant?)Variant.Filled);
                    b.AddComponentParameter(9, "Class", "ma-0");
                    // The chip's title names the screen and type the menu is the default for,
                    // built from their names, as in "The default Order · Items Middle menu".
                    b.AddAttribute(10, "title", $"The default {m.menu_ctrlmode_name} · {m.menu_type_name} menu");
                    b.AddAttribute(11, "ChildContent", (RenderFragment)(t => t.AddContent(12, "DEFAULT")));
                    b.CloseComponent();
                }
                b.CloseElement();
            },
            sortField: "menu_name", defaultVisible: true),
        // The raw type/screen ids are jargon — the names say what they are.
        EntityColumn<Menu_Api>.Text("screen", "Screen", (Menu_Api m) => m.menu_ctrlmode_name,
            sortField: "menu_ctrlmode"),
        EntityColumn<Menu_Api>.Text("type", "Type", (Menu_Api m) => m.menu_type_name,
            sortField: "menu_type"),
        EntityColumn<Menu_Api>.Int("categorycount", "Categories", (Menu_Api m) => m.menu_category_count),
        // The categories themselves — a wide scrolling column.
        EntityColumn<Menu_Api>.Text("categories", "Category names",
            (Menu_Api m) => m.menu_categories_summary),
        EntityColumn<Menu_Api>.Bool("active", "Active", (Menu_Api m) => m.menu_is_active, sortField: "menu_is_active"),
        EntityColumn<Menu_Api>.Text("descr", "Description", (Menu_Api m) => m.menu_descr),
        // The security profile's name, not the raw id.
        EntityColumn<Menu_Api>.Text("secprofile", "Security profile",
            (Menu_Api m) => m.menu_secprofile_name),
        EntityColumn<Menu_Api>.Int("weight", "Weight", (Menu_Api m) => m.menu_display_weight),
    };

    /// <summary>The edit, duplicate, default and delete buttons of a row.</summary>
    private RenderFragment<Menu_Api> _rowActions => menu => b =>
    {
        // Each row gets Edit, Duplicate, the default star (only for users with support-settings
        // access) and Delete, all disabled while _loading is set. The property returns a new
        // fragment each time it is read, so the loading flag and the session are read at render
        // time.
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
        b.AddComponentParameter(2, "Size", Size.Small);
        b.AddComponentParameter(3, "Color", Color.Primary);
        b.AddAttribute(4, "aria-label", "Edit");
        // Edit goes to the same editor route as a row click.
        b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(menu)));
        b.AddComponentParameter(6, "Disabled", _loading);
        b.CloseComponent();

        // Duplicate — create a copy, then open it.
        b.OpenComponent<MudTooltip>(7);
        b.AddComponentParameter(8, "Text", "Duplicate");
        b.AddAttribute(9, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenComponent<MudIconButton>(10);
            t.AddComponentParameter(11, "Icon", Icons.Material.Filled.ContentCopy);
            t.AddComponentParameter(12, "Size", Size.Small);
            t.AddComponentParameter(13, "Color", Color.Primary);
            t.AddAttribute(14, "aria-label", "Duplicate");
            t.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateMenu(menu)));
            t.AddComponentParameter(16, "Disabled", _loading);
            t.CloseComponent();
        }));
        b.CloseComponent();

        // Default / Cancel default — support and above only.
        if (Session.CanAccessSupportSettings)
        {
            // The label serves as both the tooltip and the aria-label. The star is filled when the
            // row is already the default.
            var label = menu.menu_is_default ? "Cancel default" : "Set default";
            b.OpenComponent<MudTooltip>(17);
            b.AddComponentParameter(18, "Text", label);
            b.AddAttribute(19, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenComponent<MudIconButton>(20);
                t.AddComponentParameter(21, "Icon", menu.menu_is_default ? Icons.Material.Filled.Star : Icons.Material.Filled.StarBorder);
                t.AddComponentParameter(22, "Size", Size.Small);
                t.AddComponentParameter(23, "Color", Color.Warning);
                t.AddAttribute(24, "aria-label", label);
                t.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDefault(menu)));
                t.AddComponentParameter(26, "Disabled", _loading);
                t.CloseComponent();
            }));
            b.CloseComponent();
        }

        b.OpenComponent<MudIconButton>(27);
        b.AddComponentParameter(28, "Icon", Icons.Material.Filled.Delete);
        b.AddComponentParameter(29, "Size", Size.Small);
        b.AddComponentParameter(30, "Color", Color.Error);
        b.AddAttribute(31, "aria-label", "Delete");
        b.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMenu(menu)));
        b.AddComponentParameter(33, "Disabled", _loading);
        b.CloseComponent();
    };

    /// <summary>A new sort reloads the first page.</summary>
    private Task OnSortChanged(GridSort sort)
    {
        // Any sort change goes back to page 0, because the old page index would point at different
        // rows under the new order.
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>The picker changed — rebuild and remember.</summary>
    private void OnColumnsChanged()
    {
        // Saves the layout first, then rebuilds the columns. Neither step reloads data, because
        // column visibility is applied in the browser.
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }


    protected override async Task OnInitializedAsync()
    {
        // With no site selected, the page leaves for the site picker and returns before reading
        // permissions or loading.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // Read only once here, so a later change to the session's permission is not seen until the
        // page is created again.
        _isSupport = Session.CanAccessMenuExpert;
        // The layout must load before RebuildColumns, because visibility depends on it.
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);

    }

    /// <summary>Toggles the support-only "Expert" mode and reloads the first page.</summary>
    private Task OnExpertChanged(bool v)
    {
        // Reloads page 0 because the basic and expert scopes return different sets of menus.
        // Screen and type filters left from earlier take effect again when Expert is switched back
        // on.
        _expert = v;
        return LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // With no token, no request is made. The result and error are cleared so the body shows
        // the sign-in prompt.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true;
            _result = null;
            _error = null;
            return;
        }
        _needsLogin = false;
        _loading = true;
        _error = null;
        // Renders once before the await so the spinner shows while the request runs.
        StateHasChanged();

        // The request reflects the current fields. A page index of -1, for example, is sent as 0,
        // and in basic mode both filters are sent as null.
        var result = await Api.GetMenusAsync(new MenuListRequest_Api
        {
            Search = _search,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = _includeInactive,
            // The expert mode lifts the screen scope and adds a screen and a type filter.
            menu_basic_only = !_expert,
            menu_ctrlmode_filter = _expert ? _screenFilter : null,
            menu_type_filter = _expert ? _typeFilter : null,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc
        });

        // On failure the previous _result is kept, but the error alert is drawn in its place. When
        // the server gives no error text, a default message is used.
        if (result.Success && result.Value is not null)
            _result = result.Value;
        else
            _error = result.Error ?? "Couldn't load menus.";

        // Clearing the flag and rendering again brings back the list or the error.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the current page, or page 0 when nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    private Task OnPageSizeChanged(int size)
    {
        // Goes back to page 0 because the old index may lie past the last page at the new size.
        // With 45 menus, page index 2 at size 20 shows rows 41–45, but at size 50 only index 0
        // exists.
        _pageSize = size;
        return LoadAsync(0);
    }



    /// <summary>New menu — a dialog for the names and screen, then the editor.</summary>
    private async Task OpenCreate()
    {
        // The create dialog gets BasicOnly whenever Expert is off. It must return a Menu_Api; a
        // cancel, a null result or any other data ends the method without a call.
        var parameters = new DialogParameters<MenuCreateDialog> { { x => x.BasicOnly, !_expert } };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
        var dialog = await Dialog.ShowAsync<MenuCreateDialog>("New menu", parameters, options);
        var dialogResult = await dialog.Result;
        if (dialogResult is null || dialogResult.Canceled || dialogResult.Data is not Menu_Api created) return;

        // On success the page opens the new menu's editor instead of reloading the list. On
        // failure it shows the server's error or a fallback message.
        var result = await Api.CreateMenuAsync(created);
        if (result.Success && result.Value?.Item is { } item)
        {
            Snackbar.Add("Menu created.", Severity.Success);
            Nav.NavigateTo($"backoffice/menus/{item.menu_id}");
        }
        else
        {
            Snackbar.Add(result.Error ?? "Couldn't create the menu.", Severity.Error);
        }
    }

    /// <summary>
    /// Opens the editor route for the clicked menu's id.
    /// </summary>
    private void OpenEdit(Menu_Api m) => Nav.NavigateTo($"backoffice/menus/{m.menu_id}");

    /// <summary>Duplicate — copies a menu (fetched whole) into a new menu.</summary>
    private async Task DuplicateMenu(Menu_Api m)
    {
        // _loading disables the row buttons during the two calls. The finally block clears it on
        // every exit, including the early return after a failed fetch.
        _loading = true;
        try
        {
            // Fetches the menu's detail item and builds the copy from it with
            // MenuEditorShared.CopyOfMenu, rather than from the grid row.
            var detail = await Api.GetMenuDetailAsync(m.menu_id);
            var menu = detail.Value?.Item;
            if (!detail.Success || menu is null)
            {
                Snackbar.Add(detail.Error ?? "Couldn't load the menu to copy.", Severity.Error);
                return;
            }

            var created = await Api.CreateMenuAsync(MenuEditorShared.CopyOfMenu(menu));
            if (created.Success && created.Value?.Item is { } copy)
            {
                Snackbar.Add($"Duplicated as \"{copy.menu_name}\".", Severity.Success);
                // On success the page goes straight to the copy's editor, naming the copy in the
                // snackbar.
                Nav.NavigateTo($"backoffice/menus/{copy.menu_id}");
            }
            else
            {
                Snackbar.Add(created.Error ?? "Couldn't duplicate the menu.", Severity.Error);
            }
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The star: makes a menu the default of its screen and type, or cancels
    /// that. When a default is set, the dialog names the menu on this page
    /// that held the spot before.
    /// </summary>
    private async Task ToggleDefault(Menu_Api m)
    {
        // Blank names become "this menu". The scope joins the screen and type names, as in "Order
        // · Items Middle".
        var name = string.IsNullOrWhiteSpace(m.menu_name) ? "this menu" : $"\"{m.menu_name}\"";
        var scope = $"{m.menu_ctrlmode_name} · {m.menu_type_name}";
        var currentlyDefault = m.menu_is_default;

        string message;
        if (currentlyDefault)
        {
            message = $"{name} is the default {scope} menu. Cancel it? The tills then have no default menu for this screen.";
        }
        else
        {
            var inactiveNote = m.menu_is_active ? "" : $"{name} is not active. ";
            // Searches only the loaded page for a default with the same screen and type. A default
            // on another page is not named in the message.
            var replaced = _result?.Items?.FirstOrDefault(o =>
                o.menu_is_default && o.menu_ctrlmode == m.menu_ctrlmode && o.menu_type == m.menu_type);
            var replacedNote = replaced is null ? "" : $" It replaces \"{replaced.menu_name}\".";
            message = inactiveNote + $"Make {name} the default {scope} menu?" + replacedNote;
        }

        var ok = await Dialog.ShowMessageBoxAsync(
            currentlyDefault ? "Cancel default" : "Set default", message,
            yesText: currentlyDefault ? "Cancel default" : "Set default", cancelText: "Keep as is");
        // Comparing with true covers both the "Keep as is" answer and a box dismissed without an
        // answer.
        if (ok != true) return;

        // Sends the menu id together with its current default state.
        var result = await Api.SetDefaultMenuAsync(m.menu_id, currentlyDefault);
        if (result.Success)
        {
            Snackbar.Add(currentlyDefault ? "Default menu cancelled." : "Default menu changed.", Severity.Success);
            // Reloads the current page so the star and the DEFAULT chip update on this row and on
            // any menu it replaced.
            await ReloadAsync();
        }
        else
        {
            Snackbar.Add(result.Error ?? "Couldn't change the default menu.", Severity.Error);
        }
    }

    private async Task DeleteMenu(Menu_Api m)
    {
        // Blank names become "this menu", as in ToggleDefault.
        var name = string.IsNullOrWhiteSpace(m.menu_name) ? "this menu" : $"\"{m.menu_name}\"";
        var ok = await Dialog.ShowMessageBoxAsync(
            "Delete menu",
            $"Delete {name} and all its categories and buttons? This can't be undone.",
            yesText: "Delete", cancelText: "Cancel");
        if (ok != true) return;

        var result = await Api.DeleteMenuAsync(m.menu_id);
        if (result.Success)
        {
            Snackbar.Add("Menu deleted.", Severity.Success);
            // If the deleted menu was the only row on a page after the first, the previous page
            // loads instead. With PageIndex 3 and one item, page 2 loads. Otherwise the current
            // page reloads.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            Snackbar.Add(result.Error ?? "Couldn't delete the menu.", Severity.Error);
        }
    }
}
