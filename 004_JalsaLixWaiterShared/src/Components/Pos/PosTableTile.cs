using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Components.Pos;

/// <summary>A table tile can carry several tabs ("T3:1", "T3:2"): the first leg carries the flags,
/// the display number drops the ":N", and the amount is the tile's whole total.</summary>
public static class PosTableTile
{
    /// <summary>
    /// "T3:2" gives "T3"; null gives an empty string, and a desk without ':' is returned whole.
    /// </summary>
    public static string TableOf(string desk) => (desk ?? "").Split(':')[0];

    /// <summary>
    /// Legs must be non-empty; the first leg supplies every flag and colour of the merged tile.
    /// </summary>
    public static PendingOrder_Api For(IReadOnlyList<PendingOrder_Api> legs)
    {
        var first = legs[0];
        if (legs.Count == 1) return first;

        // A JSON round-trip copies the first leg so changing desk and total leaves the shared leg
        // unchanged.
        var tile = JsonSerializer.Deserialize<PendingOrder_Api>(JsonSerializer.Serialize(first))!;
        tile.order_desk = TableOf(first.order_desk);
        // Two legs due 12.50 and 7.50 give a tile total of 20.00.
        tile.order_total_due = legs.Sum(l => l.order_total_due);
        return tile;
    }
}
