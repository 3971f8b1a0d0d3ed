/*
 * Draws a strip fixed to the bottom of the screen with home, site, operator, print area, optional
 * look switch, clock and sign-out controls, each button raising one of the host's callbacks. It
 * redraws itself when the session's operator changes, when the print area changes and on a
 * 15-second timer for the clock, with each redraw marshalled through InvokeAsync because these
 * signals can come from outside the renderer. Subscriptions are made in OnInitialized and undone
 * in Dispose, together with the timer.
 */
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Components;

/// <summary>
/// The familiar till's strip along the bottom of the screen, in place of a top bar: home, the
/// site and its connection, who is signed in, the printing area, the look (on POS screens), the
/// venue clock and sign-out.
/// </summary>
public class TillStatusStrip : ComponentBase, IDisposable
{
    /// <summary>
    /// Used both for the strip and for the spacer under the page, so the two always have the same
    /// height.
    /// </summary>
    private const int Height = 48;

    [Inject] private WaiterSession Session { get; set; } = default!;
    [Inject] private SiteStore SiteStore { get; set; } = default!;
    [Inject] private PrintAreaService PrintAreas { get; set; } = default!;
    [Inject] private PosLook Look { get; set; } = default!;

    [Parameter] public EventCallback OnHome { get; set; }
    [Parameter] public EventCallback OnConnection { get; set; }
    [Parameter] public EventCallback OnPrintArea { get; set; }
    [Parameter] public EventCallback OnSignOut { get; set; }

    /// <summary>Offer the light/dark switch (only the POS screens follow the look).</summary>
    [Parameter] public bool ShowTheme { get; set; }

    private Timer? _clock;

    protected override void OnInitialized()
    {
        Session.OperatorChanged += OnChanged;
        PrintAreas.Changed += OnChanged;
        // The clock shows minutes; a tick every 15 s keeps it at most that late.
        _clock = new Timer(_ => OnChanged(), null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
    }

    /// <summary>
    /// The returned task is discarded on purpose: a timer tick or an event handler has nothing to
    /// await it with.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The strip is fixed to the bottom; this spacer keeps the page's last row above it.
        builder.OpenElement(0, "div");
        // The spacer takes up space in the page's flow; the fixed strip below it does not.
        builder.AddAttribute(1, "style", $"height:{Height}px;");
        builder.CloseElement();

        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Elevation", 4);
        builder.AddComponentParameter(4, "Square", true);
        builder.AddComponentParameter(5, "Class", "d-flex align-center px-2");
        // The z-index keeps the strip above the page content that scrolls under it.
        builder.AddComponentParameter(6, "Style",
            $"position:fixed; left:0; right:0; bottom:0; height:{Height}px; z-index:1300; gap:8px;");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderStrip);
        builder.CloseComponent();
    }

    private void RenderStrip(RenderTreeBuilder b)
    {
        IconButton(b, 0, Icons.Material.Filled.Home, "Home", OnHome);

        b.OpenComponent<MudButton>(1);
        b.AddComponentParameter(2, "Variant", Variant.Text);
        b.AddComponentParameter(3, "Size", Size.Small);
        b.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Store);
        b.AddComponentParameter(5, "Style", "text-transform:none; max-width:30vw; overflow:hidden; white-space:nowrap;");
        b.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConnection));
        // Falls back to "Site" when no site is selected.
        b.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(8, SiteStore.GetSelected()?.Name ?? "Site")));
        b.CloseComponent();
        b.OpenComponent<ConnectionStatusIcon>(9);
        b.CloseComponent();

        b.OpenComponent<MudSpacer>(10);
        b.CloseComponent();

        b.OpenComponent<MudText>(11);
        b.AddComponentParameter(12, "Typo", Typo.body2);
        b.AddComponentParameter(13, "Style", "font-weight:600; white-space:nowrap;");
        b.AddAttribute(14, "ChildContent", (RenderFragment)(t =>
            t.AddContent(15, Session.Operator?.Name ?? Session.Current?.Name ?? "")));
        b.CloseComponent();

        b.OpenComponent<MudChip<string>>(16);
        b.AddComponentParameter(17, "Size", Size.Small);
        b.AddComponentParameter(18, "Icon", Icons.Material.Filled.Print);
        b.AddComponentParameter(19, "Variant", Variant.Outlined);
        b.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintArea));
        // Shows "Printing" until a print area is chosen.
        b.AddAttribute(21, "ChildContent", (RenderFragment)(t => t.AddContent(22, PrintAreas.CurrentAreaName ?? "Printing")));
        b.CloseComponent();

        b.OpenComponent<MudSpacer>(23);
        b.CloseComponent();

        if (ShowTheme)
            IconButton(b, 24, Look.Dark ? Icons.Material.Filled.LightMode : Icons.Material.Filled.DarkMode,
                Look.Dark ? "Light look" : "Dark look", EventCallback.Factory.Create(this, () => Look.SetDark(!Look.Dark)));

        b.OpenComponent<MudText>(25);
        b.AddComponentParameter(26, "Typo", Typo.body2);
        b.AddComponentParameter(27, "Style", "font-variant-numeric:tabular-nums;");
        // Venue time in 24-hour hours and minutes; the 15-second timer keeps it no more than 15
        // seconds behind.
        b.AddAttribute(28, "ChildContent", (RenderFragment)(t => t.AddContent(29, VenueTime.Now.ToString("HH:mm"))));
        b.CloseComponent();

        IconButton(b, 30, Icons.Material.Filled.Logout, "Sign out", OnSignOut);
    }

    private void IconButton(RenderTreeBuilder b, int sequence, string icon, string label, EventCallback onClick)
    {
        // The region lets every icon button use the same inner sequence numbers wherever it is
        // placed in the strip.
        b.OpenRegion(sequence);
        b.OpenComponent<MudIconButton>(0);
        b.AddComponentParameter(1, "Icon", icon);
        b.AddComponentParameter(2, "aria-label", label);
        b.AddComponentParameter(3, "title", label);
        // The host's callback is wrapped with this component as receiver, so a click also redraws
        // the strip.
        b.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.CloseComponent();
        b.CloseRegion();
    }

    public void Dispose()
    {
        Session.OperatorChanged -= OnChanged;
        PrintAreas.Changed -= OnChanged;
        // The timer is stopped here, so it cannot request a render after the component is gone.
        _clock?.Dispose();
    }
}
