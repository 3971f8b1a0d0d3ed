namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One card of the back-office hub.
/// </summary>
public sealed record HubEntry(
    string Name,
    string Tag,
    string Color,
    string Heading,
    string? Route = null,
    string? Icon = null,
    string? Desc = null,
    BackOfficeCap Cap = BackOfficeCap.None,
    string? Note = null,
    bool Grouped = false);
