/*
 * Plain data types that carry the results of report-sharing calls back to their callers: link
 * answers, loaded shared snapshots, routes, created share links and pending retries. Each record
 * takes its core values through the constructor, and an explicit property seeded from each
 * parameter. Extra flags such as SignIn, CanRetry, Gone and AskAgain are set only through object
 * initializers, so they stay false unless a caller sets them. ReportShareResult alone has logic:
 * it builds either a finished link or an error.
 */
namespace JalsaLix.Waiter.Shared.Services
{
    using System;
    using JalsaLix.Waiter.Shared.Models;

    public sealed record ReportLinkAnswer<T>(T? Value, string? Error)
    {
        public T? Value { get; init; } = Value;

        public string? Error { get; init; } = Error;

        public bool Gone { get; init; }

        public bool AskAgain { get; init; }

        public bool CanRetry { get; init; }

        public DateTimeOffset? LockedUntilUtc { get; init; }
    }

    /// <summary>
    /// Wraps a single ReportShareLoad and exposes it through a get-only property.
    /// </summary>
    public sealed class ExternalReportView(ReportShareLoad load)
    {
        public ReportShareLoad Load { get; } = load;
    }

    public sealed record ReportShareLoad(
        ReportSnapshot? Snapshot,
        string? Error,
        string? SharedBy = null,
        DateTimeOffset? ExpiresUtc = null)
    {
        public ReportSnapshot? Snapshot { get; init; } = Snapshot;

        public string? Error { get; init; } = Error;

        public string? SharedBy { get; init; } = SharedBy;

        public DateTimeOffset? ExpiresUtc { get; init; } = ExpiresUtc;

        public bool SignIn { get; init; }
    }

    public sealed record ReportShareRoute(string? Path, string? Error)
    {
        public string? Path { get; init; } = Path;

        public string? Error { get; init; } = Error;

        public bool SignIn { get; init; }

        public bool CanRetry { get; init; }
    }

    public sealed record ReportShareResult(string? Link, DateTimeOffset? ExpiresUtc, string? Error)
    {
        public string? Link { get; init; } = Link;

        public DateTimeOffset? ExpiresUtc { get; init; } = ExpiresUtc;

        public string? Error { get; init; } = Error;

        public ReportSharePending? Retry { get; init; }

        public string? Password { get; init; }

        /// <summary>
        /// A row with a non-null Token gets a token link and keeps its Password. Any other row
        /// falls back to an Id-based link with Password left null.
        /// </summary>
        public static ReportShareResult Done(ReportShareCreated row)
        {
            return row.Token switch
                   {
                       { } token
                           => new ReportShareResult(ReportShares.LinkForToken(token), row.ExpiresUtc, null) { Password = row.Password },
                       _ => new ReportShareResult(ReportShares.LinkFor(row.Id), row.ExpiresUtc, null)
                   };
        }

        /// <summary>
        /// Link and ExpiresUtc stay null, so only Error tells the caller what went wrong.
        /// </summary>
        public static ReportShareResult Fail(string error)
        {
            return new ReportShareResult(null, null, error);
        }
    }

    public sealed record ReportSharePending(ReportShareCreated Row, byte[] Bytes)
    {
        public ReportShareCreated Row { get; init; } = Row;

        public byte[] Bytes { get; init; } = Bytes;
    }
}
