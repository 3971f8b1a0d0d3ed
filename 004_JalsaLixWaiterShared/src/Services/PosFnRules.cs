namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Pure rule layer for the POS control panel. Given the snapshot of flags it needs, answers
/// "is this fn clickable right now?". No DI: static functions over plain values.
/// </summary>
public static class PosFnRules
{
    /// <summary>Clock state shown while the clock state is still loading.</summary>
    public const string ClockLoading = "loading";

    /// <summary>
    /// Built once at type load; Build uses Dictionary.Add, so listing an FN in two groups throws
    /// and the type fails to initialize.
    /// </summary>
    private static readonly Dictionary<int, PosFnGroup> Groups = Build();

    internal static IReadOnlyCollection<int> Named => Groups.Keys;
    /// <summary>
    /// Lookup order is explicit table, then any FN that has a Back Office route, then the
    /// signed-in-or-kitchen default, so an explicit entry wins over a route.
    /// </summary>
    internal static PosFnGroup GroupOf(int fn) =>
        Groups.TryGetValue(fn, out var g) ? g
        : BackOfficeFnRoutes.ByFnnr.ContainsKey(fn) ? PosFnGroup.BackOfficeCap
        : PosFnGroup.SignedInOrKitchen;

    /// <summary>Clickability: every FN is gated on its group rule. Signed-out FNs are live only
    /// while signed out; clock FNs follow the clock state; order FNs follow the order state;
    /// the Back Office group is enabled only when the route's cap is live. FNs without a
    /// group are live when signed in or in a kitchen control mode.</summary>
    public static bool IsAllowed(PosFnContext c, int fn)
    {
        switch (GroupOf(fn))
        {
            case PosFnGroup.AlwaysLive: return true;
            case PosFnGroup.SignedOut: return !c.SignedIn;
            case PosFnGroup.SignedIn:
            case PosFnGroup.OrderScope: return c.SignedIn;
            // A null clock state leaves every clock FN live, so none is blocked before the state
            // is known; the "loading" value matches none of the three states and blocks all of
            // them.
            case PosFnGroup.ClockIn: return c.SignedIn && c.ClockState is null or "out";
            case PosFnGroup.ClockOutOrBreakStart: return c.SignedIn && c.ClockState is null or "in";
            case PosFnGroup.ClockBreakEnd: return c.SignedIn && c.ClockState is null or "break";
            case PosFnGroup.OpenOrder:
            case PosFnGroup.OpenOrderOrPaymentChange:
                // Unknown counts as open, so order FNs stay clickable before any order snapshot
                // exists.
                return c.SignedIn && c.Order is PosOrderState.Unknown or PosOrderState.Open;
            // Only a finalized order blocks this group; unknown and open both pass.
            case PosFnGroup.NoOrOpenOrder: return c.SignedIn && c.Order != PosOrderState.Finalized;
            case PosFnGroup.BackOfficeCap:
                // Signed in alone is not enough: the FN needs a route entry and its cap granted.
                // An FN with no route stays blocked.
                return c.SignedIn && BackOfficeFnRoutes.ByFnnr.TryGetValue(fn, out var l) && c.Can(l.Cap);
            case PosFnGroup.SignedInOrKitchen:
            // Control modes 20 and 30 keep these FNs live even while signed out.
            default: return c.SignedIn || c.CtrlMode is PosCtrlMode.KDS or PosCtrlMode.ODS;
        }
    }

    /// <summary>Active vs finalized for the default rules. Only order_status values 16, 17 and
    /// 255 count as finalized; no order yet = unknown.</summary>
    public static PosOrderState OrderStateOf(JalsaLix.ApiContracts.OrderSnapshot_Api? order)
        => order == null ? PosOrderState.Unknown
        : order.order_status is 16 or 17 or 255 ? PosOrderState.Finalized
        : PosOrderState.Open;

    private static Dictionary<int, PosFnGroup> Build()
    {
        var d = new Dictionary<int, PosFnGroup>();
        // Add, not the indexer, so a duplicate FN fails loudly at type load and is never silently
        // moved to a later group.
        void add(PosFnGroup g, params int[] fns) { foreach (var f in fns) d.Add(f, g); }
        add(PosFnGroup.AlwaysLive, 15500, 585, 9996, 9997, 9999);
        add(PosFnGroup.SignedOut, 95001, 95005);
        add(PosFnGroup.SignedIn, 95002, 95100, 95101, 15020, 15021, 15025, 15029, 15030, 15031, 15032,
            15505, 642, 643, 1201);
        add(PosFnGroup.OrderScope, 15000, 15001);
        add(PosFnGroup.ClockIn, 94001);
        add(PosFnGroup.ClockOutOrBreakStart, 94002, 94005);
        add(PosFnGroup.ClockBreakEnd, 94006);
        add(PosFnGroup.OpenOrder, 501, 508, 507, 505, 521, 522, 525, 526, 527, 530, 531, 533, 535, 536,
                                  511, 512, 602, 604, 605, 611, 612, 613, 614, 721, 722, 723, 724, 725, 726,
                                  727, 728, 731, 732, 735, 736, 737, 741, 742, 95006, 95007, 95008, 761, 762,
                                  765, 766, 775, 778, 779, 801, 805, 810, 811, 812, 813, 814, 815, 816,
                                  817, 551, 552, 553, 559, 590, 591, 592, 572, 571);
        add(PosFnGroup.NoOrOpenOrder, 800, 580, 581, 582, 583, 584, 490, 491);
        add(PosFnGroup.OpenOrderOrPaymentChange, 561, 563, 565, 566, 567, 568, 95009);
        add(PosFnGroup.BackOfficeCap,
            95200, 95201, 95202, 95207, 95220, 95204, 95205, 95206, 95250, 95254, 95253, 95252, 95255, 95256,
            95257, 95258, 95259, 95240, 95243, 95241, 95230, 95231, 95235, 95232, 95233, 95234, 95273, 95270,
            95277, 95274, 95275, 95276, 95226, 95225, 95221, 95227, 95222, 95223, 95224, 95228, 95229, 95290,
            95291, 95292, 95294, 95295, 95296, 95298, 95299, 95301, 95320, 95321, 95293);
        return d;
    }
}
