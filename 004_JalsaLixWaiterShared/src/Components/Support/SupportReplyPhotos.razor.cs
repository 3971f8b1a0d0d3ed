#nullable enable
namespace JalsaLix.Waiter.Shared.Components.Support;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

/// Adding, choosing and removing the photos a support reply goes with.
/// A pick uploads every chosen file to the draft, then has the server
/// check the lot, so a rejected file can't travel with the reply.
public partial class SupportReplyPhotos : IDisposable
{
    public sealed record DraftAnswer(string TicketId, SupportDraft? Draft);

    [Parameter, EditorRequired] public string TicketId { get; set; } = "";
    [Parameter, EditorRequired] public SupportDraft? Draft { get; set; }
    [Parameter, EditorRequired] public SupportConfig Config { get; set; } = default!;
    [Parameter] public bool Disabled { get; set; }
    /// The page's busy flag: while it's set, a pick waits and a remove is
    /// ignored.
    [Parameter] public bool PageBusy { get; set; }
    [Parameter] public EventCallback<DraftAnswer> OnDraft { get; set; }
    [Parameter] public EventCallback<bool> OnBusy { get; set; }
    [Parameter] public EventCallback OnReload { get; set; }
    [Parameter] public string? PasteInto { get; set; }

    /// Raised when a photo itself fails to load.
    [Parameter] public EventCallback OnMediaFailed { get; set; }
    /// Bumped to retry loading the photos; a new value forgets which
    /// thumbs failed.
    [Parameter] public int PictureTry { get; set; }
    /// Raised the first time a tile's thumb fails; the tile then shows the
    /// full photo instead.
    [Parameter] public EventCallback OnThumbFailed { get; set; }
    readonly HashSet<string> _thumbFailed = [];
    /// The PictureTry value _thumbFailed was collected under.
    int _thumbsTry;

    SupportPhotoPicker? _picker;
    /// What the working line under the picker says right now.
    string? _step;
    bool _working;
    bool _waiting;
    bool _disposed;
    /// The photo open in the full-size view, by id.
    string? _viewAt;
    readonly HashSet<string> _uploading = [];

    /// <summary>
    /// A failing full photo, or a second failure of a tile already switched off its thumb, counts
    /// as a media failure; the first thumb failure only records the id, and the tile falls back to
    /// the full photo.
    /// </summary>
    Task TileFailedAsync(SupportPhoto p) =>
        p.ThumbUrl is null || !_thumbFailed.Add(p.Id)
            ? OnMediaFailed.InvokeAsync()
            : OnThumbFailed.InvokeAsync();

    // The photos that go with the reply: pending or ready.
    public static List<SupportPhoto> Sendable(SupportDraft? draft) =>
        (draft?.Photos ?? []).Where(p => p.Status is "pending" or "ready").ToList();

    /// What the sheet's rows show: Sendable() minus a photo whose
    /// upload is in flight.
    List<SupportPhoto> Shown => Sendable(Draft).Where(p => !_uploading.Contains(p.Id)).ToList();

    // The ready photos shown, into the full-size view - a still-arriving
    // tile has nothing to show yet.
    List<SupportPhotoViewer.Photo> ViewPhotos =>
        Shown.Where(p => p.Url is not null && p.Status == "ready")
            .Select(p => new SupportPhotoViewer.Photo(p.Id, p.Url!, "Draft reply", p.ThumbUrl,
                p.Width, p.Height)).ToList();

    /// A plain left-click opens the overlay; any other click is left to
    /// the anchor.
    void OpenPhoto(Microsoft.AspNetCore.Components.Web.MouseEventArgs e, string id)
    {
        // Modified or non-left clicks keep the anchor's own new-tab behaviour.
        if (SupportPhotoViewer.PlainClick(e)) _viewAt = id;
    }

    /// <summary>
    /// Holds only while this panel is alive and still shows the ticket a call was started for.
    /// </summary>
    bool Current(string ticketId) => !_disposed && ticketId == TicketId;

    protected override async Task OnParametersSetAsync()
    {
        // A new PictureTry forgets which thumbs failed.
        if (_thumbsTry != PictureTry) { _thumbsTry = PictureTry; _thumbFailed.Clear(); }
        // The full-size view closes when no photo is left to show.
        if (_viewAt is not null && ViewPhotos.Count == 0) _viewAt = null;
        // A pick that waited for the page to go idle runs now.
        if (_waiting && !PageBusy && !_working) { _waiting = false; await PickedAsync(); }
    }

    /// The picker's change: upload what it holds onto the draft in one
    /// pass, then have the server check it.
    async Task PickedAsync()
    {
        var picker = _picker;
        // One pass at a time, and an empty picker does nothing, so a change event raised by
        // ClearAsync itself never starts a pass.
        if (_working || picker is not { Count: > 0 }) return;
        if (PageBusy)
        {
            // The page is busy: hold the pick until it isn't.
            _waiting = true;
            Step(picker.Count == 1 ? "The photo goes up in a moment…" : "The photos go up in a moment…");
            return;
        }
        // The ticket is captured before any await, so a later TicketId change is noticed through
        // Current and the answer isn't applied to the wrong ticket.
        var ticketId = TicketId;
        _working = true;
        // Tell the page before the slow part starts.
        await OnBusy.InvokeAsync(true);
        int n = picker.Count, notUploaded = 0, notAccepted = 0;
        bool reload = false;
        try
        {
            Step(n == 1 ? "Adding the photo…" : $"Adding {n} photos…");
            var minted = await DirSites.AddSupportDraftPhotosAsync(ticketId, n);
            if (!minted.Ok)
            {
                if (Current(ticketId))
                {
                    Snackbar.Add(SupportRequests.Refusal(minted), Severity.Error);
                    // Stale: reload and try again.
                    reload = minted.Status == DirectoryCallStatus.Refused;
                }
            }
            else
            {
                var uploads = minted.Value!;
                // The minted ids are hidden from the tiles until the pass ends, so a slot that is
                // still uploading never shows as a tile that can be removed or opened.
                foreach (var u in uploads) _uploading.Add(u.AttachmentId);
                var failedAt = new List<int>();
                await picker.UploadAsync(uploads, Step, failedAt);
                Step(n == 1 ? "Checking the photo…" : "Checking the photos…");
                var checkedPhotos = await DirSites.MarkSupportDraftPhotosUploadedAsync(ticketId);
                if (checkedPhotos?.Ok is true && checkedPhotos.Value?.Draft is { } draft)
                {
                    notAccepted = checkedPhotos.Value.NotAccepted;
                    // A file the picker couldn't upload leaves a slot that can
                    // never finish: remove it while the draft still holds it as
                    // pending, and count it.
                    foreach (int at in failedAt)
                    {
                        string failedId = uploads[at].AttachmentId;
                        // Only a slot the check left as pending is removed and counted, so a slot
                        // the server already settled is neither counted twice nor removed by this
                        // pass.
                        if (draft.Photos is not { } shownAttachments ||
                            !shownAttachments.Any(p => p.Id == failedId && p.Status == "pending")) continue;
                        notUploaded++;
                        var cleaned = await DirSites.RemoveSupportDraftPhotoAsync(ticketId, failedId);
                        if (cleaned?.Ok is true && cleaned.Value is { } withoutSlot) draft = withoutSlot;
                    }
                    // Picked but not minted: no slot, still not uploaded.
                    notUploaded += Math.Max(0, n - uploads.Count);
                    if (Current(ticketId))
                    {
                        await picker.ClearAsync();
                        _uploading.Clear();
                        await OnDraft.InvokeAsync(new DraftAnswer(ticketId, draft));
                    }
                }
                else if (Current(ticketId))
                {
                    // Uploaded but the check didn't come back - the photos
                    // are on the draft (reload, don't re-upload), just pending.
                    Snackbar.Add("The photos went up but couldn't be checked yet - they show once they have arrived.", Severity.Warning);
                    reload = true;
                }
            }
        }
        finally
        {
            // Cleared again here because the success path only clears it while the ticket is
            // current; a failed or stale pass must not leave ids hidden for good.
            _uploading.Clear();
            _step = null;
            _working = false;
            if (!_disposed)
            {
                // The picker is emptied on every outcome, so the same files are never uploaded
                // again by a later change or by a held pick.
                if (picker.Count > 0) await picker.ClearAsync();
                await OnBusy.InvokeAsync(false);
            }
        }
        // Snackbars and the reload come after the busy flag is dropped, and only for the ticket
        // the pass began on; an answer after disposal or a ticket switch is dropped.
        if (!Current(ticketId)) return;
        if (notUploaded > 0) Snackbar.Add(NotUploadedWords(notUploaded), Severity.Warning);
        if (notAccepted > 0) Snackbar.Add(NotAcceptedWords(notAccepted), Severity.Warning);
        if (reload) await OnReload.InvokeAsync();
    }

    /// The upload's failure count, worded.
    internal static string NotUploadedWords(int failed) =>
        failed == 1
            ? "One photo didn't upload - check the connection and add it again."
            : $"{failed} photos didn't upload - check the connection and add them again.";

    /// The check's rejection count, worded.
    internal static string NotAcceptedWords(int lost) =>
        lost == 1
            ? "One photo wasn't accepted - try it again, or a screenshot of it."
            : $"{lost} photos weren't accepted - try them again, or screenshots of them.";

    async Task RemoveAsync(SupportPhoto p)
    {
        // A remove during a pass or while the page is busy is dropped, not queued.
        if (_working || PageBusy) return;
        var ticketId = TicketId;
        _working = true;
        await OnBusy.InvokeAsync(true);
        bool reload = false;
        try
        {
            var removed = await DirSites.RemoveSupportDraftPhotoAsync(ticketId, p.Id);
            // Returning here still runs the finally, so the busy flag is always released.
            if (!Current(ticketId)) return;
            if (removed?.Ok is true && removed.Value is { } draft)
                await OnDraft.InvokeAsync(new DraftAnswer(ticketId, draft));
            else if (removed!.Status == DirectoryCallStatus.Gone)
            {
                // Already gone: the reload shows what's really there.
                Snackbar.Add("That photo isn't on the draft any more.");
                reload = true;
            }
            else Snackbar.Add(SupportRequests.Refusal(removed), Severity.Error);
        }
        finally
        {
            _working = false;
            if (!_disposed) await OnBusy.InvokeAsync(false);
        }
        if (reload && Current(ticketId)) await OnReload.InvokeAsync();
    }

    /// The one working line: this panel's step while it works.
    void Step(string s)
    {
        // After disposal StateHasChanged must not be called, so late progress from an upload is
        // ignored.
        if (_disposed) return;
        _step = s;
        StateHasChanged();
    }

    // A late answer after disposal is dropped (see Current).
    public void Dispose() => _disposed = true;
}
