/*
 * Shows a paged, server-sorted list of delete codes on a back-office page, with search, an
 * active-only filter, a user-configurable set of columns, and create, edit, delete and reorder
 * actions. Every change of filter, sort, page or page size ends in LoadAsync. LoadAsync builds one
 * request from the current fields, fetches a page through the API and rebuilds the row-index map.
 * Edits, deletes and reorders call ReloadAsync to refetch the page they were on. The rendered
 * output is chosen from _loading, _error, _needsLogin, the session's permissions and _result, in
 * that priority. The column layout is loaded before the first fetch and saved whenever the picker
 * reports a change.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    [Layout(typeof(JalsaLix.Waiter.Shared.Layout.LoginLayout))]
    [Route("/backoffice/deletecodes")]
    public class DeleteCodes : ComponentBase
    {
        /// <summary>
        /// Injected services are assigned by the framework before the lifecycle methods run; the
        /// null! initialisers only silence nullable warnings.
        /// </summary>
        [Inject] private GridColumnLayoutService Layouts { get; set; } = null!;
        [Inject] private WaiterSession Session { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService Dialog { get; set; } = null!;
        [Inject] private AppCrumbs Crumbs { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private JalsaLixApi Api { get; set; } = null!;

        /// <summary>
        /// Rows requested per page. It is changed only through the top pager, which also restarts
        /// at page 0.
        /// </summary>
        private int _pageSize = 50;
        /// <summary>
        /// True requests both active and inactive codes. False (the "Active only" choice) narrows
        /// the list, counts as one active filter and turns off arrow reordering.
        /// </summary>
        private bool _includeInactive = true;
        /// <summary>
        /// The default sort is display weight ascending, which is the only sort under which
        /// CanReorder allows arrow reordering; ResetFilters restores this same value.
        /// </summary>
        private GridSort _sort = new("deletecode_display_weight", false);

        /// <summary>
        /// Bound to the search box. Editing it does not fetch; only the Search button or another
        /// load sends it.
        /// </summary>
        private string _search;
        /// <summary>
        /// Only toggles the collapse holding the Status select and the Advanced button's look; it
        /// never affects the request.
        /// </summary>
        private bool _advanced;
        /// <summary>
        /// True for the duration of a fetch. It disables the buttons and replaces the result area
        /// with a spinner.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set when LoadAsync finds no bearer token. It hides the toolbar and shows the sign-in
        /// prompt instead of the result.
        /// </summary>
        private bool _needsLogin;
        /// <summary>
        /// Message from the last failed fetch, cleared at the start of each fetch. It is shown with
        /// a retry that loads page 0.
        /// </summary>
        private string _error;
        /// <summary>
        /// The last successfully loaded page; null until the first success. A later failed fetch
        /// leaves it as it was, and it is cleared when sign-in is needed.
        /// </summary>
        private PagedResult_Api<DeleteCode_Api> _result;

        // Quick id->index lookup so row actions can find a row's position without
        // an O(N) IndexOf per row on a large page. Rebuilt whenever _result changes.
        private Dictionary<Guid, int> _rowIndex = new();

        // The user's column layout, loaded through the layout service.
        private ColumnLayout _layout = new();

        // Column metadata. Sortable columns carry the field name the API sorts by, so
        // sorting covers the whole result set, not just the visible page.
        private List<EntityColumn<DeleteCode_Api>> _allColumns = new();
        /// <summary>
        /// The subset of _allColumns the grid renders, recomputed by RebuildColumns.
        /// </summary>
        private List<EntityColumn<DeleteCode_Api>> _visibleColumns = new();

        /// <summary>
        /// Key under which the column layout is loaded and saved.
        /// </summary>
        private const string GridId = "deletecodes";

        /// <summary>
        /// Renders the title, breadcrumbs and a header row, then the filter panel for users with
        /// access. After that it renders exactly one of: spinner, error alert, sign-in prompt,
        /// permission warning, or the result (an empty notice, or a count with pagers and grid).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddContent(2, "Delete Codes")));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "style", "padding:16px;");
            __builder.OpenComponent<AppBreadcrumbs>(6);
            __builder.AddAttribute(7, "Items", Crumbs.DeleteCodes());
            __builder.CloseComponent();
            __builder.AddMarkupContent(8, "\n\n    ");

            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "d-flex align-center mb-3");
            __builder.AddAttribute(11, "style", "gap:8px;");
            __builder.OpenComponent<BackButton>(12);
            __builder.AddAttribute(13, "IconOnly", true);
            __builder.CloseComponent();
            __builder.AddMarkupContent(14, "\n        ");
            __builder.OpenComponent<MudText>(15);
            __builder.AddAttribute(16, "Typo", Typo.h6);
            __builder.AddAttribute(17, "Class", "flex-grow-1");
            __builder.AddAttribute(18, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddContent(19, "Delete Codes")));
            __builder.CloseComponent();
            // The New button needs write permission on top of the access check that gates the
            // page, and is hidden while sign-in is required.
            if (!_needsLogin && Session.CanWrite && Session.CanAccessGratuity)
            {
                __builder.OpenComponent<MudButton>(20);
                __builder.AddAttribute(21, "Variant", Variant.Filled);
                __builder.AddAttribute(22, "Color", Color.Primary);
                __builder.AddAttribute(23, "Size", Size.Small);
                __builder.AddAttribute(24, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                __builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
                __builder.AddAttribute(26, "Disabled", _loading);
                __builder.AddAttribute(27, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddMarkupContent(28, "\n                New\n            ")));
                __builder.CloseComponent();
            }
            __builder.CloseElement();

            // The filter panel is hidden for signed-out users and for users without access, so
            // they have no Search, Reset or column controls.
            if (!_needsLogin && Session.CanAccessGratuity)
            {
                __builder.OpenComponent<MudPaper>(29);
                __builder.AddAttribute(30, "Class", "pa-4 mb-3");
                __builder.AddAttribute(31, "Elevation", 1);
                __builder.AddAttribute(32, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(33, "div");
                    __builder2.AddAttribute(34, "class", "d-flex flex-wrap align-end");
                    __builder2.AddAttribute(35, "style", "gap:12px;");
                    __builder2.OpenComponent<MudTextField<string>>(36);
                    __builder2.AddAttribute(37, "Label", "Search name");
                    __builder2.AddAttribute(38, "Margin", Margin.Dense);
                    __builder2.AddAttribute(39, "Class", "flex-grow-1");
                    __builder2.AddAttribute(40, "Style", "min-width:160px;");
                    __builder2.AddAttribute(41, "Value", _search);
                    // Only stores the text; fetching waits for the Search button.
                    __builder2.AddAttribute(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(43, "\n                ");
                    __builder2.OpenComponent<MudBadge>(44);
                    // _activeFilterCount counts only the active-only choice, so the badge shows 1
                    // or stays hidden; search text is never counted.
                    __builder2.AddAttribute(45, "Content", (object)_activeFilterCount);
                    __builder2.AddAttribute(46, "Visible", _activeFilterCount > 0);
                    __builder2.AddAttribute(47, "Color", Color.Primary);
                    __builder2.AddAttribute(48, "Overlap", true);
                    __builder2.AddAttribute(49, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<MudButton>(50);
                        __builder3.AddAttribute(51, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
                        __builder3.AddAttribute(52, "Color", Color.Default);
                        __builder3.AddAttribute(53, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
                        __builder3.AddAttribute(54, "EndIcon", _advanced
                            ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>"
                            : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>");
                        __builder3.AddAttribute(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
                        __builder3.AddAttribute(56, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddMarkupContent(57, "\n                        Advanced\n                    ")));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(58, "\n                ");
                    __builder2.OpenComponent<MudButton>(59);
                    __builder2.AddAttribute(60, "Variant", Variant.Filled);
                    __builder2.AddAttribute(61, "Color", Color.Primary);
                    __builder2.AddAttribute(62, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                    // Search always requests page 0 of the new result, whatever page was shown
                    // before.
                    __builder2.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                    __builder2.AddAttribute(64, "Disabled", _loading);
                    __builder2.AddAttribute(65, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddMarkupContent(66, "\n                    Search\n                ")));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(67, "\n                ");
                    __builder2.OpenComponent<MudButton>(68);
                    __builder2.AddAttribute(69, "Variant", Variant.Text);
                    __builder2.AddAttribute(70, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
                    // Reset clears search, status and sort, then reloads. Page size and the
                    // Advanced panel state stay as they are.
                    __builder2.AddAttribute(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
                    __builder2.AddAttribute(72, "Disabled", _loading);
                    __builder2.AddAttribute(73, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(74, "Reset")));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(75, "\n                ");
                    __builder2.OpenComponent<ColumnPickerButton<DeleteCode_Api>>(76);
                    __builder2.AddAttribute(77, "Columns", _allColumns);
                    __builder2.AddAttribute(78, "Layout", _layout);
                    // Raised by the picker; OnColumnsChanged then saves _layout and recomputes the
                    // visible columns.
                    __builder2.AddAttribute(79, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(80, "\n\n            ");

                    __builder2.OpenComponent<MudCollapse>(81);
                    __builder2.AddAttribute(82, "Expanded", _advanced);
                    __builder2.AddAttribute(83, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenElement(84, "div");
                        __builder3.AddAttribute(85, "class", "mt-4");
                        __builder3.OpenElement(86, "div");
                        __builder3.AddAttribute(87, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\n                                gap:8px 16px; align-items:start;");
                        __builder3.OpenComponent<MudSelect<bool>>(88);
                        __builder3.AddAttribute(89, "Label", "Status");
                        __builder3.AddAttribute(90, "Dense", true);
                        __builder3.AddAttribute(91, "Margin", Margin.Dense);
                        __builder3.AddAttribute(92, "Value", _includeInactive);
                        // Choosing a status only stores it; the list changes on the next Search or
                        // load.
                        __builder3.AddAttribute(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _includeInactive = value; }));
                        __builder3.AddAttribute(94, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<MudSelectItem<bool>>(95);
                            __builder4.AddAttribute(96, "Value", true);
                            __builder4.AddAttribute(97, "ChildContent", (RenderFragment)(__builder5 => __builder5.AddContent(98, "Active and inactive")));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(99, "\n                            ");
                            __builder4.OpenComponent<MudSelectItem<bool>>(100);
                            __builder4.AddAttribute(101, "Value", false);
                            __builder4.AddAttribute(102, "ChildContent", (RenderFragment)(__builder5 => __builder5.AddContent(103, "Active only")));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }

            // The branches are checked in order. _loading wins over everything, and an error is
            // shown before the sign-in prompt. The permission warning appears only for signed-in
            // users with no error, and the result is rendered last.
            if (_loading)
            {
                __builder.OpenElement(104, "div");
                __builder.AddAttribute(105, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
                __builder.OpenComponent<MudProgressCircular>(106);
                __builder.AddAttribute(107, "Indeterminate", true);
                __builder.CloseComponent();
                __builder.AddMarkupContent(108, "\n            ");
                __builder.OpenComponent<MudText>(109);
                __builder.AddAttribute(110, "Class", "mt-2");
                __builder.AddAttribute(111, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddMarkupContent(112, "Loading…")));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (_error != null)
            {
                __builder.OpenComponent<ApiErrorAlert>(113);
                __builder.AddAttribute(114, "Error", _error);
                // Retry reloads from page 0 with the current filters and sort.
                __builder.AddAttribute(115, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
                __builder.CloseComponent();
            }
            else if (_needsLogin)
            {
                __builder.OpenComponent<MudAlert>(116);
                __builder.AddAttribute(117, "Severity", Severity.Info);
                __builder.AddAttribute(118, "Variant", Variant.Outlined);
                __builder.AddAttribute(119, "Class", "mb-3");
                __builder.AddAttribute(120, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddMarkupContent(121, "\n            Sign in to load this page.\n        ")));
                __builder.CloseComponent();
                __builder.AddMarkupContent(122, "\n        ");
                __builder.OpenComponent<MudButton>(123);
                __builder.AddAttribute(124, "Variant", Variant.Filled);
                __builder.AddAttribute(125, "Color", Color.Primary);
                __builder.AddAttribute(126, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
                __builder.AddAttribute(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Passes the current page's path, relative to the app base and URL-escaped, as
                    // the returnUrl query value of the login route.
                    Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
                }));
                __builder.AddAttribute(128, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddMarkupContent(129, "\n            Sign in\n        ")));
                __builder.CloseComponent();
            }
            else if (!Session.CanAccessGratuity)
            {
                __builder.OpenComponent<MudAlert>(130);
                __builder.AddAttribute(131, "Severity", Severity.Warning);
                __builder.AddAttribute(132, "Variant", Variant.Outlined);
                __builder.AddAttribute(133, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddMarkupContent(134, "\n            You do not have permission to view this.\n        ")));
                __builder.CloseComponent();
            }
            else if (_result is not null)
            {
                // A successful fetch with no rows, such as a search matching nothing, shows a
                // notice instead of pagers and grid.
                if (_result.Items is null || _result.Items.Count == 0)
                {
                    __builder.OpenComponent<MudAlert>(135);
                    __builder.AddAttribute(136, "Severity", Severity.Info);
                    __builder.AddAttribute(137, "Variant", Variant.Outlined);
                    __builder.AddAttribute(138, "ChildContent", (RenderFragment)(__builder2 => __builder2.AddContent(139, "No delete codes found.")));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenComponent<MudText>(140);
                    __builder.AddAttribute(141, "Typo", Typo.subtitle2);
                    __builder.AddAttribute(142, "Class", "mb-2");
                    __builder.AddAttribute(143, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        // Counts the whole result set, not the page. TotalCount 1 gives "1 delete
                        // code" and 7 gives "7 delete codes"; a page of 50 rows out of 120 still
                        // reads 120.
                        __builder2.AddContent(144, _result.TotalCount);
                        __builder2.AddContent(145, " delete code");
                        __builder2.AddContent(146, _result.TotalCount == 1 ? "" : "s");
                    }));
                    __builder.CloseComponent();

                    // The top pager also offers page size. A page change calls LoadAsync with the
                    // new index, and a size change goes through OnPageSizeChanged.
                    __builder.OpenComponent<EntityPager>(147);
                    __builder.AddAttribute(148, "PageIndex", _result.PageIndex);
                    __builder.AddAttribute(149, "PageSize", _pageSize);
                    __builder.AddAttribute(150, "TotalCount", _result.TotalCount);
                    __builder.AddAttribute(151, "Disabled", _loading);
                    __builder.AddAttribute(152, "ShowPageSize", true);
                    __builder.AddAttribute(153, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                    __builder.AddAttribute(154, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                    __builder.CloseComponent();

                    // Row click and row actions are enabled only for users with write permission.
                    // A header sort goes to OnSortChanged for a server-side refetch.
                    __builder.OpenComponent<EntityGrid<DeleteCode_Api>>(155);
                    __builder.AddAttribute(156, "Items", _result.Items);
                    __builder.AddAttribute(157, "Columns", _visibleColumns);
                    __builder.AddAttribute(158, "Sort", _sort);
                    __builder.AddAttribute(159, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                    __builder.AddAttribute(160, "RowClick", EventCallback.Factory.Create<DeleteCode_Api>(this, OpenEdit));
                    __builder.AddAttribute(161, "RowClickEnabled", Session.CanWrite);
                    __builder.AddAttribute(162, "RowActions", _rowActions);
                    __builder.AddAttribute(163, "ShowRowActions", Session.CanWrite);
                    __builder.AddAttribute(164, "Virtualize", true);
                    __builder.CloseComponent();

                    // The bottom pager repeats page navigation but has no page-size control.
                    __builder.OpenComponent<EntityPager>(165);
                    __builder.AddAttribute(166, "PageIndex", _result.PageIndex);
                    __builder.AddAttribute(167, "PageSize", _pageSize);
                    __builder.AddAttribute(168, "TotalCount", _result.TotalCount);
                    __builder.AddAttribute(169, "Disabled", _loading);
                    __builder.AddAttribute(170, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                    __builder.CloseComponent();
                }
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// Only the active-only choice counts as a filter: _includeInactive false gives 1, true
        /// gives 0.
        /// </summary>
        private int _activeFilterCount => _includeInactive ? 0 : 1;

        /// <summary>
        /// Restores the same defaults the fields start with and fetches page 0; the sort is a new
        /// object equal to the initial one.
        /// </summary>
        private Task ResetFilters()
        {
            _search = null;
            _includeInactive = true;
            _sort = new GridSort("deletecode_display_weight", false);
            return LoadAsync(0);
        }

        // True when the loaded list was filtered by search text or the active-only choice.
        private bool _loadedFiltered;

        // Arrow reordering is only offered on the complete, unfiltered list in display
        // order, and needs write permission.
        private bool CanReorder => Session.CanWrite && _result?.Items is not null
            && string.IsNullOrWhiteSpace(_search) && _includeInactive && !_loadedFiltered
            && _result.TotalCount == _result.Items.Count
            && _sort.Field == "deletecode_display_weight" && !_sort.Desc;

        // Rebuilds the id->index map. Called wherever _result is replaced or reordered.
        private void RebuildRowIndex()
        {
            // Cleared first so ids from a previous page keep no stale positions. When _result or
            // its items are null the map stays empty, and any lookup misses.
            _rowIndex.Clear();
            var codes = _result?.Items;
            if (codes is null) return;
            // Example: items [A, B, C] give A→0, B→1, C→2. After Move swaps B and C, the rebuild
            // gives C→1, B→2.
            for (int i = 0; i < codes.Count; i++) _rowIndex[codes[i].deletecode_id] = i;
        }

        // Rebuilds the columns that are actually rendered — every column that's
        // visible in the layout. Cheap; called whenever the layout changes.
        private void RebuildColumns()
        {
            // The full list is rebuilt on every call, so the picker receives a fresh _allColumns
            // after each layout change.
            _allColumns = AllColumns();
            // Filters by each column's key and its default visibility, keeping the columns'
            // defined order.
            _visibleColumns = _allColumns
                .Where(c => _layout.IsVisible(c.Key, c.DefaultVisible))
                .ToList();
        }

        /// <summary>
        /// Defines every column in display order. Order and Name carry a SortField so header clicks
        /// sort on the server, and Order sorts on the same field as the default sort. Columns built
        /// with defaultVisible false hand that default to the layout check in RebuildColumns.
        /// </summary>
        private static List<EntityColumn<DeleteCode_Api>> AllColumns() => new()
        {
            EntityColumn<DeleteCode_Api>.Int("order", "Order", d => d.deletecode_display_weight,
                "deletecode_display_weight", defaultVisible: true),
            new EntityColumn<DeleteCode_Api> { Key = "name", Label = "Name",
                Cell = d => __builder => { __builder.OpenElement(171, "div");
    __builder.AddAttribute(172, "class", "d-flex align-center");
    __builder.AddAttribute(173, "style", "gap:6px;");
                        // The colour swatch is drawn only when the code has a background colour.
                        // The name falls back to an em dash when it is empty or whitespace.
                        if (d.deletecode_backcolor is int argb) {
                            __builder.OpenElement(174, "span");
    __builder.AddAttribute(175, "style", SwatchStyle(argb));
    __builder.CloseElement(); }
                        __builder.OpenElement(176, "span");
    __builder.AddContent(177, string.IsNullOrWhiteSpace(d.deletecode_name) ? "—" : d.deletecode_name);
    __builder.CloseElement();
    __builder.CloseElement(); }, SortField = "deletecode_name", Frozen = true },
            EntityColumn<DeleteCode_Api>.Text("descr", "Description", d => d.deletecode_descr,
                clip: true),
            EntityColumn<DeleteCode_Api>.Bool("consumed", "Consumed", d => d.deletecode_consumed),
            EntityColumn<DeleteCode_Api>.Bool("active", "Active", d => d.deletecode_is_active),
            EntityColumn<DeleteCode_Api>.Bool("comment", "Ask comment", d => d.deletecode_comment,
                defaultVisible: false),
            EntityColumn<DeleteCode_Api>.Bool("printcomment", "Print comment", d => d.deletecode_print_comment,
                defaultVisible: false),
            EntityColumn<DeleteCode_Api>.Bool("kitchenprint", "Kitchen print", d => d.deletecode_kitchen_print,
                defaultVisible: false),
        };

        /// <summary>
        /// Arrow buttons are rendered only while CanReorder holds. Each row's position comes from
        /// _rowIndex, with -1 when the id is missing. idx is captured when the row renders, so Move
        /// receives the position shown at that time.
        /// </summary>
        private RenderFragment<DeleteCode_Api> _rowActions => code => __builder2 => { if (CanReorder) { int idx = _rowIndex.TryGetValue(code.deletecode_id, out int ix) ? ix : -1;
    __builder2.OpenComponent<MudIconButton>(178);
    __builder2.AddAttribute(179, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>");
    __builder2.AddAttribute(180, "Size", Size.Small);
    __builder2.AddAttribute(181, "aria-label", "Move up");
    // Up is disabled on the first row (idx 0) and when the id was not found (idx -1).
    __builder2.AddAttribute(182, "Disabled", _loading || idx <= 0);
    __builder2.AddAttribute(183, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, -1)));
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(184, "\n                ");
    __builder2.OpenComponent<MudIconButton>(185);
    __builder2.AddAttribute(186, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>");
    __builder2.AddAttribute(187, "Size", Size.Small);
    __builder2.AddAttribute(188, "aria-label", "Move down");
    // Down is disabled when the id was not found and on the last row: with 5 rows, idx 4 equals
    // Count - 1.
    __builder2.AddAttribute(189, "Disabled", _loading || idx < 0 || idx == _result.Items.Count - 1);
    __builder2.AddAttribute(190, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, +1)));
    __builder2.CloseComponent(); }
    __builder2.OpenComponent<MudIconButton>(191);
    __builder2.AddAttribute(192, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
    __builder2.AddAttribute(193, "Size", Size.Small);
    __builder2.AddAttribute(194, "Color", Color.Primary);
    __builder2.AddAttribute(195, "aria-label", "Edit");
    // Edit and Delete are shown whenever row actions are shown, independent of CanReorder.
    __builder2.AddAttribute(196, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(code)));
    __builder2.AddAttribute(197, "Disabled", _loading);
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(198, "\n            ");
    __builder2.OpenComponent<MudIconButton>(199);
    __builder2.AddAttribute(200, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
    __builder2.AddAttribute(201, "Size", Size.Small);
    __builder2.AddAttribute(202, "Color", Color.Error);
    __builder2.AddAttribute(203, "aria-label", "Delete");
    // DeleteDeleteCode asks for confirmation before calling the API.
    __builder2.AddAttribute(204, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDeleteCode(code)));
    __builder2.AddAttribute(205, "Disabled", _loading);
    __builder2.CloseComponent();
    __builder2.AddMarkupContent(206, "\n        "); };

        // Sorting is server-side: the clicked header names a sort field and we refetch
        // the whole result set sorted that way, rather than reordering the current page
        // client-side.
        private Task OnSortChanged(GridSort sort)
        {
            // Replacing _sort also affects CanReorder, which needs display weight ascending.
            _sort = sort;
            // A new sort restarts at page 0.
            return LoadAsync(0);
        }

        /// <summary>
        /// Saves the layout under GridId first, then recomputes the rendered columns from it.
        /// </summary>
        private void OnColumnsChanged()
        {
            Layouts.Save(GridId, _layout);
            RebuildColumns();
        }

        protected override async Task OnInitializedAsync()
        {
            // Without a selected site, the page redirects to the site list and skips both layout
            // loading and the first fetch.
            if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }

            // Layout and columns are set before the first fetch, so the grid has its columns when
            // the first page arrives.
            _layout = Layouts.Load(GridId);
            RebuildColumns();

            await LoadAsync(0);
        }

        private async Task LoadAsync(int pageIndex)
        {
            // With no bearer token, no request is made. The result and error are cleared so only
            // the sign-in prompt renders, and _loading is left as it was.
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
            // Renders once before awaiting the API so the spinner and disabled buttons appear
            // during the request.
            StateHasChanged();

            // The request is built from the fields at this moment; a negative page index is sent
            // as 0.
            var req = new EntityListRequest_Api
            {
                Search = _search,
                SortBy = _sort.Field,
                SortDesc = _sort.Desc,
                PageIndex = pageIndex < 0 ? 0 : pageIndex,
                PageSize = _pageSize,
                IncludeInactive = _includeInactive,
            };

            var result = await Api.GetDeleteCodesAsync(req);
            if (result.Success && result.Value is not null)
            {
                _result = result.Value;
                // Taken from the request actually sent, not from the current fields, so later
                // edits to the search box or status do not change how the loaded list is
                // described.
                _loadedFiltered = !string.IsNullOrWhiteSpace(req.Search) || !req.IncludeInactive;
            }
            else
            {
                // On failure _result keeps the previous page, but the error branch renders in its
                // place.
                _error = result.Error ?? "Couldn't load delete codes.";
            }

            // Runs on both outcomes so the map always matches whatever _result now holds.
            RebuildRowIndex();

            _loading = false;
            StateHasChanged();
        }

        // After an edit/delete/reorder: refresh in place, keeping the current page.
        private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

        private Task OnPageSizeChanged(int size)
        {
            // A new page size restarts at page 0, because an old index may be past the end at the
            // new size. For example, 120 rows at size 20 have a page index 5, but at size 50 they
            // end at index 2.
            _pageSize = size;
            return LoadAsync(0);
        }

        // "#RRGGBB" swatch style for the Name column.
        private static string SwatchStyle(int argb)
        {
            // Masking with 0xFFFFFF drops the alpha byte, which also turns negative ARGB ints
            // positive; "X6" pads to six upper-case hex digits. Example: 0xFF336699 gives
            // "336699", and 0x000A0B0C gives "0A0B0C".
            string hex = (argb & 0xFFFFFF).ToString("X6");
            return "display:inline-block;width:14px;height:14px;border-radius:3px;border:1px solid rgba(0,0,0,.2);background:#" + hex + ";";
        }

        // ---------------------------------------------------------------- create/edit

        private async Task OpenCreate()
        {
            // The create dialog gets no parameters. Only a non-null, non-cancelled result counts
            // as created and triggers a reload of the current page.
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await Dialog.ShowAsync<DeleteCodeEditDialog>("New delete code", options);
            var result = await dialog.Result;
            if (result is not null && !result.Canceled)
            {
                Snackbar.Add("Delete code created.", Severity.Success);
                await ReloadAsync();
            }
        }

        private async Task OpenEdit(DeleteCode_Api code)
        {
            // Passes the clicked row to the dialog's DeleteCode parameter.
            var parameters = new DialogParameters<DeleteCodeEditDialog>
            {
                { x => x.DeleteCode, code },
            };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await Dialog.ShowAsync<DeleteCodeEditDialog>("Edit delete code", parameters, options);
            var result = await dialog.Result;
            // Cancelling or closing the dialog leaves the list untouched.
            if (result is not null && !result.Canceled)
            {
                Snackbar.Add("Delete code saved.", Severity.Success);
                await ReloadAsync();
            }
        }

        private async Task DeleteDeleteCode(DeleteCode_Api d)
        {
            // The name is HTML-encoded because the message is passed as a MarkupString and
            // rendered as markup. A blank name uses a generic label instead.
            string label = string.IsNullOrWhiteSpace(d.deletecode_name) ? "this delete code" : $"\"{System.Net.WebUtility.HtmlEncode(d.deletecode_name)}\"";
            var confirm = await Dialog.ShowMessageBoxAsync(
                "Delete delete code",
                (MarkupString)$"Delete {label}? This can't be undone.",
                yesText: "Delete",
                cancelText: "Cancel");
            // Both a cancel (false) and a dismissed box (null) stop here.
            if (confirm != true) return;

            var result = await Api.DeleteDeleteCodeAsync(d.deletecode_id);
            // Success needs both a successful call and a returned value not flagged IsError.
            if (result.Success && result.Value is { IsError: false })
            {
                Snackbar.Add("Delete code deleted.", Severity.Success);
                // If the deleted row was the only one on a page after the first, the previous page
                // is loaded; for example, deleting the lone row on page index 3 loads page 2.
                // Otherwise the current page is reloaded.
                if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                    await LoadAsync(_result.PageIndex - 1);
                else
                    await ReloadAsync();
            }
            else
            {
                // The message shown is the value's Message if present, then the call's Error, then
                // a fixed text.
                Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the delete code.", Severity.Error);
            }
        }

        // Reordering is local-then-server: the row moves immediately in the grid, then
        // the full new id order is posted and the page is reloaded from the server.
        private async Task Move(int index, int delta)
        {
            // Reordering works in place on the loaded page's item list.
            var codes = _result?.Items;
            if (codes is null) return;
            int target = index + delta;
            // Out-of-range moves are ignored. With 5 rows, Move(4, +1) gives target 5 and returns;
            // Move(-1, -1) from a missing id also returns.
            if (index < 0 || target < 0 || index >= codes.Count || target >= codes.Count) return;

            (codes[index], codes[target]) = (codes[target], codes[index]);
            // Example: Move(2, -1) swaps positions 2 and 1. The map is rebuilt and the grid
            // redrawn before the request is sent.
            RebuildRowIndex();
            StateHasChanged();

            // Posts the order of every loaded row, which is the whole list because CanReorder
            // requires TotalCount to equal the item count.
            var ids = codes.Select(x => x.deletecode_id).ToList();
            var result = await Api.ReorderDeleteCodesAsync(ids);
            if (!result.Success)
            {
                Snackbar.Add(result.Error ?? "Couldn't reorder delete codes.", Severity.Error);
            }
            // Reloads whether or not the reorder succeeded, so the grid ends up showing the order
            // the server returns.
            await ReloadAsync();
        }
    }
}
