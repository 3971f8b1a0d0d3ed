/*
 * Loads the pickers' lists, the tax rates, the price levels and the article, then copies the
 * article into the form fields and builds one price row per stored price. LoadPricesAsync needs
 * the article already loaded, because rows come from it, and NewRow reads the loaded levels. Gross
 * and net prices are kept in step through the row's tax rate. Each tab's fields are flattened into
 * a string, and comparing those strings against a saved snapshot marks changed tabs. Problems
 * lists what blocks the save, and it drives the badges, the hint and CanSave. BuildPayload sends
 * prices and printer links only when their lists loaded, so a failed load cannot overwrite them.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The working part of the article dialog: the lists it picks from, the article as loaded,
/// the price rows, the tab badges and hints, and the save.
/// </summary>
public partial class ArticleEditDialog
{
    private sealed partial class PriceRow
    {
        /// <summary>
        /// The row's level is fixed when the row is made. It orders the rows and keeps a level from
        /// being added twice.
        /// </summary>
        public Guid LevelId { get; init; }
        public int? BackColor { get; init; }
        /// <summary>
        /// The price including tax. Null means no price was entered, which NeedsPrice allows only
        /// on open, non-cost rows.
        /// </summary>
        public decimal? Brutto { get; set; }
    }

    /// <summary>
    /// Snapshot joins one print per entry, and TabDirty indexes the split baseline by tab number,
    /// so the tab numbers must run from 0 in this order.
    /// </summary>
    private static readonly string[] TabNames = { "Details", "Prices", "Modifier & Printer", "Commission & Stock", "Options" };

    /// <summary>
    /// The values match CommRateMode and SetCommRateMode.
    /// </summary>
    private static readonly IReadOnlyList<(int Value, string Text)> CommRateChoices =
        new[] { (0, "Default"), (1, "Percent"), (2, "Fixed amount") };

    /// <summary>Which orders the item may be sold on; null leaves it open to all.</summary>
    private static readonly IReadOnlyList<(int? Value, string Text)> OrderTypeChoices =
        new (int?, string)[] { (null, "Any"), (1, "Eat in only"), (2, "Take away only") };

    /// <summary>Separates the tabs' prints in a snapshot; no field holds it.</summary>
    private const char TabSep = '\u001e';

    /// <summary>
    /// Each list falls back to an empty one when its request fails, so pickers and lookups never
    /// meet null.
    /// </summary>
    private List<Group_Api> _groups = new();
    private List<Department_Api> _departments = new();
    private List<Tax_Api> _taxes = new();
    private List<PriceLevel_Api> _levels = new();
    private List<ModifierTemplate_Api> _modifierTemplates = new();
    private List<PrinterGroup_Api> _printerGroups = new();
    private List<Recipe_Api> _recipes = new();
    private List<PriceRow> _priceRows = new();
    /// <summary>
    /// The chosen printer group ids. Being a set, a group can't be linked twice, and toggling and
    /// pruning are single set operations.
    /// </summary>
    private HashSet<Guid> _devGroupValues = new();
    /// <summary>
    /// While true, saving, the hints and the focusing of the name field all wait.
    /// </summary>
    private bool _loadingLists = true;
    private bool _isActive = true, _tagKitchenPrint, _extended, _commEnabled;
    private int _commPriority;
    /// <summary>
    /// The snapshot to compare against. While it is null, TabDirty reports no tab as changed.
    /// </summary>
    private string? _baseline;

    private Article_Api? Article => _full;
    private Guid? OwnId => ArticleId;
    private Group_Api? CurrentGroup => _groups.FirstOrDefault(g => g.group_id == _groupId);
    /// <summary>
    /// If the chosen group isn't in the loaded list, this falls back to the group name stored on
    /// the article.
    /// </summary>
    private string? CurrentGroupName => _groupId is null ? null : CurrentGroup?.group_name ?? Article?.article_group_name;
    private string? HeadName => _headShown;
    /// <summary>
    /// True only when a group is chosen and its id is not among the loaded groups. It is false when
    /// no group is chosen.
    /// </summary>
    private bool MissingGroup => _groupId is { } id && _groups.All(g => g.group_id != id);
    private bool MissingDepartment => _departmentId is { } id && _departments.All(d => d.department_id != id);
    /// <summary>
    /// For example, a null name gives "Unknown (current)".
    /// </summary>
    private static string CurrentOnlyLabel(string? name) => $"{name ?? "Unknown"} (current)";

    private string ReceiptHelper => string.IsNullOrWhiteSpace(_receiptName) ? "The name prints on the receipt." : "Prints on the receipt instead of the name.";
    private string ButtonHelper => string.IsNullOrWhiteSpace(_displayName) ? "The name shows on the menu button." : "Shows on the menu button instead of the name.";
    private string KitchenHelper => string.IsNullOrWhiteSpace(_kitchenName) ? "The receipt text prints on the kitchen slip." : "Prints on the kitchen slip instead of the receipt text.";
    /// <summary>
    /// The format drops trailing zeros: 12.500 shows as "12.5".
    /// </summary>
    private string StockHelper => _stockNewQty is { } q ? $"Saving sets the stock to {q:0.###}." : "Saving leaves the stock as it is.";

    // ---------- loading ----------

    /// <summary>The pickers' lists. Groups, departments and printer groups are needed to save; the rest may stay empty.</summary>
    private async Task LoadGroups()
    {
        // All five requests start before any is awaited, so they run together. Printer groups
        // include inactive ones, so links to them can still be shown and kept.
        var groups = Api.GetGroupsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "group_name" });
        var departments = Api.GetDepartmentsAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "department_name" });
        var templates = Api.GetModifierTemplatesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "modifier_template_name" });
        var printers = Api.GetPrinterGroupsAsync(new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true });
        var recipes = Api.GetRecipesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "recipe_name" });
        await Task.WhenAll(groups, departments, templates, printers, recipes);
        // Reading Result after WhenAll doesn't block, because every task has already finished.
        var (g, d, pg) = (groups.Result, departments.Result, printers.Result);
        _groups = g.Value?.Items ?? new();
        _departments = d.Value?.Items ?? new();
        _modifierTemplates = templates.Result.Value?.Items ?? new();
        _recipes = recipes.Result.Value?.Items ?? new();
        _printerGroups = pg.Value?.Items ?? new();
        // Printer links are only sent back when the catalogue is known, so a failed list can't
        // drop them.
        _extendedLoaded = pg.Success && pg.Value?.Items is not null;
        // Only the groups and departments are needed to save, so only their failure sets the load
        // error. The ??= keeps an error already recorded.
        if (!g.Success || !d.Success)
            _loadError ??= g.Error ?? d.Error ?? "Couldn't load the groups and departments.";
    }

    private async Task LoadTaxMap()
    {
        // On failure this overwrites the price error, and LoadPricesAsync then leaves prices
        // unmarked as loaded if the error is set by then.
        var taxes = await Api.GetTaxesAsync(new EntityListRequest_Api { PageSize = 1000, SortBy = "tax_name" });
        _taxes = taxes.Value?.Items ?? new();
        if (!taxes.Success) _priceError = taxes.Error ?? "Couldn't load the taxes, so prices can't be edited now.";
    }

    /// <summary>The article whole, with its prices and printer groups; nothing to load for a new one.</summary>
    private async Task LoadArticleAsync()
    {
        // A new article returns here, so Article stays null and Prefill uses starting values.
        if (ArticleId is not { } id) return;
        var r = await Api.GetArticleAsync(id);
        // The item is taken only when the call succeeded, the reply has no error flag and it
        // carries an item. Otherwise the reply's message or the call's error is kept.
        if (r.Success && r.Value is { IsError: false, Item: { } a }) _full = a;
        else _loadError ??= r.Value?.Message ?? r.Error ?? "Couldn't load the item.";
    }

    /// <summary>The price levels, then one row per price the article has, in level order.</summary>
    private async Task LoadPricesAsync()
    {
        var levels = await Api.GetPriceLevelsAsync(new EntityListRequest_Api { PageSize = 1000, IncludeInactive = true, SortBy = "pricelevel_display_weight" });
        // On failure no rows are built and prices stay unloaded, so BuildPayload sends no prices
        // and the stored ones stay as they are.
        if (!levels.Success || levels.Value?.Items is not { } items)
        {
            _priceError ??= levels.Error ?? "Couldn't load the price levels, so prices can't be edited now.";
            return;
        }
        _levels = items;
        // Rows sort by their level's position in the weight-ordered level list. A level not in
        // that list sorts last. For example, levels [A, B, C] and stored prices [C, X, A] give A,
        // C, X.
        _priceRows = (Article?.article_prices ?? new())
            .Select(p => NewRow(p.pricelevel_id, p.pricelevel_name, p.brutto, p.tax_id, p.is_open_price))
            .OrderBy(r => _levels.FindIndex(l => l.pricelevel_id == r.LevelId) is var i && i < 0 ? int.MaxValue : i)
            .ToList();
        // Prices count as loaded only if neither the tax nor the level load set a price error.
        _pricesLoaded = _priceError is null;
    }

    private PriceRow NewRow(Guid levelId, string? name, decimal? brutto, Guid? taxId, bool open)
    {
        // A known level's current name and type take precedence over the stored name. An unknown
        // level keeps the given name, or "", and gets type 0.
        var level = _levels.FirstOrDefault(l => l.pricelevel_id == levelId);
        return new PriceRow
        {
            LevelId = levelId, Name = level?.pricelevel_name ?? name ?? "", Type = level?.pricelevel_type ?? 0,
            BackColor = level?.pricelevel_backcolor, ParentName = level?.pricelevel_parent_name,
            Brutto = brutto, TaxId = taxId, IsOpen = open,
        };
    }

    /// <summary>The form's fields from the article, or a new article's starting values.</summary>
    private void Prefill()
    {
        // An existing article keeps its own group. A new one starts in the GroupId it was opened
        // with.
        _groupId = Article?.article_group_id ?? GroupId;
        if (Article is not { } a)
        {
            // The name field takes the focus on a later render, once lists have loaded and the
            // field exists.
            _focusName = true;
            return;
        }
        _headShown = a.article_name;
        _name = a.article_name;
        _displayName = a.article_display_name;
        _receiptName = a.article_receipt_name;
        _openText = a.article_open_text;
        _barcode = a.article_barcode;
        _plu = a.article_plu;
        _isStock = a.article_is_stock;
        _departmentId = a.article_department_id;
        _onlineCode = a.article_online_code;
        _loyaltyCode = a.article_loyalty_code;
        _isScale = a.article_is_scale;
        _kitchenName = a.article_kitchen_name;
        _tag = a.article_tag;
        _tagPrint = a.article_tag_print;
        _tagKitchenPrint = a.article_tag_kitchen_print;
        _consolidate = a.article_consolidate;
        _print = a.article_print;
        _kitchenPrint = a.article_kitchen_print;
        _displayPrint = a.article_display_print;
        _commEnabled = a.article_comm_enabled;
        _commPriority = a.article_comm_priority;
        _commOverride = a.article_comm_override;
        _commIsFixed = a.article_comm_is_fixed;
        _commValue = a.article_comm_value;
        _stockCurrentQty = a.article_stock_qty;
        _displayDescr = a.article_display_descr;
        _recipeId = a.article_recipe_id;
        _restrictedOrderType = a.article_restricted_order_type;
        _alcohol = a.article_alcohol;
        _blockDiscount = a.article_block_discount;
        _isMaster = a.article_is_master;
    }

    /// <summary>An order type the article leaves open takes its group's.</summary>
    private void ApplyGroupDefaults(Group_Api? group) => _restrictedOrderType ??= group?.group_restricted_order_type;

    /// <summary>
    /// The article's printer group ids become a set; an article without links gets an empty set.
    /// </summary>
    private void LoadDevices() => _devGroupValues = (Article?.article_dev_group_ids ?? new()).ToHashSet();

    /// <summary>Drops links to printer groups the site no longer has, once its catalogue is known.</summary>
    private void OnDevicesChanged()
    {
        // If the printer list failed, _printerGroups is empty, and intersecting with it would
        // clear every link, so this waits for the catalogue.
        if (_extendedLoaded) _devGroupValues.IntersectWith(_printerGroups.Select(p => p.printer_group_id));
    }

    // ---------- first render, Escape and the back button ----------

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This is checked on every render, not only the first. The flag is cleared before the
        // await, so the focus happens once.
        if (_focusName && _nameField is not null && !_loadingLists)
        {
            _focusName = false;
            await _nameField.FocusAsync();
        }
        if (!firstRender) return;
        await CaptureBackdrop();
        try
        {
            // The reference lets the script call OnEscape back on this component.
            _selfRef = DotNetObjectReference.Create(this);
            var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/JalsaLix.Waiter.Shared/editDialog.js");
            // The returned handle is what must be disposed to stop watching Escape.
            var handle = await module.InvokeAsync<IJSObjectReference>("watchEscape", _head, _selfRef, nameof(OnEscape));
            // Disposed during the awaits: DisposeAsync has run and won't see these, so release them here.
            if (_disposed)
            {
                // The script's own dispose may fail once the circuit is gone, so the error is
                // ignored and the references are still released.
                try { await handle.InvokeVoidAsync("dispose"); } catch { }
                await handle.DisposeAsync();
                await module.DisposeAsync();
                return;
            }
            _escModule = module;
            _escHandle = handle;
        }
        catch (Exception ex) when (IsCircuitUnavailable(ex) || ex is JSException) { /* without JS, Escape simply does nothing */ }
    }

    /// <summary>
    /// Escape and the hardware back button both go through InvokeAsync, so TryClose runs on the
    /// renderer's context.
    /// </summary>
    [JSInvokable] public Task OnEscape() => InvokeAsync(TryClose);
    public Task OnHardwareBackAsync() => InvokeAsync(TryClose);

    private static bool IsCircuitUnavailable(Exception ex) =>
        ex is JSDisconnectedException or ObjectDisposedException or OperationCanceledException;

    // ---------- codes ----------

    /// <summary>The next PLU the site would give, after the highest one in use.</summary>
    private async Task NextPlu()
    {
        // The flag is set for the whole request, and the finally clears it even when the call
        // throws.
        _findingPlu = true;
        try
        {
            var r = await Api.GetItemDefaultsAsync();
            // An empty reply keeps the defaults loaded before.
            _defaults = r.Value?.Item ?? _defaults;
            // The suggested number goes through OnPluChanged instead of being written to _plu
            // directly.
            if (r.Success && _defaults?.next_plu is { } next) await OnPluChanged(next);
            else _pluError = r.Value?.Message ?? r.Error ?? "The site has no next PLU to give.";
        }
        finally
        {
            _findingPlu = false;
        }
    }

    // ---------- prices ----------

    private IEnumerable<PriceRow> MainRows => _priceRows.Where(r => r.IsMain);
    /// <summary>
    /// The preview shows the first main row in level order. It is null when there are no main rows
    /// or the first has no price.
    /// </summary>
    private decimal? PreviewPrice => MainRows.FirstOrDefault()?.Brutto;

    /// <summary>
    /// These are active levels that have no row yet, so each level can be added only once.
    /// </summary>
    private IEnumerable<PriceLevel_Api> AvailableLevels => _levels
        .Where(l => l.pricelevel_is_active && _priceRows.All(r => r.LevelId != l.pricelevel_id));

    /// <summary>
    /// The rate is a percentage. An unknown or missing tax counts as 0, so net equals gross.
    /// </summary>
    private decimal RateOf(PriceRow row) => _taxes.FirstOrDefault(t => t.tax_id == row.TaxId)?.tax_rate ?? 0m;

    /// <summary>
    /// The net price is gross divided by one plus the rate and rounded to cents, midpoints to even.
    /// For example, 11.90 at 19% gives 11.90 / 1.19 = 10.00.
    /// </summary>
    private decimal? NettoOf(PriceRow row) => row.Brutto is { } b ? Math.Round(b / (1 + RateOf(row) / 100m), 2) : null;

    private void OnBruttoChanged(PriceRow row, decimal? value) => row.Brutto = value;

    /// <summary>
    /// Typing a net price stores only the gross price, net times one plus the rate: 10.00 at 19%
    /// gives 11.90. Because both directions round, a round trip can move by a cent.
    /// </summary>
    private void OnNettoChanged(PriceRow row, decimal? value) =>
        row.Brutto = value is { } n ? Math.Round(n * (1 + RateOf(row) / 100m), 2) : null;

    private void OnTaxChanged(PriceRow row, Guid? taxId) => row.TaxId = taxId;

    private string TaxText(PriceRow row) =>
        row.TaxId is null || row.Brutto is not { } b ? "" : $"{RateOf(row):0.##}% = {b - NettoOf(row)!.Value:0.00}";

    private void RemoveRow(PriceRow row) => _priceRows.Remove(row);

    /// <summary>A row needs a price unless it is open; a cost row is never open.</summary>
    private static bool NeedsPrice(PriceRow row) => row.Brutto is null && (row.IsCost || !row.IsOpen);

    /// <summary>
    /// A modifier hint takes precedence over a cost hint, which takes precedence over the parent
    /// level.
    /// </summary>
    private static string? LevelHint(PriceRow row) =>
        row.IsModifier ? "Charged when the item is sold as a modifier."
        : row.IsCost ? "The cost price: for stock and margin reports, never charged."
        : row.ParentName is { } parent ? $"A level under {parent}." : null;

    /// <summary>A new row takes the tax of the first row, or the site's default tax.</summary>
    private void OnAddLevel(Guid? levelId)
    {
        // An empty or unknown choice adds nothing. If neither the first row nor a default tax
        // supplies one, the new row's tax stays null and Problems asks for it.
        if (levelId is { } id && _levels.FirstOrDefault(l => l.pricelevel_id == id) is { } level)
        {
            var tax = _priceRows.FirstOrDefault()?.TaxId ?? _taxes.FirstOrDefault(t => t.tax_is_default)?.tax_id;
            _priceRows.Add(NewRow(id, level.pricelevel_name, null, tax, false));
        }
        // A new key resets the picker to empty, ready for the next level.
        _addPickerKey++;
    }

    private static string? KindOf(int levelType) => levelType switch
    {
        LevelTypeModifier => "modifier",
        LevelTypeCost => "cost",
        _ => null,
    };

    private static string SwatchStyle(int? argb) => MenuGridShared.CssColor(argb) is { } c ? $"background:{c};" : "";

    /// <summary>
    /// The text colour comes from ContrastText, so the label stays readable on the level's colour.
    /// </summary>
    private static string LevelStyle(int? argb) => argb is { } v && MenuGridShared.CssColor(v) is { } c
        ? $"background:{c}; color:{MenuGridShared.ContrastText(v)};"
        : "";

    /// <summary>More than one main level, and the first has a price the others don't all share.</summary>
    private bool CanCopyFirstPrice => MainRows.Skip(1).Any() && MainRows.First().Brutto is { } first
        && MainRows.Skip(1).Any(r => r.Brutto != first);

    private void CopyFirstPrice()
    {
        // Every later main row gets the first row's price, even one already set. A row's tax is
        // filled only when it has none.
        var first = MainRows.First();
        foreach (var row in MainRows.Skip(1))
        {
            row.Brutto = first.Brutto;
            row.TaxId ??= first.TaxId;
        }
    }

    // ---------- printing and commission ----------

    private IEnumerable<PrinterGroup_Api> PrinterGroupsInOrder => _printerGroups
        .Where(p => p.printer_group_is_active || _devGroupValues.Contains(p.printer_group_id))
        .OrderBy(p => p.printer_group_display_weight).ThenBy(p => p.printer_group_name);

    /// <summary>
    /// A group with no name shows as an empty string.
    /// </summary>
    private IReadOnlyList<string> SelectedPrinterGroupNames => PrinterGroupsInOrder
        .Where(p => _devGroupValues.Contains(p.printer_group_id)).Select(p => p.printer_group_name ?? "").ToList();

    private void TogglePrinterGroup(Guid id)
    {
        // Remove returns false when the id is absent, and then it is added, so one call flips the
        // link.
        if (!_devGroupValues.Remove(id)) _devGroupValues.Add(id);
    }

    /// <summary>0 the default rate, 1 an own percentage, 2 an own fixed amount.</summary>
    private int CommRateMode => !_commOverride ? 0 : _commIsFixed ? 2 : 1;

    /// <summary>
    /// Mode 0 clears both flags. Any mode other than 0 or 2 acts as a percentage.
    /// </summary>
    private void SetCommRateMode(int mode)
    {
        _commOverride = mode != 0;
        _commIsFixed = mode == 2;
    }

    // ---------- changes, problems and the badges ----------

    /// <summary>What each tab holds, to tell what changed since loading and where.</summary>
    private string TabPrint(int tab) => tab switch
    {
        TabDetails => string.Join("|", _name, _receiptName, _displayName, _openText, _groupId, _departmentId, _plu, _barcode,
            _onlineCode, _loyaltyCode, _imageId, _isActive, _isScale),
        TabPrices => string.Join("|", _recommendedPrice, string.Join(";", _priceRows.Select(r => $"{r.LevelId},{r.Brutto},{r.TaxId},{r.IsOpen}"))),
        TabPrinting => string.Join("|", _modifierTemplateId, _freeModifierMaxQty, _kitchenName, _tag, _tagPrint, _tagKitchenPrint,
            _consolidate, _print, _kitchenPrint, _displayPrint, string.Join(",", _devGroupValues.OrderBy(x => x))),
        TabCommStock => string.Join("|", _commEnabled, _commPriority, _commOverride, _commIsFixed, _commValue, _isStock, _stockNewQty),
        _ => string.Join("|", _restrictedOrderType, _alcohol, _blockDiscount, _isMaster, _recipeId, _displayDescr),
    };

    private string Snapshot() => string.Join(TabSep, Enumerable.Range(0, TabNames.Length).Select(TabPrint));

    /// <summary>
    /// The stored snapshot is split on every call, and only the given tab's piece is compared.
    /// </summary>
    private bool TabDirty(int tab) => _baseline is not null && _baseline.Split(TabSep)[tab] != TabPrint(tab);

    /// <summary>What stops the save, each with the tab where it is put right.</summary>
    private IEnumerable<(string Text, int Tab)> Problems()
    {
        if (string.IsNullOrWhiteSpace(_name)) yield return ("Enter a name.", TabDetails);
        if (_groupId is null) yield return ("Choose a report group.", TabDetails);
        if (_departmentId is null) yield return ("Choose a department.", TabDetails);
        foreach (var err in new[] { _pluError, _barcodeError, _onlineError, _loyaltyError })
            if (err is not null) yield return (err, TabDetails);
        foreach (var row in _priceRows)
        {
            // A row reports at most one problem, and a missing tax is reported before a missing
            // price.
            if (row.TaxId is null) yield return ($"Choose a tax for {row.Name}.", TabPrices);
            else if (NeedsPrice(row)) yield return ($"Enter a price for {row.Name}.", TabPrices);
        }
    }

    private bool TabProblem(int tab) => Problems().Any(p => p.Tab == tab);

    private bool Marked(int tab) => TabProblem(tab) || TabDirty(tab);
    /// <summary>
    /// This returns "" to mark the tab and null to leave it unmarked.
    /// </summary>
    private object? BadgeOf(int tab) => Marked(tab) ? "" : null;
    /// <summary>
    /// A problem colours the badge red even when the tab also changed.
    /// </summary>
    private Color BadgeColorOf(int tab) => TabProblem(tab) ? Color.Error : Color.Warning;

    /// <summary>An edit needs a change to save; a new article only needs to be complete.</summary>
    private bool CanSave => !_busy && !_loadingLists && _loadError is null && !Problems().Any() && (!IsEdit || IsDirty);

    /// <summary>The first thing to put right, and where; nothing when the save can go ahead or nothing changed.</summary>
    private (string Text, int Tab)? Hints(bool canSave) =>
        canSave || _loadingLists || _loadError is not null ? null : Problems().Select(p => ((string, int)?)p).FirstOrDefault();

    // ---------- saving ----------

    private Article_Api BuildPayload() => new()
    {
        article_id = ArticleId ?? Guid.Empty,
        article_name = _name?.Trim(),
        article_display_name = string.IsNullOrWhiteSpace(_displayName) ? null : _displayName.Trim(),
        article_receipt_name = string.IsNullOrWhiteSpace(_receiptName) ? null : _receiptName.Trim(),
        article_barcode = _barcode,
        article_plu = _plu,
        article_type = Article?.article_type ?? 0,
        article_is_active = _isActive,
        article_is_stock = _isStock,
        article_display_weight = Article?.article_display_weight ?? 0,
        article_image_id = _imageId,
        article_group_id = _groupId ?? Guid.Empty,
        article_department_id = _departmentId ?? Guid.Empty,
        // Prices and printer links go back only when their lists loaded; null leaves them as stored.
        article_prices = _pricesLoaded
            ? _priceRows.Select(r => new ArticlePrice_Api
            {
                pricelevel_id = r.LevelId, pricelevel_name = r.Name, brutto = r.Brutto, netto = NettoOf(r),
                taxamount = r.Brutto - NettoOf(r), tax_id = r.TaxId, tax_rate = RateOf(r), is_open_price = r.IsOpen && !r.IsCost,
            }).ToList()
            : null,
        article_dev_group_ids = _extendedLoaded ? _devGroupValues.ToList() : null,
        article_open_text = _openText,
        article_is_scale = _isScale,
        article_online_code = string.IsNullOrWhiteSpace(_onlineCode) ? null : _onlineCode.Trim(),
        article_loyalty_code = string.IsNullOrWhiteSpace(_loyaltyCode) ? null : _loyaltyCode.Trim(),
        article_recommended_price = _recommendedPrice,
        article_is_master = _isMaster,
        article_display_descr = _displayDescr,
        article_tag = _tag,
        article_tag_print = _tagPrint,
        article_tag_kitchen_print = _tagKitchenPrint,
        article_kitchen_name = string.IsNullOrWhiteSpace(_kitchenName) ? null : _kitchenName.Trim(),
        article_modifier_template_id = _modifierTemplateId,
        article_free_modifier_max_qty = _freeModifierMaxQty,
        article_consolidate = _consolidate,
        article_print = _print,
        article_kitchen_print = _kitchenPrint,
        article_display_print = _displayPrint,
        article_alcohol = _alcohol,
        article_block_discount = _blockDiscount,
        article_comm_enabled = _commEnabled,
        article_comm_priority = _commPriority,
        article_comm_override = _commOverride,
        article_comm_is_fixed = _commIsFixed,
        article_comm_value = _commValue,
        article_stock_set_qty = _isStock ? _stockNewQty : null,
        article_restricted_order_type = _restrictedOrderType,
        article_recipe_id = _recipeId,
        // The whole form goes, so the venue applies the extended fields too (a cell saved in place sends it off).
        article_apply_extended = true,
    };

    /// <summary>Saves and closes with the article as the till now holds it.</summary>
    private async Task Save()
    {
        // CanSave is checked again, because the save can be triggered while the button state is
        // stale.
        if (!CanSave) return;
        _busy = true;
        _error = null;
        try
        {
            var payload = BuildPayload();
            // IsEdit picks update or create. Both return the same reply shape.
            var r = IsEdit ? await Api.UpdateArticleAsync(payload) : await Api.CreateArticleAsync(payload);
            if (r.Success && r.Value is { IsError: false } saved)
            {
                // The flags are set before the dialog closes, so the close sees a completed save.
                _saved = true;
                _closed = true;
                if (_captured) await CaptureBackdrop(false);
                // The dialog returns the article from the server's reply, or the payload that was
                // sent when the reply has no item.
                MudDialog.Close(DialogResult.Ok(saved.Item ?? payload));
                return;
            }
            // A failed save keeps the dialog open and shows the server's message, the call's
            // error, or a fixed text.
            _error = r.Value?.Message ?? r.Error ?? (IsEdit ? "Couldn't save the item." : "Couldn't create the item.");
        }
        catch (Exception ex) when (StaleAfterSave(ex))
        {
            // The save landed; the page behind reloads to show it.
        }
        finally
        {
            // The busy flag clears even when the call throws or the dialog has closed.
            _busy = false;
        }
    }
}
