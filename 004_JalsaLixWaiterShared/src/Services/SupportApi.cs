using System;
using System.Net.Http;
using System.Net.Http.Json;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>What the current user may do in Support right now: filing, level-based capabilities, the daily
///  public allowance, and an optional client override of the comment bound.
///  <see cref="TicketsLeftToday"/> is <c>-1</c> for staff (no limit) — render it accordingly, never as 0.
///  <see cref="TextMax"/> is the venue's override when support staff expanded it, otherwise 0
///  (= use the renderer's base limit).</summary>
public sealed record SupportConfig(
    bool VenueFiling, bool CanFile, bool SupportStaff, bool CanInvestigate,
    int TicketsLeftToday, int MaxPhotos, long MaxPhotoBytes, int MaxPhotoPx, int TextMax,
    // Caps the venue may Reply with. An older server omits it → 8000.
    int ReplyMax = 8000,
    // Voice notes. 0/falsy on any of these = off, so an older server that omits them leaves the client
    // unchanged — the same fallbacks as TextMax/ReplyMax.
    int MaxVoiceNotes = 0,           // voice notes per ticket; 0 = off
    int MaxVoiceSeconds = 180,
    long MaxVoiceBytes = 6L << 20,
    bool Transcribes = false,        // the server transcribes voice notes
    // MaxVideos 0 hides the picker.
    int MaxVideos = 0,               // clips per ticket; 0 = off
    int MaxVideoSeconds = 120,
    long MaxVideoBytes = 100L << 20,
    int MaxVideoFrames = 8,
    // What the current user may do on a ticket, computed by the server.
    // These default null = "unknown" (an older server that omits them). Never synthesise a truth from an unknown.
    bool? CanAskClaude = null, bool? CanArchive = null, bool? CanDelete = null, bool? CanClaudeLink = null, bool? CanReopen = null);

/// <summary>An in-flight Claude investigation's one-use login link. <see cref="ExpiresUtc"/> is when
///  the link stops working.</summary>
public sealed record SupportClaudeLink(string Text, DateTimeOffset ExpiresUtc);
