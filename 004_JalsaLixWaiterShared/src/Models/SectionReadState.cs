namespace JalsaLix.Waiter.Shared.Models;

/// <summary>
/// What reading one named section of a snapshot came to, so every consumer
/// labels what it cannot read the same way. The order matters: SectionCheck.Of lets the
/// highest state win per section name.
/// </summary>
public enum SectionReadState
{
    /// <summary>The save holds nothing for it.</summary>
    Missing,

    /// <summary>The save holds an empty result.</summary>
    NoData,

    /// <summary>The section is there and can be read.</summary>
    Ok,

    /// <summary>The save holds something this build cannot read: it does not decode, or it was
    /// sent in a format this app does not read.</summary>
    Unparseable,
}
