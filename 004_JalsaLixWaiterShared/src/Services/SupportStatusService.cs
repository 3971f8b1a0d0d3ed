using System;
using System.Collections.Generic;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Type is kept as a plain string, with no set of allowed values here.
/// </summary>
public sealed record SupportTypeSet(string Type);
public sealed record SupportPackLink(string PackId);

/// <summary>
/// Again flags whether the case is sent back for another round of investigation.
/// </summary>
public sealed record SupportInvestigate(string Note, bool Again);

/// <summary>A video, with an optional sound track and a still for each frame.</summary>
public sealed record SupportVideoUpload(
    string AttachmentId,
    string Url,
    DateTimeOffset ExpiresUtc,
    string SoundUrl,
    DateTimeOffset? SoundExpiresUtc,
    List<SupportUpload> Frames);
