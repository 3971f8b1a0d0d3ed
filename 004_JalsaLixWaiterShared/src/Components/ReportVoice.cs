using System.Text.RegularExpressions;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Turns a dictated phrase into a <see cref="VoiceCommand"/>. A phrase may arrive as a whole clause
/// ("expand all sections"), a two-word tail, or a single word.
/// </summary>
public static class ReportVoice
{
    // Polite wording. Only stripped at the EDGE of a phrase.
    static readonly string[] LeadFillers =
    [
        "ok", "okay", "hey", "please", "now", "can you", "could you", "would you", "can i",
        "could i", "i want to", "i d like to", "i would like to", "let s", "lets", "just",
    ];

    /// <summary>
    /// Only checked with a space before them, so "known" never loses its "now"; a phrase that is
    /// only "now" or "please" is taken as a whole by the lead list instead.
    /// </summary>
    static readonly string[] TrailFillers = ["please", "thanks", "thank you", "now"];

    // Longest first, or "search" would swallow the rest of "search for order" and leave "for order".
    static readonly string[] FindPrefixes =
    [
        "search for", "search", "find me", "find", "look for", "look up", "where is", "where s", "locate",
    ];

    /// <summary>
    /// Two-word prefixes sit before their one-word parts ("go to" before "go", "show me" before
    /// "show"), or the shorter one would match first and leave "to" or "me" in the term.
    /// </summary>
    static readonly string[] GoToPrefixes =
        ["go to", "goto", "take me to", "jump to", "navigate to", "scroll to", "show me", "show", "open", "view", "display", "go"];

    // Every phrase an exact command recognises, mapped to its command.
    static readonly Dictionary<string, VoiceKind> Commands = Build(
        (VoiceKind.ExpandAll, ["expand all", "expand everything", "expand all sections", "open all", "open everything", "open all sections", "unfold all", "show all", "show everything", "show all sections"]),
        (VoiceKind.CollapseAll, ["collapse all", "collapse everything", "collapse all sections", "close all", "close everything", "close all sections", "fold all", "fold everything", "hide all", "hide everything"]),
        (VoiceKind.Top, ["top", "go to top", "back to top", "scroll to top", "go top", "to top", "go up", "scroll up to top", "start", "go to start", "beginning", "go to beginning", "back to start"]),
        (VoiceKind.Next, ["next", "next one", "next match", "next result", "find next", "go to next", "go next", "show next"]),
        (VoiceKind.Previous, ["previous", "previous one", "previous match", "previous result", "find previous", "go to previous", "go previous", "show previous", "prev", "back", "go back"]),
        (VoiceKind.Clear, ["clear", "clear search", "clear it", "clear all", "reset", "reset search", "cancel", "stop searching"]));

    public static VoiceCommand Parse(string transcript)
    {
        // Fillers come off before the table lookup, so "please expand all thanks" still finds
        // EXPAND ALL.
        var t = StripFillers(OutlineSearch.Normalize(transcript));
        // A lone "the" would keep a phrase from matching -- "the next" should be NEXT.
        var key = string.Join(' ', Words(t).Where(w => w != "the"));
        // An exact command wins over every prefix: "show all" is EXPAND ALL, not a go-to for
        // "all", and "find next" is NEXT, not a search for "next".
        if (Commands.TryGetValue(key, out var kind)) return new(kind);

        // Find prefixes are tried before go-to ones, so a phrase that fits both is a search.
        foreach (var prefix in FindPrefixes)
            if (After(t, prefix) is { } term) return new(VoiceKind.Find, FindTerm(term));

        // A find phrase outranks a go-to one.
        foreach (var prefix in GoToPrefixes)
            if (After(t, prefix) is { } term) return new(VoiceKind.GoTo, SectionTerm(term));

        // Nothing matched: the whole phrase is taken as a section name, which the drawer acts on.
        return new(VoiceKind.Bare, SectionTerm(t));
    }

    /// <summary>
    /// Empty entries are dropped, so runs of spaces never add blank words to the lookup key.
    /// </summary>
    static IEnumerable<string> Words(string t) => t.Split(' ', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>The rest of <paramref name="t"/> when it starts with <paramref name="prefix"/> as a whole word, else null.</summary>
    static string? After(string t, string prefix)
    {
        // A phrase that is the prefix and nothing more yields an empty term rather than null, so
        // "search" alone is still a Find with no term.
        if (t == prefix) return "";
        // The trailing space keeps a prefix to whole words: "go" does not match "gold".
        if (!t.StartsWith(prefix + " ", StringComparison.Ordinal)) return null;
        return t[(prefix.Length + 1)..];
    }

    static string StripFillers(string t)
    {
        // Loops until a pass removes nothing, so stacked fillers ("ok please can you ... now
        // thanks") all come off whatever their order in the lists.
        var changed = true;
        while (changed)
        {
            changed = false;
            foreach (var f in LeadFillers)
                if (After(t, f) is { } rest) { t = rest; changed = true; }
            foreach (var f in TrailFillers)
                if (t.EndsWith(" " + f, StringComparison.Ordinal)) { t = t[..^(f.Length + 1)]; changed = true; }
        }
        return t;
    }

    /// <summary>"the daily sales section" -> "daily sales"; the article and the wording the pages already use ("section") add nothing to a match.</summary>
    static string SectionTerm(string t)
    {
        // Only one leading article is removed and only one trailing word, so "the sales section"
        // gives "sales".
        t = Regex.Replace(t, @"^(the|my) ", "");
        t = Regex.Replace(t, @" (section|sections|part|table)$", "");
        return t.Trim();
    }

    /// <summary>What's left of a "find" phrase once the asking is cut away, so the search box holds the thing itself.</summary>
    static string FindTerm(string t)
    {
        // A leading "for" or "the" is part of the asking, not the term.
        t = Regex.Replace(t, @"^(for |the )+", "");
        // The lookahead needs a digit next, so a word such as "rate" or "rand" followed by letters
        // is left alone; "r100" and "rands 100" both give "100".
        t = Regex.Replace(t, @"^(rands?|r) ?(?=\d)", "");   // "find rand 100" is asking about the amount 100
        // The lookbehind needs a digit just before the space, so "100 rand" gives "100" but "south
        // rand" stays as spoken.
        t = Regex.Replace(t, @"(?<=\d) rands?$", "");       // "find 100 rand" is asking about the amount 100 too
        return t.Trim();
    }

    /// <summary>Folds <paramref name="groups"/> into one phrase-to-command table.</summary>
    static Dictionary<string, VoiceKind> Build(params (VoiceKind Kind, string[] Phrases)[] groups)
    {
        // Ordinal keys: a transcript only matches once normalised to the table's exact spelling. A
        // phrase listed twice keeps the kind of its last group.
        var map = new Dictionary<string, VoiceKind>(StringComparer.Ordinal);
        foreach (var (kind, phrases) in groups)
            foreach (var p in phrases) map[p] = kind;
        return map;
    }
}
