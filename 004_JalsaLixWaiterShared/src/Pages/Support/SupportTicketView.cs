/*
 * Shows one support request from the Directory service. OnParametersSetAsync loads only when the
 * route Id changes. LoadAsync first resolves the support gate, then fetches the ticket when the
 * gate is ready. Body draws a back button, then a spinner, the gate alert, an error, or the ticket
 * with its messages, the staff Reply section and the follow-up form. Sending a follow-up and
 * approving a reply share _busy with the reply-photos component; it disables their controls and
 * stops a second submit. The full-size photo viewer opens when a thumbnail click sets _viewAt.
 */
using JalsaLix.Waiter.Shared.Components.Support;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Support;

/// <summary>
/// One Get help request: its messages, a follow-up with photos, and for support staff the draft
/// reply's photos and, where the request waits for it, the reply's approval with a verdict on the
/// advice. Back leads where the user came from, else to the list last seen.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/support/{Id}")]
public class SupportTicketView : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private LocalHostMode Local { get; set; } = default!;
    [Inject] private DirectorySession DirSession { get; set; } = default!;
    [Inject] private DirectorySitesService DirSites { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string Id { get; set; } = "";

    /// <summary>from= where Back leads.</summary>
    [SupplyParameterFromQuery(Name = "from")]
    public string? From { get; set; }

    /// <summary>
    /// Null while the gate is being resolved, and Body shows a spinner for as long as it is null.
    /// </summary>
    private SupportGate? _gate;
    private SupportTicket? _ticket;
    /// <summary>
    /// The Id a load last started for. It is set before any await, so a parameter update with the
    /// same Id while that load runs does not start another.
    /// </summary>
    private string? _loadedId;
    private string? _error;
    /// <summary>
    /// Set by SendAsync, ApproveAsync and, through OnBusy, the reply-photos component. It disables
    /// the text fields, picker and buttons.
    /// </summary>
    private bool _busy;

    private string _text = "";
    private string? _followError;
    /// <summary>
    /// Filled by the reference capture in FollowUp, so it is null until that section has rendered.
    /// </summary>
    private SupportPhotoPicker? _picker;

    /// <summary>
    /// Seeded from the draft text only while null, so reloads never overwrite what staff typed.
    /// ApproveAsync resets it so the next load seeds it again.
    /// </summary>
    private string? _reply;
    /// <summary>
    /// Holds one of the SupportVerdicts values. Null means no choice yet, and ApproveAsync refuses
    /// while it is null.
    /// </summary>
    private string? _verdict;
    private string? _approveError;

    /// <summary>The message photo open in the full-size view, by id.</summary>
    private string? _viewAt;
    /// <summary>
    /// Incremented whenever reply media fails to load. Both the viewer and the reply photos receive
    /// it, so each failure reaches them as a new value.
    /// </summary>
    private int _pictureTry;

    /// <summary>
    /// Falls back in order: the from= path when BackPath accepts it, then the last list path, then
    /// "support".
    /// </summary>
    private string Back => SupportRequests.BackPath(From) ?? DirSites.SupportListPath ?? "support";
    /// <summary>
    /// True only when the config says so. A missing gate or config counts as false.
    /// </summary>
    private bool Staff => _gate?.Config?.SupportStaff == true;

    /// <summary>
    /// A parameter update with the same Id keeps the loaded ticket and all typed text.
    /// </summary>
    protected override Task OnParametersSetAsync()
        => _loadedId == Id ? Task.CompletedTask : LoadAsync();

    /// <summary>A plain click on a photo opens the full-size view rather than following its link.</summary>
    protected override Task OnAfterRenderAsync(bool firstRender)
        => firstRender ? SupportPhotoViewer.GuardTilesAsync(JS) : Task.CompletedTask;

    private async Task LoadAsync()
    {
        _loadedId = Id;
        // Clearing the gate first makes Body show the spinner while the reload runs.
        _gate = null;
        _gate = await SupportRequests.GateAsync(DirSites, DirSession, Local.IsActive, false);
        // The ticket is fetched only behind a ready gate. Otherwise Body shows the gate's alert.
        if (_gate.Ready) await LoadTicketAsync();
    }

    private async Task LoadTicketAsync()
    {
        var r = await DirSites.GetSupportTicketAsync(Id);
        if (r.Ok)
        {
            _ticket = r.Value;
            _error = null;
            _reply ??= r.Value.Staff?.Draft?.Text;
            return;
        }
        // NotSignedIn turns the gate into the sign-in state. Other failures set _error and keep
        // any ticket already loaded. Body shows _error only while no ticket is loaded.
        if (r.Status == DirectoryCallStatus.NotSignedIn) _gate = new SupportGate(SupportGateKind.SignIn, null);
        else _error = SupportRequests.Refusal(r);
    }

    /// <summary>Adds the follow-up: the message first, then its photos to the addresses it got, then the check.</summary>
    private async Task SendAsync()
    {
        var cfg = _gate!.Config!;
        if (_busy) return;
        var text = _text.Trim();
        // The text is trimmed before the checks, so whitespace alone is refused. With a ReplyMax
        // of 2000, a 2001-character text is refused and the message shows "2,000".
        if (text.Length == 0) { _followError = "Say what you want to add."; return; }
        if (text.Length > cfg.ReplyMax) { _followError = $"That's too long - {cfg.ReplyMax:N0} characters at most."; return; }
        _busy = true;
        _followError = null;
        try
        {
            var photos = _picker?.Count ?? 0;
            // The photo count goes with the message, and the answer returns the upload addresses
            // for that many photos.
            var answer = await DirSites.AddSupportFollowUpAsync(Id, new SupportNewMessage(text, photos));
            if (!answer.Ok)
            {
                _followError = SupportRequests.Refusal(answer);
                if (answer.Status == DirectoryCallStatus.NotSignedIn) _gate = new SupportGate(SupportGateKind.SignIn, null);
                return;
            }
            var failed = 0;
            if (photos > 0 && _picker is not null)
            {
                // UploadAsync returns the number of photos that failed to upload.
                failed = await _picker.UploadAsync(answer.Value.Uploads ?? [], null, null);
                var uploaded = await DirSites.MarkSupportUploadedAsync(answer.Value.Message.Id);
                // The larger of the upload failures and the photos rejected on the check wins. For
                // example, 1 failed upload and 2 rejected photos give 2.
                if (uploaded.Ok) failed = Math.Max(failed, uploaded.Value.Photos?.Count(p => p.Status == "rejected") ?? 0);
                await _picker.ClearAsync();
            }
            // The text is cleared only after the message is accepted. On a refusal it stays, so
            // the user can send it again.
            _text = "";
            Snackbar.Add(SupportRequests.SentWords(true, failed, 0, 0, false, 0, 0), failed == 0 ? Severity.Success : Severity.Warning);
            // The new message is shown by reloading the whole ticket.
            await LoadTicketAsync();
        }
        finally { _busy = false; }
    }

    /// <summary>Approves the reply with the draft's photos and the verdict on the advice.</summary>
    private async Task ApproveAsync()
    {
        var text = _reply?.Trim() ?? "";
        // The checks come before the busy test, so a missing reply or verdict is reported even
        // while the page is busy.
        if (text.Length == 0) { _approveError = "Write the reply."; return; }
        if (_verdict is null) { _approveError = "Say whether the advice was right."; return; }
        if (_busy) return;
        _busy = true;
        _approveError = null;
        try
        {
            // Only the draft photos that Sendable returns go with the approval, by id.
            var photos = SupportReplyPhotos.Sendable(_ticket?.Staff?.Draft).Select(p => p.Id).ToList();
            var answer = await DirSites.ApproveSupportTicketAsync(Id, new SupportApprove(text, _verdict, photos));
            if (!answer.Ok) { _approveError = SupportRequests.Refusal(answer); return; }
            // The answer carries the updated ticket, so no reload is needed.
            _ticket = answer.Value;
            _reply = null;
            _verdict = null;
            Snackbar.Add("The reply went to the venue.", Severity.Success);
        }
        finally { _busy = false; }
    }

    private void DraftChanged(SupportReplyPhotos.DraftAnswer a)
    {
        // Answers for another ticket, or arriving when there is no staff view, are ignored.
        // Otherwise only Draft is replaced, through with-expressions that copy the rest of the
        // ticket.
        if (a.TicketId == Id && _ticket?.Staff is { } staff)
            _ticket = _ticket with { Staff = staff with { Draft = a.Draft } };
    }

    /// <summary>Every ready photo of the messages, for the full-size view.</summary>
    private List<SupportPhotoViewer.Photo> ViewPhotos => (_ticket?.Messages ?? [])
        .SelectMany(m => m.Photos.Where(p => p.Url is not null && p.Status == "ready")
            .Select(p => new SupportPhotoViewer.Photo(p.Id, p.Url, m.Author, p.ThumbUrl, p.Width, p.Height)))
        .ToList();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, nameof(PageTitle.ChildContent), (RenderFragment)(t => t.AddContent(2, "Get help")));
        b.CloseComponent();
        b.OpenComponent<SupportFrame>(3);
        b.AddComponentParameter(4, nameof(SupportFrame.ChildContent), (RenderFragment)Body);
        b.CloseComponent();
    }

    private void Body(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, nameof(MudButton.Variant), Variant.Text);
        b.AddComponentParameter(2, nameof(MudButton.Size), Size.Small);
        b.AddComponentParameter(3, nameof(MudButton.StartIcon), Icons.Material.Filled.ArrowBack);
        b.AddComponentParameter(4, nameof(MudButton.Href), Back);
        b.AddComponentParameter(5, nameof(MudButton.Class), "support-back mb-1");
        b.AddComponentParameter(6, nameof(MudButton.Style), "text-transform:none;");
        b.AddComponentParameter(7, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(8, SupportRequests.BackLabel(Back))));
        b.CloseComponent();

        // The spinner shows while the gate is unknown, and also while a ready gate has produced
        // neither a ticket nor an error.
        if (_gate is null || (_gate.Ready && _ticket is null && _error is null))
        {
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "support-center");
            b.OpenComponent<MudProgressCircular>(11);
            b.AddComponentParameter(12, nameof(MudProgressCircular.Indeterminate), true);
            b.CloseComponent();
            b.CloseElement();
            return;
        }
        if (!_gate.Ready)
        {
            b.OpenComponent<SupportGateAlert>(13);
            b.AddComponentParameter(14, nameof(SupportGateAlert.Gate), _gate);
            // Gives the gate alert this request's own path as Back.
            b.AddComponentParameter(15, nameof(SupportGateAlert.Back), "support/" + Id);
            // Retry runs the whole LoadAsync again, gate included.
            b.AddComponentParameter(16, nameof(SupportGateAlert.OnRetry), EventCallback.Factory.Create(this, LoadAsync));
            b.CloseComponent();
            return;
        }
        // With a ready gate and no ticket, the load failed, so only the error is shown.
        if (_ticket is not { } t)
        {
            Alert(b, 17, _error, Severity.Warning);
            return;
        }

        // The heading: number, status, site and when it was asked.
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "d-flex align-center mb-1 flex-wrap");
        b.AddAttribute(22, "style", "gap:8px;");
        b.OpenComponent<MudText>(23);
        b.AddComponentParameter(24, nameof(MudText.Typo), Typo.h6);
        b.AddComponentParameter(25, nameof(MudText.Class), "flex-grow-1");
        // A ticket without a number is headed just "Request".
        b.AddComponentParameter(26, nameof(MudText.ChildContent), (RenderFragment)(x => x.AddContent(27, t.Number is { } n ? $"Request #{n}" : "Request")));
        b.CloseComponent();
        b.OpenComponent<MudChip<string>>(28);
        b.AddComponentParameter(29, nameof(MudChip<string>.Size), Size.Small);
        b.AddComponentParameter(30, nameof(MudChip<string>.Variant), Variant.Outlined);
        b.AddComponentParameter(31, nameof(MudChip<string>.Color), SupportHome.StatusColor(t.Status));
        b.AddComponentParameter(32, nameof(MudChip<string>.Class), "support-status");
        b.AddComponentParameter(33, nameof(MudChip<string>.ChildContent), (RenderFragment)(x => x.AddContent(34, SupportRequests.StatusLabel(t.Status, Staff))));
        b.CloseComponent();
        b.CloseElement();
        b.OpenComponent<MudText>(35);
        b.AddComponentParameter(36, nameof(MudText.Typo), Typo.caption);
        b.AddComponentParameter(37, nameof(MudText.Class), "mud-text-secondary d-block mb-3");
        b.AddComponentParameter(38, nameof(MudText.ChildContent), (RenderFragment)(x => x.AddContent(39,
            $"{t.SiteName} · asked {t.CreatedUtc.ToLocalTime():g}" + (t.Staff is { } s ? $" by {s.FiledBy}" : ""))));
        b.CloseComponent();

        foreach (var m in t.Messages)
        {
            b.OpenElement(40, "div");
            b.SetKey(m.Id);
            b.AddContent(41, Message(m));
            b.CloseElement();
        }

        // The Reply section appears only for a staff view. The follow-up form always appears.
        if (t.Staff is { } staff) Reply(b, t, staff);
        FollowUp(b);

        // The viewer opens only when _viewAt is set and at least one ready photo exists. Closing
        // it clears _viewAt.
        if (_viewAt is { } start && ViewPhotos is { Count: > 0 } photos)
        {
            b.OpenComponent<SupportPhotoViewer>(42);
            b.AddComponentParameter(43, nameof(SupportPhotoViewer.Photos), photos);
            b.AddComponentParameter(44, nameof(SupportPhotoViewer.Start), start);
            b.AddComponentParameter(45, nameof(SupportPhotoViewer.Label), "The request's photos");
            b.AddComponentParameter(46, nameof(SupportPhotoViewer.OnClose), EventCallback.Factory.Create(this, () => _viewAt = null));
            b.AddComponentParameter(47, nameof(SupportPhotoViewer.Try), _pictureTry);
            b.CloseComponent();
        }
    }

    /// <summary>One message: who and when, its text, its photos, voice notes and videos.</summary>
    private RenderFragment Message(SupportMessage m) => b =>
    {
        b.OpenComponent<MudPaper>(0);
        b.AddComponentParameter(1, nameof(MudPaper.Elevation), 1);
        b.AddComponentParameter(2, nameof(MudPaper.Class), "pa-3 mb-2 support-message");
        b.AddComponentParameter(3, nameof(MudPaper.ChildContent), (RenderFragment)(c =>
        {
            c.OpenElement(4, "div");
            c.AddAttribute(5, "class", "support-row__meta mb-1");
            // Messages without an author are labelled as JalsaLix support.
            c.AddContent(6, $"{m.Author ?? "JalsaLix support"} · {m.CreatedUtc.ToLocalTime():g}");
            c.CloseElement();
            c.OpenComponent<SupportMarkdown>(7);
            c.AddComponentParameter(8, nameof(SupportMarkdown.Text), m.Text);
            c.CloseComponent();
            // Only ready photos are shown. The thumbnail falls back to the full URL, and the link
            // opens the full image in a new tab.
            foreach (var p in m.Photos.Where(p => p.Status == "ready"))
            {
                c.OpenElement(9, "a");
                c.SetKey(p.Id);
                c.AddAttribute(10, "href", p.Url);
                c.AddAttribute(11, "target", "_blank");
                c.AddAttribute(12, "data-photo-viewer");
                // The viewer opens on this photo only when PlainClick accepts the event. Any other
                // click is left to the link.
                c.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => { if (SupportPhotoViewer.PlainClick(e)) _viewAt = p.Id; }));
                c.OpenElement(15, "img");
                c.AddAttribute(16, "src", p.ThumbUrl ?? p.Url);
                c.AddAttribute(17, "alt", "Photo");
                c.AddAttribute(18, "style", "height:72px; margin:6px 6px 0 0; border-radius:4px;");
                c.CloseElement();
                c.CloseElement();
            }
            // Missing voice or video lists are treated as empty.
            foreach (var v in m.Voice ?? [])
            {
                c.OpenElement(19, "audio");
                c.AddAttribute(20, "controls", true);
                c.AddAttribute(21, "src", v.Url);
                c.AddAttribute(22, "class", "d-block mt-2");
                c.CloseElement();
            }
            foreach (var v in m.Video ?? [])
            {
                c.OpenElement(23, "video");
                c.AddAttribute(24, "controls", true);
                c.AddAttribute(25, "src", v.Url);
                c.AddAttribute(26, "poster", v.Poster);
                c.AddAttribute(27, "style", "max-width:100%;");
                c.AddAttribute(28, "class", "d-block mt-2");
                c.CloseElement();
            }
        }));
        b.CloseComponent();
    };

    /// <summary>Support staff: the draft reply's photos and, where the request waits for it, the approval.</summary>
    private void Reply(RenderTreeBuilder b, SupportTicket t, SupportStaffView staff)
    {
        b.OpenComponent<SupportSection>(50);
        b.AddComponentParameter(51, nameof(SupportSection.Name), "reply");
        b.AddComponentParameter(52, nameof(SupportSection.Title), "Reply");
        b.AddComponentParameter(53, nameof(SupportSection.Icon), Icons.Material.Filled.Reply);
        b.AddComponentParameter(54, nameof(SupportSection.Class), "mt-3");
        b.AddComponentParameter(55, nameof(SupportSection.ChildContent), (RenderFragment)(c =>
        {
            // The approval controls appear only when CanApprove is true; null counts as false.
            if (staff.CanApprove == true)
            {
                TextField(c, 56, "The reply", _reply, v => _reply = v, 4, "support-reply-text");
                c.OpenComponent<MudRadioGroup<string>>(57);
                c.AddComponentParameter(58, nameof(MudRadioGroup<string>.Value), _verdict);
                c.AddComponentParameter(59, nameof(MudRadioGroup<string>.ValueChanged), EventCallback.Factory.Create<string>(this, v => _verdict = v));
                c.AddComponentParameter(60, nameof(MudRadioGroup<string>.Class), "support-verdict");
                c.AddComponentParameter(61, nameof(MudRadioGroup<string>.ChildContent), (RenderFragment)(r =>
                {
                    Radio(r, 62, SupportVerdicts.Right, "The advice applies");
                    Radio(r, 63, SupportVerdicts.Partly, "It only partly applies");
                    Radio(r, 64, SupportVerdicts.Wrong, "It doesn't apply");
                }));
                c.CloseComponent();
            }
            c.OpenComponent<SupportReplyPhotos>(65);
            c.AddComponentParameter(66, nameof(SupportReplyPhotos.TicketId), t.Id);
            c.AddComponentParameter(67, nameof(SupportReplyPhotos.Draft), staff.Draft);
            c.AddComponentParameter(68, nameof(SupportReplyPhotos.Config), _gate!.Config!);
            c.AddComponentParameter(69, nameof(SupportReplyPhotos.Disabled), _busy);
            c.AddComponentParameter(70, nameof(SupportReplyPhotos.PageBusy), _busy);
            // OnDraft keeps the page's copy of the draft current, and OnBusy lets the component
            // set the page's _busy during its own work.
            c.AddComponentParameter(71, nameof(SupportReplyPhotos.OnDraft), EventCallback.Factory.Create<SupportReplyPhotos.DraftAnswer>(this, DraftChanged));
            c.AddComponentParameter(72, nameof(SupportReplyPhotos.OnBusy), EventCallback.Factory.Create<bool>(this, v => _busy = v));
            // OnReload refetches the ticket without resolving the gate again.
            c.AddComponentParameter(73, nameof(SupportReplyPhotos.OnReload), EventCallback.Factory.Create(this, LoadTicketAsync));
            c.AddComponentParameter(74, nameof(SupportReplyPhotos.PictureTry), _pictureTry);
            c.AddComponentParameter(75, nameof(SupportReplyPhotos.OnMediaFailed), EventCallback.Factory.Create(this, () => _pictureTry++));
            c.CloseComponent();
            if (staff.CanApprove == true)
            {
                Alert(c, 76, _approveError, Severity.Warning);
                Action(c, 78, "Approve the reply", ApproveAsync, "support-approve");
            }
        }));
        b.CloseComponent();
    }

    /// <summary>The follow-up: a few words, with photos if they help.</summary>
    private void FollowUp(RenderTreeBuilder b)
    {
        var cfg = _gate!.Config!;
        b.OpenComponent<SupportSection>(80);
        b.AddComponentParameter(81, nameof(SupportSection.Name), "followup");
        b.AddComponentParameter(82, nameof(SupportSection.Title), "Add to this request");
        b.AddComponentParameter(83, nameof(SupportSection.Icon), Icons.Material.Filled.AddComment);
        b.AddComponentParameter(84, nameof(SupportSection.Class), "mt-3");
        b.AddComponentParameter(85, nameof(SupportSection.ChildContent), (RenderFragment)(c =>
        {
            // A null from the field is stored as "", so SendAsync can trim _text safely.
            TextField(c, 86, "What else should support know?", _text, v => _text = v ?? "", 3, "support-followup-text");
            c.OpenComponent<SupportPhotoPicker>(87);
            c.AddComponentParameter(88, nameof(SupportPhotoPicker.Max), cfg.MaxPhotos);
            c.AddComponentParameter(89, nameof(SupportPhotoPicker.MaxPx), cfg.MaxPhotoPx);
            c.AddComponentParameter(90, nameof(SupportPhotoPicker.MaxBytes), cfg.MaxPhotoBytes);
            c.AddComponentParameter(91, nameof(SupportPhotoPicker.Disabled), _busy);
            c.AddComponentParameter(92, nameof(SupportPhotoPicker.PasteInto), ".support-followup-text");
            // The captured picker is what SendAsync counts, uploads from and clears.
            c.AddComponentReferenceCapture(93, r => _picker = (SupportPhotoPicker)r);
            c.CloseComponent();
            Alert(c, 94, _followError, Severity.Warning);
            Action(c, 96, "Send", SendAsync, "support-followup-send");
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Parameter sequence numbers are offset by 1000 from the component's, so they cannot clash
    /// with the caller's numbers. For example, seq 86 uses 1086 to 1093. Immediate makes _text or
    /// _reply update on every keystroke.
    /// </summary>
    private void TextField(RenderTreeBuilder b, int seq, string label, string? value, Action<string?> set, int lines, string cls)
    {
        b.OpenComponent<MudTextField<string>>(seq);
        b.AddComponentParameter(seq + 1000, nameof(MudTextField<string>.Label), label);
        b.AddComponentParameter(seq + 1001, nameof(MudTextField<string>.Value), value);
        b.AddComponentParameter(seq + 1002, nameof(MudTextField<string>.ValueChanged), EventCallback.Factory.Create(this, set));
        b.AddComponentParameter(seq + 1003, nameof(MudTextField<string>.Lines), lines);
        b.AddComponentParameter(seq + 1004, nameof(MudTextField<string>.Variant), Variant.Outlined);
        b.AddComponentParameter(seq + 1005, nameof(MudTextField<string>.Immediate), true);
        b.AddComponentParameter(seq + 1006, nameof(MudTextField<string>.Disabled), _busy);
        b.AddComponentParameter(seq + 1007, nameof(MudTextField<string>.Class), "mb-2 " + cls);
        b.CloseComponent();
    }

    /// <summary>
    /// Uses the same 1000 offset as TextField. The label sits at sequence 0 inside its own
    /// fragment.
    /// </summary>
    private static void Radio(RenderTreeBuilder b, int seq, string value, string label)
    {
        b.OpenComponent<MudRadio<string>>(seq);
        b.AddComponentParameter(seq + 1000, nameof(MudRadio<string>.Value), value);
        b.AddComponentParameter(seq + 1001, nameof(MudRadio<string>.ChildContent), (RenderFragment)(t => t.AddContent(0, label)));
        b.CloseComponent();
    }

    /// <summary>
    /// A null text draws nothing, so callers can pass their error field directly.
    /// </summary>
    private static void Alert(RenderTreeBuilder b, int seq, string? text, Severity severity)
    {
        if (text is null) return;
        b.OpenComponent<MudAlert>(seq);
        b.AddComponentParameter(seq + 1000, nameof(MudAlert.Severity), severity);
        b.AddComponentParameter(seq + 1001, nameof(MudAlert.Class), "mt-2");
        b.AddComponentParameter(seq + 1002, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(0, text)));
        b.CloseComponent();
    }

    /// <summary>
    /// The button is disabled while _busy is set, which blocks a second submit from the same page.
    /// </summary>
    private void Action(RenderTreeBuilder b, int seq, string text, Func<Task> onClick, string cls)
    {
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1000, "class", "support-actions mt-2");
        b.OpenComponent<MudButton>(seq + 1001);
        b.AddComponentParameter(seq + 1002, nameof(MudButton.Variant), Variant.Filled);
        b.AddComponentParameter(seq + 1003, nameof(MudButton.Color), Color.Primary);
        b.AddComponentParameter(seq + 1004, nameof(MudButton.Disabled), _busy);
        b.AddComponentParameter(seq + 1005, nameof(MudButton.Class), cls);
        b.AddComponentParameter(seq + 1006, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddComponentParameter(seq + 1007, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(0, text)));
        b.CloseComponent();
        b.CloseElement();
    }
}
