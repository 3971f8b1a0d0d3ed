/*
 * Shows one kitchen station's tickets as a grid of cards and keeps them current by re-reading the
 * board on a periodic timer that starts after the first load. LoadAsync is the only path that
 * refreshes the board: it stores the board, records each ticket id in _seen, and rings the chime
 * only for ids that appear after the first good board. Every button action goes through ActAsync,
 * which blocks overlapping actions with _busy, passes the call through the manager-PIN gate,
 * reports any refusal, then reloads the board and, when it is open, the recall list. Disposing
 * cancels the token that ends the polling loop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Pages.Kds;

/// <summary>
/// The kitchen display: the station's tickets as cards with their items and how long ago they were
/// sent (against the service's clock), polled every few seconds. Bump takes a ticket off the board
/// (all its items prepared); Recall last and the recall list bring bumped ones back. Each ticket
/// new to this screen plays the kitchen chime once, through the till's program.
/// </summary>
[Layout(typeof(LoginLayout))]
[Route("/kds")]
public class KdsScreen : ComponentBase, IDisposable
{
    [Inject] private JalsaLixApi Api { get; set; } = default!;
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private IDialogService Dialogs { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Last board read without error. It stays null until one lands, and LoadAsync uses that null
    /// to tell the first load from later ones.
    /// </summary>
    private KdsBoard_Api? _board;
    /// <summary>
    /// Message from the latest failed read. The next good read clears it, and the previous board
    /// stays on screen meanwhile.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Null while the recall panel is closed. Any list, even an empty one, means the panel is open
    /// and is re-read after each action.
    /// </summary>
    private List<KdsBumpedTicket_Api>? _recallList;
    /// <summary>
    /// Set for the length of one action, so a second tap is ignored and every button renders
    /// disabled.
    /// </summary>
    private bool _busy;
    // Every ticket this screen has shown: only one not among them chimes.
    private readonly HashSet<Guid> _seen = [];
    /// <summary>
    /// Cancelled in Dispose to end PollAsync.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>The station the board answered for; Guid.Empty (this screen) until then.</summary>
    private Guid Station => _board?.station_id ?? Guid.Empty;

    protected override async Task OnInitializedAsync()
    {
        // The first load runs before polling starts, so the timer period can come from the
        // station's poll_seconds.
        await LoadAsync();
        // Not awaited, so initialization finishes while the loop keeps running in the background.
        _ = PollAsync(_cts.Token);
    }

    private async Task PollAsync(CancellationToken ct)
    {
        try
        {
            // The period is fixed once, when polling starts. It takes poll_seconds from the board,
            // falls back to 3 when the first load failed, and never goes below 1 second, so 0
            // becomes 1.
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(Math.Max(1, _board?.config.poll_seconds ?? 3)));
            // Each tick runs LoadAsync on the renderer's context. Cancelling the token ends the
            // wait with OperationCanceledException, which is swallowed so the background task ends
            // quietly.
            while (await timer.WaitForNextTickAsync(ct))
                await InvokeAsync(LoadAsync);
        }
        catch (OperationCanceledException) { }
    }

    private async Task LoadAsync()
    {
        // On the first request Station is still Guid.Empty; after that it is the station_id
        // carried by the last good board.
        var r = await Api.GetKdsBoardAsync(new KdsTicketRequest_Api { cashregister_id = Station });
        // A failed call and a board flagged IsError are both failures. The previous board is kept
        // and only the error text changes.
        if (!r.Success || r.Value is not { IsError: false } board)
        {
            // Prefers the service's own message, then the transport error, then a fixed text.
            _error = r.Value?.Message ?? r.Error ?? "The kitchen board could not be read.";
            StateHasChanged();
            return;
        }
        // The first board only fills the screen; a ticket that arrives after it is new.
        var first = _board is null;
        // _seen.Add returns true only for an id not seen before, so this filter both records and
        // selects new tickets. The loop also runs on the first board to fill _seen, but it chimes
        // only on later boards and only when the station has sound on; three new tickets in one
        // poll chime three times.
        foreach (var t in board.tickets.Where(t => _seen.Add(t.ticket_id)))
            if (!first && board.config.new_ticket_sound) Till.NewTicketChime();
        _board = board;
        _error = null;
        StateHasChanged();
    }

    /// <summary>An action on the board, behind the manager's PIN where the station's gate asks for one.</summary>
    private async Task ActAsync(Func<string?, Task<ApiResult<KdsActionResponse_Api>>> call)
    {
        // Ignored while another action is running; the finally block clears the flag on every
        // exit, including a cancelled PIN prompt.
        if (_busy) return;
        _busy = true;
        try
        {
            // The call receives the PIN to send as override_pin. The three selectors give
            // TillGate.WithManagerPinAsync the response's error flag, code and message.
            var outcome = await TillGate.WithManagerPinAsync(Dialogs, Till, call, v => v.IsError, v => v.code, v => v.Message);
            // A cancelled PIN prompt returns without reloading anything.
            if (outcome.Cancelled) return;
            // A transport failure shows as an error and a refused action as a warning. In both
            // cases the board is reloaded next, so the screen shows what the service now holds.
            if (!outcome.Result.Success) Snackbar.Add(outcome.Result.Error, Severity.Error);
            else if (outcome.Result.Value is { IsError: true } refused) Snackbar.Add(refused.Message, Severity.Warning);
            await LoadAsync();
            // Re-read only when open, so a recalled ticket drops off the list and a newly bumped
            // one joins it.
            if (_recallList is not null) await OpenRecallListAsync();
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Marks every item on the card as Prepared, using the item ids from the last board read.
    /// </summary>
    private Task BumpAsync(KdsTicket_Api t) => ActAsync(pin => Api.KdsSetItemsAsync(new KdsSetItemsRequest_Api
    {
        ticket_id = t.ticket_id, action = KdsSetItemsRequest_Api.Prepared, cashregister_id = Station,
        item_ids = t.items.Select(i => i.item_id).ToList(), override_pin = pin,
    }));

    private Task RecallLastAsync()
    {
        // Made once per tap and captured by the lambda, so if the gate calls it again with a PIN,
        // the same op_id goes out.
        var opId = Guid.NewGuid();
        return ActAsync(pin => Api.KdsRecallLastAsync(new KdsRecallLastRequest_Api { cashregister_id = Station, op_id = opId, override_pin = pin }));
    }

    // A bumped ticket comes back by taking its items back to cooking.
    private Task RecallAsync(KdsBumpedTicket_Api t) => ActAsync(pin => Api.KdsSetItemsAsync(new KdsSetItemsRequest_Api
    {
        ticket_id = t.ticket_id, action = KdsSetItemsRequest_Api.RecallCooking, cashregister_id = Station, override_pin = pin,
    }));

    private async Task OpenRecallListAsync()
    {
        var r = await Api.GetKdsRecallListAsync(new KdsTicketRequest_Api { cashregister_id = Station });
        // On failure _recallList is left unchanged: an open panel keeps its old rows and a closed
        // one stays closed.
        if (r.Success && r.Value is { IsError: false } list) _recallList = list.tickets;
        else Snackbar.Add(r.Value?.Message ?? r.Error ?? "The recall list could not be read.", Severity.Error);
    }

    private Task ToggleRecallListAsync()
    {
        // Opening waits for the read; closing only drops the list.
        if (_recallList is null) return OpenRecallListAsync();
        _recallList = null;
        return Task.CompletedTask;
    }

    /// <summary>How long ago a ticket was sent, by the service's clock: m:ss.</summary>
    internal static string Age(ulong sent, ulong serverTime)
    {
        // Clamped at zero, so a send time ahead of the service clock shows 0:00 instead of
        // wrapping the unsigned subtraction. Example: sent 1000 and serverTime 1125 give 125
        // seconds, which shows as 2:05.
        var seconds = serverTime > sent ? serverTime - sent : 0;
        return $"{seconds / 60}:{seconds % 60:00}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, nameof(PageTitle.ChildContent), (RenderFragment)(t => t.AddContent(2, "Kitchen display")));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "kds-screen");
        b.AddAttribute(5, "style", "padding:12px;");

        // Header: the station, then recall.
        b.OpenElement(6, "div");
        b.AddAttribute(7, "class", "d-flex align-center mb-3");
        b.AddAttribute(8, "style", "gap:8px;");
        b.OpenComponent<MudText>(9);
        b.AddComponentParameter(10, nameof(MudText.Typo), Typo.h6);
        b.AddComponentParameter(11, nameof(MudText.Class), "flex-grow-1");
        b.AddComponentParameter(12, nameof(MudText.ChildContent), (RenderFragment)(t =>
            t.AddContent(13, $"{_board?.station_name ?? "Kitchen"} - {_board?.tickets.Count ?? 0} tickets")));
        b.CloseComponent();
        // Both header buttons take their disabled state from _busy through Button.
        Button(b, 14, "Recall last", RecallLastAsync, Variant.Outlined);
        Button(b, 15, _recallList is null ? "Recall list" : "Close recall list", ToggleRecallListAsync, Variant.Outlined);
        b.CloseElement();

        if (_error is not null)
        {
            b.OpenComponent<MudAlert>(16);
            b.AddComponentParameter(17, nameof(MudAlert.Severity), Severity.Warning);
            b.AddComponentParameter(18, nameof(MudAlert.Class), "mb-3");
            b.AddComponentParameter(19, nameof(MudAlert.ChildContent), (RenderFragment)(t => t.AddContent(20, _error)));
            b.CloseComponent();
        }

        // The recall panel renders above the ticket grid whenever it is open.
        if (_recallList is { } recall) RecallList(b, recall);

        if (_board is { } board)
        {
            b.OpenElement(21, "div");
            b.AddAttribute(22, "class", "kds-tickets");
            // Column count comes from the station config and is at least 1.
            b.AddAttribute(23, "style", $"display:grid; grid-template-columns:repeat({Math.Max(1, board.config.columns)}, minmax(0, 1fr)); gap:12px;");
            foreach (var t in board.tickets)
            {
                b.OpenElement(24, "div");
                // Keying each card by ticket id lets Blazor keep a card's elements when tickets
                // are added or removed between polls.
                b.SetKey(t.ticket_id);
                b.AddContent(25, Card(t, board.server_time));
                b.CloseElement();
            }
            b.CloseElement();
            // The empty message follows the (empty) grid; it shows only once a board has been
            // read.
            if (board.tickets.Count == 0)
            {
                b.OpenComponent<MudText>(26);
                b.AddComponentParameter(27, nameof(MudText.Class), "mud-text-secondary");
                b.AddComponentParameter(28, nameof(MudText.ChildContent), (RenderFragment)(t => t.AddContent(29, "No tickets waiting.")));
                b.CloseComponent();
            }
        }
        b.CloseElement();
    }

    private RenderFragment Card(KdsTicket_Api t, ulong serverTime) => b =>
    {
        b.OpenComponent<MudPaper>(0);
        b.AddComponentParameter(1, nameof(MudPaper.Elevation), 2);
        b.AddComponentParameter(2, nameof(MudPaper.Class), "pa-3 kds-ticket");
        b.AddComponentParameter(3, nameof(MudPaper.ChildContent), (RenderFragment)(c =>
        {
            c.OpenElement(4, "div");
            c.AddAttribute(5, "class", "d-flex align-center");
            c.AddAttribute(6, "style", "gap:8px; font-weight:600;");
            c.OpenElement(7, "span");
            c.AddAttribute(8, "class", "flex-grow-1 kds-ticket__number");
            c.AddContent(9, $"{t.ticket_number} · {t.table}");
            c.CloseElement();
            c.OpenElement(10, "span");
            c.AddAttribute(11, "class", "kds-ticket__age");
            c.AddContent(12, Age(t.sent, serverTime));
            c.CloseElement();
            c.CloseElement();
            // A void or a resend says so; a first send is the usual case.
            var what = string.Join(" · ", new[] { t.type_name is "new" ? null : t.type_name?.ToUpperInvariant(), t.pricelevel_name }
                .Where(s => !string.IsNullOrEmpty(s)));
            // Nothing shows for a first send with no price level; a void at price level Bar shows
            // as "VOID · Bar".
            if (what.Length > 0)
            {
                c.OpenElement(13, "div");
                c.AddAttribute(14, "class", "mud-text-secondary");
                c.AddAttribute(15, "style", "font-size:.8rem;");
                c.AddContent(16, what);
                c.CloseElement();
            }
            c.OpenElement(17, "ul");
            c.AddAttribute(18, "class", "kds-ticket__items");
            c.AddAttribute(19, "style", "list-style:none; padding:0; margin:8px 0;");
            foreach (var i in t.items)
            {
                c.OpenElement(20, "li");
                // A null value leaves the style attribute off, so only voided items are struck
                // through.
                c.AddAttribute(21, "style", i.is_voided ? "text-decoration:line-through;" : null);
                // The seat shows only when it is above zero, as in "2 x Soup (seat 3)".
                c.AddContent(22, $"{i.qty} x {i.name}" + (i.seat > 0 ? $" (seat {i.seat})" : ""));
                foreach (var m in i.modifiers)
                {
                    c.OpenElement(23, "div");
                    c.AddAttribute(24, "style", "padding-left:16px; font-size:.85rem;");
                    c.AddContent(25, "+ " + m);
                    c.CloseElement();
                }
                c.CloseElement();
            }
            c.CloseElement();
            // The card captures its own ticket, so Bump acts on the items as they were when the
            // card rendered.
            Button(c, 26, "Bump", () => BumpAsync(t), Variant.Filled);
        }));
        b.CloseComponent();
    };

    private void RecallList(RenderTreeBuilder b, List<KdsBumpedTicket_Api> recall)
    {
        b.OpenComponent<MudPaper>(30);
        b.AddComponentParameter(31, nameof(MudPaper.Class), "pa-3 mb-3 kds-recall-list");
        b.AddComponentParameter(32, nameof(MudPaper.ChildContent), (RenderFragment)(c =>
        {
            // The message and the loop are exclusive, because the loop adds nothing when the list
            // is empty.
            if (recall.Count == 0) c.AddContent(33, "Nothing has been bumped yet.");
            foreach (var t in recall)
            {
                c.OpenElement(34, "div");
                c.SetKey(t.ticket_id);
                c.AddAttribute(35, "class", "d-flex align-center kds-recall-row");
                c.AddAttribute(36, "style", "gap:8px; padding:4px 0;");
                c.OpenElement(37, "span");
                c.AddAttribute(38, "class", "flex-grow-1");
                // Items come as text and are joined with commas on one row.
                c.AddContent(39, $"{t.ticket_number} · {t.table} · {string.Join(", ", t.items)}");
                c.CloseElement();
                Button(c, 40, "Recall", () => RecallAsync(t), Variant.Outlined);
                c.CloseElement();
            }
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Renders a MudButton at sequence seq. Its parameters use seq+1000 to seq+1004, so buttons at
    /// 14, 15, 26 and 40 never share frame numbers with each other or with the surrounding markup.
    /// </summary>
    private void Button(RenderTreeBuilder b, int seq, string text, Func<Task> onClick, Variant variant)
    {
        b.OpenComponent<MudButton>(seq);
        b.AddComponentParameter(seq + 1000, nameof(MudButton.Variant), variant);
        b.AddComponentParameter(seq + 1001, nameof(MudButton.Color), Color.Primary);
        b.AddComponentParameter(seq + 1002, nameof(MudButton.Disabled), _busy);
        // The callback is bound to this component, so it re-renders after the handler finishes.
        b.AddComponentParameter(seq + 1003, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddComponentParameter(seq + 1004, nameof(MudButton.ChildContent), (RenderFragment)(t => t.AddContent(0, text)));
        b.CloseComponent();
    }

    public void Dispose()
    {
        // Cancelling first ends PollAsync's wait before the token source is released.
        _cts.Cancel();
        _cts.Dispose();
    }
}
