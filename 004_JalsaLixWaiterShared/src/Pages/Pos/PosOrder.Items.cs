using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos
{
    /// <summary>
    /// The order screen's selling: the POS menu's categories and items as buttons (a tap adds the
    /// item), the typing box and the keypad (a PLU or barcode adds, "n*" multiplies the next add,
    /// "n+"/"n-" change the picked lines, a customer code sets the order's customer), and the
    /// basket's picked lines.
    /// </summary>
    public partial class PosOrder
    {
        private PosMenuResponse_Api? _menu;
        private Guid? _categoryId;
        private int _menuPage;
        /// <summary>How many of the next item a tap or code adds ("3*" typed); null for one.</summary>
        private decimal? _multiply;
        private readonly HashSet<Guid> _selected = new();

        private async Task LoadMenuAsync(Guid? priceLevelId)
        {
            var r = await Menus.GetAsync(PosMenuType.ItemsMiddle, PosCtrlMode.Order, priceLevelId);
            _menu = r is { Success: true, Value: { IsError: false } menu } ? menu : null;
            var start = Order?.viewer_start_category_id;
            _categoryId = Categories.FirstOrDefault(c => c.category_id == start)?.category_id ?? Categories.FirstOrDefault()?.category_id;
            _menuPage = 0;
        }

        /// <summary>The menu's categories shown to this person.</summary>
        private List<MenuCategoryEdit_Api> Categories =>
            (_menu?.menu?.menu_categories ?? []).Where(c => c.category_is_active && c.category_is_visible
                && _menu!.hidden_category_ids?.Contains(c.category_id) != true).ToList();

        private MenuCategoryEdit_Api? Category => Categories.FirstOrDefault(c => c.category_id == _categoryId);

        /// <summary>The shown category's buttons on the page shown.</summary>
        private List<MenuButton_Api> MenuButtons =>
            (Category?.category_buttons ?? []).Where(b => b.button_is_active && b.button_page == _menuPage
                && _menu!.hidden_button_ids?.Contains(b.button_id) != true).ToList();

        private void SelectCategory(Guid id)
        {
            _categoryId = id;
            _menuPage = 0;
        }

        private void StepMenuPage(int dir) =>
            _menuPage = Math.Clamp(_menuPage + dir, 0, Math.Max(0, (Category?.category_pages ?? 1) - 1));

        /// <summary>A menu button: an item is added, a link opens its category, a function runs.</summary>
        private async Task OnMenuTap(MenuButton_Api b)
        {
            if (b.button_linkmenucat_id is { } link && Categories.Any(c => c.category_id == link)) SelectCategory(link);
            else if (b.button_article_id is not null)
                await AddAsync($"menu:{b.button_id:N}", new AddItemLine_Api { menuitem_id = b.button_id });
            else if (b.button_fnnr != 0)
                await RunFnAsync(new PosFnCall(b.button_fnnr, b.button_fnarg1, b.button_fnarg2, b.button_fnarg3, b.button_fnyesorno));
        }

        /// <summary>Adds one line, as many as the multiplier asks (then spent).</summary>
        private async Task AddAsync(string what, AddItemLine_Api line)
        {
            if (_busy || Order is null) return;
            _busy = true;
            try
            {
                line.qty = _multiply ?? 1;
                _multiply = null;
                await RunOpAsync($"add:{what}:{line.qty}", new OrderOpCommand_Api
                {
                    Op = OrderOpNames.AddItems,
                    AddItems = new AddItemsArgs_Api { lines = [line] },
                });
            }
            finally { _busy = false; }
        }

        // ---------------- picked lines ----------------

        private void ToggleLine(PendingOrderItem_Api line)
        {
            if (!_selected.Remove(line.item_id)) _selected.Add(line.item_id);
        }

        /// <summary>"n+" / "n-": the picked lines' quantities change by n.</summary>
        private async Task ChangeQtyAsync(int delta)
        {
            var lines = PosVoidRules.Lines(Order, _selected);
            if (lines.Count == 0)
            {
                Snackbar.Add("Pick the items first.", Severity.Info);
                return;
            }
            var ids = lines.Select(l => l.item_id).ToList();
            await RunOpAsync($"qty:{string.Join(",", ids)}:{delta}", new OrderOpCommand_Api
            {
                Op = OrderOpNames.ChangeItemQty,
                ChangeItemQty = new ChangeItemQtyArgs_Api { item_ids = ids, delta = delta },
            });
        }

        // ---------------- typing box and keypad ----------------

        /// <summary>The KEYPAD: what is typed there goes the way the key that closed it says.</summary>
        private async Task OpenKeypadAsync()
        {
            var r = await (await DialogService.ShowAsync<PosKeypadDialog>("KEYPAD", new DialogOptions
            {
                CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true,
            })).Result;
            if (r is not { Canceled: false, Data: PosKeypadDialog.Result k }) return;
            await OnTypedAsync(k.Key switch
            {
                PosKeypadDialog.KeypadKey.Multiply => k.Text + "*",
                PosKeypadDialog.KeypadKey.Plus => k.Text + "+",
                PosKeypadDialog.KeypadKey.Minus => k.Text + "-",
                _ => k.Text,
            });
        }

        /// <summary>What was typed, scanned or keyed: in the settlement an amount; on the order a
        /// code as <see cref="PosTypedCodes"/> reads it on the order screen.</summary>
        private async Task OnTypedAsync(string typed)
        {
            if (_mode == PosCtrlMode.Settlement)
            {
                _amount = typed.Trim();
                StateHasChanged();
                return;
            }
            var code = PosTypedCodes.Parse(typed, orderScreen: true);
            switch (code.Kind)
            {
                case PosTypedCodes.Kind.Function: await RunFnAsync(code.Call!); break;
                case PosTypedCodes.Kind.Customer: await PickCustomerAsync("#" + code.Number); break;
                case PosTypedCodes.Kind.CustomerLookup: await PickCustomerAsync(code.Text); break;
                case PosTypedCodes.Kind.Unknown: Snackbar.Add("This function code is not known here.", Severity.Warning); break;
                case PosTypedCodes.Kind.Multiply:
                    _multiply = code.Qty;
                    if (code.Text.Length > 0) await AddAsync($"code:{code.Text}", new AddItemLine_Api { code = code.Text });
                    break;
                case PosTypedCodes.Kind.QtyChange: await ChangeQtyAsync(code.Delta); break;
                case PosTypedCodes.Kind.ItemSearch:
                    if (await PosStockEdit.PickItemAsync(DialogService) is { } article)
                        await AddAsync($"article:{article:N}", new AddItemLine_Api { article_id = article });
                    break;
                case PosTypedCodes.Kind.Text: await AddAsync($"code:{code.Text}", new AddItemLine_Api { code = code.Text }); break;
            }
            StateHasChanged();
        }

        private string? TypeNote =>
            _multiply is { } m ? m.ToString("0.###", CultureInfo.CurrentCulture) + " x" : null;

        private void ClearMultiply() => _multiply = null;
    }
}
