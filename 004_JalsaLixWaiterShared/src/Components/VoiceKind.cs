namespace JalsaLix.Waiter.Shared.Components;

/// <summary>What a saved spoken form does when spoken.</summary>
public enum VoiceKind
{
    /// <summary>Nothing to act on.</summary>
    None,

    /// <summary>Go to a place on the report.</summary>
    GoTo,

    /// <summary>Find on the report.</summary>
    Find,

    /// <summary>Just the word itself.</summary>
    Bare,

    /// <summary>Expand every block on the page.</summary>
    ExpandAll,

    /// <summary>Collapse every block on the page.</summary>
    CollapseAll,

    /// <summary>Jump to the top of the report.</summary>
    Top,

    /// <summary>Jump to the next item on the report.</summary>
    Next,

    /// <summary>Jump to the previous item on the report.</summary>
    Previous,

    /// <summary>Clear the word being built for a spelling.</summary>
    Clear,
}
