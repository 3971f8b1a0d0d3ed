using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>One back-office search hit.</summary>
/// <param name="Kind">What the hit is.</param>
/// <param name="Label">The hit's main line.</param>
/// <param name="Path">The address the hit opens.</param>
/// <param name="Icon">The hit's icon.</param>
/// <param name="Route">The page route for a page hit that opens its own page; null otherwise.</param>
/// <param name="Detail">The secondary line, when there is one.</param>
/// <param name="ReadOnly">Whether the hit opens read-only.</param>
/// <param name="TypeLabel">The second badge beside the label.</param>
/// <param name="FilterTypes">The types the hit's page filters by, when it has any.</param>
public sealed record BoHit(
  BoHitKind Kind,
  string Label,
  string Path,
  string Icon,
  string? Route,
  string? Detail,
  bool ReadOnly,
  string? TypeLabel = null,
  IReadOnlySet<int>? FilterTypes = null);
