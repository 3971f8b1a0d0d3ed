/*
 * Reads the current EOD's voided items and gives them to the shared list panel: their count and
 * total as figures, one row per void with the newest first, and both numbers as voids.* alert
 * values.
 */
using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The items voided in the current EOD, newest first, from its Deleted Items report
/// (<c>DeletedItemSums</c>): how many and what they were worth.
/// </summary>
public class DeletedTodayPanel : ListPanelBase
{
    private int _count;
    private decimal _value;

    protected override string Noun => "deleted items";
    protected override string EmptyText => "Nothing was deleted in this EOD.";
    protected override string[] Headings => ["Time", "Item", "Employee", "Amount"];

    /// <summary>
    /// Both values are zero until the first load succeeds.
    /// </summary>
    protected override IReadOnlyDictionary<string, decimal>? AlertValues => new Dictionary<string, decimal>
    {
        ["voids.value"] = _value,
        ["voids.count"] = _count,
    };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // If the fetch fails or the section can't be read, the fields and rows keep their last
        // values and Ok is not called.
        if (await CurrentEodSectionAsync<DeletedItemSumDto>("Deleted Items", 0, "DeletedItemSums", ct) is not { } rows) return;
        (_count, _value) = (rows.Count, rows.Sum(x => x.Amount));
        Figures = [(_count.ToString(), "deleted"), (_value.ToString("N2"), "deleted value")];
        // A void of 2 items worth 9.5 shows "2 × item" and "9.50". A missing user shows as an
        // empty cell.
        Items = [.. rows.OrderByDescending(x => x.Voided).Select(x => new ListRow([x.Voided.ToString("t"), $"{x.Qty} × {x.Item}", x.User ?? "", x.Amount.ToString("N2")]))];
        Ok();
    }
}
