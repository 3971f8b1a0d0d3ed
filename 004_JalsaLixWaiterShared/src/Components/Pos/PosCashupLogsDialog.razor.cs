/*
 * Shows the paid in / out and float log rows of one End Of Day, and in reprint mode lets a row be
 * picked and reprinted. OnInitializedAsync copies the Pin parameter into _pin and loads with no
 * End Of Day number. The PREV/NEXT arrows call LoadAsync again with the neighbouring number from
 * the last response. The load and the reprint both go through TillGate.WithManagerPinAsync, and
 * any PIN it hands back replaces _pin so later calls reuse it. Rendering reads _loading, _error,
 * _resp, _selected and _busy, so the order in which the methods set them decides what the dialog
 * shows.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// End Of Day cashup logs, and reprints, e.g. the float or paid in /
/// out lines of the EOD just closed.
/// </summary>
public class PosCashupLogsDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ITillShell Till { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private JalsaLixApi Api { get; set; } = null!;

    /// <summary>
    /// Both are passed unchanged to every GetCashupLogsAsync call, together with the End Of Day
    /// number and Context.
    /// </summary>
    [Parameter] public Guid? CashupId { get; set; }
    [Parameter] public int? LogType { get; set; }

    /// <summary>
    /// "reprint" (the default) to reprint - which also turns on the
    /// previous/next End Of Day arrows - or "history" to view.
    /// </summary>
    [Parameter] public string Context { get; set; } = "reprint";

    [Parameter] public string? Pin { get; set; }

    private CashupLogsResponse_Api? _resp;
    private CashupLogRow_Api? _selected;
    /// <summary>
    /// Starts as the Pin parameter and is overwritten by any PIN the gate returns; each request
    /// sends the gate's PIN first and falls back to this one.
    /// </summary>
    private string? _pin;
    /// <summary>
    /// Starts true so the first render shows the spinner before OnInitializedAsync finishes.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set only while a reprint runs; it disables the arrows, the list rows and both action
    /// buttons.
    /// </summary>
    private bool _busy;
    private string? _error;

    private bool IsReprint => Context == "reprint";
    /// <summary>
    /// Empty when nothing has loaded or the response has no logs, so rendering can loop without
    /// null checks.
    /// </summary>
    private CashupLogRow_Api[] Logs => _resp?.logs ?? [];

    protected override async Task OnInitializedAsync()
    {
        _pin = Pin;
        await LoadAsync(null);
    }

    private async Task LoadAsync(int? eodNr)
    {
        // Clearing _selected hides REPRINT until a row of the newly loaded End Of Day is picked.
        // _resp is kept, so the End Of Day bar stays visible while loading and after a failed
        // load.
        _loading = true;
        _error = null;
        _selected = null;

        // The request lambda prefers the PIN the gate supplies and otherwise falls back to _pin;
        // the three selectors let the gate read the body's error flag, code and message.
        TillGate.Outcome<CashupLogsResponse_Api> outcome = await TillGate.WithManagerPinAsync(
            DialogService,
            Till,
            pin => Api.GetCashupLogsAsync(eodNr, CashupId, LogType, Context, pin ?? _pin),
            r => r.IsError,
            r => r.code,
            r => r.Message);
        _loading = false;

        // Cancelling the PIN prompt closes the whole dialog, on the first load and on PREV/NEXT
        // alike.
        if (outcome.Cancelled)
        {
            MudDialog.Close();
            return;
        }

        if (outcome.Pin is not null)
            _pin = outcome.Pin;

        ApiResult<CashupLogsResponse_Api> result = outcome.Result;
        // A 404 is read as a till without this endpoint. Only a transport success whose body is
        // not flagged as an error replaces _resp; otherwise the body's message is shown, or else
        // the friendly text for the transport error.
        if (result.HttpStatus == 404)
            _error = "This needs a POS update at this site.";
        else if (result is { Success: true, Value: { } value } && !value.IsError)
            _resp = value;
        else
            _error = result.Value?.Message ?? ApiErrorText.Friendly(result.Error);
    }

    private async Task ReprintAsync()
    {
        // The row is captured before any await, so the request the gate sends targets the row that
        // was selected at the click.
        CashupLogRow_Api? row = _selected;
        if (row is null)
            return;

        _busy = true;
        try
        {
            TillGate.Outcome<ReprintCashupLogResponse_Api> outcome =
                await TillGate.WithManagerPinAsync(
                    DialogService,
                    Till,
                    pin => Api.ReprintCashupLogAsync(row.cashuplog_id, pin ?? _pin),
                    r => r.IsError,
                    r => r.code,
                    r => r.Message);

            // Unlike loading, cancelling here leaves the dialog open with the selection intact.
            if (outcome.Cancelled)
                return;

            if (outcome.Pin is not null)
                _pin = outcome.Pin;

            ApiResult<ReprintCashupLogResponse_Api> result = outcome.Result;
            if (result.HttpStatus == 404)
            {
                Snackbar.Add("This needs a POS update at this site.",
                    Severity.Info);
                return;
            }

            if (!result.Success || result.Value is null)
            {
                // Outcome unknown: the reprint may have gone out before the
                // response failed, so don't invite a reprint here.
                await PosDialogs.InfoAsync(
                    DialogService,
                    Till,
                    "Paid In/Out Reprint",
                    ApiErrorText.Friendly(result.Error) + " It is not known whether it printed - check the printer before printing it again.");
                return;
            }

            // The server answered and refused, so the reprint is known not to have happened and
            // its message is shown.
            if (result.Value.IsError)
            {
                await PosDialogs.InfoAsync(
                    DialogService,
                    Till,
                    "Paid In/Out Reprint",
                    result.Value.Message ?? "It could not be reprinted.");
                return;
            }

            Snackbar.Add(result.Value.Message ?? "Reprinting.", Severity.Success);
            // Closing with Ok(true) lets the caller tell a sent reprint from a plain close.
            MudDialog.Close(DialogResult.Ok(true));
        }
        finally
        {
            // Runs on every exit path, including the early returns and any exception, so the
            // buttons re-enable and the dialog re-renders.
            _busy = false;
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals running 0 to 70 across this class; new frames need
        // unused numbers that keep increasing within each method.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            title.AddContent(2, IsReprint ? "Paid In/Out Reprint" : "Paid In/Out")));
        builder.AddAttribute(3, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(58, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder b)
    {
        // The End Of Day bar appears only in reprint mode and only once a response exists. Each
        // arrow is disabled when there is no neighbouring End Of Day number or a reprint is
        // running. Its handler reads _resp at click time: with eod_nr 12, eod_open true and
        // prev_eod_nr 11, the bar reads "End Of Day #12 (open)" and PREV loads 11.
        if (IsReprint && _resp is not null)
        {
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "b5-eodbar");

            b.OpenElement(6, "button");
            b.AddAttribute(7, "type", "button");
            b.AddAttribute(8, "class", "tkey tkey--blue");
            b.AddAttribute(9, "disabled", !_resp.prev_eod_nr.HasValue || _busy);
            b.AddAttribute(10, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(_resp.prev_eod_nr)));
            b.AddContent(11, "PREV");
            b.CloseElement();

            b.AddMarkupContent(12, " ");

            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "b5-eod");
            b.AddContent(15, "End Of Day #");
            b.AddContent(16, _resp.eod_nr);
            b.AddContent(17, _resp.eod_open ? " (open)" : "");
            b.CloseElement();

            b.AddMarkupContent(18, " ");

            b.OpenElement(19, "button");
            b.AddAttribute(20, "type", "button");
            b.AddAttribute(21, "class", "tkey tkey--blue");
            b.AddAttribute(22, "disabled", !_resp.next_eod_nr.HasValue || _busy);
            b.AddAttribute(23, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(_resp.next_eod_nr)));
            b.AddContent(24, "NEXT");
            b.CloseElement();

            b.CloseElement();
        }

        // The states are checked in this order: spinner, then error, then the empty note, then the
        // list. Each early return skips the rest, but the End Of Day bar above has already been
        // rendered.
        if (_loading)
        {
            b.OpenElement(25, "div");
            b.AddAttribute(26, "class", "d-flex justify-center pa-4");
            b.OpenComponent<MudProgressCircular>(27);
            b.AddComponentParameter(28, "Indeterminate", true);
            b.AddComponentParameter(29, "Size", Size.Small);
            b.CloseComponent();
            b.CloseElement();
            return;
        }

        if (_error is not null)
        {
            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "temp-note temp-note--red");
            b.AddContent(32, _error);
            b.CloseElement();
            return;
        }

        if (Logs.Length == 0)
        {
            b.AddMarkupContent(33, "<div class=\"temp-note\">No paid in / out or float entries.</div>");
            return;
        }

        b.OpenElement(34, "div");
        b.AddAttribute(35, "class", "b5-list");
        foreach (CashupLogRow_Api row in Logs)
        {
            // Rows are matched by cashuplog_id, not by object reference, when marking the selected
            // one.
            bool active = _selected?.cashuplog_id == row.cashuplog_id;

            b.OpenElement(36, "button");
            b.AddAttribute(37, "type", "button");
            // A null suffix leaves the class as "b5-item " with a trailing space.
            b.AddAttribute(38, "class", "b5-item " + (active ? "b5-item--active" : null));
            // In history mode every row is disabled, so nothing can be selected and REPRINT never
            // appears.
            b.AddAttribute(39, "disabled", !IsReprint || _busy);
            b.AddAttribute(40, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _selected = row; }));

            b.OpenElement(41, "span");
            b.AddAttribute(42, "class", "b5-item-main");
            b.AddContent(43, row.type_name);
            b.AddContent(44, " #");
            b.AddContent(45, row.nr);
            b.AddMarkupContent(46, " · ");
            // The sign is dropped, e.g. -25.5 shows as 25.50. Only the type name beside it tells
            // apart entries whose amounts differ just in sign.
            b.AddContent(47, Math.Abs(row.amount).ToString("N2"));
            b.CloseElement();

            b.AddMarkupContent(48, " ");

            b.OpenElement(49, "span");
            b.AddAttribute(50, "class", "b5-item-sub");
            b.AddContent(51, row.drawer_label);
            b.AddMarkupContent(52, " · Cashup #");
            b.AddContent(53, row.cashup_nr);
            b.AddContent(54, string.IsNullOrWhiteSpace(row.employee) ? "" : " · " + row.employee);
            // created is in epoch milliseconds and is divided by 1000 before formatting, e.g.
            // 90000 becomes 90; with no value this part is left out.
            b.AddContent(55, row.created.HasValue
                ? " · " + VenueTime.Fmt(row.created / 1000, "dd MMM HH:mm", "") // epoch milliseconds
                : "");
            b.AddMarkupContent(56, " ");
            b.AddContent(57, string.IsNullOrWhiteSpace(row.comment) ? "" : " · " + row.comment);
            b.CloseElement();

            b.CloseElement();
        }
        b.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder b)
    {
        b.OpenElement(59, "button");
        b.AddAttribute(60, "type", "button");
        b.AddAttribute(61, "class", "tkey tkey--red tce-cancel");
        // CLOSE closes with no result and is disabled while a reprint runs.
        b.AddAttribute(62, "disabled", _busy);
        b.AddAttribute(63, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close()));
        b.AddContent(64, "CLOSE");
        b.CloseElement();

        // REPRINT appears only in reprint mode, and only once a row is selected.
        if (IsReprint && _selected is not null)
        {
            b.OpenElement(65, "button");
            b.AddAttribute(66, "type", "button");
            b.AddAttribute(67, "class", "tkey tkey--green tce-ok");
            b.AddAttribute(68, "disabled", _busy);
            b.AddAttribute(69, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, ReprintAsync));
            b.AddContent(70, "REPRINT");
            b.CloseElement();
        }
    }
}
