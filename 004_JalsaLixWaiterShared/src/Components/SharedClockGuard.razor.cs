using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// Ends a viewed past-date SHARED page's clock takeover when the user navigates
    /// elsewhere in-app, so the revert lands on the new page. Renders nothing.
    /// </summary>
    public class SharedClockGuard : ComponentBase, IDisposable
    {
        [Inject] NavigationManager Nav { get; set; } = null!;

        IDisposable? _registration;

        protected override void OnInitialized()
        {
            // The handler runs before every in-app navigation, including ones that only change the
            // query or fragment; those keep the same path and leave the takeover running.
            _registration = Nav.RegisterLocationChangingHandler(context =>
            {
                // A target outside the app base yields null, which differs from the current path,
                // so leaving the app also ends the takeover.
                if (!string.Equals(PathOf(context.TargetLocation), PathOf(Nav.Uri), StringComparison.OrdinalIgnoreCase))
                    VenueTime.EndShared();
                return ValueTask.CompletedTask;
            });
        }

        // Path relative to the app base, so a navigation that stays on the
        // current page doesn't end the takeover.
        string? PathOf(string location)
        {
            try { return BackOfficeNav.PathOf(Nav.ToBaseRelativePath(Nav.ToAbsoluteUri(location).ToString())); }
            catch (ArgumentException) { return null; } // location outside the app base URI
        }

        /// <summary>
        /// Unregistering on dispose stops a removed guard from ending a later page's takeover.
        /// </summary>
        public void Dispose() => _registration?.Dispose();
    }
}
