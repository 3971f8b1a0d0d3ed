/*
 * Immutable records holding a support text draft with optional photos, and an investigation's
 * status, timestamps and results.
 */
namespace JalsaLix.Waiter.Shared.Services;

public sealed record SupportDraft(
    string Text,
    string? EditedBy,
    DateTimeOffset? EditedUtc,
    List<SupportPhoto>? Photos = null);

/// <summary>
/// Trailing Lesson, Verdict and InShort default to null, so callers may omit them.
/// </summary>
public sealed record SupportInvestigation(
    string Id,
    string Status,
    string? Note,
    string? CreatedBy,
    DateTimeOffset CreatedUtc,
    DateTimeOffset? FiredUtc,
    string? SessionUrl,
    string? Error,
    DateTimeOffset? AnsweredUtc,
    string? Finding,
    string? Lesson = null,
    string? Verdict = null,
    string? InShort = null);
