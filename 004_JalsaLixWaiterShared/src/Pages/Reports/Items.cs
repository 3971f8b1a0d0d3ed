/*
 * Shows the venue's items as a paged, searchable grid, and for editors adds in-place cell editing,
 * ticking for bulk changes and the item dialog. OnInitializedAsync first loads groups, price
 * levels, item defaults and taxes in parallel, because the price columns and inline edits depend
 * on them. It then builds the columns and loads page 0. Every search, filter, sort or reset
 * reloads from page 0 through FetchAsync, which reads the current _search, _groupId and _sort.
 * Ticks live in _picked by item id; all of them are dropped at once only by Clear or after a bulk
 * change returns a result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Back office → Items (<c>/backoffice/menu/items</c>): the items the POS sells, searched and
/// paged at the venue, one price column per price level. New and a row open
/// <see cref="ArticleEditDialog"/>; ticked items change together through
/// <see cref="ArticleBulkDialog"/>. <c>/backoffice/menu/items/{id}/edit</c> (a modifier
/// template's "where used") opens that item's dialog over the list.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/backoffice/menu/items")]
[Route("/backoffice/menu/items/{Id:guid}/edit")]
public class Items : ListPageFrame<Article_Api>
{
    /// <summary>The item a link opens for editing.</summary>
    [Parameter] public Guid? Id { get; set; }

    /// <summary>
    /// A relative path, without the route attribute's leading slash. It is used to drop the item id
    /// from the address after a deep-linked edit.
    /// </summary>
    private const string Route = "backoffice/menu/items";

    private string? _search;
    private Guid? _groupId;
    /// <summary>
    /// Starts sorted by name ascending; the second argument is sent as SortDesc when fetching.
    /// </summary>
    private GridSort _sort = new(Article_Api.SortFields.article_name, false);
    /// <summary>
    /// Only entries of group type, filled once at start-up, feed the group filter. The list stays
    /// empty when there is no token or the request fails.
    /// </summary>
    private List<Group_Api> _groups = new();
    /// <summary>
    /// Price levels decide the price columns, so they must be loaded before RebuildColumns runs or
    /// the grid has no price column.
    /// </summary>
    private List<PriceLevel_Api> _levels = new();
    // What a cell edited in place needs, read where the item dialog reads them: whether a blanked
    // PLU takes the next one, and the tax a first price on a level takes.
    private bool _pluIncremental;
    /// <summary>
    /// Null when no tax is marked default or the taxes request failed.
    /// </summary>
    private Guid? _defaultTaxId;
    private List<EntityColumn<Article_Api>> _columns = new();
    // The ticked items with their names, kept across pages so one bulk change acts on them all.
    private readonly Dictionary<Guid, string> _picked = new();

    /// <summary>The changes the bulk menu offers: the dialog's modes, in its order.</summary>
    private static readonly (string Mode, string Text)[] BulkModes =
    [
        (ArticleBulkDialog.Modes.PrinterGroups, "Set printer groups…"),
        (ArticleBulkDialog.Modes.PrinterGroupSlot, "Set one printer group…"),
        (ArticleBulkDialog.Modes.ModifierTemplate, "Set modifier template…"),
        (ArticleBulkDialog.Modes.Department, "Move to a department…"),
        (ArticleBulkDialog.Modes.Group, "Move to a report group…"),
        (ArticleBulkDialog.Modes.EatInTax, "Set Eat In tax…"),
        (ArticleBulkDialog.Modes.TakeawayTax, "Set Takeaway tax…"),
        (ArticleBulkDialog.Modes.ScaleOn, "Sell by weight…"),
        (ArticleBulkDialog.Modes.ScaleOff, "Stop selling by weight…"),
        (ArticleBulkDialog.Modes.MenuTab, "Send to a menu tab…"),
        (ArticleBulkDialog.Modes.MenuTabFree, "Send to a menu tab as free modifiers…"),
        (ArticleBulkDialog.Modes.ModifierStep, "Send to a modifier step…"),
    ];

    // Editing needs write access and the Items permission.
    private bool CanEdit => Session.CanWrite && Session.CanAccessItems;

    protected override string Title => "Items";
    protected override List<BreadcrumbItem> Trail => Crumbs.Items();
    protected override bool CanView => Session.CanAccessItems;
    protected override string LoadError => "Couldn't load the items.";
    protected override int FirstPageSize => 100;

    protected override void RenderHeaderButtons(RenderTreeBuilder b)
    {
        // Non-editors get no New button at all, rather than a disabled one.
        if (!CanEdit) return;
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, "Variant", Variant.Filled);
        b.AddComponentParameter(2, "Color", Color.Primary);
        b.AddComponentParameter(3, "Size", Size.Small);
        b.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
        // New calls OpenEdit with a null id, which the dialog takes as a new item.
        b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(null)));
        b.AddComponentParameter(6, "Disabled", Loading);
        b.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(8, "New")));
        b.CloseComponent();
    }

    protected override void RenderSearchBar(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "d-flex flex-wrap align-end");
        b.AddAttribute(2, "style", "gap:12px;");

        b.OpenComponent<MudTextField<string>>(3);
        b.AddComponentParameter(4, "Label", "Search");
        b.AddComponentParameter(5, "Margin", Margin.Dense);
        b.AddComponentParameter(6, "Class", "flex-grow-1");
        b.AddComponentParameter(7, "Style", "min-width:160px;");
        b.AddComponentParameter(8, "Immediate", true);
        b.AddComponentParameter(9, "Value", _search);
        // Typing only stores the text. Nothing is fetched until Enter or the Search button, and
        // either one reloads from page 0.
        b.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _search = v; }));
        b.AddComponentParameter(11, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this,
            e => e.Key == "Enter" ? LoadAsync(0) : Task.CompletedTask));
        b.CloseComponent();

        // A picked group narrows the list, and a new item starts in it.
        b.OpenComponent<MudSelect<Guid?>>(12);
        b.AddComponentParameter(13, "Label", "Report group");
        b.AddComponentParameter(14, "Margin", Margin.Dense);
        b.AddComponentParameter(15, "Dense", true);
        b.AddComponentParameter(16, "Style", "min-width:180px;");
        b.AddComponentParameter(17, "Value", _groupId);
        // Picking a group stores it and reloads from page 0 at once, unlike the search box.
        b.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => { _groupId = v; return LoadAsync(0); }));
        b.AddComponentParameter(19, "ChildContent", (RenderFragment)(s =>
        {
            s.OpenComponent<MudSelectItem<Guid?>>(20);
            // The null entry is the All groups choice, which FetchAsync sends as no GroupId.
            s.AddComponentParameter(21, "Value", (Guid?)null);
            s.AddAttribute(22, "ChildContent", (RenderFragment)(t => t.AddContent(23, "All groups")));
            s.CloseComponent();
            foreach (var g in _groups)
            {
                s.OpenComponent<MudSelectItem<Guid?>>(24);
                s.SetKey(g.group_id);
                s.AddComponentParameter(25, "Value", (Guid?)g.group_id);
                s.AddAttribute(26, "ChildContent", (RenderFragment)(t => t.AddContent(27, g.group_name)));
                s.CloseComponent();
            }
        }));
        b.CloseComponent();

        b.OpenComponent<MudButton>(28);
        b.AddComponentParameter(29, "Variant", Variant.Filled);
        b.AddComponentParameter(30, "Color", Color.Primary);
        b.AddComponentParameter(31, "StartIcon", Icons.Material.Filled.Search);
        b.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(0)));
        b.AddComponentParameter(33, "Disabled", Loading);
        b.AddAttribute(34, "ChildContent", (RenderFragment)(t => t.AddContent(35, "Search")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(36);
        b.AddComponentParameter(37, "Variant", Variant.Text);
        // Reset clears both the text and the group, then reloads page 0; the sort and the ticks
        // are kept.
        b.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _search = null; _groupId = null; return LoadAsync(0); }));
        b.AddComponentParameter(39, "Disabled", Loading);
        b.AddAttribute(40, "ChildContent", (RenderFragment)(t => t.AddContent(41, "Reset")));
        b.CloseComponent();
        b.CloseElement();
    }

    protected override void RenderResults(RenderTreeBuilder b, PagedResult_Api<Article_Api> result)
    {
        // A null or empty page shows only the info alert; the count, bulk bar, pagers and grid are
        // all skipped.
        if (result.Items is not { Count: > 0 })
        {
            b.OpenComponent<MudAlert>(0);
            b.AddComponentParameter(1, "Severity", Severity.Info);
            b.AddComponentParameter(2, "Variant", Variant.Outlined);
            b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, "No items found.")));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudText>(5);
        b.AddComponentParameter(6, "Typo", Typo.subtitle2);
        b.AddComponentParameter(7, "Class", "mb-2");
        // TotalCount covers the whole result, not just this page: 1 reads 1 item and 250 reads 250
        // items.
        b.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(9, $"{result.TotalCount} item{(result.TotalCount == 1 ? "" : "s")}")));
        b.CloseComponent();

        // Bulk bar: tick items, then change them together.
        if (CanEdit)
        {
            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "d-flex align-center mb-2");
            b.AddAttribute(12, "style", "gap:8px;");
            b.OpenComponent<MudButton>(13);
            b.AddComponentParameter(14, "Variant", Variant.Text);
            b.AddComponentParameter(15, "Size", Size.Small);
            b.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePage));
            // The label switches to Untick once every item on the current page is ticked, as
            // computed by PageAllPicked.
            b.AddAttribute(17, "ChildContent", (RenderFragment)(t => t.AddContent(18, PageAllPicked ? "Untick this page" : "Tick this page")));
            b.CloseComponent();
            // Clear and the change menu appear only while at least one item is ticked, on this
            // page or another.
            if (_picked.Count > 0)
            {
                b.OpenElement(19, "span");
                b.AddContent(20, $"{_picked.Count} ticked");
                b.CloseElement();
                b.OpenComponent<MudButton>(21);
                b.AddComponentParameter(22, "Variant", Variant.Text);
                b.AddComponentParameter(23, "Size", Size.Small);
                // Clear empties every tick, including those on other pages.
                b.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picked.Clear()));
                b.AddAttribute(25, "ChildContent", (RenderFragment)(t => t.AddContent(26, "Clear")));
                b.CloseComponent();
                b.OpenComponent<MudMenu>(27);
                b.AddComponentParameter(28, "Label", "Change ticked items");
                b.AddComponentParameter(29, "Variant", Variant.Filled);
                b.AddComponentParameter(30, "Color", Color.Primary);
                b.AddComponentParameter(31, "Size", Size.Small);
                b.AddComponentParameter(32, "Dense", true);
                b.AddComponentParameter(33, "ChildContent", (RenderFragment)(m =>
                {
                    // Each menu item captures its own mode from the loop, so the bulk dialog opens
                    // in the mode whose text was clicked.
                    foreach (var (mode, text) in BulkModes)
                    {
                        m.OpenComponent<MudMenuItem>(34);
                        m.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenBulk(mode)));
                        m.AddAttribute(36, "ChildContent", (RenderFragment)(t => t.AddContent(37, text)));
                        m.CloseComponent();
                    }
                }));
                b.CloseComponent();
            }
            b.CloseElement();
        }

        // One pager sits above the grid and one below, with separate sequence starts so their
        // frames do not collide.
        RenderPager(b, 38, result, top: true);

        b.OpenComponent<EntityGrid<Article_Api>>(46);
        b.AddComponentParameter(47, "Items", result.Items);
        b.AddComponentParameter(48, "Columns", _columns);
        b.AddComponentParameter(49, "Sort", _sort);
        // A new sort replaces _sort and reloads from page 0, because the sort field and direction
        // are sent with each fetch.
        b.AddComponentParameter(50, "SortChanged", EventCallback.Factory.Create<GridSort>(this, s => { _sort = s; return LoadAsync(0); }));
        // Clicking a row opens the item's dialog, but only for editors. The tick and in-cell boxes
        // stop their clicks from reaching here.
        b.AddComponentParameter(51, "RowClick", EventCallback.Factory.Create<Article_Api>(this, a => OpenEdit(a.article_id)));
        b.AddComponentParameter(52, "RowClickEnabled", CanEdit);
        b.AddComponentParameter(53, "Virtualize", true);
        b.CloseComponent();

        RenderPager(b, 54, result, top: false);
    }

    /// <summary>The columns: the tick (for editors), the item's codes and places, a price per level.</summary>
    private void RebuildColumns()
    {
        // Name, PLU, Barcode and the price cells go through Editable, so for editors they become
        // input boxes. Group, Department and Active stay read-only.
        _columns =
        [
            Editable(EntityColumn<Article_Api>.Text("name", "Name", a => a.article_name, Article_Api.SortFields.article_name, clip: true)),
            Editable(EntityColumn<Article_Api>.Int("plu", "PLU", a => a.article_plu, Article_Api.SortFields.article_plu)),
            Editable(EntityColumn<Article_Api>.Long("barcode", "Barcode", a => a.article_barcode, Article_Api.SortFields.article_barcode)),
            EntityColumn<Article_Api>.Text("group", "Group", a => a.article_group_name, Article_Api.SortFields.article_group_name),
            EntityColumn<Article_Api>.Text("department", "Department", a => a.article_department_name, Article_Api.SortFields.article_department_name),
            .. _levels.Select(l => Editable(EntityColumn<Article_Api>.Num("price:" + l.pricelevel_id, l.pricelevel_name ?? "Price",
                a => a.article_prices?.FirstOrDefault(p => p.pricelevel_id == l.pricelevel_id)?.brutto))),
            EntityColumn<Article_Api>.Bool("active", "Active", a => a.article_is_active),
        ];
        // The tick column is put in front after the list is built, and only for editors.
        if (CanEdit) _columns.Insert(0, SelectColumn);
    }

    // The first column: ticks the item, without opening it.
    private EntityColumn<Article_Api> SelectColumn => EntityColumn<Article_Api>.Custom("_select", "", a => b =>
    {
        b.OpenElement(0, "span");
        // Stopping the click here keeps a tick from also firing the row click and opening the
        // dialog.
        b.AddEventStopPropagationAttribute(1, "onclick", true);
        b.OpenComponent<MudCheckBox<bool>>(2);
        // The box reads _picked on each render, so an item ticked earlier still shows as ticked
        // when its page comes back.
        b.AddComponentParameter(3, "Value", _picked.ContainsKey(a.article_id));
        b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => TogglePick(a, v)));
        b.AddComponentParameter(5, "Dense", true);
        b.AddComponentParameter(6, "Size", Size.Small);
        b.AddComponentParameter(7, "aria-label", "Select " + a.article_name);
        b.CloseComponent();
        b.CloseElement();
    }, hideable: false);

    // For editors the cell is a box that saves what is typed in place, without opening the item.
    private EntityColumn<Article_Api> Editable(EntityColumn<Article_Api> shown) => !CanEdit ? shown : EntityColumn<Article_Api>.Custom(shown.Key, shown.Label, a => b =>
    {
        b.OpenElement(0, "span");
        b.AddEventStopPropagationAttribute(1, "onclick", true);
        b.OpenComponent<MudTextField<string>>(2);
        // TextOf turns the item's field for this key into the box text. The column copies the
        // original key, label, sort field, alignment and clipping, so sorting and layout stay as
        // before; for non-editors the original column is returned unchanged.
        b.AddComponentParameter(3, "Value", ArticleInlineEdit.TextOf(a, shown.Key));
        // ValueChanged hands the typed text and the column key to CommitCell, which does the save.
        b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => CommitCell(a, shown.Key, v)));
        b.AddComponentParameter(5, "Margin", Margin.Dense);
        b.AddComponentParameter(6, "aria-label", shown.Label + " of " + a.article_name);
        b.CloseComponent();
        b.CloseElement();
    }, sortField: shown.SortField, rightAlign: shown.RightAlign, clip: shown.Clip);

    /// <summary>Saves what a cell's box says, as the item update the dialog uses, and shows it on the row.</summary>
    private async Task CommitCell(Article_Api row, string key, string typed)
    {
        // Parse checks the text against the row for this key. An error is shown and stops the
        // save, and unchanged text stops it silently with no request made.
        var change = ArticleInlineEdit.Parse(row, key, typed, _pluIncremental);
        if (change.Error is { } error) { Snackbar.Add(error, Severity.Error); return; }
        if (!change.Changed) return;
        // A change that wants the next PLU asks the item defaults for it and copies it into the
        // change; if no next PLU is given, nothing is saved.
        if (change.WantsNextPlu)
        {
            var defaults = await Api.GetItemDefaultsAsync();
            if (defaults.Value?.Item?.next_plu is not { } next)
            {
                Snackbar.Add(defaults.Value?.Message ?? defaults.Error ?? "The site has no next PLU to give.", Severity.Error);
                return;
            }
            change = change with { Plu = next };
        }
        // The stored item is fetched fresh and BuildPayload works from it rather than from the
        // grid row. A failed load or an error reply stops before any write.
        var stored = await Api.GetArticleAsync(row.article_id);
        if (stored.Value is not { IsError: false, Item: { } item })
        {
            Snackbar.Add(stored.Value?.Message ?? stored.Error ?? "Couldn't load the item.", Severity.Error);
            return;
        }
        var (payload, missing) = ArticleInlineEdit.BuildPayload(item, key, change, _defaultTaxId);
        // A null payload means something the update needs is missing, and the returned text says
        // what. It is shown as a warning and nothing is sent.
        if (payload is null) { Snackbar.Add(missing, Severity.Warning); return; }
        var r = await Api.UpdateArticleAsync(payload);
        if (r.Success && r.Value is { IsError: false })
        {
            // The row is changed in place only after the server accepts the update, so the grid
            // shows the new value without reloading the page.
            ArticleInlineEdit.Apply(row, key, payload);
            Snackbar.Add("Item saved.", Severity.Success);
        }
        else Snackbar.Add(r.Value?.Message ?? r.Error ?? "Couldn't save the item.", Severity.Error);
    }

    private void TogglePick(Article_Api a, bool on)
    {
        // A missing name is stored as an empty string; removing an id that was never ticked does
        // nothing.
        if (on) _picked[a.article_id] = a.article_name ?? "";
        else _picked.Remove(a.article_id);
    }

    /// <summary>
    /// False on an empty or unloaded page, so the button offers Tick there.
    /// </summary>
    private bool PageAllPicked => Result?.Items is { Count: > 0 } items && items.All(a => _picked.ContainsKey(a.article_id));

    private void TogglePage()
    {
        if (Result?.Items is not { } items) return;
        // The choice is made once, before the loop: if every item is ticked all are unticked,
        // otherwise all are ticked. So 3 of 5 ticked becomes 5 of 5.
        var all = PageAllPicked;
        foreach (var a in items) TogglePick(a, !all);
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a selected site the page goes to the site picker and loads nothing.
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // Without a token the lookups are skipped, leaving no groups, no price levels, no
        // incremental PLU and no default tax, but the list still loads.
        if (!string.IsNullOrEmpty(Api.BearerToken))
        {
            var groups = Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "group_name" });
            var levels = Api.GetPriceLevelsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "pricelevel_display_weight" });
            var defaults = Api.GetItemDefaultsAsync();
            var taxes = Api.GetTaxesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "tax_name" });
            // The four lookups run together and are all awaited before any result is read.
            await Task.WhenAll(groups, levels, defaults, taxes);
            _groups = (groups.Result.Value?.Items ?? new()).Where(g => g.group_type == GroupType_Api.group).ToList();
            _levels = levels.Result.Value?.Items ?? new();
            _pluIncremental = defaults.Result.Value?.Item?.plu_incremental ?? false;
            // The first tax marked default is the one used; if none is marked, this is null.
            _defaultTaxId = taxes.Result.Value?.Items?.FirstOrDefault(t => t.tax_is_default)?.tax_id;
        }
        // Columns are built after the levels arrive, because one price column is made per level.
        // They are built before the first load so the grid has them.
        RebuildColumns();
        await LoadAsync(0);
        // A deep link opens its item only when the first load produced a result.
        if (Id is { } id && Result is not null)
        {
            await OpenEdit(id);
            // The list stays; its address no longer names the item.
            Nav.NavigateTo(Route, replace: true);
        }
    }

    /// <summary>
    /// Every load sends the current search, group and sort. Inactive items are included, and prices
    /// are requested for the price columns.
    /// </summary>
    protected override Task<ApiResult<PagedResult_Api<Article_Api>>> FetchAsync(int pageIndex, int pageSize)
        => Api.GetArticlesAsync(new ArticleListRequest_Api
        {
            Search = _search,
            GroupId = _groupId,
            SortBy = _sort.Field, SortDesc = _sort.Desc,
            PageIndex = pageIndex,
            PageSize = pageSize,
            IncludeInactive = true,
            IncludePrices = true,
        });

    /// <summary>The item dialog: a new item (in the picked group) or the item with this id.</summary>
    private async Task OpenEdit(Guid? id)
    {
        // GroupId is passed even when editing; a null ArticleId makes the dialog a new item.
        var parameters = new DialogParameters<ArticleEditDialog> { { x => x.ArticleId, id }, { x => x.GroupId, _groupId } };
        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await Dialog.ShowAsync<ArticleEditDialog>(id is null ? "New item" : "Edit item", parameters, options);
        // The dialog closes without data when it was left unsaved.
        if (await dialog.Result is { Canceled: false, Data: Article_Api })
        {
            Snackbar.Add(id is null ? "Item created." : "Item saved.", Severity.Success);
            // A dialog save calls ReloadAsync rather than patching the row, unlike a cell edit.
            await ReloadAsync();
        }
    }

    private async Task OpenBulk(string mode)
    {
        // With nothing ticked this does nothing; the menu is only rendered when something is
        // ticked anyway.
        if (_picked.Count == 0) return;
        // The dialog gets the ticked ids as a new list, so ticks changed while it is open do not
        // alter what it acts on.
        var ask = await (await Dialog.ShowAsync<ArticleBulkDialog>("Change items", new DialogParameters<ArticleBulkDialog>
        {
            { x => x.Mode, mode }, { x => x.ArticleIds, _picked.Keys.ToList() },
        }, new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true })).Result;
        // Cancelled or nothing back: the ticks stay, to try again.
        if (ask is null || ask.Canceled || ask.Data is not ArticleBulkResult_Api outcome) return;
        await BulkReport.ShowAsync(Dialog, Snackbar, outcome, "item");
        // Ticks are cleared only once a result came back and has been reported; the reload then
        // shows the changed values.
        _picked.Clear();
        await ReloadAsync();
    }
}
