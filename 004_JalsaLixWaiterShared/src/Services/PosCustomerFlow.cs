using System;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Pos customer handling, shared by every pos client: the lookup dialog,
/// followed by the address menu when the customer has several addresses.
/// </summary>
public static class PosCustomerFlow
{
    /// <summary>The "None" pick: the order has no customer.</summary>
    public static bool IsNone(OrderCustomer_Api c) =>
        c is { customer_id: var id } && id == Guid.Empty;

    public readonly record struct AddressPick(bool Cancelled, Guid? AddressId);

    /// <summary>Pick among a customer's additional addresses menu-style. Skips
    /// entirely unless the customer has more than one; an API hiccup also
    /// skips (no address, not Cancelled), a closed menu comes back as
    /// Cancelled. When currentAddressId is among the addresses, that entry is
    /// marked; otherwise the default address is.</summary>
    public static async Task<AddressPick> PickAddressAsync(
        IDialogService dialogs, JalsaLixApi api, OrderCustomer_Api customer, Guid? currentAddressId = null)
    {
        // With fewer than two addresses there is nothing to choose, so the method returns without
        // calling the API.
        if (customer.customer_address_count < 2) return new(false, null);
        var r = await api.GetOrderCustomerAddressesAsync(customer.customer_id);
        // Any failed call or error envelope gives null, which skips the menu instead of cancelling
        // the flow.
        var addrs = r is { Success: true, Value: { IsError: false, addresses: { } list } } ? list : null;
        if (addrs is null || addrs.Count < 2) return new(false, null);
        // The current address is marked only when it is actually in the list; otherwise the
        // default is marked, so a stale id has no effect.
        bool anyCurrent = currentAddressId is { } cur && addrs.Any(a => a.address_id == cur);
        var options = addrs.Select(a => new TillChoice.Option(
            AddressLine(a), a.address_name, "#4466dd", anyCurrent ? a.address_id == currentAddressId : a.address_is_default)).ToList();
        var idx = await PosDialogs.ChooseAsync(dialogs, "Address", options, $"Select {customer.customer_name} address:");
        // The chosen index refers to addrs, because options were built from it in the same order.
        return idx == null ? new(true, null) : new(false, addrs[idx.Value].address_id);
    }

    /// <summary>Display form of one address: the stored text's non-empty lines
    /// joined with ", ", "(no address)" for an empty text.</summary>
    public static string AddressLine(OrderCustomerAddressPick_Api a)
    {
        // Both '\r' and '\n' split, so CRLF text yields no empty pieces; lines made only of spaces
        // are then dropped.
        var lines = (a.address_text ?? "").Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        return lines.Count > 0 ? string.Join(", ", lines) : "(no address)";
    }

    /// <summary>
    /// Run the lookup dialog, then, when the customer has MORE than one
    /// additional address, the address menu. Returns the resolved customer and
    /// address pick, or null when the operator backed out of either (the caller
    /// keeps what it had). "None" comes back as it is and needs no address step.
    /// </summary>
    public static async Task<(OrderCustomer_Api Customer, Guid? AddressId)?> LookupAsync(
        IDialogService dialogs, JalsaLixApi api, string? initialSearch = null,
        bool allowNone = false, string? hint = null, Guid? currentAddressId = null)
    {
        var dialog = await dialogs.ShowAsync<PosCustomerLookupDialog>("Customer lookup", new DialogParameters<PosCustomerLookupDialog>
        {
            { x => x.InitialSearch, initialSearch },
            { x => x.ReturnCustomer, true },     // the pick flow reads the chosen customer
            { x => x.AllowNone, allowNone },
            { x => x.Hint, hint },
        }, new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true });
        var res = await dialog.Result;
        // Cancelling, or any result that is not a customer, returns null so the caller keeps its
        // current pick.
        if (res is not { Canceled: false, Data: OrderCustomer_Api customer })
            return null;
        if (IsNone(customer)) return (customer, null);

        var pick = await PickAddressAsync(dialogs, api, customer, currentAddressId);
        // Backing out of the address menu cancels the whole lookup, not just the address.
        return pick.Cancelled ? null : (customer, pick.AddressId);
    }
}
