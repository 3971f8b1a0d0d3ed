using System.Net.Http.Json;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Outcome of an authenticated owner call (peek metadata or revoke) that carries a value.
/// </summary>
public sealed record ReportLinkCall<T>(ReportLinkStatus Status, T Value, int? TriesLeft = null,
                                        DateTimeOffset? LockedUntilUtc = null, string Error = null)
{
    /// <summary>
    /// True only for ReportLinkStatus.Ok; every other status counts as a failure.
    /// </summary>
    public bool Ok => Status == ReportLinkStatus.Ok;

    /// <summary>
    /// Failures carry no value: Value is the type's default (null for reference types), so callers
    /// must check Ok or Status before reading it. TriesLeft and LockedUntilUtc are left null here.
    /// </summary>
    public static ReportLinkCall<T> Fail(ReportLinkStatus status, string error = null)
        => new(status, default!, Error: error);
}

/// <summary>Public, unauthenticated remainder metadata for the consent screen.</summary>
public sealed record ReportLinkPeek(DateTimeOffset ExpiresUtc, DateTimeOffset? LockedUntilUtc);

/// <summary>Authorised owner result: the raw pass (never persisted) plus remainder metadata.</summary>
public sealed record ReportLinkOpened(string Pass, DateTimeOffset PassExpiresUtc,
                                       string Kind, string RouteKey, string Title, string Period,
                                       string StoresText, string OwnerName,
                                       DateTimeOffset CreatedUtc, DateTimeOffset ExpiresUtc);

/// <summary>
/// Outcome of an authenticated Back Office call (plan, account, report-on-behalf).
/// Mirrors <see cref="ReportLinkCall{T}"/>.
/// </summary>
public sealed record DirectoryCall<T>(DirectoryCallStatus Status, T Value, string Error, int? HttpStatus = null)
{
    public bool Ok => Status == DirectoryCallStatus.Ok;

    /// <summary>
    /// Success always passes a null Error and no HttpStatus.
    /// </summary>
    public static DirectoryCall<T> Success(T value) => new(DirectoryCallStatus.Ok, value, null);
    /// <summary>
    /// As with ReportLinkCall, a failure's Value is default and must not be read; HttpStatus is
    /// optional and stays null when no response status was supplied.
    /// </summary>
    public static DirectoryCall<T> Fail(DirectoryCallStatus status, string error = null,
        int? httpStatus = null) => new(status, default!, error, httpStatus);
}

/// <summary>Resolved share policy surfaced to the manager's share UI.</summary>
public sealed record ReportShareConfig(bool Enabled, long MaxBytes, List<int> ExpiryDays, int DefaultDays,
                                       bool ExternalEnabled = false);
