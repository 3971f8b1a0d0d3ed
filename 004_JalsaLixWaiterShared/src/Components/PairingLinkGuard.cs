using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// Acts on a pairing link that arrives while the app runs (<see cref="PairingLinkInbox"/>): opens
/// the till's pairing page, or — when this device can't take a link now — drops it and says why.
/// The start page makes the same check for a link that was waiting at start-up.
/// </summary>
public class PairingLinkGuard : ComponentBase, IDisposable
{
    [Inject] private ITillShell Till { get; set; } = default!;
    [Inject] private ITabletShell Tablet { get; set; } = default!;
    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Why this device can't act on a pairing link now, or null when it can: it is paired already,
    /// or someone is signed in, or it can't pair at all.
    /// </summary>
    public static async Task<string?> RefusalAsync(ITillShell till, ITabletShell tablet, WaiterSession session)
    {
        if (till.IsTill)
            return PairingLinkInbox.AlreadyPairedText("");
        // The saved pairing is read first, so a paired tablet that hasn't started yet still counts.
        if (tablet.IsPaired || await tablet.LoadAsync())
            return PairingLinkInbox.AlreadyPairedText(tablet.Title ?? "");
        if (session.Current is not null)
            return PairingLinkInbox.SignedInText;
        if (!till.CanPair && !tablet.CanPair)
            return "This app can't be paired with a venue. Open the link on the device that should take orders.";
        return null;
    }

    protected override void OnInitialized() => PairingLinkInbox.Arrived += OnArrived;

    // Raised by the platform on its own thread.
    private void OnArrived() => _ = InvokeAsync(async () =>
    {
        var pending = PairingLinkInbox.Pending;
        if (pending is null) return;
        var refusal = await RefusalAsync(Till, Tablet, Session);
        if (refusal is null)
        {
            Nav.NavigateTo("till", replace: true);
            return;
        }
        PairingLinkInbox.Clear(pending);
        Snackbar.Add(refusal, Severity.Warning);
    });

    public void Dispose() => PairingLinkInbox.Arrived -= OnArrived;
}
