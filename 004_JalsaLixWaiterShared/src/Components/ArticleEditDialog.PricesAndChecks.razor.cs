using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using StandardPure;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Create or edit one article. This part holds the price rows and the
/// live checks that warn when a typed PLU or barcode is already on
/// another article.
/// </summary>
public partial class ArticleEditDialog : ComponentBase, IAsyncDisposable, IHardwareBackAware {
    private sealed partial class PriceRow {
        public Guid? TaxId { get; set; }
        public bool IsOpen { get; set; }
        public int Type { get; set; }
        public string Name { get; set; } = "";
        public bool IsModifier => Type == LevelTypeModifier;
        /// <summary>
        /// Any type that is neither modifier nor cost counts as main.
        /// </summary>
        public bool IsCost => Type == LevelTypeCost;
        public bool IsMain => !IsModifier && !IsCost;
        public string? ParentName { get; set; }
    }

    /// Takes a new barcode and notes another article that already carries it;
    /// an answer that arrives after a newer entry is dropped.
    private async Task OnBarcodeChanged(long? value) {
        // Repeated values return before the counter is bumped, so an unchanged entry never cancels
        // a lookup in flight.
        if (value == _barcode) return;
        _barcode = value;
        _barcodeError = null;
        _barcodeNote = null;
        var check = ++_barcodeCheck;
        // A cleared barcode still bumps the counter above, so any pending answer is dropped and no
        // note remains.
        if (value is not long code) return;
        var result = await Api.GetArticlesAsync(new ArticleListRequest_Api {
            Barcode = code,
            IncludeInactive = true,
            PageSize = 5
        }, default);
        // The counter was bumped before the await, so a later keystroke makes this answer stale;
        // without the check an old lookup could set a note for a barcode no longer typed.
        if (check != _barcodeCheck) return;
        // Skips this article itself, so editing an article never warns about its own barcode;
        // inactive ones are included because they still hold the code.
        var other = result.Value?.Items?.FirstOrDefault(a => a.article_barcode == code && a.article_id != OwnId);
        if (other != null)
            _barcodeNote = $"Barcode {code} is also on “{other.article_name}”{(other.article_is_active ? "" : " (inactive)")}. The POS refuses the save until one of them changes.";
    }

    /// Takes a new PLU and notes another article that already carries it;
    /// an answer that arrives after a newer entry is dropped.
    private async Task OnPluChanged(int? value) {
        if (value == _plu) return;
        _plu = value;
        _pluError = null;
        _pluNote = null;
        var check = ++_pluCheck;
        if (value is not int plu) return;
        var result = await Api.GetArticlesAsync(new ArticleListRequest_Api {
            Plu = plu,
            IncludeInactive = true,
            PageSize = 5
        }, default);
        // Same staleness rule as the barcode check: only the newest PLU entry may set the note.
        if (check != _pluCheck) return;
        var other = result.Value?.Items?.FirstOrDefault(a => a.article_plu == plu && a.article_id != OwnId);
        if (other != null)
            _pluNote = $"PLU {plu} is also on “{other.article_name}”{(other.article_is_active ? "" : " (inactive)")}. The POS refuses the save until one of them changes.";
    }
}
