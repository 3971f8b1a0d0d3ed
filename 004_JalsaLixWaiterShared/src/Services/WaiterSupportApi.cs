#nullable disable warnings
using System.Collections.Generic;
using System.Linq;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>The outcome of a ticket-create call.</summary>
public sealed record SupportCreated(
    SupportTicket Ticket,
    List<SupportUpload> Uploads,
    string MessageId = null,
    List<SupportUpload> VoiceUploads = null,
    List<SupportVideoUpload> VideoUploads = null)
{
    /// <summary>
    /// Request message id. When no separate <c>MessageId</c> was returned,
    /// the last message on the created ticket is used instead.
    /// </summary>
    public string RequestMessageId =>
        MessageId ?? Ticket?.Messages?.LastOrDefault()?.Id;
}

/// <summary>The outcome of a follow-up-post call.</summary>
public sealed record SupportFollowUp(
    SupportMessage Message,
    List<SupportUpload> Uploads,
    List<SupportUpload> VoiceUploads = null,
    List<SupportVideoUpload> VideoUploads = null);

/// <summary>One uploaded photo confirmation.</summary>
public sealed record SupportUploadedPhoto(
    string Id, string Status, string Reason = null);

/// <summary>Batch of recorded uploads as returned by the server.</summary>
public sealed record SupportUploaded(
    List<SupportUploadedPhoto> Photos,
    List<SupportUploadedPhoto> Voice = null,
    List<SupportUploadedPhoto> Video = null);

/// <summary>One photo row as returned by the server.</summary>
public sealed record SupportPhoto(
    string Id,
    string Url,
    string Status,
    string ThumbUrl = null,
    int? Width = null,
    int? Height = null);
