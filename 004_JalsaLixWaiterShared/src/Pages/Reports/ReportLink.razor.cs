using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// <summary>
/// Entry for <c>/s/{token}</c> — opens a report someone shared by link.
/// This app has no sign-in, so when the link needs a password it is asked for
/// here. Once the link opens, the pass is kept for the browsing session (the life
/// of the browser tab), so reloading or coming back doesn't ask again until the
/// pass expires.
/// </summary>
[Layout(typeof(Layout.ShareLayout))]
[Route("/s/{Token}")]
public class ReportLink : ComponentBase, IDisposable
{
    /// <summary>Prefix of the session keys this page keeps an open link under.</summary>
    internal const string KeyPrefix = "reportlink:";

    private const string LockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string LockOpenIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 17c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm6-9h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6h1.9c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm0 12H6V10h12v10z\"/>";

    [Inject] private IAppStorage Storage { get; set; } = default!;
    [Inject] private ReportShares Shares { get; set; } = default!;

    /// <summary>The link's id as it appears in the address, <c>/s/{token}</c>.
    /// The password never goes into the address.</summary>
    [Parameter]
    public string Token { get; set; } = "";

    // _cts bounds the request: leaving the page, or the parameter changing, cancels
    // it instead of leaving a task past the component. _token is which link the page
    // is on: the asynchronous steps check it before putting an answer into the page,
    // so opening a different link while one is underway doesn't take the first
    // one's answer. _asking marks the page as one waiting for the password. _busy
    // keeps Open and its text field disabled while a step is underway. _expiresUtc
    // is when the link stops opening; it's shown on the page.
    private CancellationTokenSource _cts = new();
    private string? _token;
    private bool _asking;
    private bool _busy;
    private DateTimeOffset? _expiresUtc;
    private string? _password;
    private string? _error;
    private string? _final;
    private bool _canRetry;
    private ExternalReportView? _external;
    private Type? _page;
    private Dictionary<string, object?>? _parameters;

    /// <summary>Starts over whenever the link in the address changes.</summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Token == _token) return; // re-rendering with the same link: nothing to redo
        _token = Token;
        // The old source is cancelled before it is disposed, so steps still waiting on the
        // previous link see cancellation rather than a disposed token, and then a fresh one serves
        // this link.
        _cts.Cancel();
        _cts.Dispose();
        _cts = new CancellationTokenSource();
        // Every field that describes the page is reset here, so nothing from the previous link's
        // state (an error, an asked-for password, an open report) shows on the new one.
        _asking = _busy = _canRetry = false;
        _expiresUtc = null;
        _password = _error = _final = null;
        _external = null;
        _page = null;
        _parameters = null;
        await StartAsync(_token, _cts.Token);
    }

    /// <summary>Finding out what the link wants, common to opening the page and to
    /// trying again after a problem. If a pass for this link was kept this session
    /// (and it hasn't expired), the view opens straight away; otherwise the link is
    /// asked about, and if it wants a password, the page asks for it and waits.</summary>
    private async Task StartAsync(string token, CancellationToken ct)
    {
        // A link refused up front isn't asked about.
        if (Shares.LinkRefusal(token) is {} refusal)
        {
            _final = refusal;
            return;
        }
        try
        {
            var kept = KeptFor(token);
            // A kept pass that no longer works makes ShowAsync forget it and return false, so the
            // code falls through to asking the link afresh, as if nothing had been kept.
            if (kept is not null
                && await ShowAsync(token, kept.Pass, kept.SharedBy, kept.ExpiresUtc, kind: null, ct))
                return;
            // Storage was read first, so the link may have moved on while a kept pass was tried.
            // Stop here rather than put this link's answer on the page of another.
            if (token != _token) return;

            _busy = true;
            var peek = await Shares.PeekLinkAsync(token, ct);
            if (token != _token) return; // the link moved on: what was asked isn't on the page now
            _busy = false;
            if (peek.Value is { } asked)
            {
                _asking = true;
                _expiresUtc = asked.ExpiresUtc;
                // A link locked for now still asks for the password, with a note saying until
                // when.
                if (asked.LockedUntilUtc is { } until) _error = ReportShares.LockedUntil(until);
                return;
            }
            // No password is wanted and nothing opened: the link's message is final, with a retry
            // only where the answer says one can help.
            _final = peek.Error;
            _canRetry = peek.CanRetry;
        }
        catch (OperationCanceledException)
        {
            // The link moved on or the page was left: nothing more to say here.
        }
    }

    /// <summary>Tries the password in the text field when Enter is pressed, like
    /// Open when clicked.</summary>
    private Task KeyAsync(KeyboardEventArgs e) =>
        e.Key is "Enter" or "NumpadEnter" ? UnlockAsync() : Task.CompletedTask;

    /// <summary>Tries the typed password on the link, and when it opens, keeps the
    /// pass for this session and shows the report.</summary>
    private async Task UnlockAsync()
    {
        // A second Enter or click while a try is underway is ignored. With no link yet set there
        // is nothing to unlock.
        if (_busy || _token is not {} token) return;
        // The source is taken before the await so this try stays bound to the link it began on,
        // even if OnParametersSetAsync replaces _cts meanwhile.
        var ct = _cts.Token;
        _busy = true;
        _error = null;
        try
        {
            var opened = await Shares.UnlockLinkAsync(token, _password, ct);
            if (token != _token) return;
            if (opened.Value is { } pass)
            {
                // The typed password isn't kept once the link has opened:
                // the pass it gave is what's kept.
                _password = null;
                // The pass's own expiry is kept beside the link's, since KeptFor drops the entry
                // once the pass expires even if the link is still open.
                Keep(token, new Kept(pass.Pass, pass.PassExpiresUtc, pass.ExpiresUtc, pass.OwnerName));
                // When ShowAsync returns false the password is asked for again with its error set,
                // and the text field is already cleared.
                await ShowAsync(token, pass.Pass, pass.OwnerName, pass.ExpiresUtc, pass.Kind, ct);
            }
            else if (opened.Gone) _final = opened.Error;
            else _error = opened.Error;
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // _busy is only cleared for the link it was set for, because after a link change the
            // new link's steps own it and may still be underway.
            if (token == _token) _busy = false;
        }
    }

    /// <summary>Reads the report the link opens with the given pass and puts it on
    /// the page. When the pass is no longer any good, it's forgotten and the person
    /// is asked again (returns <c>false</c>); any other problem is said.</summary>
    private async Task<bool> ShowAsync(string token, string pass, string sharedBy,
        DateTimeOffset expiresUtc, string? kind, CancellationToken ct)
    {
        _busy = true;
        var opened = await Shares.ReadLinkAsync(token, pass, sharedBy, expiresUtc, kind, ct);
        // Returning true when the link has moved on means "handled": the caller must not go on to
        // peek at a link the page is no longer showing.
        if (token != _token) return true;
        _busy = false;
        if (opened.Value is { } read && read.Snapshot is { } snapshot)
        {
            _page = ReportKinds.Page(snapshot.Report);
            _parameters = ReportKinds.PageParameters(snapshot.Report, snapshot.RouteKey);
            // The report kind must be known and its parameters must be built; otherwise nothing
            // can be shown, and this message is final with no retry.
            if (_page is null || _parameters is null)
            {
                // An unknown kind is put down to an out-of-date app; parameters that can't be
                // built are put down to the report itself.
                _final = _page is null
                    ? "This link opens a report this version of the app doesn't know — reload to update."
                    : "The shared report is damaged or incomplete.";
                return true;
            }
            _external = new ExternalReportView(read);
            return true;
        }
        // Both Gone and AskAgain drop the kept pass. Only AskAgain returns false to ask for the
        // password again, while Gone falls to the final message below.
        if (opened.Gone || opened.AskAgain) Forget(token);
        if (opened.AskAgain)
        {
            _error = opened.Error;
            return false;
        }
        _final = opened.Error;
        _canRetry = opened.CanRetry;
        return true;
    }

    /// <summary>After a problem that lets the link be tried again ("Try again" on
    /// the page): starts over as opening the page does.</summary>
    private async Task RetryAsync()
    {
        // Retry is only offered once a link has been set.
        if (_token is not {} token) return;
        _final = null;
        _canRetry = false;
        // The current source is reused, so leaving the page or changing the link still cancels a
        // retry.
        await StartAsync(token, _cts.Token);
    }

    /// <summary>
    /// Returns the pass kept for this link this session, or null when there is none, it has
    /// expired, or storage fails.
    /// </summary>
    private Kept? KeptFor(string token)
    {
        try
        {
            var json = Storage.GetSessionString(KeyPrefix + token);
            if (string.IsNullOrEmpty(json)) return null;
            var kept = System.Text.Json.JsonSerializer.Deserialize<Kept>(json);
            // Only a pass whose own expiry is still ahead is used. An expired or unreadable entry
            // is removed so it isn't read again.
            if (kept is not null && kept.PassExpiresUtc > DateTimeOffset.UtcNow) return kept;
            // Passing null clears the kept entry for this link.
            Storage.SetSessionString(KeyPrefix + token, null);
        }
        catch
        {
            // Session storage unavailable or unreadable: nothing is kept.
        }
        return null;
    }

    /// <summary>
    /// Failing to keep the pass doesn't stop the report opening; it will be asked for again next
    /// time.
    /// </summary>
    private void Keep(string token, Kept kept)
    {
        try
        {
            Storage.SetSessionString(KeyPrefix + token,
                System.Text.Json.JsonSerializer.Serialize(kept));
        }
        catch
        {
            // Session storage unavailable: nothing is kept.
        }
    }

    /// <summary>When the link is gone or wants the password again, the pass kept
    /// for it is no longer any use and isn't kept.</summary>
    private void Forget(string token)
    {
        try
        {
            Storage.SetSessionString(KeyPrefix + token, null);
        }
        catch
        {
            // Session storage unavailable: nothing to forget.
        }
    }

    /// <summary>What this session keeps for an opened link: the pass and when it
    /// expires, when the link itself expires, and who shared it.</summary>
    internal sealed record Kept(string Pass, DateTimeOffset PassExpiresUtc,
        DateTimeOffset ExpiresUtc, string? SharedBy);

    /// <summary>
    /// Cancels any step still underway when the page is left.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_external is { } external)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rp-page");
            // Keying the div on the view means a new view rebuilds the report instead of reusing
            // the previous component's state.
            builder.SetKey(external);
            builder.OpenComponent<CascadingValue<ExternalReportView>>(2);
            builder.AddAttribute(3, "Value", external);
            // IsFixed is set because the view is replaced by a new element key, not updated in
            // place, so children needn't watch it for changes.
            builder.AddAttribute(4, "IsFixed", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenComponent<DynamicComponent>(6);
                inner.AddAttribute(7, "Type", _page);
                // Both are non-null here: ShowAsync only sets _external after checking _page and
                // _parameters.
                inner.AddAttribute(8, "Parameters", (IDictionary<string, object>?)_parameters!);
                inner.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<PageTitle>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(title => title.AddContent(12, "Shared report")));
        builder.CloseComponent();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "report-page report-link");
        builder.OpenComponent<MudPaper>(15);
        builder.AddAttribute(16, "Elevation", 1);
        builder.AddAttribute(17, "Class", "pa-4 mx-auto mt-4");
        builder.AddAttribute(18, "Style", "max-width:440px;");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)BuildCard);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-center mb-2");
        builder.AddAttribute(22, "style", "gap:8px;");
        builder.OpenComponent<MudIcon>(23);
        builder.AddAttribute(24, "Icon", LockIcon);
        builder.AddAttribute(25, "Color", Color.Primary);
        builder.CloseComponent();
        builder.OpenComponent<MudText>(26);
        builder.AddAttribute(27, "Typo", Typo.h6);
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, "Shared JalsaLix report")));
        builder.CloseComponent();
        builder.CloseElement();

        // A final problem replaces the whole form; only it and the optional retry are shown.
        if (_final is { } final)
        {
            builder.OpenComponent<MudAlert>(30);
            builder.AddAttribute(31, "Severity", Severity.Warning);
            builder.AddAttribute(32, "Variant", Variant.Outlined);
            builder.AddAttribute(33, "Dense", true);
            builder.AddAttribute(34, "Class", "report-link-problem");
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, final)));
            builder.CloseComponent();
            if (_canRetry)
            {
                builder.OpenComponent<MudButton>(37);
                builder.AddAttribute(38, "Variant", Variant.Text);
                builder.AddAttribute(39, "Color", Color.Primary);
                builder.AddAttribute(40, "StartIcon", RefreshIcon);
                builder.AddAttribute(41, "Class", "mt-2");
                builder.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                builder.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, "Try again")));
                builder.CloseComponent();
            }
            return;
        }

        // Until a password is asked for, the page is still finding out what the link wants.
        if (!_asking)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "d-flex align-center");
            builder.AddAttribute(47, "style", "gap:8px;");
            builder.OpenComponent<MudProgressCircular>(48);
            builder.AddAttribute(49, "Size", Size.Small);
            builder.AddAttribute(50, "Indeterminate", true);
            builder.CloseComponent();
            builder.OpenComponent<MudText>(51);
            builder.AddAttribute(52, "Typo", Typo.body2);
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, "Opening…")));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<MudText>(55);
        builder.AddAttribute(56, "Typo", Typo.body2);
        builder.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, "Enter the password to open it.")));
        builder.CloseComponent();

        if (_expiresUtc is { } expires)
        {
            builder.OpenComponent<MudText>(59);
            builder.AddAttribute(60, "Typo", Typo.caption);
            builder.AddAttribute(61, "Style", "opacity:0.8;");
            builder.AddAttribute(62, "Class", "d-block report-link-expiry");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(64, "The link expires ");
                // The expiry is stored in UTC and shown in the browser's local date, for example 3
                // Mar 2031.
                text.AddContent(65, expires.ToLocalTime().ToString("d MMM yyyy"));
                text.AddContent(66, ".");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudTextField<string>>(67);
        builder.AddAttribute(68, "Immediate", true);
        builder.AddAttribute(69, "Label", "Password");
        builder.AddAttribute(70, "Variant", Variant.Outlined);
        builder.AddAttribute(71, "Class", "mt-3 report-link-password");
        builder.AddAttribute(72, "Disabled", _busy);
        builder.AddAttribute(73, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // The browser is told not to fill in, spell-check or, where it would, correct the password
        // field.
        builder.AddAttribute(74, "autocomplete", "off");
        builder.AddAttribute(75, "spellcheck", "false");
        builder.AddAttribute(76, "autocapitalize", "characters");
        builder.AddAttribute(77, "Value", _password);
        // Immediate makes each keystroke update _password, so pressing Enter tries what is in the
        // field at that moment.
        builder.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _password = value));
        builder.CloseComponent();

        if (_error is { } error)
        {
            builder.OpenComponent<MudAlert>(79);
            builder.AddAttribute(80, "Severity", Severity.Warning);
            builder.AddAttribute(81, "Variant", Variant.Outlined);
            builder.AddAttribute(82, "Dense", true);
            builder.AddAttribute(83, "Class", "mt-2 report-link-error");
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(text => text.AddContent(85, error)));
            builder.CloseComponent();
        }

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "d-flex justify-end mt-3");
        builder.OpenComponent<MudButton>(88);
        builder.AddAttribute(89, "Variant", Variant.Filled);
        builder.AddAttribute(90, "Color", Color.Primary);
        builder.AddAttribute(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UnlockAsync));
        builder.AddAttribute(92, "Disabled", _busy);
        builder.AddAttribute(93, "StartIcon", LockOpenIcon);
        builder.AddAttribute(94, "Class", "report-link-open");
        // The button text shows that a step is underway while Open is disabled.
        builder.AddAttribute(95, "ChildContent", (RenderFragment)(text => text.AddContent(96, _busy ? "Opening…" : "Open")));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
