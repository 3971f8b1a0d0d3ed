/*
 * Renders the back-office denominations page as a hand-built Blazor render tree and drives it from
 * a small set of fields. OnInitializedAsync sends the user to the site picker when no site is
 * chosen; otherwise it loads the saved column layout, builds the column lists and fetches page 0.
 * LoadAsync turns the search text, sort, page size and status filter into one list request, then
 * stores either the page or an error message. BuildRenderTree reads those fields to pick a single
 * body state. Editing the filters only changes fields; the grid changes only after Search, Reset,
 * a sort or page change, or a successful dialog or delete.
 */
using JalsaLix.Waiter.Shared;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using JalsaLix.ApiContracts;
using StandardPure;
using QRCoder;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    /// <summary>Banknotes master list: a header with the New action, a search + Advanced filters
    /// panel (Status), the columns picker, and a paged grid.</summary>
    [Microsoft.AspNetCore.Components.Layout(typeof(LoginLayout))]
    [Route("/backoffice/denominations")]
    public class Denominations : ComponentBase
    {
        /// <summary>
        /// Loads and saves this grid's column layout under GridId; it is read once at start-up and
        /// written each time the column picker reports a change.
        /// </summary>
        [Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
        [Inject] private WaiterSession Session { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IDialogService Dialog { get; set; } = default!;
        [Inject] private AppCrumbs Crumbs { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Supplies the site check, the bearer token and the list and delete calls that this page
        /// makes.
        /// </summary>
        [Inject] private JalsaLixApi Api { get; set; } = default!;

        /// <summary>
        /// Null until the first successful load, and set back to null when no token is present. Its
        /// PageIndex is what ReloadAsync and DeleteItem use to stay on or step back from the
        /// current page.
        /// </summary>
        private PagedResult_Api<Banknote_Api>? _result;
        /// <summary>
        /// True only while a list request is in flight; it switches the body to the spinner and
        /// disables the New, Search, Reset, pager and row buttons.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set by LoadAsync when there is no bearer token. It hides the New button and the filter
        /// panel, and shows the sign-in prompt in the body.
        /// </summary>
        private bool _needsLogin;
        /// <summary>
        /// Non-null shows the error alert with a retry button; each load clears it before the
        /// request starts.
        /// </summary>
        private string? _error;
        /// <summary>
        /// Sent with every request; only the top pager's size selector changes it, and that reload
        /// starts again at page 0.
        /// </summary>
        private int _pageSize = 20;
        private bool _includeInactive = true; // a denomination list with inactive rows hidden
                                                 // reads as missing rows, so the default shows all
        private GridSort _sort = new("banknote_rate");

        // Advanced + search.
        private string? _search;
        /// <summary>
        /// Only affects rendering: it expands the collapse panel and switches the toggle's variant
        /// and arrow icon. It is never sent to the API.
        /// </summary>
        private bool _advanced; // whether the Advanced panel is expanded (header toggle)
        // Column layout (GridColumnLayoutService).
        private const string GridId = "denominations";
        /// <summary>
        /// Replaced by the saved layout in OnInitializedAsync. It is also handed to the column
        /// picker, and OnColumnsChanged saves it in whatever state it has when the picker reports a
        /// change.
        /// </summary>
        private ColumnLayout _layout = new();
        /// <summary>
        /// Every column, passed to the picker so hidden columns can be turned back on.
        /// </summary>
        private List<EntityColumn<Banknote_Api>> _allColumns = new();
        /// <summary>
        /// The subset the grid draws, filtered from _allColumns by RebuildColumns.
        /// </summary>
        private List<EntityColumn<Banknote_Api>> _visibleColumns = new();

        // Advanced badge: filters that deviate from the default.
        private int _activeFilterCount => (!_includeInactive ? 1 : 0);

        /// <summary>
        /// Each frame carries a constant sequence number that Blazor's diffing uses to match frames
        /// between renders. New frames need fixed literal numbers, never computed ones. The nested
        /// lambdas (w, badge, panel, items, t) write through their own builders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(w => w.AddContent(2, "Denominations")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "padding:16px;");
            builder.OpenComponent<AppBreadcrumbs>(6);
            // Breadcrumb items come from the shared crumbs service, not from this page.
            builder.AddComponentParameter(7, "Items", Crumbs.Denominations());
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n\n    ");

            // Header row: back, title, New.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex align-center mb-3");
            builder.AddAttribute(11, "style", "gap:8px;");
            builder.OpenComponent<BackButton>(12);
            builder.AddComponentParameter(13, "IconOnly", true);
            builder.CloseComponent();
            builder.AddMarkupContent(14, "\n        ");
            builder.OpenComponent<MudText>(15);
            builder.AddComponentParameter(16, "Typo", Typo.h6);
            builder.AddComponentParameter(17, "Class", "flex-grow-1");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(w => w.AddContent(19, "Denominations")));
            builder.CloseComponent();
            // New appears only when the user is signed in, has write access and has payments
            // access.
            if (!_needsLogin && Session.CanWrite && Session.CanAccessPayments)
            {
                builder.OpenComponent<MudButton>(20);
                builder.AddComponentParameter(21, "Variant", Variant.Filled);
                builder.AddComponentParameter(22, "Color", Color.Primary);
                builder.AddComponentParameter(23, "Size", MudBlazor.Size.Small);
                builder.AddComponentParameter(24, "StartIcon", MudBlazor.Icons.Material.Filled.Add);
                builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
                builder.AddComponentParameter(26, "Disabled", _loading);
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(w => w.AddContent(28, "New")));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Search + Advanced filters panel.
            if (!_needsLogin && Session.CanAccessPayments)
            {
                // Uses the same login and payment checks as the body chain, so the filters never
                // show above a sign-in or permission message.
                builder.OpenComponent<MudPaper>(29);
                builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
                builder.AddComponentParameter(31, "Elevation", 1);
                builder.AddAttribute(32, "ChildContent", (RenderFragment)(w =>
                {
                    w.OpenElement(33, "div");
                    w.AddAttribute(34, "class", "d-flex flex-wrap align-end");
                    w.AddAttribute(35, "style", "gap:12px;");
                    w.OpenComponent<MudTextField<string>>(36);
                    w.AddComponentParameter(37, "Label", "Search name");
                    w.AddComponentParameter(38, "Margin", Margin.Dense);
                    w.AddComponentParameter(39, "Class", "flex-grow-1");
                    w.AddComponentParameter(40, "Style", "min-width:160px;");
                    w.AddComponentParameter(41, "Value", _search);
                    // Only stores the text; the list is not refetched until Search is clicked.
                    w.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
                    w.CloseComponent();
                    w.AddMarkupContent(43, "\n                ");
                    w.OpenComponent<MudBadge>(44);
                    // Shows 1 when "Active only" is selected and is hidden at 0, which is the
                    // default "Active and inactive" state.
                    w.AddComponentParameter(45, "Content", _activeFilterCount);
                    w.AddComponentParameter(46, "Visible", _activeFilterCount > 0);
                    w.AddComponentParameter(47, "Color", Color.Primary);
                    w.AddComponentParameter(48, "Overlap", true);
                    w.AddAttribute(49, "ChildContent", (RenderFragment)(badge =>
                    {
                        badge.OpenComponent<MudButton>(50);
                        badge.AddComponentParameter(51, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
                        badge.AddComponentParameter(52, "Color", Color.Default);
                        badge.AddComponentParameter(53, "StartIcon", MudBlazor.Icons.Material.Filled.Tune);
                        badge.AddComponentParameter(54, "EndIcon", _advanced ? MudBlazor.Icons.Material.Filled.ExpandLess : MudBlazor.Icons.Material.Filled.ExpandMore);
                        // Flips the panel open or closed with no reload; the event callback
                        // re-renders the page.
                        badge.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _advanced = !_advanced));
                        badge.AddAttribute(56, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(57, "\n                        Advanced\n                    ")));
                        badge.CloseComponent();
                    }));
                    w.CloseComponent();
                    w.AddMarkupContent(58, "\n                ");
                    w.OpenComponent<MudButton>(59);
                    w.AddComponentParameter(60, "Variant", Variant.Filled);
                    w.AddComponentParameter(61, "Color", Color.Primary);
                    w.AddComponentParameter(62, "StartIcon", MudBlazor.Icons.Material.Filled.Search);
                    // Starts again from page 0 because a new search can shrink the total count
                    // below the current page.
                    w.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
                    w.AddComponentParameter(64, "Disabled", _loading);
                    w.AddAttribute(65, "ChildContent", (RenderFragment)(t => t.AddContent(66, "Search")));
                    w.CloseComponent();
                    w.AddMarkupContent(67, "\n                ");
                    w.OpenComponent<MudButton>(68);
                    w.AddComponentParameter(69, "Variant", Variant.Text);
                    w.AddComponentParameter(70, "StartIcon", MudBlazor.Icons.Material.Filled.Clear);
                    w.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
                    w.AddComponentParameter(72, "Disabled", _loading);
                    w.AddAttribute(73, "ChildContent", (RenderFragment)(t => t.AddContent(74, "Reset")));
                    w.CloseComponent();
                    w.AddMarkupContent(75, "\n                ");
                    w.OpenComponent<ColumnPickerButton<Banknote_Api>>(76);
                    w.AddComponentParameter(77, "Columns", _allColumns);
                    w.AddComponentParameter(78, "Layout", _layout);
                    // The picker reports changes through OnColumnsChanged, which saves and then
                    // rebuilds the visible columns.
                    w.AddComponentParameter(79, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
                    w.CloseComponent();
                    w.CloseElement();
                    w.AddMarkupContent(80, "\n\n            ");
                    w.OpenComponent<MudCollapse>(81);
                    w.AddComponentParameter(82, "Expanded", _advanced);
                    w.AddAttribute(83, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenElement(84, "div");
                        panel.AddAttribute(85, "class", "mt-4");
                        panel.OpenElement(86, "div");
                        panel.AddAttribute(87, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\n                                gap:8px 16px; align-items:start;");
                        panel.OpenComponent<MudSelect<bool>>(88);
                        panel.AddComponentParameter(89, "Label", "Status");
                        panel.AddComponentParameter(90, "Dense", true);
                        panel.AddComponentParameter(91, "Margin", Margin.Dense);
                        panel.AddComponentParameter(92, "Value", _includeInactive);
                        // true means inactive rows are included. Like the search text, the new
                        // value takes effect only on the next Search or other reload.
                        panel.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _includeInactive = value));
                        panel.AddAttribute(94, "ChildContent", (RenderFragment)(items =>
                        {
                            items.OpenComponent<MudSelectItem<bool>>(95);
                            items.AddComponentParameter(96, "Value", true);
                            items.AddAttribute(97, "ChildContent", (RenderFragment)(t => t.AddContent(98, "Active and inactive")));
                            items.CloseComponent();
                            items.AddMarkupContent(99, "\n                            ");
                            items.OpenComponent<MudSelectItem<bool>>(100);
                            items.AddComponentParameter(101, "Value", false);
                            items.AddAttribute(102, "ChildContent", (RenderFragment)(t => t.AddContent(103, "Active only")));
                            items.CloseComponent();
                        }));
                        panel.CloseComponent();
                        panel.CloseElement();
                        panel.CloseElement();
                    }));
                    w.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // Body: loading, error, sign-in, permission, empty or the grid.
            if (_loading)
            {
                // The body branches are checked in order and the first match wins. A load in
                // progress shows the spinner even if an old error or result is still held.
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
                builder.OpenComponent<MudProgressCircular>(106);
                builder.AddComponentParameter(107, "Indeterminate", true);
                builder.CloseComponent();
                builder.OpenComponent<MudText>(108);
                builder.AddComponentParameter(109, "Class", "mt-2");
                builder.AddAttribute(110, "ChildContent", (RenderFragment)(w => w.AddMarkupContent(111, "Loading…")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_error != null)
            {
                // Retry reloads from page 0 rather than the page that failed.
                builder.OpenComponent<ApiErrorAlert>(112);
                builder.AddComponentParameter(113, "Error", _error);
                builder.AddComponentParameter(114, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
                builder.CloseComponent();
            }
            else if (_needsLogin)
            {
                builder.OpenComponent<MudAlert>(115);
                builder.AddComponentParameter(116, "Severity", Severity.Info);
                builder.AddComponentParameter(117, "Variant", Variant.Outlined);
                builder.AddComponentParameter(118, "Class", "mb-3");
                builder.AddAttribute(119, "ChildContent", (RenderFragment)(w => w.AddContent(120, "Sign in to load this page.")));
                builder.CloseComponent();
                builder.AddMarkupContent(121, "\n        ");
                builder.OpenComponent<MudButton>(122);
                builder.AddComponentParameter(123, "Variant", Variant.Filled);
                builder.AddComponentParameter(124, "Color", Color.Primary);
                builder.AddComponentParameter(125, "StartIcon", MudBlazor.Icons.Material.Filled.Login);
                builder.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
                builder.AddAttribute(127, "ChildContent", (RenderFragment)(w => w.AddContent(128, "Sign in")));
                builder.CloseComponent();
            }
            else if (!Session.CanAccessPayments)
            {
                // Reached only when the user is signed in, nothing is loading and there is no
                // error.
                builder.OpenComponent<MudAlert>(129);
                builder.AddComponentParameter(130, "Severity", Severity.Warning);
                builder.AddComponentParameter(131, "Variant", Variant.Outlined);
                builder.AddAttribute(132, "ChildContent", (RenderFragment)(w => w.AddMarkupContent(133, "\n            You do not have permission to view this.\n        ")));
                builder.CloseComponent();
            }
            else if (_result is not null)
            {
                // A null Items list is treated the same as an empty one.
                if (_result.Items == null || _result.Items.Count == 0)
                {
                    builder.OpenComponent<MudAlert>(134);
                    builder.AddComponentParameter(135, "Severity", Severity.Info);
                    builder.AddComponentParameter(136, "Variant", Variant.Outlined);
                    builder.AddAttribute(137, "ChildContent", (RenderFragment)(w => w.AddContent(138, "No denominations found.")));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudText>(139);
                    builder.AddComponentParameter(140, "Typo", Typo.subtitle2);
                    builder.AddComponentParameter(141, "Class", "mb-2");
                    builder.AddAttribute(142, "ChildContent", (RenderFragment)(w =>
                    {
                        // Uses TotalCount across all pages rather than this page's row count. For
                        // example, 1 gives "1 denomination" and 3 gives "3 denominations".
                        w.AddContent(143, _result.TotalCount);
                        w.AddContent(144, " denomination");
                        w.AddContent(145, _result.TotalCount == 1 ? "" : "s");
                    }));
                    builder.CloseComponent();
                    // The top pager is the only one with a page-size selector. Both pagers pass
                    // the chosen page index straight to LoadAsync.
                    builder.OpenComponent<EntityPager>(146);
                    builder.AddComponentParameter(147, "PageIndex", _result.PageIndex);
                    builder.AddComponentParameter(148, "PageSize", _pageSize);
                    builder.AddComponentParameter(149, "TotalCount", _result.TotalCount);
                    builder.AddComponentParameter(150, "Disabled", _loading);
                    builder.AddComponentParameter(151, "ShowPageSize", true);
                    builder.AddComponentParameter(152, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                    builder.AddComponentParameter(153, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
                    builder.CloseComponent();
                    // Rows can be clicked and show action buttons only for users with write
                    // access. Header sort clicks go to OnSortChanged, which refetches from the
                    // server.
                    builder.OpenComponent<EntityGrid<Banknote_Api>>(154);
                    builder.AddComponentParameter(155, "Items", _result.Items);
                    builder.AddComponentParameter(156, "Columns", _visibleColumns);
                    builder.AddComponentParameter(157, "Sort", _sort);
                    builder.AddComponentParameter(158, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
                    builder.AddComponentParameter(159, "RowClick", EventCallback.Factory.Create<Banknote_Api>(this, OpenEdit));
                    builder.AddComponentParameter(160, "RowClickEnabled", Session.CanWrite);
                    // A property, so each render builds a new fragment that reads the current
                    // _loading value.
                    builder.AddComponentParameter(161, "RowActions", _rowActions);
                    builder.AddComponentParameter(162, "ShowRowActions", Session.CanWrite);
                    builder.AddComponentParameter(163, "Virtualize", true);
                    builder.CloseComponent();
                    builder.OpenComponent<EntityPager>(164);
                    builder.AddComponentParameter(165, "PageIndex", _result.PageIndex);
                    builder.AddComponentParameter(166, "PageSize", _pageSize);
                    builder.AddComponentParameter(167, "TotalCount", _result.TotalCount);
                    builder.AddComponentParameter(168, "Disabled", _loading);
                    builder.AddComponentParameter(169, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
                    builder.CloseComponent();
                }
            }
            // Closes the padded div opened at the top of the page.
            builder.CloseElement();
        }

        /// <summary>Resets every filter to its default and reloads.</summary>
        private Task ResetFilters()
        {
            // Clears only the search text and the status filter; the sort, page size, column
            // layout and the panel's open state are kept.
            _search = null;
            _includeInactive = true;
            return LoadAsync(0);
        }

        /// <summary>Recomputes the visible column set from the saved layout + the default flags.</summary>
        private void RebuildColumns()
        {
            // Creates new column objects each time and keeps, in definition order, those for which
            // the layout's IsVisible answers true given the column's key and default visibility.
            _allColumns = AllColumns();
            _visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
        }

        /// <summary>
        /// The keys name, rate, kind and active are what IsVisible is queried with, so renaming a
        /// key changes which saved setting applies. Only Name and Value get server sort fields
        /// here, and Value's field matches the page's default sort. A blank name renders as a dash.
        /// </summary>
        private static List<EntityColumn<Banknote_Api>> AllColumns() => new()
        {
            EntityColumn<Banknote_Api>.Custom("name", "Name",
                b => (RenderFragment)(w => w.AddContent(0, string.IsNullOrWhiteSpace(b.banknote_name) ? "—" : b.banknote_name)),
                sortField: "banknote_name"),
            EntityColumn<Banknote_Api>.Num("rate", "Value", b => b.banknote_rate, "banknote_rate"),
            EntityColumn<Banknote_Api>.Text("kind", "Kind", b => b.banknote_is_coin ? "Coin" : "Note"),
            EntityColumn<Banknote_Api>.Bool("active", "Active", b => b.banknote_is_active),
        };

        /// <summary>
        /// Each row gets Edit and Delete buttons; the lambda captures that row's banknote so the
        /// clicks act on the right item.
        /// </summary>
        private RenderFragment<Banknote_Api> _rowActions => banknote => w =>
        {
            w.AddMarkupContent(0, "\n            ");
            w.OpenComponent<MudIconButton>(1);
            w.AddComponentParameter(2, "Icon", MudBlazor.Icons.Material.Filled.Edit);
            w.AddComponentParameter(3, "Size", MudBlazor.Size.Small);
            w.AddComponentParameter(4, "Color", MudBlazor.Color.Primary);
            w.AddComponentParameter(5, "aria-label", "Edit");
            w.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(banknote)));
            w.AddComponentParameter(7, "Disabled", _loading);
            w.CloseComponent();
            w.AddMarkupContent(8, "\n            ");
            w.OpenComponent<MudIconButton>(9);
            w.AddComponentParameter(10, "Icon", MudBlazor.Icons.Material.Filled.Delete);
            w.AddComponentParameter(11, "Size", MudBlazor.Size.Small);
            w.AddComponentParameter(12, "Color", MudBlazor.Color.Error);
            w.AddComponentParameter(13, "aria-label", "Delete");
            w.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(banknote)));
            w.AddComponentParameter(15, "Disabled", _loading);
            w.CloseComponent();
            w.AddMarkupContent(16, "\n        ");
        };

        /// <summary>
        /// Stores the grid's new sort and refetches from page 0.
        /// </summary>
        private Task OnSortChanged(GridSort sort) { _sort = sort; return LoadAsync(0); }

        /// <summary>
        /// Saves before rebuilding so that the stored layout and the drawn columns agree.
        /// </summary>
        private void OnColumnsChanged() { Layouts.Save(GridId, _layout); RebuildColumns(); }

        /// <summary>
        /// When no site is selected, it navigates away and returns before loading the layout, so
        /// the column lists stay empty and nothing is fetched.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!Api.IsSiteSelected) // no site yet - redirect to the site picker
            {
                Nav.NavigateTo("sites");
                return;
            }
            // The layout must be loaded before RebuildColumns, or visibility would be computed
            // against the empty default layout.
            _layout = Layouts.Load(GridId);
            RebuildColumns();
            await LoadAsync(0);
        }

        /// <summary>
        /// With no bearer token it makes no request and does not call StateHasChanged. It relies on
        /// the caller's own re-render, which happens after initialization and after event
        /// callbacks.
        /// </summary>
        private async Task LoadAsync(int pageIndex)
        {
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
            // Renders before the await so the spinner shows and the buttons are disabled while the
            // request is pending.
            StateHasChanged();
            // Sends every current filter on each call; a negative page index such as -1 is clamped
            // to 0.
            var result = await Api.GetBanknotesAsync(new EntityListRequest_Api
            {
                Search = _search,
                SortBy = _sort.Field,
                SortDesc = _sort.Desc,
                PageIndex = pageIndex < 0 ? 0 : pageIndex,
                PageSize = _pageSize,
                IncludeInactive = _includeInactive,
            });
            // On failure the previous _result is kept but not shown, because the error branch
            // comes first; a failure with no message gets the generic text.
            if (result.Success && result.Value is not null)
                _result = result.Value;
            else
                _error = result.Error ?? "Couldn't load denominations.";
            // Cleared after both outcomes, then a second render shows the grid or the error.
            _loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Reloads the page currently shown, or page 0 if nothing has loaded yet.
        /// </summary>
        private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

        /// <summary>
        /// Restarts at page 0 because the old index may not exist at the new size. For example,
        /// page 4 at 20 rows starts at row 80, but with 100 rows per page there are far fewer
        /// pages.
        /// </summary>
        private Task OnPageSizeChanged(int size)
        {
            _pageSize = size;
            return LoadAsync(0);
        }

        private async Task OpenCreate()
        {
            // The same dialog options are used for both create and edit.
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await Dialog.ShowAsync<BanknoteEditDialog>("New denomination", options);
            var result = await dialog.Result;
            // Cancelling or a null result skips both the toast and the reload.
            if (result is not null && !result.Canceled)
            {
                Snackbar.Add("Denomination created.", Severity.Success);
                await ReloadAsync();
            }
        }

        private async Task OpenEdit(Banknote_Api b)
        {
            // Passes the row's banknote to the dialog through its Banknote parameter, which is
            // what separates edit from create.
            var parameters = new DialogParameters<BanknoteEditDialog> { { x => x.Banknote, b } };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };
            var dialog = await Dialog.ShowAsync<BanknoteEditDialog>("Edit denomination", parameters, options);
            var result = await dialog.Result;
            if (result is not null && !result.Canceled)
            {
                Snackbar.Add("Denomination saved.", Severity.Success);
                await ReloadAsync();
            }
        }

        private async Task DeleteItem(Banknote_Api b)
        {
            // The name is HTML-encoded because the message is passed as a MarkupString and
            // rendered as markup. A blank name falls back to a generic phrase.
            var name = string.IsNullOrWhiteSpace(b.banknote_name) ? "this denomination" : $"\"{WebUtility.HtmlEncode(b.banknote_name)}\"";
            var confirmed = await Dialog.ShowMessageBoxAsync("Delete denomination", (MarkupString)($"Delete {name}? This can't be undone."), yesText: "Delete", cancelText: "Cancel");
            // The dialog result is a nullable bool, so a dismissed box (null) aborts just like
            // Cancel (false).
            if (confirmed != true) return;

            var result = await Api.DeleteBanknoteAsync(b.banknote_id);
            // Success needs both a successful call and a reply not flagged IsError. The error
            // toast prefers the reply's own message, then the call's error, then fixed text.
            if (result.Success && result.Value is { IsError: false })
            {
                Snackbar.Add("Denomination deleted.", Severity.Success);
                // Deleting the last row on a page after the first steps back one page; for
                // example, one row on page 3 leads to a load of page 2. Any other delete reloads
                // the current page.
                if (_result is { PageIndex: > 0, Items: { Count: 1 } })
                    await LoadAsync(_result.PageIndex - 1);
                else
                    await ReloadAsync();
            }
            else
                Snackbar.Add(result.Value?.Message ?? result.Error ?? "Couldn't delete the denomination.", Severity.Error);
        }
    }
}
