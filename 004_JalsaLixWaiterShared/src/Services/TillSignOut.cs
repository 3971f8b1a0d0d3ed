using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>
/// Ends the till operator's POS session.
///
/// When already on the restaurant order page the operator is signed out at
/// once. Otherwise <see cref="Run"/> arms a one-shot LocationChanged trap,
/// routes to the restaurant order page and finishes the logout once that
/// navigation lands there. <see cref="Cancel"/> disarms a pending trap.
/// </summary>
public static class TillSignOut
{
    private static EventHandler<LocationChangedEventArgs>? _pending;
    private static NavigationManager? _pendingNav;

    /// <param name="waitFirst">Optional gate awaited before completing the
    /// logout — used to let an in-flight Save PUT settle before signing out.</param>
    public static void Run(NavigationManager nav, WaiterSession session,
        Func<Task>? waitFirst = null)
    {
        // Already on the order page, no navigation happens, so the trap would never fire.
        if (OnBoard(nav))
        {
            session.OperatorLogout();
            return;
        }

        // Drops any earlier pending trap so two handlers never both fire and log out twice.
        Cancel();
        // The handler is kept in a static field so Cancel can unsubscribe it; a delegate built
        // inline could not be removed later.
        _pending = async (_, _) =>
        {
            // One-shot: disarm first, then only complete when we landed on the order page.
            Cancel();
            // Navigation elsewhere before reaching the order page just drops the logout.
            if (!OnBoard(nav)) return;

            if (waitFirst is not null)
            {
                try
                {
                    await waitFirst();
                }
                catch
                {
                    // a failed save still signs the operator out
                }
            }
            session.OperatorLogout();
        };
        // Remembers which NavigationManager holds the handler, since Cancel is static and gets no
        // instance.
        _pendingNav = nav;
        nav.LocationChanged += _pending;
        nav.NavigateTo("pos/restaurant");
    }

    public static void Cancel()
    {
        if (_pending is not null && _pendingNav is not null)
            _pendingNav.LocationChanged -= _pending;
        _pending = null;
        _pendingNav = null;
    }

    private static bool OnBoard(NavigationManager nav) =>
        nav.ToBaseRelativePath(nav.Uri)
            .StartsWith("pos/restaurant", StringComparison.OrdinalIgnoreCase);
}
