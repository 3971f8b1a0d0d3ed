using JalsaLix.ApiContracts;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Quantity stock — the manager sets an item's stock count here, or clears them all.
///
/// One implementation on both shells: every step is plain, headed dialogs, and the pin goes
/// straight to the endpoint (TillGate.WithManagerPinAsync).
/// </summary>
public static class PosStockEdit
{
    /// <summary>
    /// THE text behind the blank value — one place for the wording. Leaving the value blank
    /// takes the item out of counting.
    /// </summary>
    public const string NotCountedText = "NOT COUNTED";

    /// <summary>The confirmation both shells ask before wiping every count. One wording, one
    /// place.</summary>
    public const string ClearAllQuestion = "Do you want to Clear Stock Qty for All Items?";

    /// <summary>The "Item qty" lookup: returns the picked item, or null when nothing is picked.</summary>
    public static async Task<Guid?> PickItemAsync(IDialogService dialogs)
    {
        var r = await (await dialogs.ShowAsync<Components.Pos.PosItemLookupDialog>(
            "Item qty", new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
        return r is not null && !r.Canceled && r.Data is Guid id ? id : null;
    }

    /// <summary>
    /// Change one item's qty, behind the manager's pin. "NOT COUNTED" is the way to take it
    /// out of counting. Returns whether anything changed.
    /// </summary>
    public static async Task<bool> EditQtyAsync(IDialogService dialogs, ITillShell till,
        JalsaLixApi api, ISnackbar snackbar, Guid articleId)
    {
        var cur = await api.GetItemStockQtyAsync(articleId);
        // A 404 here is read as the server lacking this endpoint, not as a missing item.
        if (cur.HttpStatus == 404)
        {
            snackbar.Add("This needs a POS update at this site.", Severity.Info);
            return false;
        }
        // A transport failure and an API error both end here. The API's own message is preferred
        // over the generic text.
        if (!cur.Success || cur.Value is not { IsError: false })
        {
            await PosDialogs.InfoAsync(dialogs, till, "Item qty", cur.Value?.Message ?? ApiErrorText.Friendly(cur.Error, null, cur.HttpStatus));
            return false;
        }

        var r = await (await dialogs.ShowAsync<Components.Pos.PosNumberDialog>("Item qty",
            new DialogParameters<Components.Pos.PosNumberDialog>
            {
                { x => x.Title, "Item qty" },
                { x => x.Label, "Set QTY for " + cur.Value.article_name },
                { x => x.Initial, cur.Value.qty_left ?? 0 },
                { x => x.Min, 0m },
                { x => x.Max, 1000000 },
                { x => x.MaxDecimals, 3 },
                { x => x.EmptyText, NotCountedText },
                { x => x.Hint, cur.Value.is_stock ? null : "Its stock is not counted now." },
            },
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
        decimal? qty;
        // A decimal sets the count. The dialog's empty sentinel means not counted (null). A cancel
        // or any other result changes nothing.
        if (r is not null && !r.Canceled && r.Data is decimal d) qty = d;
        else if (r is not null && !r.Canceled && r.Data == Components.Pos.PosNumberDialog.EmptyValue) qty = null;
        else return false;

        // The pin dialog repeats through TillGate. Cancelling it ends the edit with nothing sent.
        var outcome = await TillGate.WithManagerPinAsync(dialogs, till,
            pin => api.SetItemStockQtyAsync(articleId, qty, pin),
            r => r.IsError, r => r.code, r => r.Message);
        if (outcome.Cancelled) return false;
        var result = outcome.Result;
        // Same 404 reading as the lookup above.
        if (result.HttpStatus == 404)
        {
            snackbar.Add("This needs a POS update at this site.", Severity.Info);
            return false;
        }
        if (!result.Success || result.Value is not { IsError: false })
        {
            await PosDialogs.InfoAsync(dialogs, till, "Item qty", result.Value?.Message ?? ApiErrorText.Friendly(result.Error, null, result.HttpStatus));
            return false;
        }
        // The server's message is shown when it sends one.
        snackbar.Add(result.Value.Message ?? "Done.", Severity.Success);
        return true;
    }

    /// <summary>Every count in one wipe, after the plain confirmation and the manager's pin.</summary>
    public static async Task<bool> ClearAllAsync(IDialogService dialogs, ITillShell till,
        JalsaLixApi api, ISnackbar snackbar)
    {
        // A dismissed dialog (null) counts as no.
        if (await PosDialogs.ConfirmAsync(dialogs, till, "Item qty", ClearAllQuestion) != true) return false;

        var outcome = await TillGate.WithManagerPinAsync(dialogs, till,
            pin => api.ClearAllItemStockQtyAsync(pin),
            r => r.IsError, r => r.code, r => r.Message);
        if (outcome.Cancelled) return false;
        var result = outcome.Result;
        // Same 404 handling as the single-item edit.
        if (result.HttpStatus == 404)
        {
            snackbar.Add("This needs a POS update at this site.", Severity.Info);
            return false;
        }
        if (!result.Success || result.Value is not { IsError: false })
        {
            await PosDialogs.InfoAsync(dialogs, till, "Item qty", result.Value?.Message ?? ApiErrorText.Friendly(result.Error, null, result.HttpStatus));
            return false;
        }
        snackbar.Add(result.Value.Message ?? "Done.", Severity.Success);
        return true;
    }
}
