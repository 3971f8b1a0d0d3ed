namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A site's current state on the dashboard's readiness read: Unknown, Clear (day closed, nothing left open), Trading (day open) or Wait.</summary>
public enum ReadinessLevel { Unknown, Clear, Trading, Wait }
