/*
 * Edits one menu. It loads the menu's tabs, the function list, every menu's tabs as link targets,
 * and the editor defaults. Edits change the loaded objects in place and only add the edited tab's
 * id to _changed. Nothing reaches the server until SaveAsync writes each marked tab and swaps in
 * the copy it returns. Clicks drive a small state: _selected holds a picked button and _addAt an
 * empty cell awaiting a new one, and at most one side panel shows. Function argument options are
 * fetched per entity on demand and cached. The defaults panel edits a copy of the defaults and
 * saves it separately.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using static JalsaLix.Waiter.Shared.Pages.Reports.EditorParts;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// One menu's editor, opened from the menu list (a row, a new menu, a copy) and from a modifier
/// template's where-used list. Each tab (category) shows its button grid page by page as the till
/// lays it out. A tab's settings and buttons are changed in place: a picked button moves to the
/// empty cell clicked next and changes its size, function, argument or linked tab; an empty cell
/// takes a new function button from the fixed function pages or a link to a tab. Save writes the
/// changed tabs one by one (a menu is saved as its tabs); the defaults that new categories and
/// modifier steps start from are saved on their own.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/menus/{Id:guid}")]
public class MenuEditor : ComponentBase
{
    /// <summary>
    /// The menu id from the route. LoadAsync reads it, and loading runs on initialization and on
    /// retry only.
    /// </summary>
    [Parameter] public Guid Id { get; set; }

    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private WaiterSession Session { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService Dialog { get; set; } = null!;
    [Inject] private AppCrumbs Crumbs { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// The loaded menu. Its tab list is made non-null on load, and every edit writes into these
    /// objects.
    /// </summary>
    private Menu_Api? _menu;
    /// <summary>
    /// The shown tab: one of Tabs once loaded, or null when the menu has none. SaveAsync swaps it
    /// for the saved copy.
    /// </summary>
    private MenuCategoryEdit_Api? _cat;
    /// <summary>
    /// Zero-based index of the shown page within the shown tab.
    /// </summary>
    private int _page;
    /// <summary>The button being edited; the next click on an empty cell moves it there.</summary>
    private MenuButton_Api? _selected;
    /// <summary>The empty cell a new button goes to, while the add panel is open.</summary>
    private (int X, int Y)? _addAt;
    /// <summary>
    /// Index into MenuFunctionScreens.All of the function page shown in the add panel. It is kept
    /// between adds.
    /// </summary>
    private int _addScreen;
    /// <summary>The tabs changed since they were loaded or saved.</summary>
    private readonly HashSet<Guid> _changed = new();
    /// <summary>
    /// Functions known to the server. They name function buttons and fill the function select, and
    /// the list is empty if the fetch failed.
    /// </summary>
    private List<Function_Api> _functions = new();
    /// <summary>Every menu's tabs, the targets a link button may open.</summary>
    private List<MenuCategory_Api> _linkTargets = new();
    /// <summary>The rows a function's argument picks from, by <see cref="MenuFunctionMeta.ArgEntity"/>.</summary>
    private readonly Dictionary<string, List<(Guid Id, string Name)>> _argRows = new();
    /// <summary>
    /// The saved defaults. The grid uses its item font size for buttons without their own, and
    /// ToggleDefaults copies from it. It is null if the fetch failed.
    /// </summary>
    private MenuEditorDefaults_Api? _defaults;
    /// <summary>
    /// Editable copy shown in the defaults panel; null hides the panel.
    /// </summary>
    private MenuEditorDefaultsSet_Api? _defaultsEdit;
    /// <summary>
    /// _loading starts true, so the first render shows the progress bar before LoadAsync has run.
    /// </summary>
    private bool _loading = true, _saving, _needsLogin;
    private string? _error;

    /// <summary>
    /// Falls back to a fresh empty list while no menu is loaded, so the count reads zero.
    /// </summary>
    private List<MenuCategoryEdit_Api> Tabs => _menu?.menu_categories ?? new();

    protected override async Task OnInitializedAsync()
    {
        // With no site selected, the page goes to the site picker and loads nothing.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // With no token, the sign-in prompt shows instead of a server call.
        if (string.IsNullOrEmpty(Api.BearerToken)) { _needsLogin = true; _loading = false; return; }
        _loading = true; _error = null;
        var detail = await Api.GetMenuDetailAsync(Id);
        // A failed call and a reply without an item both end here. The server's message wins, then
        // the transport error, then a fixed text.
        if (!detail.Success || detail.Value?.Item is not { } menu)
        {
            _error = detail.Value?.Message ?? detail.Error ?? "Couldn't load the menu.";
            _loading = false;
            return;
        }
        // Forcing a list here keeps Tabs and FirstOrDefault from ever meeting null.
        menu.menu_categories ??= new();
        _menu = menu;
        _cat = menu.menu_categories.FirstOrDefault();
        // Picks and change marks reset, so a retry reload drops any unsaved edits.
        _page = 0; _selected = null; _addAt = null; _changed.Clear();
        // One request with a page size of 1000 fetches the functions and all menus' tabs as single
        // pages. A failed fetch leaves an empty list, and missing defaults leave _defaults null.
        var all = new EntityListRequest_Api { PageSize = 1000 };
        _functions = (await Api.GetFunctionsAsync(all)).Value?.Items ?? new();
        _linkTargets = (await Api.GetMenuCategoriesAsync(all)).Value?.Items ?? new();
        _defaults = (await Api.GetMenuEditorDefaultsAsync()).Value?.Item;
        _loading = false;
    }

    // ── Rendering ───────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, _menu?.menu_name ?? "Menu")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "padding:16px;");
        builder.OpenComponent<AppBreadcrumbs>(5);
        builder.AddComponentParameter(6, "Items", Crumbs.MenuEditor(_menu?.menu_name ?? "Menu"));
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex align-center mb-3");
        builder.AddAttribute(9, "style", "gap:8px; flex-wrap:wrap;");
        builder.OpenComponent<BackButton>(10);
        builder.AddComponentParameter(11, "IconOnly", true);
        builder.CloseComponent();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "flex-grow-1");
        Text(builder, 14, Typo.h6, _menu?.menu_name ?? "Menu");
        if (_menu is not null) Text(builder, 15, Typo.caption, $"{_menu.menu_ctrlmode_name} · {_menu.menu_type_name}");
        builder.CloseElement();
        // The toolbar actions show only once a menu is loaded and the user has item access. Save
        // also needs write access.
        if (_menu is not null && Session.CanAccessItems)
        {
            // Sort stays disabled while no tab is shown, since OpenSortAsync needs one.
            Button(this, builder, 16, "Sort", Icons.Material.Filled.SortByAlpha, OpenSortAsync, Variant.Outlined, _cat is null);
            Button(this, builder, 17, "Defaults", Icons.Material.Filled.GridOn, ToggleDefaults, Variant.Outlined);
            if (Session.CanWrite)
                Button(this, builder, 18, _saving ? "Saving…" : "Save", Icons.Material.Filled.Save, SaveAsync, Variant.Filled, _saving || _changed.Count == 0);
        }
        builder.CloseElement();

        // The states are checked in this order, so loading hides an error and an error hides the
        // sign-in prompt.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(19);
            builder.AddComponentParameter(20, "Indeterminate", true);
            builder.CloseComponent();
        }
        else if (_error is not null)
        {
            builder.OpenComponent<ApiErrorAlert>(21);
            builder.AddComponentParameter(22, "Error", _error);
            builder.AddComponentParameter(23, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_needsLogin)
        {
            Alert(builder, 24, Severity.Info, "Sign in to load this page.");
            // The return address is the current base-relative path, escaped so its own slashes and
            // query stay inside the one returnUrl parameter.
            Button(this, builder, 25, "Sign in", Icons.Material.Filled.Login,
                () => Nav.NavigateTo("login?returnUrl=" + Uri.EscapeDataString(Nav.ToBaseRelativePath(Nav.Uri))), Variant.Filled);
        }
        else if (!Session.CanAccessItems) Alert(builder, 26, Severity.Warning, "You do not have permission to view this.");
        else
        {
            // The defaults panel sits above the tabs and shows even when the menu has no tabs.
            if (_defaultsEdit is not null) BuildDefaults(builder);
            if (Tabs.Count == 0) Alert(builder, 27, Severity.Info, "This menu has no tabs.");
            else
            {
                // The region gives BuildTabs its own sequence numbers starting at 0. Every builder
                // here relies on regions like this one.
                builder.OpenRegion(28);
                BuildTabs(builder);
                builder.CloseRegion();
            }
        }
        builder.CloseElement();
    }

    /// <summary>The tab strip, the tab's settings, its page, grid and the side panel.</summary>
    private void BuildTabs(RenderTreeBuilder b)
    {
        // Only reached when Tabs is not empty, so _cat is set.
        var cat = _cat!;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap mb-2");
        b.AddAttribute(2, "style", "gap:6px;");
        foreach (var tab in Tabs)
        {
            b.OpenComponent<MudButton>(3);
            // Keyed by the tab's id, so each tab button keeps its identity when a sort reorders
            // the tabs.
            b.SetKey(tab.category_id);
            b.AddComponentParameter(4, "Variant", tab == cat ? Variant.Filled : Variant.Outlined);
            b.AddComponentParameter(5, "Color", Color.Primary);
            b.AddComponentParameter(6, "Size", Size.Small);
            b.AddComponentParameter(7, "Style", tab.category_is_active ? null : "opacity:.6;");
            // Switching tabs resets the page, the picked button and the add cell, which all belong
            // to the previous tab.
            b.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _cat = tab; _page = 0; _selected = null; _addAt = null; }));
            // An unnamed tab shows "(no name)", and a trailing dot marks a tab with unsaved
            // changes.
            b.AddAttribute(9, "ChildContent", (RenderFragment)(t => t.AddContent(10, (string.IsNullOrWhiteSpace(tab.category_name) ? "(no name)" : tab.category_name) + (_changed.Contains(tab.category_id) ? " •" : ""))));
            b.CloseComponent();
        }
        b.CloseElement();

        // The tab's own settings.
        b.OpenComponent<MudPaper>(11);
        b.AddComponentParameter(12, "Class", "pa-3 mb-3 d-flex flex-wrap align-center");
        b.AddComponentParameter(13, "Style", "gap:12px;");
        b.AddComponentParameter(14, "Elevation", 1);
        b.AddAttribute(15, "ChildContent", (RenderFragment)(p =>
        {
            p.OpenComponent<MudTextField<string>>(0);
            p.AddComponentParameter(1, "Label", "Tab name");
            p.AddComponentParameter(2, "Immediate", true);
            p.AddComponentParameter(3, "Style", "min-width:200px;");
            p.AddComponentParameter(4, "Value", cat.category_name);
            // Immediate, so each keystroke updates the name and marks the tab changed.
            p.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { cat.category_name = v; Changed(cat); }));
            p.CloseComponent();
            // Number marks the shown tab changed by default, so columns, rows and pages need no
            // Changed call of their own.
            Number(p, 6, "Columns", cat.category_columns, v => cat.category_columns = v);
            Number(p, 7, "Rows", cat.category_rows, v => cat.category_rows = v);
            // Lowering the page count pulls the shown page back inside. On page index 3, setting
            // Pages to 2 gives Min(3, Max(0, 1)) = 1, the last page; 0 or less gives page 0.
            Number(p, 8, "Pages", cat.category_pages, v => { cat.category_pages = v; _page = Math.Min(_page, Math.Max(0, v - 1)); });
            Check(p, 9, "Active", cat.category_is_active, v => { cat.category_is_active = v; Changed(cat); });
            Check(p, 10, "Visible", cat.category_is_visible, v => { cat.category_is_visible = v; Changed(cat); });
        }));
        b.CloseComponent();

        // Overlapping buttons are named by SortName in the warning; they are still drawn.
        var overlapping = MenuEditorShared.Overlapping(cat);
        if (overlapping.Count > 0)
            Alert(b, 16, Severity.Warning, $"{Count(overlapping.Count)} overlap another button: {string.Join(", ", overlapping.Select(MenuEditorShared.SortName))}.");
        // Buttons that InGrid rejects for this tab are never drawn, so this warning is their only
        // trace. One such button in a 4 x 3 tab of 2 pages reads "1 button lies outside 4 x 3 x 2
        // pages — the till won't show it."
        var offGrid = (cat.category_buttons ?? new()).Count(x => !MenuEditorShared.InGrid(cat, x));
        if (offGrid > 0) Alert(b, 17, Severity.Warning, $"{Count(offGrid)} {(offGrid == 1 ? "lies" : "lie")} outside {cat.category_columns} x {cat.category_rows} x {cat.category_pages} pages — the till won't show {(offGrid == 1 ? "it" : "them")}.");

        // Page buttons appear only when the tab has more than one page.
        if (cat.category_pages > 1)
        {
            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "d-flex align-center mb-2");
            b.AddAttribute(20, "style", "gap:4px;");
            for (var i = 0; i < cat.category_pages; i++)
            {
                // A copy of the loop variable, so each click handler keeps its own page number
                // rather than the final value of i.
                var page = i;
                b.OpenComponent<MudButton>(21);
                b.SetKey(page);
                b.AddComponentParameter(22, "Size", Size.Small);
                b.AddComponentParameter(23, "Variant", page == _page ? Variant.Filled : Variant.Text);
                // Changing page drops the add cell but keeps the picked button, so a button can be
                // moved to an empty cell on another page.
                b.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _page = page; _addAt = null; }));
                b.AddAttribute(25, "ChildContent", (RenderFragment)(t => t.AddContent(26, $"Page {page + 1}")));
                b.CloseComponent();
            }
            b.CloseElement();
        }

        b.OpenElement(27, "div");
        b.AddAttribute(28, "class", "d-flex align-start");
        b.AddAttribute(29, "style", "gap:16px; flex-wrap:wrap;");
        b.OpenRegion(30);
        BuildGrid(b, cat);
        b.CloseRegion();
        b.OpenRegion(31);
        // The panels are exclusive, and a picked button wins over an add cell.
        if (_selected is not null) BuildButtonPanel(b, cat, _selected);
        else if (_addAt is { } at) BuildAddPanel(b, at);
        b.CloseRegion();
        b.CloseElement();
    }

    /// <summary>The page's grid: each in-grid button over the cells it spans, the free cells clickable.</summary>
    private void BuildGrid(RenderTreeBuilder b, MenuCategoryEdit_Api cat)
    {
        // Both are clamped to at least 1, so the CSS repeat and the cell loops stay valid when a
        // tab has zero or negative sizes.
        int cols = Math.Max(1, cat.category_columns), rows = Math.Max(1, cat.category_rows);
        // Only buttons on the shown page that lie inside the grid are drawn.
        var onPage = (cat.category_buttons ?? new()).Where(x => x.button_page == _page && MenuEditorShared.InGrid(cat, x)).ToList();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "menu-grid");
        b.AddAttribute(2, "style", $"flex:1 1 480px; display:grid; grid-template-columns:repeat({cols}, minmax(0, 1fr)); grid-auto-rows:72px; gap:4px;");
        // Every cell that no drawn button covers becomes a clickable placeholder. Cells and
        // buttons are placed by explicit grid-column and grid-row, so their output order doesn't
        // affect layout.
        for (var y = 0; y < rows; y++)
            for (var x = 0; x < cols; x++)
            {
                if (onPage.Any(o => MenuEditorShared.Covers(o, cols, rows, x, y))) continue;
                int cx = x, cy = y;
                b.OpenElement(3, "div");
                // Keyed by coordinates, so a placeholder keeps its identity as buttons around it
                // come and go.
                b.SetKey((cx, cy));
                b.AddAttribute(4, "class", "menu-cell");
                b.AddAttribute(5, "title", _selected is null ? "Add a button here" : "Move the button here");
                b.AddAttribute(6, "style", $"grid-column:{cx + 1}; grid-row:{cy + 1}; border:1px dashed var(--mud-palette-lines-default); border-radius:6px; cursor:pointer;"
                    + (_addAt == (cx, cy) ? " background:var(--mud-palette-action-default-hover);" : ""));
                b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCell(cx, cy)));
                b.CloseElement();
            }
        // The saved default item font is applied in px, while a button's own size is applied in
        // pt.
        var fontDefault = _defaults?.menuitem_font_size;
        foreach (var button in onPage)
        {
            // The background is the button's colour, else the theme primary. The text colour is
            // the button's font colour, else ContrastText of its background unless that returns
            // "inherit", else white.
            var back = MenuGridShared.CssColor(button.button_backcolor) ?? "var(--mud-palette-primary)";
            var fore = MenuGridShared.CssColor(button.button_fontcolor)
                       ?? (button.button_backcolor is { } argb && MenuGridShared.ContrastText(argb) is var c && c != "inherit" ? c : "#fff");
            b.OpenElement(8, "div");
            // Keyed by the button object itself, so moving it doesn't rebuild other buttons.
            b.SetKey(button);
            b.AddAttribute(9, "class", "menu-button");
            b.AddAttribute(10, "style", $"grid-column:{button.button_posx + 1} / span {MenuEditorShared.ColSpan(button, cols)}; grid-row:{button.button_posy + 1} / span {MenuEditorShared.RowSpan(button, rows)};"
                + $" background:{back}; color:{fore}; border-radius:6px; padding:4px 6px; cursor:pointer; overflow:hidden; display:flex; flex-direction:column; justify-content:center;"
                + (button.button_fontsize is { } pt ? $" font-size:{pt.ToString(System.Globalization.CultureInfo.InvariantCulture)}pt;"
                    : fontDefault is { } px ? $" font-size:{px.ToString(System.Globalization.CultureInfo.InvariantCulture)}px;" : "")
                + (button.button_is_active ? "" : " opacity:.5;")
                + (button == _selected ? " outline:3px solid var(--mud-palette-warning); outline-offset:1px;" : ""));
            // Clicking a drawn button picks it or, if already picked, drops it (see Select).
            b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(button)));
            b.OpenElement(12, "b");
            b.AddContent(13, MenuEditorShared.SortName(button));
            b.CloseElement();
            b.OpenElement(14, "span");
            b.AddAttribute(15, "style", "font-size:11px; opacity:.8;");
            b.AddContent(16, Caption(button));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>What a button does, under its name: its kind, and the function or tab it opens.</summary>
    private string Caption(MenuButton_Api b) => MenuEditorShared.KindOf(b) switch
    {
        "Function" => FunctionName(b.button_fnnr) ?? $"Function {b.button_fnnr}",
        "Link" => "→ " + (b.button_linkmenucat_name ?? "?"),
        var kind => kind,
    };

    /// <summary>
    /// Looks in the server's function list first, then in the fixed screen buttons' DefaultText.
    /// Null when neither knows the number, and callers then show "Function 42" for number 42.
    /// </summary>
    private string? FunctionName(int fnnr)
        => _functions.FirstOrDefault(f => f.function_nr == fnnr)?.function_name
           ?? MenuFunctionScreens.All.SelectMany(s => s.Buttons).FirstOrDefault(s => s.FunctionId == fnnr)?.DefaultText;

    private void BuildButtonPanel(RenderTreeBuilder b, MenuCategoryEdit_Api cat, MenuButton_Api button)
    {
        // The kind decides which fields the panel offers: item, function or link.
        var kind = MenuEditorShared.KindOf(button);
        b.OpenComponent<MudPaper>(0);
        b.AddComponentParameter(1, "Class", "pa-3");
        b.AddComponentParameter(2, "Style", "flex:0 0 320px;");
        b.AddComponentParameter(3, "Elevation", 2);
        b.AddAttribute(4, "ChildContent", (RenderFragment)(p =>
        {
            Text(p, 0, Typo.subtitle1, $"{kind} button");
            Text(p, 1, Typo.caption, "Click an empty cell to move it there.");
            p.OpenComponent<MudTextField<string>>(2);
            p.AddComponentParameter(3, "Label", "Name");
            p.AddComponentParameter(4, "Immediate", true);
            p.AddComponentParameter(5, "Value", button.button_name);
            p.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { button.button_name = v; Changed(cat); }));
            p.CloseComponent();
            // The item itself is shown read-only; only whether its name is used can change.
            if (kind == "Item")
            {
                Text(p, 7, Typo.body2, "Item: " + (button.button_article_name ?? "—"));
                Check(p, 8, "Show the item's name", button.button_use_entity_name, v => { button.button_use_entity_name = v; Changed(cat); });
            }
            if (kind == "Function") BuildFunctionFields(p, cat, button);
            if (kind == "Link")
            {
                p.OpenComponent<MudSelect<Guid?>>(9);
                p.AddComponentParameter(10, "Label", "Opens the tab");
                p.AddComponentParameter(11, "Value", button.button_linkmenucat_id);
                p.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => SetLink(cat, button, v)));
                p.AddAttribute(13, "ChildContent", (RenderFragment)LinkOptions);
                p.CloseComponent();
            }
            p.OpenElement(14, "div");
            p.AddAttribute(15, "class", "d-flex");
            p.AddAttribute(16, "style", "gap:12px;");
            // Width and Height pass change: false because Resize marks the tab only when the new
            // size fits; a refused size leaves the button and the marks alone. Spans below 1 show
            // as 1.
            Number(p, 17, "Width", Math.Max(1, button.button_colspan), v => Resize(cat, button, v, Math.Max(1, button.button_rowspan)), change: false);
            Number(p, 18, "Height", Math.Max(1, button.button_rowspan), v => Resize(cat, button, Math.Max(1, button.button_colspan), v), change: false);
            p.CloseElement();
            Check(p, 19, "Active", button.button_is_active, v => { button.button_is_active = v; Changed(cat); });
            p.OpenElement(20, "div");
            p.AddAttribute(21, "class", "d-flex mt-2");
            p.AddAttribute(22, "style", "gap:8px;");
            // Remove takes the button out of the tab's list, drops the pick and marks the tab.
            Button(this, p, 23, "Remove", Icons.Material.Filled.Delete, () => { cat.category_buttons?.Remove(button); _selected = null; Changed(cat); }, Variant.Outlined, color: Color.Error);
            // Done only drops the pick; the edits made stay in the tab.
            Button(this, p, 24, "Done", Icons.Material.Filled.Check, () => _selected = null, Variant.Text);
            p.CloseElement();
        }));
        b.CloseComponent();
    }

    /// <summary>The function a button runs, and its argument where the function takes one.</summary>
    private void BuildFunctionFields(RenderTreeBuilder p, MenuCategoryEdit_Api cat, MenuButton_Api button)
    {
        // Its own region, so the function fields number from 0 inside the panel's sequence space.
        p.OpenRegion(30);
        p.OpenComponent<MudSelect<int>>(0);
        p.AddComponentParameter(1, "Label", "Function");
        p.AddComponentParameter(2, "Value", button.button_fnnr);
        p.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, async v =>
        {
            // A new function clears the argument, since the old one referred to rows of another
            // entity. Then the new function's rows are loaded.
            button.button_fnnr = v;
            button.button_fnnr_name = FunctionName(v);
            button.button_fnarg1 = null;
            Changed(cat);
            await LoadArgRowsAsync(v);
        }));
        p.AddAttribute(4, "ChildContent", (RenderFragment)(items =>
        {
            var known = _functions.Select(f => (f.function_nr, f.function_name)).ToList();
            // A function number missing from the server's list is put at the top, so the select
            // can still show the button's current value.
            if (known.All(f => f.function_nr != button.button_fnnr)) known.Insert(0, (button.button_fnnr, FunctionName(button.button_fnnr) ?? $"Function {button.button_fnnr}"));
            foreach (var (nr, name) in known)
            {
                items.OpenComponent<MudSelectItem<int>>(5);
                items.SetKey(nr);
                items.AddComponentParameter(6, "Value", nr);
                items.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(8, $"{name} ({nr})")));
                items.CloseComponent();
            }
        }));
        p.CloseComponent();
        // The argument select appears only for functions that ArgEntity maps to an entity. That
        // name labels the select and keys the option cache.
        if (MenuFunctionMeta.ArgEntity(button.button_fnnr) is { } entity)
        {
            p.OpenComponent<MudSelect<Guid?>>(9);
            p.AddComponentParameter(10, "Label", entity);
            p.AddComponentParameter(11, "Clearable", true);
            // The argument is stored as text; text that isn't a Guid shows as no selection.
            p.AddComponentParameter(12, "Value", Guid.TryParse(button.button_fnarg1, out var arg) ? arg : (Guid?)null);
            // Clearing the select stores null.
            p.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => { button.button_fnarg1 = v?.ToString(); Changed(cat); }));
            p.AddAttribute(14, "ChildContent", (RenderFragment)(items =>
            {
                // Until the rows for this entity are fetched, the select has no options.
                foreach (var (id, name) in _argRows.GetValueOrDefault(entity) ?? new())
                {
                    items.OpenComponent<MudSelectItem<Guid?>>(15);
                    items.SetKey(id);
                    items.AddComponentParameter(16, "Value", (Guid?)id);
                    items.AddAttribute(17, "ChildContent", (RenderFragment)(t => t.AddContent(18, name)));
                    items.CloseComponent();
                }
            }));
            p.CloseComponent();
        }
        p.CloseRegion();
    }

    /// <summary>
    /// Shared by the button panel's link select and the add panel's. Each option shows the tab name
    /// and the name of its menu.
    /// </summary>
    private void LinkOptions(RenderTreeBuilder items)
    {
        foreach (var k in _linkTargets)
        {
            items.OpenComponent<MudSelectItem<Guid?>>(0);
            items.SetKey(k.menucategory_id);
            items.AddComponentParameter(1, "Value", (Guid?)k.menucategory_id);
            items.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, $"{k.menucategory_name} — {k.menucategory_menu_name}")));
            items.CloseComponent();
        }
    }

    /// <summary>A new button for the empty cell: one of the fixed function pages' buttons, or a link to a tab.</summary>
    private void BuildAddPanel(RenderTreeBuilder b, (int X, int Y) at)
    {
        // _addScreen indexes MenuFunctionScreens.All and is only set from that list's indices.
        var screen = MenuFunctionScreens.All[_addScreen];
        b.OpenComponent<MudPaper>(0);
        b.AddComponentParameter(1, "Class", "pa-3");
        b.AddComponentParameter(2, "Style", "flex:0 0 320px;");
        b.AddComponentParameter(3, "Elevation", 2);
        b.AddAttribute(4, "ChildContent", (RenderFragment)(p =>
        {
            Text(p, 0, Typo.subtitle1, $"New button at column {at.X + 1}, row {at.Y + 1}");
            p.OpenComponent<MudSelect<int>>(1);
            p.AddComponentParameter(2, "Label", "Function page");
            p.AddComponentParameter(3, "Value", _addScreen);
            // Changing the function page keeps the add cell open.
            p.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, v => _addScreen = v));
            p.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
            {
                for (var i = 0; i < MenuFunctionScreens.All.Count; i++)
                {
                    var index = i;
                    items.OpenComponent<MudSelectItem<int>>(6);
                    items.SetKey(index);
                    items.AddComponentParameter(7, "Value", index);
                    items.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(9, MenuFunctionScreens.All[index].Name)));
                    items.CloseComponent();
                }
            }));
            p.CloseComponent();
            p.OpenElement(10, "div");
            p.AddAttribute(11, "class", "d-flex flex-wrap my-2");
            p.AddAttribute(12, "style", "gap:4px; max-height:260px; overflow:auto;");
            foreach (var f in screen.Buttons)
            {
                p.OpenElement(13, "button");
                p.SetKey(f);
                p.AddAttribute(14, "type", "button");
                p.AddAttribute(15, "style", $"background:{f.Bg}; color:#fff; border:none; border-radius:4px; padding:4px 6px; font-size:11px; cursor:pointer;");
                // A click adds that screen button as a function button at the waiting cell.
                p.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddFunction(f, at)));
                // The button's label is the screen button's Text, else its DefaultText, the same
                // as the name AddFunction gives it.
                p.AddContent(17, f.Text ?? f.DefaultText);
                p.CloseElement();
            }
            p.CloseElement();
            p.OpenComponent<MudSelect<Guid?>>(18);
            p.AddComponentParameter(19, "Label", "Or a link that opens the tab");
            // This select has no Value, so every pick calls AddLink, which adds the link at once
            // and closes the panel.
            p.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => AddLink(v, at)));
            p.AddAttribute(21, "ChildContent", (RenderFragment)LinkOptions);
            p.CloseComponent();
            // Cancel closes the add panel without adding.
            Button(this, p, 22, "Cancel", Icons.Material.Filled.Close, () => _addAt = null, Variant.Text);
        }));
        b.CloseComponent();
    }

    private void BuildDefaults(RenderTreeBuilder builder)
    {
        // Only called while the defaults panel is open, so the copy is set.
        var d = _defaultsEdit!;
        builder.OpenRegion(40);
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(p =>
        {
            Text(p, 0, Typo.subtitle2, "Defaults for new tabs and modifier steps (empty: the till's own)");
            p.OpenElement(1, "div");
            p.AddAttribute(2, "class", "d-flex flex-wrap");
            p.AddAttribute(3, "style", "gap:12px;");
            // These fields edit the copy only. Nothing marks a tab changed, and the menu's Save
            // doesn't send them.
            Optional(p, 4, "Tab columns", d.menucat_columns, v => d.menucat_columns = v);
            Optional(p, 5, "Tab rows", d.menucat_rows, v => d.menucat_rows = v);
            Optional(p, 6, "Step columns", d.modifcat_columns, v => d.modifcat_columns = v);
            Optional(p, 7, "Step rows", d.modifcat_rows, v => d.modifcat_rows = v);
            Optional(p, 8, "Item font (px)", d.menuitem_font_size, v => d.menuitem_font_size = v);
            Optional(p, 9, "Item extra font (px)", d.menuitem_extra_font_size, v => d.menuitem_extra_font_size = v);
            Optional(p, 10, "Modifier font (px)", d.modifitem_font_size, v => d.modifitem_font_size = v);
            Optional(p, 11, "Modifier extra font (px)", d.modifitem_extra_font_size, v => d.modifitem_extra_font_size = v);
            p.CloseElement();
            // Saving the defaults needs write access; without it the panel is read-only.
            if (Session.CanWrite) Button(this, p, 12, "Save defaults", Icons.Material.Filled.Save, SaveDefaultsAsync, Variant.Filled);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // ── Changes ─────────────────────────────────────────────────

    private void Changed(MenuCategoryEdit_Api cat) => _changed.Add(cat.category_id);

    private async Task Select(MenuButton_Api button)
    {
        // Picking clears the add cell so only one panel shows, and clicking the picked button
        // again drops it.
        _addAt = null;
        _selected = button == _selected ? null : button;
        // For a function button the argument options start loading as it is picked, before its
        // panel needs them.
        if (_selected is { } b && MenuEditorShared.KindOf(b) == "Function") await LoadArgRowsAsync(b.button_fnnr);
    }

    /// <summary>An empty cell: the picked button moves there when it fits; with none picked, a new button goes there.</summary>
    private void OnCell(int x, int y)
    {
        var cat = _cat!;
        // With nothing picked, a click opens the add panel for that cell.
        if (_selected is not { } b) { _addAt = (x, y); return; }
        // Spans below 1 count as 1, matching what the grid draws.
        if (!MenuEditorShared.Fits(cat, _page, x, y, Math.Max(1, b.button_colspan), Math.Max(1, b.button_rowspan), b))
        {
            Snackbar.Add($"\"{MenuEditorShared.SortName(b)}\" doesn't fit there.", Severity.Warning);
            return;
        }
        // A move can change page too: the button takes the shown page, with the clicked cell as
        // its top-left.
        b.button_page = _page; b.button_posx = x; b.button_posy = y;
        Changed(cat);
    }

    private void Resize(MenuCategoryEdit_Api cat, MenuButton_Api b, int width, int height)
    {
        // Resizing keeps the page and top-left cell; the spans change only once Fits accepts them.
        if (!MenuEditorShared.Fits(cat, b.button_page, b.button_posx, b.button_posy, width, height, b))
        {
            Snackbar.Add($"A {width} x {height} button doesn't fit there.", Severity.Warning);
            return;
        }
        b.button_colspan = width; b.button_rowspan = height;
        Changed(cat);
    }

    private void SetLink(MenuCategoryEdit_Api cat, MenuButton_Api b, Guid? target)
    {
        // Both the link's id and its name are stored. The name is looked up in _linkTargets, so an
        // unknown or cleared target leaves it null.
        b.button_linkmenucat_id = target;
        b.button_linkmenucat_name = _linkTargets.FirstOrDefault(k => k.menucategory_id == target)?.menucategory_name;
        Changed(cat);
    }

    private async Task AddFunction(MenuScreenButton f, (int X, int Y) at)
    {
        // The colour is Bg's hex digits after "#" read as a number with full alpha added:
        // "#1E88E5" becomes 0xFF1E88E5, stored unchecked as a negative int. The name is Text, else
        // DefaultText.
        Add(new MenuButton_Api
        {
            button_kind = "Function", button_fnnr = f.FunctionId, button_fnnr_name = FunctionName(f.FunctionId),
            button_name = f.Text ?? f.DefaultText, button_fnarg1 = f.QatData, button_fnarg2 = f.FtSerial,
            button_backcolor = unchecked((int)(0xFF000000 | Convert.ToUInt32(f.Bg.TrimStart('#'), 16))), button_fontsize = f.FontSize,
        }, at);
        // The new button is picked by Add, so its argument options are loaded for the panel that
        // opens.
        await LoadArgRowsAsync(f.FunctionId);
    }

    private void AddLink(Guid? target, (int X, int Y) at)
    {
        // A null or unknown target adds nothing.
        if (_linkTargets.FirstOrDefault(k => k.menucategory_id == target) is not { } k) return;
        // A link button takes the target tab's name as its own.
        Add(new MenuButton_Api { button_kind = "Link", button_name = k.menucategory_name, button_linkmenucat_id = k.menucategory_id, button_linkmenucat_name = k.menucategory_name }, at);
    }

    private void Add(MenuButton_Api b, (int X, int Y) at)
    {
        var cat = _cat!;
        // A new button gets a fresh id, is active, and is 1 x 1 at the clicked cell on the shown
        // page. That cell was drawn empty, so no drawn button overlaps it.
        b.button_id = Guid.NewGuid();
        b.button_is_active = true;
        b.button_colspan = 1; b.button_rowspan = 1;
        b.button_page = _page; b.button_posx = at.X; b.button_posy = at.Y;
        (cat.category_buttons ??= new()).Add(b);
        // The add panel closes and the new button is picked, so its own panel opens for further
        // edits.
        _addAt = null;
        _selected = b;
        Changed(cat);
    }

    private async Task LoadArgRowsAsync(int fnnr)
    {
        // Functions without an argument entity, and entities already cached, need no fetch. The
        // cache is never cleared, not even by LoadAsync.
        if (MenuFunctionMeta.ArgEntity(fnnr) is not { } entity || _argRows.ContainsKey(entity)) return;
        // Up to 500 rows are fetched per entity.
        var all = new EntityListRequest_Api { PageSize = 500 };
        // An unknown entity or a failed fetch caches an empty list, so that entity isn't fetched
        // again while the page lives.
        _argRows[entity] = entity switch
        {
            "Discount" => (await Api.GetDiscountsAsync(all)).Value?.Items?.Select(x => (x.discount_id, x.discount_name)).ToList(),
            "Gratuity" => (await Api.GetGratuitiesAsync(all)).Value?.Items?.Select(x => (x.gratuity_id, x.gratuity_name)).ToList(),
            "PriceLevel" => (await Api.GetPriceLevelsAsync(all)).Value?.Items?.Select(x => (x.pricelevel_id, x.pricelevel_name)).ToList(),
            "OrderState" => (await Api.GetOrderStatesAsync(all)).Value?.Items?.Select(x => (x.orderstate_id, x.orderstate_name)).ToList(),
            "Payment" => (await Api.GetPaymentsAsync(all)).Value?.Items?.Select(x => (x.payment_id, x.payment_name)).ToList(),
            "Label group" => (await Api.GetLabelGroupsAsync(all)).Value?.Items?.Select(x => (x.labelgroup_id, x.labelgroup_name)).ToList(),
            "Kitchen note" => (await Api.GetKitchenNotesAsync(all)).Value?.Items?.Select(x => (x.kitchennote_id, x.kitchennote_name)).ToList(),
            _ => null,
        } ?? new();
    }

    /// <summary>The sort dialog for the shown tab (this page or every page) or for all tabs; nothing is saved until Save.</summary>
    private async Task OpenSortAsync()
    {
        // Sort is only enabled with a tab shown, so _cat is set.
        var cat = _cat!;
        var parameters = new DialogParameters<MenuSortDialog>
        {
            { x => x.Single, "tab" },
            { x => x.Plural, "tabs" },
            { x => x.CurrentName, cat.category_name },
            { x => x.Count, Tabs.Count },
            { x => x.Pages, cat.category_pages },
            { x => x.CurrentPage, _page },
        };
        // The dialog is told the tab's name, the tab count, the page count and the shown page.
        var dialog = await Dialog.ShowAsync<MenuSortDialog>("Sort", parameters, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true });
        var result = await dialog.Result;
        // Closing, cancelling or a result of another type changes nothing.
        if (result is null || result.Canceled || result.Data is not MenuSortDialog.Choice choice) return;
        // Counts the buttons that SortButtons reports as shrunk to a single cell.
        var shrunk = 0;
        if (choice.AllTabs)
        {
            // The tab order shows here only: a menu is saved as its tabs, which carry no order.
            if (choice.TabsAsc is bool tabsAsc) MenuEditorShared.SortByName(Tabs, k => k.category_name, tabsAsc);
            // Sorting buttons across all tabs covers every page of each tab and marks each tab
            // changed.
            if (choice.ButtonsAsc is bool asc)
                foreach (var k in Tabs) { shrunk += MenuEditorShared.SortButtons(k, asc, null); Changed(k); }
        }
        else if (choice.ButtonsAsc is bool asc)
        {
            // A null page sorts across all pages of the tab; otherwise only the shown page.
            shrunk = MenuEditorShared.SortButtons(cat, asc, choice.AllPages ? null : _page);
            Changed(cat);
        }
        // Positions have changed, so the pick and add cell are dropped.
        _selected = null; _addAt = null;
        // Count gives "1 button had to shrink…" for one and "3 buttons had to shrink…" for three.
        if (shrunk > 0) Snackbar.Add($"{Count(shrunk)} had to shrink to one cell to fit.", Severity.Info);
    }

    /// <summary>Writes each changed tab; the first refusal stops the rest and is shown.</summary>
    private async Task SaveAsync()
    {
        // The flag disables Save and changes its label. The finally block resets it on success,
        // refusal or exception.
        _saving = true;
        try
        {
            // A snapshot via ToList, because the loop replaces items of Tabs by index, which would
            // break enumerating Tabs itself.
            foreach (var cat in Tabs.Where(k => _changed.Contains(k.category_id)).ToList())
            {
                var r = await Api.UpdateMenuCategoryAsync(cat);
                // The first refusal shows its message and stops. Tabs saved before it stay
                // unmarked, while the refused tab and the rest stay marked for the next Save.
                if (!r.Success || r.Value?.Item is not { } saved)
                {
                    Snackbar.Add(r.Value?.Message ?? r.Error ?? $"Couldn't save the tab \"{cat.category_name}\".", Severity.Error);
                    return;
                }
                // The returned copy replaces the edited tab in place, so the tab order stays.
                Tabs[Tabs.IndexOf(cat)] = saved;
                // If this is the shown tab, _cat moves to the copy and the pick is dropped, since
                // the picked button belongs to the old object.
                if (_cat == cat) { _cat = saved; _selected = null; }
                // The mark is removed by the edited tab's id.
                _changed.Remove(cat.category_id);
            }
            // The success message only appears once every marked tab is saved.
            Snackbar.Add("Menu saved.", Severity.Success);
        }
        finally { _saving = false; }
    }

    private void ToggleDefaults()
    {
        // An open panel closes, and with no loaded defaults the panel stays closed. Otherwise all
        // eight values are copied, so edits leave _defaults alone until saved.
        _defaultsEdit = _defaultsEdit is not null || _defaults is not { } d ? null : new MenuEditorDefaultsSet_Api
        {
            menucat_columns = d.menucat_columns, menucat_rows = d.menucat_rows,
            modifcat_columns = d.modifcat_columns, modifcat_rows = d.modifcat_rows,
            menuitem_font_size = d.menuitem_font_size, menuitem_extra_font_size = d.menuitem_extra_font_size,
            modifitem_font_size = d.modifitem_font_size, modifitem_extra_font_size = d.modifitem_extra_font_size,
        };
    }

    private async Task SaveDefaultsAsync()
    {
        // Only reachable from the open panel, so the copy is set.
        var d = _defaultsEdit!;
        // Both font flags are set on every save; the panel has no control for them.
        d.set_menuitem_fonts = d.set_modifitem_fonts = true;
        var r = await Api.SetMenuEditorDefaultsAsync(d);
        if (r.Success && r.Value?.Item is { } saved)
        {
            // On success the server's copy becomes the defaults, which also sets the grid's
            // default font, and the panel closes. On failure the panel stays open with the edits.
            _defaults = saved;
            _defaultsEdit = null;
            Snackbar.Add("Defaults saved.", Severity.Success);
        }
        else Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't save the defaults.", Severity.Error);
    }

    // ── Small builders ──────────────────────────────────────────

    private static string Count(int n) => n == 1 ? "1 button" : $"{n} buttons";

    /// <summary>
    /// Each helper opens a region at seq, so its inner sequence numbers restart at 0 and it can be
    /// called at any point.
    /// </summary>
    private static void Text(RenderTreeBuilder b, int seq, Typo typo, string text)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", typo);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(3, text)));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// A dense checkbox; the caller's action does the write and any marking.
    /// </summary>
    private void Check(RenderTreeBuilder b, int seq, string label, bool value, Action<bool> changed)
    {
        b.OpenRegion(seq);
        b.OpenComponent<MudCheckBox<bool>>(0);
        b.AddComponentParameter(1, "Dense", true);
        b.AddComponentParameter(2, "Label", label);
        b.AddComponentParameter(3, "Value", value);
        b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>A whole number of at least 1; a change marks the shown tab as changed unless <paramref name="change"/> is off.</summary>
    private void Number(RenderTreeBuilder b, int seq, string label, int value, Action<int> changed, bool change = true)
    {
        // The field is given a minimum of 1.
        b.OpenRegion(seq);
        b.OpenComponent<AppNumericField<int>>(0);
        b.AddComponentParameter(1, "Label", label);
        b.AddComponentParameter(2, "Min", 1);
        b.AddComponentParameter(3, "Style", "max-width:100px;");
        b.AddComponentParameter(4, "Value", value);
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, v =>
        {
            changed(v);
            // Marks _cat, the shown tab. Every caller edits the shown tab or passes change: false.
            if (change) Changed(_cat!);
        }));
        b.CloseComponent();
        b.CloseRegion();
    }

    /// <summary>
    /// Generic so nullable values can be left empty. Unlike Number it sets no minimum and marks
    /// nothing changed.
    /// </summary>
    private void Optional<T>(RenderTreeBuilder b, int seq, string label, T value, Action<T> changed)
    {
        b.OpenRegion(seq);
        b.OpenComponent<AppNumericField<T>>(0);
        b.AddComponentParameter(1, "Label", label);
        b.AddComponentParameter(3, "Style", "max-width:170px;");
        b.AddComponentParameter(4, "Value", value);
        b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, changed));
        b.CloseComponent();
        b.CloseRegion();
    }
}
