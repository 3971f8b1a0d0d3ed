/*
 * Runs the tablet start page: after loading any saved tablet pairing, it hands off to till
 * pairing, restores a saved pairing, pairs over the internet from a link in the address fragment,
 * or searches the local network and pairs with a six-digit code. A pairing that succeeds, and a
 * saved pairing that is restored, go through StartAsync, which navigates to pos/restaurant when
 * the start succeeds. A failed start on a paired, non-refused tablet arms a one-shot retry timer,
 * plus a one-second tick that redraws the countdown. BuildRenderTree reads the shared fields to
 * pick one panel, while the disposed flag and the cancellation sources stop late results and timer
 * callbacks from changing the page.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Tablet;

/// <summary>Tablet: pair once here, then open /pos/restaurant and sign in with a PIN.</summary>
[Route("/tablet")]
[Layout(typeof(LoginLayout))]
public class TabletStart : ComponentBase, IDisposable
{
    /// <summary>
    /// Three version parts are shown under the logo; "?" when the assembly carries no version.
    /// </summary>
    static readonly string Version = typeof(TabletStart).Assembly.GetName().Version?.ToString(3) ?? "?";

    /// <summary>
    /// Shared by the refused and the retrying panels, which both offer the same switch when
    /// StartMode.CanChoose is true.
    /// </summary>
    const string OverInternetLabel = "Back Office and Reports over the internet…";

    [Inject] DirectorySession DirSession { get; set; } = default!;

    [Inject] WaiterSession Session { get; set; } = default!;

    [Inject] IAppStartMode StartMode { get; set; } = default!;

    [Inject] ITillShell Till { get; set; } = default!;

    [Inject] ISnackbar Snackbar { get; set; } = default!;

    [Inject] LocalHostMode Local { get; set; } = default!;

    [Inject] IDialogService DialogService { get; set; } = default!;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] JalsaLixApi Api { get; set; } = default!;
    [Inject] ITabletShell Tablet { get; set; } = default!;

    /// <summary>
    /// Stays false until LoadAsync has returned and no hand-off to the till page happened; until
    /// then BuildRenderTree shows only a spinner.
    /// </summary>
    bool _ready;
    string _address = null;
    string _code = null;
    string _error = null;
    /// <summary>
    /// The services from the last completed search. Target takes the single entry when there is
    /// exactly one, and otherwise uses _selected.
    /// </summary>
    List<FoundService> _found = [];
    /// <summary>
    /// True while a code or link pairing call runs. It disables buttons, labels the Pair button
    /// "Pairing…" and makes UseAccount and PairFromLinkAsync return at once.
    /// </summary>
    bool _pairing;
    /// <summary>A start is running.</summary>
    bool _starting;
    bool _searching;
    /// <summary>
    /// Typing the venue address instead of choosing a found service. SearchAsync recomputes it
    /// after every search, and it is always false on the local host.
    /// </summary>
    bool _manual;
    string _selected = null;
    /// <summary>
    /// The newest search's token source. An older search compares its own source with this one
    /// before clearing _searching.
    /// </summary>
    CancellationTokenSource _searchCts = null;
    // A start failed: retry on its own after a delay that grows while it keeps failing.
    Timer _retry = null;
    // Once a second while waiting, so the page says when the next attempt is.
    Timer _tick = null;
    /// <summary>
    /// When the armed retry fires. It is null when no retry is armed, which stops the tick from
    /// redrawing and makes RetryText fall back to its generic text.
    /// </summary>
    DateTime? _nextTryUtc = null;
    DateTime? _failingSinceUtc = null; // when restoring has been failing, so the wait only grows while it still fails
    /// <summary>
    /// Failed starts since the page was created or since PairAgainAsync reset it. RetryText shows
    /// the count.
    /// </summary>
    int _attempts = 0;
    /// <summary>
    /// Set by Dispose. Every method checks it after an await, and the timer callbacks check it
    /// before touching the page.
    /// </summary>
    bool _disposed;
    // The version note already shown, so later starts do not show it again.
    static string _versionToasted = null;

    // Pairing over the internet from a link (cloud-hosted page only).
    PairingLink _link;
    /// <summary>
    /// The answer from the last link look-up; null while checking, after a failure, and after a
    /// successful pairing.
    /// </summary>
    PairingRoute _linkRoute;
    string _linkError;
    /// <summary>
    /// The link flow has ended. No Pair or Try again button is rendered, the error shows as an
    /// error rather than a warning, and PairFromLinkAsync returns.
    /// </summary>
    bool _linkFinal;
    /// <summary>
    /// Set when pairing with the link begins and never cleared on this page, so neither a second
    /// tap nor a new look-up can reuse the code.
    /// </summary>
    bool _linkSent;
    bool _linkChecking;
    /// <summary>
    /// Token source of the running link look-up; a newer look-up or Dispose cancels it.
    /// </summary>
    CancellationTokenSource _linkCts;
    /// <summary>
    /// A message shown above the cloud panel. EndLink sets it when there is no parsed link for
    /// RenderLink to show the message in.
    /// </summary>
    string _cloudNote;
    /// <summary>
    /// Computed once in StartInCloudAsync. While it is true, StartAsync does nothing and the panels
    /// only offer a way back to the account.
    /// </summary>
    bool _accountInTab;

    /// <summary>True once the code has six digits: the Pair button waits for that.</summary>
    private bool CodeComplete
    {
        get
        {
            // Trimming lets pasted spaces pass, so " 123456 " counts as complete while "12345a"
            // does not; a null code yields a null length, which is not 6, so the result is false.
            string c = _code?.Trim();
            return c?.Length == 6 && c.All(char.IsAsciiDigit);
        }
    }

    /// <summary>The venue and how to reach it: picked from the list, or typed.</summary>
    string Target => _manual ? TillServiceAddress.Normalize(_address) : _found.Count == 1 ? _found[0].BaseUrl : _selected;

    /// <summary>The moment restoring on its own is tried next, counted down to the second.</summary>
    string RetryText
    {
        get
        {
            // StopRetry clears both fields, so the text stays generic between a stopped retry and
            // the next one being armed.
            if (_nextTryUtc is not { } next || _retry is null)
            {
                return "Retrying automatically…";
            }

            // Rounding up and the floor of 1 keep the countdown from showing 0 or a negative
            // number when the tick redraws just as the timer is due: 4.2 s left shows "5 s", and
            // -0.3 s shows "1 s".
            int left = Math.Max(1, (int)Math.Ceiling((next - DateTime.UtcNow).TotalSeconds));
            return $"Retrying automatically - attempt {_attempts}, next try in {left} s";
        }
    }

    /// <summary>
    /// Order matters here: the saved state must be loaded before any branch, the till hand-off
    /// comes before _ready is set, and the cloud flow is checked before the local refused and
    /// restore cases.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The result says whether a pairing was saved before this load; Tablet's other properties
        // (CanPair, IsPaired, Refused) are read after it.
        bool savedBefore = await Tablet.LoadAsync();
        // Nothing saved yet and this device can pair as a till: the till pairing comes first.
        if (!savedBefore && Tablet.CanPair && Till.CanPair)
        {
            // Replacing the history entry keeps Back from returning here. _ready stays false, so
            // the page only shows its spinner until it goes.
            Nav.NavigateTo("till", replace: true);
            return;
        }

        // From here on BuildRenderTree chooses a real panel instead of the spinner.
        _ready = true;
        // Neither tablet nor venue pairing: nothing to show here.
        if (!Tablet.CanPair && !Tablet.InternetOnly)
        {
            return;
        }

        // The cloud-hosted page never searches the network; it only restores a pairing or reads a
        // link.
        if (Tablet.InternetOnly)
        {
            await StartInCloudAsync(savedBefore);
            return;
        }

        if (savedBefore && Tablet.Refused)
        {
            // The server refused this build. Retrying finds the same answer, so this device waits for the user
            // instead (Pair again or Try again).
            return;
        }

        // A saved, non-refused pairing is restored at once. On failure StartAsync arms the retry,
        // and the page shows the retrying panel.
        if (savedBefore)
        {
            await StartAsync();
        }
        else
        {
            // Only the local host pre-fills the code from a #…&c=… fragment; the user still has to
            // choose or confirm the service and tap Pair.
            if (Local.IsActive)
            {
                // LinkCode returns null when there is no fragment or no valid six-digit c= part,
                // and then the field stays empty.
                string linked = LinkCode(Nav.Uri);
                if (linked is not null)
                {
                    _code = linked;
                }
            }

            // First pairing: look for the venue service on this network.
            _ = SearchAsync();
        }
    }

    /// <summary>The hosted (cloud) tablet page: restores the saved pairing, or reads a pairing link from the
    /// address and asks the venue's internet address whether it answers before offering to pair.</summary>
    private async Task StartInCloudAsync(bool paired)
    {
        // The index of '#' splits the address; everything after it is the pairing link.
        int frag = Nav.Uri.IndexOf('#');
        // A link needs at least one character after '#'. A bare trailing '#' counts as no link,
        // but it is still stripped below.
        bool linked = frag >= 0 && frag < Nav.Uri.Length - 1;
        // TryParseFragment yields null for a fragment that cannot be read, and the flow later ends
        // with the "does not work" message.
        PairingLink link = linked ? PairingLink.TryParseFragment(Nav.Uri[(frag + 1)..]) : null;

        // The link is read once: a reload or a shared address must not act on it again.
        if (frag >= 0)
        {
            // Navigating to "tablet" drops the fragment from the address, and replace keeps the
            // address with the link out of the history.
            Nav.NavigateTo("tablet", replace: true);
        }

        // This tab may already be signed in with an account: then the tablet pairing must not overtake it.
        _accountInTab = !string.IsNullOrEmpty(DirSession.UserName)
            || (Session.Current is not null && !Session.IsTablet);

        // Also returns when a link was given to an already paired device: that device has nothing
        // to do with the link while the account is in the tab.
        if (_accountInTab)
        {
            // The note matters only when the link would have been used, that is, when the device
            // is not paired yet.
            if (linked && !paired)
            {
                _cloudNote = "Sign out first, then tap the pairing link again.";
            }

            return;
        }

        // A paired device ignores any link, and the toast stays 15 seconds so the user sees why
        // the link did nothing.
        if (paired)
        {
            if (linked)
            {
                Snackbar.Add(PairingLinkInbox.AlreadyPairedText(Tablet.Title),
                    Severity.Warning, o => o.VisibleStateDuration = 15000);
            }

            // A build the server refused is not started again on its own.
            if (!Tablet.Refused)
            {
                await StartAsync();
            }

            return;
        }

        // No link and no pairing: the cloud panel shows the general explanation and the account
        // button.
        if (!linked)
        {
            return;
        }

        // EndLink runs with _link still null, so the message goes to _cloudNote, which
        // RenderCloudContent shows because no link is rendered.
        if (link is null)
        {
            EndLink("This pairing link does not work: it is incomplete or was changed on the way. Ask for a new link: "
                + "Back Office > POS Terminals > Pair a device.");
            return;
        }

        // _link is set before the expiry and route checks so that EndLink's message appears inside
        // RenderLink, not as a note.
        _link = link;
        if (link.ExpiredLocally(DateTimeOffset.UtcNow))
        {
            EndLink(ExpiredText(link));
            return;
        }

        // A link without an internet address cannot be used by the cloud page, which can only pair
        // over the internet.
        if (link.InternetBase is null)
        {
            EndLink("This link pairs on the venue Wi-Fi only: the tablet works on the venue network only. Open the "
                + "link on the venue's Wi-Fi and choose Open in this browser, or ask a manager to set the tablet's Web "
                + "access to Also over the internet (Back Office > POS Terminals > the tablet) and make a new link.");
            return;
        }

        // The look-up shows who answers before any pairing, so the user sees the service's name
        // and the risk warning before tapping Pair.
        await LookUpLinkAsync();
    }

    /// <summary>Asks the venue's internet address whether it answers, showing who answers. Cancels any earlier
    /// look-up first.</summary>
    private async Task LookUpLinkAsync()
    {
        // The link is captured so that, after the await, a result can be discarded when _link has
        // changed in the meantime.
        PairingLink link = _link;
        // After a pairing was sent the route must not be looked up again, because the code has
        // been used.
        if (link is null || _linkSent)
        {
            return;
        }

        // Cancelling the earlier source makes the earlier call see a cancelled token after its
        // await and return without writing any state.
        _linkCts?.Cancel();
        CancellationTokenSource cts = _linkCts = new();
        _linkRoute = null;
        _linkError = null;
        _linkChecking = true;
        // Renders the "Checking…" line and hides the buttons while the request runs.
        StateHasChanged();
        (PairingRoute route, string refused) = (null, null);
        // Any exception becomes the reason text, so a network failure ends in a Try again button
        // instead of an unhandled error.
        try
        {
            (route, refused) = await PairingLink.InternetRouteAsync(Api, link, cts.Token);
        }
        catch (Exception ex)
        {
            (route, refused) = (null, ex.Message);
        }

        // This drops results that are stale because the page is gone, a newer look-up replaced
        // this one, or the link changed. _linkChecking is left for the newer call to clear.
        if (_disposed || cts.IsCancellationRequested || !ReferenceEquals(_link, link))
        {
            return;
        }

        _linkChecking = false;
        _linkRoute = route;
        // With no route, the service's refusal is shown, or else a default message; with a route,
        // the error is cleared.
        _linkError = route is null ? refused ?? "The venue's internet address does not answer." : null;
        StateHasChanged();
    }

    /// <summary>Ends the link flow with a message: this device is done with this link and waits for a new one.</summary>
    private void EndLink(string why)
    {
        // Clearing _linkChecking and setting _linkFinal hides both Pair and Try again, and Not now
        // becomes Close.
        _linkChecking = false;
        _linkFinal = true;
        _linkError = why;
        // RenderCloudContent shows RenderLink only when _link is set, so without a link the reason
        // has to go to the note.
        if (_link is null)
        {
            _cloudNote = why;
        }

        StateHasChanged();
    }

    /// <summary>Pairs this tablet with the service its link named, over the service's internet address. After a
    /// successful pairing the tablet starts; a failure ends the link with the reason.</summary>
    private async Task PairFromLinkAsync()
    {
        PairingLink link = _link;
        PairingRoute route = _linkRoute;
        // The route must come from a finished look-up; the remaining flags stop double taps, reuse
        // of a spent code, and pairing over a signed-in account.
        if (link is null || route is null || _pairing || _linkSent || _linkFinal || _accountInTab)
        {
            return;
        }

        // Checked again at tap time, because the link may have expired while the page sat with the
        // route shown.
        if (link.ExpiredLocally(DateTimeOffset.UtcNow))
        {
            EndLink(ExpiredText(link));
            return;
        }

        _pairing = true;
        _linkSent = true; // one code, one tap: a second pairing with the same link would only be refused
        _linkError = null;
        try
        {
            string refused;
            try
            {
                // The call returns null on success and a reason otherwise; an exception is treated
                // as a reason.
                refused = await Tablet.PairOverInternetAsync(route, link.Code);
            }
            catch (Exception ex)
            {
                refused = ex.Message;
            }

            if (_disposed)
            {
                return;
            }

            if (refused is not null)
            {
                // An "Invalid or expired pairing code…" reply maps to a fixed message. A reply
                // that already mentions a new link is shown as it is. Any other reply, such as
                // "Timeout.", becomes "Timeout. Ask for a new link.", and TrimEnd avoids a double
                // full stop.
                EndLink(refused.StartsWith("Invalid or expired pairing code", StringComparison.OrdinalIgnoreCase)
                    ? "This link's code was used already or has expired. Ask for a new link."
                    : refused.Contains("new link", StringComparison.OrdinalIgnoreCase)
                        ? refused
                        : refused.TrimEnd('.') + ". Ask for a new link.");
                return;
            }

            _link = null; // paired: the link is the saved pairing now, not a pending offer
            _linkRoute = null;
        }
        finally
        {
            // The finally runs before StartAsync, so _pairing is already false while the tablet
            // starts, and it also runs on the refused and disposed returns.
            _pairing = false;
        }

        // Only a successful pairing reaches this line; the start's own failures go through the
        // retry path.
        await StartAsync();
    }

    /// <summary>
    /// Gives, for example, "This link expired at 14:05. Ask for a new link.", or leaves out the
    /// time when ValidUntil returns null.
    /// </summary>
    private static string ExpiredText(PairingLink link)
    {
        string until = ValidUntil(link);
        return $"This link expired{(until is null ? "" : " at " + until)}. Ask for a new link.";
    }

    /// <summary>The name the service gives for itself, or a generic one.</summary>
    private static string SaysName(PairingRoute route) =>
        string.IsNullOrWhiteSpace(route.Hello.company_name) ? "an JalsaLix service" : route.Hello.company_name.Trim();

    /// <summary>The warning shown before pairing over the internet: the browser keeps the tablet's key.</summary>
    private static string RiskText(PairingRoute route) =>
        $"This browser keeps the tablet's key: whoever uses it can open {SaysName(route)}'s POS board from anywhere "
        + "(each sale still needs a staff PIN). Unpair in Back Office stops it. Keep using this browser (Safari / "
        + "Chrome) for the tablet.";

    /// <summary>
    /// Formats the expiry as a local hour and minute for messages and the code line; null means no
    /// time is shown.
    /// </summary>
    private static string ValidUntil(PairingLink link)
    {
        // A value of zero or less means the link carries no expiry, and then no time is shown.
        if (link.ExpiresUnix <= 0)
        {
            return null;
        }

        try
        {
            // FromUnixTimeSeconds throws ArgumentOutOfRangeException for seconds outside the range
            // DateTimeOffset can hold; the catch turns that into no time.
            return DateTimeOffset.FromUnixTimeSeconds(link.ExpiresUnix).ToLocalTime().ToString("HH:mm");
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>
    /// Stops the retry first, so a timed start cannot run and navigate away while the confirmation
    /// dialog is open.
    /// </summary>
    private async Task ForgetLocallyAsync()
    {
        StopRetry();
        bool? yes = await PosDialogs.ConfirmAsync(DialogService, null, "Forget on this browser",
            $"Forget {Tablet.Title} on this browser? Back Office still lists it as paired: unpair it there.",
            "Forget", null, "Cancel");
        if (_disposed)
        {
            return;
        }

        // When the user cancels, the retry is re-armed only in the state StartAsync would have
        // armed it: paired and not refused.
        if (yes != true)
        {
            if (Tablet.IsPaired && !Tablet.Refused)
            {
                ArmRetry();
            }

            return;
        }

        await Tablet.ForgetLocallyAsync();
        // The full reload clears this page's state and any in-memory session before the sign-in
        // page opens.
        Nav.NavigateTo("signin", forceLoad: true);
    }

    /// <summary>Returns to the account's sites. The pairing is untouched. Used when an account is signed in in this
    /// tab.</summary>
    private void BackToAccount()
    {
        Nav.NavigateTo("sites", forceLoad: false, replace: false);
    }

    /// <summary>The six-digit code from a #host=&c= pairing link (for example the tablet-offer toast), or null.</summary>
    internal static string LinkCode(string uri)
    {
        // For example, "…#host=h&c=123456" yields "123456". A part "c=12345" is skipped, the first
        // valid c= part wins, and an address without '#' yields null.
        int frag = uri.IndexOf('#');
        if (frag < 0)
        {
            return null;
        }

        foreach (string part in uri[(frag + 1)..].Split('&'))
        {
            if (!part.StartsWith("c=", StringComparison.Ordinal))
            {
                continue;
            }

            string code = part[2..];
            if (code.Length == 6 && code.All(char.IsAsciiDigit))
            {
                return code;
            }
        }

        return null;
    }

    private async Task SearchAsync()
    {
        // Cancelling the previous search makes its result be ignored, so only the newest search
        // fills the list.
        _searchCts?.Cancel();
        CancellationTokenSource cts = _searchCts = new();
        _searching = true;
        _error = null;
        // Renders the busy line in place of the service choice, and the Pair button stays disabled
        // while _searching is set.
        StateHasChanged();
        try
        {
            IReadOnlyList<FoundService> found = await Tablet.FindServicesAsync(cts.Token);
            // Checked after the await because the search may have been replaced, or the page
            // disposed, while it ran.
            if (cts.IsCancellationRequested || _disposed)
            {
                return;
            }

            _found = found.ToList();
            // The first found service is pre-selected, so with several services the radio group
            // starts with one chosen; with none found, it is null.
            _selected = _found.FirstOrDefault()?.BaseUrl;
            // Off the local host, the address field opens when nothing was found, or stays open
            // when the user was already typing an address; on the local host, manual entry never
            // opens.
            _manual = !Local.IsActive && (_found.Count == 0 || (_manual && !string.IsNullOrWhiteSpace(_address)));
        }
        catch (OperationCanceledException)
        {
            // A cancelled search leaves the screen to the search that replaced it; the finally
            // still runs, but it does not clear the newer search's flag.
            return;
        }
        catch (Exception ex)
        {
            _error = "Could not search the network: " + ex.Message;
            _manual = !Local.IsActive;
        }
        finally
        {
            // Only the newest search clears the busy flag; an older one finishing late would
            // otherwise hide the spinner of the running one.
            if (_searchCts == cts)
            {
                _searching = false;
            }
        }

        // Redraws with the new list or the error, unless the page is already gone.
        if (!_disposed)
        {
            StateHasChanged();
        }
    }

    // Venue tablet: claim the device with the 6-digit code from Back Office > "Pair a tablet".
    private async Task PairAsync()
    {
        // The Pair button is disabled while Target is null, so this return only guards a click
        // that arrives after the state changed.
        if (Target is not { } target)
        {
            return;
        }

        _pairing = true;
        _error = null;
        try
        {
            // The button requires CodeComplete, so _code holds the six digits here. A null result
            // means paired, and any text is the refusal shown under the field.
            _error = await Tablet.PairAsync(target, _code.Trim());
            if (_error is null)
            {
                await StartAsync();
            }
        }
        finally
        {
            // Reset after StartAsync returns, so a pairing followed by a failed start leaves the
            // form enabled again.
            _pairing = false;
        }
    }

    /// <param name="manual">The user's own attempt (a button); the reconnect timer passes false.</param>
    private async Task StartAsync(bool manual = false)
    {
        // An account is signed in in this tab: the tablet must not overtake it.
        if (_accountInTab)
        {
            return;
        }

        // Stopping any armed timer first keeps a manual attempt and a timed attempt from running
        // at the same time.
        StopRetry();
        _starting = true;
        _error = null;
        // Renders the starting panel, whose branch in BuildRenderTree comes before every paired
        // state.
        StateHasChanged();
        string error;
        try
        {
            // The argument says whether the user pressed a button; the reconnect timer calls with
            // the default, false.
            error = await Tablet.StartAsync(manual);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        finally
        {
            // Cleared before the result is handled, so the next render shows either the navigation
            // or the failure panel.
            _starting = false;
        }

        // A success clears the failing-since time, so a later failure starts its back-off from
        // zero.
        if (error is null)
        {
            _failingSinceUtc = null;
            // Said once: a note already shown is not shown again.
            if (Tablet.VersionNote is { } versionNote && versionNote != _versionToasted)
            {
                _versionToasted = versionNote;
                Snackbar.Add(versionNote, Severity.Warning, o => o.VisibleStateDuration = 15000);
            }

            // Replace keeps Back from returning to this start page from the POS board.
            Nav.NavigateTo("pos/restaurant", replace: true);
            return;
        }

        _error = error;
        _failingSinceUtc ??= DateTime.UtcNow; // first failure in this round: a fresh start waits from here
        // Counts every failure, including refused ones, for the countdown line.
        _attempts++;
        if (Tablet.IsPaired && !Tablet.Refused)
        {
            // A service that refused this build is not retried: it would only be refused again.
            ArmRetry();
        }

        // A failure redraws the refused or retrying panel with the new error and countdown.
        if (!_disposed)
        {
            StateHasChanged();
        }
    }

    /// <summary>Retries starting in the background after a delay that grows while it keeps failing, so a service that
    /// is still starting up is not hammered.</summary>
    private void ArmRetry()
    {
        // Disposing the earlier timer keeps two retries from being pending at once.
        _retry?.Dispose();
        // Elapsed failing time feeds the back-off; for example, a start failing since 90 s ago
        // asks RetryDelay for the wait at 90 s. When _failingSinceUtc is null, as after a
        // cancelled dialog with no earlier failure, the elapsed time is zero.
        TimeSpan wait = TabletReconnect.RetryDelay(DateTime.UtcNow - (_failingSinceUtc ?? DateTime.UtcNow), Random.Shared);
        _nextTryUtc = DateTime.UtcNow.Add(wait);
        // A one-shot timer, with an infinite period. Its callback runs off the renderer, so
        // InvokeAsync brings StartAsync back onto the component's dispatcher, and the empty catch
        // keeps a failure from escaping on the timer thread.
        _retry = new Timer(async _ =>
        {
            try
            {
                if (!_disposed)
                {
                    await InvokeAsync(() => StartAsync());
                }
            }
            catch
            {
            }
        }, null, wait, Timeout.InfiniteTimeSpan);
        // Created once and left running until Dispose; while no retry is armed, the null
        // _nextTryUtc makes it do nothing.
        _tick ??= new Timer(_ =>
        {
            try
            {
                if (!_disposed && _nextTryUtc is not null)
                {
                    _ = InvokeAsync(StateHasChanged);
                }
            }
            catch
            {
            }
        }, null, 1000, 1000);
    }

    private void StopRetry()
    {
        // The tick timer is left running; with _nextTryUtc null it no longer redraws, and
        // RetryText shows its generic text.
        _retry?.Dispose();
        _retry = null;
        _nextTryUtc = null;
    }

    private async Task PairAgainAsync()
    {
        // This is offered on the refused panel, where no retry is armed, so cancelling returns
        // without arming one.
        StopRetry();
        bool? yes = await PosDialogs.ConfirmAsync(DialogService, null, "Pair again",
            Tablet.InternetOnly
                ? "Forget this tablet's pairing? You will need a new link from Back Office > POS Terminals > Pair a device."
                : "Forget this tablet's pairing? You will need a new code from Back Office > POS Terminals.",
            "Forget pairing", null, "Cancel");
        if (yes != true)
        {
            return;
        }

        // Offered only to a tablet the service refuses, which forgets without a manager PIN.
        string refused = await Tablet.ForgetAsync("");
        // The forget call is awaited first, so a page disposed meanwhile is left alone.
        if (_disposed)
        {
            return;
        }

        // Once the pairing is gone, a device that can pair as a till goes to the till page, as on
        // a first start.
        if (refused is null && !Tablet.IsPaired && Till.CanPair)
        {
            Nav.NavigateTo("till", replace: true);
            return;
        }

        // Shows any refusal, empties the code and restarts the attempt count, so the pairing form
        // starts fresh.
        _error = refused;
        _code = null;
        _attempts = 0;
        if (!Tablet.InternetOnly)
        {
            _ = SearchAsync();
        }
    }

    /// <summary>No pairing or no service: sign in to a service with an account instead (pairing keeps waiting).</summary>
    private void UseAccount()
    {
        // Also blocks the Not now and Close buttons of the link panel while a link pairing is in
        // progress.
        if (_pairing)
        {
            return; // the pairing is already running: its result is what should be on the screen
        }

        // Stops a pending timed start, which would otherwise navigate to the POS board over the
        // sign-in page.
        StopRetry();
        // The cloud signs in with a full reload; on this host signing in with an account goes to the local sign-in.
        if (Tablet.InternetOnly)
        {
            Nav.NavigateTo("signin", forceLoad: true);
            return;
        }

        // The local host has its own login page; other non-cloud hosts go to signin without a
        // reload.
        Nav.NavigateTo(Local.IsActive ? "login" : "signin", forceLoad: false);
    }

    /// <summary>Switches the app to Back Office and Reports over the internet; if that does not happen, the retrying
    /// goes on.</summary>
    private async Task UseOverInternetAsync()
    {
        // No timed start may run while the mode switch and its dialogs are in progress.
        StopRetry();
        // A null result means the switch happened or was declined without error; any text is shown
        // in the page's alert.
        string error = await StartModeSwitch.ToWebAsync(StartMode, Till, Session, DialogService, Tablet);
        if (_disposed)
        {
            return;
        }

        if (error is not null)
        {
            _error = error;
        }

        // If the page is still here, the tablet keeps trying to restore, just as it did before the
        // switch was tried.
        if (Tablet.IsPaired && !Tablet.Refused)
        {
            ArmRetry();
        }

        // Shows the error, or the new countdown, after the switch attempt.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Set first, so timer callbacks and awaits that finish during disposal see it and do
        // nothing.
        _disposed = true;
        _retry?.Dispose();
        _tick?.Dispose();
        // Cancelling makes a running search or link look-up drop its result instead of writing to
        // the disposed page.
        _searchCts?.Cancel();
        _linkCts?.Cancel();
    }

    /// <summary>
    /// The branches are checked in order and exactly one panel is drawn. Loading comes first, then
    /// the cannot-pair case, then a running start (so its spinner hides every paired state), then
    /// the unpaired cloud panel, the account-in-tab case, refused, retrying, and finally the local
    /// pairing form.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, "JalsaLix tablet")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-column align-center mt-8 px-4");
        builder.AddAttribute(4, "style", "gap:16px;");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-column align-center");
        builder.AddAttribute(7, "style", "gap:4px;");
        builder.AddMarkupContent(8, "<img src=\"_content/JalsaLix.Waiter.Shared/jalsalix_logo.png\" alt=\"JalsaLix\" "
            + "style=\"width:280px; max-width:80%; height:auto;\">");
        Text(builder, 9, Typo.subtitle2, b =>
        {
            b.AddContent(0, "Tablet · v");
            b.AddContent(1, Version);
        }, style: "opacity:.7;");
        builder.CloseElement();

        // The version note is shown on every panel, unlike the toast, which is shown once.
        if (Tablet.VersionNote is { } versionNote)
        {
            Alert(builder, 10, Severity.Warning, versionNote, dense: true, style: "max-width:520px;");
        }

        if (!_ready)
        {
            Spinner(builder, 11);
        }
        else if (!Tablet.CanPair && !Tablet.InternetOnly)
        {
            RenderCannotPair(builder, 12);
        }
        else if (_starting)
        {
            RenderStarting(builder, 13);
        }
        else if (Tablet.InternetOnly && !Tablet.IsPaired)
        {
            // The cloud panel also covers the unpaired account-in-tab case, because it comes
            // before the paired account check.
            Paper(builder, 14, "pa-6 tablet-cloud", RenderCloudContent);
        }
        else if (Tablet.IsPaired && _accountInTab)
        {
            RenderAccountInTab(builder, 15);
        }
        else if (Tablet.IsPaired && Tablet.Refused)
        {
            RenderRefused(builder, 16);
        }
        else if (Tablet.IsPaired)
        {
            // Paired and not refused: the start failed or a retry is waiting, so the countdown and
            // the manual buttons are shown.
            RenderRetrying(builder, 17);
        }
        else
        {
            Paper(builder, 18, "pa-6", RenderPairForm);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// For a device that is neither a tablet host nor internet-only; it only explains where pairing
    /// happens and offers an account.
    /// </summary>
    private void RenderCannotPair(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        Alert(builder, 0, Severity.Info,
            "A tablet is paired in the JalsaLix Till app on Windows or Android (Pair this device), or in a browser on the "
            + "venue's own address (http://<service PC>:3928/apiv1http/app/).",
            style: "max-width:520px;");
        Button(builder, 1, "Sign in with an account", On(UseAccount));
        builder.CloseRegion();
    }

    private void RenderStarting(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // The title may not be known yet during a first start, and then a generic line is shown.
        Text(builder, 0, Typo.subtitle1, Tablet.Title ?? "Signing in…");
        Spinner(builder, 1);
        Text(builder, 2, Typo.body2, "Connecting to the site service…", color: Color.Secondary);
        builder.CloseRegion();
    }

    /// <summary>
    /// A fragment rendered inside Paper, with its own sequence numbers; each return leaves out the
    /// general text and the account button below.
    /// </summary>
    private void RenderCloudContent(RenderTreeBuilder builder)
    {
        Text(builder, 0, Typo.h6, "Pair this browser as a venue tablet", "mb-2");
        // After a pairing is lost or refused, its reason is shown as information above the pairing
        // instructions.
        if (Tablet.RefusedReason is { } lostKey)
        {
            Alert(builder, 1, Severity.Info, lostKey, dense: true, cssClass: "mb-3 tc-lost");
        }

        if (_cloudNote is { } note)
        {
            Alert(builder, 2, Severity.Warning, note, dense: true, cssClass: "mb-3 tc-note");
        }

        // A signed-in account takes priority: the tablet pairing is not offered, only a way back.
        if (_accountInTab)
        {
            Button(builder, 3, "Back to the account", On(BackToAccount), Variant.Filled, Color.Primary, "tc-back");
            return;
        }

        // A parsed link replaces the general explanation with the look-up state and the Pair
        // button.
        if (_link is { } link)
        {
            RenderLink(builder, 4, link);
            return;
        }

        Text(builder, 5, Typo.body2,
            "A tablet is paired in the JalsaLix Till app on Windows or Android, or in a browser on the venue's own address "
            + "(http://<service PC>:3928/apiv1http/app/) - or, for a tablet allowed over the internet, open its pairing "
            + "link on this device and choose Open over the internet.",
            "mb-3 tc-info");
        Button(builder, 6, "Sign in with an account", On(UseAccount), cssClass: "tc-account");
    }

    private void RenderLink(RenderTreeBuilder builder, int sequence, PairingLink link)
    {
        builder.OpenRegion(sequence);
        // Three states are drawn: checking, a found route with its details, or neither, in which
        // case only the error and the buttons remain.
        if (_linkChecking)
        {
            BusyLine(builder, 0, "Checking the venue's internet address…");
        }
        else if (_linkRoute is { } route && !_linkFinal)
        {
            // The host is shown so the user can see which address the link points to before
            // pairing.
            Text(builder, 1, Typo.body1, b =>
            {
                b.AddMarkupContent(0, "<b>Over the internet:</b> ");
                b.AddContent(1, route.Host);
            }, "mb-1 tc-route");
            Text(builder, 2, Typo.body2, b =>
            {
                b.AddContent(0, "The service there says it is ");
                b.OpenElement(1, "b");
                b.AddContent(2, SaysName(route));
                b.CloseElement();
                // The machine name is added only when the service reports one, for example "… (PC
                // FRONT)".
                string machine = route.Hello.os_machinename;
                b.AddContent(3, string.IsNullOrEmpty(machine) ? "" : " (PC " + machine.Trim() + ")");
                b.AddContent(4, ".");
            }, "mb-1 tc-says");
            Text(builder, 3, Typo.body2, b =>
            {
                b.AddContent(0, "Code ");
                b.AddContent(1, link.Code);
                string until = ValidUntil(link);
                b.AddContent(2, until is null ? "" : " · valid until " + until);
            }, "mb-3 tc-code");
            // The risk warning is shown next to the Pair button, so it is seen before any tap.
            Alert(builder, 4, Severity.Warning, RiskText(route), dense: true, cssClass: "mb-3 tc-risk");
        }

        if (_linkError is not null)
        {
            // A final error is red because this link cannot be used again; a look-up failure is a
            // warning because Try again is still offered.
            Alert(builder, 5, _linkFinal ? Severity.Error : Severity.Warning, _linkError, cssClass: "mb-3 tc-error");
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-wrap");
        builder.AddAttribute(8, "style", "gap:8px;");
        // Pair appears only with a route from a finished look-up, Try again only when the look-up
        // failed, and neither appears while checking or after the flow ended.
        if (!_linkChecking && _linkRoute is not null && !_linkFinal)
        {
            Button(builder, 9, _pairing ? "Pairing…" : "Pair", On(PairFromLinkAsync), Variant.Filled, Color.Primary,
                "tc-pair", disabled: _pairing);
        }
        else if (!_linkChecking && !_linkFinal)
        {
            Button(builder, 10, "Try again", On(LookUpLinkAsync), Variant.Filled, Color.Primary, "tc-retry");
        }

        // Both labels call UseAccount, so leaving goes to sign-in; it is disabled while pairing,
        // like UseAccount's own guard.
        Button(builder, 11, _linkFinal ? "Close" : "Not now", On(UseAccount), color: Color.Secondary,
            cssClass: "tc-not-now", disabled: _pairing);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shown when the tablet is paired and an account is signed in in this tab; starting the tablet
    /// is blocked until the account signs out.
    /// </summary>
    private void RenderAccountInTab(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        Text(builder, 0, Typo.subtitle1, Tablet.Title);
        Alert(builder, 1, Severity.Info,
            "This browser is paired as " + Tablet.Title + ", and an account is signed in in this tab. Sign out of the "
            + "account first, then open the tablet again.",
            cssClass: "tc-account-tab", style: "max-width:520px;");
        Button(builder, 2, "Back to the account", On(BackToAccount), Variant.Filled, Color.Primary, "tc-back");
        builder.CloseRegion();
    }

    private void RenderRefused(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        Text(builder, 0, Typo.subtitle1, Tablet.Title);
        // Prefers the stored refusal reason, and falls back to the last start error when the
        // reason is null.
        Alert(builder, 1, Severity.Error, Tablet.RefusedReason ?? _error, style: "max-width:520px;");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-wrap justify-center");
        builder.AddAttribute(4, "style", "gap:12px;");
        Button(builder, 5, "Pair again…", On(PairAgainAsync), Variant.Filled, Color.Primary);
        // A manual start passes true; it stops no retry here, because a refused tablet has none
        // armed.
        Button(builder, 6, "Try again", On(() => StartAsync(true)), color: Color.Secondary);
        if (StartMode.CanChoose)
        {
            Button(builder, 7, OverInternetLabel, On(UseOverInternetAsync), color: Color.Secondary);
        }

        // Only the cloud page offers an account from this panel, because the cloud page has no
        // pairing form with that button.
        if (Tablet.InternetOnly)
        {
            Button(builder, 8, "Sign in with an account", On(UseAccount), color: Color.Secondary, cssClass: "tc-account");
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderRetrying(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        Text(builder, 0, Typo.subtitle1, Tablet.Title);
        // The last start error, cleared by each new start and replaced on failure.
        Alert(builder, 1, Severity.Warning, _error, style: "max-width:520px;");
        // Redrawn each second by the tick timer, so the countdown moves without any other state
        // change.
        Text(builder, 2, Typo.body2, RetryText, color: Color.Secondary);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-wrap justify-center");
        builder.AddAttribute(5, "style", "gap:12px;");
        Button(builder, 6, "Try again now", On(() => StartAsync(true)), Variant.Filled, Color.Primary);
        if (StartMode.CanChoose)
        {
            Button(builder, 7, OverInternetLabel, On(UseOverInternetAsync), color: Color.Secondary);
        }

        if (Tablet.InternetOnly)
        {
            Button(builder, 8, "Sign in with an account", On(UseAccount), color: Color.Secondary, cssClass: "tc-account");
            Button(builder, 9, "Forget on this browser…", On(ForgetLocallyAsync), color: Color.Error, cssClass: "tc-forget");
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A fragment rendered inside Paper for the local first pairing: instructions, the service
    /// choice, the code field and the Pair button.
    /// </summary>
    private void RenderPairForm(RenderTreeBuilder builder)
    {
        Text(builder, 0, Typo.h6, "Pair this tablet", "mb-2");
        if (Tablet.RefusedReason is { } lost)
        {
            Alert(builder, 1, Severity.Info, lost, dense: true, cssClass: "mb-3");
        }

        Text(builder, 2, Typo.body2, b => b.AddMarkupContent(0,
            "In Back Office &gt; POS Terminals, add a terminal of type <b>Tablet</b> (or open it) and choose <b>Pair a tablet</b>. "
            + "Enter the 6-digit code shown there. Staff then sign in on this tablet with their PIN."), "mb-4");

        if (_searching)
        {
            BusyLine(builder, 3, "Looking for the JalsaLix service…");
        }
        else
        {
            RenderServiceChoice(builder, 4);
        }

        // Limited to six characters with a numeric keypad; each keystroke updates _code, so
        // CodeComplete can enable Pair as soon as the sixth digit is typed.
        TextField(builder, 5, "Pairing code", _code, value => _code = value,
            maxLength: 6, inputMode: InputMode.numeric, autoFocus: true);

        if (_error is not null)
        {
            Alert(builder, 6, Severity.Error, _error, cssClass: "mb-3");
        }

        // Pair needs a complete code and a target, with no pairing or search running; for example,
        // "12345" with one found service stays disabled.
        Button(builder, 7, _pairing ? "Pairing…" : "Pair", On(PairAsync), Variant.Filled, Color.Primary,
            disabled: _pairing || _searching || !CodeComplete || Target is null, fullWidth: true);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex justify-center mt-3");
        Button(builder, 10, "Sign in with an account instead", On(UseAccount), disabled: _pairing, size: Size.Small);
        builder.CloseElement();
    }

    private void RenderServiceChoice(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // The warning shows only when the list is empty and the address field is not open, where
        // Target is null and Pair is disabled.
        if (_found.Count == 0 && !_manual)
        {
            Alert(builder, 0, Severity.Warning, "No JalsaLix service found on this network.", dense: true, cssClass: "mb-3");
        }

        if (_manual)
        {
            TextField(builder, 1, "Site service address", _address, value => _address = value,
                helperText: "The address Back Office shows under the code, e.g. 192.168.1.10");
        }
        else if (_found.Count == 1)
        {
            // With exactly one service, no choice is shown; Target uses that service directly, and
            // _selected is not read.
            Text(builder, 2, Typo.body2, b =>
            {
                b.AddContent(0, "Site: ");
                b.OpenRegion(1);
                SiteLabel(b, _found[0]);
                b.CloseRegion();
            }, "mb-3");
        }
        else if (_found.Count > 1)
        {
            // With several services, the radio group binds _selected through Value and
            // ValueChanged, and Target reads it.
            Text(builder, 3, Typo.body2, "Site:", "mb-1");
            builder.OpenComponent<MudRadioGroup<string>>(4);
            builder.AddComponentParameter(5, "Class", "mb-3");
            builder.AddComponentParameter(6, "Value", _selected);
            builder.AddComponentParameter(7, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _selected = value));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(b =>
            {
                foreach (FoundService service in _found)
                {
                    b.OpenComponent<MudRadio<string>>(0);
                    b.AddComponentParameter(1, "Value", service.BaseUrl);
                    b.AddComponentParameter(2, "Color", Color.Primary);
                    b.AddAttribute(3, "ChildContent", (RenderFragment)(r => SiteLabel(r, service)));
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        // On the local host the service is known, so neither searching again nor typing an address
        // is offered.
        if (!Local.IsActive)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex mb-3");
            builder.AddAttribute(11, "style", "gap:8px;");
            Button(builder, 12, "Search again", On(SearchAsync), disabled: _pairing, size: Size.Small);
            if (!_manual)
            {
                // Switching to manual entry makes Target use the typed and normalized address
                // instead of the found list.
                Button(builder, 13, "Enter the address manually", On(() => _manual = true), disabled: _pairing,
                    size: Size.Small);
            }
            else if (_found.Count > 0)
            {
                // Offered only when the last search found something to switch back to.
                Button(builder, 14, "Use the service found", On(() => _manual = false), disabled: _pairing,
                    size: Size.Small);
            }

            builder.CloseElement();
        }

        builder.CloseRegion();
    }

    /// <summary>
    /// Draws the service name in bold, followed by its location in parentheses.
    /// </summary>
    private static void SiteLabel(RenderTreeBuilder builder, FoundService service)
    {
        builder.OpenElement(0, "b");
        builder.AddContent(1, service.Name);
        builder.CloseElement();
        builder.AddContent(2, " ");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "style", "opacity:.75;");
        builder.AddContent(5, "(");
        builder.AddContent(6, service.Where);
        builder.AddContent(7, ")");
        builder.CloseElement();
    }

    /// <summary>
    /// Creating the callback with this component as receiver makes Blazor re-render the page after
    /// the handler completes.
    /// </summary>
    private EventCallback<MouseEventArgs> On(Action handler) => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    private EventCallback<MouseEventArgs> On(Func<Task> handler) => EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    private static void Paper(RenderTreeBuilder builder, int sequence, string cssClass, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", cssClass);
        builder.AddComponentParameter(2, "Style", "width:100%; max-width:520px;");
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps plain text in a fragment, so both overloads draw MudText the same way.
    /// </summary>
    private static void Text(RenderTreeBuilder builder, int sequence, Typo typo, string text,
        string cssClass = null, Color? color = null, string style = null) =>
        Text(builder, sequence, typo, b => b.AddContent(0, text), cssClass, color, style);

    /// <summary>
    /// Optional parameters are added only when given, so MudText keeps its own defaults otherwise;
    /// the region gives the fixed sequence numbers a scope of their own.
    /// </summary>
    private static void Text(RenderTreeBuilder builder, int sequence, Typo typo, RenderFragment content,
        string cssClass = null, Color? color = null, string style = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        if (color is { } c)
        {
            builder.AddComponentParameter(2, "Color", c);
        }

        if (cssClass is not null)
        {
            builder.AddComponentParameter(3, "Class", cssClass);
        }

        if (style is not null)
        {
            builder.AddComponentParameter(4, "Style", style);
        }

        builder.AddAttribute(5, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The text goes in as content, not markup, so it is escaped; Dense, Style and Class are set
    /// only when given.
    /// </summary>
    private static void Alert(RenderTreeBuilder builder, int sequence, Severity severity, string text,
        bool dense = false, string cssClass = null, string style = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", severity);
        if (dense)
        {
            builder.AddComponentParameter(2, "Dense", true);
        }

        if (style is not null)
        {
            builder.AddComponentParameter(3, "Style", style);
        }

        if (cssClass is not null)
        {
            builder.AddComponentParameter(4, "Class", cssClass);
        }

        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Disabled and OnClick are always passed, so a button that was disabled becomes enabled again
    /// on the next render.
    /// </summary>
    private static void Button(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick,
        Variant variant = Variant.Text, Color color = Color.Default, string cssClass = null, bool disabled = false,
        Size size = Size.Medium, bool fullWidth = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Size", size);
        if (fullWidth)
        {
            builder.AddComponentParameter(4, "FullWidth", true);
        }

        builder.AddComponentParameter(5, "Disabled", disabled);
        builder.AddComponentParameter(6, "OnClick", onClick);
        if (cssClass is not null)
        {
            builder.AddComponentParameter(7, "Class", cssClass);
        }

        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Immediate makes the field report every keystroke, not only on blur, so the bound field and
    /// the button states follow the typing.
    /// </summary>
    private void TextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue,
        string helperText = null, int? maxLength = null, InputMode? inputMode = null, bool autoFocus = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        if (maxLength is { } max)
        {
            builder.AddComponentParameter(3, "MaxLength", max);
        }

        builder.AddComponentParameter(4, "Immediate", true);
        if (inputMode is { } mode)
        {
            builder.AddComponentParameter(5, "InputMode", mode);
        }

        if (autoFocus)
        {
            builder.AddComponentParameter(6, "AutoFocus", true);
        }

        if (helperText is not null)
        {
            builder.AddComponentParameter(7, "HelperText", helperText);
        }

        builder.AddComponentParameter(8, "Class", "mb-3");
        builder.AddComponentParameter(9, "Value", value);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// An indeterminate circle; small is used only inside BusyLine.
    /// </summary>
    private static void Spinner(RenderTreeBuilder builder, int sequence, bool small = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudProgressCircular>(0);
        builder.AddComponentParameter(1, "Indeterminate", true);
        if (small)
        {
            builder.AddComponentParameter(2, "Size", Size.Small);
        }

        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A small spinner with a line of text, used while a search or a link look-up is running.
    /// </summary>
    private static void BusyLine(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center mb-3");
        builder.AddAttribute(2, "style", "gap:8px;");
        Spinner(builder, 3, small: true);
        Text(builder, 4, Typo.body2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
