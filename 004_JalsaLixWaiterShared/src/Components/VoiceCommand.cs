namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// What a dictated phrase means on a Report Center page. Returned by <see cref="ReportVoice.Parse"/>.
/// </summary>
public sealed record VoiceCommand(VoiceKind Kind, string Term = "")
{
    /// <summary>True for anything an open panel should act on. A search and a bare section name are not commands -- the drawer takes a bare name.</summary>
    public bool IsCommand => Kind is not VoiceKind.None and not VoiceKind.Find and not VoiceKind.Bare;
}
