namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Which rule each shortcut is live behind.
/// </summary>
public enum PosFnGroup
{
    /// <summary>Live anywhere.</summary>
    AlwaysLive = 0,

    /// <summary>Live with nobody logged in.</summary>
    SignedOut = 1,

    /// <summary>Live with somebody logged in.</summary>
    SignedIn = 2,

    /// <summary>Live with somebody logged in or while the Kitchen screen is open.</summary>
    SignedInOrKitchen = 3,

    /// <summary>The order-taking shortcuts and the function keypad.</summary>
    OrderScope = 4,

    /// <summary>Live with nobody on the till and the day open.</summary>
    ClockIn = 5,

    /// <summary>Live with a shift on the till.</summary>
    ClockOutOrBreakStart = 6,

    /// <summary>Live with somebody on a break.</summary>
    ClockBreakEnd = 7,

    /// <summary>Live while an order is open here.</summary>
    OpenOrder = 8,

    /// <summary>Live with no order open or with one open.</summary>
    NoOrOpenOrder = 9,

    /// <summary>Live while an order is open or while a payment change is going ahead.</summary>
    OpenOrderOrPaymentChange = 10,

    /// <summary>Live for somebody whose role has the back office page the shortcut opens.</summary>
    BackOfficeCap = 11,
}
