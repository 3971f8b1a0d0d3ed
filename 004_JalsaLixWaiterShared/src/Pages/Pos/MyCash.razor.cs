/*
 * Shows the signed-in staff member's cash-up as a Blazor page whose markup is built by hand in
 * BuildRenderTree. On initialisation it subscribes to the connection monitor, fetches the settle
 * options to get tender colours, then calls LoadAsync. LoadAsync requests the cash-up and sets
 * either the not-supported flag, the response or an error message. BuildRenderTree shows one
 * state, checked in a fixed order: offline, not supported, loading, error, data. RenderCashup
 * splits the response into summary, cash-in-hand, per-tender, movement and payment sections. The
 * refresh and retry buttons re-enter LoadAsync, monitor events only re-render, and Dispose removes
 * the monitor handler.
 */
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Components.Pos;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Pos;

/// <summary>
/// The staff member's own cash-up: what they have taken and what they should be
/// handing in, including every cash movement.
/// </summary>
[Route("/my-cash")]
public class MyCash : ComponentBase, IDisposable
{
    /// <summary>
    /// Till.Familiar decides whether the header row gets the icon-only back button.
    /// </summary>
    [Inject] private ITillShell Till { get; set; } = default!;
    /// <summary>
    /// Monitor supplies both the status read by _offline and the Changed event that drives
    /// re-renders.
    /// </summary>
    [Inject] private ConnectionMonitor Monitor { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    /// <summary>
    /// LoadAsync reads Success, HttpStatus, Value and Error from each result to decide which state
    /// to show.
    /// </summary>
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which can happen before the awaited calls in
    /// OnInitializedAsync finish, shows the spinner rather than an empty page.
    /// </summary>
    private bool _loading = true;
    // Taken from the connection heartbeat: cash-up sums cannot be loaded while offline.
    private bool _offline => Monitor.Status == ConnStatus.Offline;
    private bool _notSupported;        // 404: this POS predates the cash-up release
    /// <summary>
    /// Non-null means the last load failed; BuildRenderTree checks it before _r, so the error view
    /// wins over any earlier response still held.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Last successful cash-up response; the cash-in-hand and movements sections also read its
    /// cash_source when choosing labels.
    /// </summary>
    private UserCashupResponse_Api? _r;

    // Tender colours come from the payment master (GetOrderSettleOptions), not from
    // hardcoding. The cash-up response carries only names, not colours; removed tender
    // types fall back to the neutral dot.
    private List<Payment_Api> _tenderOptions = new();

    /// <summary>Subscribes to the connection heartbeat so the screen re-renders when
    /// connectivity changes, then loads the tender colours and the cash-up.</summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the first await, so a connectivity change during loading still
        // triggers a re-render.
        Monitor.Changed += OnMonitorChanged;
        // Colours first, so the tender dots render with the cash-up.
        var opts = await Api.GetOrderSettleOptionsAsync();
        // If the settle options fail or carry no payments, _tenderOptions stays empty and every
        // tender dot falls back to the neutral colour.
        if (opts.Success && opts.Value?.payments is { } pays)
            _tenderOptions = pays;

        await LoadAsync();
    }

    /// <summary>
    /// Unsubscribing stops the monitor from holding a reference to this page and re-rendering it
    /// after it is removed.
    /// </summary>
    public void Dispose() => Monitor.Changed -= OnMonitorChanged;

    /// <summary>
    /// The event may be raised outside the renderer's synchronization context, so the re-render is
    /// marshalled through InvokeAsync; the returned task is not awaited.
    /// </summary>
    private void OnMonitorChanged() => InvokeAsync(StateHasChanged);

    /// <summary>Check the connection now instead of waiting out the poll interval,
    /// and reload once it is back.</summary>
    private async Task RetryConnectionAsync()
    {
        // _offline reads Monitor.Status each time it is used, so the check below sees whatever
        // status this immediate check leaves; if the site is still offline nothing reloads and the
        // warning stays.
        await Monitor.CheckNowAsync();
        if (!_offline) await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing _error and re-rendering first swaps any error view for the spinner while the
        // request is in flight.
        _loading = true; _error = null; StateHasChanged();
        // No owner ids and no forced owner on the request; only the all-users flag is set.
        var r = await Api.GetUserCashupAsync(null, null, null, true);
        // Precedence: a failed call with HTTP 404 means the endpoint is absent; a successful call
        // whose body is not flagged IsError becomes the response; anything else becomes an error.
        // A successful call with IsError true and a null Message falls through to the fixed
        // fallback text.
        if (!r.Success && r.HttpStatus == 404) _notSupported = true;
        else if (r.Success && r.Value is { } ok && !ok.IsError) _r = ok;
        else _error = (r.Success ? r.Value?.Message : r.Error) ?? "Couldn't load your cash-up.";
        // Every branch above sets one result state, so the spinner is cleared whatever the
        // outcome.
        _loading = false; StateHasChanged();
    }

    // ----- layout -----

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers here are fixed literals grouped by block (title in the 0s, page wrapper
        // from 10, header 20–45, state views 50–82), so Blazor's diff can match each element
        // across renders.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(0, "My Cash")));
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tmc-page");

        builder.OpenComponent<AppBreadcrumbs>(12);
        builder.AddAttribute(13, "Items", Crumbs.MyCash());
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-center mb-2");
        builder.AddAttribute(22, "style", "gap:4px;");
        // Only the back button is conditional; the title, spacer and refresh button always render.
        if (Till.Familiar)
        {
            builder.OpenComponent<BackButton>(23);
            builder.AddAttribute(24, "IconOnly", true);
            builder.CloseComponent();
        }
        AddText(builder, 30, Typo.h5, "My cash");
        builder.OpenComponent<MudSpacer>(40);
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(41);
        builder.AddAttribute(42, "Icon", Icons.Material.Filled.Refresh);
        builder.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        // Disabled while loading, so the refresh button cannot start another load while the
        // spinner is showing.
        builder.AddAttribute(44, "Disabled", _loading);
        builder.AddAttribute(45, "aria-label", "Refresh");
        builder.CloseComponent();
        builder.CloseElement();

        // Offline is checked first, so it hides the spinner, errors and any loaded cash-up until
        // the monitor reports the connection is back.
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(50);
            builder.AddAttribute(51, "Severity", Severity.Warning);
            builder.AddAttribute(52, "Variant", Variant.Outlined);
            builder.AddAttribute(53, "Class", "mb-3");
            // The inner fragment has its own sequence space starting at 0, separate from the outer
            // builder's.
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(0, "Site not reachable — check the connection. ");
                t.OpenComponent<MudButton>(1);
                t.AddAttribute(2, "Size", Size.Small);
                t.AddAttribute(3, "Variant", Variant.Text);
                // Retry re-checks the connection rather than only reloading, because LoadAsync by
                // itself never changes the monitor's offline status.
                t.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryConnectionAsync));
                t.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Retry")));
                t.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (_notSupported)
        {
            AddAlert(builder, 60, "My Cash needs a POS update at this site.", "mb-3");
        }
        else if (_loading)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style", "display:flex; flex-direction:column; align-items:center; padding:32px 0;");
            builder.OpenComponent<MudProgressCircular>(72);
            builder.AddAttribute(73, "Indeterminate", true);
            builder.CloseComponent();
            AddText(builder, 74, Typo.body1, "Loading…", @class: "mt-2");
            builder.CloseElement();
        }
        else if (_error != null)
        {
            builder.OpenComponent<ApiErrorAlert>(80);
            builder.AddAttribute(81, "Error", _error);
            // OnRetry reruns LoadAsync, whose first step clears _error and brings the spinner
            // back.
            builder.AddAttribute(82, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else if (_r is { } r)
        {
            RenderCashup(builder, r);
        }

        builder.CloseElement();
    }

    private void RenderCashup(RenderTreeBuilder builder, UserCashupResponse_Api r)
    {
        // Three gates in order: staff cash-up disabled at the site, no cash-up yet, then the full
        // view; both early returns show only an info alert.
        if (!r.enabled)
        {
            AddAlert(builder, 100, "Staff cash-up is not enabled at this site (Store Settings › Drawer Cashup).");
            return;
        }
        if (!r.exists || r.cashup == null)
        {
            AddAlert(builder, 110, "No cash taken yet today — your bag opens with your first payment.");
            return;
        }

        var c = r.cashup;
        // A missing breakdown becomes an empty one, so the summary and cash-in-hand sections still
        // render with default amounts instead of failing on null.
        var b = c.breakdown ?? new UserCashupBreakdown_Api();
        // Status 0 is treated as open; any other status value renders as reconciled.
        var open = c.status == 0;

        builder.OpenComponent<MudPaper>(120);
        builder.AddAttribute(121, "Elevation", 1);
        builder.AddAttribute(122, "Class", "pa-4 mb-3");
        builder.AddAttribute(123, "Style", "text-align:center;");
        builder.AddAttribute(124, "ChildContent", (RenderFragment)(p => RenderSummary(p, c, b, open)));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(130);
        builder.AddAttribute(131, "Elevation", 1);
        builder.AddAttribute(132, "Class", "pa-3 mb-3");
        builder.AddAttribute(133, "ChildContent", (RenderFragment)(p => RenderCashInHand(p, b, open)));
        builder.CloseComponent();

        // Tenders and movements are skipped when their lists are null or empty; the pattern also
        // captures the non-null list for the lambda.
        if (b.tenders is { Count: > 0 } tenders)
        {
            builder.OpenComponent<MudPaper>(140);
            builder.AddAttribute(141, "Elevation", 1);
            builder.AddAttribute(142, "Class", "pa-3 mb-3");
            builder.AddAttribute(143, "ChildContent", (RenderFragment)(p => RenderTenders(p, tenders)));
            builder.CloseComponent();
        }

        if (c.logs is { Count: > 0 } logs)
        {
            builder.OpenComponent<MudPaper>(150);
            builder.AddAttribute(151, "Elevation", 1);
            builder.AddAttribute(152, "Class", "pa-3 mb-3");
            builder.AddAttribute(153, "ChildContent", (RenderFragment)(p => RenderMovements(p, logs)));
            builder.CloseComponent();
        }

        // The per-payment list appears only when the response allows reviewing orders; c.payments
        // is passed as received.
        if (r.allow_review_orders)
        {
            builder.OpenComponent<UserCashupPaymentsList>(160);
            builder.AddAttribute(161, "Payments", c.payments);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Open cash-ups show the breakdown's expected_hand_in; reconciled ones show declared, expected
    /// and variance from the cash-up itself, reading nulls as zero.
    /// </summary>
    private static void RenderSummary(RenderTreeBuilder builder, UserCashup_Api c, UserCashupBreakdown_Api b, bool open)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-center align-center mb-1");
        builder.AddAttribute(2, "style", "gap:8px;");
        builder.OpenComponent<MudChip<string>>(3);
        builder.AddAttribute(4, "Size", Size.Small);
        builder.AddAttribute(5, "Color", open ? Color.Primary : Color.Success);
        builder.AddAttribute(6, "Variant", Variant.Filled);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(0, open ? "OPEN" : "RECONCILED")));
        builder.CloseComponent();
        // The caption reads like "#12 · EOD #3" when an end-of-day number is present, otherwise
        // just "#12".
        AddText(builder, 10, Typo.caption,
                $"#{c.nr}{(c.eod_nr is { } eod ? $" · EOD #{eod}" : "")}", "opacity:0.7;");
        builder.CloseElement();

        if (open)
        {
            // The sign chooses the label and the amount is shown unsigned: expected_hand_in -12.50
            // shows HOUSE OWES YOU over 12.50, while 40.00 shows TO HAND IN over 40.00.
            AddText(builder, 20, Typo.overline, b.expected_hand_in < 0 ? "HOUSE OWES YOU" : "TO HAND IN");
            AddText(builder, 30, Typo.h4, Math.Abs(b.expected_hand_in).ToString("N2"));
            // Singular and plural are chosen separately, e.g. "1 order · 3 payments".
            AddText(builder, 40, Typo.caption,
                    $"{b.orders_count} {(b.orders_count == 1 ? "order" : "orders")} · " +
                    $"{b.payments_count} {(b.payments_count == 1 ? "payment" : "payments")}",
                    "opacity:0.7;");
            return;
        }

        // A negative expected amount means the staff member is owed, so DECLARED and EXPECTED are
        // relabelled PAID OUT and OWED TO YOU; both amounts are shown unsigned.
        var owedToYou = c.expected_cash_brutto.GetValueOrDefault() < 0;
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "d-flex justify-center mt-1");
        builder.AddAttribute(52, "style", "gap:24px;");

        builder.OpenElement(53, "div");
        AddText(builder, 60, Typo.overline, owedToYou ? "PAID OUT" : "DECLARED");
        AddText(builder, 70, Typo.h5, Math.Abs(c.declared_cash_brutto.GetValueOrDefault()).ToString("N2"));
        builder.CloseElement();

        builder.OpenElement(80, "div");
        AddText(builder, 90, Typo.overline, owedToYou ? "OWED TO YOU" : "EXPECTED");
        AddText(builder, 100, Typo.h5, Math.Abs(c.expected_cash_brutto.GetValueOrDefault()).ToString("N2"));
        builder.CloseElement();

        builder.OpenElement(110, "div");
        AddText(builder, 120, Typo.overline, "VARIANCE");
        // Variance keeps its sign in both text and colour, and its wording depends on the sign of
        // the expected amount.
        AddText(builder, 130, Typo.h5, VarianceText(c.expected_cash_brutto, c.variance_brutto),
                color: VarianceColor(c.variance_brutto));
        builder.CloseElement();

        builder.CloseElement();

        // The reconciler's name and the comment are appended only when they hold non-whitespace
        // text.
        AddText(builder, 140, Typo.caption,
                $"Reconciled {Local(c.reconciled)}" +
                (string.IsNullOrWhiteSpace(c.reconciled_by) ? "" : " by " + c.reconciled_by) +
                (string.IsNullOrWhiteSpace(c.comment) ? "" : " — " + c.comment),
                "opacity:0.7;", "d-block mt-1");
    }

    /// <summary>
    /// An instance method, unlike the other static helpers, because the float and drop labels read
    /// cash_source from _r.
    /// </summary>
    private void RenderCashInHand(RenderTreeBuilder builder, UserCashupBreakdown_Api b, bool open)
    {
        AddText(builder, 0, Typo.subtitle2, "Cash in hand", @class: "mb-2");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "display:grid; grid-template-columns:1fr auto; gap:4px 12px; align-items:center;");

        // Each AddRow takes 20 sequence numbers (label at seq, amount at seq+10), hence the steps
        // of 20. Cash collected always shows; most rows after it appear only when their amount is
        // non-zero.
        AddRow(builder, 20, "Cash collected (net of change)", b.cash_net);
        if (b.other_cashback != 0)
            AddRow(builder, 40, "Change given on card payments", -b.other_cashback);

        builder.OpenComponent<MudText>(60);
        builder.AddAttribute(61, "Typo", Typo.body2);
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(t =>
        {
            t.AddContent(0, "Tips to you ");
            t.OpenElement(1, "span");
            t.AddAttribute(2, "style", "opacity:0.6;");
            t.AddContent(3, $"(cash {b.cash_tips:N2} · card {b.card_tips:N2})");
            t.CloseElement();
        }));
        builder.CloseComponent();
        // The tips row is built by hand to add the cash/card split and always shows; tips_kept is
        // negated, so 8.00 appears as -8.00.
        AddText(builder, 70, Typo.body2, (-b.tips_kept).ToString("N2"), "text-align:right;");

        if (b.float_total != 0)
            AddRow(builder, 80, UserCashupLabels.FloatTotal(_r?.cash_source), b.float_total);
        if (b.drops_total != 0)
            AddRow(builder, 100, UserCashupLabels.DropTotal(_r?.cash_source), b.drops_total);
        if (b.breakage_fee != 0)
            AddRow(builder, 120, "Breakage fee", b.breakage_fee);
        if (b.commission != 0)
            AddRow(builder, 140, "Commission (deducted)", -b.commission);
        if (b.paid_inout != 0)
            AddRow(builder, 160, "Drawer paid in / out", b.paid_inout);

        // Total label: a negative amount means the house owes; otherwise open cash-ups say To hand
        // in and reconciled ones say Expected.
        AddText(builder, 180, Typo.body2,
                b.expected_hand_in < 0 ? "House owes you" : open ? "To hand in" : "Expected",
                "font-weight:600;");
        AddText(builder, 190, Typo.body2, Math.Abs(b.expected_hand_in).ToString("N2"),
                "text-align:right; font-weight:600;");

        // Foreign-currency notes are listed after the total and are not added to it; a null list
        // renders nothing. Every row reuses sequence numbers 200 and 210.
        foreach (var f in b.foreign_cash ?? new List<UserCashupForeignCash_Api>())
        {
            builder.OpenComponent<MudText>(200);
            builder.AddAttribute(201, "Typo", Typo.body2);
            builder.AddAttribute(202, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(0, f.payment_name);
                t.AddContent(1, " notes ");
                t.OpenElement(2, "span");
                t.AddAttribute(3, "style", "opacity:0.6;");
                t.AddContent(4, $"({f.currency_code}, counted separately)");
                t.CloseElement();
            }));
            builder.CloseComponent();
            // Shows "declared / expected" once a declared count exists, e.g. 50.00 / 55.00,
            // otherwise only the expected amount; it turns red whenever variance is non-zero, and
            // a null variance counts as zero.
            AddText(builder, 210, Typo.body2,
                    f.declared is { } declared ? $"{declared:N2} / {f.expected:N2}" : f.expected.ToString("N2"),
                    "text-align:right; font-weight:600;" +
                    (f.variance.GetValueOrDefault() == 0 ? "" : " color:var(--mud-palette-error);"));
        }

        builder.CloseElement();
    }

    private void RenderTenders(RenderTreeBuilder builder, List<UserCashupTender_Api> tenders)
    {
        AddText(builder, 0, Typo.subtitle2, "By tender", @class: "mb-2");
        builder.OpenElement(10, "div");
        // Five columns: name, count, base, tip, total. The empty span fills the header's name cell
        // so the captions line up over the numbers.
        builder.AddAttribute(11, "style", "display:grid; grid-template-columns:1fr auto auto auto auto; gap:4px 12px; align-items:center;");
        builder.AddMarkupContent(12, "<span></span>");
        AddText(builder, 20, Typo.caption, "#", "opacity:0.6; text-align:right;");
        AddText(builder, 30, Typo.caption, "BASE", "opacity:0.6; text-align:right;");
        AddText(builder, 40, Typo.caption, "TIP", "opacity:0.6; text-align:right;");
        AddText(builder, 50, Typo.caption, "TOTAL", "opacity:0.6; text-align:right;");

        foreach (var t in tenders)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "d-flex align-center");
            builder.AddAttribute(62, "style", "gap:8px;");
            builder.OpenElement(63, "span");
            // The dot colour comes from the payment master, matched by payment_id; unmatched
            // tenders get the neutral dot.
            builder.AddAttribute(64, "style", DotStyle(TenderColor(t.payment_id)));
            builder.CloseElement();
            // Non-cash tenders get a suffix saying slips are handed in instead of cash.
            AddText(builder, 70, Typo.body2, t.payment_name + (t.is_cash ? "" : " (hand in slips)"));
            builder.CloseElement();
            AddText(builder, 80, Typo.body2, $"{t.count}", "text-align:right;");
            AddText(builder, 90, Typo.body2, t.base_brutto.ToString("N2"), "text-align:right;");
            AddText(builder, 100, Typo.body2, t.tip_brutto.ToString("N2"), "text-align:right;");
            AddText(builder, 110, Typo.body2, t.total_brutto.ToString("N2"), "text-align:right; font-weight:600;");
        }

        builder.CloseElement();
    }

    private void RenderMovements(RenderTreeBuilder builder, List<UserCashupLog_Api> logs)
    {
        // The heading text depends on cash_source, read from _r rather than passed in.
        AddText(builder, 0, Typo.subtitle2, UserCashupLabels.Movements(_r?.cash_source), @class: "mb-2");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "display:grid; grid-template-columns:auto 1fr auto; gap:4px 12px; align-items:center;");

        foreach (var l in logs)
        {
            // Each log adds three cells to the grid: local time, a description with optional
            // author and comment, and the signed amount.
            AddText(builder, 20, Typo.caption, Local(l.created), "opacity:0.7;");
            AddText(builder, 30, Typo.body2,
                    l.log_type_name +
                    (string.IsNullOrWhiteSpace(l.created_by) ? "" : " by " + l.created_by) +
                    (string.IsNullOrWhiteSpace(l.comment) ? "" : " — " + l.comment));
            AddText(builder, 40, Typo.body2, l.amount.ToString("N2"), "text-align:right;");
        }

        builder.CloseElement();
    }

    /// <summary>Label and right-aligned amount as one row of a two-column grid.</summary>
    private static void AddRow(RenderTreeBuilder builder, int seq, string? label, decimal amount)
    {
        // Label and amount fill two adjacent grid cells; the caller's two-column grid, not this
        // method, makes them a row.
        AddText(builder, seq, Typo.body2, label);
        AddText(builder, seq + 10, Typo.body2, amount.ToString("N2"), "text-align:right;");
    }

    private static void AddText(RenderTreeBuilder builder, int seq, Typo typo, string? text,
                                string? style = null, string? @class = null, Color? color = null)
    {
        // Each call uses seq through seq+5, so callers space calls by at least 10; attributes
        // skipped for null arguments simply leave their numbers unused.
        builder.OpenComponent<MudText>(seq);
        builder.AddAttribute(seq + 1, "Typo", typo);
        if (style != null) builder.AddAttribute(seq + 2, "Style", style);
        if (@class != null) builder.AddAttribute(seq + 3, "Class", @class);
        if (color is { } c) builder.AddAttribute(seq + 4, "Color", c);
        // A null text adds no visible content, leaving an empty MudText in the layout.
        builder.AddAttribute(seq + 5, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
        builder.CloseComponent();
    }

    private static void AddAlert(RenderTreeBuilder builder, int seq, string text, string? @class = null)
    {
        // Always Info severity with the outlined variant; uses seq through seq+4.
        builder.OpenComponent<MudAlert>(seq);
        builder.AddAttribute(seq + 1, "Severity", Severity.Info);
        builder.AddAttribute(seq + 2, "Variant", Variant.Outlined);
        if (@class != null) builder.AddAttribute(seq + 3, "Class", @class);
        builder.AddAttribute(seq + 4, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
        builder.CloseComponent();
    }

    // ----- presentation helpers -----

    private static string Local(ulong? unix) => VenueTime.Fmt(unix, "ddd HH:mm", "");

    /// <summary>Variance phrased for the staff member: short / over when they hand
    /// cash in, more / less than owed when the house owes them.</summary>
    private static string VarianceText(decimal? expected, decimal? v)
    {
        // Null and zero both show 0.00. Expected -20 with variance 5 gives "5.00 less than owed";
        // expected 100 with variance -3 gives "short 3.00". A null expected compares false against
        // 0, so it is phrased as a hand-in.
        if (v is null or 0) return "0.00";
        return expected < 0
           ? (v > 0 ? $"{v.Value:N2} less than owed" : $"{-v.Value:N2} more than owed")
           : (v < 0 ? $"short {-v.Value:N2}" : $"over {v.Value:N2}");
    }

    /// <summary>
    /// Zero or null is Success, a negative variance (short) is Error and a positive one (over) is
    /// Warning.
    /// </summary>
    private static Color VarianceColor(decimal? v) =>
        v is null or 0 ? Color.Success : v < 0 ? Color.Error : Color.Warning;

    /// <summary>ARGB int → swatch colour, null when the tender has no colour set
    /// (or is one the POS no longer lists) so the dot falls back to neutral.</summary>
    private int? TenderColor(Guid paymentId) =>
        _tenderOptions.FirstOrDefault(p => p.payment_id == paymentId)?.payment_backcolor;

    /// <summary>
    /// Masking with 0xFFFFFF drops the alpha byte so CSS gets a six-digit hex: ARGB 0xFF336699
    /// becomes #336699. A null colour gives a translucent grey dot of the same size.
    /// </summary>
    private static string DotStyle(int? argb) => argb is { } a
        ? $"display:inline-block; width:12px; height:12px; border-radius:6px; background:#{(a & 0xFFFFFF):X6};"
        : "display:inline-block; width:12px; height:12px; border-radius:6px; background:rgba(0,0,0,0.15);";
}
