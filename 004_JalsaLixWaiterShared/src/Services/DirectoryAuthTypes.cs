using JalsaLix.Waiter.Shared.Models;
namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Outcome of bringing a device into the directory's identity.</summary>
public sealed record DirectorySignInResult(
    DirectorySignInStatus Status,
    List<Site>? Sites,
    List<SiteStatusInfo>? SiteStatus,
    string? Error,
    string? PendingToken = null)
{
    /// <summary>
    /// Nothing else counts as Ok. TwoFactorRequired and Unreachable are false here, so a caller has
    /// to branch on Status to tell them apart.
    /// </summary>
    public bool Ok => Status == DirectorySignInStatus.Ok;
    /// <summary>Raw cookie value of the directory session already created for Keep-this-device. When Keep was requested but failed, this stays
    /// null, so the caller can tell "no session kept" apart and refuse the sign-in rather than leave the device offline.</summary>
    public string? KeptSessionId { get; init; }
    /// <summary>True when Keep-this-device was requested but the keep call did not go through (directory unreachable mid-sign-in). The caller
    /// must block the sign-in in that case so the device never proceeds in a half-kept state.</summary>
    public bool KeepFailed { get; init; }
    /// <summary>
    /// Only this factory fills Sites; the failure factories leave Sites and SiteStatus null. Status
    /// stays null unless passed, so check for null rather than for an empty list.
    /// </summary>
    public static DirectorySignInResult Success(List<Site> sites, List<SiteStatusInfo>? status = null)
        => new(DirectorySignInStatus.Ok, sites, status, null);
    public static DirectorySignInResult Invalid(string error) => new(DirectorySignInStatus.InvalidCredentials, null, null, error);
    /// <summary>
    /// Only this factory sets PendingToken. Error stays null here, so a caller that checks only
    /// Error would read this result as a success.
    /// </summary>
    public static DirectorySignInResult TwoFactor(string pendingToken) => new(DirectorySignInStatus.TwoFactorRequired, null, null, null, pendingToken);
    public static DirectorySignInResult Unreachable(string error) => new(DirectorySignInStatus.Unreachable, null, null, error);
}

/// <summary>Per-site connection status as seen by the directory.</summary>
public sealed record SiteStatusInfo(string SiteId, bool IsOnline, DateTimeOffset? LastSeenUtc, string? AppVersion = null);

/// <summary>A directory user to manage (adopt onto this device) or choose as the active account on a managed device — identity only, no
/// credentials (stored sign-ins match first, then the signed-in identity's entry).</summary>
public sealed record DirectoryUserPick(string Id, string DisplayName, string UserName, string? Email);
