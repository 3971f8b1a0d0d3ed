using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Goes back through the same chain as the device's Back key (<see cref="HardwareBack"/>): a
/// page's own handler first, else the last visited page that is still a fair target, so the
/// button never lands on a sign-in or mid-order screen.
/// </summary>
public partial class BackButton
{
    /// <summary>Just the arrow, for page headers; otherwise an arrow with "Back".</summary>
    [Parameter] public bool IconOnly { get; set; }

    private void Back() => HardwareBack.Press();
}
