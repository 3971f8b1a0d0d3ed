using Microsoft.AspNetCore.Components;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Waiter.Shared.Components
{
    /// <summary>
    /// The standard problem alert for a report opened from a share link — a deleted or
    /// never-existing snapshot, or one that couldn't be loaded. When the viewer could
    /// sign in with an own Back-office account (<see cref="SignIn"/>), it carries the
    /// sign-in hand-off: a copy no longer opens, but a live report still can.
    /// </summary>
    public partial class SharedReportProblem
    {
        [Parameter, EditorRequired] public string Error { get; set; } = "";
        [Parameter] public bool SignIn { get; set; }
        /// <summary>
        /// The sign-in button appears only when SignIn is set, no external view cascades, and Id
        /// passes the link-id check; the check must pass before Id is used.
        /// </summary>
        [Parameter] public string? Id { get; set; }

        // Inside an authorized external view the sign-in hand-off is not shown.
        [CascadingParameter] public ExternalReportView? External { get; set; }
    }
}
