using System.Collections.Generic;

namespace JalsaLix.Waiter.Shared.Components.Support;

/// <summary>
/// What the capture inputs hold for one issue draft: the site, the typed text and the photo,
/// voice and video items. It is the same shape whether it was just captured or restored from
/// an earlier save.
/// </summary>
public sealed record DraftContent(
    string SiteId,
    string Text,
    List<DraftPhoto> Photos,
    List<DraftVoice> Voice,
    List<DraftVideo>? Video = null)
{
    /// <summary>Nothing worth keeping to restore — every input left as first opened.</summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Text) && Photos.Count == 0 && Voice.Count == 0 && (Video?.Count ?? 0) == 0;
}

/// <summary>
/// One earlier issue draft, restored under its <see cref="Key"/> with the time it was saved.
/// The photo, voice and video lists use the same types the capture inputs produce, so a resumed
/// draft looks like a just-captured one. <see cref="Broken"/> counts records in this entry that
/// could not be parsed.
/// </summary>
public sealed record RestoredDraft(
    string Key,
    long SavedUtc,
    string SiteId,
    string Text,
    List<SupportPhotoPicker.PickedPhoto> Photos,
    List<VoiceNoteRecorder.VoiceNote> Voice,
    int Broken,
    List<SupportVideoPicker.PickedVideo>? Video = null);
