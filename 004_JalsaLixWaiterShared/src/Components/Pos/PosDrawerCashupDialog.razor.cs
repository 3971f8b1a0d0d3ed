using System.Globalization;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components.Pos.Till;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>
/// The till's drawer sheet: one row per cash-up and, for the picked
/// one, the two actions - check out, and cash-up with its counting
/// screen.
/// </summary>
public partial class PosDrawerCashupDialog : ComponentBase, IHardwareBackAware
{
    private DrawerCashupsResponse_Api? _list;
    private DrawerCashupRow_Api? _selected;

    // The counting screen, when open - null while the rows show.
    private DrawerCashupCountResponse_Api? _count;

    // The amount being typed, keyed by what it counts - "bn:" +
    // banknote id, or "pay:" + payment_id for a non-cash tender. A
    // count's tenders have no other ids, so both travel in one key.
    private readonly Dictionary<string, string> _text = new();

    /// <summary>What feeds the keypad - a <see cref="_text"/> key.</summary>
    private string _active = "";

    // The amounts the screen opened with, per key. What was counted
    // - not what is in the boxes - is what cancelling discards.
    private readonly Dictionary<string, string> _opened = new();

    // The manager PIN last given - reused by the steps after it.
    private string? _pin;

    // The drawer is kicked once per open - reopening it because the
    // constraint told it to is one thing, doing it again on every
    // expected-amount refresh is another.
    private bool _kicked;
    private bool _busy;
    private bool _loading = true;
    private bool _notSupported;
    private string? _error;

    // True while the "discard the count?" question is up. Cancel -
    // the X and escape too - is going to back out of the count, so
    // it must not open a second time while that is being decided.
    private bool _asking;

    // What the last gated step reported - its notice text is what a
    // failed step shows.
    private PosPlainResult<DrawerCashupActionResponse_Api>? _lastRun;

    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private PosOpRunner Runner { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// True: opened for a cash-up - pick a drawer, count it, print.
    /// False: opened for a check-out - pick one and check it out.
    /// </summary>
    [Parameter] public bool CountMode { get; set; }

    protected override async Task OnInitializedAsync() => await LoadListAsync();

    private async Task LoadListAsync()
    {
        _loading = true;
        var r = await Api.GetDrawerCashupsAsync(CountMode);
        _loading = false;
        // A 404 means the server has no such endpoint, which is shown as "needs an update" rather
        // than as an error.
        if (r.HttpStatus == 404)
        {
            _notSupported = true;
            return;
        }
        if (!r.Success || r.Value is null || r.Value.IsError)
            _error = r.Value?.Message
                ?? ApiErrorText.Friendly(r.Error, null, null);
        else
            _list = r.Value;

        // One drawer - there is nothing to choose between. The
        // choice comes up only with two or more.
        _selected = _list?.cashups?.Length == 1 ? _list.cashups![0] : null;
    }

    // The register's Cancel, and escape - which walks back a screen
    // before it closes: the count closes back to the rows.
    private void Cancel()
    {
        // Only an idle count screen steps back to the rows. From the rows, or while a step runs,
        // the whole sheet closes.
        if (_count is not null && !_busy)
        {
            _count = null;
            StateHasChanged();
            return;
        }
        MudDialog.Cancel();
    }

    // Something typed since the screen opened - and so what leaving
    // it without counting would lose.
    private bool CountTyped => _count is not null && _text.Keys
        .Union(_opened.Keys)
        .Any(k => Text(k) != (_opened.TryGetValue(k, out var o) ? o : ""));

    // The register's BACK - a sheet's own, not the page's. Over the
    // count it closes that count back to the rows, asking first if
    // something was typed.
    public Task OnHardwareBackAsync() => InvokeAsync(BackAsync);

    private async Task BackAsync()
    {
        // Ignored while a step runs or the discard question is already up, so BACK cannot stack a
        // second question or interrupt a step.
        if (_busy || _asking) return;
        if (!await MayDropCountAsync()) return;
        Cancel();
    }

    /// <summary>The backdrop closes the whole sheet, whatever screen is up.</summary>
    private async Task BackdropAsync()
    {
        if (_busy || _asking) return;
        if (!await MayDropCountAsync()) return;
        MudDialog.Cancel();
    }

    /// <summary>True when the cashier confirmed dropping a typed count - rows untouched.</summary>
    private async Task<bool> MayDropCountAsync()
    {
        if (!CountTyped) return true;
        // Cleared in finally so a failed confirm dialog cannot leave BACK and the backdrop blocked
        // for good.
        _asking = true;
        try
        {
            return await PosDialogs.ConfirmAsync(DialogService, Till,
                "Cashup", "Discard the count? The amounts typed here will be lost.",
                "Yes", "No"
            ) == true;
        }
        finally { _asking = false; }
    }

    /// <summary>
    /// The rows' CASHUP / CHECK OUT - the picked drawer checked out,
    /// or opened for counting.
    /// </summary>
    private async Task GoAsync()
    {
        var row = _selected;
        if (row is null) return;

        // Disables every action button until the step and any dialogs it raises are finished.
        _busy = true;
        try
        {
            if (!CountMode)
            {
                // A check-out-only sheet is done once the drawer is checked out. A failure keeps
                // it open on the rows.
                if (await CheckOutAsync(row))
                    MudDialog.Close(DialogResult.Ok(true));
                return;
            }

            // A drawer of another register - declining backs out.
            if (!row.is_this_register &&
                await PosDialogs.ConfirmAsync(DialogService, Till, "Cashup",
                    $"You are going to cashup a drawer from POS #{row.drawer_cr_nr} - this is {ThisPos}\n\n" +
                    "Are you sure you want to continue?",
                    "Yes", "No") != true)
                return;

            // Not yet checked out - offer the check-out first.
            if (row.status == 0)
            {
                if (await PosDialogs.ConfirmAsync(DialogService, Till, "Cashup",
                        "Cashup not checked out. Do you want to check-out drawer now?",
                        "Yes", "No") != true)
                    return;
                // A failed check-out stops here, so the count screen never opens for a drawer that
                // is still not checked out.
                if (!await CheckOutAsync(row)) return;
            }

            await OpenCountAsync(row);
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    // The register this is - for the asking.
    private string ThisPos => _list?.this_register_nr is int n ? $"POS #{n}" : "this POS";

    /// <summary>
    /// One op this dialog's action button pressed, run gated - its result returned.
    /// </summary>
    private async Task<ApiResult<DrawerCashupActionResponse_Api>?> SendActionAsync(string action, Guid cashupId,
        IReadOnlyCollection<DeclaredAmount_Api>? declared, string? pin)
    {
        // The run key is built from the cash-up id and the action, so repeated presses of the same
        // action on one cash-up share a key. PIN_REQUIRED and PIN_WRONG count as errors here so
        // the PIN gate around this call sees them and can ask for a PIN.
        _lastRun = await Runner.RunPlainAsync("DrawerCashupAction",
            "cashup:" + cashupId.ToString("N") + ":" + action, replaySafe: true,
            send: (id, ct) => Api.DrawerCashupActionAsync(action, cashupId, declared, null, id, pin ?? _pin, ct),
            keepOpId: v =>
            {
                // Any other code passes through as a normal answer, left for RunGatedAsync to
                // report.
                return v.code is "PIN_REQUIRED" or "PIN_WRONG";
            });
        return _lastRun.Raw;
    }

    /// <summary>
    /// One gated cashup/check-out step, with its 404 handled. Its
    /// answer when it is to be used - otherwise null, and the notice
    /// says what became of it.
    /// </summary>
    private async Task<DrawerCashupActionResponse_Api?> RunGatedAsync(
        string action, Guid cashupId, IReadOnlyCollection<DeclaredAmount_Api>? declared, string title)
    {
        var r = await TillGate.WithManagerPinAsync(DialogService, Till,
            pin => SendActionAsync(action, cashupId, declared, pin),
            wasError: r => r.IsError,
            code: r => r.code,
            message: r => r.Message);
        if (r.Cancelled) return null;
        // Only a newly given PIN replaces the remembered one. A gate that needed no PIN leaves it
        // as it was.
        if (r.Pin is not null) _pin = r.Pin;

        var a = r.Result;
        if (a.HttpStatus == 404)
        {
            await PosDialogs.InfoAsync(DialogService, Till,
                title, "This needs a POS update at this site.", true, "OK");
            return null;
        }
        if (!a.Success || a.Value is null)
        {
            await PosDialogs.InfoAsync(DialogService, Till,
                title, _lastRun?.Notice?.Text ?? ApiErrorText.Friendly(a.Error, null, null), true, "OK");
            return null;
        }
        if (a.Value.IsError)
        {
            await PosDialogs.InfoAsync(DialogService, Till,
                title, a.Value.Message ?? "It could not be done.", true, "OK");
            return null;
        }
        return a.Value;
    }

    /// <summary>
    /// The one-step check-out - true when the drawer was checked out.
    /// </summary>
    private async Task<bool> CheckOutAsync(DrawerCashupRow_Api row)
    {
        var checkedOut = await RunGatedAsync("checkout", row.cashup_id, null,
            "Check Out");
        // Null covers a cancelled PIN and every failure. RunGatedAsync has already told the
        // cashier why.
        if (checkedOut is null) return false;

        await PosDialogs.InfoAsync(DialogService, Till,
            "Check Out", checkedOut.Message ?? $"{row.label} has been checked out", false, "OK");
        return true;
    }

    /// <summary>
    /// Opens the drawer's counting screen, behind the manager PIN
    /// where the server asks for it. The drawer is kicked open the
    /// first time only.
    /// </summary>
    private async Task OpenCountAsync(DrawerCashupRow_Api row)
    {
        var result = await TillGate.WithManagerPinAsync(DialogService, Till,
            pin => Api.GetDrawerCashupCountAsync(row.cashup_id, !_kicked, pin ?? _pin),
            wasError: r => r.IsError,
            code: r => r.code,
            message: r => r.Message);
        if (result.Cancelled) return;
        if (result.Pin is not null) _pin = result.Pin;

        var r = result.Result;
        if (r.HttpStatus == 404)
        {
            await PosDialogs.InfoAsync(DialogService, Till, "Cashup", "This needs a POS update at this site.", true, "OK");
            return;
        }
        if (!r.Success || r.Value is null)
        {
            await PosDialogs.InfoAsync(DialogService, Till,
                 "Cashup", ApiErrorText.Friendly(r.Error, null, null), true, "OK");
            return;
        }
        if (r.Value.IsError)
        {
            await PosDialogs.InfoAsync(DialogService, Till,
                "Cashup", r.Value.Message ?? "The cash-up could not be opened.", true, "OK");
            return;
        }

        // Set only once a usable count has come back, so a refused or failed open still kicks the
        // drawer on the next try.
        _kicked = true;
        _count = r.Value;
        // Old typing is dropped before seeding, so tenders from an earlier drawer cannot leak into
        // this count.
        _text.Clear();
        // The expected till seeds the non-cash rows - the cashier
        // corrects what the drawer actually held. The cash row seeds
        // from the notes instead.
        foreach (var t in OtherTenders)
            if (t.prefill is { } p)
                _text[TenderKey(t.payment_id)] = p.ToString("0.00", CultureInfo.CurrentCulture);
        // What the screen opened with - see _opened.
        _opened.Clear();
        // A copy of the seeded values. CountTyped compares against it, so prefills alone do not
        // trigger the discard question.
        foreach (var (k, v) in _text) _opened[k] = v;
        // The keypad starts on the first note, or the first non-cash tender when there are no
        // notes. With neither it stays empty, and SetActive then ignores typing.
        _active = (_count.banknotes?.Length ?? 0) > 0
            ? BnKey(_count.banknotes![0].banknote_id)
            : OtherTenders.Select(t => TenderKey(t.payment_id)).FirstOrDefault() ?? "";
    }

    /// <summary>
    /// The count's OK: the declared amounts sent, a comment asked
    /// for where they do not match, and the report offered for
    /// printing. The sheet closes after.
    /// </summary>
    private async Task CountAsync()
    {
        var count = _count;
        if (count is null || _busy) return;

        _busy = true;
        try
        {
            // The declared amounts: the cash total as one line,
            // then each other tender that has an amount. Blank
            // lines left out.
            var declared = new List<DeclaredAmount_Api>();
            if (Cash is { } cash)
                declared.Add(new DeclaredAmount_Api { payment_id = cash.payment_id, amount = CashTotal });
            foreach (var t in OtherTenders)
            {
                var s = Text(TenderKey(t.payment_id));
                // Text that does not parse is left out of the declared lines, the same as a blank
                // line. Amounts are rounded to two places, so 12.345 goes as 12.35.
                if (!string.IsNullOrEmpty(s) && TillCashEntry.Parse(Text(TenderKey(t.payment_id))) is { } amount)
                    declared.Add(new DeclaredAmount_Api { payment_id = t.payment_id, amount = Math.Round(amount, 2) });
            }

            var r = await RunGatedAsync("count", count.cashup_id, declared, "Cashup");
            if (r is null) return;

            // Amounts that do not match ask for a comment, saved on
            // its own - the count stands either way.
            if (r is { amounts_mismatch: true, replayed: false } &&
                await (await DialogService.ShowAsync<PosTagDialog>("Cashup",
                    new DialogParameters<PosTagDialog>
                    {
                        { x => x.Title, "Cashup" },
                        { x => x.Label, "Declared amounts do not match! Please write a comment" },
                        { x => x.Current, null },
                        { x => x.Hint, null },
                    },
                    new DialogOptions { CloseOnEscapeKey = true, MaxWidth = MaxWidth.ExtraSmall, FullWidth = true })).Result is
                    { Canceled: false, Data: string comment } && !string.IsNullOrWhiteSpace(comment))
            {
                // Sent directly with an empty operation id rather than through the runner. A
                // failure only warns, because the count has already gone through.
                var saved = await Api.DrawerCashupActionAsync("comment", count.cashup_id, null, comment.Trim(), Guid.Empty, _pin);
                if (saved is not { Success: true, Value.IsError: false })
                    Snackbar.Add(saved.Value?.Message ?? "The comment could not be saved.", Severity.Warning);
            }

            // Shown even when the comment could not be saved, since the count itself succeeded.
            Snackbar.Add(r.Message ?? $"{count.label} has been counted", Severity.Success);

            // Print the report - where the server offers it and the
            // cashier wants it.
            if (r.report_offer &&
                await PosDialogs.ConfirmAsync(DialogService, Till,
                    "Cashup", $"Print Drawer Cashup #{count.cashup_nr}?", "Yes", "No") == true)
            {
                var printed = await Api.PrintDrawerCashupReportAsync(count.cashup_id, _pin);
                if (!printed.Success || printed.Value is null)
                    await PosDialogs.InfoAsync(DialogService, Till,
                        "Cashup", ApiErrorText.Friendly(printed.Error, null, null) +
                        " It is not known whether it printed - check the printer before printing it again.", true, "OK");
                else if (printed.Value.IsError)
                    await PosDialogs.InfoAsync(DialogService, Till,
                        "Cashup", printed.Value.Message ?? "It could not be printed.", true, "OK");
            }
            // The sheet closes whatever became of the print. An unknown print outcome is reported
            // first so the report is not printed twice blindly.
            MudDialog.Close(DialogResult.Ok(true));
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The count's ORDERS - the cash-up's orders, in their own dialog.
    /// </summary>
    private async Task ShowOrders()
    {
        var r = _count;
        if (r is null) return;
        await DialogService.ShowAsync<PosCashupOrdersDialog>($"Orders · Cashup #{r.cashup_nr}",
            new DialogParameters<PosCashupOrdersDialog>
            {
                { x => x.CashupId, r.cashup_id },
                { x => x.Context, "count" },
                { x => x.Pin, _pin },
            },
            new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
    }

    /// <summary>
    /// The count's PAID IN/OUT - the drawer's paid in and out
    /// entries. Count-open only.
    /// </summary>
    private async Task ShowPaids()
    {
        var c = _count;
        if (c is null) return;
        await DialogService.ShowAsync<PosCashupLogsDialog>($"Paid In/Out · Cashup #{c.cashup_nr}",
            new DialogParameters<PosCashupLogsDialog>
            {
                { x => x.CashupId, c.cashup_id },
                { x => x.Context, "count" },
                { x => x.Pin, _pin },
            },
            new DialogOptions { CloseOnEscapeKey = true, CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
    }

    private static string BnKey(Guid id) => "bn:" + id.ToString("N");

    private static string TenderKey(Guid id) => "pay:" + id.ToString("N");

    // A row with nothing typed yet shows blank, not 0.00.
    private string Text(string key) => _text.TryGetValue(key, out var t) ? t : "";

    // A click picks what the keypad types into - and restyles the
    // row, since the keypad's own state says nothing about which
    // row it is feeding.
    private void Select(string key) => _active = key;

    // The keypad's per-key slot setter - typing always feeds the
    // active entry. A _text key rather than a banknote, so a
    // non-cash tender takes the keypad's input too.
    private void SetActive(string value)
    {
        // No active entry means there is nothing to type into.
        if (_active.Length == 0) return;
        _text[_active] = value;
    }

    // The keypad's OK steps to the next entry down: notes, then
    // each non-cash tender. The dialog's OK is the count, wherever
    // this lands.
    private void Next()
    {
        // Notes come first, then the non-cash tenders, the same order the rows are drawn in. On
        // the last entry, or an entry that is not in the list, OK stays where it is.
        var keys = (_count?.banknotes ?? Array.Empty<Banknote_Api>()).Select(b => BnKey(b.banknote_id))
            .Concat(OtherTenders.Select(t => TenderKey(t.payment_id))).ToList();
        var i = keys.IndexOf(_active);
        if (i >= 0 && i + 1 < keys.Count) _active = keys[i + 1];
    }

    /// <summary>The keypad's label - what the active entry counts.</summary>
    private string ActiveLabel => _count is null || _active.Length == 0 ? ""
        : _count.banknotes?.FirstOrDefault(b => BnKey(b.banknote_id) == _active)
            is { } bn ? bn.banknote_name + " - how many:"
            : (OtherTenders.FirstOrDefault(x => TenderKey(x.payment_id) == _active)
                is { } t ? t.name + ":"
                : "");

    /// <summary>The cash tender from the count read - the one counted in notes.</summary>
    private CashupTender_Api? Cash => _count?.tenders?.FirstOrDefault(t => t.is_cash);

    /// <summary>The count's other tenders - one row each.</summary>
    private IEnumerable<CashupTender_Api> OtherTenders =>
        _count?.tenders?.Where(t => !t.is_cash) ?? [];

    /// <summary>What the notes keyed at a denomination are worth.</summary>
    private decimal BanknoteValue(Banknote_Api bn) =>
        (int.TryParse(Text(BnKey(bn.banknote_id)),
            NumberStyles.Integer, CultureInfo.CurrentCulture, out var n) ? n : 0) * bn.banknote_rate;

    /// <summary>What the notes work out to - the cash tender's declared amount.</summary>
    private decimal CashTotal =>
        Math.Round((_count?.banknotes ?? Array.Empty<Banknote_Api>()).Sum(BanknoteValue), 2);

    /// <summary>What one non-cash tender was counted at - 0 when nothing was typed.</summary>
    private decimal TenderAmount(CashupTender_Api t) =>
        TillCashEntry.Parse(Text(TenderKey(t.payment_id))) ?? 0m;

    /// <summary>"Over: N" / "Short: N", or nothing where it is even.</summary>
    private static string ShortOver(decimal counted, decimal expected) => counted == expected ? ""
        : counted < expected ? $"Short: {expected - counted:N2}" : $"Over: {counted - expected:N2}";

    // Venue-local, though the API answered in UTC -
    // DateTime.Now would show the device's timezone. The rows' times are epoch milliseconds.
    private static string Local(ulong unixMs) => VenueTime.Fmt(unixMs / 1000, "dd MMM HH:mm");
}
