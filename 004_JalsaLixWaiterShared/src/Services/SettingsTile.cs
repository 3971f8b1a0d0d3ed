namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One page a settings hub (Store or Support Settings) offers as a tile. <see cref="Cap"/> is
/// what the operator needs to open it, on top of the hub's own capability.
/// </summary>
public sealed record SettingsTile(string Title, string Route, BackOfficeCap Cap);
