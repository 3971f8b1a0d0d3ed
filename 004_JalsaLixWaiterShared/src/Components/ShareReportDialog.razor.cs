/*
 * Renders a MudBlazor dialog that turns a report snapshot into a shareable link, building its
 * markup by hand in BuildRenderTree. On start it asks ReportShares for the allowed link lifetimes
 * and whether password access is offered, unless SignInAgain is set; in that case it shows only a
 * notice and a Close button. The user picks a lifetime and, where offered, password access.
 * CreateAsync then calls the service, which reports progress through ShowStep, and stores the
 * outcome in _result. Both the content and the action buttons branch on _result's Link, Password,
 * Error and Retry, and one CancellationTokenSource is shared by every service call.
 */
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Implements IDisposable so that any service call still running is cancelled when the dialog
/// leaves the render tree.
/// </summary>
public class ShareReportDialog : ComponentBase, IDisposable
{
    ///<summary>Lifetimes, in days, that the link can be given.</summary>
    private IReadOnlyList<int> _choices = new[] { 7, 30, 90 };
    ///<summary>Selected lifetime in days.</summary>
    private int _days = 30;
    /// <summary>
    /// Set only from the service config, and left false when SignInAgain skips that call or the
    /// config call fails; it gates the "Who can open it" choice.
    /// </summary>
    private bool _externalEnabled;
    ///<summary>The package is sealed with a password, so nobody signs in to open it.</summary>
    private bool _withPassword;

    /// <summary>
    /// True while CreateAsync runs; it disables the inputs and makes RenderContent end with a
    /// spinner instead of the error alert.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Latest progress text received through ShowStep, shown beside the spinner.
    /// </summary>
    private string? _step;
    /// <summary>
    /// Null until the first attempt. Its Link, Password, Error and Retry decide which branch of the
    /// content and actions renders.
    /// </summary>
    private ReportShareResult? _result;
    /// <summary>
    /// One source for the dialog's whole life. Once Cancel or Dispose has cancelled it, its token
    /// stays cancelled.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Supplied by MudBlazor's dialog host, and used to close or cancel this dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// The report being shared; its Title, Period, StoresText, Stores and Report all feed the text
    /// shown.
    /// </summary>
    [Parameter, EditorRequired] public ReportSnapshot Snapshot { get; set; } = null!;

    ///<summary>A two-step sign-in cannot survive a page refresh, so the user must sign in again before
    ///generating and sharing the report.</summary>
    [Parameter] public bool SignInAgain { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    /// <summary>
    /// Supplies the config, the creation of new shares and the re-upload of pending ones;
    /// StoresLine is called on the type itself.
    /// </summary>
    [Inject] private ReportShares Shares { get; set; } = null!;

    ///<summary>How many stores the report is for.</summary>
    private int StoreCount => Snapshot.Stores.Select(s => s.SiteId).Distinct().Count();

    ///<summary>The report on one line: period and stores.</summary>
    private string Label => string.Join(" · ", new[] { Snapshot.Period, Snapshot.StoresText }
        .Where(t => !string.IsNullOrWhiteSpace(t)));

    ///<summary>Who may open the link.</summary>
    private string WhoCanOpen => StoreCount == 1
        ? "Anyone in the Directory with access to this store can open it."
        : $"Anyone in the Directory with access to all {StoreCount} of these stores can open it.";

    /// <summary>
    /// Example: if ExpiryDays is [1, 14] and DefaultDays is 30, then 30 is not in the list and
    /// _days becomes 1. A failed call or an empty list keeps the built-in 7/30/90 with 30 selected.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Nothing is loaded in this case, because the only controls shown are a notice and a Close
        // button.
        if (SignInAgain) return;
        var config = await Shares.ConfigAsync(_cts.Token);
        // The pattern requires Ok to be true and Value to be non-null before the list is read.
        if (config is { Ok: true, Value: { } c } && c.ExpiryDays.Count > 0)
        {
            _choices = c.ExpiryDays;
            _days = c.ExpiryDays.Contains(c.DefaultDays) ? c.DefaultDays : c.ExpiryDays[0];
        }
        // Checked apart from the list test, so password access can be offered even when the
        // built-in lifetimes are kept.
        _externalEnabled = config is { Ok: true, Value: { ExternalEnabled: true } };
    }

    /// <summary>
    /// Runs from the Create or Try again button. Blazor re-renders after the first await and again
    /// when the handler completes, so the spinner shows and then the result.
    /// </summary>
    private async Task CreateAsync()
    {
        // Set before the first await, so the render at the first yield already shows the spinner
        // and disabled controls.
        _busy = true;
        try
        {
            // A retry uploads the pending share again instead of creating a new one.
            _result = _result?.Retry is { } pending
                ? await Shares.UploadAgainAsync(pending, ShowStep, _cts.Token)
                : await Shares.CreateAsync(Snapshot, _days, ShowStep, _cts.Token, _withPassword);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // This replaces _result completely, so a pending Retry from an earlier attempt is
            // dropped and the next click creates a new share. A cancellation, by contrast, leaves
            // _result as it was.
            _result = ReportShareResult.Fail("Couldn't share the report: " + ex.Message);
        }
        finally
        {
            // Cleared on every path, including cancellation, so the controls are enabled again.
            _busy = false;
        }
    }

    /// <summary>
    /// Passed to the service as a progress callback. StateHasChanged is needed because the event
    /// handler only re-renders at its own yield and completion points, not when a field changes
    /// mid-call.
    /// </summary>
    private void ShowStep(string step)
    {
        _step = step;
        StateHasChanged();
    }

    /// <summary>
    /// Uses the browser clipboard through JS interop. Any exception, whatever its cause, becomes a
    /// warning asking the user to copy by hand.
    /// </summary>
    private async Task CopyAsync()
    {
        try
        {
            // The Copy button is rendered only when _result has a Link and no Password, so _result
            // is non-null here.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", _result!.Link);
            Snackbar.Add("Link copied.", Severity.Success);
        }
        catch
        {
            Snackbar.Add("Copy isn't available here — select the link and copy it.", Severity.Warning);
        }
    }

    /// <summary>
    /// Closes the dialog first, then navigates to the page listing the user's shared links.
    /// </summary>
    private void ShowMine()
    {
        MudDialog.Close();
        Nav.NavigateTo("reports/shared");
    }

    /// <summary>
    /// Cancels any service call in flight before dismissing, so that work does not keep running
    /// after the dialog is gone.
    /// </summary>
    private void Cancel()
    {
        _cts.Cancel();
        MudDialog.Cancel();
    }

    /// <summary>
    /// Cancel comes before Dispose so that awaiting calls observe the cancellation before the
    /// source is released.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }

    /// <summary>
    /// The dialog body and buttons are passed as RenderFragments. Sequence 145 sits between the
    /// content's numbers and the actions' numbers, which start at 146.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", new RenderFragment(RenderContent));
        builder.AddComponentParameter(145, "DialogActions", new RenderFragment(RenderActions));
        builder.CloseComponent();
    }

    /// <summary>
    /// Order: title, label, optional stores line, then either the sign-in notice (and stop) or the
    /// access choice, the access notes, the link or lifetime picker, the spinner and any error.
    /// </summary>
    private void RenderContent(RenderTreeBuilder b)
    {
        b.OpenComponent<MudText>(2);
        b.AddComponentParameter(3, "Typo", Typo.subtitle1);
        b.AddComponentParameter(4, "ChildContent", (RenderFragment)(t => t.AddContent(5, Snapshot.Title)));
        b.CloseComponent();

        b.OpenComponent<MudText>(7);
        b.AddComponentParameter(8, "Typo", Typo.body2);
        b.AddComponentParameter(9, "Style", "opacity:0.8;");
        b.AddComponentParameter(10, "ChildContent", (RenderFragment)(t => t.AddContent(11, Label)));
        b.CloseComponent();

        // A null result means no extra stores line is rendered.
        var stores = ReportShares.StoresLine(Snapshot);
        if (stores != null)
        {
            b.OpenComponent<MudText>(12);
            b.AddComponentParameter(13, "Typo", Typo.body2);
            b.AddComponentParameter(14, "Style", "opacity:0.8;");
            b.AddComponentParameter(15, "Class", "share-report-stores");
            b.AddComponentParameter(16, "ChildContent", (RenderFragment)(t => t.AddContent(17, stores)));
            b.CloseComponent();
        }

        if (SignInAgain)
        {
            b.OpenComponent<MudAlert>(18);
            b.AddComponentParameter(19, "Severity", Severity.Info);
            b.AddComponentParameter(20, "Variant", Variant.Outlined);
            b.AddComponentParameter(21, "Dense", true);
            b.AddComponentParameter(22, "Class", "mt-3");
            b.AddComponentParameter(23, "ChildContent", (RenderFragment)(t => t.AddContent(24,
                "Your two-step sign-in doesn't survive a page refresh. Sign out and in again, then generate the report and share it.")));
            b.CloseComponent();
            // Stops here, so no access options, picker or result can appear while a fresh sign-in
            // is required.
            return;
        }

        // Once a link exists, the access choice is hidden and only the notes below remain.
        if (_externalEnabled && _result?.Link == null)
        {
            b.OpenComponent<MudText>(25);
            b.AddComponentParameter(26, "Typo", Typo.body2);
            b.AddComponentParameter(27, "Class", "mt-3");
            b.AddComponentParameter(28, "ChildContent", (RenderFragment)(t => t.AddContent(29, "Who can open it")));
            b.CloseComponent();

            b.OpenComponent<MudRadioGroup<bool>>(31);
            b.AddComponentParameter(32, "Class", "share-report-access");
            // Also locked while a Retry is pending, because the retry re-uploads that pending
            // share and does not read _withPassword again.
            b.AddComponentParameter(33, "Disabled", _busy || _result?.Retry != null);
            b.AddComponentParameter(34, "Value", _withPassword);
            // Uses an EventCallback bound to this component, so choosing an option re-renders and
            // swaps the notes between the password warning and the sign-in notes.
            b.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _withPassword = value));
            b.AddComponentParameter(36, "ChildContent", (RenderFragment)(g =>
            {
                g.OpenComponent<MudRadio<bool>>(37);
                g.AddComponentParameter(38, "Value", false);
                g.AddComponentParameter(39, "Color", Color.Primary);
                g.AddComponentParameter(40, "Dense", true);
                g.AddComponentParameter(41, "ChildContent", (RenderFragment)(t => t.AddContent(42, "People with a Directory sign-in")));
                g.CloseComponent();

                g.OpenComponent<MudRadio<bool>>(44);
                g.AddComponentParameter(45, "Value", true);
                g.AddComponentParameter(46, "Color", Color.Primary);
                g.AddComponentParameter(47, "Dense", true);
                g.AddComponentParameter(48, "ChildContent", (RenderFragment)(t => t.AddContent(49, "Anyone with the link and password")));
                g.CloseComponent();
            }));
            b.CloseComponent();
        }

        // Depends only on _withPassword, so the warning stays visible after a password link has
        // been made.
        if (_withPassword)
        {
            b.OpenComponent<MudAlert>(50);
            b.AddComponentParameter(51, "Severity", Severity.Warning);
            b.AddComponentParameter(52, "Variant", Variant.Outlined);
            b.AddComponentParameter(53, "Dense", true);
            b.AddComponentParameter(54, "Class", "mt-3 share-report-password-warning");
            b.AddComponentParameter(55, "ChildContent", (RenderFragment)(a =>
            {
                a.OpenComponent<MudText>(56);
                a.AddComponentParameter(57, "Typo", Typo.body2);
                a.AddComponentParameter(58, "ChildContent", (RenderFragment)(t => t.AddContent(59,
                    "No account needed: anyone with BOTH the link and the password can open it until it expires.")));
                a.CloseComponent();

                // Adds the names warning only for report kinds that ReportKinds.HasNames flags.
                if (ReportKinds.HasNames(Snapshot.Report))
                {
                    a.OpenComponent<MudText>(60);
                    a.AddComponentParameter(61, "Typo", Typo.body2);
                    a.AddComponentParameter(62, "ChildContent", (RenderFragment)(t => t.AddContent(63,
                        "It contains staff and customer names — send it only to someone entitled to see them.")));
                    a.CloseComponent();
                }

                a.OpenComponent<MudText>(64);
                a.AddComponentParameter(65, "Typo", Typo.body2);
                a.AddComponentParameter(66, "ChildContent", (RenderFragment)(t => t.AddContent(67,
                    "Send the password separately from the link (the link by email, the password by phone or SMS).")));
                a.CloseComponent();

                // Adds a test-host note when DevHost.IsActive is true.
                if (DevHost.IsActive)
                {
                    a.OpenComponent<MudText>(68);
                    a.AddComponentParameter(69, "Typo", Typo.body2);
                    a.AddComponentParameter(70, "ChildContent", (RenderFragment)(t => t.AddContent(71,
                        "Password links made on waiter-dev open on waiter-dev, for testing — share with outsiders from app.example.")));
                    a.CloseComponent();
                }
            }));
            b.CloseComponent();
        }
        else
        {
            // Notes shown for sign-in links: who may open it, based on StoreCount, which counts
            // distinct SiteIds (two entries with the same SiteId count as one store).
            b.OpenElement(72, "div");
            b.AddAttribute(73, "class", "mt-3 share-report-notes");

            b.OpenComponent<MudText>(74);
            b.AddComponentParameter(75, "Typo", Typo.body2);
            b.AddComponentParameter(76, "ChildContent", (RenderFragment)(t => t.AddContent(77, WhoCanOpen)));
            b.CloseComponent();

            if (ReportKinds.HasNames(Snapshot.Report))
            {
                b.OpenComponent<MudText>(78);
                b.AddComponentParameter(79, "Typo", Typo.body2);
                b.AddComponentParameter(80, "ChildContent", (RenderFragment)(t => t.AddContent(81, "Contains staff and customer names.")));
                b.CloseComponent();
            }

            if (DevHost.IsActive)
            {
                b.OpenComponent<MudText>(82);
                b.AddComponentParameter(83, "Typo", Typo.body2);
                b.AddComponentParameter(84, "ChildContent", (RenderFragment)(t => t.AddContent(85, "Links made on waiter-dev open for staff accounts only.")));
                b.CloseComponent();
            }

            b.CloseElement();
        }

        // Both a link and a password present: the pair panel shows them together with the expiry.
        if (_result is { Link: { } pairLink, Password: { } password })
        {
            b.OpenComponent<ReportLinkPairPanel>(86);
            b.AddComponentParameter(87, "Link", pairLink);
            b.AddComponentParameter(88, "Password", password);
            b.AddComponentParameter(89, "ExpiresUtc", _result.ExpiresUtc);
            b.CloseComponent();
        }
        else if (_result?.Link is { } link)
        {
            // Link with no password: shown read-only, with the expiry date below it.
            b.OpenComponent<MudTextField<string>>(90);
            b.AddComponentParameter(91, "Value", link);
            b.AddComponentParameter(92, "ReadOnly", true);
            b.AddComponentParameter(93, "Variant", Variant.Outlined);
            b.AddComponentParameter(94, "Label", "Link");
            b.AddComponentParameter(95, "Class", "mt-3 share-report-link");
            b.CloseComponent();

            b.OpenComponent<MudText>(97);
            b.AddComponentParameter(98, "Typo", Typo.caption);
            b.AddComponentParameter(99, "Style", "opacity:0.8;");
            b.AddComponentParameter(100, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(101, "Expires ");
                // "d" formats the date as a short date in the current culture, after converting it
                // from UTC to local time.
                t.AddContent(102, _result.ExpiresUtc?.ToLocalTime().ToString("d"));
                t.AddContent(103, ". Whoever opens it signs in first; every opening is logged.");
            }));
            b.CloseComponent();
        }
        else
        {
            // No link yet: the lifetime picker is shown, whether this is the first attempt or
            // after an error.
            b.OpenElement(104, "div");
            b.AddAttribute(105, "class", "d-flex align-center flex-wrap mt-3");
            b.AddAttribute(106, "style", "gap:8px;");

            b.OpenComponent<MudText>(107);
            b.AddComponentParameter(108, "Typo", Typo.body2);
            b.AddComponentParameter(109, "ChildContent", (RenderFragment)(t => t.AddContent(110, "Expires after")));
            b.CloseComponent();

            b.OpenComponent<MudToggleGroup<int>>(112);
            b.AddComponentParameter(113, "Color", Color.Primary);
            b.AddComponentParameter(114, "Size", Size.Small);
            b.AddComponentParameter(115, "Disabled", _busy);
            b.AddComponentParameter(116, "CheckMark", false);
            b.AddComponentParameter(117, "SelectionMode", SelectionMode.SingleSelection);
            b.AddComponentParameter(118, "Class", "share-report-days");
            b.AddComponentParameter(119, "Value", _days);
            // Writes the picked lifetime back into _days, which CreateAsync passes to the service.
            b.AddComponentParameter(120, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _days = value));
            b.AddComponentParameter(121, "ChildContent", (RenderFragment)(g =>
            {
                // One toggle per allowed lifetime. Reusing sequence 122 inside the loop is how
                // Blazor expects repeated content to be numbered.
                foreach (var days in _choices)
                {
                    g.OpenComponent<MudToggleItem<int>>(122);
                    g.AddComponentParameter(123, "Value", days);
                    g.AddComponentParameter(124, "ChildContent", (RenderFragment<bool>)(_ => t =>
                    {
                        t.AddContent(125, days);
                        // Example: 1 gives "1 day" and 30 gives "30 days".
                        t.AddContent(126, days == 1 ? " day" : " days");
                    }));
                    g.CloseComponent();
                }
            }));
            b.CloseComponent();

            b.CloseElement();
        }

        // While busy, the spinner and the current step text are shown.
        if (_busy)
        {
            b.OpenElement(127, "div");
            b.AddAttribute(128, "class", "d-flex align-center mt-3");
            b.AddAttribute(129, "style", "gap:8px;");

            b.OpenComponent<MudProgressCircular>(130);
            b.AddComponentParameter(131, "Size", Size.Small);
            b.AddComponentParameter(132, "Indeterminate", true);
            b.CloseComponent();

            b.OpenComponent<MudText>(134);
            b.AddComponentParameter(135, "Typo", Typo.body2);
            b.AddComponentParameter(136, "ChildContent", (RenderFragment)(t => t.AddContent(137, _step)));
            b.CloseComponent();

            b.CloseElement();
            // Returns early so that an error from the earlier attempt is hidden while a new one
            // runs.
            return;
        }

        // Set by a failed result from the service or by the exception handler in CreateAsync.
        var error = _result?.Error;
        if (error != null)
        {
            b.OpenComponent<MudAlert>(138);
            b.AddComponentParameter(139, "Severity", Severity.Warning);
            b.AddComponentParameter(140, "Variant", Variant.Outlined);
            b.AddComponentParameter(141, "Dense", true);
            b.AddComponentParameter(142, "Class", "mt-3 share-report-error");
            b.AddComponentParameter(143, "ChildContent", (RenderFragment)(t => t.AddContent(144, error)));
            b.CloseComponent();
        }
    }

    /// <summary>
    /// Three button sets: the result actions once a link exists, Close alone when SignInAgain is
    /// set, and otherwise Cancel plus Create.
    /// </summary>
    private void RenderActions(RenderTreeBuilder b)
    {
        if (_result?.Link != null)
        {
            b.OpenComponent<MudButton>(146);
            b.AddComponentParameter(147, "Variant", Variant.Text);
            b.AddComponentParameter(148, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMine));
            b.AddComponentParameter(149, "ChildContent", (RenderFragment)(t => t.AddContent(150, "Your shared links")));
            b.CloseComponent();

            // Copy is offered only for links without a password; password links are shown through
            // ReportLinkPairPanel instead.
            if (_result.Password == null)
            {
                b.OpenComponent<MudButton>(151);
                b.AddComponentParameter(152, "Variant", Variant.Outlined);
                b.AddComponentParameter(153, "Color", Color.Primary);
                b.AddComponentParameter(154, "StartIcon", Icons.Material.Filled.ContentCopy);
                b.AddComponentParameter(155, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
                b.AddComponentParameter(156, "ChildContent", (RenderFragment)(t => t.AddContent(157, "Copy")));
                b.CloseComponent();
            }

            b.OpenComponent<MudButton>(158);
            // Close rather than Cancel, since the share has already been made.
            b.AddComponentParameter(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
            b.AddComponentParameter(160, "ChildContent", (RenderFragment)(t => t.AddContent(161, "Close")));
            b.CloseComponent();
            return;
        }

        if (SignInAgain)
        {
            b.OpenComponent<MudButton>(162);
            // Nothing was started in this mode, so it dismisses without touching _cts.
            b.AddComponentParameter(163, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
            b.AddComponentParameter(164, "ChildContent", (RenderFragment)(t => t.AddContent(165, "Close")));
            b.CloseComponent();
            return;
        }

        b.OpenComponent<MudButton>(166);
        // Wired to Cancel, which also stops any call still in flight.
        b.AddComponentParameter(167, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddComponentParameter(168, "ChildContent", (RenderFragment)(t => t.AddContent(169, "Cancel")));
        b.CloseComponent();

        b.OpenComponent<MudButton>(171);
        b.AddComponentParameter(172, "Variant", Variant.Filled);
        b.AddComponentParameter(173, "Color", Color.Primary);
        b.AddComponentParameter(174, "StartIcon", Icons.Material.Filled.Link);
        b.AddComponentParameter(175, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAsync));
        // Disabled while a call runs, and whenever there are no lifetimes to choose from.
        b.AddComponentParameter(176, "Disabled", _busy || _choices.Count == 0);
        // The label switches to "Try again" while a pending Retry exists, since that click
        // re-uploads the pending share instead of creating a new one.
        b.AddComponentParameter(177, "ChildContent", (RenderFragment)(t => t.AddContent(178, _result?.Retry != null ? "Try again" : "Create link")));
        b.CloseComponent();
    }
}
