namespace JalsaLix.Waiter.Shared.Services;

/// <summary>A shared trace pack: its path and share details.</summary>
public sealed record TracePackShareLinkWire(string Path, TracePackShareWire Share);

/// <summary>A trace pack link and when it expires (UTC).</summary>
public sealed record TracePackLink(string Url, System.DateTimeOffset ExpiresUtc);
