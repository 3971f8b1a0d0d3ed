/*
 * Holds the state of a Blazor dialog for editing an article: the editable field values, load and
 * validation messages, the active tab index, and the JavaScript interop references for closing on
 * Escape; the class implements IAsyncDisposable and IHardwareBackAware.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Dialog for editing an article.
/// </summary>
public partial class ArticleEditDialog : ComponentBase, IAsyncDisposable, IHardwareBackAware
{
    // Editable fields.
    private string? _name, _displayName, _receiptName;
    private bool _openText;
    private Guid? _imageId;
    private long? _barcode;
    private int? _plu;
    private bool _isStock;
    private Guid? _groupId, _departmentId;
    private string? _onlineCode, _loyaltyCode;
    private decimal? _recommendedPrice;
    private bool _isScale;
    private Guid? _modifierTemplateId;
    private int? _freeModifierMaxQty;
    private string? _kitchenName, _tag;
    private bool _tagPrint;
    private bool? _consolidate, _print, _kitchenPrint, _displayPrint;
    private bool _commOverride, _commIsFixed;
    private decimal? _commValue, _stockCurrentQty, _stockNewQty;
    private string? _displayDescr;
    private Guid? _recipeId;
    private int? _restrictedOrderType;
    private bool? _alcohol, _blockDiscount;
    private bool _isMaster;
    private ItemDefaults_Api? _defaults;
    private bool _pricesLoaded;
    private string? _priceError;

    private int _addPickerKey;

    private bool _extendedLoaded;
    private Article_Api? _full;
    private string? _loadError;
    private string? _error;
    private string? _pluNote, _barcodeNote;
    private int _pluCheck, _barcodeCheck;
    private bool _findingPlu;
    private string? _pluError, _barcodeError;
    private string? _onlineError, _loyaltyError;
    /// <summary>
    /// Holds one of the Tab constants below, so the dialog opens on the details tab.
    /// </summary>
    private int _tab = TabDetails;
    private bool _asking;
    /// <summary>
    /// Tab indices are consecutive integers from 0 to 4.
    /// </summary>
    private const int TabDetails = 0, TabPrices = 1, TabPrinting = 2,
        TabCommStock = 3, TabOptions = 4;

    /// <summary>
    /// Fixed-length array of 11 entries, each null until assigned.
    /// </summary>
    private string[] _savedSlots = new string[11];

    // Level type codes.
    private const int LevelTypeModifier = 90;
    private const int LevelTypeCost = 200;

    private string? _headShown;
    /// <summary>
    /// An ElementReference is only filled in once the element has rendered, so it can't be used
    /// before the first render.
    /// </summary>
    private ElementReference _head;

    // ESC-to-close via JS.
    private IJSObjectReference? _escModule;
    private IJSObjectReference? _escHandle;
    /// <summary>
    /// Lets JavaScript call back into this dialog instance, which it holds until the reference is
    /// disposed.
    /// </summary>
    private DotNetObjectReference<ArticleEditDialog>? _selfRef;
    private bool _closed, _disposed;
    private bool _focusName;
}
