using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Editor for managing a master article and its printer groups, tax, recipe, and composite settings. Displays a five-tab dialog (Details, Prices, Modifier &amp; Printer, Commission &amp; Stock, Options) where users may create a new article or edit an existing one. Tracks dirty state and unsaved changes, blocking internal navigation while there are unsaved changes. Releases the backdrop capture when disposed.
/// </summary>
public partial class ArticleEditDialog : ComponentBase, IAsyncDisposable, IHardwareBackAware
{
    [Inject] private JalsaLixApi Api { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>The article to edit; null for a new one.</summary>
    [Parameter] public Guid? ArticleId { get; set; }
    /// <summary>The group the article is created in, for a new article.</summary>
    [Parameter] public Guid? GroupId { get; set; }

    private bool IsEdit => ArticleId is not null;
    private bool _busy;

    private MudTextField<string>? _nameField;
    private (string Text, int Tab)? SaveHint => Hints(CanSave);
    private string? ExtendedWarning => _extended
        ? "Extended modifiers are on, which updates this group's default too. Modifier default switches are then the same on every article, and the tag does not reach the kitchen slip."
        : null;

    protected override Task OnInitializedAsync() => Setup();

    /// <summary>Seeds every field, then leaves the baseline at rest.</summary>
    private async Task Setup()
    {
        _loadingLists = true;
        // The lists are independent of the article, so all three loads run at once.
        await Task.WhenAll(LoadGroups(), LoadTaxMap(), LoadArticleAsync());
        Prefill();
        _tab = TabDetails;
        _recommendedPrice = Article?.article_recommended_price;
        _isActive = Article?.article_is_active ?? true;
        _imageId = Article?.article_image_id;
        // A group decides anything left unset on the article. Settling them
        // here seeds the form with the effective value, so what shows is the
        // truth, but the dirty baseline is set after this, so unsaved the
        // card still records nothing and later group changes move it along.
        ApplyGroupDefaults(CurrentGroup);
        LoadDevices();
        // The article's own template and free-modifier maximum; the extended flag falls back to
        // the group's.
        _modifierTemplateId = Article?.article_modifier_template_id;
        _freeModifierMaxQty = Article?.article_free_modifier_max_qty;
        _extended = Article?.article_apply_extended ?? CurrentGroup?.group_apply_extended ?? false;
        await LoadPricesAsync();
        // The printer catalogue arrives with the first live snapshot, which
        // can land after this form is already open. Matching once up front
        // missed a name that was still arriving and then left editing a link
        // to a printer the site no longer has.
        _loadingLists = false;
        // Matching runs only now that the lists have loaded, so printer links are checked against
        // the catalogue as it stands at the end of setup rather than before it arrived.
        OnDevicesChanged();
        // The baseline is taken last, after group defaults, modifiers, composite and prices are
        // seeded, so the values loading puts on the form never count as a change.
        _baseline = Snapshot();
    }

    /// <summary>True when the user has unsaved changes that leaving would lose; never once saved and closed.</summary>
    private bool IsDirty => !_closed && _baseline is not null && Snapshot() != _baseline;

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
        _disposed = true;
        // Releases the capture if the dialog is torn down without TryClose or Discard, so the list
        // behind does not stay blocked.
        if (_captured) await CaptureBackdrop(false);
        // Each step on its own, so a lost circuit in one doesn't skip the rest.
        try { if (_escHandle is not null) await _escHandle.InvokeVoidAsync("dispose"); } catch { }
        try { if (_escHandle is not null) await _escHandle.DisposeAsync(); } catch { }
        try { if (_escModule is not null) await _escModule.DisposeAsync(); } catch { }
        _selfRef?.Dispose();
    }
}
