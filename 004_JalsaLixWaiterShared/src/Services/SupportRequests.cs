using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Get help's shared rules and wording: whether support can be used here (the gate), where
/// Back and sign-in lead, and how a request's progress is said. A <c>from</c> is the relative
/// path the user came from, carried through the whole flow so Back always brings them home.
/// </summary>
public static class SupportRequests
{
    /// <summary>Where a phone opens Get help from a till's QR code.</summary>
    public const string HelpOrigin = "https://help.jalsalix.example";

    const string Home = "support";
    const string NewRequest = "support/new";
    const string Unreachable = "Couldn't reach the Directory - check the connection and try again.";

    // A page inside the app: no scheme, no leading slash, printable query.
    static readonly Regex Relative = new(@"^[A-Za-z0-9][A-Za-z0-9_\-/]*(\?[!-~]*)?\z", RegexOptions.CultureInvariant);
    static readonly Regex SiteId = new("^[0-9a-fA-F]{32}\\z", RegexOptions.CultureInvariant);

    // ---- Whether support is here -----------------------------------------------------------

    /// <summary>
    /// Whether Get help can be used: not on the venue network (<paramref name="standalone"/> or
    /// local mode), only signed in to the Directory, and only where support is open. Ready
    /// carries the account's support settings; <paramref name="refresh"/> reads them afresh.
    /// </summary>
    public static async Task<SupportGate> GateAsync(DirectorySitesService dir, DirectorySession session, bool standalone, bool refresh)
    {
        if (standalone || session.IsLocalMode) return new(SupportGateKind.LocalMode, null);
        if (string.IsNullOrWhiteSpace(session.UserName)) return new(SupportGateKind.SignIn, null);
        var r = await dir.GetSupportConfigAsync(refresh);
        if (!r.Ok)
            return new(r.Status switch
            {
                DirectoryCallStatus.NotSignedIn => SupportGateKind.SignIn,
                DirectoryCallStatus.Gone => SupportGateKind.NotAvailable,
                DirectoryCallStatus.Forbidden or DirectoryCallStatus.Refused => SupportGateKind.NotOpen,
                _ => SupportGateKind.Unreachable,
            }, null);
        session.SetStaff(r.Value.SupportStaff);
        // Support staff answer tickets wherever filing stands; anyone else waits for it to open.
        return !r.Value.VenueFiling && !r.Value.SupportStaff
            ? new(SupportGateKind.NotOpen, null)
            : new(SupportGateKind.Ready, r.Value);
    }

    /// <summary>
    /// Whether a page offers "Get help": in the cloud app, to a signed-in account that may file.
    /// A till or tablet on the venue network offers its QR code instead.
    /// </summary>
    public static async Task<bool> ShowsGetHelpAsync(DirectorySitesService? dir, DirectorySession? session, bool standalone, bool till)
    {
        if (dir is null || session is null || standalone || till || session.IsLocalMode
            || string.IsNullOrWhiteSpace(session.UserName)) return false;
        var gate = await GateAsync(dir, session, false, false);
        return gate.Ready && gate.Config!.CanFile;
    }

    /// <summary>
    /// Whether the support inbox shows: only to support staff, in the cloud app. A staff answer
    /// already known for the account is used without asking again.
    /// </summary>
    public static async Task<bool> ShowsInboxAsync(DirectorySitesService? dir, DirectorySession? session, bool isStandalone, bool isTill)
    {
        if (dir is null || session is null || isStandalone || isTill || session.IsLocalMode
            || string.IsNullOrWhiteSpace(session.UserName)) return false;
        if (session.IsStaff is { } known) return known;
        var gate = await GateAsync(dir, session, false, false);
        return gate.Config?.SupportStaff == true;
    }

    /// <summary>What went wrong with a support call, said for the user; null when it went through.</summary>
    public static string? Refusal<T>(DirectoryCall<T> r) => r.Status switch
    {
        DirectoryCallStatus.Ok => null,
        DirectoryCallStatus.NotSignedIn => "Your sign-in has run out - sign in again, then try once more.",
        DirectoryCallStatus.Forbidden => "Your account can't do that in Get help.",
        DirectoryCallStatus.Gone => "That request isn't there any more - reload to see what is.",
        DirectoryCallStatus.Refused => r.Error ?? $"Support turned that down (HTTP {r.HttpStatus}).",
        _ => Unreachable,
    };

    // ---- Where things lead -----------------------------------------------------------------

    /// <summary>The page to go back to, from a <c>from</c>: a page of this app, or null.</summary>
    public static string? BackPath(string? from)
    {
        if (string.IsNullOrWhiteSpace(from)) return null;
        var page = from.Trim();
        var hash = page.IndexOf('#');
        if (hash >= 0) page = page[..hash];
        page = page.TrimStart('/');
        return Relative.IsMatch(page) ? page : null;
    }

    /// <summary>The page of a <c>from</c> without its query, or null.</summary>
    public static string? PathOnly(string? from)
    {
        var page = BackPath(from);
        var q = page?.IndexOf('?') ?? -1;
        return q < 0 ? page : page![..q];
    }

    /// <summary>What the Back button says for the page it returns to.</summary>
    public static string BackLabel(string back)
    {
        var path = PathOnly(back) ?? "";
        if (path.Equals(Home, StringComparison.OrdinalIgnoreCase)) return "Back to Get help";
        return "Back to " + (FirstSegment(path) switch
        {
            "support" => "the request",
            "backoffice" => "the Back Office",
            "reports" => "the Dashboard",
            "pos" or "my-cash" or "tablet" => "the POS",
            "kds" => "the KDS",
            "ods" => "the ODS",
            "authorize" => "Remote Authorization",
            "driver" => "Driver",
            _ => "the previous page",
        });
    }

    /// <summary>The module a request was asked from, for its context: the first part of the page.</summary>
    public static string ModuleOf(string? from) => FirstSegment(PathOnly(from) ?? "") switch
    {
        "" => Home,
        "my-cash" or "tablet" => "pos",
        var s => s,
    };

    /// <summary><paramref name="path"/> with <c>from=</c> added, so the next page knows where Back leads.</summary>
    public static string WithFrom(string path, string? from)
        => string.IsNullOrWhiteSpace(from) ? path
            : path + (path.Contains('?') ? "&" : "?") + "from=" + Uri.EscapeDataString(from);

    /// <summary>A new request asked from the page at <paramref name="current"/> (relative to the base).</summary>
    public static string NewHref(string current) => WithFrom(NewRequest, BackPath(current));

    /// <summary>The new-request page, about one site when a site id is given.</summary>
    public static string NewPath(string? site)
        => site is not null && SiteId.IsMatch(site) ? $"{NewRequest}?site={site.ToLowerInvariant()}" : NewRequest;

    /// <summary>The address a till's QR code holds: a new request about its site, on a phone.</summary>
    public static string QrLink(string siteId) => $"{HelpOrigin}/{NewPath(siteId)}";

    /// <summary>Sign-in that comes back to <paramref name="back"/> (Get help when none).</summary>
    public static string SignInPath(string? back)
        => "signin?return=" + Uri.EscapeDataString(BackPath(back) ?? Home);

    /// <summary>
    /// The page to return to after sign-in when <paramref name="relativePath"/> is one of Get
    /// help's own pages (a QR code's new request, say); null for any other page.
    /// </summary>
    public static string? ReturnFor(string relativePath)
    {
        var path = PathOnly(relativePath);
        return path is not null && (path.Equals(Home, StringComparison.OrdinalIgnoreCase)
                                    || path.StartsWith(Home + "/", StringComparison.OrdinalIgnoreCase))
            ? BackPath(relativePath) : null;
    }

    /// <summary>Remembers the list being shown, with its filters, for a ticket's Back.</summary>
    public static void KeepListPath(DirectorySitesService dir, NavigationManager nav)
        => dir.SupportListPath = nav.ToBaseRelativePath(nav.Uri);

    // ---- How it is said --------------------------------------------------------------------

    /// <summary>A ticket's status as the filer or support staff read it.</summary>
    public static string StatusLabel(string status, bool staff) => (status ?? "").ToLowerInvariant() switch
    {
        "new" => staff ? "New" : "Sent",
        "investigating" => staff ? "Investigating" : "Being looked at",
        "waiting" => staff ? "Waiting on the venue" : "Waiting for you",
        "answered" => "Answered",
        "closed" => "Closed",
        "" => "-",
        var other => Capital(other),
    };

    /// <summary>The ticket's type, shown to support staff only; null when there is none to show.</summary>
    public static string? TypeChip(string? type, bool staff)
        => !staff || string.IsNullOrWhiteSpace(type) ? null : Capital(type.Trim().Replace('-', ' ').Replace('_', ' '));

    /// <summary>The step line while the uploads of a new request are checked.</summary>
    public static string CheckingWords(int photos, int voice, int video)
    {
        var parts = new List<string>();
        if (photos > 0) parts.Add(photos == 1 ? "the photo" : $"{photos} photos");
        if (voice > 0) parts.Add(voice == 1 ? "the voice note" : $"{voice} voice notes");
        if (video > 0) parts.Add(video == 1 ? "the video" : $"{video} videos");
        return parts.Count == 0 ? "Checking…" : "Checking " + Join(parts) + "…";
    }

    /// <summary>
    /// The note after a request went: that it was sent, then whatever didn't make it and what
    /// was kept on this phone to add later.
    /// </summary>
    public static string SentWords(bool sent, int photosFailed, int voiceFailed, int voiceNotTaken,
        bool voiceKept, int videosKept, int videoFailed)
    {
        var words = new List<string> { sent ? "Sent - JalsaLix support has your request." : "Your request wasn't sent." };
        if (photosFailed > 0) words.Add(Count(photosFailed, "photo", "photos") + " didn't make it.");
        if (voiceNotTaken > 0)
            words.Add(Count(voiceNotTaken, "voice note", "voice notes") + (voiceNotTaken == 1 ? " wasn't" : " weren't")
                      + " taken" + (voiceKept ? " - kept on this phone to add to the request." : "."));
        if (voiceFailed > 0) words.Add(Count(voiceFailed, "voice note", "voice notes") + " didn't make it.");
        if (videosKept > 0)
            words.Add(Count(videosKept, "video", "videos") + (videosKept == 1 ? " is" : " are") + " kept on this phone to add to the request.");
        if (videoFailed > 0) words.Add(Count(videoFailed, "video", "videos") + " didn't make it.");
        return string.Join(' ', words);
    }

    static string Count(int n, string one, string many) => n == 1 ? "1 " + one : $"{n} {many}";

    static string Join(List<string> parts)
        => parts.Count == 1 ? parts[0] : string.Join(", ", parts.Take(parts.Count - 1)) + " and " + parts[^1];

    static string Capital(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    static string FirstSegment(string path)
    {
        var slash = path.IndexOf('/');
        return (slash < 0 ? path : path[..slash]).ToLowerInvariant();
    }
}
