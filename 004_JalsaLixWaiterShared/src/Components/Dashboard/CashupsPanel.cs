namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The cash-ups of the current EOD, newest first, from the list Cashups Summary reads: how many
/// there are and what they took.
/// </summary>
public class CashupsPanel : ListPanelBase
{
    /// <summary>How many of the newest cash-ups are looked through for the current EOD's.</summary>
    private const int Newest = 100;

    protected override string Noun => "cash-ups";
    protected override string EmptyText => "No cash-ups in this EOD.";
    protected override string[] Headings => ["Cash-up", "Status", "Orders", "Total"];

    protected override async Task LoadAsync(CancellationToken ct)
    {
        if (await CurrentEodAsync(ct) is not { } eod
            || await FetchAsync(Api.GetCashupsSummaryAsync(0, Newest, "cashup_nr_DESC", ct)) is not { } all) return;
        var mine = all.Where(c => c.cashup_eod_nr == eod.eod_nr).ToList();
        Figures = [(mine.Count.ToString(), "cash-ups"), (mine.Sum(c => c.total_brutto).ToString("N2"), "taken")];
        Items = [.. mine.Select(c => new ListRow([$"#{c.cashup_nr} {c.cashup_name}".Trim(),
            string.Equals(c.cashup_status, "C", StringComparison.OrdinalIgnoreCase) ? "closed" : "open",
            c.total_receipts_qty.ToString(), c.total_brutto.ToString("N2")]))];
        Ok();
    }
}
