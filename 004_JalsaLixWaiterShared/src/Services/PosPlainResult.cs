using System;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// By-value result of a flow operation. Carries a <see cref="PosOpOutcome"/> alongside the
/// untranslated <see cref="ApiResult{T}"/>, plus an optional notice, operation id and entry age.
/// </summary>
public sealed record PosPlainResult<T>(
    PosOpOutcome Outcome,
    ApiResult<T> Raw,
    PosOpNotice.Notice? Notice = null,
    Guid OpId = default)
{
    /// <summary>
    /// Age of the entry the result was produced from.
    /// </summary>
    public TimeSpan EntryAge { get; init; }
}
