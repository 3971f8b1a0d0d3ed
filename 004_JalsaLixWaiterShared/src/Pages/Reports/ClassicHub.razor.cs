using System.Threading;
using static JalsaLix.ApiContracts.MobileReports;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports;

/// The classic report hub for one EOD or one cash-up: its summary figures on top and one
/// list row per report below, each row opening that report for this scope.
[Layout(typeof(LoginLayout))]
[Route("/reports/classic/eods/{Id:guid}")]
[Route("/reports/classic/cashups/{Id:guid}")]
public partial class ClassicHub : ComponentBase, IDisposable
{
    /// The scope carried by whichever route brought the user here.
    [Parameter] public Guid Id { get; set; }

    /// The optional scope number.
    [SupplyParameterFromQuery(Name = "nr")] public int? Nr { get; set; }

    /// The optional times, for an EOD scope.
    [SupplyParameterFromQuery(Name = "started")] public long? Started { get; set; }
    [SupplyParameterFromQuery(Name = "ended")] public long? Ended { get; set; }

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private AppCrumbs Crumbs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private JalsaLixApi Api { get; set; } = default!;

    /// One row on the hub.
    public sealed record Row(string Label, string Icon, string Href);

    /// Which kind is on screen, by the route used.
    private bool IsCashup => Nav.ToBaseRelativePath(Nav.Uri)
        .StartsWith("reports/classic/cashups/", StringComparison.OrdinalIgnoreCase);

    /// This report's scope, from whichever route the user arrived by.
    private ClassicRoutes.Scope ThisScope => IsCashup
        ? ClassicRoutes.Parse(null, Id, Nr, null, null)
        : ClassicRoutes.Parse(Id, null, Nr, Started, Ended);

    private string Title => ThisScope.Label;

    private string ParentTitle => IsCashup ? "Cashup Summary" : "Sales Summary";

    private string ParentHref => IsCashup ? "reports/classic/cashups" : "reports/classic/eods";

    private IEnumerable<Row> Rows => HubRows(ThisScope);

    /// The scope's summary figures: the remembered row first, otherwise looked up in the
    /// latest page of summaries. Null while missing.
    private List<(string Label, string Text)>? _figures;

    /// True while the figures' own lookup is in flight.
    private bool _looking;

    /// Shown in place of the summary block when the lookup found nothing.
    private string? _lookupNote;

    /// Cancels an in-flight figures lookup when this component is disposed.
    private readonly CancellationTokenSource _cts = new();

    /// Page size for the figures' own lookup.
    private const int LookupPageSize = 500;

    /// One row per report, for the given scope. Payments get a row only for a cash-up.
    public static IEnumerable<Row> HubRows(ClassicRoutes.Scope scope)
    {
        // The payments row comes first and exists only for a cash-up, so an EOD hub has five rows
        // and a cash-up hub six.
        bool cashup = scope.Kind == ClassicRoutes.ScopeKind.Cashup;
        if (cashup)
        {
            yield return new Row("Payments", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>", ClassicRoutes.List("payments", scope));
        }
        yield return new Row("Employees", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>", ClassicRoutes.List("employees", scope));
        yield return new Row("Voids", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 11v2h10v-2H7zm5-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>", ClassicRoutes.List("voids", scope));
        yield return new Row("Orders", "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>", ClassicRoutes.List("orders", scope));
        yield return new Row("Item Groups", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>", ClassicRoutes.List("groups", scope));
        yield return new Row("Full report", "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M15,3H5C3.9,3,3.01,3.9,3.01,5L3,19c0,1.1,0.89,2,1.99,2H19c1.1,0,2-0.9,2-2V9L15,3z M8,17c-0.55,0-1-0.45-1-1s0.45-1,1-1 s1,0.45,1,1S8.55,17,8,17z M8,13c-0.55,0-1-0.45-1-1s0.45-1,1-1s1,0.45,1,1S8.55,13,8,13z M8,9C7.45,9,7,8.55,7,8s0.45-1,1-1 s1,0.45,1,1S8.55,9,8,9z M14,10V4.5l5.5,5.5H14z\"/></g></g>",
            cashup ? $"reports/cashups/{scope.Id}{(scope.Nr is {} n ? $"?nr={n}" : "")}" : FullEodHref(scope));
    }

    /// The full EOD report's address with the scope's own lookup params.
    private static string FullEodHref(ClassicRoutes.Scope s)
    {
        List<string> q = [];
        if (s.Nr is { } nr) q.Add($"nr={nr}");
        if (s.Started is { } st) q.Add($"started={st}");
        if (s.Ended is { } en) q.Add($"ended={en}");
        return $"reports/eods/{s.Id}{(q.Count == 0 ? "" : "?" + string.Join("&", q))}";
    }

    protected override async Task OnInitializedAsync()
    {
        if (!Api.IsSiteSelected) { Nav.NavigateTo("sites"); return; }
        // Without report permission nothing is fetched; the markup shows only the permission
        // warning.
        if (!Session.CanViewReports) return;
        if (IsCashup)
        {
            // The remembered row when there is one, otherwise one bounded page of the latest
            // cash-ups; a miss there only leaves a note.
            if (ClassicRoutes.RememberedCashup(Id) is { } remembered) _figures = Figures(remembered);
            else
            {
                _looking = true;
                CancellationToken ct = _cts.Token;
                ApiResult<List<Cashups_Api>> first = await Api.GetCashupsSummaryAsync(offset: 0, fetch: LookupPageSize, sortKey: "cashup_nr_DESC", ct);
                // Disposal cancels the token; stopping here keeps a disposed component from
                // setting figures or a note after the user has left.
                if (ct.IsCancellationRequested) return;
                // Only the first page of LookupPageSize cash-ups, newest number first, is
                // searched, so an older cash-up falls through to the note even when it exists.
                if (first.Value?.FirstOrDefault(c => c.cashup_id == Id) is { } one) _figures = Figures(one);
                else _lookupNote = first.Success ? "This cash-up isn't among the latest ones."
                    : first.Error;
            }
        }
        else
        {
            if (ClassicRoutes.RememberedEod(Id) is { } remembered) _figures = Figures(remembered);
            else
            {
                _looking = true;
                CancellationToken ct = _cts.Token;
                // The current EOD pair first, then one bounded page of the latest EODs.
                ApiResult<List<Eods_Api>> pair = await Api.GetCurrentEodPairAsync(ct);
                if (ct.IsCancellationRequested) return;
                Eods_Api? eod = pair.Value?.FirstOrDefault(e => e.eod_id == Id);
                // A failed pair call also lands here with a null value, so the page fetch still
                // runs as a fallback.
                if (eod is null)
                {
                    // Same bound as for cash-ups: an EOD older than the newest LookupPageSize is
                    // reported as missing, not searched further.
                    ApiResult<List<Eods_Api>> first = await Api.GetEodsSummaryAsync(offset: 0, fetch: LookupPageSize, sortKey: "eod_nr_DESC", ct);
                    if (ct.IsCancellationRequested) return;
                    eod = first.Value?.FirstOrDefault(e => e.eod_id == Id);
                    // The note is set only when the page fetch also missed; on a failed call it
                    // carries that call's error text instead of the not-found wording.
                    if (eod is null) _lookupNote = first.Success ? "This EOD isn't among the latest ones."
                        : first.Error;
                }
                if (eod is not null) _figures = Figures(eod);
            }
        }
        // Reached only on paths that were not cancelled; the cancelled returns above leave
        // _looking true, which no longer matters once disposed.
        _looking = false;
    }

    /// One EOD's summary figures, as label/value rows.
    public static List<(string Label, string Text)> Figures(Eods_Api e)
        => [
            ("Number", e.eod_nr.ToString()),
            ("Open date", VenueTime.Fmt(e.eod_started, "g", "---")),
            ("Close date", VenueTime.Fmt(e.eod_ended, "g", "---")),
            ("Status", e.eod_status ?? ""),
            ("Sales (Total)", e.total_brutto.ToString("N2")),
            ("Sales (Closed)", e.total_brutto_closed.ToString("N2")),
            ("Sales (Opened)", e.total_brutto_opened.ToString("N2")),
            ("Average per customer", e.total_brutto_per_guest.ToString("N2")),
            ("Average per order", e.total_brutto_per_receipt.ToString("N2")),
            ("Customers (Total)", e.total_guest_qty.ToString()),
            ("Customers (Closed)", e.total_guest_qty_closed.ToString()),
            ("Customers (Opened)", e.total_guest_qty_opened.ToString()),
            ("Orders (Total)", e.total_receipts_qty.ToString()),
        ];

    public static List<(string Label, string Text)> Figures(Cashups_Api c)
    {
        // Deposited and counted totals are summed from the cash-up's own payments.
        IList<CashupPayments_Api> payments = c.cashup_payments ?? new List<CashupPayments_Api>();
        // Deposits are never null per payment, while a declared total may be; a payment with no
        // declared count adds 0 to the counted sum.
        decimal deposits = payments.Sum(p => p.deposits_total_brutto);
        // With no payments at all both sums are 0, so the difference shows as zero rather than
        // failing.
        decimal counted = payments.Sum(p => p.declared_total_brutto ?? 0m);

        var figures = new List<(string Label, string Text)>
        {
            ("Number", c.cashup_nr.ToString()),
            ("Status", c.cashup_status ?? ""),
            ("Name", c.cashup_name ?? ""),
            ("Total deposits", deposits.ToString("N2")),
            ("Total counted", counted.ToString("N2")),
            ("Difference", ClassicList.DiffInfo(counted - deposits)),
        };
        // Comment and EOD number rows appear only when present, so the row count and positions
        // below them vary between cash-ups.
        if (!string.IsNullOrWhiteSpace(c.cashup_comment)) figures.Add(("Comment", c.cashup_comment!));
        if (c.cashup_eod_nr is { } eod) figures.Add(("EOD number", eod.ToString()));
        figures.Add(("Checked out", VenueTime.Fmt(c.cashup_checkedout, "g", "---")));
        figures.Add(("Counted", VenueTime.Fmt(c.cashup_counted, "g", "---")));
        figures.Add(("Created by", Dash(c.cashup_created_by)));
        figures.Add(("Checked out by", Dash(c.cashup_checkedout_by)));
        figures.Add(("Counted by", Dash(c.cashup_counted_by)));
        figures.Add(("Sales (Total)", c.total_brutto.ToString("N2")));
        figures.Add(("Average per customer", c.total_brutto_per_guest.ToString("N2")));
        figures.Add(("Average per order", c.total_brutto_per_receipt.ToString("N2")));
        figures.Add(("Customers (Total)", c.total_guest_qty.ToString()));
        figures.Add(("Orders (Total)", c.total_receipts_qty.ToString()));
        return figures;
    }

    /// <summary>
    /// Blank or whitespace-only names show as "---", matching the placeholder used for missing
    /// times.
    /// </summary>
    private static string Dash(string? text) => string.IsNullOrWhiteSpace(text) ? "---" : text!;

    public void Dispose()
    {
        // Cancel is wrapped so a callback exception from a cancelled lookup cannot stop the source
        // from being disposed.
        try { _cts.Cancel(); } catch { }
        _cts.Dispose();
    }
}
