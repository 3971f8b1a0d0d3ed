using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// Picks one past receipt from the newest finished ones (the till's receipt grid). Closes with
/// the picked receipt's id; the confirm button carries the caller's action label and icon.
/// </summary>
public partial class PosReceiptSearchDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>False: purchases only; true: every receipt type (refunds and the like too).</summary>
    [Parameter] public bool AllReceiptTypes { get; set; }
    [Parameter] public string ActionLabel { get; set; } = "OK";
    /// <summary>The body of a 24×24 svg (paths), or null for no icon.</summary>
    [Parameter] public string? ActionIcon { get; set; }

    /// <summary>How many of the newest receipts the grid filters over.</summary>
    internal const int Newest = 200;

    private List<Receipt_Api>? _receipts;
    private bool _loading = true;
    private string? _error;
    private Guid? _selected;

    protected override async Task OnInitializedAsync()
    {
        var r = await Api.GetReceiptsAsync(new ReceiptListRequest_Api
        {
            SortBy = Receipt_Api.SortFields.receipt_finalized,
            SortDesc = true,
            PageIndex = 0,
            PageSize = Newest,
            FinishedOnly = true,
            PurchasesOnly = !AllReceiptTypes,
        });
        _loading = false;
        if (r.Success && r.Value is { IsError: false } page) _receipts = page.Items ?? [];
        else _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
    }

    private void Pick(Guid? id)
    {
        if (id is { } chosen) MudDialog.Close(DialogResult.Ok(chosen));
    }
}
