using System;
using System.Collections.Generic;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Text and verdict that close out a support case, with optional photo ids.</summary>
public sealed record SupportApprove(string Text, string Verdict, List<string>? Photos = null);

/// <summary>
/// Carries only a count of draft photos, not their ids or links.
/// </summary>
public sealed record SupportDraftPhotos(int Photos);
public sealed record SupportDraftUploads(List<SupportUpload> Uploads);
/// <summary>
/// Pairs the checked draft with the number of items that were not accepted.
/// </summary>
public sealed record SupportDraftChecked(SupportDraft Draft, int NotAccepted);

/// <summary>An uploaded attachment with its link, the link's expiry and an optional thumbnail link.</summary>
public sealed record SupportUpload(string AttachmentId, string Url, DateTimeOffset ExpiresUtc, string? ThumbUrl = null);
