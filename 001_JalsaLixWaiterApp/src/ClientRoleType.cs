namespace JalsaLix.Waiter.App;

/// <summary>
/// The terminal types the venue service pairs a screen as (its cr_type numbers); a tablet is 30
/// (<see cref="JalsaLix.Waiter.Shared.Services.TabletHost.TabletCrType"/>).
/// </summary>
public enum ClientRoleType { Pos = 0, Kds = 10, Ods = 20 }
