using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Chooses the printing area (a cash register that prints) this device's orders print at, for the
/// selected site. A register the service reports unusable can't be chosen; "No printing area"
/// clears the choice. Closes once a choice is made.
/// </summary>
public partial class PrintAreaPickerDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private PrintAreaService PrintAreas { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    private List<CashRegister_Api> _areas = [];
    private Guid? _current;
    private bool _loading = true;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        // The choice as stored, whether or not this device is on the venue's network now.
        _current = PrintAreas.EffectiveAreaId(true);
        var r = await Api.GetCashRegistersAsync(new EntityListRequest_Api
        {
            SortBy = "cashregister_nr",
            PageIndex = 0,
            PageSize = 500,
        });
        _loading = false;
        if (r.Success && r.Value is { IsError: false } page) _areas = page.Items ?? [];
        else _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
    }

    private void Pick(CashRegister_Api a)
    {
        if (!PrintAreaLabels.Selectable(a)) return;
        PrintAreas.Choose(a.cashregister_id, PrintAreaLabels.Name(a));
        MudDialog.Close(DialogResult.Ok(a.cashregister_id));
    }

    private void Clear()
    {
        PrintAreas.Choose(null, null);
        MudDialog.Close(DialogResult.Ok<Guid?>(null));
    }
}
