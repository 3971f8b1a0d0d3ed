using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using JalsaLix.Waiter.Shared.Services;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The notice shown when the signed-in account has no paired device yet:
/// selling needs a physical terminal, so it gets a calm "pair a device"
/// frame and, where this platform can pair, a single action button.
/// </summary>
public class PosNeedsDeviceCard : ComponentBase
{
    private const string DeviceIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M18,0H6C4.34,0,3,1.34,3,3v18c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V3C21,1.34,19.66,0,18,0z M14,22h-4v-1h4V22z M19.25,19H4.75V3h14.5V19z\"/></g></g></g>";
    private const string LinkIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.9 12c0-1.71 1.39-3.1 3.1-3.1h4V7H7c-2.76 0-5 2.24-5 5s2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1zM8 13h8v-2H8v2zm9-6h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1s-1.39 3.1-3.1 3.1h-4V17h4c2.76 0 5-2.24 5-5s-2.24-5-5-5z\"/>";

    // Inside an app shell the thing to pair is the device; in a browser it is the browser.
    private static bool InApp => !OperatingSystem.IsBrowser();

    // What THIS platform can pair as right now — drives the one action row:
    // app/desktop shells show the start screen, venue tablets that can pair
    // show the pairing form, and a plain browser gets no button at all.
    private (string Route, string Label)? PairHere
    {
        get
        {
            // Desktop START: a fresh machine -> the choice screen.
            var startMode = Services.GetService(typeof(JalsaLix.Waiter.Shared.Services.IAppStartMode))
                     as JalsaLix.Waiter.Shared.Services.IAppStartMode;
            // Order matters: a desktop shell that can choose its start mode wins before the phone
            // check and the tablet lookup, so it never gets the tablet form.
            if (startMode is { CanChoose: true }) return ("start", "Start this PC as a Till…");

            // Phone/Android apps: Till is the job.
            if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOS()) return ("till", "Pair this device…");

            // Venue tablets: an active local host whose shell can pair gets the
            // pairing form; anything else gets no button.
            var lhm = Services.GetService(typeof(JalsaLix.Waiter.Shared.Services.LocalHostMode))
                      as JalsaLix.Waiter.Shared.Services.LocalHostMode;
            // A tablet shell is looked up only when local host mode is active; an inactive or
            // missing host never shows the tablet button, whatever the shell can do.
            if (lhm is { IsActive: true })
            {
                var shell = Services.GetService(typeof(JalsaLix.Waiter.Shared.Services.ITabletShell))
                            as JalsaLix.Waiter.Shared.Services.ITabletShell;
                if (shell is { CanPair: true }) return ("tablet", "Pair this device as a venue tablet…");
            }
            return null;
        }
    }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Class", "mb-1 pos-needs-device");
        builder.AddComponentParameter(4, "Icon", DeviceIcon);
        // Sequence numbers stay unique and increasing across BuildRenderTree and RenderBody, 0 to
        // 31, because the body renders inside the alert's ChildContent.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.subtitle2);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(title =>
            title.AddContent(9, "Selling needs a paired device")));
        builder.CloseComponent();
        // Keeps the whitespace a .razor template would emit between the title and the text.
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "Typo", Typo.body2);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
        {
            text.AddMarkupContent(14, "\r\n        Pair this ");
            text.AddContent(15, InApp ? "device" : "browser");
            text.AddMarkupContent(16, " as a venue tablet, or use the JalsaLix Till app.\r\n        ");
            // The Back Office sentence varies only on ModuleHost.IsActive, independent of which
            // pairing action is offered.
            text.AddContent(17, ModuleHost.IsActive
                ? "Back Office and Reports keep working with this account at backoffice.example."
                : "Back Office and Reports keep working with this account.");
        }));
        builder.CloseComponent();

        // PairHere is a getter that resolves services again on every read, so it is read once here
        // and the tuple is captured for both the click handler and the label.
        if (PairHere is { } pair)
        {
            builder.OpenComponent<MudButton>(18);
            builder.AddComponentParameter(19, "Variant", Variant.Filled);
            builder.AddComponentParameter(20, "Color", Color.Primary);
            builder.AddComponentParameter(21, "Size", Size.Small);
            builder.AddComponentParameter(22, "Class", "mt-2");
            builder.AddComponentParameter(23, "StartIcon", LinkIcon);
            // Route is relative, so NavigateTo resolves it against the app's base URI, e.g. "till"
            // under "/app/" goes to "/app/till".
            builder.AddComponentParameter(24, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(pair.Route)));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(label =>
                label.AddContent(26, pair.Label)));
            builder.CloseComponent();
            // The return makes the browser hint and the action button mutually exclusive: the hint
            // shows only when PairHere is null.
            return;
        }

        builder.OpenComponent<MudText>(27);
        builder.AddComponentParameter(28, "Typo", Typo.body2);
        builder.AddComponentParameter(29, "Class", "mt-1");
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(hint =>
            hint.AddMarkupContent(31, "\r\n            To pair this browser, open the tablet's pairing link on it (Back Office &gt; POS Terminals &gt; Pair a device).\r\n        ")));
        builder.CloseComponent();
    }
}
