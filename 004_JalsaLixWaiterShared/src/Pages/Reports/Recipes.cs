/*
 * Shows recipes from the API in a paged, sortable grid, with dialogs to create and edit recipes
 * and a confirmed delete. On start it sends the user to site selection if no site is chosen;
 * otherwise it loads the saved column layout, builds the columns and fetches page 0. Every fetch
 * goes through LoadAsync, which reads the shared search, sort and page-size fields when it builds
 * the request. The render tree then shows one state in priority order: loading, error, sign-in
 * prompt, no permission, or results. Search, sort, page changes and dialog results all lead back
 * to LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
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

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
	[Layout(typeof(LoginLayout))]
	[Route("/backoffice/recipes")]
	public class Recipes : ComponentBase
	{
		[Inject] private GridColumnLayoutService Layouts { get; set; }
		[Inject] private WaiterSession Session { get; set; }
		[Inject] private ISnackbar Snackbar { get; set; }
		[Inject] private IDialogService Dialog { get; set; }
		[Inject] private AppCrumbs Crumbs { get; set; }
		[Inject] private NavigationManager Nav { get; set; }
		[Inject] private JalsaLixApi Api { get; set; }
		/// <summary>
		/// Holds the search text as it is typed, but typing alone does not reload. The text is sent
		/// on the next load of any kind, including sort and page changes.
		/// </summary>
		private string _search;
		/// <summary>
		/// Any change goes through OnPageSizeChanged, which also returns the grid to page 0.
		/// </summary>
		private int _pageSize = 20;
		/// <summary>
		/// Field and Desc are read from this pair on every load and sent as SortBy and SortDesc.
		/// </summary>
		private GridSort _sort = new GridSort("recipe_name", false);
		/// <summary>
		/// Replaced at start by the layout stored under GridId. The same instance is handed to the
		/// column picker, and OnColumnsChanged saves it and recomputes the visible columns from it.
		/// </summary>
		private ColumnLayout _layout = new ColumnLayout();
		private List<EntityColumn<Recipe_Api>> _allColumns = new List<EntityColumn<Recipe_Api>>();
		private List<EntityColumn<Recipe_Api>> _visibleColumns = new List<EntityColumn<Recipe_Api>>();
		/// <summary>
		/// _needsLogin is set when there is no bearer token. It hides the toolbar and the New
		/// button and shows the sign-in prompt.
		/// </summary>
		private bool _loading, _needsLogin;
		private string _error;
		/// <summary>
		/// Null until the first successful load. A failed load leaves the old page here, but the
		/// error branch is rendered ahead of it.
		/// </summary>
		private PagedResult_Api<Recipe_Api> _result;
		/// <summary>
		/// Key under which the column layout is loaded and saved.
		/// </summary>
		private const string GridId = "recipes";

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are literal and fixed to each source position so the renderer can
			// match frames between renders. They must stay constant and unique per position when
			// elements are added or moved.
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Recipes")));
			builder.CloseComponent();

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "style", "padding:16px;");

			builder.OpenComponent<AppBreadcrumbs>(6);
			builder.AddComponentParameter(7, "Items", Crumbs.Recipes());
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
			builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Recipes")));
			builder.CloseComponent();
			// Creating requires both write rights and item access, and a known login.
			if (!_needsLogin && Session.CanWrite && Session.CanAccessItems)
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

			// The toolbar is shown only to signed-in users with item access, so the search and
			// column picker are hidden in the sign-in and permission states.
			if (!_needsLogin && Session.CanAccessItems)
			{
				builder.OpenComponent<MudPaper>(29);
				builder.AddComponentParameter(30, "Class", "pa-4 mb-3");
				builder.AddComponentParameter(31, "Elevation", 1);
				builder.AddAttribute(32, "ChildContent", (RenderFragment)(b =>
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
					// Only stores the text; the Search button or another load sends it.
					b.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _search = v));
					b.CloseComponent();

					b.OpenComponent<MudButton>(44);
					b.AddComponentParameter(45, "Variant", Variant.Filled);
					b.AddComponentParameter(46, "Color", Color.Primary);
					b.AddComponentParameter(47, "StartIcon", Icons.Material.Filled.Search);
					// A new search always starts at page 0, because the old page index may not
					// exist in the filtered result.
					b.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
					b.AddComponentParameter(49, "Disabled", _loading);
					b.AddAttribute(50, "ChildContent", (RenderFragment)(b2 => b2.AddContent(51, "Search")));
					b.CloseComponent();

					b.OpenComponent<ColumnPickerButton<Recipe_Api>>(53);
					b.AddComponentParameter(54, "Columns", (IReadOnlyList<EntityColumn<Recipe_Api>>)_allColumns);
					b.AddComponentParameter(55, "Layout", _layout);
					b.AddComponentParameter(56, "Changed", EventCallback.Factory.Create(this, OnColumnsChanged));
					b.CloseComponent();

					b.CloseElement();
				}));
				builder.CloseComponent();
			}

			// Order matters: loading hides everything else, and an error hides both the sign-in
			// prompt and any stale result.
			if (_loading)
			{
				builder.OpenElement(57, "div");
				builder.AddAttribute(58, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
				builder.OpenComponent<MudProgressCircular>(59);
				builder.AddComponentParameter(60, "Indeterminate", true);
				builder.CloseComponent();
				builder.OpenComponent<MudText>(62);
				builder.AddComponentParameter(63, "Class", "mt-2");
				builder.AddAttribute(64, "ChildContent", (RenderFragment)(b => b.AddContent(65, "Loading…")));
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (_error != null)
			{
				builder.OpenComponent<ApiErrorAlert>(66);
				builder.AddComponentParameter(67, "Error", _error);
				// Retry reloads page 0, not the page that failed.
				builder.AddComponentParameter(68, "OnRetry", EventCallback.Factory.Create(this, () => LoadAsync(0)));
				builder.CloseComponent();
			}
			else if (_needsLogin)
			{
				builder.OpenComponent<MudAlert>(69);
				builder.AddComponentParameter(70, "Severity", Severity.Info);
				builder.AddComponentParameter(71, "Variant", Variant.Outlined);
				builder.AddComponentParameter(72, "Class", "mb-3");
				builder.AddAttribute(73, "ChildContent", (RenderFragment)(b => b.AddContent(74, "Sign in to load this page.")));
				builder.CloseComponent();
				builder.OpenComponent<MudButton>(76);
				builder.AddComponentParameter(77, "Variant", Variant.Filled);
				builder.AddComponentParameter(78, "Color", Color.Primary);
				builder.AddComponentParameter(79, "StartIcon", Icons.Material.Filled.Login);
				// The current path is passed as returnUrl. For example, at /backoffice/recipes the
				// base-relative path "backoffice/recipes" becomes "backoffice%2Frecipes" after
				// escaping.
				builder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this,
					() => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri)))));
				builder.AddAttribute(81, "ChildContent", (RenderFragment)(b => b.AddContent(82, "Sign in")));
				builder.CloseComponent();
			}
			else if (!Session.CanAccessItems)
			{
				builder.OpenComponent<MudAlert>(83);
				builder.AddComponentParameter(84, "Severity", Severity.Warning);
				builder.AddComponentParameter(85, "Variant", Variant.Outlined);
				builder.AddAttribute(86, "ChildContent", (RenderFragment)(b => b.AddContent(87, "You do not have permission to view this.")));
				builder.CloseComponent();
			}
			else if (_result != null)
			{
				// Covers both a missing list and an empty one.
				if (_result.Items == null || _result.Items.Count == 0)
				{
					builder.OpenComponent<MudAlert>(88);
					builder.AddComponentParameter(89, "Severity", Severity.Info);
					builder.AddComponentParameter(90, "Variant", Variant.Outlined);
					builder.AddAttribute(91, "ChildContent", (RenderFragment)(b => b.AddContent(92, "No recipes found.")));
					builder.CloseComponent();
				}
				else
				{
					builder.OpenComponent<MudText>(93);
					builder.AddComponentParameter(94, "Typo", Typo.subtitle2);
					builder.AddComponentParameter(95, "Class", "mb-2");
					builder.AddAttribute(96, "ChildContent", (RenderFragment)(b =>
					{
						// Builds the count label from the total across all pages, not the current
						// page. For example, 1 gives "1 recipe" and 5 gives "5 recipes".
						b.AddContent(97, _result.TotalCount);
						b.AddContent(98, " recipe");
						b.AddContent(99, _result.TotalCount == 1 ? "" : "s");
					}));
					builder.CloseComponent();

					// Only this top pager offers a page-size selector; the bottom pager changes
					// pages only.
					builder.OpenComponent<EntityPager>(100);
					builder.AddComponentParameter(101, "PageIndex", _result.PageIndex);
					builder.AddComponentParameter(102, "PageSize", _pageSize);
					builder.AddComponentParameter(103, "TotalCount", _result.TotalCount);
					builder.AddComponentParameter(104, "Disabled", _loading);
					builder.AddComponentParameter(105, "ShowPageSize", true);
					// The pager passes the target page index straight to LoadAsync.
					builder.AddComponentParameter(106, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
					builder.AddComponentParameter(107, "PageSizeChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChanged));
					builder.CloseComponent();

					builder.OpenComponent<EntityGrid<Recipe_Api>>(108);
					builder.AddComponentParameter(109, "Items", (IReadOnlyList<Recipe_Api>)_result.Items);
					builder.AddComponentParameter(110, "Columns", (IReadOnlyList<EntityColumn<Recipe_Api>>)_visibleColumns);
					builder.AddComponentParameter(111, "Sort", _sort);
					builder.AddComponentParameter(112, "SortChanged", EventCallback.Factory.Create<GridSort>(this, OnSortChanged));
					builder.AddComponentParameter(113, "RowClick", EventCallback.Factory.Create<Recipe_Api>(this, OpenEdit));
					// Row clicks and the edit and delete buttons are available only to users who
					// can write.
					builder.AddComponentParameter(114, "RowClickEnabled", Session.CanWrite);
					builder.AddComponentParameter(115, "RowActions", _rowActions);
					builder.AddComponentParameter(116, "ShowRowActions", Session.CanWrite);
					builder.AddComponentParameter(117, "Virtualize", true);
					builder.CloseComponent();

					builder.OpenComponent<EntityPager>(118);
					builder.AddComponentParameter(119, "PageIndex", _result.PageIndex);
					builder.AddComponentParameter(120, "PageSize", _pageSize);
					builder.AddComponentParameter(121, "TotalCount", _result.TotalCount);
					builder.AddComponentParameter(122, "Disabled", _loading);
					builder.AddComponentParameter(123, "PageChanged", EventCallback.Factory.Create<int>(this, LoadAsync));
					builder.CloseComponent();
				}
			}

			builder.CloseElement();
		}

		/// <summary>
		/// Rebuilds the full column list, then keeps the columns the layout marks visible. Columns
		/// the layout has no entry for fall back to their own DefaultVisible flag.
		/// </summary>
		private void RebuildColumns()
		{
			_allColumns = AllColumns();
			_visibleColumns = _allColumns.Where(c => _layout.IsVisible(c.Key, c.DefaultVisible)).ToList();
		}

		/// <summary>
		/// Keys "name" and "descr" identify columns in the saved layout. The name column sorts on
		/// recipe_name and shows an em dash for a blank or whitespace name.
		/// </summary>
		private static List<EntityColumn<Recipe_Api>> AllColumns() => new()
		{
			EntityColumn<Recipe_Api>.Custom("name", "Name",
				r => b => b.AddContent(124, string.IsNullOrWhiteSpace(r.recipe_name) ? "—" : r.recipe_name),
				"recipe_name"),
			// Full recipe text (may hold newlines) — wraps in the cell.
			EntityColumn<Recipe_Api>.Custom("descr", "Description",
				r => b =>
				{
					b.OpenElement(125, "span");
					b.AddAttribute(126, "style", "white-space:pre-line;");
					b.AddContent(127, r.recipe_descr);
					b.CloseElement();
				},
				null, null, false, false, true, true, true, false, Array.Empty<string>()),
		};

		/// <summary>
		/// Builds fresh edit and delete buttons for each row, each closing over that row's recipe.
		/// Both buttons are disabled while a load is running.
		/// </summary>
		RenderFragment<Recipe_Api> _rowActions => recipe => b =>
		{
			b.OpenComponent<MudIconButton>(129);
			b.AddComponentParameter(130, "Icon", Icons.Material.Filled.Edit);
			b.AddComponentParameter(131, "Size", Size.Small);
			b.AddComponentParameter(132, "Color", Color.Primary);
			b.AddComponentParameter(133, "aria-label", "Edit");
			b.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(recipe)));
			b.AddComponentParameter(135, "Disabled", _loading);
			b.CloseComponent();
			b.OpenComponent<MudIconButton>(137);
			b.AddComponentParameter(138, "Icon", Icons.Material.Filled.Delete);
			b.AddComponentParameter(139, "Size", Size.Small);
			b.AddComponentParameter(140, "Color", Color.Error);
			b.AddComponentParameter(141, "aria-label", "Delete");
			b.AddComponentParameter(142, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(recipe)));
			b.AddComponentParameter(143, "Disabled", _loading);
			b.CloseComponent();
		};

		/// <summary>
		/// A new sort order restarts at page 0.
		/// </summary>
		private async Task OnSortChanged(GridSort sort) { _sort = sort; await LoadAsync(0); }

		/// <summary>
		/// Saves before rebuilding, because RebuildColumns reads _layout to decide visibility.
		/// </summary>
		private void OnColumnsChanged()
		{
			Layouts.Save(GridId, _layout);
			RebuildColumns();
		}

		protected override async Task OnInitializedAsync()
		{
			// Without a selected site, the page redirects and skips layout setup and loading
			// entirely.
			if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
			_layout = Layouts.Load(GridId);
			RebuildColumns();
			await LoadAsync(0);
		}

		private async Task LoadAsync(int pageIndex)
		{
			// Without a token, no request is made. The old result and error are cleared so only
			// the sign-in prompt renders.
			if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _result = null; _error = null; return; }
			_needsLogin = false;
			// StateHasChanged runs before the await so the spinner and the disabled buttons appear
			// while the request is in flight.
			_loading = true; _error = null; StateHasChanged();
			var r = await Api.GetRecipesAsync(new EntityListRequest_Api
			{
				Search = _search,
				SortBy = _sort.Field, SortDesc = _sort.Desc,
				PageIndex = pageIndex < 0 ? 0 : pageIndex,
				PageSize = _pageSize,
			});
			// Stores the page only if the call succeeded and returned a value. Otherwise it shows
			// the API's error text, or a generic message if there is none.
			if (r.Success && r.Value != null) _result = r.Value; else _error = r.Error ?? "Couldn't load recipes.";
			_loading = false; StateHasChanged();
		}

		/// <summary>
		/// Reloads the current page, or page 0 if nothing has loaded yet.
		/// </summary>
		private Task ReloadAsync() => LoadAsync(_result?.PageIndex ?? 0);
		private Task OnPageSizeChanged(int size) { _pageSize = size; return LoadAsync(0); }

		/// <summary>
		/// Reloads only when the dialog closes with a non-cancelled result; closing or cancelling
		/// leaves the grid as it is.
		/// </summary>
		private async Task OpenCreate()
		{
			var dialog = await Dialog.ShowAsync<RecipeEditDialog>("New recipe", new DialogOptions
			{
				CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true,
			});
			var result = await dialog.Result;
			if (result is not null && !result.Canceled)
			{
				Snackbar.Add("Recipe created.", Severity.Success);
				await ReloadAsync();
			}
		}

		private async Task OpenEdit(Recipe_Api r)
		{
			// Passes the clicked row object to the dialog as its Recipe parameter.
			var parameters = new DialogParameters<RecipeEditDialog> { { x => x.Recipe, r } };
			var dialog = await Dialog.ShowAsync<RecipeEditDialog>("Edit recipe", parameters, new DialogOptions
			{
				CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true,
			});
			var result = await dialog.Result;
			if (result is not null && !result.Canceled)
			{
				Snackbar.Add("Recipe saved.", Severity.Success);
				await ReloadAsync();
			}
		}

		private async Task DeleteItem(Recipe_Api r)
		{
			// The name is HTML-encoded because the message is rendered as raw markup. For example,
			// Fish & Chips becomes "Fish &amp; Chips".
			string what = string.IsNullOrWhiteSpace(r.recipe_name) ? "this recipe" : $"\"{WebUtility.HtmlEncode(r.recipe_name)}\"";
			bool? ok = await Dialog.ShowMessageBoxAsync(
				"Delete recipe",
				(MarkupString)$"Delete {what}? This can't be undone.",
				yesText: "Delete", cancelText: "Cancel");
			// A null result (the box was dismissed) and a false result both abort the delete.
			if (ok != true) return;
			var res = await Api.DeleteRecipeAsync(r.recipe_id);
			// Success needs both a successful call and a returned value whose IsError is false. On
			// failure the snackbar prefers the value's Message, then the call's Error, then a
			// generic text.
			if (res.Success && res.Value is { IsError: false })
			{
				Snackbar.Add("Recipe deleted.", Severity.Success);
				// Deleting the only row on a page after the first steps back one page, because
				// that page would be empty. For example, removing the single item on page 3 loads
				// page 2; any other case reloads the current page.
				if (_result is { PageIndex: > 0, Items: { Count: 1 } })
					await LoadAsync(_result.PageIndex - 1);
				else
					await ReloadAsync();
			}
			else Snackbar.Add(res.Value?.Message ?? res.Error ?? "Couldn't delete the recipe.", Severity.Error);
		}
	}
}
