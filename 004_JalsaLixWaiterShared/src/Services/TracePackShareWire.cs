/*
 * Carries only the expiry time of a trace pack share.
 */
namespace JalsaLix.Waiter.Shared.Services;

public sealed record TracePackShareWire(DateTimeOffset ExpiresUtc);
