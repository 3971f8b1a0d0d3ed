namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Who the app is signed in as with the venue's POS service: a person, or the terminal itself on
/// a till or tablet.
/// </summary>
/// <param name="Id">The service's user id; keys what is remembered per user.</param>
/// <param name="Name">The name to show; null when the service sent none.</param>
/// <param name="Nr">The user number on the POS; null when the service sent none.</param>
public sealed record WaiterUser(Guid Id, string? Name, int? Nr);
