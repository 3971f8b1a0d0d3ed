/*
 * Immutable record types describe a support chat message and its attached media: photos, voice
 * clips and videos, each voice clip or video with its own status and optional transcript.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Transcript, its status and language are nullable, so a voice clip can exist without any
/// transcript.
/// </summary>
public sealed record SupportVoice(
    string Id,
    string Url,
    string Status,
    int Seconds,
    string? TranscriptStatus,
    string? Transcript,
    string? Language);

/// <summary>
/// Unlike a voice clip, a video also carries a byte size, a content type, an optional download URL,
/// a poster and a frame list.
/// </summary>
public sealed record SupportVideo(
    string Id,
    string Url,
    string? DownloadUrl,
    string Status,
    int Seconds,
    long Bytes,
    string ContentType,
    string? Poster,
    List<string>? Frames,
    string? TranscriptStatus,
    string? Transcript,
    string? Language);

/// <summary>
/// Voice and Video default to null when omitted, while Photos has no default and must always be
/// passed.
/// </summary>
public sealed record SupportMessage(
    string Id,
    string Kind,
    string? Author,
    string Text,
    DateTimeOffset CreatedUtc,
    List<SupportPhoto> Photos,
    List<SupportVoice>? Voice = null,
    List<SupportVideo>? Video = null);
