/*
 * Shows a paged, sortable back-office list of modifier templates, with a name search and a status
 * filter, and offers where-used, edit, duplicate and delete actions on each row. On initialization
 * it sends the user to site selection if no site is picked, loads the saved column layout, reads
 * the usage and tab query values, loads the first page, and then reopens the where-used dialog if
 * the query named a template. LoadAsync is the one path to the server: sort, page, page-size,
 * search and reset actions all build one list request from the shared fields (_search,
 * _includeInactive, _sort, _pageSize) and store either the result or an error for BuildRenderTree
 * to show. While the where-used dialog is open, the URL is rewritten with replace navigation so
 * that a reload reopens it on the same tab.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Search text, status, sort and page size live only in fields and are not written to the URL, so
/// after a reload the list starts again from these defaults; only the usage dialog and its tab come
/// back from the query string.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/modifiertemplates")]
public class ModifierTemplates : ComponentBase
{
    /// <summary>
    /// Bound two-way to the search box. Typing only updates this field; nothing is fetched until
    /// Search, a sort or page change, or another action calls LoadAsync.
    /// </summary>
    private string? _search;
    /// <summary>
    /// Sent as PageSize on every request. It starts at 20 and changes only through the top pager's
    /// page-size picker, which also returns the list to page 0.
    /// </summary>
    private int _pageSize = 20;
    /// <summary>
    /// Shown as "Active and inactive" when true and "Active only" when false, and sent as
    /// IncludeInactive; false counts as one active filter on the Advanced badge.
    /// </summary>
    private bool _includeInactive = true;        // on by default: old ones may still be on buttons

    /// <summary>
    /// Sent as SortBy and SortDesc and handed to the grid for its header state. The default is
    /// ascending on the same field that the Name column uses as its sortField.
    /// </summary>
    private GridSort _sort = new("modifier_template_name", Desc: false);

    /// <summary>
    /// Only expands or collapses the advanced filter panel; toggling it never triggers a load.
    /// </summary>
    private bool _advanced;
    /// <summary>
    /// Set during list loads and during DuplicateTemplate. While true, the action buttons are
    /// disabled, and during a list load the body shows the spinner instead of the grid.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Set by LoadAsync when the API has no bearer token. It hides the New button and the filter
    /// bar and shows the sign-in prompt in place of the list.
    /// </summary>
    private bool _needsLogin;
    /// <summary>
    /// Cleared at the start of each load and set when the load fails. Because the body checks it
    /// before the result, a failed load hides the previous page behind the retry alert.
    /// </summary>
    private string? _error;
    /// <summary>
    /// The last page that loaded successfully. A failed load leaves it unchanged, and a missing
    /// token sets it to null.
    /// </summary>
    private PagedResult_Api<ModifierTemplate_Api>? _result;

    /// <summary>
    /// Each numeric first argument is a sequence number that Blazor uses to match frames between
    /// renders, so each call site keeps its own fixed value. The body shows exactly one state,
    /// chosen in this order: loading, error, sign-in, no access, then the result.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(2, "Modifier Templates"); }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "style", "padding:16px;");
        __builder.OpenComponent<AppBreadcrumbs>(6);
        __builder.AddComponentParameter(7, "Items", Crumbs.ModifierTemplates());
        __builder.CloseComponent();
        __builder.AddMarkupContent(8, "\r\n\r\n    ");

        // Header: back, title and the New button.
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "d-flex align-center mb-3");
        __builder.AddAttribute(11, "style", "gap:8px;");
        __builder.OpenComponent<BackButton>(12);
        __builder.AddComponentParameter(13, "IconOnly", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\r\n        ");
        __builder.OpenComponent<MudText>(15);
        __builder.AddComponentParameter(16, "Typo", Typo.h6);
        __builder.AddComponentParameter(17, "Class", "flex-grow-1");
        __builder.AddAttribute(18, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(19, "Modifier Templates"); }));
        __builder.CloseComponent();
        // New requires a signed-in session with both write and item access, and is disabled while
        // loading.
        if (!_needsLogin && Session.CanWrite && Session.CanAccessItems)
        {
            __builder.OpenComponent<MudButton>(20);
            __builder.AddComponentParameter(21, "Variant", Variant.Filled);
            __builder.AddComponentParameter(22, "Color", Color.Primary);
            __builder.AddComponentParameter(23, "Size", Size.Small);
            __builder.AddComponentParameter(24, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
            __builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
            __builder.AddComponentParameter(26, "Disabled", _loading);
            __builder.AddAttribute(27, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddMarkupContent(28, "\r\n                New\r\n            "); }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();

        // Filter bar.
        if (!_needsLogin && Session.CanAccessItems)
        {
            // The filter bar needs item access but not write access, so read-only users can still
            // search and page through the list.
            __builder.OpenComponent<MudPaper>(29);
            __builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
            __builder.AddComponentParameter(31, "Elevation", 1);
            __builder.AddAttribute(32, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(33, "div");
                __builder2.AddAttribute(34, "class", "d-flex flex-wrap align-end");
                __builder2.AddAttribute(35, "style", "gap:12px;");
                __builder2.OpenComponent<MudTextField<string>>(36);
                __builder2.AddComponentParameter(37, "Label", "Search name");
                __builder2.AddComponentParameter(38, "Margin", Margin.Dense);
                __builder2.AddComponentParameter(39, "Class", "flex-grow-1");
                __builder2.AddComponentParameter(40, "Style", "min-width:160px;");
                __builder2.AddComponentParameter(41, "Value", _search);
                // Writes the typed value straight into _search without loading.
                __builder2.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _search = __value));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n                ");
                __builder2.OpenComponent<MudBadge>(44);
                // The badge sits on the Advanced button, so a narrowing filter is still visible
                // when the panel is collapsed; it is hidden when the count is 0.
                __builder2.AddComponentParameter(45, "Content", _activeFilterCount);
                __builder2.AddComponentParameter(46, "Visible", _activeFilterCount > 0);
                __builder2.AddComponentParameter(47, "Color", Color.Primary);
                __builder2.AddComponentParameter(48, "Overlap", true);
                __builder2.AddAttribute(49, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudButton>(50);
                    // The button is filled while the panel is expanded and outlined while it is
                    // collapsed; the end icon switches together with it.
                    __builder3.AddComponentParameter(51, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
                    __builder3.AddComponentParameter(52, "Color", Color.Default);
                    __builder3.AddComponentParameter(53, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>");
                    __builder3.AddComponentParameter(54, "EndIcon", _advanced
                        ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>");
                    __builder3.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
                    __builder3.AddAttribute(56, "ChildContent", (RenderFragment)(__builder4 => { __builder4.AddMarkupContent(57, "\r\n                        Advanced\r\n                    "); }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(58, "\r\n                ");
                __builder2.OpenComponent<MudButton>(59);
                __builder2.AddComponentParameter(60, "Variant", Variant.Filled);
                __builder2.AddComponentParameter(61, "Color", Color.Primary);
                __builder2.AddComponentParameter(62, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                // Search always goes back to page 0, because the current page index may lie past
                // the end of the newly filtered total.
                __builder2.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                __builder2.AddComponentParameter(64, "Disabled", _loading);
                __builder2.AddAttribute(65, "ChildContent", (RenderFragment)(__builder3 => { __builder3.AddMarkupContent(66, "\r\n                    Search\r\n                "); }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(67, "\r\n                ");
                __builder2.OpenComponent<MudButton>(68);
                __builder2.AddComponentParameter(69, "Variant", Variant.Text);
                __builder2.AddComponentParameter(70, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
                // ResetFilters restores the search and status defaults and then reloads.
                __builder2.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
                __builder2.AddComponentParameter(72, "Disabled", _loading);
                __builder2.AddAttribute(73, "ChildContent", (RenderFragment)(__builder3 => { __builder3.AddContent(74, "Reset"); }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(75, "\r\n                ");
                // The picker gets every column, including hidden ones, together with the _layout
                // object itself. On Changed, OnColumnsChanged saves that same object and rebuilds
                // the visible set.
                __builder2.OpenComponent<ColumnPickerButton<ModifierTemplate_Api>>(76);
                __builder2.AddComponentParameter(77, "Columns", (IReadOnlyList<EntityColumn<ModifierTemplate_Api>>)_allColumns);
                __builder2.AddComponentParameter(78, "Layout", _layout);
                __builder2.AddComponentParameter(79, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(80, "\r\n\r\n            ");
                __builder2.OpenComponent<MudCollapse>(81);
                // Holds the status select. Choosing a status only sets the field; Search or
                // another reload applies it.
                __builder2.AddComponentParameter(82, "Expanded", _advanced);
                __builder2.AddAttribute(83, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(84, "div");
                    __builder3.AddAttribute(85, "class", "mt-4");
                    __builder3.OpenElement(86, "div");
                    __builder3.AddAttribute(87, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\r\n                                gap:8px 16px; align-items:start;");
                    __builder3.OpenComponent<MudSelect<bool>>(88);
                    __builder3.AddComponentParameter(89, "Label", "Status");
                    __builder3.AddComponentParameter(90, "Dense", true);
                    __builder3.AddComponentParameter(91, "Margin", Margin.Dense);
                    // true includes inactive templates and false limits the list to active ones.
                    __builder3.AddComponentParameter(92, "Value", _includeInactive);
                    __builder3.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, __value => _includeInactive = __value));
                    __builder3.AddAttribute(94, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudSelectItem<bool>>(95);
                        __builder4.AddComponentParameter(96, "Value", true);
                        __builder4.AddAttribute(97, "ChildContent", (RenderFragment)(__builder5 => { __builder5.AddContent(98, "Active and inactive"); }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(99, "\r\n                            ");
                        __builder4.OpenComponent<MudSelectItem<bool>>(100);
                        __builder4.AddComponentParameter(101, "Value", false);
                        __builder4.AddAttribute(102, "ChildContent", (RenderFragment)(__builder5 => { __builder5.AddContent(103, "Active only"); }));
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

        // Body: loading, error, sign-in, no access, or the list.
        if (_loading)
        {
            __builder.OpenElement(104, "div");
            __builder.AddAttribute(105, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            __builder.OpenComponent<MudProgressCircular>(106);
            __builder.AddComponentParameter(107, "Indeterminate", true);
            __builder.CloseComponent();
            __builder.AddMarkupContent(108, "\r\n            ");
            __builder.OpenComponent<MudText>(109);
            __builder.AddComponentParameter(110, "Class", "mt-2");
            __builder.AddAttribute(111, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddMarkupContent(112, "Loading…"); }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else if (_error != null)
        {
            // Retry always reloads page 0, not the page that failed.
            __builder.OpenComponent<ApiErrorAlert>(113);
            __builder.AddComponentParameter(114, "Error", _error);
            __builder.AddComponentParameter(115, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
            __builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            __builder.OpenComponent<MudAlert>(116);
            __builder.AddComponentParameter(117, "Severity", Severity.Info);
            __builder.AddComponentParameter(118, "Variant", Variant.Outlined);
            __builder.AddComponentParameter(119, "Class", "mb-3");
            __builder.AddAttribute(120, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddMarkupContent(121, "\r\n            Sign in to load this page.\r\n        "); }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(122, "\r\n        ");
            __builder.OpenComponent<MudButton>(123);
            __builder.AddComponentParameter(124, "Variant", Variant.Filled);
            __builder.AddComponentParameter(125, "Color", Color.Primary);
            __builder.AddComponentParameter(126, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
            // The current base-relative path is escaped into a single returnUrl value, so any
            // ?usage=…&tab=… it carries is not split apart by the login page's own query string.
            __builder.AddComponentParameter(127, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
            __builder.AddAttribute(128, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddMarkupContent(129, "\r\n            Sign in\r\n        "); }));
            __builder.CloseComponent();
        }
        else if (!Session.CanAccessItems)
        {
            // Shown to signed-in users without item access; no list is fetched for display, and no
            // actions are rendered.
            __builder.OpenComponent<MudAlert>(130);
            __builder.AddComponentParameter(131, "Severity", Severity.Warning);
            __builder.AddComponentParameter(132, "Variant", Variant.Outlined);
            __builder.AddAttribute(133, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddMarkupContent(134, "\r\n            You do not have permission to view this.\r\n        "); }));
            __builder.CloseComponent();
        }
        else if (_result is not null)
        {
            // An empty or missing item list shows only the info alert, with no pager or grid.
            if (_result.Items == null || _result.Items.Count == 0)
            {
                __builder.OpenComponent<MudAlert>(135);
                __builder.AddComponentParameter(136, "Severity", Severity.Info);
                __builder.AddComponentParameter(137, "Variant", Variant.Outlined);
                __builder.AddAttribute(138, "ChildContent", (RenderFragment)(__builder2 => { __builder2.AddContent(139, "No modifier templates found."); }));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<MudText>(140);
                __builder.AddComponentParameter(141, "Typo", Typo.subtitle2);
                __builder.AddComponentParameter(142, "Class", "mb-2");
                __builder.AddAttribute(143, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    // Uses TotalCount across all pages, not the number of items on this page. For
                    // example, 1 reads "1 modifier template" and 21 reads "21 modifier templates".
                    __builder2.AddContent(144, _result.TotalCount);
                    __builder2.AddContent(145, " modifier template");
                    __builder2.AddContent(146, _result.TotalCount == 1 ? "" : "s");
                }));
                __builder.CloseComponent();
                // The top pager also offers page size; the bottom pager only changes pages.
                // PageIndex comes from the server result, while PageSize comes from the local
                // field.
                __builder.OpenComponent<EntityPager>(147);
                __builder.AddComponentParameter(148, "PageIndex", _result.PageIndex);
                __builder.AddComponentParameter(149, "PageSize", _pageSize);
                __builder.AddComponentParameter(150, "TotalCount", _result.TotalCount);
                __builder.AddComponentParameter(151, "Disabled", _loading);
                __builder.AddComponentParameter(152, "ShowPageSize", true);
                // The chosen page index goes straight to LoadAsync, with the current filters and
                // sort.
                __builder.AddComponentParameter(153, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                __builder.AddComponentParameter(154, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                __builder.CloseComponent();
                // The grid receives only the visible columns. Sorting is reported back through
                // SortChanged and is carried out by the server through LoadAsync.
                __builder.OpenComponent<EntityGrid<ModifierTemplate_Api>>(155);
                __builder.AddComponentParameter(156, "Items", (IReadOnlyList<ModifierTemplate_Api>)_result.Items);
                __builder.AddComponentParameter(157, "Columns", (IReadOnlyList<EntityColumn<ModifierTemplate_Api>>)_visibleColumns);
                __builder.AddComponentParameter(158, "Sort", _sort);
                __builder.AddComponentParameter(159, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                // Clicking a row opens the editor only when RowClickEnabled is true, which means
                // write access.
                __builder.AddComponentParameter(160, "RowClick", EventCallback.Factory.Create<ModifierTemplate_Api>(this, OpenEdit));
                __builder.AddComponentParameter(161, "RowClickEnabled", Session.CanWrite);
                __builder.AddComponentParameter(162, "RowActions", _rowActions);
                __builder.AddComponentParameter(163, "ShowRowActions", true);
                __builder.AddComponentParameter(164, "Virtualize", true);
                __builder.CloseComponent();
                __builder.OpenComponent<EntityPager>(165);
                __builder.AddComponentParameter(166, "PageIndex", _result.PageIndex);
                __builder.AddComponentParameter(167, "PageSize", _pageSize);
                __builder.AddComponentParameter(168, "TotalCount", _result.TotalCount);
                __builder.AddComponentParameter(169, "Disabled", _loading);
                __builder.AddComponentParameter(170, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                __builder.CloseComponent();
            }
        }
        __builder.CloseElement();
    }
    
    /// <summary>
    /// Counts advanced filters that differ from their defaults. The status filter is the only one,
    /// so the count is 1 when "Active only" is chosen and 0 otherwise.
    /// </summary>
    private int _activeFilterCount => (!_includeInactive ? 1 : 0);

    /// <summary>
    /// Resets only the search and status to their defaults and reloads page 0. Sort, page size,
    /// column layout and the Advanced panel stay as they are.
    /// </summary>
    private Task ResetFilters()
    {
        _search = null;
        _includeInactive = true;
        return LoadAsync(0);
    }

    // ── Column options ──────────────────────────────────────────
    private const string GridId = "modifiertemplates";

    /// <summary>
    /// Replaced in OnInitializedAsync by the layout saved under GridId; this new instance serves
    /// only until then.
    /// </summary>
    private ColumnLayout _layout = new();
    /// <summary>
    /// Replaced as a whole by RebuildColumns rather than changed in place.
    /// </summary>
    private List<EntityColumn<ModifierTemplate_Api>> _allColumns = [];
    private List<EntityColumn<ModifierTemplate_Api>> _visibleColumns = [];

    /// <summary>
    /// Builds a fresh column list and keeps each column for which the layout, given the column's
    /// key and its default visibility, reports it as visible.
    /// </summary>
    private void RebuildColumns()
    {
        _allColumns = AllColumns();
        _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
    }

    /// <summary>
    /// Column keys are what the layout is queried and saved by, so a changed key no longer matches
    /// earlier saved layouts. Name renders blank or whitespace names as an em dash, sorts on the
    /// name field, and cannot be hidden. Steps shows the step count and is visible by default. Step
    /// names wraps the display text in a span with the eg-lines class. Description, Defaults only
    /// and Active read their fields directly.
    /// </summary>
    private static List<EntityColumn<ModifierTemplate_Api>> AllColumns() =>
    [
        // Sortable by its real column (the template name).
        EntityColumn<ModifierTemplate_Api>.Custom("name", "Name",
            t => __builder2 => { __builder2.AddContent(171, string.IsNullOrWhiteSpace(t.modifier_template_name) ? "—" : t.modifier_template_name); }, sortField: "modifier_template_name", hideable: false),

        EntityColumn<ModifierTemplate_Api>.Int("steps", "Steps", t => t.modifier_template_step_count, defaultVisible: true),
        EntityColumn<ModifierTemplate_Api>.Custom("stepnames", "Step names",
            t => __builder2 => { __builder2.OpenElement(172, "span"); __builder2.AddAttribute(173, "class", "eg-lines"); __builder2.AddContent(174, t.modifier_template_steps_display); __builder2.CloseElement(); },
            null, null, false, false, true, true, true, true),

        EntityColumn<ModifierTemplate_Api>.Text("descr", "Description", t => t.modifier_template_descr),
        EntityColumn<ModifierTemplate_Api>.Bool("defaultsonly", "Defaults only", t => t.modifier_template_is_defaults_only),
        EntityColumn<ModifierTemplate_Api>.Bool("active", "Active", t => t.modifier_template_is_active),
    ];

    // Where used / Edit / Duplicate / Delete — the per-row set; the write actions only with write access.
    private RenderFragment<ModifierTemplate_Api> _rowActions => template => __builder2 =>
    {
        // Where the template is used — every item that carries it, by name.
        __builder2.AddMarkupContent(175, "\r\n            ");
        // Where used is available to anyone who can see the grid, because it is read-only. It goes
        // through OpenUsage, so it also writes the deep link into the URL.
        __builder2.OpenComponent<MudTooltip>(176);
        __builder2.AddComponentParameter(177, "Text", "Where used");
        __builder2.AddAttribute(178, "ChildContent", (RenderFragment)(__builder3 =>
        {
            __builder3.OpenComponent<MudIconButton>(179);
            __builder3.AddComponentParameter(180, "Icon", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><path d=\"M7,9H2V7h5V9z M7,12H2v2h5V12z M20.59,19l-3.83-3.83C15.96,15.69,15.02,16,14,16c-2.76,0-5-2.24-5-5s2.24-5,5-5s5,2.24,5,5 c0,1.02-0.31,1.96-0.83,2.75L22,17.59L20.59,19z M17,11c0-1.65-1.35-3-3-3s-3,1.35-3,3s1.35,3,3,3S17,12.65,17,11z M2,19h10v-2H2 V19z\"/></g>");
            __builder3.AddComponentParameter(181, "Size", Size.Small);
            __builder3.AddComponentParameter(182, "Color", Color.Default);
            __builder3.AddComponentParameter(183, "aria-label", "Where used");
            __builder3.AddComponentParameter(184, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenUsage(template)));
            __builder3.AddComponentParameter(185, "Disabled", _loading);
            __builder3.CloseComponent();
        }));
        __builder2.CloseComponent();
        // Edit, Duplicate and Delete follow the same write check as RowClickEnabled.
        if (Session.CanWrite)
        {
            __builder2.OpenComponent<MudIconButton>(186);
            __builder2.AddComponentParameter(187, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
            __builder2.AddComponentParameter(188, "Size", Size.Small);
            __builder2.AddComponentParameter(189, "Color", Color.Primary);
            __builder2.AddComponentParameter(190, "aria-label", "Edit");
            __builder2.AddComponentParameter(191, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(template)));
            __builder2.AddComponentParameter(192, "Disabled", _loading);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(193, "\r\n                ");
            __builder2.OpenComponent<MudTooltip>(194);
            __builder2.AddComponentParameter(195, "Text", "Duplicate");
            __builder2.AddAttribute(196, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<MudIconButton>(197);
                __builder3.AddComponentParameter(198, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>");
                __builder3.AddComponentParameter(199, "Size", Size.Small);
                __builder3.AddComponentParameter(200, "Color", Color.Primary);
                __builder3.AddComponentParameter(201, "aria-label", "Duplicate");
                // Duplicating creates a server copy and navigates to its editor; the list is not
                // reloaded here.
                __builder3.AddComponentParameter(202, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateTemplate(template)));
                __builder3.AddComponentParameter(203, "Disabled", _loading);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(204, "\r\n                ");
            __builder2.OpenComponent<MudIconButton>(205);
            __builder2.AddComponentParameter(206, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
            __builder2.AddComponentParameter(207, "Size", Size.Small);
            __builder2.AddComponentParameter(208, "Color", Color.Error);
            __builder2.AddComponentParameter(209, "aria-label", "Delete");
            // Delete asks for confirmation first; see DeleteTemplate.
            __builder2.AddComponentParameter(210, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTemplate(template)));
            __builder2.AddComponentParameter(211, "Disabled", _loading);
            __builder2.CloseComponent();
        }
    };

    /// <summary>
    /// A new ordering moves rows between pages, so the list restarts at page 0.
    /// </summary>
    private Task OnSortChanged(GridSort sort) { _sort = sort; return LoadAsync(0); }

    /// <summary>
    /// Saves the layout under GridId so the choice survives reloads, then rebuilds the visible
    /// columns so the next render of the grid uses them.
    /// </summary>
    private void OnColumnsChanged()
    {
        Layouts.Save(GridId, _layout);
        RebuildColumns();
    }

    // ── Where-used dialog deep link ─────────────────────────────
    // Reloading the page keeps the template's usage dialog open, on the same tab,
    // instead of dropping back to a closed list: ?usage=<id>[&tab=<1|2>].
    [SupplyParameterFromQuery(Name = "usage")]
    public string? UsageQuery { get; set; }

    /// <summary>
    /// The tab query is used only when it is greater than 0; a missing, zero or negative value
    /// opens the dialog's first tab.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public int? UsageTabQuery { get; set; }

    /// <summary>
    /// Guid.Empty means no usage dialog is open. Guid.TryParse leaves Guid.Empty for a missing or
    /// malformed usage value, so nothing is restored in that case.
    /// </summary>
    private Guid _usageId;
    /// <summary>
    /// Passed to the dialog as InitialTab, and written to the URL only when it is greater than 0.
    /// </summary>
    private int _usageTab;

    /// <summary>
    /// The order matters. The site check runs first, the layout is loaded before the first load so
    /// the grid starts with the saved columns, the query is parsed before loading, and the dialog
    /// is restored only after LoadAsync so the template's name can be looked up in the loaded page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        _layout = Layouts.Load(GridId);
        RebuildColumns();
        Guid.TryParse(UsageQuery, out _usageId);
        // For example, tab=2 gives 2, while tab=0, tab=-1 or no tab gives 0.
        _usageTab = (UsageTabQuery is > 0) ? UsageTabQuery.Value : 0;
        await LoadAsync();
        await RestoreUsageDialogAsync();    // deep link back into the open dialog
    }

    /// <summary>
    /// The name is looked up only in the current page. If the template is on another page, or the
    /// load failed, the dialog still opens, with the plain "Where used" title.
    /// </summary>
    private Task RestoreUsageDialogAsync()
    {
        if (_usageId == Guid.Empty) return Task.CompletedTask;
        var template = _result?.Items?.FirstOrDefault(t => t.modifier_template_id == _usageId);
        return ShowUsageDialogAsync(_usageId, template?.modifier_template_name);
    }

    /// <summary>
    /// Uses replace: true so opening and closing the dialog rewrites the current history entry
    /// instead of adding new ones. For example, an id with _usageTab 2 gives
    /// backoffice/modifiertemplates?usage=&lt;id&gt;&amp;tab=2, and no id gives the bare path.
    /// </summary>
    private void SyncUrl(Guid? usageId = null)
    {
        var qs = new List<string>();
        if (usageId is Guid id && id != Guid.Empty)
        {
            qs.Add($"usage={id}");
            if (_usageTab > 0) qs.Add($"tab={_usageTab}");
        }
        Nav.NavigateTo("backoffice/modifiertemplates" + (qs.Count > 0 ? "?" + string.Join("&", qs) : ""),
            forceLoad: false, replace: true);
    }

    /// <summary>
    /// Opens the dialog for a grid row, using the row's own id and name.
    /// </summary>
    private Task OpenUsage(ModifierTemplate_Api t) => ShowUsageDialogAsync(t.modifier_template_id, t.modifier_template_name);

    /// <summary>
    /// Records the id and writes the deep link before showing the dialog, then waits for it to
    /// close. A returned route becomes a navigation that keeps the deep link in the URL; any other
    /// close clears the usage state and the query string.
    /// </summary>
    private async Task ShowUsageDialogAsync(Guid templateId, string? templateName)
    {
        _usageId = templateId;
        SyncUrl(templateId);
        var parameters = new DialogParameters<ModifierTemplateUsageDialog>
        {
            { x => x.TemplateId, templateId },
            { x => x.TemplateName, templateName },
            { x => x.InitialTab, _usageTab }
        };
        // The URL changes with the dialog open (SyncUrl), so navigation must not close it.
        var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true, CloseOnNavigation = false };
        // For example, a template named "Pizza" gets the title "Where used — Pizza", and a blank
        // name gets "Where used".
        var title = string.IsNullOrWhiteSpace(templateName) ? "Where used" : $"Where used — {templateName}";
        var dlg = await Dialog.ShowAsync<ModifierTemplateUsageDialog>(title, parameters, options);
        // Waiting here keeps _usageId set, and the URL deep-linked, for as long as the dialog is
        // open.
        var result = await dlg.Result;
        // A user tap on a row gives back a navigation request naming the editor;
        // close without leaving the page → clear usage and drop the ?usage= from URL.
        if (result is { Canceled: false } && result.Data is ModifierTemplateUsageDialog.UsageNav nav
            && !string.IsNullOrWhiteSpace(nav.Route))
        {
            // The tab comes from the dialog, so coming back reopens the dialog on the tab that was
            // being viewed.
            _usageTab = nav.Tab;
            SyncUrl(templateId);            // keep the deep link in case leaving fails
            Nav.NavigateTo(nav.Route);
            return;
        }
        // Cancel, the close button, or a result without a route all end here and return the page
        // to a plain list URL.
        _usageId = Guid.Empty;
        _usageTab = 0;
        SyncUrl();
    }

    // ── Data ────────────────────────────────────────────────────
    private async Task LoadAsync(int pageIndex = 0)
    {
        // Without a token no request is sent; both the result and the error are cleared, so only
        // the sign-in prompt is shown.
        if (string.IsNullOrEmpty(Api.BearerToken))
        {
            _needsLogin = true; _result = null; _error = null; return;
        }
        _needsLogin = false;
        // StateHasChanged runs before the await so the spinner appears at once, without waiting
        // for the handler to finish.
        _loading = true;
        _error = null;
        StateHasChanged();

        // A negative page index is raised to 0; for example, -1 becomes page 0.
        var request = new EntityListRequest_Api
        {
            Search = _search, 
            SortBy = _sort.Field, 
            SortDesc = _sort.Desc,
            PageIndex = pageIndex < 0 ? 0 : pageIndex, 
            PageSize = _pageSize, 
            IncludeInactive = _includeInactive
        };

        // Only a successful call with a value replaces _result. Otherwise the server's error text,
        // or a fixed fallback, is shown, and the old result is kept but hidden.
        var r = await Api.GetModifierTemplatesAsync(request);
        if (r.Success && r.Value is not null)
            _result = r.Value;
        else
            _error = r.Error ?? "Couldn't load modifier templates.";
        _loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads the current page, or page 0 if nothing has loaded yet.
    /// </summary>
    private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

    /// <summary>
    /// Returns to page 0, because the old page index may lie past the end once pages are larger.
    /// </summary>
    private Task OnPageSizeChanged(int size)
    {
        _pageSize = size;
        return LoadAsync();
    }

    /// <summary>
    /// Opens the editor route for a new template.
    /// </summary>
    private void OpenCreate() => Nav.NavigateTo("backoffice/modifiertemplates/new");

    /// <summary>
    /// Opens the editor for the row's template id.
    /// </summary>
    private void OpenEdit(ModifierTemplate_Api t) => Nav.NavigateTo($"backoffice/modifiertemplates/{t.modifier_template_id}");

    /// <summary>
    /// Fetches the full template by id instead of copying the grid row, builds the copy with
    /// MenuEditorShared.CopyOfTemplate, creates it, and opens the new one's editor. The finally
    /// block clears _loading on every exit, including the early return.
    /// </summary>
    private async Task DuplicateTemplate(ModifierTemplate_Api t)
    {
        _loading = true;
        try
        {
            var get = await Api.GetModifierTemplateAsync(t.modifier_template_id);
            if (!get.Success || get.Value?.Item is null)
            {
                Snackbar.Add(get.Error ?? "Couldn't load the template to copy.", Severity.Error);
                return;
            }
            // The copy is what gets sent to create; the fetched original is not changed on the
            // server.
            var copy = MenuEditorShared.CopyOfTemplate(get.Value.Item);
            var save = await Api.CreateModifierTemplateAsync(copy);
            if (save.Success && save.Value?.Item is ModifierTemplate_Api created)
            {
                // The toast uses the name returned by the server, which may differ from the source
                // name.
                Snackbar.Add($"Duplicated as \"{created.modifier_template_name}\".", Severity.Success);
                Nav.NavigateTo($"backoffice/modifiertemplates/{created.modifier_template_id}");
            }
            else Snackbar.Add(save.Error ?? "Couldn't duplicate the template.", Severity.Error);
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// The name is HTML-encoded because the message is passed as a MarkupString and rendered as raw
    /// markup; a name containing &lt;b&gt; is shown as literal text.
    /// </summary>
    private async Task DeleteTemplate(ModifierTemplate_Api t)
    {
        var name = string.IsNullOrWhiteSpace(t.modifier_template_name) ? "this modifier template" : $"\"{WebUtility.HtmlEncode(t.modifier_template_name)}\"";
        var ok = await Dialog.ShowMessageBoxAsync("Delete modifier template", (MarkupString)$"Delete {name} and all its steps and buttons? This can't be undone.", yesText: "Delete", cancelText: "Cancel");
        // ok is a nullable bool; only an explicit yes continues, and Cancel or dismissing the box
        // stops here.
        if (ok != true) return;
        var r = await Api.DeleteModifierTemplateAsync(t.modifier_template_id);
        if (r.Success)
        {
            Snackbar.Add("Modifier template deleted.", Severity.Success);
            // If the deleted row was the only one on a page after the first, the previous page is
            // loaded; for example, the only row on page 3 leads to page 2. Otherwise the same page
            // is reloaded.
            if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                await LoadAsync(_result.PageIndex - 1);
            else
                await ReloadAsync();
        }
        else Snackbar.Add(r.Error ?? "Couldn't delete the modifier template.", Severity.Error);
    }

    /// <summary>
    /// Supplies the layouts that OnInitializedAsync loads and OnColumnsChanged saves under GridId.
    /// </summary>
    [Inject] private GridColumnLayoutService Layouts { get; set; } = null!;
    /// <summary>
    /// Its CanWrite and CanAccessItems flags decide which controls and states BuildRenderTree
    /// renders.
    /// </summary>
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    /// <summary>
    /// Holds the bearer token and site selection that the page checks, and makes every list, get,
    /// create and delete call.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = null!;
}
