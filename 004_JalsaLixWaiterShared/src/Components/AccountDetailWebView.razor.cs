/*
 * Builds an on-account payments grid from the report's "RPaymentSums" section. OnParametersSet
 * rebuilds only when a different Report instance arrives. Build groups the flat payment rows into
 * one AccountOrder per account-and-receipt pair, sorts them, and derives the account list that the
 * tiles read. Column totals for per-receipt figures deduplicate by receipt, so a receipt listed
 * under two accounts counts once. Clicking a row opens the receipt dialog only when no Site is
 * set.
 */
using JalsaLix.Waiter.Shared.Models;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The on-account payments report as a grid: one row of column-by-column totals per
/// account, with its receipts indented underneath.
///
/// An account (<c>RPaymentSums</c>) has a brought forward and carried forward balance, and one
/// receipt can appear under more than one account. A receipt's payments are listed in
/// <c>DisplayWeight</c> order; per-receipt figures count once however many accounts the receipt
/// appears under, and the balances count once per account.
/// </summary>
public partial class AccountDetailWebView : ComponentBase
{
    [Inject] private IDialogService Dialog { get; set; } = default!;

    /// <summary>
    /// The Report instance last built, compared by reference: a new object rebuilds even with equal
    /// content, while changes made inside the same instance do not.
    /// </summary>
    private CustomReportResponse? _built;
    private List<AccountOrder> _rows = [];
    private List<AccountPaymentDto> _accounts = [];

    [Parameter, EditorRequired] public CustomReportResponse? Report { get; set; }

    /// <summary>Source site when embedded, <c>null</c> standalone.</summary>
    [Parameter] public string? Site { get; set; }

    /// <summary>
    /// Null customer ids map to Guid.Empty, so all rows without an account form one group.
    /// </summary>
    private static readonly Func<AccountOrder, object?> ByAccount =
        x => x.Order.CustomerId ?? Guid.Empty;

    protected override void OnParametersSet()
    {
        if (ReferenceEquals(Report, _built)) return;
        _built = Report;
        if (Report is not null) Build(Report);
    }

    private void Build(CustomReportResponse r)
    {
        IReadOnlyList<AccountPaymentDto> rows = r.Section<AccountPaymentDto>("RPaymentSums");

        // Order of first appearance per account, keeping accounts with the same name apart.
        var first = new Dictionary<Guid, int>();
        // TryAdd keeps only the first index per account, so ids A, B, A give A→0 and B→1.
        foreach (var d in rows) first.TryAdd(d.CustomerId ?? Guid.Empty, first.Count);
        // Each (account, receipt) pair becomes one row: Order is the group's first row in source
        // order, and Payments is the whole group sorted by DisplayWeight. Rows sort by customer
        // name, then by first appearance, so two accounts with the same name stay in separate
        // blocks.
        _rows = rows.GroupBy(x => (x.CustomerId, x.ReceiptId))
            .Select(g => new AccountOrder(g.First(), [.. g.OrderBy(p => p.DisplayWeight)]))
            .OrderBy(x => x.Order.Customer)
            .ThenBy(x => first[x.Order.CustomerId ?? Guid.Empty])
            .ThenBy(x => x.Order.EodNr)
            .ThenBy(x => x.Order.FinalizedNr)
            .ThenBy(x => x.Order.Finalized)
            .ToList();

        // One representative row per account, in sorted order. The tiles read balances from it.
        _accounts = _rows.GroupBy(x => x.Order.CustomerId).Select(g => g.First().Order).ToList();
    }

    /// <summary>
    /// Expects a non-empty group and takes all balances from its first row.
    /// </summary>
    private static string AccountTitle(IReadOnlyList<AccountOrder> rows)
    {
        AccountPaymentDto d = rows[0].Order;
        return $"{d.Customer} · Current Balance {d.CurrentBalance:N2} · Brought Forward {d.BroughtForward:N2} · Carried Forward {d.CarriedForward:N2}";
    }

    /// <summary>What the account paid in, across its receipts.</summary>
    private static decimal Received(IEnumerable<AccountOrder> rows)
        => rows.SelectMany(x => x.Payments).Sum(p => p.Received);

    /// <summary>Per-receipt figures, carried down every account line, counted once, not once per
    /// account.</summary>
    private static decimal PerOrder(IEnumerable<AccountOrder> rows, Func<AccountPaymentDto, decimal> get)
        => rows.DistinctBy(x => x.Order.ReceiptId).Sum(x => get(x.Order));

    private IEnumerable<(string Label, string Value)> Tiles()
    {
        yield return ("Accounts", _accounts.Count.ToString());
        // Counts distinct receipts, so a receipt under two accounts counts once.
        yield return ("Orders", _rows.Select(x => x.Order.ReceiptId).Distinct().Count().ToString());
        yield return ("Net Sales", PerOrder(_rows, x => x.NetSales).ToString("N2"));
        yield return ("Received", Received(_rows).ToString("N2"));
        yield return ("Carried Forward", _accounts.Sum(x => x.CarriedForward).ToString("N2"));
        // CurrentBalance is nullable, so the sum is unwrapped before formatting.
        yield return ("Current Balance", _accounts.Sum(x => x.CurrentBalance).GetValueOrDefault().ToString("N2"));
    }

    private bool OpensOrders => Site is null;
    private string? LinkCaption => OpensOrders ? "A row opens its order." : null;

    /// <summary>
    /// The default EventCallback has no delegate, so rows aren't clickable when embedded.
    /// </summary>
    private EventCallback<T> Link<T>(Func<T, Task> open)
        => OpensOrders ? EventCallback.Factory.Create<T>(this, open) : default;

    private async Task OpenOrderAsync(AccountOrder row)
    {
        // Rows without a receipt id open nothing.
        if (row.Order.ReceiptId == Guid.Empty) return;
        var p = new DialogParameters<ReceiptDialog>
        {
            { x => x.ReceiptId, row.Order.ReceiptId },
            { x => x.ReceiptNumber, row.Order.Receipt },
        };
        await Dialog.ShowAsync<ReceiptDialog>("Order #" + row.Order.Receipt, p,
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Small, FullWidth = true });
    }

    /// <summary>
    /// The cell shows one line per payment, in DisplayWeight order, and the column sorts by their
    /// sum.
    /// </summary>
    private static SectionColumn<AccountOrder> PaymentMoney(string label, Func<AccountPaymentDto, decimal> get) => new()
    {
        Label = label,
        Sort = x => x.Payments.Sum(get),
        Display = x => string.Join("\n", x.Payments.Select(p => get(p).ToString("N2"))),
        RightAlign = true,
        MultiLine = true,
    };

    /// <summary>
    /// Each row shows its receipt's figure, and the total counts each receipt once. For example,
    /// receipt R with net 10 under accounts A and B shows 10 on both rows but totals 10.
    /// </summary>
    private static SectionColumn<AccountOrder> PerOrderNum(string label, Func<AccountPaymentDto, decimal> get)
        => SectionColumn<AccountOrder>.Num(label, x => get(x.Order)).WithTotal(rows => PerOrder(rows, get).ToString("N2"));

    /// <summary>
    /// The static column set is shared by every instance. The Balance total shows the carried
    /// forward balance only when all rows belong to one account, and is blank otherwise.
    /// </summary>
    private static readonly SectionColumn<AccountOrder>[] _cols =
    [
        new()
        {
            // Sorts by receipt number. The item count prints with up to three decimals.
            Label = "Order",
            Sort = x => x.Order.Receipt ?? "",
            Display = x => $"{x.Order.Receipt}\n({x.Order.Items:0.###} items)",
            MultiLine = true
        },
        SectionColumn<AccountOrder>.Date("Date", x => x.Order.Finalized.DateTime),
        PerOrderNum("Net Sales", x => x.NetSales),
        PerOrderNum("Discounts", x => x.Discounts),
        SectionColumn<AccountOrder>.Text("Table", x => x.Order.Table),
        SectionColumn<AccountOrder>.Text("Employee", x => x.Order.User),
        new()
        {
            Label = "Payment",
            Sort = x => x.Payments.FirstOrDefault()?.Payment ?? "",
            Display = x => string.Join("\n", x.Payments.Select(p => string.IsNullOrWhiteSpace(p.Note) ? p.Payment : $"{p.Payment} ({p.Note})")),
            MultiLine = true
        },
        PaymentMoney("Received", p => p.Received).WithTotal(rows => Received(rows).ToString("N2")),
        PaymentMoney("Balance", p => p.Balance).WithTotal(rows =>
            rows.Select(x => x.Order.CustomerId).Distinct().Count() == 1 ? rows[0].Order.CarriedForward.ToString("N2") : ""),
    ];

    /// <summary>
    /// Order supplies the per-receipt and per-account fields, and Payments holds every row of the
    /// pair.
    /// </summary>
    private sealed record AccountOrder(AccountPaymentDto Order, IReadOnlyList<AccountPaymentDto> Payments);
}
