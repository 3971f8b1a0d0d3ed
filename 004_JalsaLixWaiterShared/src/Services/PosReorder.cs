using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Re-order (ReceiptReOrder): picks the past receipt whose items load into a new
/// sale, from the receipt search over finished purchases.
///
/// Customer-first: the user picks the customer (the standard lookup dialog) and
/// then the receipt among their purchases. "Last" with a known customer skips the
/// prompt. A price-level filter rides the query.
/// </summary>
public static class PosReorder
{
    public const string Title = "Re-order";
    /// <summary>Shown when "last" finds no finished purchase.</summary>
    public const string NoLastText = "Unable to get the last finished purchase.";
    /// <summary>
    /// Shown on the first 403, asking for a manager's PIN.
    /// </summary>
    public const string PinPromptText = "You do not have permission to re-order a receipt. A manager's PIN allows it.";
    /// <summary>
    /// Shown when the retry with the entered PIN is still refused.
    /// </summary>
    public const string PinBelowText = "This PIN does not have permission to re-order a receipt.";

    /// <summary>True when arg1 is "last" (case-insensitive, trimmed).</summary>
    public static bool IsLast(string? arg1) => string.Equals(arg1?.Trim(), "last", StringComparison.OrdinalIgnoreCase);

    /// <summary>The price-level filter from arg2: a non-empty Guid, else none.</summary>
    public static Guid? LevelFilter(string? arg2) => Guid.TryParse(arg2?.Trim(), out var level) && level != Guid.Empty ? level : null;

    /// <summary>"Last" with a known, non-empty customer skips the customer prompt.</summary>
    public static bool SkipsCustomerPrompt(string? arg1, Guid? knownCustomerId) => IsLast(arg1) && knownCustomerId is { } c && c != Guid.Empty;

    /// <summary>The newest finished purchase, filtered by customer and price level
    /// when given.</summary>
    public static ReceiptListRequest_Api LastRequest(Guid? customerId, Guid? levelId) => new()
    {
        SortBy = "receipt_finalized",
        SortDesc = true,
        PageIndex = 0,
        PageSize = 1,
        FinishedOnly = true,
        PurchasesOnly = true,
        CustomerId = customerId,
        PriceLevelId = levelId,
    };

    /// <summary>
    /// Fetches the receipts; on a 403 asks for a manager's PIN and retries with it.
    /// A null result means canceled, or the PIN was refused (already said aloud).
    /// </summary>
    internal static async Task<(ApiResult<PagedResult_Api<Receipt_Api>>? Result, string? Pin)> GatedReceiptsAsync(
        IDialogService dialogs, ITillShell till, JalsaLixApi api, ReceiptListRequest_Api request)
    {
        var result = await api.GetReceiptsAsync(request);
        // Any status but 403 is returned as is, errors included, for the caller to report.
        if (result.HttpStatus != 403) return (result, null);
        var pin = await TillGate.AskManagerPinAsync(dialogs, till, PinPromptText);
        if (pin is null) return (null, null); // canceled
        // The PIN is written into the caller's request object, so it stays on that request
        // afterwards.
        request.override_pin = pin;
        result = await api.GetReceiptsAsync(request);
        // A second 403 is reported here, so callers treat a null result as already handled.
        if (result.HttpStatus == 403)
        {
            await PosDialogs.InfoAsync(dialogs, till, Title, PinBelowText, isError: true);
            return (null, null);
        }
        // The PIN is returned only when it was needed, so later queries can reuse it.
        return (result, pin);
    }

    /// <summary>The answered source for a re-order: the finished receipt whose
    /// items to copy, plus the manager's PIN used to read it (if any). Null = said
    /// aloud already, nothing picked, or canceled - the caller returns silently.</summary>
    public sealed record Pick(Guid SourceId, string? ManagerPin);

    public static async Task<Pick?> PickSourceAsync(
        IDialogService dialogs, ITillShell till, JalsaLixApi api,
        bool customerFirst, string? arg1, string? arg2, Guid? knownCustomerId)
    {
        // An unparsable or empty-Guid arg2 means no price-level filter.
        var levelId = LevelFilter(arg2);
        Guid? customerId = null;
        if (customerFirst)
        {
            // A known customer is used only for "last"; otherwise the lookup dialog always asks.
            if (SkipsCustomerPrompt(arg1, knownCustomerId)) customerId = knownCustomerId;
            else if (await (await dialogs.ShowAsync<PosCustomerLookupDialog>("Customer lookup", new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraSmall,
                FullWidth = true,
            })).Result is { Canceled: false, Data: Guid picked })
                customerId = picked;
            else
                return null;
        }

        // "last": the one purchase (customer and level filtered when known), the
        // permission gate, then its receipt. Nothing found or an error is said aloud.
        if (IsLast(arg1))
        {
            // One query serves both the permission check and the newest-purchase lookup.
            var (result, pin) = await GatedReceiptsAsync(dialogs, till, api,
                LastRequest(customerId, levelId));
            if (result is null) return null; // canceled: silence
            var item = result.Success ? result.Value?.Items?.FirstOrDefault() : null;
            if (item is null)
            {
                // A successful empty page gets the no-purchase text; a failed call gets the API's
                // friendly error.
                await PosDialogs.InfoAsync(dialogs, till, Title, result.Success ? NoLastText : ApiErrorText.Friendly(result.Error, httpStatus: result.HttpStatus), isError: true);
                return null;
            }
            return new Pick(item.receipt_id, pin);
        }

        // the permission gate first (a manager's PIN on a 403), then the record.
        var gated = await GatedReceiptsAsync(dialogs, till, api,
            LastRequest(customerId, levelId));
        if (gated.Result is null) return null;
        var overridePin = gated.Pin;

        // the record dialog carries the customer and price-level filters and the
        // override PIN for its own queries.
        var chosen = await (await dialogs.ShowAsync<PosReceiptReorderDialog>(Title, new DialogParameters<PosReceiptReorderDialog>
        {
            { x => x.CustomerId, customerId },
            { x => x.PriceLevelId, levelId },
            { x => x.OverridePin, overridePin },
        }, new DialogOptions
        {
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        })).Result;
        // The PIN from the gate goes with the pick so the re-order can use the same override.
        return chosen is { Canceled: false, Data: Guid id } ? new Pick(id, overridePin) : null;
    }
}
