using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// The re-order record: the finished purchases (of the customer and price level, when given)
/// to copy into a new sale. Closes with the picked receipt's id. The manager's PIN that opened
/// the receipts once rides every query, so a 403 is not met again here.
/// </summary>
public partial class PosReceiptReorderDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public Guid? CustomerId { get; set; }
    [Parameter] public Guid? PriceLevelId { get; set; }
    [Parameter] public string? OverridePin { get; set; }

    private List<Receipt_Api>? _receipts;
    private bool _loading = true;
    private string? _error;
    private Guid? _selected;

    protected override async Task OnInitializedAsync()
    {
        var request = PosReorder.LastRequest(CustomerId, PriceLevelId);
        request.PageSize = PosReceiptSearchDialog.Newest;
        request.override_pin = OverridePin;
        var r = await Api.GetReceiptsAsync(request);
        _loading = false;
        if (r.Success && r.Value is { IsError: false } page) _receipts = page.Items ?? [];
        else _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
    }

    private void Pick(Guid? id)
    {
        if (id is { } chosen) MudDialog.Close(DialogResult.Ok(chosen));
    }
}
