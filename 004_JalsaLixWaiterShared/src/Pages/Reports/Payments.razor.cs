/*
 * A Blazor back-office page that lists payments in a paged, sortable grid and lets users with
 * write access create, edit, delete and reorder them. OnInitializedAsync checks site selection,
 * restores the saved column layout, takes any query text and calls LoadAsync(0). LoadAsync builds
 * the server request from the shared filter, sort and page-size fields, stores the returned page
 * and rebuilds the row index. BuildRenderTree reads those same fields on every render to draw the
 * header, the filter panel and one state view. Every change made through a dialog or a reorder
 * ends in another LoadAsync, so the grid always shows the server's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
/// Payments report: a grid of every payment with filters, advanced filters, pagination, sorting,
/// visible-column selection, row actions (edit/delete) and move up/down reordering.
/// </summary>
[Microsoft.AspNetCore.Components.Layout(typeof(LoginLayout))]
[Route("/backoffice/payments")]
public class Payments : ComponentBase
{
	/// <summary>Optional initial search text, e.g. when arriving from a deep link.</summary>
	[SupplyParameterFromQuery(Name = "q")]
	public string? SearchQuery { get; set; }

	/// <summary>
	/// Layouts keeps the per-grid column choices, and Session supplies the write and payments
	/// permission flags checked throughout rendering. Api supplies the bearer token and site
	/// selection that gate loading.
	/// </summary>
	[Inject] private GridColumnLayoutService Layouts { get; set; } = default!;
	[Inject] private WaiterSession Session { get; set; } = default!;
	[Inject] private ISnackbar Snackbar { get; set; } = default!;
	[Inject] private IDialogService Dialog { get; set; } = default!;
	[Inject] private AppCrumbs Crumbs { get; set; } = default!;
	[Inject] private NavigationManager Nav { get; set; } = default!;
	[Inject] private JalsaLixApi Api { get; set; } = default!;

	/// <summary>
	/// Key used both by Layouts.Load in OnInitializedAsync and by Layouts.Save in OnColumnsChanged,
	/// so both calls read and write the same saved layout.
	/// </summary>
	private const string GridId = "payments";

	/// <summary>
	/// Bound to the search text field but sent only when LoadAsync runs, so typing alone does not
	/// refresh the grid.
	/// </summary>
	private string? _search;
	/// <summary>
	/// Only expands or collapses the advanced panel and its button styling; it never goes into the
	/// request.
	/// </summary>
	private bool _advanced;
	/// <summary>
	/// Sent as PageSize on every load; OnPageSizeChanged replaces it and restarts at page 0.
	/// </summary>
	private int _pageSize = 50;

	/// <summary>
	/// True means "Active and inactive". False counts as one active filter on the badge, and once
	/// it has been loaded it marks the list as filtered, which turns off reordering.
	/// </summary>
	private bool _includeInactive = true;

	// True when the loaded list was filtered by search text or the active-only choice.
	private bool _loadedFiltered;

	/// <summary>
	/// Set only while a request is in flight; it disables the action buttons and replaces the
	/// content area with the spinner.
	/// </summary>
	private bool _loading;
	/// <summary>
	/// Set when there is no bearer token; it hides the New button and filter panel and shows the
	/// sign-in prompt instead.
	/// </summary>
	private bool _needsLogin;
	/// <summary>
	/// Message shown by ApiErrorAlert; cleared at the start of every load attempt.
	/// </summary>
	private string? _error;
	/// <summary>
	/// Default sort is the display-weight field, the only field under which CanReorder allows
	/// moves; ResetFilters restores this same value.
	/// </summary>
	private GridSort _sort = new("payment_display_weight");
	/// <summary>
	/// Null until the first successful load. A failed load leaves the previous page here, but the
	/// error branch hides it.
	/// </summary>
	private PagedResult_Api<Payment_Api>? _result;

	/// <summary>
	/// Maps payment_id to its position in _result.Items so each row's move buttons know their
	/// index; if ids were repeated, the last position would win.
	/// </summary>
	private Dictionary<Guid, int> _rowIndex = new();

	/// <summary>
	/// Saved layout deciding which column keys are shown; it is passed to the column picker, which
	/// edits it before raising Changed.
	/// </summary>
	private ColumnLayout _layout = new();
	/// <summary>
	/// Every column definition, offered to the picker; _visibleColumns is the filtered subset
	/// handed to the grid.
	/// </summary>
	private List<EntityColumn<Payment_Api>> _allColumns = new();
	private List<EntityColumn<Payment_Api>> _visibleColumns = new();

	/// <summary>How many advanced filters are off their default (each inactive toggle reads as 1).</summary>
	private int _activeFilterCount => _includeInactive ? 0 : 1;

	/// <summary>
	/// Sequence numbers are fixed literals per call site, as the render tree diff requires.
	/// Structure: title, breadcrumbs, header row, the filter panel (only with payments access),
	/// then exactly one of loading, error, sign-in, no-permission, empty or grid.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Payments")));
		builder.CloseComponent();

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "style", "padding:16px;");

		builder.OpenComponent<AppBreadcrumbs>(5);
		builder.AddComponentParameter(6, "Items", Crumbs.Payments());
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
		builder.AddAttribute(15, "ChildContent", (RenderFragment)(heading => heading.AddContent(16, "Payments")));
		builder.CloseComponent();
		// New needs both write and payments access, and it is hidden while sign-in is required.
		if (!_needsLogin && Session.CanWrite && Session.CanAccessPayments)
		{
			builder.OpenComponent<MudButton>(17);
			builder.AddComponentParameter(18, "Variant", Variant.Filled);
			builder.AddComponentParameter(19, "Color", Color.Primary);
			builder.AddComponentParameter(20, "Size", Size.Small);
			builder.AddComponentParameter(21, "StartIcon", Icons.Material.Filled.Add);
			builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCreate));
			builder.AddComponentParameter(23, "Disabled", _loading);
			builder.AddAttribute(24, "ChildContent", (RenderFragment)(label => label.AddContent(25, "New")));
			builder.CloseComponent();
		}
		builder.CloseElement();

		if (!_needsLogin && Session.CanAccessPayments)
		{
			builder.OpenComponent<MudPaper>(26);
			builder.AddComponentParameter(27, "Class", "pa-4 mb-3");
			builder.AddComponentParameter(28, "Elevation", 1);
			builder.AddAttribute(29, "ChildContent", (RenderFragment)(paper =>
			{
				paper.OpenElement(30, "div");
				paper.AddAttribute(31, "class", "d-flex flex-wrap align-end");
				paper.AddAttribute(32, "style", "gap:12px;");

				paper.OpenComponent<MudTextField<string>>(33);
				paper.AddComponentParameter(34, "Label", "Search name");
				paper.AddComponentParameter(35, "Margin", Margin.Dense);
				paper.AddComponentParameter(36, "Class", "flex-grow-1");
				paper.AddComponentParameter(37, "Style", "min-width:160px;");
				paper.AddComponentParameter(38, "Value", _search);
				// Only stores the text; the search runs when Search is clicked.
				paper.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
				paper.CloseComponent();

				paper.OpenComponent<MudBadge>(40);
				// The badge shows the advanced-filter count and is hidden while that count is 0.
				paper.AddComponentParameter(41, "Content", (object)_activeFilterCount);
				paper.AddComponentParameter(42, "Visible", _activeFilterCount > 0);
				paper.AddComponentParameter(43, "Color", Color.Primary);
				paper.AddComponentParameter(44, "Overlap", true);
				paper.AddAttribute(45, "ChildContent", (RenderFragment)(badge =>
				{
					badge.OpenComponent<MudButton>(46);
					badge.AddComponentParameter(47, "Variant", _advanced ? Variant.Filled : Variant.Outlined);
					badge.AddComponentParameter(48, "Color", Color.Default);
					badge.AddComponentParameter(49, "StartIcon", Icons.Material.Filled.Tune);
					badge.AddComponentParameter(50, "EndIcon", _advanced ? Icons.Material.Filled.ExpandLess : Icons.Material.Filled.ExpandMore);
					badge.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _advanced = !_advanced; }));
					badge.AddAttribute(52, "ChildContent", (RenderFragment)(label => label.AddContent(53, "Advanced")));
					badge.CloseComponent();
				}));
				paper.CloseComponent();

				paper.OpenComponent<MudButton>(54);
				paper.AddComponentParameter(55, "Variant", Variant.Filled);
				paper.AddComponentParameter(56, "Color", Color.Primary);
				paper.AddComponentParameter(57, "StartIcon", Icons.Material.Filled.Search);
				// Restarts at page 0 because new filters can shrink the total so that the current
				// page index no longer exists.
				paper.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
				paper.AddComponentParameter(59, "Disabled", _loading);
				paper.AddAttribute(60, "ChildContent", (RenderFragment)(label => label.AddContent(61, "Search")));
				paper.CloseComponent();

				paper.OpenComponent<MudButton>(62);
				paper.AddComponentParameter(63, "Variant", Variant.Text);
				paper.AddComponentParameter(64, "StartIcon", Icons.Material.Filled.Clear);
				// Reset also reloads from page 0, through ResetFilters.
				paper.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
				paper.AddComponentParameter(66, "Disabled", _loading);
				paper.AddAttribute(67, "ChildContent", (RenderFragment)(label => label.AddContent(68, "Reset")));
				paper.CloseComponent();

				paper.OpenComponent<ColumnPickerButton<Payment_Api>>(69);
				paper.AddComponentParameter(70, "Columns", (IReadOnlyList<EntityColumn<Payment_Api>>)_allColumns);
				paper.AddComponentParameter(71, "Layout", _layout);
				// The picker mutates _layout itself; OnColumnsChanged then persists it and
				// recomputes the visible columns.
				paper.AddComponentParameter(72, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
				paper.CloseComponent();
				paper.CloseElement();

				paper.OpenComponent<MudCollapse>(73);
				paper.AddComponentParameter(74, "Expanded", _advanced);
				paper.AddAttribute(75, "ChildContent", (RenderFragment)(collapse =>
				{
					collapse.OpenElement(76, "div");
					collapse.AddAttribute(77, "class", "mt-4");
					collapse.OpenElement(78, "div");
					collapse.AddAttribute(79, "style", "display:grid; grid-template-columns:repeat(auto-fill, minmax(190px, 1fr));\r\n                                gap:8px 16px; align-items:start;");
					collapse.OpenComponent<MudSelect<bool>>(80);
					collapse.AddComponentParameter(81, "Label", "Status");
					collapse.AddComponentParameter(82, "Dense", true);
					collapse.AddComponentParameter(83, "Margin", Margin.Dense);
					collapse.AddComponentParameter(84, "Value", _includeInactive);
					// Changing Status does not reload; the choice applies on the next Search,
					// Reset or other load.
					collapse.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _includeInactive = value; }));
					collapse.AddAttribute(86, "ChildContent", (RenderFragment)(options =>
					{
						options.OpenComponent<MudSelectItem<bool>>(87);
						options.AddComponentParameter(88, "Value", true);
						options.AddAttribute(89, "ChildContent", (RenderFragment)(label => label.AddContent(90, "Active and inactive")));
						options.CloseComponent();
						options.OpenComponent<MudSelectItem<bool>>(91);
						options.AddComponentParameter(92, "Value", false);
						options.AddAttribute(93, "ChildContent", (RenderFragment)(label => label.AddContent(94, "Active only")));
						options.CloseComponent();
					}));
					collapse.CloseComponent();
					collapse.CloseElement();
					collapse.CloseElement();
				}));
				paper.CloseComponent();
			}));
			builder.CloseComponent();
		}

		// Loading is checked first, so the spinner replaces errors and results during any reload.
		// An error then outranks the sign-in prompt, which outranks the permission warning.
		if (_loading)
		{
			builder.OpenElement(95, "div");
			builder.AddAttribute(96, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
			builder.OpenComponent<MudProgressCircular>(97);
			builder.AddComponentParameter(98, "Indeterminate", true);
			builder.CloseComponent();
			builder.OpenComponent<MudText>(99);
			builder.AddComponentParameter(100, "Class", "mt-2");
			builder.AddAttribute(101, "ChildContent", (RenderFragment)(label => label.AddContent(102, "Loading…")));
			builder.CloseComponent();
			builder.CloseElement();
		}
		else if (_error is not null)
		{
			builder.OpenComponent<ApiErrorAlert>(103);
			builder.AddComponentParameter(104, "Error", _error);
			// Retry always reloads page 0, not the page that failed.
			builder.AddComponentParameter(105, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
			builder.CloseComponent();
		}
		else if (_needsLogin)
		{
			builder.OpenComponent<MudAlert>(106);
			builder.AddComponentParameter(107, "Severity", Severity.Info);
			builder.AddComponentParameter(108, "Variant", Variant.Outlined);
			builder.AddComponentParameter(109, "Class", "mb-3");
			builder.AddAttribute(110, "ChildContent", (RenderFragment)(label => label.AddContent(111, "Sign in to load this page.")));
			builder.CloseComponent();
			builder.OpenComponent<MudButton>(112);
			builder.AddComponentParameter(113, "Variant", Variant.Filled);
			builder.AddComponentParameter(114, "Color", Color.Primary);
			builder.AddComponentParameter(115, "StartIcon", Icons.Material.Filled.Login);
			builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
			{
				// Escapes the whole relative path so its own query survives as one parameter, e.g.
				// "backoffice/payments?q=cash" becomes
				// "login?returnUrl=backoffice%2Fpayments%3Fq%3Dcash".
				Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)));
			}));
			builder.AddAttribute(117, "ChildContent", (RenderFragment)(label => label.AddContent(118, "Sign in")));
			builder.CloseComponent();
		}
		else if (!Session.CanAccessPayments)
		{
			builder.OpenComponent<MudAlert>(119);
			builder.AddComponentParameter(120, "Severity", Severity.Warning);
			builder.AddComponentParameter(121, "Variant", Variant.Outlined);
			builder.AddAttribute(122, "ChildContent", (RenderFragment)(label => label.AddContent(123, "You do not have permission to view this.")));
			builder.CloseComponent();
		}
		else if (_result is not null)
		{
			// A null Items list and an empty one both give the same "No payments found." message.
			if (_result.Items is null || _result.Items.Count == 0)
			{
				builder.OpenComponent<MudAlert>(124);
				builder.AddComponentParameter(125, "Severity", Severity.Info);
				builder.AddComponentParameter(126, "Variant", Variant.Outlined);
				builder.AddAttribute(127, "ChildContent", (RenderFragment)(label => label.AddContent(128, "No payments found.")));
				builder.CloseComponent();
			}
			else
			{
				// Local copy so the count fragment captures this render's result rather than
				// reading the field later.
				var result = _result;
				builder.OpenComponent<MudText>(129);
				builder.AddComponentParameter(130, "Typo", Typo.subtitle2);
				builder.AddComponentParameter(131, "Class", "mb-2");
				builder.AddAttribute(132, "ChildContent", (RenderFragment)(count =>
				{
					// With TotalCount 1 this reads "1 payment"; with 12 it reads "12 payments",
					// because the suffix is empty only for exactly 1.
					count.AddContent(133, result.TotalCount);
					count.AddContent(134, " payment");
					count.AddContent(135, result.TotalCount == 1 ? "" : "s");
				}));
				builder.CloseComponent();

				builder.OpenComponent<EntityPager>(136);
				builder.AddComponentParameter(137, "PageIndex", result.PageIndex);
				builder.AddComponentParameter(138, "PageSize", _pageSize);
				builder.AddComponentParameter(139, "TotalCount", result.TotalCount);
				builder.AddComponentParameter(140, "Disabled", _loading);
				builder.AddComponentParameter(141, "ShowPageSize", true);
				// Page changes go straight to LoadAsync with the chosen index; only this top pager
				// offers the page-size control.
				builder.AddComponentParameter(142, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
				builder.AddComponentParameter(143, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
				builder.CloseComponent();

				builder.OpenComponent<EntityGrid<Payment_Api>>(144);
				builder.AddComponentParameter(145, "Items", (IReadOnlyList<Payment_Api>)result.Items);
				builder.AddComponentParameter(146, "Columns", (IReadOnlyList<EntityColumn<Payment_Api>>)_visibleColumns);
				builder.AddComponentParameter(147, "Sort", _sort);
				builder.AddComponentParameter(148, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
				builder.AddComponentParameter(149, "RowClick", EventCallback.Factory.Create<Payment_Api>(this, OpenEdit));
				// Row click and the action column are both enabled only for users with write
				// access.
				builder.AddComponentParameter(150, "RowClickEnabled", Session.CanWrite);
				builder.AddComponentParameter(151, "RowActions", _rowActions);
				builder.AddComponentParameter(152, "ShowRowActions", Session.CanWrite);
				builder.AddComponentParameter(153, "Virtualize", true);
				builder.CloseComponent();

				// The bottom pager repeats the page controls without the page-size choice.
				builder.OpenComponent<EntityPager>(154);
				builder.AddComponentParameter(155, "PageIndex", result.PageIndex);
				builder.AddComponentParameter(156, "PageSize", _pageSize);
				builder.AddComponentParameter(157, "TotalCount", result.TotalCount);
				builder.AddComponentParameter(158, "Disabled", _loading);
				builder.AddComponentParameter(159, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
				builder.CloseComponent();
			}
		}

		builder.CloseElement();
	}

	/// <summary>
	/// Clears search text, restores the inactive filter and default sort, then loads page 0; page
	/// size, column layout and the advanced panel's open state are kept.
	/// </summary>
	private Task ResetFilters()
	{
		_search = null;
		_includeInactive = true;
		_sort = new GridSort("payment_display_weight");
		return LoadAsync(0);
	}

	/// <summary>Reordering is allowed only when unsearched, fully loaded and sorted by the backend order, ascending.</summary>
	private bool CanReorder =>
		Session.CanWrite
		&& _result?.Items is not null
		&& !_loadedFiltered
		&& _result.TotalCount == _result.Items.Count
		&& _sort.Field == "payment_display_weight"
		&& !_sort.Desc;

	/// <summary>Index lookup for the row move buttons.</summary>
	private void RebuildRowIndex()
	{
		// Cleared first so positions from a previous page or failed load never linger.
		_rowIndex.Clear();
		var list = _result?.Items;
		if (list is null) return;
		for (var i = 0; i < list.Count; i++)
			_rowIndex[list[i].payment_id] = i;
	}

	/// <summary>
	/// A column is shown when the layout marks its key visible, with the column's own default used
	/// for keys the layout does not mention.
	/// </summary>
	private void RebuildColumns()
	{
		_allColumns = AllColumns();
		_visibleColumns = _allColumns
			.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible))
			.ToList();
	}

	/// <summary>
	/// Builds a new list on each call, and each key is the identity the layout stores. The Cashback
	/// cell is true only when cashback is allowed, the type is 0 or 1 and the excess mode is not 2,
	/// which matches ExcessLabel's "Change due" case; mode 0 with type 2 therefore shows Cashback
	/// false and the label "Gratuity".
	/// </summary>
	private static List<EntityColumn<Payment_Api>> AllColumns() => new()
	{
		EntityColumn<Payment_Api>.Int("weight", "Order",
			p => p.payment_display_weight, sortField: "payment_display_weight", defaultVisible: true),
		EntityColumn<Payment_Api>.Custom("image", "Image", p => builder =>
		{
			// A thumbnail appears only when an image id is present and not Guid.Empty; otherwise
			// the cell stays empty.
			if (p.payment_image_id is Guid id && id != Guid.Empty)
			{
				builder.OpenComponent<ThumbImage>(0);
				builder.AddComponentParameter(1, "ImageId", id);
				builder.AddComponentParameter(2, "Size", "28px");
				builder.AddComponentParameter(3, "Alt", p.payment_name);
				builder.CloseComponent();
			}
		}, null, null, false, false, false, true, true, false),
		EntityColumn<Payment_Api>.Custom("name", "Name", p => builder =>
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "d-flex align-center");
			builder.AddAttribute(2, "style", "gap:6px;");
			// The colour swatch appears only when a back colour is set.
			if (p.payment_backcolor is int c)
			{
				builder.OpenElement(3, "span");
				builder.AddAttribute(4, "style", SwatchStyle(c));
				builder.CloseElement();
			}
			builder.OpenElement(5, "span");
			// A blank or whitespace name is shown as an em dash so the cell is never empty.
			builder.AddContent(6, string.IsNullOrWhiteSpace(p.payment_name) ? "—" : p.payment_name);
			builder.CloseElement();
			builder.CloseElement();
		}, "payment_name", null, false, true, false, true, false, false),
		EntityColumn<Payment_Api>.Text("type", "Type", p => p.payment_type_name, defaultVisible: true),
		EntityColumn<Payment_Api>.Text("currency", "Currency", p => p.payment_currency_name,
			defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("opendrawer", "Opens drawer",
			p => p.payment_open_cash_drawer, defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("cashback", "Cashback",
			p => p.payment_allow_cashback && p.payment_type is 0 or 1 && p.payment_excess_mode != 2,
			defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("round", "Round",
			p => p.payment_is_round, defaultVisible: true),
		EntityColumn<Payment_Api>.Text("secprofile", "Security profile", p => p.payment_secprofile_name,
			defaultVisible: true),
		EntityColumn<Payment_Api>.Num("max", "Max",
			p => p.payment_max_amount, format: "N2", defaultVisible: true),
		EntityColumn<Payment_Api>.Num("min", "Min",
			p => p.payment_min_amount, format: "N2", defaultVisible: true),
		EntityColumn<Payment_Api>.Text("excess", "Excess", p => ExcessLabel(p), defaultVisible: true),
		EntityColumn<Payment_Api>.Num("tipreduction", "Tip reduction %",
			p => p.payment_gratuity_reduction_pct, format: "N2", defaultVisible: true),
		EntityColumn<Payment_Api>.Int("printcopies", "Print copies",
			p => p.payment_print_copies, defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("visible", "Visible",
			p => p.payment_is_visible, defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("active", "Active",
			p => p.payment_is_active, defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("system", "System",
			p => p.payment_is_system, defaultVisible: true),
		EntityColumn<Payment_Api>.Bool("vipcard", "Card required",
			p => p.payment_vipcard_required, defaultVisible: false),
	};

	/// <summary>Human label for the payment's excess (gratuity) setting.</summary>
	private static string ExcessLabel(Payment_Api p) => p.payment_excess_mode switch
	{
		2 => "Not allowed",
		0 when p.payment_allow_cashback && p.payment_type is 0 or 1 => "Change due",
		_ => "Gratuity",
	};

	/// <summary>
	/// Each access yields a new fragment per row. Move buttons appear only while CanReorder holds,
	/// while Edit and Delete depend only on the row.
	/// </summary>
	private RenderFragment<Payment_Api> _rowActions => payment => builder =>
	{
		if (CanReorder)
		{
			// A row missing from the index gets -1, which disables both move buttons. The index is
			// captured at render time, and Move checks bounds again before using it.
			var idx = _rowIndex.TryGetValue(payment.payment_id, out var i) ? i : -1;
			builder.OpenComponent<MudIconButton>(0);
			// Inline SVG path markup used as the icon content.
			builder.AddComponentParameter(1, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.41 15.41 12 10.83l4.59 4.58L18 14l-6-6-6 6z\"/>");
			builder.AddComponentParameter(2, "Size", Size.Small);
			builder.AddComponentParameter(3, "aria-label", "Move up");
			builder.AddComponentParameter(4, "Disabled", _loading || idx <= 0);
			builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, -1)));
			builder.CloseComponent();
			builder.OpenComponent<MudIconButton>(6);
			builder.AddComponentParameter(7, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59 12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>");
			builder.AddComponentParameter(8, "Size", Size.Small);
			builder.AddComponentParameter(9, "aria-label", "Move down");
			// Down is disabled on the last row. The null-forgiving accesses hold because
			// CanReorder already required non-null Items.
			builder.AddComponentParameter(10, "Disabled", _loading || idx < 0 || idx == _result!.Items!.Count - 1);
			builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(idx, 1)));
			builder.CloseComponent();
		}

		builder.OpenComponent<MudIconButton>(12);
		builder.AddComponentParameter(13, "Icon", Icons.Material.Filled.Edit);
		builder.AddComponentParameter(14, "Size", Size.Small);
		builder.AddComponentParameter(15, "Color", Color.Primary);
		builder.AddComponentParameter(16, "aria-label", "Edit");
		builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(payment)));
		builder.AddComponentParameter(18, "Disabled", _loading);
		builder.CloseComponent();
		// Delete is offered only for non-system payments; Edit is always offered.
		if (!payment.payment_is_system)
		{
			builder.OpenComponent<MudIconButton>(19);
			builder.AddComponentParameter(20, "Icon", Icons.Material.Filled.Delete);
			builder.AddComponentParameter(21, "Size", Size.Small);
			builder.AddComponentParameter(22, "Color", Color.Error);
			builder.AddComponentParameter(23, "aria-label", "Delete");
			builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDelete(payment)));
			builder.AddComponentParameter(25, "Disabled", _loading);
			builder.CloseComponent();
		}
	};

	/// <summary>
	/// A new sort restarts at page 0, because the rows on the current page index change.
	/// </summary>
	private Task OnSortChanged(GridSort sort)
	{
		_sort = sort;
		return LoadAsync(0);
	}

	/// <summary>
	/// Saves first so the choice persists, then rebuilds the visible columns; no reload is needed
	/// because columns are chosen on the client.
	/// </summary>
	private void OnColumnsChanged()
	{
		Layouts.Save(GridId, _layout);
		RebuildColumns();
	}

	/// <summary>
	/// With no site selected it redirects to "sites" and skips loading. The layout must be loaded
	/// before RebuildColumns, and query text replaces _search only when it is not blank.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }

		_layout = Layouts.Load(GridId);
		RebuildColumns();
		if (!string.IsNullOrWhiteSpace(SearchQuery))
			_search = SearchQuery;

		await LoadAsync(0);
	}

	private async Task LoadAsync(int pageIndex)
	{
		// Without a token no request is made; result and error are cleared so only the sign-in
		// prompt shows, and _loading is left as it was.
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
		// Renders before awaiting so the spinner and disabled buttons appear during the request.
		StateHasChanged();

		// A negative page index is clamped to 0 before sending.
		var req = new EntityListRequest_Api
		{
			Search = _search,
			SortBy = _sort.Field,
			SortDesc = _sort.Desc,
			PageIndex = pageIndex < 0 ? 0 : pageIndex,
			PageSize = _pageSize,
			IncludeInactive = _includeInactive,
		};
		var r = await Api.GetPaymentsAsync(req);
		if (r.Success && r.Value is not null)
		{
			_result = r.Value;
			// Derived from the request actually sent, so editing the search box without searching
			// does not change CanReorder.
			_loadedFiltered = !string.IsNullOrWhiteSpace(req.Search) || !req.IncludeInactive;
		}
		else
		{
			// On failure _result keeps the old page, but the error branch takes priority when
			// rendering.
			_error = r.Error ?? "Couldn't load payments.";
		}

		// Runs after both success and failure so row positions match whatever _result now holds.
		RebuildRowIndex();
		_loading = false;
		StateHasChanged();
	}

	/// <summary>Swap an item with its neighbour (optimistic), then persist the full ordering.</summary>
	private async Task Move(int index, int delta)
	{
		// Stale or out-of-range indices do nothing; e.g. with 3 items, index 2 and delta +1 gives
		// dst 3, which fails the bound and returns.
		var items = _result?.Items;
		if (items is null) return;
		var dst = index + delta;
		if (index < 0 || dst < 0 || index >= items.Count || dst >= items.Count) return;

		(items[index], items[dst]) = (items[dst], items[index]);
		// The index is rebuilt and rendered right after the local swap so the buttons reflect new
		// positions before the server replies.
		RebuildRowIndex();
		StateHasChanged();

		// Sends every loaded id in its new order; CanReorder ensured the loaded page holds the
		// whole unfiltered list.
		var ids = items.Select(x => x.payment_id).ToList();
		var r = await Api.ReorderPaymentsAsync(ids);
		if (!r.Success)
			Snackbar.Add(r.Error ?? "Couldn't reorder payments.", Severity.Error);

		// Reloads whether or not the save worked, so a failed reorder falls back to the server's
		// order.
		await ReloadAsync();
	}

	/// <summary>
	/// Reloads the current page, or page 0 before any result exists.
	/// </summary>
	private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);

	/// <summary>
	/// Restarts at page 0 because the old index may point past the last page under the new size.
	/// </summary>
	private Task OnPageSizeChanged(int size)
	{
		_pageSize = size;
		return LoadAsync(0);
	}

	/// <summary>
	/// The dialog opens without parameters; only a non-canceled result shows the toast and reloads.
	/// </summary>
	private async Task OpenCreate()
	{
		var result = await (await Dialog.ShowAsync<PaymentEditDialog>("New payment", new DialogOptions
		{
			CloseButton = true,
			MaxWidth = MaxWidth.Medium,
			FullWidth = true,
		})).Result;
		if (result is not null && !result.Canceled)
		{
			Snackbar.Add("Payment created.", Severity.Success);
			await ReloadAsync();
		}
	}

	/// <summary>
	/// Reached both from row click and from the Edit action; the row object is passed to the dialog
	/// as Payment.
	/// </summary>
	private async Task OpenEdit(Payment_Api payment)
	{
		var parameters = new DialogParameters<PaymentEditDialog>
		{
			{ x => x.Payment, payment },
		};
		var result = await (await Dialog.ShowAsync<PaymentEditDialog>(
			"Edit payment", parameters, new DialogOptions
			{
				CloseButton = true,
				MaxWidth = MaxWidth.Medium,
				FullWidth = true,
			})).Result;
		if (result is not null && !result.Canceled)
		{
			Snackbar.Add("Payment saved.", Severity.Success);
			await ReloadAsync();
		}
	}

	private async Task ConfirmDelete(Payment_Api payment)
	{
		// The name is quoted when present, with "this payment" as the fallback for blank names.
		var name = string.IsNullOrWhiteSpace(payment.payment_name) ? "this payment" : $"\"{payment.payment_name}\"";
		var confirmed = await Dialog.ShowMessageBoxAsync(
			"Delete payment", $"Delete {name}? It will be removed from the active list.",
			yesText: "Delete", cancelText: "Cancel");
		// The result is a nullable bool; both dismissal (null) and Cancel (false) abort.
		if (confirmed != true) return;

		var r = await Api.DeletePaymentAsync(payment.payment_id);
		if (r.Success)
		{
			Snackbar.Add("Payment deleted.", Severity.Success);
			// If the deleted row was the only one on a page after the first, it loads the previous
			// page instead; e.g. PageIndex 3 with one item loads page 2.
			if (_result is { PageIndex: > 0, Items: { Count: 1 } })
				await LoadAsync(_result.PageIndex - 1);
			else
				await ReloadAsync();
		}
		else
		{
			// Failure keeps the grid as is and shows the server error or a fallback message.
			Snackbar.Add(r.Error ?? "Couldn't delete the payment.", Severity.Error);
		}
	}

	/// <summary>
	/// Masks off the top byte and prints the low 24 bits as six hex digits, e.g. 0xFF336699 gives
	/// "#336699"; the mask also handles negative ints.
	/// </summary>
	private static string SwatchStyle(int argb) =>
		$"display:inline-block;width:14px;height:14px;border-radius:3px;border:1px solid rgba(0,0,0,.2);background:#{argb & 0xFFFFFF:X6};";
}
