using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// One desk's to-do list — the waiter's 1-2-3. The orders on THIS
/// desk that are still open and may be opened, leaving out the one
/// just finished, in service order: by seat, then by when they were
/// created.
/// </summary>
public static class PosNextOrder
{
    /// <summary>
    /// The to-do list, in service order: the first of it is `next`,
    /// the rest are `upcoming`. Empty list off a desk or when
    /// nothing on it can open.
    /// </summary>
    public static List<PendingOrder_Api> Remaining(
        IEnumerable<PendingOrder_Api>? pending,
        Guid? deskId,
        Guid finishedId)
    {
        // A null or empty desk id means the waiter is off a desk, so nothing is listed even if
        // pending holds orders whose desk id is also null.
        if (pending is null || deskId is null || deskId == Guid.Empty)
            return new();

        // order_can_open is compared with false, so a null flag still lets the order through; only
        // an explicit false drops it.
        return pending
            .Where(o => o.order_desk_id == deskId
                     && o.order_id != finishedId
                     && o.order_status == OrderStatus_Api.Open
                     && o.order_can_open != false)
            .OrderBy(o => SeatOf(o.order_desk))
            .ThenBy(o => o.order_created)
            .ToList();
    }

    /// <summary>
    /// The seat is the number after the first colon, so "A:3" gives 3; no colon, no desk text or a
    /// non-numeric part gives 0, which sorts ahead of every real seat.
    /// </summary>
    private static int SeatOf(string? desk)
    {
        var parts = (desk ?? "").Split(':');
        return parts.Length > 1 && int.TryParse(parts[1], out int seat) ? seat : 0;
    }
}
