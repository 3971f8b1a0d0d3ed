using JalsaLix.Waiter.Shared.Models;

namespace JalsaLix.Waiter.Shared.Components.Dashboard;

/// <summary>
/// The orders still open in the current EOD, oldest first, as its Sales Summary lists them
/// (<c>PendingSums</c>): how many there are and how long the oldest has been open.
/// </summary>
public class ActiveOrdersPanel : ListPanelBase
{
    private List<PendingSumDto> _open = [];

    protected override string Noun => "open orders";
    protected override string EmptyText => "No orders are open.";
    protected override string[] Headings => ["Order #", "Table", "Employee", "Opened", "Due"];

    protected override IReadOnlyDictionary<string, decimal>? AlertValues => new Dictionary<string, decimal>
    {
        ["orders.count"] = _open.Count,
        ["orders.oldest"] = _open.FirstOrDefault()?.Opened is { } at ? PanelAlertMetrics.MinutesSince((ulong)at.ToUnixTimeSeconds()) : 0,
    };

    protected override async Task LoadAsync(CancellationToken ct)
    {
        // 20 is the Sales Summary's report type, as the EOD's own summary page asks for it.
        if (await CurrentEodSectionAsync<PendingSumDto>("Sales Summary", 20, "PendingSums", ct) is not { } rows) return;
        // An order without an opening time sorts last, so the first one is the oldest known.
        _open = [.. rows.OrderBy(o => o.Opened ?? DateTimeOffset.MaxValue)];
        Figures = [(_open.Count.ToString(), "open orders")];
        if (_open.FirstOrDefault()?.Opened is { } oldest) Figures.Add((Hours(DateTimeOffset.Now - oldest), "oldest open"));
        Items = [.. _open.Select(o => new ListRow([o.Receipt ?? "—", o.Table ?? "", o.User ?? "", o.Opened?.ToString("t") ?? "", o.Total.ToString("N2")]))];
        Ok();
    }
}
