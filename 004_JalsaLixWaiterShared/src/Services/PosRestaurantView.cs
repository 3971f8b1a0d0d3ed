namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The restaurant floor's view choices (the floor or the cards, their filters, grouping and
/// sorting), kept while an order is open so the floor comes back as it was left; and whether the
/// next visit to the floor runs without the idle sign-out (the order screen's SEND NO TIMEOUT).
/// </summary>
public sealed class PosRestaurantView
{
    public Guid? FloorId { get; set; }
    public PosGroupMode GroupBy { get; set; }
    public string? GroupKey { get; set; }
    public string? StateKey { get; set; }
    public PosSortMode SortBy { get; set; } = PosSortMode.OpenTime;
    public bool ShowTables { get; set; } = true;
    public bool ShowTabs { get; set; } = true;
    public bool MyArea { get; set; }

    /// <summary>Asked on the order screen; the floor takes it (and clears it) when it opens.</summary>
    public bool NoTimeout { get; set; }
}
