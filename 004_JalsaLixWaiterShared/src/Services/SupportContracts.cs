using System.Collections.Generic;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Diagnostic snapshot shipped with every ticket, in the order:
/// Build, Address, Module, Page, Device, UserAgent, Screen, Language, TimeZone.
/// </summary>
public sealed record SupportContext(
    string Build,
    string Address,
    string Module,
    string Page,
    string Device,
    string UserAgent,
    string Screen,
    string Language,
    string TimeZone);

/// <summary>Body of a new support ticket.</summary>
public sealed record SupportNewTicket(
    string SiteId,
    string Text,
    int Photos,
    bool LogsRequested,
    SupportContext Context,
    string AppOrigin,
    List<SupportVoiceIn>? Voice = null,
    List<SupportVideoIn>? Video = null);

/// <summary>Body of a follow-up message on a ticket.</summary>
public sealed record SupportNewMessage(
    string Text,
    int Photos,
    List<SupportVoiceIn>? Voice = null,
    List<SupportVideoIn>? Video = null);

/// <summary>A voice clip's metadata.</summary>
public sealed record SupportVoiceIn(string ContentType, int Seconds);

/// <summary>A video clip's metadata and frames.</summary>
public sealed record SupportVideoIn(
    string ContentType,
    int Seconds,
    List<int> Frames,
    string SoundType);

/// <summary>A plain text payload.</summary>
public sealed record SupportText(string Text);
