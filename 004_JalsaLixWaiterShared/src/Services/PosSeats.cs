using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Small, named rules for the per-seat table.</summary>
public static class PosSeats
{
    /// <summary>
    /// The "previous"/"next" seat of a guest check — a target only. The chosen seat is
    /// free to hold anything, already-held lines included.
    /// </summary>
    public static int Next(int current, int guests, int dir, IReadOnlyCollection<int> selectedSeats)
    {
        // With no headcount there is only one check to point at, so seat 1 is the answer whatever
        // was asked.
        if (guests < 1) return 1;                          // no headcount → single check
        // Out-of-range seats restart at 1, so the wrap below always starts inside 1..guests.
        if (current < 1 || current > guests) current = 1;
        // Moves only when every selected seat is the current one. This includes an empty
        // selection, since All is true on an empty set. If any other seat is selected, the current
        // seat stays.
        if (selectedSeats.All(s => s == current))
        {
            // Wraps at both ends. For example, with 3 guests, seat 3 going forward becomes 1, and
            // seat 1 going back becomes 3.
            current += dir >= 0 ? 1 : -1;
            if (current > guests) current = 1;
            if (current < 1) current = guests;
        }
        return current;
    }

    /// <summary>Next/Previous between the order legs: a cheque per guest, not per seat.
    /// Null = one cheque only, or nowhere else to go.</summary>
    public static Guid? Step(IReadOnlyList<Guid> checks, Guid currentId, int dir)
    {
        if (checks.Count <= 1) return null;      // one cheque only — nothing to move to
        // An id that is not in the list counts as the first entry, so stepping still lands on a
        // neighbour.
        int from = checks.ToList().IndexOf(currentId);
        if (from < 0) from = 0;
        int n = checks.Count;
        // The second modulo keeps a backward step non-negative. For example, from 0 with n = 3:
        // (-1 % 3 + 3) % 3 = 2.
        var next = checks[((from + (dir >= 0 ? 1 : -1)) % n + n) % n];
        return next == currentId ? null : next;  // back to yourself = no neighbour
    }

    /// <summary>
    /// One list of the order's legs. The table's desk always wins (its own leg inside a split,
    /// the desk's order otherwise); with no desk, the held cheques, with this leg added if new.
    /// </summary>
    public static List<PendingOrder_Api> Checks(IEnumerable<PendingOrder_Api>? pending, OrderSnapshot_Api order)
    {
        var list = pending?.ToList() ?? new List<PendingOrder_Api>();
        // The desk branch keeps only open legs (status 0) of the same desk. It orders them by the
        // seat in the desk tag, then by creation time.
        if (order.order_desk_id is { } desk && desk != Guid.Empty)
            return list.Where(o => o.order_desk_id == desk && o.order_status == OrderStatus_Api.Open
                                   && (o.order_can_open != false || o.order_id == order.order_id))
                       .OrderBy(o => SeatOf(o.order_desk)).ThenBy(o => o.order_created).ToList()
                       is var byDesk && byDesk.All(o => o.order_id != order.order_id)
                ? WithOwn(byDesk, order)
                : byDesk;
        // ToDictionary throws if a sibling id repeats. The indexer on the next line then sets this
        // leg's own number, overwriting any sibling entry with the same id.
        var legs = (order.order_split_siblings ?? new()).ToDictionary(s => s.order_id, s => s.guest_nr);
        legs[order.order_id] = order.order_guest_nr;
        // Legs flagged as not openable drop out, except this leg, which stays so the user always
        // has their own cheque in the list.
        var checks = list.Where(o => legs.ContainsKey(o.order_id) && o.order_status == OrderStatus_Api.Open
                                     && (o.order_can_open != false || o.order_id == order.order_id))
                         .OrderBy(o => legs[o.order_id]).ToList();
        if (checks.All(o => o.order_id != order.order_id))
            return WithOwn(checks, order);
        return checks;
    }

    /// <summary>This leg, put first when the list lacks it.</summary>
    private static List<PendingOrder_Api> WithOwn(List<PendingOrder_Api> checks, OrderSnapshot_Api order)
    {
        // Only the id, number and desk are copied. Every other field keeps its default, including
        // order_status.
        checks.Insert(0, new PendingOrder_Api
        {
            order_id = order.order_id, order_nr = order.order_nr, order_desk = order.order_desk
        });
        return checks;
    }

    /// <summary>The desk tag's seat: "1:8" → 8, with the tag's own check number stripped.</summary>
    private static int SeatOf(string? desk)
    {
        // "1:8" gives 8. A tag with no colon, a null tag or a non-numeric part gives 0, which
        // sorts first.
        var p = (desk ?? "").Split(':');
        return p.Length > 1 && int.TryParse(p[1], out var s) ? s : 0;
    }

    /// <summary>Top bar text: on a split order, or one of several checks, its fiscal cheque
    /// number; otherwise the seat among the guests ("2/3" means "seat 2 of 3").</summary>
    public static string Caption(OrderSnapshot_Api order, int? checkCount, int seat)
    {
        // A null checkCount compares as false, so only a split order or a count of 2 or more shows
        // the fiscal number.
        if (order.order_is_splitted || checkCount > 1)
            return order.order_guest_nr.ToString();    // split or one of several checks — its fiscal number
        int many = order.order_guests;
        // An out-of-range seat shows as seat 1. For example, seat 5 with 3 guests gives "1/3".
        // With 0 guests any seat of 1 or more stays, giving e.g. "2/0".
        if (seat < 1 || (many > 0 && seat > many)) seat = 1;
        return $"{seat}/{many}";
    }

    /// <summary>Fiscal cheque number per order, this snapshot's own included.</summary>
    public static Dictionary<Guid, int> LegNumbers(OrderSnapshot_Api order)
    {
        // This leg's own number always wins over a sibling entry with the same id.
        var legs = (order.order_split_siblings ?? new()).ToDictionary(s => s.order_id, s => s.guest_nr);
        legs[order.order_id] = order.order_guest_nr;
        return legs;
    }
}
