using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Shares the report the user is looking at: a snapshot of it is packed,
/// uploaded to the Directory and given a link. Opening the link needs
/// nothing of the live report.
///
/// Two audiences: a link for signed-in users of the same Directory, or a
/// password link that anyone holding the password can open. Both carry the
/// same snapshot format.
/// </summary>
public class ReportShares(DirectorySitesService dir, DirectorySession session)
{
    private readonly DirectorySitesService _dir = dir;
    private readonly DirectorySession _session = session;

    /// <summary>
    /// The parameterless constructor leaves both services null. CanShare, LinkRefusal and Before
    /// all allow for that and refuse rather than call through.
    /// </summary>
    protected ReportShares() : this(null!, null!)
    {
    }

    // Where a pasted link opens — //<host>/reports/shared/<id> is what the
    // app composes and what this class refuses anything foreign to.
    private static readonly Regex LinkId = new("^[0-9a-f]{32}\\z", RegexOptions.CultureInvariant);

    // The public id of a directory site — the same shape as a link id, in
    // either case.
    private static readonly Regex SiteId = new("^[0-9a-f]{32}\\z", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    // And the settings page's ?return= is taken from the URL, so a link or
    // a hand-edited address could try to send it anywhere.
    private static readonly Regex Return = new("^shared/[0-9a-f]{32}\\z", RegexOptions.CultureInvariant);

    // A password link's token — 43 URL-safe characters, opened as s/<token>.
    private static readonly Regex LinkToken = new("^[A-Za-z0-9_-]{43}\\z", RegexOptions.CultureInvariant);

    /// <summary>
    /// LinkId accepts only lowercase hex and SiteId accepts either case. \z anchors at the true
    /// end, so a trailing newline doesn't match the way it would with $.
    /// </summary>
    public static bool IsLinkId(string? id) => id != null && LinkId.IsMatch(id);

    public static bool IsDirectorySiteId(string? id) => id != null && SiteId.IsMatch(id);

    public static bool IsLinkToken(string? token) => token != null && LinkToken.IsMatch(token);

    /// <summary>Signed in to the Directory in cloud mode.</summary>
    public bool CanShare
        => _dir != null && _session is { IsLocalMode: false } s && !string.IsNullOrEmpty(s.UserName);

    // Why a password link can't be opened here before asking the Directory:
    // no Directory, local mode, or a token of the wrong shape.
    public string? LinkRefusal(string? token)
        => _dir == null || _session == null ? Unavailable
           : _session.IsLocalMode ? LocalMode
           : !IsLinkToken(token) ? LinkGone
           : null;

    // The sharing settings, cached with the user they were read for.
    private (string User, ReportShareConfig? Config)? _config;

    /// <summary>The Directory's sharing settings — <see cref="DirectorySitesService.GetReportShareConfigAsync"/>,
    /// read once per signed-in user.</summary>
    public async Task<DirectoryCall<ReportShareConfig>> ConfigAsync(CancellationToken ct = default)
    {
        if (!CanShare)
            return DirectoryCall<ReportShareConfig>.Fail(DirectoryCallStatus.NotSignedIn);
        var user = _session!.UserName!;
        // The cache is keyed by user name, ignoring case. A different signed-in user reads the
        // settings again, and a failed read caches nothing, so the next call asks again.
        if (_config is { } cached && string.Equals(cached.User, user, StringComparison.OrdinalIgnoreCase))
            return DirectoryCall<ReportShareConfig>.Success(cached.Config);
        var r = await _dir.GetReportShareConfigAsync(ct);
        if (r.Ok)
        {
            _config = (user, r.Value);
            // The session learns whether sharing is enabled only from a successful read.
            _session.SetShareEnabled(r.Value.Enabled);
        }
        return r;
    }

    /// <summary>Packs the snapshot, creates its link and uploads it, or says
    /// what's wrong. When only the upload failed,
    /// <see cref="ReportShareResult.Retry"/> holds what
    /// <see cref="UploadAgainAsync"/> needs. <paramref name="password"/> makes
    /// a password link instead of one for signed-in users, which the
    /// configuration must allow (<c>ExternalEnabled</c>).</summary>
    public async Task<ReportShareResult> CreateAsync(
        ReportSnapshot snapshot, int days, Action<string>? step = null, CancellationToken ct = default,
        bool password = false)
    {
        // The configuration is read before anything is packed, so a user who isn't signed in or a
        // switched-off Directory is refused without encoding the snapshot.
        var config = await ConfigAsync(ct);
        if (!config.Ok)
            return ReportShareResult.Fail(config.Status == DirectoryCallStatus.NotSignedIn
                ? SignInToShare
                : Unreachable);
        if (!config.Value.Enabled)
            return ReportShareResult.Fail(SwitchedOff);
        if (password && !config.Value.ExternalEnabled)
            return ReportShareResult.Fail(PasswordLinksOff);

        step?.Invoke("Packing the report…");
        // A snapshot without its own venue time gets the current source here, before encoding, so
        // the packed bytes carry it and OpenAsync can lay it on later.
        snapshot.VenueTime ??= VenueTime.Source;
        var bytes = await ReportSnapshotCodec.EncodeAsync(snapshot, ct);
        // MaxBytes is compared with the encoded length, not the snapshot's size in memory. In the
        // message, 1.048576e6 bytes is one MiB, so 3,145,728 bytes shows as "3.0 MB".
        if (bytes.Length > config.Value.MaxBytes)
            return ReportShareResult.Fail(
                $"This report is too large to share ({bytes.Length / 1.048576e6:0.0} MB packed; the limit is" +
                $" {config.Value.MaxBytes / 1.048576e6:0} MB). Pick fewer stores or a shorter period.");

        step?.Invoke("Uploading…");
        // The site ids are de-duplicated: a snapshot listing the same site for two stores sends it
        // once. The byte count sent is the packed length checked above.
        var create = new ReportShareNew(snapshot.Report, snapshot.RouteKey, snapshot.Title, snapshot.Period,
            snapshot.StoresText, snapshot.Stores.Select(s => s.SiteId).Distinct().ToList(), days, bytes.Length,
            snapshot.AppVersion, password ? "password" : "signin");
        var r = await _dir.CreateReportShareAsync(create, bytes, ct);
        if (r.Ok)
            return ReportShareResult.Done(r.Value);
        // A failed call can still return the created row. A null row means the link itself was
        // never made. Otherwise only the upload failed and the same bytes can be sent again.
        var created = r.Value;
        return created == null
            ? ReportShareResult.Fail(password && r.Status == DirectoryCallStatus.Gone ? PasswordLinksOff : CreateProblem(r))
            : ReportShareResult.Fail(UploadProblem(r)) with
            {
                // The link's row exists; only its upload failed.
                Retry = new ReportSharePending(created, bytes),
            };
    }

    /// <summary>Uploads <see cref="ReportShareResult.Retry"/>'s row a second
    /// time: the same bytes, to the row already created. The row comes back
    /// on failure too, so it can be tried again.</summary>
    public async Task<ReportShareResult> UploadAgainAsync(
        ReportSharePending pending, Action<string>? step = null, CancellationToken ct = default)
    {
        if (!CanShare)
            return ReportShareResult.Fail(SignInToShare);
        step?.Invoke("Uploading…");
        // The upload goes to the existing row's id, so retrying never creates a second link. The
        // pending row comes back on failure, and that allows any number of retries.
        var r = await _dir.UploadReportShareAsync(pending.Row.Id, pending.Bytes, ct);
        return r.Ok
            ? ReportShareResult.Done(pending.Row)
            : ReportShareResult.Fail(UploadProblem(r)) with { Retry = pending };
    }

    private static string CreateProblem<T>(DirectoryCall<T> r) => r.Status switch
    {
        // The handler's own answer, which says what to do: say it.
        DirectoryCallStatus.Refused => r.Error ?? $"The Directory refused the link (HTTP {r.HttpStatus}).",
        DirectoryCallStatus.NotSignedIn => SignInToShare,
        DirectoryCallStatus.Gone => SwitchedOff,
        DirectoryCallStatus.Forbidden => CantShare,
        _ => Unreachable,
    };

    /// <summary>An upload that failed names the upload's own problems first,
    /// otherwise <see cref="CreateProblem{T}"/>'s.</summary>
    private static string UploadProblem<T>(DirectoryCall<T> r) => r.Status switch
    {
        DirectoryCallStatus.Gone => UploadGone,
        DirectoryCallStatus.Refused => r.Error ?? $"The upload was refused (HTTP {r.HttpStatus}).",
        _ => CreateProblem(r),
    };

    // The page a shared link opens: the Directory's row gives the report's
    // kind and route key. Refusals are the same as those of loading it.
    public async Task<ReportShareRoute> RouteAsync(string id, CancellationToken ct = default)
    {
        var before = Before(id);
        if (before is not null)
            return new(null, before.Error) { SignIn = before.SignIn };
        var r = await _dir.GetReportShareAsync(id, ct);
        if (!r.Ok)
        {
            var failed = Problem(r);
            // Only an unreachable Directory is marked retryable. Gone, Forbidden and sign-in
            // answers would come back the same.
            return new(null, failed.Error) { SignIn = failed.SignIn, CanRetry = r.Status == DirectoryCallStatus.Unreachable };
        }
        var nav = ReportKinds.Route(r.Value.Kind, r.Value.RouteKey);
        // The shared id rides along as ?shared= so the report page can load the snapshot. A kind
        // or route key this build has no page for gives UnknownReport.
        return nav is not null ? new(nav + "?shared=" + id, null) : new(null, UnknownReport);
    }

    /// <summary>Reads a shared report: its Directory row, then its content,
    /// decoded. <c>virtual</c> so tests can run one offline.</summary>
    public virtual async Task<ReportShareLoad> LoadAsync(string id, CancellationToken ct = default)
    {
        var before = Before(id);
        if (before is not null)
            return before;

        var info = await _dir.GetReportShareAsync(id, ct);
        if (!info.Ok)
            return Problem(info);
        // The row is read before the content, so an expired or forbidden link fails on the row and
        // its content is never fetched.
        var content = await _dir.GetReportShareContentAsync(id, ct);
        if (!content.Ok)
            return Problem(content);
        var decoded = await ReportSnapshotCodec.DecodeAsync(content.Value, ct);
        // A decoding failure is not a Problem: the snapshot may be null with decoded.Error set,
        // and OpenAsync turns that into "damaged".
        return new ReportShareLoad(decoded.Snapshot, decoded.Error, info.Value.OwnerName, info.Value.ExpiresUtc);
    }

    // What Route and Load check before asking the Directory: the service is
    // set up, the app is in cloud mode, the id has the right shape, and a
    // user is signed in.
    private ReportShareLoad? Before(string id)
    {
        // Order matters. A missing service or local mode is reported before the id shape, and a
        // malformed id reads as Gone before the sign-in check, so no sign-in is asked for a link
        // that can't open.
        if (_dir is null || _session is null)
            return new(null, Unavailable);
        if (_session.IsLocalMode)
            return new(null, LocalMode);
        if (!IsLinkId(id))
            return new(null, Gone);
        if (string.IsNullOrEmpty(_session.UserName))
            return new(null, SignInNeeded) { SignIn = true };
        return null;
    }

    private static ReportShareLoad Problem<T>(DirectoryCall<T> r) => r.Status switch
    {
        DirectoryCallStatus.NotSignedIn => new(null, SignInNeeded) { SignIn = true },
        DirectoryCallStatus.Gone => new(null, Gone),
        // No access to every store in it, or no Reports module.
        DirectoryCallStatus.Forbidden => new(null, NoAccess),
        _ => new(null, Unreachable),
    };

    /// <summary>Opens a shared report: <see cref="LoadAsync"/> (or
    /// <paramref name="external"/>'s load), checks it is the page's own
    /// <paramref name="kind"/> and, if given, <paramref name="routeKey"/>,
    /// then <paramref name="apply"/> lays it on. A snapshot that fails to
    /// apply comes back as damaged.</summary>
    public async Task<ReportShareLoad> OpenAsync(
        string id, string kind, Action<ReportSnapshot> apply, CancellationToken ct = default, string? routeKey = null, ExternalReportView? external = null)
    {
        // The page's venue time is taken before loading, so the shared time can be laid on, or
        // cleared on failure, against that same page.
        var page = VenueTime.Page;
        // An external view's load is used as it stands, skipping LoadAsync and its checks.
        var r = external?.Load ?? await LoadAsync(id, ct);
        var s = r.Snapshot;
        if (s is null)
            return r with { Error = r.Error ?? "The shared report is damaged or incomplete." };
        // The kind is compared exactly, but the route key ignores case. A null routeKey skips the
        // route check.
        if (s.Report != kind)
            return r with { Snapshot = null, Error = WrongReport };
        if (routeKey is not null && !string.Equals(s.RouteKey, routeKey, StringComparison.OrdinalIgnoreCase))
            return r with { Snapshot = null, Error = WrongReport };

        // The shared venue time is set before apply, because apply may read it. If apply throws,
        // it is cleared again so the page doesn't keep a time from a snapshot it never showed.
        VenueTime.UseShared(s.VenueTime, page);
        try { apply(s); }
        catch (Exception)
        {
            VenueTime.UseShared(null, page);
            return r with { Snapshot = null, Error = "The shared report is damaged or incomplete." };
        }
        return r;
    }

    // A password link, read before any password is asked.
    public async Task<ReportLinkAnswer<ReportLinkPeek>> PeekLinkAsync(string token, CancellationToken ct = default)
    {
        var r = await _dir.PeekReportLinkAsync(token, ct);
        return r.Ok ? new(r.Value, null) : Answer<ReportLinkPeek, ReportLinkPeek>(r);
    }

    // Opens a password link with its password; an empty password is refused
    // here rather than sent.
    public async Task<ReportLinkAnswer<ReportLinkOpened>> UnlockLinkAsync(string token, string password, CancellationToken ct = default)
    {
        // Whitespace-only counts as empty. It is refused here so it never reaches the Directory or
        // uses up a try.
        if (string.IsNullOrWhiteSpace(password))
            return new(null, EnterPassword);
        var r = await _dir.OpenReportLinkAsync(token, password, ct);
        return r.Ok ? new(r.Value, null) : Answer<ReportLinkOpened, ReportLinkOpened>(r);
    }

    // Reads a password link's content and decodes it, refusing a report of
    // another kind when one is asked for.
    public async Task<ReportLinkAnswer<ReportShareLoad>> ReadLinkAsync(
        string token, string pass, string? sharedBy, DateTimeOffset? expiresUtc, string? kind = null, CancellationToken ct = default)
    {
        var r = await _dir.GetReportLinkContentAsync(token, pass, ct);
        if (!r.Ok) return Answer<ReportShareLoad, byte[]>(r);
        var decoded = await ReportSnapshotCodec.DecodeAsync(r.Value, ct);
        if (decoded.Snapshot is not { } s)
            return new(null, decoded.Error ?? "The shared report is damaged or incomplete.");
        // A report of another kind is shown as damaged here, not as WrongReport.
        if (kind is not null && s.Report != kind)
            return new(null, "The shared report is damaged or incomplete.");
        return new(new(s, null, sharedBy, expiresUtc), null);
    }

    /// <summary>A password link's failed call, said as what went wrong and
    /// what to do next. <see cref="ReportLinkAnswer{T}.Gone"/> marks a link
    /// that no longer opens; <see cref="ReportLinkAnswer{T}.AskAgain"/> one
    /// whose password must be entered again.</summary>
    private static ReportLinkAnswer<TOut> Answer<TOut, TIn>(ReportLinkCall<TIn> r) => new(default, r.Status switch
    {
        ReportLinkStatus.Gone => LinkGone,
        ReportLinkStatus.WrongPassword => r.LockedUntilUtc is not null
            ? LockedUntil(r.LockedUntilUtc)
            : WrongPassword(r.TriesLeft ?? 0),
        ReportLinkStatus.Locked => LockedUntil(r.LockedUntilUtc),
        ReportLinkStatus.PassRefused => EnterAgain,
        ReportLinkStatus.NoPassword => EnterPassword,
        ReportLinkStatus.TooMany => TooManyTries,
        _ => LinkUnreachable,
    })
    {
        // CanRetry covers only rate limiting and an unreachable Directory. Gone and lock answers
        // would come back the same if retried.
        Gone = r.Status == ReportLinkStatus.Gone,
        AskAgain = r.Status == ReportLinkStatus.PassRefused,
        CanRetry = r.Status is ReportLinkStatus.TooMany or ReportLinkStatus.Unreachable,
        // Only a wrong password or a lock carries the lock's time.
        LockedUntilUtc = r.Status is ReportLinkStatus.WrongPassword or ReportLinkStatus.Locked
            ? r.LockedUntilUtc : null,
    };

    public const string Unavailable  = "Shared reports aren't available in this version of the app.";
    public const string WrongReport  = "This link opens a different report.";
    public const string Gone         = "This shared report is no longer available — it has expired or was revoked. Ask whoever shared it for a new link.";
    public const string NoAccess     = "Your account can't open this shared report: it needs the Reports module and access to every store in it. Ask whoever shared it, or your administrator.";
    public const string SignInNeeded = "Sign in to open this shared report.";
    public const string LocalMode    = "Shared reports open in the cloud app, not on the venue network — open this link at waiter.venue-pos.example.";
    // The link's report is one this build has no page for.
    public const string UnknownReport = "This link opens a report this version of the app doesn't know — reload to update.";
    public const string Unreachable  = "Couldn't reach the Directory — check the connection and try again.";

    public const string SwitchedOff  = "Sharing is switched off.";
    public const string UploadGone   = "Sharing is switched off, or the upload took too long — create the link again.";
    public const string CantShare    = "Your Directory account can't share this report: it needs the Reports module and access to every store in it.";
    public const string SignInToShare = "Your two-step sign-in doesn't survive a page refresh. Sign out and in again, then generate the report and share it.";
    public const string ListForbidden = "Your Directory account can't use shared reports.";

    // The owner's side of password links.
    public const string PasswordLinksOff = "Password links are switched off.";
    public const string PasswordShownOnce = "The password is shown only now. Lost it? Use New link + password in Shared reports — the old link stops working.";
    public const string NewLinkWarning = "The current link and password stop working at once.";

    /// <summary>Shown in place of a viewer's name when the report was opened
    /// with a link and password.</summary>
    public const string AnonymousViewer = "Anonymous (link and password)";

    /// <summary>
    /// One try is "try" and any other count, 0 included, is "tries".
    /// </summary>
    public static string WrongPassword(int triesLeft)
        => $"That password isn't right ({triesLeft} {(triesLeft == 1 ? "try" : "tries")} left).";
    /// <summary>
    /// The lock time is shown in the local time zone of wherever this runs, as hours and minutes
    /// only.
    /// </summary>
    public static string LockedUntil(DateTimeOffset? until)
        => until is { } t
            ? $"Too many wrong passwords — try again after {t.ToLocalTime():HH:mm}."
            : "Too many wrong passwords — try again later.";

    public const string LinkGone     = "This link is no longer available: it expired, was revoked or replaced. Ask whoever sent it for a new one.";
    public const string EnterPassword = "Enter the password.";
    public const string EnterAgain   = "Enter the password again to open the report.";
    public const string TooManyTries = "Too many tries from this connection — wait a minute and try again.";
    public const string LinkUnreachable = "Couldn't open the link — check the connection and try again.";

    /// <summary>The origin shared links open on in production.</summary>
    public const string ProductionOrigin = "https://waiter.venue-pos.example";

    /// <summary>The origin shared links open on from the dashboard.</summary>
    public const string DashboardOrigin = "https://dashboard.venue-pos.example";

    /// <summary>The origin shared links open on in development.</summary>
    public const string DevOrigin = "https://waiter-dev.venue-pos.example";

    /// <summary>
    /// The origin is chosen from the current host: the dev host wins over the dashboard, and
    /// production is the default.
    /// </summary>
    public static string LinkFor(string id) => LinkFor(id, DevHost.IsActive, ModuleHost.Current == ModuleHost.Dashboard);

    public static string LinkFor(string id, bool dev, bool dashboard = false)
        => $"{Origin(dev, dashboard)}/reports/shared/{id}";

    public static string LinkForToken(string token) => LinkForToken(token, DevHost.IsActive, ModuleHost.Current == ModuleHost.Dashboard);

    public static string LinkForToken(string token, bool dev, bool dashboard = false)
        => $"{Origin(dev, dashboard)}/s/{token}";

    private static string Origin(bool dev, bool dashboard)
        => dev ? DevOrigin : dashboard ? DashboardOrigin : ProductionOrigin;

    /// <summary>Where the settings page goes back to, from its ?return= —
    /// reports/&lt;target&gt; — or null when the value is refused.</summary>
    public static string? ReturnPath(string? ret)
        => ret is null || !Return.IsMatch(ret) ? null : $"reports/{ret}";

    /// <summary>Sign-in that returns to the shared report afterwards.</summary>
    public static string SignInPath(string id) => $"signin?return=shared/{id}";

    // The snapshot's store names as one line, or null when it has none.
    public static string? StoresLine(ReportSnapshot s)
    {
        // Names are trimmed, and blank or null names are dropped before counting, so a single
        // named store among blank ones still reads as "Store: …".
        var names = s.Stores.Select(x => x.Name?.Trim()).Where(n => !string.IsNullOrEmpty(n)).ToList();
        return names.Count switch { 0 => null, 1 => $"Store: {names[0]}", _ => $"Stores: {string.Join(", ", names)}" };
    }
}
