using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using JalsaLix.Waiter.Shared.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using StandardPure.Extensions;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Editor for managing a master article and its printer groups, tax, recipe, and composite settings. Displays a five-tab dialog (Details, Prices, Modifier &amp; Printer, Commission &amp; Stock, Options) where users may create a new article or edit an existing one. Tracks dirty state and unsaved changes, blocking internal navigation while there are unsaved changes. Releases the backdrop capture when disposed.
/// </summary>
public partial class ArticleEditDialog : ComponentBase, IAsyncDisposable, IHardwareBackAware
{
    [Inject] private Func<ArticleRequest, Task<Result>> SaveArticle { get; set; } = _ => Task.FromResult(Result.Ok());
    [Inject] private Func<ArticleGroup_Api?, ArticleModifiersDialog.Option[]> LoadModifiers { get; set; } = _ => [];
    [Inject] private Func<ArticleGroup_Api?, IDictionary<Guid, PluReservation_Api>> LoadPluTaken { get; set; } = _ => new Dictionary<Guid, PluReservation_Api>();
    [Inject] private Func<int?, int?, Task<(decimal qty, bool consolidate, string? error)>> LoadStock { get; set; } = (_, _) => Task.FromResult<(decimal, bool, string?)>((0, false, null));
    [Inject] private Func<Guid, int?, int?, decimal, Task<Result>> AdjustStock { get; set; } = (_, _, _, _) => Task.FromResult(Result.Ok());
    [Inject] private Func<int?, int?, Task<PivotLoad<PivotArticleLine>>> LoadLines { get; set; } = (_, _) => Task.FromResult(new PivotLoad<PivotArticleLine>());
    /// <summary>Resolves the tax rate, as a factor, for a tax id. It can legitimately look up 1 for an id it does not know yet.</summary>
    [Inject] private Func<Guid?, decimal> RateOf { get; set; } = _ => 1m;
    [Inject] private Func<Guid, Task<Result<PluFile_Api>>> LoadFile { get; set; } = _ => Task.FromResult(Result<PluFile_Api>.Fail());
    /// <summary>Returns the master's prices with their named <see cref="PriceLevel_Api"/> levels, per site.</summary>
    [Inject] private Func<int?, Task<PivotLoad<PivotPriceLine>>>? LoadPrices { get; set; }
    [Inject] private Func<int?, int?, Task<Result>>? AdjustPrices { get; set; }
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public int? ArticleId { get; set; }
    /// <summary>The group the article is created in, for a new article.</summary>
    [Parameter] public int? GroupId { get; set; }
    [Parameter] public int? CompanyId { get; set; }

    private bool IsEdit => ArticleId is not null;
    private bool _busy;
    private bool _taken;

    private MudTextField<string>? _nameField;
    private (string Text, int Tab)? SaveHint => Hints(CanSave);
    private string? ExtendedWarning => _extended
        ? "Extended modifiers are on, which updates this group's default too. Modifier default switches are then the same on every article, and the tag does not reach the kitchen slip."
        : null;

    protected override async Task OnInitializedAsync()
    {
        // Starts as the identity, so a factor passes through unchanged until something replaces
        // it.
        _masterTaxRateOf = factor => factor;
        await Setup();
        // Settle the inherit "On" default from the group's value once it loads
        // on a fresh form. Baseline only, so leaving it untouched is not dirty.
        if (!_prefilledFromGroup)
        {
            // Setting the flag first keeps the prefill to one run per instance, so a second pass
            // cannot overwrite defaults the user has already moved off.
            _prefilledFromGroup = true;
            _restrictedOrderTypeDefault = CurrentGroup?.group_restricted_order_type;
            _alcoholDefault     = CurrentGroup?.group_alcohol ?? false;
            _blockDiscountDefault = CurrentGroup?.group_block_discount ?? false;
            // Consolidate and the three print flags fall back to on when the group has no value,
            // while alcohol and block discount fall back to off.
            _consolidateDefault = CurrentGroup?.group_consolidate ?? true;
            _printDefault       = CurrentGroup?.group_receipt_print ?? true;
            _kitchenPrintDefault = CurrentGroup?.group_kitchen_print ?? true;
            _displayPrintDefault = CurrentGroup?.group_display_print ?? true;
            _senseModelName     = CurrentGroup?.group_sense_model_name ?? "";
        }
        // Taken again after the group prefill above. Setup's own snapshot predates those defaults,
        // and without this a fresh form would open as dirty.
        _baseline = Snapshot();
    }

    /// <summary>Seeds every field, then leaves the baseline at rest.</summary>
    private async Task Setup()
    {
        _loadingLists = true;
        // Both are independent of the article, so they do not wait on the stock list.
        await Task.WhenAll(LoadGroups(), LoadTaxMap());
        await LoadStockAsync();
        Prefill();
        // With no PLU on the article, this starts true.
        _pluCdf = !_plu.HasValue;
        _taken = false;
        _tab = 0;
        _recommendedPrice = Article?.article_recommended_price;
        _isActive = Article?.article_is_active ?? true;
        _imageId = Article?.article_image_id;
        // A group decides anything left unset on the article. Settling them
        // here seeds the form with the effective value, so what shows is the
        // truth, but the dirty baseline is set after this, so unsaved the
        // card still records nothing and later group changes move it along.
        ApplyGroupDefaults(CurrentGroup);
        LoadDevices();
        // The article's own template, free-modifier maximum and extended flag win. The group's
        // values apply only where the article has none.
        _modifierTemplateId = Article?.article_modifiertemplate_id ?? CurrentGroup?.group_modifiertemplate_id;
        _freeModifierMaxQty = Article?.article_freemodifiermaxquantity ?? CurrentGroup?.group_freemodifiermaxquantity;
        _extended = Article?.article_extended_modifiers ?? CurrentGroup?.group_extended_modifiers ?? false;
        _defaultTicked = LoadModifiers(Article).Where(o => o.DefaultTicked).Select(o => o.ModifierId).ToHashSet();
        _pluTaken = LoadPluTaken(CurrentGroup);
        await LoadCompositeAsync();
        // Cost is loaded only for an existing composite article, since a new one has no saved
        // parts to cost.
        if (Article is not null && IsComposite) await LoadCostAsync();
        await LoadPricesAsync();
        // The printer catalogue arrives with the first live snapshot, which
        // can land after this form is already open. Matching once up front
        // missed a name that was still arriving and then left editing a link
        // to a printer the site no longer has.
        _loadingLists = false;
        // Matching runs only now that the lists have loaded, so printer links are checked against
        // the catalogue as it stands at the end of setup rather than before it arrived.
        OnDevoicesChanged();
        // The baseline is taken last, after group defaults, modifiers, composite and prices are
        // seeded, so the values loading puts on the form never count as a change.
        _baseline = Snapshot();
    }

    /// <summary>
    /// Whether the title points at a group node rather than an existing article: a
    /// new article, or an existing one named after its group. A name that diverges
    /// from the group's is a custom title and must never move with it.
    /// </summary>
    private bool _titleTracksGroup;
    /// <summary>The group name the title last tracked, so case-only group edits also move it.</summary>
    private string? _titleTrackedGroupName;

    /// <summary>True when the user has unsaved changes that leaving would lose.</summary>
    private bool IsDirty => _baseline is not null && Snapshot() != _baseline;

    /// <summary>Blocks internal navigation while there are unsaved changes.</summary>
    private Task ConfirmLeave(LocationChangingContext context)
    {
        // Only internal navigation is stopped here. External navigation is covered by
        // ConfirmExternalNavigation bound to the same IsDirty.
        if (IsDirty) context.PreventNavigation();
        return Task.CompletedTask;
    }

    /// <summary>Leaves only once there is nothing left to lose.</summary>
    private async Task TryClose()
    {
        // With unsaved changes, the backdrop click, close icon and Cancel all do nothing. Discard
        // is the only way out that drops the edits.
        if (IsDirty) return;
        if (_captured) await CaptureBackdrop(false);
        MudDialog.Close();
    }

    /// <summary>Drops the unsaved changes and closes.</summary>
    private async Task Discard()
    {
        // Discard is refused while a save is running, so the dialog cannot close under an
        // in-flight request.
        if (_busy) return;
        if (_captured) await CaptureBackdrop(false);
        MudDialog.Close();
    }

    private bool _captured;

    /// <summary>Stops clicks and touch on the backdrop reaching the list behind. Inert on a stale circuit.</summary>
    private ValueTask CaptureBackdrop() => CaptureBackdrop(true);

    private async ValueTask CaptureBackdrop(bool capture)
    {
        // The flag is recorded before the JS call, so a failed release still marks the backdrop as
        // not captured and dispose does not try again.
        _captured = capture;
        try { await JS.InvokeVoidAsync("waiterModal.captureBackdrop", capture); }
        catch (Exception ex) when (IsCircuitUnavailable(ex)) { }
    }

    /// <summary>True once a save succeeded against a circuit that might still be there. Set for good once a save succeeds.</summary>
    private bool _saved;

    /// <summary>
    /// The circuit has gone, so there is no flag to reset and no parameter to push back.
    /// The save already landed on the server; reloading is what shows the truth.
    /// </summary>
    private bool StaleAfterSave(Exception ex) => _saved && IsCircuitUnavailable(ex);

    public async ValueTask DisposeAsync()
    {
        // Releases the capture if the dialog is torn down without TryClose or Discard, so the list
        // behind does not stay blocked.
        if (_captured) await CaptureBackdrop(false);
    }
}
