using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// The POS customer lookup: search by name, '#number' or '*', then pick. Closes with the picked
/// customer (<see cref="ReturnCustomer"/>) or just its id. "None" (when allowed) closes with a
/// customer whose id is empty. Where the service lets customers be edited, NEW adds one and picks
/// it.
/// </summary>
public partial class PosCustomerLookupDialog
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public string? InitialSearch { get; set; }
    /// <summary>True: the result is the <see cref="OrderCustomer_Api"/>; false: its id (Guid).</summary>
    [Parameter] public bool ReturnCustomer { get; set; }
    [Parameter] public bool AllowNone { get; set; }
    [Parameter] public string? Hint { get; set; }

    private string _search = "";
    private List<OrderCustomer_Api> _customers = [];
    private OrderCustomer_Api? _selected;
    private bool _loading, _editable;
    private string? _error;

    protected override async Task OnInitializedAsync()
    {
        _search = InitialSearch ?? "";
        await SearchAsync();
    }

    private async Task SearchAsync()
    {
        _loading = true;
        _error = null;
        var r = await Api.GetOrderCustomersAsync(_search.Trim());
        _loading = false;
        if (r.Success && r.Value is { IsError: false } v)
        {
            _customers = v.customers ?? [];
            _editable = v.customers_editable;
            // A single match is selected at once, so SELECT is one tap away.
            _selected = _customers.Count == 1 ? _customers[0] : null;
        }
        else
        {
            _customers = [];
            _selected = null;
            _error = r.Value?.Message ?? ApiErrorText.Friendly(r.Error, httpStatus: r.HttpStatus);
        }
    }

    private Task OnKey(KeyboardEventArgs e) =>
        e.Key is "Enter" or "NumpadEnter" ? SearchAsync() : Task.CompletedTask;

    private async Task OpenKeyboard()
    {
        var result = await (await DialogService.ShowAsync<PosTagDialog>("Customer lookup", new DialogParameters<PosTagDialog>
        {
            { x => x.Title, "Customer lookup" },
            { x => x.Label, "Name, #number or * for all:" },
            { x => x.Current, _search },
            { x => x.Hint, null },
        }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result;
        if (result is { Canceled: false, Data: string text })
        {
            _search = text;
            await SearchAsync();
        }
    }

    private void Pick(OrderCustomer_Api c) =>
        MudDialog.Close(ReturnCustomer ? DialogResult.Ok(c) : DialogResult.Ok(c.customer_id));

    private void PickNone() => Pick(new OrderCustomer_Api { customer_id = Guid.Empty, customer_name = "None" });

    private async Task NewAsync()
    {
        var result = await (await DialogService.ShowAsync<PosCustomerEditDialog>("New customer",
            new DialogParameters<PosCustomerEditDialog>
            {
                // A search that is not a number or '*' is most likely the new customer's name.
                { x => x.Customer, new OrderCustomerDetail_Api { customer_name = _search.Trim() is var s && s.Length > 0 && s[0] is not ('#' or '*') ? s : "" } },
            },
            new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.Medium, FullWidth = true })).Result;
        if (result is { Canceled: false, Data: OrderCustomer_Api saved }) Pick(saved);
    }
}
