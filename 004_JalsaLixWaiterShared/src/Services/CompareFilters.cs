namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// The sales comparison's filters, kept while the app runs: coming back to the comparison finds
/// the stores as they were left.
/// </summary>
public sealed class CompareFilters
{
    /// <summary>The stores ticked; null until the comparison first lists them, which ticks them all.</summary>
    public IReadOnlyCollection<string>? Stores { get; set; }
}
