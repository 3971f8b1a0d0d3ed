/*
 * Holds the outcomes of listing Directory users and of requesting a POS token, each as a status
 * plus either a payload or a message for the user. The static factories fill the payload only for
 * Ok and give every other status an error text, so callers test IsOk before reading Users or
 * Token.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

public sealed record DirectoryUsersResult(DirectoryUsersStatus Status,
    List<DirectoryUserPick>? Users, string? Error)
{
    public bool IsOk => Status == DirectoryUsersStatus.Ok;
    public static DirectoryUsersResult Ok(List<DirectoryUserPick> users) => new(DirectoryUsersStatus.Ok, users, null);
    public static DirectoryUsersResult NotSignedIn() => new(DirectoryUsersStatus.NotSignedIn, null, "Sign in to the Directory first.");
    public static DirectoryUsersResult Forbidden() => new(DirectoryUsersStatus.Forbidden, null, "Your Directory account can't list users (needs Moderator or Admin).");
    /// <summary>
    /// Unlike the fixed messages above, this passes the caller's error text through unchanged.
    /// </summary>
    public static DirectoryUsersResult Unreachable(string error) => new(DirectoryUsersStatus.Unreachable, null, error);
}

public sealed record PosTokenResult(PosTokenStatus Status, string? Token, DateTimeOffset? ExpiresUtc, string? Error)
{
    public bool IsOk => Status == PosTokenStatus.Ok;
    /// <summary>
    /// Token and expiry are set together here; every non-Ok factory leaves both null.
    /// </summary>
    public static PosTokenResult Ok(string token, DateTimeOffset expiresUtc) => new(PosTokenStatus.Ok, token, expiresUtc, null);
    public static PosTokenResult NotSignedIn() => new(PosTokenStatus.NotSignedIn, null, null, "Sign in to the Directory first.");
    public static PosTokenResult NotAllowed() => new(PosTokenStatus.NotAllowed, null, null, "Not allowed to sign in to this site.");
    public static PosTokenResult Unreachable(string error) => new(PosTokenStatus.Unreachable, null, null, error);
}
