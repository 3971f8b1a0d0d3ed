/*
 * Renders the back-office page that lists price levels in a paged, sortable grid with a search
 * box, an active/inactive filter, a column picker, and per-row edit and move buttons. On init it
 * sends the user to site selection when no site is chosen; otherwise it loads the saved column
 * layout, seeds the search from the q query value and loads page 0. Search, sort, page, page-size,
 * reset and retry actions all go through LoadAsync, which builds one list request from the current
 * filter fields and stores the returned page in _result. Moving a row swaps it locally, sends the
 * whole id order to the reorder endpoint and reloads. The create and edit dialogs reload the
 * current page when they close without cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Price level management. <c>pricelevel_display_weight</c> is the till's
/// tab order and is reorderable in place.
/// </summary>
[Route("/backoffice/pricelevels")]
[Layout(typeof(Layout.LoginLayout))]
public class PriceLevels : ComponentBase
{
    /// <summary>
    /// Layouts loads and saves the column layout under GridId. Session supplies the CanWrite and
    /// CanAccessFloorDesigner flags that gate the New button, the filters, row clicks and row
    /// actions.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Api carries the site selection and bearer token checked before loading, plus the list and
    /// reorder calls used below.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Bound from the q query string value and read only in OnInitializedAsync, where a non-blank
    /// value seeds _search.
    /// </summary>
    [SupplyParameterFromQuery(Name = "q")]
    public string? SearchQuery { get; set; }

    /// <summary>
    /// Text bound to the search field; it reaches the server only when LoadAsync builds a request.
    /// </summary>
    private string? _search;
    /// <summary>
    /// Rows per page sent with each request; changed only by OnPageSizeChanged.
    /// </summary>
    private int _pageSize = 100;
    /// <summary>
    /// True means the Status select is on Active and inactive. False means Active only, which the
    /// badge counts as one filter and which blocks reordering after the next load.
    /// </summary>
    private bool _includeInactive = true;
    // True when the loaded list was filtered by search text or the active-only choice.
    private bool _loadedFiltered;
    /// <summary>
    /// Defaults to display weight ascending, the only sort under which CanReorder allows moving
    /// rows.
    /// </summary>
    private GridSort _sort = new("pricelevel_display_weight", false);
    /// <summary>
    /// Toggles the collapse that holds the Status select and sets the Advanced button's variant and
    /// arrow.
    /// </summary>
    private bool _advanced;
    /// <summary>
    /// True while a load runs. It swaps the grid for a spinner and disables New, Search, Reset, the
    /// pagers and the row buttons.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set when LoadAsync finds no bearer token. It hides the New button and the filters and shows
    /// the sign-in prompt.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Message from the last failed load. It is cleared when a load starts or when a login is
    /// needed.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Column visibility settings for this grid. They are replaced on init by the stored layout and
    /// passed to the column picker.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// The full column set. _visibleColumns holds the subset the grid shows; RebuildColumns
    /// recomputes both.
    /// </summary>
    private List<EntityColumn<PriceLevel_Api>> _allColumns = new();
    private List<EntityColumn<PriceLevel_Api>> _visibleColumns = new();
    /// <summary>
    /// The last successfully loaded page: null until the first load succeeds, and cleared when a
    /// login is needed.
    /// </summary>
    private PagedResult_Api<PriceLevel_Api>? _result;

    /// <summary>
    /// Key under which the column layout is loaded and saved.
    /// </summary>
    private const string GridId = "pricelevels";

    /// <summary>
    /// The body renders in a fixed priority: the spinner while loading, then the error alert, then
    /// the sign-in prompt, then the permission warning, then the empty notice or the grid. A failed
    /// load keeps the older _result, but the error branch still wins.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Price Levels")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddAttribute(6, "Items", Crumbs.PriceLevels());
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(10);
        builder.AddAttribute(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(12);
        builder.AddAttribute(13, "Typo", Typo.h6);
        builder.AddAttribute(14, "Class", "flex-grow-1");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(heading => heading.AddContent(16, "Price Levels")));
        builder.CloseComponent();
        // New needs both write access and floor designer access, while the filter panel below
        // needs only floor designer access.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessFloorDesigner)
        {
            builder.OpenComponent<MudButton>(17);
            builder.AddAttribute(18, "Variant", Variant.Filled);
            builder.AddAttribute(19, "Color", Color.Primary);
            builder.AddAttribute(20, "Size", Size.Small);
            builder.AddAttribute(21, "StartIcon", Icons.Material.Filled.Add);
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddAttribute(23, "Disabled", _loading);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(label => label.AddContent(25, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (!_needsLogin && Session.CanAccessFloorDesigner)
        {
            builder.OpenComponent<MudPaper>(26);
            builder.AddAttribute(27, "Class", "pa-4 mb-3");
            builder.AddAttribute(28, "Elevation", 1);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)BuildFilters);
            builder.CloseComponent();
        }

        if (_loading)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(32);
            builder.AddAttribute(33, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(34);
            builder.AddAttribute(35, "Class", "mt-2");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(text => text.AddContent(37, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(38);
            builder.AddAttribute(39, "Error", _error);
            // Retry reloads from page 0, not from the page that failed.
            builder.AddAttribute(40, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(41);
            builder.AddAttribute(42, "Severity", Severity.Info);
            builder.AddAttribute(43, "Variant", Variant.Outlined);
            builder.AddAttribute(44, "Class", "mb-3");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(47);
            builder.AddAttribute(48, "Variant", Variant.Filled);
            builder.AddAttribute(49, "Color", Color.Primary);
            builder.AddAttribute(50, "StartIcon", Icons.Material.Filled.Login);
            builder.AddAttribute(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Returns here after login by escaping the current base-relative path, query
                // included, into returnUrl. For example, backoffice/pricelevels?q=bar becomes
                // backoffice%2Fpricelevels%3Fq%3Dbar.
                Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
            }));
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(label => label.AddContent(53, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessFloorDesigner)
        {
            builder.OpenComponent<MudAlert>(54);
            builder.AddAttribute(55, "Severity", Severity.Warning);
            builder.AddAttribute(56, "Variant", Variant.Outlined);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            // A null Items list is treated the same as an empty page.
            if (_result.Items is null || _result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(59);
                builder.AddAttribute(60, "Severity", Severity.Info);
                builder.AddAttribute(61, "Variant", Variant.Outlined);
                builder.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, "No price levels found.")));
                builder.CloseComponent();
            }
            else
            {
                BuildGrid(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the filter row (search text, Advanced toggle with its badge, Search, Reset and the
    /// column picker), followed by a collapse holding the Status select. Sequence numbers restart
    /// at 0 because this runs as its own render fragment inside the paper.
    /// </summary>
    private void BuildFilters(RenderTreeBuilder panel)
    {
        panel.OpenElement(0, "div");
        panel.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        panel.AddAttribute(2, "style", "gap:12px;");

        panel.OpenComponent<MudTextField<string>>(3);
        panel.AddAttribute(4, "Label", "Search name");
        panel.AddAttribute(5, "Margin", Margin.Dense);
        panel.AddAttribute(6, "Class", "flex-grow-1");
        panel.AddAttribute(7, "Style", "min-width:160px;");
        panel.AddAttribute(8, "Value", _search);
        // Typing only updates the field. The list is not reloaded until Search is pressed, so
        // CanReorder reads the filters of the last successful load.
        panel.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
        panel.CloseComponent();

        panel.OpenComponent<MudBadge>(10);
        // The badge counts only the Status filter, so search text never adds to it.
        panel.AddAttribute(11, "Content", (object)_activeFilterCount);
        panel.AddAttribute(12, "Visible", _activeFilterCount > 0);
        panel.AddAttribute(13, "Color", Color.Primary);
        panel.AddAttribute(14, "Overlap", true);
        panel.AddAttribute(15, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<MudButton>(16);
            badge.AddAttribute(17, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
            badge.AddAttribute(18, "Color", Color.Default);
            badge.AddAttribute(19, "StartIcon", Icons.Material.Filled.Tune);
            badge.AddAttribute(20, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            badge.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
            badge.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, "Advanced")));
            badge.CloseComponent();
        }));
        panel.CloseComponent();

        panel.OpenComponent<MudButton>(24);
        panel.AddAttribute(25, "Variant", Variant.Filled);
        panel.AddAttribute(26, "Color", Color.Primary);
        panel.AddAttribute(27, "StartIcon", Icons.Material.Filled.Search);
        // Search always restarts at page 0 with the current text and status.
        panel.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        panel.AddAttribute(29, "Disabled", _loading);
        panel.AddAttribute(30, "ChildContent", (RenderFragment)(label => label.AddContent(31, "Search")));
        panel.CloseComponent();

        panel.OpenComponent<MudButton>(32);
        panel.AddAttribute(33, "Variant", Variant.Text);
        panel.AddAttribute(34, "StartIcon", Icons.Material.Filled.Clear);
        panel.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
        panel.AddAttribute(36, "Disabled", _loading);
        panel.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(38, "Reset")));
        panel.CloseComponent();

        // The picker receives the shared _layout object, and its Changed callback saves that
        // layout and rebuilds the visible columns.
        panel.OpenComponent<ColumnPickerButton<PriceLevel_Api>>(39);
        panel.AddAttribute(40, "Columns", _allColumns);
        panel.AddAttribute(41, "Layout", _layout);
        panel.AddAttribute(42, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        panel.CloseComponent();

        panel.CloseElement();

        panel.OpenComponent<MudCollapse>(43);
        panel.AddAttribute(44, "Expanded", _advanced);
        panel.AddAttribute(45, "ChildContent", (RenderFragment)(collapse =>
        {
            collapse.OpenElement(46, "div");
            collapse.AddAttribute(47, "class", "mt-4");
            collapse.OpenElement(48, "div");
            collapse.AddAttribute(49, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr)); gap:8px 16px; align-items:start;");

            collapse.OpenComponent<MudSelect<bool>>(50);
            collapse.AddAttribute(51, "Label", "Status");
            collapse.AddAttribute(52, "Dense", true);
            collapse.AddAttribute(53, "Margin", Margin.Dense);
            collapse.AddAttribute(54, "Value", _includeInactive);
            // Like the search text, a status choice takes effect only on the next load.
            collapse.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _includeInactive = value));
            collapse.AddAttribute(56, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<MudSelectItem<bool>>(57);
                select.AddAttribute(58, "Value", true);
                select.AddAttribute(59, "ChildContent", (RenderFragment)(item => item.AddContent(60, "Active and inactive")));
                select.CloseComponent();

                select.OpenComponent<MudSelectItem<bool>>(61);
                select.AddAttribute(62, "Value", false);
                select.AddAttribute(63, "ChildContent", (RenderFragment)(item => item.AddContent(64, "Active only")));
                select.CloseComponent();
            }));
            collapse.CloseComponent();

            collapse.CloseElement();
            collapse.CloseElement();
        }));
        panel.CloseComponent();
    }

    /// <summary>
    /// Draws the total count, the tab-order hint, a top pager with a page size choice, the grid,
    /// and a bottom pager without one. It is only called when _result has at least one item, which
    /// is why _result is dereferenced with !.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", Typo.subtitle2);
        builder.AddAttribute(2, "Class", "mb-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text =>
        {
            // The count covers all pages and picks the plural from it: 1 gives "1 price level", 12
            // gives "12 price levels".
            text.AddContent(4, _result!.TotalCount);
            text.AddContent(5, " price level");
            text.AddContent(6, _result.TotalCount == 1 ? "" : "s");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(7);
        builder.AddAttribute(8, "Typo", Typo.caption);
        builder.AddAttribute(9, "Class", "mb-2 d-block");
        builder.AddAttribute(10, "Style", "opacity:.75;");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
            text.AddContent(12, "This order is the till's price-level tab order. Move a level up or down to move its tab.")));
        builder.CloseComponent();

        builder.OpenComponent<EntityPager>(13);
        builder.AddAttribute(14, "PageIndex", _result!.PageIndex);
        builder.AddAttribute(15, "PageSize", _pageSize);
        builder.AddAttribute(16, "TotalCount", _result.TotalCount);
        builder.AddAttribute(17, "Disabled", _loading);
        builder.AddAttribute(18, "ShowPageSize", true);
        // Both pagers pass the chosen page index to LoadAsync, which sends a negative index as 0.
        builder.AddAttribute(19, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.AddAttribute(20, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
        builder.CloseComponent();

        builder.OpenComponent<EntityGrid<PriceLevel_Api>>(21);
        builder.AddAttribute(22, "Items", _result.Items);
        builder.AddAttribute(23, "Columns", _visibleColumns);
        builder.AddAttribute(24, "Sort", _sort);
        builder.AddAttribute(25, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
        // Row clicks open the edit dialog only with write access, and the row action buttons are
        // shown under the same condition.
        builder.AddAttribute(26, "RowClick", EventCallback.Factory.Create<PriceLevel_Api>(this, OpenEdit));
        builder.AddAttribute(27, "RowClickEnabled", Session.CanWrite);
        builder.AddAttribute(28, "RowActions", _rowActions);
        builder.AddAttribute(29, "ShowRowActions", Session.CanWrite);
        builder.AddAttribute(30, "Virtualize", true);
        builder.CloseComponent();

        builder.OpenComponent<EntityPager>(31);
        builder.AddAttribute(32, "PageIndex", _result.PageIndex);
        builder.AddAttribute(33, "PageSize", _pageSize);
        builder.AddAttribute(34, "TotalCount", _result.TotalCount);
        builder.AddAttribute(35, "Disabled", _loading);
        builder.AddAttribute(36, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
        builder.CloseComponent();
    }

    /// <summary>Orderable only with no active search/filter.</summary>
    private bool CanReorder =>
        Session.CanWrite && _result?.Items is not null
        && !_loadedFiltered
        && _result.TotalCount == _result.Items.Count
        && _sort.Field == "pricelevel_display_weight" && !_sort.Desc;

    /// <summary>
    /// Swaps the row at index with its neighbour (delta -1 or 1) in the loaded list and renders the
    /// new order, then sends the ids of every loaded row in their new order. CanReorder requires
    /// TotalCount to equal the loaded item count, so that list covers all price levels. Example:
    /// ids [7, 3, 9] with Move(2, -1) sends [7, 9, 3].
    /// </summary>
    private async Task Move(int index, int delta)
    {
        var items = _result?.Items;
        if (items is null) return;
        var to = index + delta;
        // An out-of-range source or target is ignored. For example, moving the first row up gives
        // to = -1 and returns without a call.
        if (index < 0 || to < 0 || index >= items.Count || to >= items.Count) return;

        (items[index], items[to]) = (items[to], items[index]);
        // Re-rendering before the await shows the swap while the request is in flight.
        StateHasChanged();

        var r = await Api.ReorderPriceLevelsAsync(items.Select(x => x.pricelevel_id).ToList());
        // A failure is either an unsuccessful call or a returned value flagged as an error. The
        // message prefers the returned message, then the call's error, then a fixed text.
        if (!r.Success || (r.Value is not null && r.Value.IsError))
            Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't reorder price levels.", Severity.Error);
        // Reloads whether or not the call succeeded, so the grid ends up showing the order the
        // server returns.
        await ReloadAsync();
    }

    /// <summary>
    /// 1 only when the Status select is on Active only; otherwise 0.
    /// </summary>
    private int _activeFilterCount => _includeInactive ? 0 : 1;

    /// <summary>
    /// Puts search and status back to their defaults and loads page 0. Sort, page size and column
    /// choices are left as they are.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _includeInactive = true;
        return LoadAsync(0);
    }

    /// <summary>
    /// Each column's visibility comes from the layout's setting for its key, falling back to the
    /// column's DefaultVisible when the layout has none.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// Builds a fresh column list on each call. Charge and discount amounts show null unless their
    /// matching flag is set, and FOC maps a nullable bool to Yes, No or null.
    /// </summary>
    private static List<EntityColumn<PriceLevel_Api>> AllColumns() => new()
    {
        EntityColumn<PriceLevel_Api>.Custom("name", "Name",
            (PriceLevel_Api p) => b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "d-flex align-center");
                b.AddAttribute(2, "style", "gap:6px;");
                // The colour swatch is drawn only when the level has a back colour.
                if (p.pricelevel_backcolor is { } argb)
                {
                    b.OpenElement(3, "span");
                    // SwatchStyle masks off the alpha byte and pads to six hex digits. For
                    // example, 0xFF336699 gives background:#336699 and 0x0A gives #00000A, so the
                    // swatch ignores transparency.
                    b.AddAttribute(4, "style", SwatchStyle(argb));
                    b.CloseElement();
                }
                b.OpenElement(5, "span");
                // A blank or whitespace name shows a dash.
                b.AddContent(6, string.IsNullOrWhiteSpace(p.pricelevel_name) ? "—" : p.pricelevel_name);
                b.CloseElement();
                b.CloseElement();
            }, "pricelevel_name", null, false, true, false, true, false, false),
        EntityColumn<PriceLevel_Api>.Text("type", "Type", p => p.pricelevel_type_name),
        EntityColumn<PriceLevel_Api>.Text("parent", "Parent level", p => p.pricelevel_parent_name),
        EntityColumn<PriceLevel_Api>.Text("descr", "Description", p => p.pricelevel_descr, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("asktable", "For table", p => p.pricelevel_ask_table, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("asktab", "For tab", p => p.pricelevel_ask_tab, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("askcustomer", "Select customer", p => p.pricelevel_ask_customer, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("custrequired", "Customer required", p => p.pricelevel_customer_required, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("custfees", "Customer fees", p => p.pricelevel_customer_fees, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("printguestcheck", "Header on guest check", p => p.pricelevel_print_guest_check, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("printsalesreceipt", "Header on sales receipt", p => p.pricelevel_print_sales_receipt, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("printkitchen", "Header on kitchen", p => p.pricelevel_print_kitchen, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("charge", "Service charge", p => p.pricelevel_is_charge, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("discount", "Auto discount", p => p.pricelevel_is_discount, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("tagclosetab", "Tag tab at close", p => p.pricelevel_asktag_close_tab, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("tagclosetable", "Tag table at close", p => p.pricelevel_asktag_close_table, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("tagstarttab", "Tag tab at start", p => p.pricelevel_asktag_start_tab, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("tagstarttable", "Tag table at start", p => p.pricelevel_asktag_start_table, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Num("commpct", "Commission %", p => p.pricelevel_comm_pct, format: "N2", defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Int("commprio", "Commission priority", p => p.pricelevel_comm_prio, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Text("secprofile", "Security profile", p => p.pricelevel_secprofile_name),
        EntityColumn<PriceLevel_Api>.Bool("loop", "Loop auto create", p => p.pricelevel_loop_autocreate, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Bool("active", "Active", p => p.pricelevel_is_active, defaultVisible: true),
        EntityColumn<PriceLevel_Api>.Int("weight", "Order", p => p.pricelevel_display_weight, sortField: "pricelevel_display_weight"),
        EntityColumn<PriceLevel_Api>.Bool("system", "System", p => p.pricelevel_is_system),
        EntityColumn<PriceLevel_Api>.Num("chargepct", "Charge %", p => p.pricelevel_is_charge ? p.pricelevel_charge_pct : null, format: "N2"),
        EntityColumn<PriceLevel_Api>.Num("chargefixed", "Charge fixed", p => p.pricelevel_is_charge ? p.pricelevel_charge_fixed : null, format: "N2"),
        EntityColumn<PriceLevel_Api>.Num("discountpct", "Discount %", p => p.pricelevel_is_discount ? p.pricelevel_discount_pct : null, format: "N2"),
        EntityColumn<PriceLevel_Api>.Num("discountfixed", "Discount fixed", p => p.pricelevel_is_discount ? p.pricelevel_discount_fixed : null, format: "N2"),
        EntityColumn<PriceLevel_Api>.Text("foc", "FOC", p => p.pricelevel_foc is { } f ? (f ? "Yes" : "No") : (string?)null, null, false, false),
        EntityColumn<PriceLevel_Api>.Text("vipcard", "VIP card", p => p.pricelevel_vipcard, null, true, false),
    };

    /// <summary>
    /// Built once per row. The move up and move down buttons appear only while CanReorder holds;
    /// the edit button is always drawn.
    /// </summary>
    private RenderFragment<PriceLevel_Api> _rowActions => pricelevel => builder =>
    {
        if (CanReorder)
        {
            // The row's index is looked up in the loaded list at render time and captured by both
            // click handlers. An index of -1 (row not found) disables both move buttons.
            var idx = _result!.Items.IndexOf(pricelevel);
            builder.OpenComponent<MudIconButton>(0);
            builder.AddAttribute(1, "Icon", Icons.Material.Filled.KeyboardArrowUp);
            builder.AddAttribute(2, "Size", Size.Small);
            builder.AddAttribute(3, "aria-label", "Move up");
            // The first row (idx 0) cannot move up.
            builder.AddAttribute(4, "Disabled", _loading || idx <= 0);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Move(idx, -1)));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(6);
            builder.AddAttribute(7, "Icon", Icons.Material.Filled.KeyboardArrowDown);
            builder.AddAttribute(8, "Size", Size.Small);
            builder.AddAttribute(9, "aria-label", "Move down");
            // The last row cannot move down; with 5 rows, idx 4 is disabled.
            builder.AddAttribute(10, "Disabled", _loading || idx < 0 || idx == _result!.Items.Count - 1);
            builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Move(idx, 1)));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudIconButton>(12);
        builder.AddAttribute(13, "Icon", Icons.Material.Filled.Edit);
        builder.AddAttribute(14, "Size", Size.Small);
        builder.AddAttribute(15, "Color", Color.Primary);
        builder.AddAttribute(16, "aria-label", "Edit");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenEdit(pricelevel)));
        builder.AddAttribute(18, "Disabled", _loading);
        builder.CloseComponent();
    };

    /// <summary>
    /// A new sort restarts at page 0. Any sort other than display weight ascending also turns
    /// reordering off.
    /// </summary>
    private Task OnSortChanged(GridSort sort) { _sort = sort; return LoadAsync(0); }

    /// <summary>
    /// Persists the layout under GridId first, then recomputes which columns the grid shows.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    /// <summary>
    /// Without a selected site the page navigates to site selection and loads nothing, leaving the
    /// default layout and no result.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites", forceLoad: false); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        // A non-blank q value seeds the search box before the first load, so the first request is
        // already filtered by it.
        if (!string.IsNullOrWhiteSpace(SearchQuery)) _search = SearchQuery;
        await LoadAsync(0);
    }

    /// <summary>
    /// Loads one page using the current search, sort, page size and status. It stores the page in
    /// _result and records whether the load was filtered.
    /// </summary>
    private async Task LoadAsync(int pageIndex)
    {
        // Without a bearer token no request is sent. The result and error are cleared so the
        // sign-in prompt is the branch that renders.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true; _result = null; _error = null;
            return;
        }
        _needsLogin = false;

        _loading = true; _error = null;
        // Renders the spinner before the request is awaited.
        StateHasChanged();

        // A page index below 0 is sent as 0.
        var request = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = _includeInactive,
        };
        var r = await Api.GetPriceLevelsAsync(request);
        if (r.Success && r.Value is not null)
        {
            _result = r.Value;
            // Records the filters actually sent. For example, search "bar" or Active only marks
            // the list as filtered, and CanReorder stays false until an unfiltered load succeeds.
            _loadedFiltered = !string.IsNullOrWhiteSpace(request.Search) || !request.IncludeInactive;
        }
        else
            _error = r.Error ?? "Couldn't load price levels.";

        // Cleared after both success and failure, so the buttons re-enable either way.
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page currently shown, or page 0 when nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);
    /// <summary>
    /// A new page size restarts at page 0, so the page index is counted in the new size.
    /// </summary>
    private Task OnPageSizeChanged(int size) { _pageSize = size; return LoadAsync(0); }

    /// <summary>ARGB → a CSS swatch style.</summary>
    private static string SwatchStyle(int argb) =>
        $"display:inline-block;width:14px;height:14px;border-radius:3px;border:1px solid rgba(0,0,0,.2);background:#{(argb & 0xFFFFFF):X6};";

    /// <summary>
    /// Opens the dialog with no price level. A result that is not canceled counts as a successful
    /// create: it shows a message and reloads the current page. A null result is treated like a
    /// cancel.
    /// </summary>
    private async Task OpenCreate()
    {
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await Dialog.ShowAsync<Components.PriceLevelEditDialog>("New price level", options);
        var result = await dialog.Result;
        if (result is { Canceled: false })
        {
            Snackbar.Add("Price level created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(PriceLevel_Api pricelevel)
    {
        // Hands the clicked row object to the dialog as its PriceLevel parameter.
        var parameters = new DialogParameters<Components.PriceLevelEditDialog>
        {
            { x => x.PriceLevel, pricelevel },
        };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await Dialog.ShowAsync<Components.PriceLevelEditDialog>("Edit price level", parameters, options);
        var result = await dialog.Result;
        // As with create, only a non-canceled close shows the message and reloads the current
        // page.
        if (result is { Canceled: false })
        {
            Snackbar.Add("Price level saved.", Severity.Success);
            await ReloadAsync();
        }
    }
}
