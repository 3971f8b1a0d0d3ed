/*
 * Back-office page that lists discounts in a paged, sortable grid, with name search, an
 * active-only filter, user-chosen columns, and create, edit, delete and reorder actions. Every
 * data change goes through LoadAsync, which builds a list request from the filter, sort and
 * page-size fields, stores the returned page in _result and rebuilds the id-to-row map that the
 * reorder arrows use. BuildRenderTree reads those fields on each render and picks one body:
 * spinner, error, sign-in prompt, permission warning, empty notice or grid. Editing happens in
 * DiscountEditDialog, and after a confirmed dialog, a delete or a move the current page is
 * reloaded so the grid shows the server's state. Column choices are loaded from
 * GridColumnLayoutService under the "discounts" key and saved whenever the picker changes.
 */
using System.Net;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// The component is routed at /backoffice/discounts, uses the login layout, and builds its markup
/// in code through BuildRenderTree.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/discounts")]
public class Discounts : ComponentBase
{
    /// <summary>
    /// Api carries the bearer token and the site selection that OnInitializedAsync and LoadAsync
    /// check before any request. Session's CanWrite and CanAccessGratuity decide whether the New
    /// button, filter panel, row actions and row clicks are offered.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService Dialog { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    // --- State ---
    private string? _search;
    /// <summary>
    /// Sent with every request and changed only from the top pager's size selector. ResetFilters
    /// leaves it as it is.
    /// </summary>
    private int _pageSize = 50;
    /// <summary>
    /// True requests both active and inactive discounts. False is the "Active only" choice, which
    /// counts as the one active filter on the Advanced badge.
    /// </summary>
    private bool _includeInactive = true;
    /// <summary>
    /// Sorting by display weight in ascending order is also what lets the reorder arrows appear.
    /// </summary>
    private GridSort _sort = new("discount_display_weight");

    /// <summary>
    /// Expanded state of the Advanced panel that holds the status select. Toggling it never
    /// triggers a load.
    /// </summary>
    private bool _advanced;
    /// <summary>
    /// True while a request is in flight. It disables pagers, buttons and row actions, and
    /// BuildRenderTree shows only the spinner below the filter panel.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set when LoadAsync finds no bearer token. It hides New and the filter panel and shows the
    /// sign-in prompt instead.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Message from the last failed load, cleared at the start of each load. It takes priority over
    /// any earlier result still held.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Last successfully loaded page. A later failed load keeps it, and a missing token clears it.
    /// </summary>
    private PagedResult_Api<Discount_Api>? _result;

    /// <summary>
    /// Key under which the column layout is loaded and saved.
    /// </summary>
    private const string GridId = "discounts";

    /// <summary>
    /// Only the status filter is counted, not search text, so the badge shows 1 only when "Active
    /// only" is chosen.
    /// </summary>
    private int _activeFilterCount => _includeInactive ? 0 : 1;

    /// <summary>
    /// Restores search, status and sort to their defaults and reloads the first page. Page size and
    /// column layout are kept.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _includeInactive = true;
        _sort = new GridSort("discount_display_weight");
        return LoadAsync(0);
    }

    /// <summary>
    /// Lets the row action fragment, which receives only a discount, find that discount's position
    /// in _result.Items to decide whether it is first or last. It must be rebuilt after every
    /// change to Items, or the arrows would act on stale positions.
    /// </summary>
    private Dictionary<Guid, int> _rowIndex = new();
    /// <summary>
    /// True when the loaded result was filtered by search text or the active-only choice.
    /// </summary>
    private bool _loadedFiltered;
    /// <summary>
    /// Reordering sends the complete id list, so it is offered only when every discount is on
    /// screen in stored order: write access, no search text or active-only filter (typed or behind
    /// the loaded list), one page holding the whole total, and
    /// sort by display weight ascending. With 120 discounts and a page size of 50, TotalCount 120
    /// differs from Items.Count 50, so the arrows stay hidden.
    /// </summary>
    private bool CanReorder => Session.CanWrite && _result?.Items != null && string.IsNullOrWhiteSpace(_search) && !_loadedFiltered
                               && _result.TotalCount == _result.Items.Count
                               && _sort.Field == "discount_display_weight" && !_sort.Desc;

    /// <summary>
    /// Clearing first drops ids from the previous page. With no items the map stays empty, so every
    /// row looks up -1. Items [A, B, C] map A→0, B→1, C→2, and a repeated id would keep its later
    /// index.
    /// </summary>
    private void RebuildRowIndex()
    {
        _rowIndex.Clear();
        if (_result?.Items == null) return;
        for (var i = 0; i < _result.Items.Count; i++) _rowIndex[_result.Items[i].discount_id] = i;
    }


    /// <summary>
    /// Loaded in OnInitializedAsync. The column picker is given this same object, and
    /// OnColumnsChanged saves it.
    /// </summary>
    private ColumnLayout _layout = new();
    private List<EntityColumn<Discount_Api>> _allColumns = new();       // every column, in order
    private List<EntityColumn<Discount_Api>> _visibleColumns = new();   // the subset rendered

    /// <summary>
    /// Recreates every column definition and keeps those the layout reports as visible, passing
    /// each column's default visibility to the layout. The kept columns stay in AllColumns order.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// "0.##" shows up to two decimals without trailing zeros, so 12.50 shows as 12.5 and 10 as 10.
    /// "N2" always shows two decimals with group separators under the current culture, so 1234.5
    /// shows as 1,234.50 in en-US. Columns with defaultVisible false start hidden until chosen in
    /// the picker, and a blank name renders as a dash.
    /// </summary>
    private static List<EntityColumn<Discount_Api>> AllColumns() => new()
    {
        EntityColumn<Discount_Api>.Int("order", "Order", d => d.discount_display_weight, "discount_display_weight"),
        EntityColumn<Discount_Api>.Custom("name", "Name", d => (RenderFragment)(b => b.AddContent(0, string.IsNullOrWhiteSpace(d.discount_name) ? "—" : d.discount_name)), sortField: "discount_name"),
        EntityColumn<Discount_Api>.Text("type", "Type", d => d.discount_type_name),
        EntityColumn<Discount_Api>.Num("value", "Value", d => d.discount_value, format: "0.##"),
        EntityColumn<Discount_Api>.Num("min", "Min", d => d.discount_minvalue, format: "0.##"),
        EntityColumn<Discount_Api>.Num("max", "Max", d => d.discount_maxvalue, format: "0.##"),
        EntityColumn<Discount_Api>.Num("maxtotal", "Max total", d => d.discount_maxtotal, format: "N2"),
        EntityColumn<Discount_Api>.Bool("items", "Items", d => d.discount_is_items),
        EntityColumn<Discount_Api>.Bool("receipt", "Check", d => d.discount_is_receipt),
        EntityColumn<Discount_Api>.Bool("comment", "Ask comment", d => d.discount_is_comment),
        EntityColumn<Discount_Api>.Bool("printcomment", "Print comment", d => d.discount_is_print_comment),
        EntityColumn<Discount_Api>.Text("receiptname", "Receipt name", d => d.discount_receiptname, null, true, true, false),
        EntityColumn<Discount_Api>.Bool("printname", "Print name", d => d.discount_is_print_name),
        EntityColumn<Discount_Api>.Text("secprofile", "Security profile", d => d.discount_secprofile_name),
        EntityColumn<Discount_Api>.Bool("active", "Active", d => d.discount_is_active),
        EntityColumn<Discount_Api>.Text("descr", "Description", d => d.discount_descr, null, true, false, false),
        EntityColumn<Discount_Api>.Bool("askcustomer", "Ask customer", d => d.discount_is_ask_customer, defaultVisible: false),
        EntityColumn<Discount_Api>.Bool("customerrequired", "Customer required", d => d.discount_is_customer_required, defaultVisible: false),
        EntityColumn<Discount_Api>.Text("vipcard", "VIP card", d => d.discount_vipcard, null, true, false, false),
        EntityColumn<Discount_Api>.Bool("cardrequired", "Card required", d => d.discount_vipcard_required, defaultVisible: false),
    };

    /// <summary>
    /// The arrows render only while CanReorder holds. Edit and delete always render but are
    /// disabled during a load, and the grid receives this fragment together with ShowRowActions set
    /// to Session.CanWrite.
    /// </summary>
    private RenderFragment<Discount_Api> _rowActions => discount => b =>
    {
        if (CanReorder)
        {
            // An id missing from the map yields -1, which disables both arrows.
            var idx = _rowIndex.TryGetValue(discount.discount_id, out var i) ? i : -1;
            b.OpenComponent<MudIconButton>(0);
            b.AddAttribute(1, nameof(MudIconButton.Icon), Icons.Material.Filled.KeyboardArrowUp);
            b.AddAttribute(2, nameof(MudIconButton.Size), Size.Small);
            b.AddAttribute(3, "aria-label", "Move up");
            // Index 0 is the first row, so it cannot move up.
            b.AddAttribute(4, nameof(MudIconButton.Disabled), _loading || idx <= 0);
            // idx is captured when the row renders. Move checks it again against the current list
            // before swapping anything.
            b.AddAttribute(5, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, -1)));
            b.CloseComponent();
            b.OpenComponent<MudIconButton>(6);
            b.AddAttribute(7, nameof(MudIconButton.Icon), Icons.Material.Filled.KeyboardArrowDown);
            b.AddAttribute(8, nameof(MudIconButton.Size), Size.Small);
            b.AddAttribute(9, "aria-label", "Move down");
            // The last row cannot move down: with 5 items, idx 4 equals Count - 1. Items is known
            // to be non-null here because CanReorder already checked it.
            b.AddAttribute(10, nameof(MudIconButton.Disabled), _loading || idx < 0 || idx == _result!.Items!.Count - 1);
            b.AddAttribute(11, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, 1)));
            b.CloseComponent();
        }
        b.OpenComponent<MudIconButton>(0);
        b.AddAttribute(1, nameof(MudIconButton.Icon), Icons.Material.Filled.Edit);
        b.AddAttribute(2, nameof(MudIconButton.Size), Size.Small);
        b.AddAttribute(3, nameof(MudIconButton.Color), Color.Primary);
        b.AddAttribute(4, "aria-label", "Edit");
        b.AddAttribute(5, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(discount)));
        b.AddAttribute(6, nameof(MudIconButton.Disabled), _loading);
        b.CloseComponent();
        b.OpenComponent<MudIconButton>(0);
        b.AddAttribute(1, nameof(MudIconButton.Icon), Icons.Material.Filled.Delete);
        b.AddAttribute(2, nameof(MudIconButton.Size), Size.Small);
        b.AddAttribute(3, nameof(MudIconButton.Color), Color.Error);
        b.AddAttribute(4, "aria-label", "Delete");
        b.AddAttribute(5, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDiscount(discount)));
        b.AddAttribute(6, nameof(MudIconButton.Disabled), _loading);
        b.CloseComponent();
    };

    /// <summary>
    /// The header and filter panel render above a single body chosen in this priority: loading,
    /// error, sign-in needed, no gratuity access, then the loaded result. A failed load therefore
    /// hides the previous grid until a later load succeeds.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Discounts")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "padding:16px;");

        builder.OpenComponent<AppBreadcrumbs>(6);
        builder.AddComponentParameter(7, "Items", Crumbs.Discounts());
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex align-center mb-3");
        builder.AddAttribute(11, "style", "gap:8px;");
        builder.OpenComponent<BackButton>(12);
        builder.AddComponentParameter(13, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "Class", "flex-grow-1");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Discounts")));
        builder.CloseComponent();
        // New needs a token, write access and gratuity access all at once.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessGratuity)
        {
            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Variant", Variant.Filled);
            builder.AddComponentParameter(22, "Color", Color.Primary);
            builder.AddComponentParameter(23, "Size", Size.Small);
            builder.AddComponentParameter(24, "StartIcon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            builder.AddComponentParameter(26, "Disabled", _loading);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddContent(28, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The filter panel stays visible while loading and after an error, so the filters can
        // still be edited and searched again.
        if (!_needsLogin && Session.CanAccessGratuity)
        {
            builder.OpenComponent<MudPaper>(29);
            builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
            builder.AddComponentParameter(31, "Elevation", 1);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)BuildFilterPanel);
            builder.CloseComponent();
        }

        if (_loading)
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(106);
            builder.AddComponentParameter(107, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(109);
            builder.AddComponentParameter(110, "Class", "mt-2");
            builder.AddAttribute(111, "ChildContent", (RenderFragment)(b => b.AddContent(112, "Loading…")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(113);
            builder.AddComponentParameter(114, "Error", _error);
            // Retry reloads the first page, not the page that failed.
            builder.AddComponentParameter(115, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            builder.OpenComponent<MudAlert>(116);
            builder.AddComponentParameter(117, "Severity", Severity.Info);
            builder.AddComponentParameter(118, "Variant", Variant.Outlined);
            builder.AddComponentParameter(119, "Class", "mb-3");
            builder.AddAttribute(120, "ChildContent", (RenderFragment)(b => b.AddContent(121, "Sign in to load this page.")));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(123);
            builder.AddComponentParameter(124, "Variant", Variant.Filled);
            builder.AddComponentParameter(125, "Color", Color.Primary);
            builder.AddComponentParameter(126, "StartIcon", Icons.Material.Filled.Login);
            // The return URL is the current page's base-relative path, escaped so it travels as
            // one query value: "backoffice/discounts" becomes
            // "login?returnUrl=backoffice%2Fdiscounts".
            builder.AddComponentParameter(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            builder.AddAttribute(128, "ChildContent", (RenderFragment)(b => b.AddContent(129, "Sign in")));
            builder.CloseComponent();
        }
        else if (!Session.CanAccessGratuity)
        {
            builder.OpenComponent<MudAlert>(130);
            builder.AddComponentParameter(131, "Severity", Severity.Warning);
            builder.AddComponentParameter(132, "Variant", Variant.Outlined);
            builder.AddAttribute(133, "ChildContent", (RenderFragment)(b => b.AddContent(134, "You do not have permission to view this.")));
            builder.CloseComponent();
        }
        else if (_result is not null)
        {
            var result = _result;
            // An empty page shows this notice in place of the count, the pagers and the grid.
            if (result.Items == null || result.Items.Count == 0)
            {
                builder.OpenComponent<MudAlert>(135);
                builder.AddComponentParameter(136, "Severity", Severity.Info);
                builder.AddComponentParameter(137, "Variant", Variant.Outlined);
                builder.AddAttribute(138, "ChildContent", (RenderFragment)(b => b.AddContent(139, "No discounts found.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudText>(140);
                builder.AddComponentParameter(141, "Typo", Typo.subtitle2);
                builder.AddComponentParameter(142, "Class", "mb-2");
                builder.AddAttribute(143, "ChildContent", (RenderFragment)(b =>
                {
                    // Shows TotalCount rather than the page's item count, so 120 discounts on a
                    // 50-row page read "120 discounts". A total of exactly 1 drops the "s".
                    b.AddContent(144, result.TotalCount);
                    b.AddContent(145, " discount");
                    b.AddContent(146, result.TotalCount == 1 ? "" : "s");
                }));
                builder.CloseComponent();

                // Only the top pager offers the page-size selector. Both pagers pass the chosen
                // page index straight to LoadAsync, which keeps the current filters and sort.
                builder.OpenComponent<EntityPager>(147);
                builder.AddComponentParameter(148, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(149, "PageSize", _pageSize);
                builder.AddComponentParameter(150, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(151, "Disabled", _loading);
                builder.AddComponentParameter(152, "ShowPageSize", true);
                builder.AddComponentParameter(153, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.AddComponentParameter(154, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                builder.CloseComponent();

                builder.OpenComponent<EntityGrid<Discount_Api>>(155);
                builder.AddComponentParameter(156, "Items", (IReadOnlyList<Discount_Api>)result.Items);
                builder.AddComponentParameter(157, "Columns", (IReadOnlyList<EntityColumn<Discount_Api>>)_visibleColumns);
                builder.AddComponentParameter(158, "Sort", _sort);
                builder.AddComponentParameter(159, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                // Row clicks open the edit dialog and are enabled only with write access, matching
                // the row actions.
                builder.AddComponentParameter(160, "RowClick", EventCallback.Factory.Create<Discount_Api>(this, OpenEdit));
                builder.AddComponentParameter(161, "RowClickEnabled", Session.CanWrite);
                builder.AddComponentParameter(162, "RowActions", _rowActions);
                builder.AddComponentParameter(163, "ShowRowActions", Session.CanWrite);
                builder.AddComponentParameter(164, "Virtualize", true);
                builder.CloseComponent();

                builder.OpenComponent<EntityPager>(165);
                builder.AddComponentParameter(166, "PageIndex", result.PageIndex);
                builder.AddComponentParameter(167, "PageSize", _pageSize);
                builder.AddComponentParameter(168, "TotalCount", result.TotalCount);
                builder.AddComponentParameter(169, "Disabled", _loading);
                builder.AddComponentParameter(170, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Typing a search or changing the status only updates the fields, and nothing loads until
    /// Search is pressed. Typed search text does hide the reorder arrows at once, because
    /// CanReorder reads _search directly.
    /// </summary>
    private void BuildFilterPanel(RenderTreeBuilder b)
    {
        b.OpenElement(33, "div");
        b.AddAttribute(34, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(35, "style", "gap:12px;");

        b.OpenComponent<MudTextField<string>>(36);
        b.AddComponentParameter(37, "Label", "Search name");
        b.AddComponentParameter(38, "Margin", Margin.Dense);
        b.AddComponentParameter(39, "Class", "flex-grow-1");
        b.AddComponentParameter(40, "Style", "min-width:160px;");
        b.AddComponentParameter(41, "Value", _search);
        b.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
        b.CloseComponent();

        b.OpenComponent<MudBadge>(44);
        b.AddComponentParameter(45, "Content", _activeFilterCount);
        b.AddComponentParameter(46, "Visible", _activeFilterCount > 0);
        b.AddComponentParameter(47, "Color", Color.Primary);
        b.AddComponentParameter(48, "Overlap", true);
        b.AddAttribute(49, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<MudButton>(50);
            b2.AddComponentParameter(51, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
            b2.AddComponentParameter(52, "Color", Color.Default);
            b2.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.Tune);
            b2.AddComponentParameter(54, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
            b2.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
            b2.AddAttribute(56, "ChildContent", (RenderFragment)(b3 => b3.AddContent(57, "Advanced")));
            b2.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<MudButton>(59);
        b.AddComponentParameter(60, "Variant", Variant.Filled);
        b.AddComponentParameter(61, "Color", Color.Primary);
        b.AddComponentParameter(62, "StartIcon", Icons.Material.Filled.Search);
        b.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(64, "Disabled", _loading);
        b.AddAttribute(65, "ChildContent", (RenderFragment)(b2 => b2.AddContent(66, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(68);
        b.AddComponentParameter(69, "Variant", Variant.Text);
        b.AddComponentParameter(70, "StartIcon", Icons.Material.Filled.Clear);
        b.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
        b.AddComponentParameter(72, "Disabled", _loading);
        b.AddAttribute(73, "ChildContent", (RenderFragment)(b2 => b2.AddContent(74, "Reset")));
        b.CloseComponent();

        b.OpenComponent<ColumnPickerButton<Discount_Api>>(76);
        b.AddComponentParameter(77, "Columns", (IReadOnlyList<EntityColumn<Discount_Api>>)_allColumns);
        b.AddComponentParameter(78, "Layout", _layout);
        // A column change saves the layout and rebuilds the visible columns without fetching data
        // again.
        b.AddComponentParameter(79, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
        b.CloseComponent();

        b.CloseElement();

        b.OpenComponent<MudCollapse>(81);
        b.AddComponentParameter(82, "Expanded", _advanced);
        b.AddAttribute(83, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(84, "div");
            b2.AddAttribute(85, "class", "mt-4");
            b2.OpenElement(86, "div");
            b2.AddAttribute(87, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\r\n                                gap:8px 16px; align-items:start;");
            b2.OpenComponent<MudSelect<bool>>(88);
            b2.AddComponentParameter(89, "Label", "Status");
            b2.AddComponentParameter(90, "Dense", true);
            b2.AddComponentParameter(91, "Margin", Margin.Dense);
            b2.AddComponentParameter(92, "Value", _includeInactive);
            b2.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _includeInactive = value; }));
            b2.AddAttribute(94, "ChildContent", (RenderFragment)(b3 =>
            {
                b3.OpenComponent<MudSelectItem<bool>>(95);
                b3.AddComponentParameter(96, "Value", true);
                b3.AddAttribute(97, "ChildContent", (RenderFragment)(b4 => b4.AddContent(98, "Active and inactive")));
                b3.CloseComponent();
                b3.OpenComponent<MudSelectItem<bool>>(100);
                b3.AddComponentParameter(101, "Value", false);
                b3.AddAttribute(102, "ChildContent", (RenderFragment)(b4 => b4.AddContent(103, "Active only")));
                b3.CloseComponent();
            }));
            b2.CloseComponent();
            b2.CloseElement();
            b2.CloseElement();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// A new sort starts again at the first page, because row positions change.
    /// </summary>
    private Task OnSortChanged(GridSort sort)
    {
        _sort = sort;
        return LoadAsync(0);
    }

    /// <summary>
    /// Saving before rebuilding keeps the stored layout equal to what is shown.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page redirects and loads nothing. Otherwise the layout and
        // columns are ready before the first result arrives, so the first grid render already has
        // its columns.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        await LoadAsync(0);
    }

    private async Task LoadAsync(int pageIndex)
    {
        // With no token the page marks sign-in as needed and clears the result and error, so
        // BuildRenderTree shows the prompt. No request is sent and _loading is left unchanged.
        if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _result = null; _error = null; return; }
        _needsLogin = false;

        _loading = true;
        _error = null;
        // Renders the spinner before the request is awaited.
        StateHasChanged();

        // Takes a snapshot of the current filter fields. A negative page index is clamped, so
        // LoadAsync(-1) asks for page 0.
        var request = new EntityListRequest_Api
        {
            Search = _search,
            SortBy = _sort.Field,
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex,
            PageSize = _pageSize,
            IncludeInactive = _includeInactive,
        };

        var result = await Api.GetDiscountsAsync(request);
        if (result.Success && result.Value is not null)
        {
            _result = result.Value;
            // Taken from the request actually sent, not from the live fields, so later edits to
            // the filters do not change what the loaded list is known to contain. It is only
            // updated on success, so after a failed load it still describes the list that was
            // kept.
            _loadedFiltered = !string.IsNullOrWhiteSpace(request.Search) || !request.IncludeInactive;
        }
        else _error = result.Error ?? "Couldn't load discounts.";

        RebuildRowIndex();    // before StateHasChanged — the grid renders inside this load
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the page of the last result, or the first page if there is none. Create, edit,
    /// delete and move use it to stay on the current page.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);
    /// <summary>
    /// Goes back to page 0 because the old index may no longer exist. With 60 discounts, page 5 at
    /// 10 rows has no match at 50 rows, where only pages 0 and 1 exist.
    /// </summary>
    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync(0);
    }

    /// <summary>
    /// The dialog opens without a discount, and any non-cancelled close is treated as a successful
    /// create.
    /// </summary>
    private async Task OpenCreate()
    {
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<DiscountEditDialog>("New discount", options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Discount created.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task OpenEdit(Discount_Api discount)
    {
        // The row's discount object is handed to the dialog's Discount parameter.
        var parameters = new DialogParameters<DiscountEditDialog> { { x => x.Discount, discount } };
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await Dialog.ShowAsync<DiscountEditDialog>("Edit discount", parameters, options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            Snackbar.Add("Discount saved.", Severity.Success);
            await ReloadAsync();
        }
    }

    private async Task DeleteDiscount(Discount_Api d)
    {
        // The name is HTML-encoded because the message is passed as a MarkupString and rendered as
        // markup. A blank name falls back to "this discount".
        var name = string.IsNullOrWhiteSpace(d.discount_name) ? "this discount" : $"\"{WebUtility.HtmlEncode(d.discount_name)}\"";
        var confirmed = await Dialog.ShowMessageBoxAsync(
            "Delete discount",
            (MarkupString)$"Delete {name}? This can't be undone.",
            yesText: "Delete", cancelText: "Cancel");
        // The result is a nullable bool, and null from dismissing the box is treated the same as
        // Cancel.
        if (confirmed != true) return;

        var result = await Api.DeleteDiscountAsync(d.discount_id);
        // A delete counts as done only when the call succeeds, a value comes back and that value
        // is not flagged as an error. Otherwise the message prefers the value's own message, then
        // the call error, then a generic text.
        if (result.Success && result.Value is not null && !result.Value.IsError)
        {
            Snackbar.Add("Discount deleted.", Severity.Success);
            // Deleting the only row on a later page loads the page before it: the last item on
            // page index 2 leads to LoadAsync(1). On page 0 the same page reloads and may show the
            // empty notice.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else
        {
            Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the discount.", Severity.Error);
        }
    }

    // Mirror the move locally for instant feedback, send the full new order, then re-sync.
    private async Task Move(int index, int delta)
    {
        // index comes from the row arrows and delta is -1 or +1.
        var items = _result?.Items;
        if (items is null) return;
        var target = index + delta;
        // Out-of-range positions leave the list untouched, including -1 from an id missing from
        // the map.
        if (index < 0 || target < 0 || index >= items.Count || target >= items.Count) return;

        (items[index], items[target]) = (items[target], items[index]);
        // The swap above changes the loaded list itself, so the grid shows the new order before
        // the server answers; Move(2, -1) swaps rows 2 and 1. Rebuilding the map keeps each
        // arrow's disabled state in line with the new positions.
        RebuildRowIndex();
        StateHasChanged();

        // The full ordered id list is sent. It holds every discount because CanReorder offers
        // arrows only when one page holds the whole total.
        var ids = items.Select(x => x.discount_id).ToList();
        var result = await Api.ReorderDiscountsAsync(ids);
        // A failure only shows a message, and the reload below still runs.
        if (!result.Success) Snackbar.Add(result.Error ?? "Couldn't reorder discounts.", Severity.Error);

        // Reloading whatever the outcome replaces the local swap with the order the server has
        // stored.
        await ReloadAsync();
    }
}
